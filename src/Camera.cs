/*
 * Keeps a camera's position and orientation and turns them into the view and projection matrices
 * used for drawing. Setting Position or Rotation only marks the view stale, and the View getter
 * rebuilds it on the next read, so several changes in one frame cost one rebuild. Projection is
 * separate and must be built with BuildProjectionMatrix before the camera is drawn with.
 */
using Microsoft.Xna.Framework;

namespace asteroids
{
    public class Camera
    {
        private bool viewMatrixDirty;
        private Vector3 position;
        private Quaternion rotation;
        private Matrix view;
        public Vector3 Position
        {
            get
            {
                return position;
            }
            set
            {
                viewMatrixDirty = true;
                position = value;
            }
        }
        public Vector3 Forward { get; private set; }
        public Vector3 Right { get; private set; }
        public Vector3 Up { get; private set; }
        public Quaternion Rotation
        {
            get
            {
                return rotation;
            }
            set
            {
                viewMatrixDirty = true;
                rotation = value;
                // Local axes come from rotating unit vectors: +Z is forward, +Y is up and right is
                // -X, so at identity rotation Right is (-1, 0, 0).
                Forward = Vector3.Transform(Vector3.UnitZ, rotation);
                Right = Vector3.Transform(-Vector3.UnitX, rotation);
                Up = Vector3.Transform(Vector3.UnitY, rotation);
            }
        }
        public Matrix View
        {
            get
            {
                if (viewMatrixDirty)
                {
                    viewMatrixDirty = false;
                    Matrix rot = Matrix.CreateFromQuaternion(rotation);
                    // Looks one unit along the rotated +Z axis, the same direction as Forward.
                    Vector3 at = position + Vector3.Transform(Vector3.UnitZ, rot);
                    Vector3 cameraUp = Vector3.Transform(Vector3.UnitY, rot);
                    view = Matrix.CreateLookAt(position, at, cameraUp);
                }
                return view;
            }
            private set
            {
                view = value;
            }
        }
        public Matrix Projection { get; private set; }

        public Camera()
        {
            viewMatrixDirty = true;
            Position = new Vector3(0, 0, -15);
            // This goes through the Rotation setter so Forward, Right and Up get filled in; an
            // angle of 0 gives the identity rotation.
            Rotation = Quaternion.CreateFromAxisAngle(Vector3.UnitX, 0);
        }
        public void BuildProjectionMatrix(float fov, float aspectRatio)
        {
            Projection = Matrix.CreatePerspectiveFieldOfView(Util.ToRadians(fov), aspectRatio, 0.01f, 1000.0f);
        }
    }
}
