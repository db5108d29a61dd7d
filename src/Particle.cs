/*
 * A sprite particle that moves and spins at constant rates until its lifetime runs out;
 * ParticleManager updates it each frame, removes it once Expired is true, and draws it in its own
 * sprite batch.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace asteroids
{
    public class Particle
    {
        public Vector3 Position;
        public Vector3 Velocity;
        public Texture2D Texture;

        public float Angle;
        public float AngularVelocity;

        public Color Color = Color.White;
        public Vector2 Scale = Vector2.One;

        protected float ElapsedTime = 0f;
        public float Lifetime;
        public float NormalizedTime {
            // Fraction of the lifetime used, capped at 1: 0.5 s elapsed of a 2 s lifetime gives
            // 0.25.
            get { return Math.Min(ElapsedTime / Lifetime, 1f); }
        }

        public bool Expired() {
            return ElapsedTime >= Lifetime;
        }

        public virtual void Update(GameTime time) {
            float s = (float) time.ElapsedGameTime.TotalSeconds;

            Position = Position + Velocity * s;
            Angle = Angle + AngularVelocity * s;
            ElapsedTime += s;
        }

        public virtual void Draw(GameTime time, SpriteBatch sb, Camera cam) {
            Vector3 pos3d = Vector3.Transform(Position, cam.View);
            Vector2 pos2d = new Vector2(pos3d.X, pos3d.Y);
            // The view-space Z becomes the sprite's layer depth.
            sb.Draw(Texture, pos2d, null, Color, Angle, Vector2.Zero, Scale, SpriteEffects.None, pos3d.Z);
        }
    }
}
