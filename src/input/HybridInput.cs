/*
 * Combines keyboard and mouse with the first gamepad: movement comes from the gamepad, looking
 * from the mouse, and fire from either one.
 */
using Microsoft.Xna.Framework;

namespace asteroids.input
{
    class HybridInput : InputDevice
    {
        private KeyboardInput keyboard;
        private GamePadInput gamepad;
        private AsteroidsInputState state;

        public HybridInput(AsteroidsGame game)
        {
            keyboard = new KeyboardInput(game);
            gamepad = new GamePadInput(game, PlayerIndex.One);
        }

        public AsteroidsInputState GetState()
        {
            return state;
        }

        public void Update()
        {
            // Both devices are polled first so the merge below uses this frame's values; GetState
            // only returns the last merge.
            keyboard.Update();
            gamepad.Update();

            AsteroidsInputState kstate = keyboard.GetState();
            AsteroidsInputState gstate = gamepad.GetState();

            state.Move = gstate.Move;
            state.LookDelta = kstate.LookDelta;
            state.FireButton = kstate.FireButton || gstate.FireButton;
        }
    }
}
