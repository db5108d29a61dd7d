/*
 * Base for pickups: a physics box that spins in place and, when a ship touches it, calls the
 * subclass's Activate once for that ship's player, then fades out and disposes itself. Update
 * records the latest game time because collision callbacks have none. OnCollision stamps the
 * pickup with that time, and both Update and Draw measure the fade from the stamp.
 */
using System;
using BEPUphysics.CollisionShapes.ConvexShapes;
using Microsoft.Xna.Framework;
using BEPUphysics.Paths.PathFollowing;
using Microsoft.Xna.Framework.Graphics;

namespace asteroids.game
{
    public abstract class Powerup : PhysicsObject
    {
        protected abstract void Activate(Player player);

        private bool active
        {
            // A zero pickup time means the powerup has not been collected yet.
            get { return pickedUpTime == TimeSpan.Zero; }
        }

        private TimeSpan pickedUpTime = TimeSpan.Zero;
        private TimeSpan lastTick;
        private const float FADE_TIME = 1.25f;
        protected Model model;
        private static readonly Matrix renderCorrection = Matrix.CreateFromAxisAngle(Vector3.UnitX, Util.ToRadians(-90))
            * Matrix.CreateFromAxisAngle(Vector3.UnitY, Util.ToRadians(180));

        public Powerup(AsteroidsGame game) : base(game) {
            SetShape(new BoxShape(5, 5, 1), 100);
            Position = new Vector3(0, 0, 40);
        }

        public override void LoadContent() {
            model = Game.Content.Load<Model>("powerups/powerup");
        }

        public override void Update(GameTime time)
        {
            lastTick = time.TotalGameTime;

            // The target yaw turns at 2 radians per second and wraps to [0, 2pi).
            float angle = (float) (time.TotalGameTime.TotalSeconds * 2 % (Math.PI * 2));
            Quaternion flat = Quaternion.CreateFromAxisAngle(Vector3.Up, angle);
            AngularVelocity = Util.bepu2xna(EntityRotator.GetAngularVelocity(Util.xna2bepu(Rotation), Util.xna2bepu(flat), 0.85f));

            if (!active && time.TotalGameTime - pickedUpTime > TimeSpan.FromSeconds(FADE_TIME)) {
                Dispose();
            }
        }

        public override void Draw(GameTime time) {
            Game.GraphicsDevice.RasterizerState = RasterizerState.CullClockwise;

            // After pickup the opacity falls linearly to 0 over FADE_TIME seconds; 0.625 s after
            // pickup it is 0.625.
            float opacity = active ? FADE_TIME : Util.Lerp(FADE_TIME, 0, (float) (time.TotalGameTime - pickedUpTime).TotalSeconds / FADE_TIME);
            Util.DrawModel(model, renderCorrection * WorldMatrix, Game.Camera, opacity, true);
        }

        protected override void OnCollision(Entity other)
        {
            // Once an Update has run, the stamp is nonzero, so later contacts no longer activate
            // the powerup.
            if (other is Ship && active)
            {
                pickedUpTime = lastTick;
                Activate((other as Ship).Player);
            }
        }
    }
}
