using System.Reflection;
using Xunit;

namespace asteroids.Tests
{
    public class GameOverTests
    {
        /// <summary>
        /// The player number that the game-over screen names as the deathmatch's winner.
        /// </summary>
        internal static int Victor(AsteroidsGame game)
        {
            var screen = typeof(AsteroidsGame).GetField("gameOver", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(game);
            return (int)screen.GetType().GetMethod("GetDMVictor", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(screen, null);
        }
    }
}
