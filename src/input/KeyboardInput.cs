/*
 * Turns keyboard keys and mouse motion into the game's input state. The mouse is recentered in the
 * window on every Update, so each frame's motion is read as an offset from the center.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace asteroids.input {
    public class KeyboardInput : InputDevice {
        private readonly AsteroidsGame Game;
        private AsteroidsInputState state;
        private KeyboardState lastKeys;
        private MouseState lastMouse;
        
        public KeyboardInput(AsteroidsGame game) {
            Game = game;
            lastKeys = Keyboard.GetState();
            lastMouse = Mouse.GetState();
        }

        public AsteroidsInputState GetState() {
            return state;
        }

        private void ResetMousePosition() {
            Point point = GetWindowCenter();
            Mouse.SetPosition(point.X, point.Y);
        }

        private Point GetWindowCenter() {
            // Half the viewport size, for example (640, 360) for 1280 by 720.
            return new Point(Game.GraphicsDevice.Viewport.Width / 2, Game.GraphicsDevice.Viewport.Height / 2);
        }

        public void Update() {
            KeyboardState currentKeys = Keyboard.GetState();
            MouseState currentMouse = Mouse.GetState();

            // Opposite keys cancel: holding D and A together gives 0.
            state.Move.X = (currentKeys.IsKeyDown(Keys.D) ? 1 : 0) + (currentKeys.IsKeyDown(Keys.A) ? -1 : 0);
            state.Move.Y = (currentKeys.IsKeyDown(Keys.W) ? 1 : 0) + (currentKeys.IsKeyDown(Keys.S) ? -1 : 0);
            state.Move.Z = (currentKeys.IsKeyDown(Keys.Space) ? 1 : 0) + (currentKeys.IsKeyDown(Keys.LeftShift) ? -1 : 0);

            Vector2 mouseOffset = (currentMouse.Position - lastMouse.Position).ToVector2();
            // A 50-pixel mouse move gives a look delta of 0.1.
            state.LookDelta = mouseOffset * 0.002f;

            state.FireButton = (currentMouse.LeftButton == ButtonState.Pressed);

            // Reset the mouse so it doesn't leave the window.
            ResetMousePosition();

            lastKeys = currentKeys;
            // Read after the reset, so the next frame's offset is measured from the window center.
            lastMouse = Mouse.GetState();
        }
    }
}
