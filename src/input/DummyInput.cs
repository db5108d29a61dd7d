/*
 * An input device that never reports input: every call returns a fresh default state.
 */
using Microsoft.Xna.Framework;

namespace asteroids.input {
    public class DummyInput : InputDevice {
        public AsteroidsInputState GetState() {
            return new AsteroidsInputState();
        }

        public void Update() {
            // NOP
        }
    }
}
