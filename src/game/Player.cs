/*
 * Holds one player's viewport, camera, input device, ship and lives, and turns that input's look
 * deltas into the camera's orientation.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework.Graphics;
using asteroids.input;
using Microsoft.Xna.Framework;

namespace asteroids.game
{
    public class Player {
        public Viewport Viewport;
        public Camera Camera;
        public InputDevice Input;
        public Ship Ship;

        public int LivesRemaining;

        private Vector2 cameraRotation;
        
        public Player(AsteroidsGame game)
        {
            Camera = new Camera();
            Viewport = new Viewport();
        }

        public void ApplyInputToCamera() {
            // Input must be assigned before this is called.
            AsteroidsInputState input = Input.GetState();
            // Deltas accumulate into yaw (X) and pitch (Y). Pitch is clamped to ±pi/2 so looking
            // stops at straight up or straight down; for example, a pitch summing to 2.0 becomes
            // about 1.571.
            cameraRotation.X += -input.LookDelta.X;
            cameraRotation.Y += -input.LookDelta.Y;
            float maxAngleOffset = (float) Math.PI / 2f;
            cameraRotation.Y = Math.Max(Math.Min(cameraRotation.Y, maxAngleOffset), -maxAngleOffset);

            Quaternion angleX = Quaternion.CreateFromAxisAngle(Vector3.Up, (cameraRotation.X));
            Quaternion angleY = Quaternion.CreateFromAxisAngle(-Vector3.Right, (cameraRotation.Y));
            Camera.Rotation = angleX * angleY;
        }
    }
}
