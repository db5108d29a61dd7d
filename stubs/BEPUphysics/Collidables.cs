// Stand-in for BEPUphysics' collidables, contact events and pair handlers over Jitter2.
using BEPUphysics.BroadPhaseEntries.Events;
using BEPUphysics.BroadPhaseEntries.MobileCollidables;
using BEPUphysics.Entities;
using BEPUphysics.NarrowPhaseSystems.Pairs;

namespace BEPUphysics.BroadPhaseEntries
{
    public abstract class BroadPhaseEntry
    {
        public abstract BEPUutilities.BoundingBox BoundingBox { get; }
    }

    public abstract class Collidable : BroadPhaseEntry
    {
    }
}

namespace BEPUphysics.BroadPhaseEntries.MobileCollidables
{
    public class EntityCollidable : Collidable
    {
        private readonly Entity entity;

        internal EntityCollidable(Entity entity)
        {
            this.entity = entity;
            Events = new ContactEventManager<EntityCollidable>(this);
        }

        public ContactEventManager<EntityCollidable> Events { get; private set; }

        public override BEPUutilities.BoundingBox BoundingBox
        {
            get { return entity.BoundingBox; }
        }
    }
}

namespace BEPUphysics.BroadPhaseEntries.Events
{
    public delegate void InitialCollisionDetectedEventHandler<T>(T sender, Collidable other, CollidablePairHandler pair);

    public class ContactEventManager<T> where T : Collidable
    {
        private readonly T owner;

        internal ContactEventManager(T owner)
        {
            this.owner = owner;
        }

        /// <summary>
        /// Raised once, after the step, when the owner first touches another collidable.
        /// </summary>
        public event InitialCollisionDetectedEventHandler<T> InitialCollisionDetected;

        internal void OnInitialCollisionDetected(Entity other, CollidablePairHandler pair)
        {
            InitialCollisionDetected?.Invoke(owner, other.CollisionInformation, pair);
        }
    }
}

namespace BEPUphysics.NarrowPhaseSystems.Pairs
{
    public class CollidablePairHandler
    {
        internal CollidablePairHandler(Entity a, Entity b)
        {
            EntityA = a;
            EntityB = b;
        }

        public Entity EntityA { get; private set; }
        public Entity EntityB { get; private set; }
    }
}
