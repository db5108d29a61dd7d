/*
 * A powerup that, when activated, plays its sound and cuts the player's ship fire interval to 0.1
 * seconds. A timer entity puts the default interval back after 8 seconds.
 */
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using System;

namespace asteroids.game.powerups
{
    public class MachinegunPowerup : Powerup
    {
        private SoundEffect heavyMachinegunSound;

        public MachinegunPowerup(AsteroidsGame game) : base(game)
        { }


        public override void LoadContent()
        {
            model = Game.Content.Load<Model>("powerups/powerup_machinegun");
            heavyMachinegunSound = Game.Content.Load<SoundEffect>("powerups/heavy_machinegun_sound");
        }

        protected override void Activate(Player p)
        {

            heavyMachinegunSound.Play();

            p.Ship.MinTimeBetweenShots = TimeSpan.FromSeconds(0.1);

            // The timer registers itself through the Entity constructor, so no reference is kept.
            // The callback rechecks p.Ship when it fires, not at activation.
            new TimerEntity(Game, TimeSpan.FromSeconds(8), () =>
            {
                if(p.Ship != null)
                    p.Ship.MinTimeBetweenShots = Ship.DEFAULT_FIRE_RATE;
            });
        }
    }

}
