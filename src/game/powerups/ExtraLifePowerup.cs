/*
 * A powerup that loads its own model and sound and, when activated for a player, adds one life and
 * plays that sound.
 */
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;

namespace asteroids.game.powerups
{
    public class ExtraLifePowerup : Powerup
    {

        private SoundEffect extraLifeSound;

        public ExtraLifePowerup(AsteroidsGame game) : base(game)
        {   }

        public override void LoadContent()
        {
            model = Game.Content.Load<Model>("powerups/powerup");
            extraLifeSound = Game.Content.Load<SoundEffect>("powerups/extralife_sound");
        }

        protected override void Activate(Player player)
        {
            player.LivesRemaining++;
            extraLifeSound.Play();
        }
    }
}
