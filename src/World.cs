/*
 * Wraps a BEPUphysics Space. Game objects add and remove physics entries through Add and Remove,
 * Update steps the simulation by the frame's elapsed seconds, and DebugDraw reads the space's
 * entities back to draw their bounding boxes. The Game reference gives access to the graphics
 * device and the camera.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using BEPUphysics.BroadPhaseEntries;
using asteroids.game;
using BEPUphysics;
using Microsoft.Xna.Framework;
using BEPUphysics.Entities;

namespace asteroids
{
    public class World
    {
        public AsteroidsGame Game
        {
            get;
            private set;
        }

        private Space space;

        public World(AsteroidsGame game)
        {
            this.Game = game;
            this.space = new Space();
        }

        public void Add(ISpaceObject obj)
        {
            space.Add(obj);
        }

        public void Remove(ISpaceObject obj)
        {
            space.Remove(obj);
        }

        public void Update(GameTime gameTime)
        {
            // The step length follows the frame time, so a slow frame advances the simulation by a
            // longer interval.
            space.Update((float)gameTime.ElapsedGameTime.TotalSeconds);
        }

        /// <summary>
        /// Draws each non-ship body's bounding box as a translucent purple solid for debugging. A
        /// new effect is created on every call and disposed at its end.
        /// </summary>
        public void DebugDraw()
        {
            // The blend and rasterizer states set here are not restored, so they carry over to
            // whatever draws next.
            Game.GraphicsDevice.BlendState = BlendState.AlphaBlend;

            BasicEffect e = new BasicEffect(Game.GraphicsDevice);
            e.DiffuseColor = new Vector3(0.6f, 0f, 1f);
            e.Alpha = 0.5f;
            e.World = Matrix.Identity;
            // View and projection come from the game's main camera, not from a player's camera.
            e.View = Game.Camera.View;
            e.Projection = Game.Camera.Projection;

            Game.GraphicsDevice.RasterizerState = RasterizerState.CullNone;

            // One buffer is reused for every entity; all 24 vertices are overwritten before each
            // draw.
            VertexPositionColor[] vertices = new VertexPositionColor[24];

            foreach (BEPUphysics.Entities.Entity entity in space.Entities) {
                if (entity.Tag is Ship) continue;

                BEPUutilities.BoundingBox box = entity.CollisionInformation.BoundingBox;
                // GetCorners gives eight points; the 24 vertices below pick from them to form
                // eight triangles of three vertices each.
                BEPUutilities.Vector3[] corners = box.GetCorners();
                vertices[0].Position = Util.bepu2xna(corners[0]);
                vertices[1].Position = Util.bepu2xna(corners[1]);
                vertices[2].Position = Util.bepu2xna(corners[2]);
                // Copying whole vertices reuses the corner positions already set at indices 0 and
                // 2.
                vertices[3] = vertices[0];
                vertices[4].Position = Util.bepu2xna(corners[3]);
                vertices[5] = vertices[2];
                vertices[6].Position = Util.bepu2xna(corners[4]);
                vertices[7].Position = Util.bepu2xna(corners[6]);
                vertices[8].Position = Util.bepu2xna(corners[5]);
                vertices[9].Position = Util.bepu2xna(corners[4]);
                vertices[10].Position = Util.bepu2xna(corners[6]);
                vertices[11].Position = Util.bepu2xna(corners[7]);

                vertices[12].Position = Util.bepu2xna(corners[2]);
                vertices[13].Position = Util.bepu2xna(corners[3]);
                vertices[14].Position = Util.bepu2xna(corners[7]);
                vertices[15].Position = Util.bepu2xna(corners[2]);
                vertices[16].Position = Util.bepu2xna(corners[6]);
                vertices[17].Position = Util.bepu2xna(corners[7]);

                vertices[18].Position = Util.bepu2xna(corners[4]);
                vertices[19].Position = Util.bepu2xna(corners[1]);
                vertices[20].Position = Util.bepu2xna(corners[0]);
                vertices[21].Position = Util.bepu2xna(corners[5]);
                vertices[22].Position = Util.bepu2xna(corners[1]);
                vertices[23].Position = Util.bepu2xna(corners[4]);

                foreach (EffectPass pass in e.CurrentTechnique.Passes)
                {
                    pass.Apply();
                    // The vertex colors are never set; the color comes from the effect's
                    // DiffuseColor and Alpha, because vertex coloring stays disabled on the
                    // effect.
                    Game.GraphicsDevice.DrawUserPrimitives(PrimitiveType.TriangleList, vertices, 0, 8);
                }
            }
            e.Dispose();
        }
    }
}
