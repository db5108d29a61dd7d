// Stand-in for BEPUphysics' Space over Jitter2: one Jitter2 world with no gravity and no sleep.
using System;
using System.Collections.Generic;
using BEPUphysics.Entities;
using BEPUphysics.NarrowPhaseSystems.Pairs;
using Jitter2;

namespace BEPUphysics
{
    public interface ISpaceObject
    {
    }

    public class Space
    {
        internal readonly World JitterWorld = new World();
        private readonly List<Entity> entities = new List<Entity>();
        private readonly List<CollidablePairHandler> newPairs = new List<CollidablePairHandler>();

        public Space()
        {
            JitterWorld.Gravity = Jitter2.LinearMath.JVector.Zero;
            JitterWorld.AllowDeactivation = false;
        }

        public IEnumerable<Entity> Entities
        {
            get { return entities; }
        }

        public void Add(ISpaceObject obj)
        {
            var entity = (Entity)obj;
            entity.AddTo(this);
            entities.Add(entity);
        }

        public void Remove(ISpaceObject obj)
        {
            var entity = (Entity)obj;
            if (entities.Remove(entity))
                entity.RemoveFrom(this);
        }

        /// <summary>
        /// Called by a body when Jitter2 reports that it has begun to touch another.
        /// </summary>
        internal void PairBegan(Entity a, Entity b)
        {
            newPairs.Add(new CollidablePairHandler(a, b));
        }

        /// <summary>
        /// Steps the world by dt seconds, then raises every entity's PositionUpdated and, once the
        /// step is over, the InitialCollisionDetected events of the pairs that began to touch in it.
        /// </summary>
        public void Update(float dt)
        {
            if (dt <= 0)
                return;

            foreach (var entity in entities)
                entity.ApplyDamping(dt);

            JitterWorld.Step(dt, false);

            foreach (var entity in entities)
                entity.OnPositionUpdated();

            var pairs = newPairs.ToArray();
            newPairs.Clear();
            foreach (var pair in pairs)
            {
                // A handler may have removed either body already; a removed body collides no more.
                if (pair.EntityA.Space != this || pair.EntityB.Space != this)
                    continue;
                pair.EntityA.CollisionInformation.Events.OnInitialCollisionDetected(pair.EntityB, pair);
                if (pair.EntityA.Space != this || pair.EntityB.Space != this)
                    continue;
                pair.EntityB.CollisionInformation.Events.OnInitialCollisionDetected(pair.EntityA, pair);
            }
        }
    }
}
