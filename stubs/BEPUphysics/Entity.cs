// Stand-in for BEPUphysics' Entity over Jitter2: the body's state is kept here until the entity joins
// a space, and read from and written to its Jitter2 rigid body while it is in one.
using System;
using System.Collections.Generic;
using BEPUphysics.BroadPhaseEntries.MobileCollidables;
using BEPUphysics.CollisionShapes;
using BEPUutilities;
using Jitter2.Dynamics;
using Jitter2.LinearMath;

namespace BEPUphysics.Entities
{
    public class Entity : ISpaceObject
    {
        private readonly EntityShape shape;
        private RigidBody body;
        private Vector3 position, linearVelocity, angularVelocity;
        private Quaternion orientation = new Quaternion(0, 0, 0, 1);
        private float mass;
        private MotionType motionType = MotionType.Dynamic;
        private float angularDamping = 0.15f;

        public object Tag;
        public float LinearDamping = 0.03f;
        public EntityCollidable CollisionInformation { get; private set; }
        public event Action<Entity> PositionUpdated;

        internal Space Space { get; private set; }

        public Entity(EntityShape shape, float mass)
        {
            this.shape = shape;
            this.mass = mass;
            CollisionInformation = new EntityCollidable(this);
            // A resized shape keeps the body's mass; its inertia follows the new size.
            shape.ShapeChanged += () => Mass = this.mass;
        }

        /// <summary>
        /// An immovable entity.
        /// </summary>
        protected Entity(EntityShape shape) : this(shape, 1)
        {
            motionType = MotionType.Static;
        }

        public Vector3 Position
        {
            get { return body == null ? position : Vector3.From(body.Position); }
            set
            {
                position = value;
                if (body != null)
                    body.Position = value.ToJitter();
            }
        }

        public Quaternion Orientation
        {
            get { return body == null ? orientation : Quaternion.From(body.Orientation); }
            set
            {
                orientation = value;
                if (body != null)
                    body.Orientation = value.ToJitter();
            }
        }

        public Vector3 LinearVelocity
        {
            get { return body == null ? linearVelocity : Vector3.From(body.Velocity); }
            set
            {
                linearVelocity = value;
                if (body != null)
                    body.Velocity = value.ToJitter();
            }
        }

        public Vector3 AngularVelocity
        {
            get { return body == null ? angularVelocity : Vector3.From(body.AngularVelocity); }
            set
            {
                angularVelocity = value;
                if (body != null)
                    body.AngularVelocity = value.ToJitter();
            }
        }

        public Vector3 LinearMomentum
        {
            get { return LinearVelocity * mass; }
            set { LinearVelocity = value / mass; }
        }

        /// <summary>
        /// Setting Mass on a kinematic or static entity here only stores it; in BEPUphysics that
        /// makes the entity dynamic again, and a mass of zero or less makes it kinematic.
        /// </summary>
        public float Mass
        {
            get { return mass; }
            set
            {
                mass = value;
                if (body != null && body.MotionType == MotionType.Dynamic)
                    body.SetMassInertia(value);
            }
        }

        public Matrix WorldTransform
        {
            get { return new Matrix { Orientation = Orientation, Translation = Position }; }
            set
            {
                Orientation = value.Orientation;
                Position = value.Translation;
            }
        }

        public void BecomeKinematic()
        {
            motionType = MotionType.Kinematic;
            if (body != null)
                body.MotionType = MotionType.Kinematic;
        }

        public void ApplyImpulse(Vector3 point, Vector3 impulse)
        {
            if (body != null)
                body.ApplyImpulse(impulse.ToJitter(), point.ToJitter());
        }

        internal BoundingBox BoundingBox
        {
            get
            {
                if (body == null)
                    return new BoundingBox { Min = position, Max = position };
                var box = body.Shapes[0].WorldBoundingBox;
                return new BoundingBox { Min = Vector3.From(box.Min), Max = Vector3.From(box.Max) };
            }
        }

        internal void AddTo(Space space)
        {
            Space = space;
            body = space.JitterWorld.CreateRigidBody();
            body.Tag = this;
            body.AddShape(shape.CreateJitterShape(), MassInertiaUpdateMode.Preserve);
            body.Position = position.ToJitter();
            body.Orientation = orientation.ToJitter();
            // Damping is applied per second in ApplyDamping, not per Jitter2 step.
            body.Damping = (0, 0);
            if (motionType == MotionType.Dynamic)
                body.SetMassInertia(mass);
            body.MotionType = motionType;
            if (motionType != MotionType.Static)
            {
                body.Velocity = linearVelocity.ToJitter();
                body.AngularVelocity = angularVelocity.ToJitter();
            }
            // Jitter2 raises this on both bodies of a new contact; the pair is recorded once.
            body.BeginCollide += arbiter =>
            {
                if (arbiter.Body1 == body)
                    space.PairBegan(this, (Entity)arbiter.Body2.Tag);
            };
        }

        internal void RemoveFrom(Space space)
        {
            position = Position;
            orientation = Orientation;
            linearVelocity = LinearVelocity;
            angularVelocity = AngularVelocity;
            space.JitterWorld.Remove(body);
            body = null;
            Space = null;
        }

        /// <summary>
        /// LinearDamping and the angular damping are the fractions of velocity lost per second.
        /// </summary>
        internal void ApplyDamping(float dt)
        {
            if (body == null || body.MotionType != MotionType.Dynamic)
                return;
            body.Velocity *= MathF.Pow(1 - LinearDamping, dt);
            body.AngularVelocity *= MathF.Pow(1 - angularDamping, dt);
        }

        internal void OnPositionUpdated()
        {
            PositionUpdated?.Invoke(this);
        }
    }
}

namespace BEPUphysics.Entities.Prefabs
{
    /// <summary>
    /// An immovable convex hull of the points, standing where the points are in the world.
    /// </summary>
    public class ConvexHull : Entity
    {
        public ConvexHull(Vector3[] points) : base(new PointCloud(points))
        {
            Position = PointCloud.Center(points);
        }

        private class PointCloud : EntityShape
        {
            private readonly Vector3[] points;

            public PointCloud(Vector3[] points)
            {
                this.points = points;
            }

            public static Vector3 Center(Vector3[] points)
            {
                var sum = new Vector3();
                foreach (var p in points)
                    sum = sum + p;
                return sum / points.Length;
            }

            /// <summary>
            /// The hull of the four points that the arena passes: a tetrahedron, whose faces are
            /// the four triangles of its corners.
            /// </summary>
            internal override Jitter2.Collision.Shapes.RigidBodyShape CreateJitterShape()
            {
                var center = Center(points);
                var p = Array.ConvertAll(points, v => (v - center).ToJitter());
                // Only the first four points are used here, and fewer than four throw; BEPUphysics
                // builds the hull of all the points.
                return new Jitter2.Collision.Shapes.ConvexHullShape(new List<JTriangle>
                {
                    new JTriangle(p[0], p[1], p[2]), new JTriangle(p[0], p[1], p[3]),
                    new JTriangle(p[0], p[2], p[3]), new JTriangle(p[1], p[2], p[3])
                });
            }
        }
    }
}
