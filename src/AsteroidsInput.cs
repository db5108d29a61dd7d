/*
 * Input devices refresh on Update, then report movement, look delta and fire button as one
 * snapshot.
 */
using Microsoft.Xna.Framework;

namespace asteroids
{
    public struct AsteroidsInputState
    {
        public Vector3 Move;
        public Vector2 LookDelta;
        public bool FireButton;
    }

    public interface InputDevice
    {
        void Update();
        AsteroidsInputState GetState();
    }
}
