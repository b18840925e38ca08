/*
 * Projects a 3D point to pixel coordinates of a Viewport3D by rebuilding the camera's matrices.
 * Get2DPoint moves the point into camera space with GetViewMatrix, then into clip space with
 * GetProjectionMatrix, divides by W and maps the result onto the viewport with y flipped. Every
 * case with no usable answer returns the shared Infinite point.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Media3D;

namespace TACPCALibrary.Utilities3D
{
    public static class Viewport3DExtensions
    {
        #region Projection

        private static readonly Point Infinite = new Point(double.PositiveInfinity, double.PositiveInfinity);

        /// <summary>
        /// Projects the point through the viewport's camera to the viewport's 2D coordinates. A point behind the
        /// camera, a zero-size viewport or a camera that is not a perspective or orthographic one give infinity.
        /// </summary>
        public static Point Get2DPoint(this Point3D point, Viewport3D viewport)
        {
            ProjectionCamera camera = viewport.Camera as ProjectionCamera;
            double width = viewport.ActualWidth;
            double height = viewport.ActualHeight;
            // Written as !(x > 0) so a NaN size is refused as well; ActualWidth and ActualHeight
            // stay 0 until the viewport has been laid out.
            if (camera == null || !(width > 0) || !(height > 0))
            {
                return Infinite;
            }

            Point4D view = GetViewMatrix(camera).Transform(new Point4D(point.X, point.Y, point.Z, 1));
            // The camera looks down -z, so a point with z at or above 0 is level with or behind
            // it.
            if (view.Z >= 0)
            {
                return Infinite;
            }
            Point4D clip = GetProjectionMatrix(camera, width / height).Transform(view);
            if (clip.W <= 0)
            {
                return Infinite;
            }
            // Maps -1..1 onto 0..size with y growing downwards: with width 200, clip.X / clip.W of
            // 0.5 gives 1.5 * 200 / 2 = 150.
            return new Point((clip.X / clip.W + 1) * width / 2, (1 - clip.Y / clip.W) * height / 2);
        }

        // Camera space: x right, y up, looking down -z.
        private static Matrix3D GetViewMatrix(ProjectionCamera camera)
        {
            Vector3D z = -camera.LookDirection;
            z.Normalize();
            Vector3D x = Vector3D.CrossProduct(camera.UpDirection, z);
            x.Normalize();
            Vector3D y = Vector3D.CrossProduct(z, x);
            Vector3D position = (Vector3D)camera.Position;
            // WPF multiplies row vectors by the matrix, so the axes sit in the columns and each
            // output coordinate is a dot product with one axis. The last row subtracts the camera
            // position, putting the camera at the origin.
            return new Matrix3D(
                x.X, y.X, z.X, 0,
                x.Y, y.Y, z.Y, 0,
                x.Z, y.Z, z.Z, 0,
                -Vector3D.DotProduct(x, position), -Vector3D.DotProduct(y, position), -Vector3D.DotProduct(z, position), 1);
        }

        // WPF's projections: the horizontal extent (field of view or width) fills the viewport's width.
        private static Matrix3D GetProjectionMatrix(ProjectionCamera camera, double aspectRatio)
        {
            double near = camera.NearPlaneDistance;
            double far = camera.FarPlaneDistance;
            PerspectiveCamera perspective = camera as PerspectiveCamera;
            if (perspective != null)
            {
                // FieldOfView is in degrees, and multiplying by π/360 gives the half angle in
                // radians: 90° gives 1 / tan 45° = 1. The y scale is multiplied by the aspect
                // ratio, so an aspect ratio of 2 gives 2.
                double xScale = 1 / Math.Tan(perspective.FieldOfView * Math.PI / 360);
                double zScale = double.IsPositiveInfinity(far) ? -1 : far / (near - far);
                return new Matrix3D(
                    xScale, 0, 0, 0,
                    0, xScale * aspectRatio, 0, 0,
                    0, 0, zScale, -1,
                    0, 0, zScale * near, 0);
            }
            // Width world units span the viewport: a width of 10 gives 0.2, so x = 5 lands on the
            // right edge.
            double scale = 2 / ((OrthographicCamera)camera).Width;
            double depth = double.IsPositiveInfinity(far) ? 0 : 1 / (near - far);
            return new Matrix3D(
                scale, 0, 0, 0,
                0, scale * aspectRatio, 0, 0,
                0, 0, depth, 0,
                0, 0, depth * near, 1);
        }

        #endregion
    }
}
