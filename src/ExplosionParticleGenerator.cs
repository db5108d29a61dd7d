/*
 * Spawns a burst of fifteen orange particles around a point, each moving outward and fading over
 * its lifetime.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using asteroids.game;

namespace asteroids
{
    class ExplosionParticleGenerator
    {
        /// <summary>
        /// The murderous explosion particle :^)
        /// </summary>
        private class ExplosionParticle : Particle
        {
            public override void Update(GameTime time)
            {
                base.Update(time);

                // slowly fade
                Color.A = (byte)((1 - (NormalizedTime * NormalizedTime)) * 188f);
            }
        }
        static Random rand = new Random();
        public static void SpawnParticles(AsteroidsGame game, Vector3 center)
        {
            Texture2D texture = game.Content.Load<Texture2D>("particles/circle");

            for (int i = 0; i < 15; i++)
            {
                var particle = new ExplosionParticle();
                particle.Texture = texture;
                // Random.Next excludes its upper bound, so red is 238 to 254, green 130 to 149 and
                // blue 25 to 34.
                particle.Color = new Color(rand.Next(238, 255), rand.Next(130, 150), rand.Next(25, 35), 188);
                particle.Lifetime = 1f;
                // Each offset is Next(-20, 20) * 0.1, so it runs from -2.0 to 1.9 on each axis.
                particle.Position = center + new Vector3(rand.Next(-20, 20) * 0.1f,
                    rand.Next(-20, 20) * 0.1f,
                    rand.Next(-20, 20) * 0.1f);
                // Unit speed straight out from the center; a particle with no offset stays there.
                if (particle.Position != center)
                    particle.Velocity = Vector3.Normalize(particle.Position - center) * 1;
                particle.Scale = new Vector2(0.2f, 0.2f);
                game.Particles.AddParticle(particle);
            }
        }
    }
}
