// Stand-in for BEPUphysics' collision shapes over Jitter2: each makes the Jitter2 shape of its body.
using System;
using Jitter2.Collision.Shapes;

namespace BEPUphysics.CollisionShapes
{
    public abstract class EntityShape
    {
        /// <summary>
        /// Raised when the shape's size changes, so that its body can take the new size in.
        /// </summary>
        internal event Action ShapeChanged;

        internal abstract RigidBodyShape CreateJitterShape();

        protected void OnShapeChanged()
        {
            ShapeChanged?.Invoke();
        }
    }
}

namespace BEPUphysics.CollisionShapes.ConvexShapes
{
    public class SphereShape : EntityShape
    {
        private float radius;
        private Jitter2.Collision.Shapes.SphereShape jitterShape;

        public SphereShape(float radius)
        {
            this.radius = radius;
        }

        public float Radius
        {
            get { return radius; }
            set
            {
                radius = value;
                if (jitterShape != null)
                    jitterShape.Radius = value;
                OnShapeChanged();
            }
        }

        internal override RigidBodyShape CreateJitterShape()
        {
            return jitterShape = new Jitter2.Collision.Shapes.SphereShape(radius);
        }
    }

    /// <summary>
    /// A box of the given full extents along X, Y and Z.
    /// </summary>
    public class BoxShape : EntityShape
    {
        private readonly float width, height, length;

        public BoxShape(float width, float height, float length)
        {
            this.width = width;
            this.height = height;
            this.length = length;
        }

        internal override RigidBodyShape CreateJitterShape()
        {
            return new Jitter2.Collision.Shapes.BoxShape(width, height, length);
        }
    }

    /// <summary>
    /// A capsule along local Y: a cylinder of the given length capped by two half-spheres.
    /// </summary>
    public class CapsuleShape : EntityShape
    {
        private readonly float length, radius;

        public CapsuleShape(float length, float radius)
        {
            this.length = length;
            this.radius = radius;
        }

        internal override RigidBodyShape CreateJitterShape()
        {
            return new Jitter2.Collision.Shapes.CapsuleShape(radius, length);
        }
    }
}
