/*
 * Builds the arena's collision surface from a hollow sphere model and shows the model only when a
 * ship strays outside it. LoadContent turns every model triangle into a thin convex hull tagged
 * with the arena and adds it to the game world, after removing any hulls left from an earlier
 * load. Dispose removes those hulls again. Draw fades the model in as the farthest ship moves
 * beyond the arena radius.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BEPUphysics.Entities;
using Microsoft.Xna.Framework;
using BEPUphysics.Entities.Prefabs;
using BEPUphysics;
using Microsoft.Xna.Framework.Graphics;

namespace asteroids.game
{
    public class Arena : Entity
    {
        /// <summary>
        /// Rotates the model -90 degrees about X and then 180 degrees about Y, before the world
        /// transform is applied.
        /// </summary>
        private static readonly Matrix renderCorrection = Matrix.CreateFromAxisAngle(Vector3.UnitX, Util.ToRadians( -90))
            * Matrix.CreateFromAxisAngle(Vector3.UnitY, Util.ToRadians(180));

        private BEPUphysics.Entities.Entity[] physicsEntities;
        private Model model;
        private readonly float Scale;

        public Arena(AsteroidsGame game, float scale) : base(game) {
            this.Scale = scale;
        }

        public override void LoadContent() {
            base.LoadContent();
            CleanUpPhysicsEntities();

            model = Game.Content.Load<Model>("arenas/hollowSphere");

            BEPUutilities.Vector3[] vertices;
            int[] indices;
            ModelDataExtractor.GetVerticesAndIndicesFromModel(model, out vertices, out indices);

            int triCount = indices.Length / 3;
            // With a scale of 2, a model vertex 1000 units out ends up at 20.
            float arenaScale = 0.01f * this.Scale;

            physicsEntities = new BEPUphysics.Entities.Entity[triCount];
            for (int i = 0; i < triCount; i++) {
                BEPUutilities.Vector3[] points = new BEPUutilities.Vector3[4];
                points[0] = vertices[indices[i * 3]] * arenaScale;
                points[1] = vertices[indices[i * 3 + 1]] * arenaScale;
                points[2] = vertices[indices[i * 3 + 2]] * arenaScale;
                BEPUutilities.Vector3 facePos = (points[0] + points[1] + points[2]) / 3.0f;
                BEPUutilities.Vector3 v = points[1] - points[2];
                BEPUutilities.Vector3 w = points[1] - points[0];
                BEPUutilities.Vector3 normal = BEPUutilities.Vector3.Cross(v, w);
                // A fourth point, a tiny step from the centroid along the unnormalized face
                // normal, lifts the hull off the triangle's plane so that it has volume.
                points[3] = facePos - normal * -0.0001f;

                BEPUphysics.Entities.Entity ent = new ConvexHull(points);
                ent.Tag = this;
                physicsEntities[i] = ent;
                Game.World.Add(ent);
            }
        }
        private void CleanUpPhysicsEntities() {
            if (physicsEntities != null) {
                foreach (BEPUphysics.Entities.Entity e in physicsEntities) {
                    Game.World.Remove(e);
                }
            }
        }

        public override void Draw(GameTime time) {
            base.Draw(time);
            
            // If a ship is outside the arena, draw the arena with increasing opacity.
            float maxDistFromOrigin = 0f;
            foreach (Player p in Game.Players) {
                maxDistFromOrigin = Math.Max(p.Ship.Position.Length(), maxDistFromOrigin);
            }

            // Example with a scale of 1: the arena radius is 18. A ship 25.5 from the origin gives
            // 0.85 × min(7.5 / 15, 1) = 0.425 opacity, and at 33 or farther the opacity stays at
            // 0.85.
            float arenaSize = 18f * Scale;
            if (maxDistFromOrigin > arenaSize) {
                float fadefactor = 0.85f * Math.Min((maxDistFromOrigin - arenaSize) / (20f - 5f), 1);

                // A new rasterizer state is made on each draw that shows the model.
                RasterizerState r = new RasterizerState();
                r.CullMode = CullMode.CullClockwiseFace;
                Game.GraphicsDevice.RasterizerState = r;

                Util.DrawModel(model, renderCorrection * Matrix.CreateScale(Scale), Game.Camera, fadefactor, true);
            }
        }

        public override void Dispose() {
            base.Dispose();
            CleanUpPhysicsEntities();
        }
    }
}
