/*
 * Static helpers shared by the game: degree conversion, drawing a model through its BasicEffects,
 * the angle between two orientations, componentwise conversion between the BEPUphysics and XNA
 * vector and quaternion types, and a clamped linear interpolation.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using BEPUphysics.BroadPhaseEntries;

namespace asteroids
{
    class Util
    {
        public static float ToRadians(float val)
        {
            // For example, 180 degrees gives pi and -90 gives -pi/2.
            return (float)(val * (Math.PI / 180.0));
        }

        public static void DrawModel(Model model, Matrix worldMatrix, Camera camera) {
            // Full opacity with default lighting.
            DrawModel(model, worldMatrix, camera, 1f, true);
        }

        public static void DrawModel(Model model, Matrix worldMatrix, Camera camera, float opacity, Boolean lighting) {
            foreach (var mesh in model.Meshes)
            {
                // Each mesh effect is cast to BasicEffect, so a model that uses any other effect
                // type throws here.
                foreach (BasicEffect effect in mesh.Effects)
                {
                    if (lighting)
                    {
                        effect.EnableDefaultLighting();
                    }
                    else
                    {
                        effect.LightingEnabled = false;
                    }
                    effect.World = worldMatrix;
                    effect.View = camera.View;
                    effect.Projection = camera.Projection;
                    // Alpha blending is set on the device and stays set after this method returns.
                    effect.GraphicsDevice.BlendState = BlendState.AlphaBlend;
                    effect.Alpha = opacity;
                }
                mesh.Draw();
            }
        }

        /// <summary>
        /// Rotation angle of the quaternion that takes a to b: twice the acos of its W component,
        /// which is clamped to [-1, 1] since rounding can take it just past 1.
        /// </summary>
        public static float angleBetween(Quaternion a, Quaternion b)
        {
            Quaternion inv = Quaternion.Inverse(a);
            Quaternion diff = b * inv;
            double angle = Math.Acos(MathHelper.Clamp(diff.W, -1f, 1f)) * 2.0;
            // q and -q are the same rotation, so angles above pi are folded back; for example
            // 3pi/2 becomes pi/2, which keeps the result in [0, pi].
            if (angle > Math.PI)
            {
                angle = 2.0 * Math.PI - angle;
            }
            return (float) angle;
        }

        public static Vector3 bepu2xna(BEPUutilities.Vector3 vec)
        {
            return new Vector3(vec.X, vec.Y, vec.Z);
        }

        public static Quaternion bepu2xna(BEPUutilities.Quaternion quat)
        {
            return new Quaternion(quat.X, quat.Y, quat.Z, quat.W);
        }

        public static BEPUutilities.Vector3 xna2bepu(Vector3 vec)
        {
            return new BEPUutilities.Vector3(vec.X, vec.Y, vec.Z);
        }

        public static BEPUutilities.Quaternion xna2bepu(Quaternion quat)
        {
            return new BEPUutilities.Quaternion(quat.X, quat.Y, quat.Z, quat.W);
        }

        public static float Lerp(float a, float b, float t)
        {
            // t is clamped to [0, 1], so Lerp(2, 4, 1.5) returns 4 rather than 5.
            t = Math.Min(Math.Max(t, 0), 1);
            return (1.0f - t) * a + t * b;
        }
    }
}
