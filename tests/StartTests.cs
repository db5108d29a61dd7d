using asteroids;
using Xunit;

namespace asteroids.Tests
{
    public class StartTests
    {
        [Fact]
        public void GameStartsOnTheMenuAndEscapeThereEndsIt()
        {
            using (var host = new GameHost())
            {
                Assert.Equal(AsteroidsGame.GameState.IN_MENU, host.Do(g => g.State));
                host.Xdo("keydown", "Escape");
                for (int i = 0; i < 300 && !host.Exited; i++)
                    System.Threading.Thread.Sleep(10);
                host.Xdo("keyup", "Escape");
                Assert.True(host.Exited);
            }
        }
    }
}
