/*
 * Entities register with the game's entity manager when constructed and unregister on Dispose.
 * Both changes take effect at the manager's next pass, while IsDisposed becomes true at once.
 */
using Microsoft.Xna.Framework;

namespace asteroids.game
{
    public class Entity
    {
        protected AsteroidsGame Game { get; private set; }
        public bool IsDisposed { get; private set; }

        public Entity(AsteroidsGame game)
        {
            this.Game = game;
            game.Entities.Register(this);
        }

        public virtual void Initialize() { }
        public virtual void LoadContent() { }

        public virtual void Update(GameTime time) { }
        public virtual void Draw(GameTime time) { }

        public virtual void Dispose()
        {
            Game.Entities.Unregister(this);
            IsDisposed = true;
        }
    }
}
