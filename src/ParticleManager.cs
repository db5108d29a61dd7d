/*
 * Owns the live particles: Update advances each one and drops the expired ones, and Draw renders
 * them all in one additive sprite batch whose effect projects the view-space positions each
 * particle computes. Initialize must run before Draw, since it creates the batch and the effect
 * from the game's graphics device.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace asteroids
{
    public class ParticleManager
    {
        private AsteroidsGame game;
        private SpriteBatch spriteBatch;
        private List<Particle> particles = new List<Particle>();
        private BasicEffect effect;

        public ParticleManager(AsteroidsGame asteroidsGame) {
            this.game = asteroidsGame;
        }

        public void Initialize() {
            spriteBatch = new SpriteBatch(game.GraphicsDevice);
            effect = new BasicEffect(game.GraphicsDevice);
        }

        public void AddParticle(Particle p) {
            particles.Add(p);
        }

        public void Update(GameTime time) {
            // Walks backwards so RemoveAt does not shift a particle that has not been visited yet.
            for (int i = particles.Count - 1; i >= 0; i--) {
                Particle particle = particles[i];
                particle.Update(time);
                if (particle.Expired()) {
                    particles.RemoveAt(i);
                }
            }
        }

        public void Draw(GameTime time) {
            effect.World = Matrix.Identity;
            effect.View = Matrix.Identity;
            effect.Projection = game.Camera.Projection;
            effect.VertexColorEnabled = true;
            effect.TextureEnabled = true;

            // Additive blending with read-only depth: solid geometry can hide particles, but
            // particles write no depth and so do not hide one another.
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Additive, null, DepthStencilState.DepthRead, RasterizerState.CullNone, effect, null);

            foreach (Particle particle in particles) {
                particle.Draw(time, spriteBatch, game.Camera);
            }

            spriteBatch.End();
            // Restores the device states the batch changed, so later 3D drawing starts from known
            // states.
            game.GraphicsDevice.BlendState = BlendState.Opaque;
            game.GraphicsDevice.DepthStencilState = DepthStencilState.Default;
            game.GraphicsDevice.SamplerStates[0] = SamplerState.LinearWrap;
        }
    }
}
