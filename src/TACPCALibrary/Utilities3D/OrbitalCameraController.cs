/*
 * Keeps a WPF projection camera aimed from a position at a target, and turns mouse drags and wheel
 * turns into orbiting, panning and zooming. Every change goes through a setter into UpdateCamera,
 * which copies position, look direction, up axis and zoom onto the camera and then raises
 * ParametersUpdated. Switching between perspective and orthographic replaces the camera object.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Media3D;

namespace TACPCALibrary.Utilities3D
{
    /// <summary>
    /// A camera that orbits about a target. Zoom is a magnification: the perspective camera narrows its field of
    /// view, the orthographic camera its width (which follows the distance to the target).
    /// </summary>
    public class OrbitalCameraController
    {
        #region Constants

        /// <summary>
        /// Degrees at zoom 1; with zoom clamped to 0.4..50, the perspective field of view ranges
        /// from 150 down to 1.2 degrees.
        /// </summary>
        private const double FieldOfView = 60;
        private const double MinZoom = 0.4;
        private const double MaxZoom = 50;
        /// <summary>
        /// Drags give 0.5 degree of orbit per pixel, and a 100-pixel upward drag multiplies zoom by
        /// 1.01^100 ≈ 2.7; a wheel notch of 120 multiplies it by about 1.127.
        /// </summary>
        private const double RotateDegreesPerPixel = 0.5;
        private const double ZoomPerPixel = 1.01;
        private const double ZoomPerWheelDelta = 1.001;
        private static readonly Vector3D Up = new Vector3D(0, 1, 0);

        #endregion

        #region Fields

        private Vector3D _position;
        private Vector3D _target;
        private double _zoom = 1;
        private bool _usePerspectiveCamera;
        private ProjectionCamera _camera;
        /// <summary>
        /// Null when no drag is under way; the first move of a drag only records its point.
        /// </summary>
        private Point? _lastMousePosition;

        #endregion

        #region Constructor

        public OrbitalCameraController(Vector3D position, Vector3D target, bool perspective)
        {
            this._position = position;
            this._target = target;
            // Set after the position and target, because this setter creates the camera and runs
            // UpdateCamera, which reads them.
            this.UsePerspectiveCamera = perspective;
        }

        #endregion

        #region Events

        public delegate void ParametersUpdatedHandler();

        public event ParametersUpdatedHandler ParametersUpdated;

        #endregion

        #region Properties

        public Camera Camera
        {
            get { return this._camera; }
        }

        public bool UsePerspectiveCamera
        {
            get { return this._usePerspectiveCamera; }
            set
            {
                // The null check makes the first set, from the constructor, create a camera even
                // when value matches the field's default of false.
                if (this._camera == null || this._usePerspectiveCamera != value)
                {
                    this._usePerspectiveCamera = value;
                    this._camera = value ? (ProjectionCamera)new PerspectiveCamera() : new OrthographicCamera();
                    this.UpdateCamera();
                }
            }
        }

        public Vector3D CameraPosition
        {
            get { return this._position; }
            set
            {
                this._position = value;
                this.UpdateCamera();
            }
        }

        public Vector3D Target
        {
            get { return this._target; }
            set
            {
                this._target = value;
                this.UpdateCamera();
            }
        }

        public double Zoom
        {
            get { return this._zoom; }
            set
            {
                this._zoom = Math.Max(MinZoom, Math.Min(MaxZoom, value));
                this.UpdateCamera();
            }
        }

        #endregion

        #region Mouse

        public void Update(PCAMouseAction action, MouseEventArgs e)
        {
            FrameworkElement element = e.Source as FrameworkElement;
            Point position = e.GetPosition(e.Source as IInputElement);
            if (action == PCAMouseAction.None)
            {
                // Forgetting the last point keeps the next drag from jumping by the distance the
                // mouse moved between drags.
                this._lastMousePosition = null;
                return;
            }
            if (this._lastMousePosition.HasValue)
            {
                Vector delta = position - this._lastMousePosition.Value;
                switch (action)
                {
                    case PCAMouseAction.Rotate:
                        this.Rotate(delta);
                        break;
                    case PCAMouseAction.Pan:
                        // Scale is world units per pixel: the view width at the target divided by
                        // the element's width, or by 500 pixels when that width is unknown.
                        double width = element != null && element.ActualWidth > 0 ? element.ActualWidth : 500;
                        this.Pan(delta, this.ViewWidth() / width);
                        break;
                    case PCAMouseAction.Zoom:
                        // Screen Y grows downward, so dragging up (negative delta.Y) zooms in.
                        this.Zoom *= Math.Pow(ZoomPerPixel, -delta.Y);
                        break;
                }
            }
            this._lastMousePosition = position;
        }

        public void UpdateOnWheel(MouseWheelEventArgs e)
        {
            this.Zoom *= Math.Pow(ZoomPerWheelDelta, e.Delta);
        }

        #endregion

        #region Helpers

        // Yaw about the up axis, then pitch about the camera's right axis (unless that would pass over a pole).
        private void Rotate(Vector delta)
        {
            Vector3D offset = this._position - this._target;
            Matrix3D yaw = Matrix3D.Identity;
            // WPF's Quaternion takes the angle in degrees, so 0.5 degree per pixel needs no
            // conversion.
            yaw.Rotate(new Quaternion(Up, -delta.X * RotateDegreesPerPixel));
            offset = yaw.Transform(offset);

            // Zero when the camera looks straight along the up axis or sits on the target; then
            // there is no right axis and the pitch is skipped.
            Vector3D right = Vector3D.CrossProduct(-offset, Up);
            if (right.LengthSquared > 0)
            {
                Matrix3D pitch = Matrix3D.Identity;
                pitch.Rotate(new Quaternion(right, -delta.Y * RotateDegreesPerPixel));
                Vector3D pitched = pitch.Transform(offset);
                // Keeps the offset more than acos(0.999) ≈ 2.6 degrees from the up axis, so the
                // view never flips over a pole; a pitch that would cross is dropped, while the yaw
                // still applies.
                if (Math.Abs(Vector3D.DotProduct(pitched, Up)) < 0.999 * pitched.Length)
                {
                    offset = pitched;
                }
            }
            this.CameraPosition = this._target + offset;
        }

        // Moves position and target together in the view plane; scale is world units per pixel.
        private void Pan(Vector delta, double scale)
        {
            Vector3D look = this._target - this._position;
            Vector3D right = Vector3D.CrossProduct(look, Up);
            if (right.LengthSquared == 0)
            {
                return;
            }
            right.Normalize();
            Vector3D up = Vector3D.CrossProduct(right, look);
            up.Normalize();
            Vector3D move = (-delta.X * right + delta.Y * up) * scale;
            // The target is set through the field and the position through the setter, so the
            // camera updates once with both.
            this._target += move;
            this.CameraPosition = this._position + move;
        }

        // Width of the view at the target's distance.
        private double ViewWidth()
        {
            double distance = (this._target - this._position).Length;
            // The half angle in radians is FieldOfView / zoom × π/360. Example: distance 10 and
            // zoom 1 give 2 × 10 × tan 30° ≈ 11.5 in both modes; zoom 2 gives ≈ 5.4 for
            // perspective and ≈ 5.8 for orthographic.
            return this._usePerspectiveCamera
                ? 2 * distance * Math.Tan(FieldOfView / this._zoom * Math.PI / 360)
                : 2 * distance * Math.Tan(FieldOfView * Math.PI / 360) / this._zoom;
        }

        private void UpdateCamera()
        {
            if (this._camera == null)
            {
                return;
            }
            this._camera.Position = (Point3D)this._position;
            this._camera.LookDirection = this._target - this._position;
            this._camera.UpDirection = Up;
            PerspectiveCamera perspective = this._camera as PerspectiveCamera;
            if (perspective != null)
            {
                perspective.FieldOfView = FieldOfView / this._zoom;
            }
            else
            {
                ((OrthographicCamera)this._camera).Width = this.ViewWidth();
            }
            // Raised after every change, including a camera swap, so listeners can read Camera
            // again.
            if (this.ParametersUpdated != null)
            {
                this.ParametersUpdated();
            }
        }

        #endregion
    }
}
