/*
 * Ships are player-controlled box bodies steered each update from the player's input, relative to
 * the player's camera. Movement becomes an impulse scaled by mass. The camera is then placed
 * behind and above the ship, and the ship turns toward the camera's orientation. Firing spawns a
 * projectile ahead of the ship no more often than MinTimeBetweenShots, which powerups can change.
 * Damage costs a life and disposes the ship once lives fall below zero.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;

using BEPUphysics.CollisionShapes.ConvexShapes;
using BEPUphysics.Paths.PathFollowing;

namespace asteroids.game
{
    public class Ship : PhysicsObject
    {
        public static readonly TimeSpan DEFAULT_FIRE_RATE = TimeSpan.FromSeconds(0.5);

        private Model model;
        private TimeSpan lastShot = TimeSpan.Zero;
        private SoundEffect damagedSoundEffect;
        private SoundEffect deadSoundEffect;
        private SoundEffect fireSoundEffect;
        public readonly Player Player;

        /// <summary>
        /// Turns the model −90° about X and then 180° about Y before the world transform, lining
        /// the model art up with the body's Forward axis.
        /// </summary>
        private static readonly Matrix renderCorrection = Matrix.CreateFromAxisAngle(Vector3.UnitX, Util.ToRadians(-90))*Matrix.CreateFromAxisAngle(Vector3.UnitY, Util.ToRadians(180));

        public TimeSpan MinTimeBetweenShots = DEFAULT_FIRE_RATE;

        public Ship(AsteroidsGame game, Player p) : base(game)
        {
            Player = p;
            SetShape(new BoxShape(10, 5, 10), 100);
            LinearDamping = 0.75f;
        }

        public override void LoadContent()
        {
            model = Game.Content.Load<Model>("ship/ship");
            this.damagedSoundEffect = Game.Content.Load<SoundEffect>("sounds/ring27_dead");
            this.deadSoundEffect = Game.Content.Load<SoundEffect>("sounds/touhou_dead");
            this.fireSoundEffect = Game.Content.Load<SoundEffect>("sounds/rocketFire");
        }

        public override void Update(GameTime time)
        {
            base.Update(time);
            AsteroidsInputState input = Player.Input.GetState();
            // Multiplying by Mass makes the velocity change independent of mass. With Move.Y = 1
            // and Mass 100, the forward impulse is 100 and the ship gains 1 unit/s each update.
            // Vertical input is weaker at 0.8.
            Vector3 move = Player.Camera.Forward * input.Move.Y * 1f * Mass
                + Player.Camera.Right * input.Move.X * 1f * Mass
                + Player.Camera.Up * input.Move.Z * 0.8f * Mass;
            ApplyImpulse(Position, move);
            
            // The camera sits 12 units behind the ship along its own forward and 3 units up, since
            // subtracting Up × −3 adds 3 × Up.
            Player.Camera.Position = Position - Player.Camera.Forward * 12 - Player.Camera.Up * -3;

            // Sets the angular velocity that would turn the ship from its current orientation to
            // the camera's within a 0.1 time step, so the ship keeps swinging to face where the
            // camera looks.
            AngularVelocity = Util.bepu2xna(EntityRotator.GetAngularVelocity(Util.xna2bepu(Rotation), Util.xna2bepu(Player.Camera.Rotation), 0.1f));
            
            //Firing!
            if (input.FireButton && time.TotalGameTime - lastShot > MinTimeBetweenShots)
            {
                Projectile p = new Projectile(Game);
                p.Rotation = this.Rotation;
                // The projectile starts 6 units ahead, just past the box's 5-unit half-length, so
                // it does not begin inside the ship.
                p.Position = this.Position + this.Forward*6;

                // The shot inherits 20% of the ship's velocity plus 75 units/s along its own
                // forward.
                p.LinearVelocity = LinearVelocity * 0.2f + (p.Forward * 75f);
                lastShot = time.TotalGameTime;
                fireSoundEffect.Play();
            }
        }

        public override void Draw(GameTime time)
        {
            base.Draw(time);
            Util.DrawModel(model, renderCorrection * WorldMatrix, Game.Camera);
        }

        public void Damage()
        {
            ExplosionParticleGenerator.SpawnParticles(Game, Position);
            Player.LivesRemaining--;
            // With 0 lives left the ship survives the hit; only the hit that takes lives to −1
            // destroys it.
            if (Player.LivesRemaining < 0)
            {
                deadSoundEffect.Play();
                Dispose();
            }
            else
                damagedSoundEffect.Play();
        }
    }
}
