/*
 * Keeps the live entity list and puts every add and remove in a pending queue. The queue is
 * applied at the start of each Initialize, LoadContent, Update, Draw and DisposeAll pass, so the
 * loops never see the list change mid-iteration. Entities that arrive after Initialize or
 * LoadContent has run get those calls when they are added.
 */
using System.Collections.Generic;

using Microsoft.Xna.Framework;

namespace asteroids.game
{
    public class EntityManager
    {
        private bool initialized;
        private bool loadedContent;
        private List<Entity> entities = new List<Entity>();
        private List<Entity> pendingAdds = new List<Entity>();
        private List<Entity> pendingRemoves = new List<Entity>();

        public EntityManager()
        {

        }

        public void Register(Entity entity)
        {
            pendingAdds.Add(entity);
        }

        public void Unregister(Entity entity)
        {
            pendingRemoves.Add(entity);
        }

        /// <summary>
        /// Adds are applied before removes. An entity created and disposed between two passes is
        /// therefore added and removed in the same call, but its Initialize and LoadContent still
        /// run.
        /// </summary>
        private void HandlePending()
        {
            foreach (Entity e in pendingAdds)
            {
                entities.Add(e);
                if (initialized)
                    e.Initialize();
                if (loadedContent)
                    e.LoadContent();
            }
            foreach (Entity e in pendingRemoves)
            {
                entities.Remove(e);
            }
            pendingAdds.Clear();
            pendingRemoves.Clear();
        }

        public void Initialize()
        {
            HandlePending();
            foreach (Entity e in entities)
            {
                e.Initialize();
            }
            initialized = true;
        }

        public void LoadContent()
        {
            HandlePending();
            foreach (Entity e in entities)
            {
                e.LoadContent();
            }
            loadedContent = true;
        }
        
        public void Update(GameTime time)
        {
            HandlePending();
            foreach (Entity e in entities)
            {
                e.Update(time);
            }
        }

        public void Draw(GameTime time)
        {
            HandlePending();
            foreach (Entity e in entities)
            {
                e.Draw(time);
            }
        }
        
        /// <summary>
        /// Each Dispose queues its entity in pendingRemoves, which this pass does not process. The
        /// Clear empties the live list directly, and those queued removals run against an empty
        /// list on the next pass.
        /// </summary>
        public void DisposeAll()
        {
            HandlePending();
            foreach (Entity e in entities)
            {
                e.Dispose();
            }
            entities.Clear();
        }
    }
}
