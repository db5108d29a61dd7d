// Stand-in for BEPUphysics' path following over Jitter2: the angular velocity between two orientations.
using System;
using BEPUutilities;

namespace BEPUphysics.Paths.PathFollowing
{
    public class EntityRotator
    {
        /// <summary>
        /// The world-space angular velocity that turns start into end in dt seconds, the short way
        /// round.
        /// </summary>
        public static Vector3 GetAngularVelocity(Quaternion start, Quaternion end, float dt)
        {
            // delta = end * conjugate(start), so that delta * start = end.
            float x = -end.W * start.X + end.X * start.W - end.Y * start.Z + end.Z * start.Y;
            float y = -end.W * start.Y + end.Y * start.W - end.Z * start.X + end.X * start.Z;
            float z = -end.W * start.Z + end.Z * start.W - end.X * start.Y + end.Y * start.X;
            float w = end.W * start.W + end.X * start.X + end.Y * start.Y + end.Z * start.Z;
            if (w < 0)
            {
                x = -x;
                y = -y;
                z = -z;
                w = -w;
            }
            float sinHalf = (float)Math.Sqrt(x * x + y * y + z * z);
            if (sinHalf < 1e-6f)
                return new Vector3();
            float angle = 2 * (float)Math.Atan2(sinHalf, w);
            return new Vector3(x, y, z) * (angle / (sinHalf * dt));
        }
    }
}
