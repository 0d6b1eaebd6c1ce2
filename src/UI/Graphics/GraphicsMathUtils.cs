using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace IXRARIX.UI.Graphics
{
    /// <summary>
    /// The matrices between the world, a camera and the viewport's pixels: the view matrix of a
    /// camera and the camera that a view matrix stands for, the world to viewport transform, and the
    /// size of a pixel in world units.
    /// </summary>
    public static class GraphicsMathUtils
    {
        /// <summary>
        /// The view matrix of a projection camera: world coordinates to camera coordinates, the
        /// camera looking down its negative z axis with y up. A camera's own Transform is applied.
        /// </summary>
        public static Matrix3D GetViewMatrix(ProjectionCamera camera)
        {
            if (camera == null)
                throw new ArgumentNullException(nameof(camera));

            Vector3D zAxis = -camera.LookDirection;
            zAxis.Normalize();
            Vector3D xAxis = Vector3D.CrossProduct(camera.UpDirection, zAxis);
            xAxis.Normalize();
            Vector3D yAxis = Vector3D.CrossProduct(zAxis, xAxis);
            Vector3D position = (Vector3D)camera.Position;

            var view = new Matrix3D(
                xAxis.X, yAxis.X, zAxis.X, 0,
                xAxis.Y, yAxis.Y, zAxis.Y, 0,
                xAxis.Z, yAxis.Z, zAxis.Z, 0,
                -Vector3D.DotProduct(xAxis, position), -Vector3D.DotProduct(yAxis, position), -Vector3D.DotProduct(zAxis, position), 1);

            if (camera.Transform != null && !camera.Transform.Value.IsIdentity)
            {
                Matrix3D cameraTransform = camera.Transform.Value;
                cameraTransform.Invert();
                view.Prepend(cameraTransform);
            }
            return view;
        }

        /// <summary>
        /// The camera that a view matrix (as GetViewMatrix makes it) stands for: the inverse carries
        /// the camera's axes and position back into the world.
        /// </summary>
        public static void GetCameraSettings(Matrix3D viewMatrix, out Vector3D upDirection, out Vector3D lookDirection, out Point3D position)
        {
            Matrix3D inverse = viewMatrix;
            inverse.Invert();
            upDirection = new Vector3D(inverse.M21, inverse.M22, inverse.M23);
            lookDirection = new Vector3D(-inverse.M31, -inverse.M32, -inverse.M33);
            position = new Point3D(inverse.OffsetX, inverse.OffsetY, inverse.OffsetZ);
        }

        /// <summary>
        /// The transform from world coordinates to the viewport's pixels (y down). isValid is false
        /// when the viewport has no camera or no size, or its camera is not a projection camera.
        /// </summary>
        public static Matrix3D TryWorldToViewportTransform(Viewport3DVisual viewport, out bool isValid)
        {
            isValid = false;
            if (viewport == null || !(viewport.Camera is ProjectionCamera camera))
                return Matrix3D.Identity;

            Rect bounds = viewport.Viewport;
            if (bounds.IsEmpty || bounds.Width <= 0 || bounds.Height <= 0)
                return Matrix3D.Identity;

            double aspectRatio = bounds.Width / bounds.Height;
            Matrix3D result = GetViewMatrix(camera);
            Matrix3D projection;
            if (!TryGetProjectionMatrix(camera, aspectRatio, out projection))
                return Matrix3D.Identity;
            result.Append(projection);

            // Normalized device coordinates (-1..1, y up) to pixels (y down).
            double scaleX = bounds.Width / 2;
            double scaleY = bounds.Height / 2;
            result.Append(new Matrix3D(
                scaleX, 0, 0, 0,
                0, -scaleY, 0, 0,
                0, 0, 1, 0,
                bounds.X + scaleX, bounds.Y + scaleY, 0, 1));

            isValid = true;
            return result;
        }

        /// <summary>
        /// The size of one pixel in world units at the visual: how far in the world a step of one
        /// unit along up moves on the screen, inverted. Zero when the visual is not shown in a viewport.
        /// </summary>
        public static double GetCurrentZoomFactor(Visual3D visual, Vector3D upDirection)
        {
            GeneralTransform3DTo2D toScreen = visual.TransformToAncestor(FindViewport(visual));
            if (toScreen == null || upDirection.Length == 0)
                return 0;

            upDirection.Normalize();
            Point origin;
            Point step;
            if (!toScreen.TryTransform(new Point3D(0, 0, 0), out origin) || !toScreen.TryTransform(new Point3D(0, 0, 0) + upDirection, out step))
                return 0;

            double pixels = (step - origin).Length;
            return pixels > 0 ? 1.0 / pixels : 0;
        }

        private static Viewport3DVisual FindViewport(DependencyObject visual)
        {
            while (visual != null && !(visual is Viewport3DVisual))
                visual = VisualTreeHelper.GetParent(visual);
            return visual as Viewport3DVisual;
        }

        private static bool TryGetProjectionMatrix(ProjectionCamera camera, double aspectRatio, out Matrix3D projection)
        {
            projection = Matrix3D.Identity;
            double zn = camera.NearPlaneDistance;
            double zf = camera.FarPlaneDistance;

            if (camera is PerspectiveCamera perspective)
            {
                double xScale = 1.0 / Math.Tan(Math.PI * perspective.FieldOfView / 360.0);
                double yScale = aspectRatio * xScale;
                double m33 = double.IsPositiveInfinity(zf) ? -1 : zf / (zn - zf);
                double m43 = zn * m33;
                projection = new Matrix3D(
                    xScale, 0, 0, 0,
                    0, yScale, 0, 0,
                    0, 0, m33, -1,
                    0, 0, m43, 0);
                return true;
            }

            if (camera is OrthographicCamera orthographic)
            {
                double width = orthographic.Width;
                double height = width / aspectRatio;
                double m33 = double.IsPositiveInfinity(zf) ? 0 : 1 / (zn - zf);
                projection = new Matrix3D(
                    2 / width, 0, 0, 0,
                    0, 2 / height, 0, 0,
                    0, 0, m33, 0,
                    0, 0, zn * m33, 1);
                return true;
            }

            return false;
        }
    }
}
