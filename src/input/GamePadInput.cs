/*
 * Reads one gamepad into the game's input state; Update polls the gamepad and GetState returns the
 * result of the last poll.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace asteroids.input {
    public class GamePadInput : InputDevice {
        private AsteroidsInputState state;
        private readonly PlayerIndex gamepadIndex;

        public GamePadInput(AsteroidsGame game, PlayerIndex idx) {
            gamepadIndex = idx;
        }

        public AsteroidsInputState GetState() {
            return state;
        }

        public void Update() {
            GamePadState gpstate = GamePad.GetState(gamepadIndex);
            state.Move.X = gpstate.ThumbSticks.Left.X;
            state.Move.Y = gpstate.ThumbSticks.Left.Y;
            // The left shoulder gives +1 and the right gives -1, so holding both cancels to 0.
            state.Move.Z = (gpstate.Buttons.LeftShoulder == ButtonState.Pressed ? 1 : 0) + (gpstate.Buttons.RightShoulder == ButtonState.Pressed ? -1 : 0);
            state.LookDelta = gpstate.ThumbSticks.Right * 0.04f;
            state.LookDelta.Y *= -1;
            // The trigger is analog, so a light press at or below 0.25 does not fire.
            state.FireButton = (gpstate.Triggers.Right > .25);
        }
    }
}
