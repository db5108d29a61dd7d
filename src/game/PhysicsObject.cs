/*
 * Wraps a physics-engine body so entities can read and write position, rotation, velocities,
 * damping and mass as framework vectors, converting through Util on every access. Until SetShape
 * creates the body, getters return neutral values and setters do nothing. The world matrix is
 * cached and rebuilt lazily from scale, rotation and position when matrixDirty is set. That
 * happens on setter writes and on every engine position update. Collision events from the engine
 * arrive at the virtual OnCollision with the other body's owning entity.
 */
using BEPUphysics.BroadPhaseEntries;
using BEPUphysics.BroadPhaseEntries.Events;
using BEPUphysics.BroadPhaseEntries.MobileCollidables;
using BEPUphysics.CollisionShapes;
using BEPUphysics.Entities;
using BEPUphysics.NarrowPhaseSystems.Pairs;
using Microsoft.Xna.Framework;

namespace asteroids.game
{
    public class PhysicsObject : Entity
    {
        /// <summary>
        /// Subclasses change scale directly, so they must also set matrixDirty or the cached matrix
        /// goes stale.
        /// </summary>
        protected Vector3 scale = Vector3.One;
        protected bool matrixDirty;
        private Matrix worldMatrix;
        private BEPUphysics.Entities.Entity physicsEntity;

        public Vector3 Position
        {
            get
            {
                if(physicsEntity == null) return Vector3.Zero;
                return Util.bepu2xna(physicsEntity.Position);
            }

            set
            {
                if (physicsEntity == null) return;
                physicsEntity.Position = Util.xna2bepu(value);
                matrixDirty = true;
            }
        }

        public Quaternion Rotation
        {
            get
            {
                if (physicsEntity == null) return Quaternion.Identity;
                return Util.bepu2xna(physicsEntity.Orientation);
            }

            set
            {
                if (physicsEntity == null) return;
                physicsEntity.Orientation = Util.xna2bepu(value);
                matrixDirty = true;
            }
        }

        public Matrix WorldMatrix
        {
            get
            {
                if (matrixDirty)
                {
                    // The scale is applied first in model space, then the rotation, then the
                    // translation to the body's position.
                    worldMatrix = Matrix.CreateScale(scale) * Matrix.CreateFromQuaternion(Rotation) * Matrix.CreateTranslation(Position);
                    matrixDirty = false;
                }
                return worldMatrix;
            }
        }

        public Vector3 LinearVelocity
        {
            get
            {
                if (physicsEntity == null) return Vector3.Zero;
                return Util.bepu2xna(physicsEntity.LinearVelocity);
            }

            set
            {
                if(physicsEntity != null)
                physicsEntity.LinearVelocity = Util.xna2bepu(value);
            }
        }

        public Vector3 LinearMomentum
        {
            get
            {
                if (physicsEntity == null) return Vector3.Zero;
                return Util.bepu2xna(physicsEntity.LinearMomentum);
            }
            set
            {
                if (physicsEntity != null)
                    physicsEntity.LinearMomentum = Util.xna2bepu(value);
            }
        }

        public float LinearDamping
        {
            get
            {
                if (physicsEntity == null)
                    return 0;
                return physicsEntity.LinearDamping;
            }
            set
            {
                if (physicsEntity != null)
                    physicsEntity.LinearDamping = value;
            }
        }

        public Vector3 AngularVelocity
        {
            get
            {
                if (physicsEntity == null) return Vector3.Zero;
                return Util.bepu2xna(physicsEntity.AngularVelocity);
            }

            set
            {
                if (physicsEntity != null)
                    physicsEntity.AngularVelocity = Util.xna2bepu(value);
            }
        }

        public float Mass
        {
            get
            {
                // Without a body, Mass reports 1, not 0.
                if (physicsEntity == null) return 1;
                return physicsEntity.Mass;
            }
            set
            {
                if (physicsEntity == null) return;
                physicsEntity.Mass = value;
            }
        }

        public Vector3 Forward
        {
            get
            {
                // Forward is the local +Z axis turned by the current rotation; Right is the local
                // -X axis turned the same way.
                return Vector3.Transform(Vector3.UnitZ, Rotation);
            }
        }

        public Vector3 Right
        {
            get
            {
                return Vector3.Transform(-Vector3.UnitX, Rotation);
            }
        }

        public PhysicsObject(AsteroidsGame game) 
            :base(game)
        {
            worldMatrix = Matrix.Identity;
        }

        /// <summary>
        /// Removing the body from the world stops its events and collisions. Nulling it makes later
        /// property reads fall back to their defaults.
        /// </summary>
        public override void Dispose()
        {
            if (physicsEntity != null)
                Game.World.Remove(physicsEntity);
            physicsEntity = null;
            base.Dispose();
        }

        /// <summary>
        /// Creates the body with mass 1000 and then makes it kinematic, so the engine moves it only
        /// by its own velocities and collisions do not push it.
        /// </summary>
        protected void SetShape(EntityShape shape)
        {
            SetShape(shape, 1000);
            physicsEntity.BecomeKinematic();
        }

        protected void SetShape(EntityShape shape, float mass)
        {
            BEPUphysics.Entities.Entity newEntity = new BEPUphysics.Entities.Entity(shape, mass);
            if (physicsEntity != null)
            {
                // A replacement body keeps the old body's world transform. Velocities are not
                // copied, and the old body leaves the world so only one stays simulated.
                newEntity.WorldTransform = physicsEntity.WorldTransform;
                Game.World.Remove(physicsEntity);
            }
            physicsEntity = newEntity;
            // The Tag links the engine body back to this object; the collision handler relies on
            // it to find the entity on each side of a pair.
            physicsEntity.Tag = this;
            Game.World.Add(physicsEntity);

            physicsEntity.PositionUpdated += PhysicsEntity_PositionUpdated;
            physicsEntity.CollisionInformation.Events.InitialCollisionDetected +=
                new InitialCollisionDetectedEventHandler<EntityCollidable>(OnInitialCollisionDetected);
        }

        private void OnInitialCollisionDetected(EntityCollidable sender, Collidable other, CollidablePairHandler pair)
        {
            // The pair reports both bodies, so the side whose Tag is not this one is passed on.
            // The cast requires every colliding body's Tag to be an Entity.
            if (pair.EntityA.Tag == this)
                OnCollision((Entity)pair.EntityB.Tag);
            else
                OnCollision((Entity)pair.EntityA.Tag);
        }

        private void PhysicsEntity_PositionUpdated(BEPUphysics.Entities.Entity obj)
        {
            matrixDirty = true;
        }

        protected void ApplyImpulse(Vector3 point, Vector3 impulse)
        {
            // Needs a body: calling this before SetShape or after Dispose throws a
            // NullReferenceException.
            physicsEntity.ApplyImpulse(Util.xna2bepu(point), Util.xna2bepu(impulse));
        }

        protected virtual void OnCollision(Entity other)
        {

        }
    }
}
