/*
 * Turns mouse drags and touch gestures on a graphics viewport into camera motion, rotating about
 * the model's geometric centroid rather than the camera target. When a drag starts, UpdateAxes
 * maps the screen's right and down directions onto world vectors and StartMouseProcessing picks a
 * pivot near the structure under the cursor. RotateCamera then turns the camera about those axes
 * through RotateAboutAxis, which pans afterwards so the pivot keeps its screen position. Touch
 * manipulation from the parent is forwarded to the base handlers and also turned into zoom, roll
 * and pan.
 */
using System.Linq;
using System.Windows;
using System.Windows.Media.Media3D;
using IXRARIX.ConcreteBending.Data.Structure;
using IXRARIX.ConcreteBending.Management;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;
using IXRARIX.UI.Graphics;
using Point3D = System.Windows.Media.Media3D.Point3D;
using Vector3D = System.Windows.Media.Media3D.Vector3D;
using CorePoint3D = IXRARIX.Core.Geometry.Point3D;
using CoreVector3D = IXRARIX.Core.Geometry.Vector3D;
using Line3D = IXRARIX.Core.Geometry.Line3D;
using ImmutablePoint3D = IXRARIX.Core.Geometry.ImmutablePoint3D;

namespace IXRARIX.ConcreteBending.Graphics
{
    public class MouseCameraController : Ab3d.Controls.MouseCameraController
    {
        /// <summary>
        /// Viewport whose size UpdateAxes reads, so SetParent must run before the first drag; it is
        /// null after construction.
        /// </summary>
        GraphicsViewport mParent;
        Point3D? pCenter;
        /// <summary>
        /// World points under the screen centre offset 100 pixels right and down, kept only for the
        /// current drag.
        /// </summary>
        Point3D? pGlobalX;
        Point3D? pGlobalY;
        /// <summary>
        /// World directions that match screen right and screen down; null outside a drag, which
        /// makes AboutCGRotation rebuild them.
        /// </summary>
        Vector3D? xAxis;
        Vector3D? yAxis;

        /// <summary>
        /// Pivot for mouse rotation; it is the origin until UpdateAxes copies the model's geometric
        /// centroid into it.
        /// </summary>
        IPoint3D mModelCenter;

        public MouseCameraController()
            : base()
        {
            mModelCenter = ImmutablePoint3D.Origin;
            mParent = null;
            // Touch manipulation stays off until SetParent is called with wantManipulation set.
            this.IsManipulationEnabled = false;
        }

        public void SetParent(GraphicsViewport parent, bool wantManipulation)
        {
            mParent = parent;

            // Handlers are attached only here, so each call with true adds another set of
            // subscriptions to the parent.
            if (wantManipulation)
            {
                this.IsManipulationEnabled = true;
                this.IsTouchMoveEnabled = true;
                this.IsTouchRotateEnabled = true;
                this.IsTouchZoomEnabled = true;

                parent.TouchDown += Parent_TouchDown;
                parent.TouchUp += Parent_TouchUp;
                parent.ManipulationStarting += Parent_ManipulationStarting;
                parent.ManipulationStarted += Parent_ManipulationStarted;
                parent.ManipulationDelta += Parent_ManipulationDelta;
                parent.ManipulationCompleted += Parent_ManipulationCompleted;
            }
        }

        private void Parent_ManipulationCompleted(object sender, System.Windows.Input.ManipulationCompletedEventArgs e)
        {
            OnManipulationCompleted(e);
            e.Handled = true;
        }

        private void Parent_ManipulationStarted(object sender, System.Windows.Input.ManipulationStartedEventArgs e)
        {
            OnManipulationStarted(e);
            e.Handled = true;
        }

        private void Parent_ManipulationStarting(object sender, System.Windows.Input.ManipulationStartingEventArgs e)
        {
            OnManipulationStarting(e);
            e.Handled = true;
        }

        /// <summary>
        /// The base handler runs first; Handled is then reset and set again only if this method
        /// acts on zoom, rotation or translation.
        /// </summary>
        private void Parent_ManipulationDelta(object sender, System.Windows.Input.ManipulationDeltaEventArgs e)
        {
            OnManipulationDelta(e);
            e.Handled = false;

            // Averages the two scale factors, e.g. X 1.2 and Y 1.3 give 1.25, so the viewport is
            // zoomed by 1 / 1.25 = 0.8 at the gesture origin; a factor of exactly 1 or one not
            // above 0 is skipped.
            double scale = (e.DeltaManipulation.Scale.X + e.DeltaManipulation.Scale.Y) / 2;
            if (scale > 0 && !DoubleUtility.Equals(scale, 1))
            {
                e.Handled = true;
                this.mParent.ZoomByAt(1 / scale, e.ManipulationOrigin);
            }

            if (DoubleUtility.NotZero(e.DeltaManipulation.Rotation))
            {
                // The twist angle is cut to a third before use, so a 30 degree twist rolls the
                // camera 10 degrees about the view axis through the touch point.
                RotateCamera(e.DeltaManipulation.Rotation / 3, e.ManipulationOrigin);
                e.Handled = true;
            }

            if (DoubleUtility.NotZero(e.DeltaManipulation.Translation.X) || DoubleUtility.NotZero(e.DeltaManipulation.Translation.Y))
            {
                // Translation is negated before it is passed to MoveCamera.
                MoveCamera(-e.DeltaManipulation.Translation.X, -e.DeltaManipulation.Translation.Y);
                e.Handled = true;
            }
        }

        private void Parent_TouchUp(object sender, System.Windows.Input.TouchEventArgs e)
        {
            // Capturing the touch device on down and releasing it on up keeps the viewport
            // receiving that finger's events while it moves.
            mParent.ReleaseTouchCapture(e.TouchDevice);
        }

        private void Parent_TouchDown(object sender, System.Windows.Input.TouchEventArgs e)
        {
            mParent.CaptureTouch(e.TouchDevice);
        }

        protected override void StartMouseProcessing(Point mousePosition)
        {
            // Screen-aligned axes and the centroid pivot are rebuilt for every new drag, before
            // the base controller begins rotating.
            UpdateAxes();

            var pmw = ((MainWindow)Application.Current.MainWindow).TabbedWindowFrame.ActiveGraphicView;
            CB.Controller.Project.Model.BoundingBox(false);
            var modelCG = CB.Controller.Project.Model.GeometricCentroid;

            if (pmw != null)
            {
                // First choice of start point is the world point under the mouse in the active
                // graphic view.
                pCenter = pmw.WorldFromScreen(mousePosition, true);
            }

            // If no point was found, the model centroid is used when the model has any selectable
            // object, else the origin.
            if (!(pCenter is Point3D)
                && CB.Controller.Project.Model.AllSelectableObjects.Count() > 0)
            {
                pCenter = new Point3D(modelCG.X, modelCG.Y, modelCG.Z);
            }

            if (!(pCenter is Point3D))
                pCenter = new Point3D(0, 0, 0);


            // if there exists some structure below the mouse point on the screen, pCenter will start at the closets of these structure points to the screen point

            IPoint3D closestPoint = new CorePoint3D(pCenter.Value.X, pCenter.Value.Y, pCenter.Value.Z);
            // Searches for the structural point nearest the ray along the look direction through
            // pCenter, measured as the distance from each point to its projection on the infinite
            // line.
            double closestDistance = double.MaxValue;
            ILine3D mouseRay = new Line3D(new CoreVector3D(TargetCamera.LookDirection.X, TargetCamera.LookDirection.Y, TargetCamera.LookDirection.Z), closestPoint, 100);

            // The comparison is strict, so on a tie the earlier candidate wins, e.g. a node and a
            // vertex both 0.5 off the ray leave the node chosen, since nodes are checked first.
            foreach (Node n in CB.Controller.Project.Model.AllNodes)
            {
                if ((mouseRay.InfiniteLineIntersectionPoint(n)).DistanceTo(n) < closestDistance)
                {
                    closestDistance = (mouseRay.InfiniteLineIntersectionPoint(n)).DistanceTo(n);
                    closestPoint = n;
                }
            }

            foreach (Vertex v in CB.Controller.Project.Model.Vertices)
            {
                if ((mouseRay.InfiniteLineIntersectionPoint(v)).DistanceTo(v) < closestDistance)
                {
                    closestDistance = (mouseRay.InfiniteLineIntersectionPoint(v)).DistanceTo(v);
                    closestPoint = v;
                }
            }

            // Beams and line supports are represented by their midpoints and areas by their
            // centroids.
            foreach (Member b in CB.Controller.Project.Model.Beams)
            {
                CorePoint3D midPoint = b.PointAtRatio(0.5);
                if ((mouseRay.InfiniteLineIntersectionPoint(midPoint)).DistanceTo(midPoint) < closestDistance)
                {
                    closestDistance = (mouseRay.InfiniteLineIntersectionPoint(midPoint)).DistanceTo(midPoint);
                    closestPoint = midPoint;
                }
            }

            foreach (Member s in CB.Controller.Project.Model.LineSupports)
            {
                CorePoint3D midPoint = s.PointAtRatio(0.5);
                if ((mouseRay.InfiniteLineIntersectionPoint(midPoint)).DistanceTo(midPoint) < closestDistance)
                {
                    closestDistance = (mouseRay.InfiniteLineIntersectionPoint(midPoint)).DistanceTo(midPoint);
                    closestPoint = midPoint;
                }
            }

            foreach (LoadPoint lp in CB.Controller.Project.Model.LoadPoints)
            {
                if ((mouseRay.InfiniteLineIntersectionPoint(lp)).DistanceTo(lp) < closestDistance)
                {
                    closestDistance = (mouseRay.InfiniteLineIntersectionPoint(lp)).DistanceTo(lp);
                    closestPoint = lp;
                }
            }

            foreach (PointSupport ps in CB.Controller.Project.Model.PointSupports)
            {
                if ((mouseRay.InfiniteLineIntersectionPoint(ps)).DistanceTo(ps) < closestDistance)
                {
                    closestDistance = (mouseRay.InfiniteLineIntersectionPoint(ps)).DistanceTo(ps);
                    closestPoint = ps;
                }
            }

            foreach (Area a in CB.Controller.Project.Model.Areas)
            {
                IPoint3D aCG = a.Centroid;
                if ((mouseRay.InfiniteLineIntersectionPoint(aCG)).DistanceTo(aCG) < closestDistance)
                {
                    closestDistance = (mouseRay.InfiniteLineIntersectionPoint(aCG)).DistanceTo(aCG);
                    closestPoint = aCG;
                }
            }



            // With an empty model no candidate beats double.MaxValue, so pCenter stays at the
            // start point chosen above.
            pCenter = new Point3D(closestPoint.X, closestPoint.Y, closestPoint.Z);





            // The base processing runs last so it starts with the pivot and axes already set.
            base.StartMouseProcessing(mousePosition);
        }

        /// <summary>
        /// Projects a screen point onto the plane through the world origin that faces the camera;
        /// if that fails, the origin of the mouse ray is returned, and null if no ray can be made.
        /// </summary>
        private Point3D? GetGlobalCoordinate(System.Windows.Point p)
        {
            // Find plane through origin facing the current TargetCamera
            var tpc = TargetCamera as Ab3d.Cameras.TargetPositionCamera;
            Point3D result = new Point3D(0, 0, 0);

            if (tpc != null && tpc.GetMousePositionOnPlane(
                                   p,
                                   new Point3D(0, 0, 0),
                                   tpc.LookDirection,
                                   out result))
            {
                result = new Point3D(result.X, result.Y, result.Z);

                return result;
            }

            Point3D r1;
            Vector3D r2;

            if (TargetCamera.CreateMouseRay3D(p, out r1, out r2))
            {
                return new Point3D(r1.X, r1.Y, r1.Z);
            }


            return null;
        }

        /// <summary>
        /// Clearing the cached points and axes forces UpdateAxes to run again at the next drag or
        /// rotation.
        /// </summary>
        protected override void EndMouseProcessing()
        {
            pCenter = null;
            pGlobalX = null;
            pGlobalY = null;
            xAxis = null;
            yAxis = null;
            base.EndMouseProcessing();
        }

        void UpdateAxes()
        {
            mModelCenter = CB.Controller.Project.Model.GeometricCentroid;

            // Screen centre plus points 100 pixels right and 100 pixels down; their world images
            // give vectors that follow screen right and screen down on the origin plane.
            var pc = new System.Windows.Point(mParent.ActualWidth / 2, mParent.ActualHeight / 2);
            var pAx = new System.Windows.Point((mParent.ActualWidth / 2) + 100, mParent.ActualHeight / 2);
            var pAy = new System.Windows.Point(mParent.ActualWidth / 2, (mParent.ActualHeight / 2) + 100);

            var globalC = GetGlobalCoordinate(pc);
            pGlobalX = GetGlobalCoordinate(pAx);
            pGlobalY = GetGlobalCoordinate(pAy);

            // The axes are replaced only when all three projections succeed; otherwise the
            // previous values are kept.
            if (globalC is Point3D && pGlobalX is Point3D && pGlobalY is Point3D)
            {
                xAxis = new Vector3D(pGlobalX.Value.X-globalC.Value.X, pGlobalX.Value.Y-globalC.Value.Y, pGlobalX.Value.Z-globalC.Value.Z);
                xAxis.Value.Normalize();
                yAxis = new Vector3D(pGlobalY.Value.X - globalC.Value.X, pGlobalY.Value.Y - globalC.Value.Y, pGlobalY.Value.Z - globalC.Value.Z);
                yAxis.Value.Normalize();
            }
        }

        public override void RotateCamera(double mouseDx, double mouseDy)
        {
            var sphericalCamera = TargetCamera as Ab3d.Cameras.TargetPositionCamera;

            // Rotation is applied only for a TargetPositionCamera and an event source with a
            // usable, non-zero width.
            if (sphericalCamera != null && this.EventsSourceElement != null && !DoubleUtility.IsZero(this.EventsSourceElement.ActualWidth) && !double.IsNaN(this.EventsSourceElement.ActualWidth))
            {
                AboutCGRotation(sphericalCamera, mouseDx, mouseDy);
            }
        }

        private void AboutCGRotation(Ab3d.Cameras.TargetPositionCamera sphericalCamera, double mouseDx, double mouseDy)
        {
            if (xAxis == null || yAxis == null)
            {
                UpdateAxes();
            }

            Point3D cgPoint = new Point3D(mModelCenter.X, mModelCenter.Y, mModelCenter.Z);

            // Horizontal motion turns about the screen-down axis and vertical motion about the
            // screen-right axis, each at 0.125 of the mouse delta, e.g. a 16 pixel move gives a 2
            // degree quaternion angle.
            if (yAxis.Value.Length > 0)
            {
                RotateAboutAxis(sphericalCamera, cgPoint, yAxis.Value, mouseDx *0.125);
            }

            if (xAxis.Value.Length > 0)
            {
                RotateAboutAxis(sphericalCamera, cgPoint, xAxis.Value, -mouseDy*0.125);
            }

        }

        /// <summary>
        /// Rotates the camera about a world axis through p, then pans by the screen shift of p so
        /// that p appears where it did before.
        /// </summary>
        void RotateAboutAxis(Ab3d.Cameras.TargetPositionCamera sphericalCamera, Point3D p, Vector3D axis, double amount)
        {
            // Get the screen coordinates of the point
            var p1 = sphericalCamera.Point3DTo2D(p);

            // Apply the target coordinates in global coordinates system
            var tcgp = sphericalCamera.CurrentCamera.Position;
            Vector3D tarToTcgp = new Vector3D(tcgp.X - p.X, tcgp.Y - p.Y, tcgp.Z - p.Z);

            Matrix3D viewMatrix = GraphicsMathUtils.GetViewMatrix(sphericalCamera.CurrentCamera);

            // Carries the world axis into view space using only the rotation rows of the view
            // matrix, ignoring translation.
            var localAxis = new Vector3D(
                axis.X * viewMatrix.M11 + axis.Y * viewMatrix.M21 + axis.Z * viewMatrix.M31,
                axis.X * viewMatrix.M12 + axis.Y * viewMatrix.M22 + axis.Z * viewMatrix.M32,
                axis.X * viewMatrix.M13 + axis.Y * viewMatrix.M23 + axis.Z * viewMatrix.M33
            );

            // Translate and Rotate append to the view matrix, so the rotation acts after moving by
            // the vector from p to the camera.
            viewMatrix.Translate(tarToTcgp);
            viewMatrix.Rotate(new Quaternion(localAxis, amount));

            Vector3D upDirection;
            Vector3D lookDirection;
            Point3D position;
            GraphicsMathUtils.GetCameraSettings(viewMatrix, out upDirection, out lookDirection, out position);

            double heading, attitude, bank;
            Ab3d.Utilities.CameraUtils.CalculateCameraAngles(lookDirection, upDirection, out heading, out attitude, out bank);


            // Only the three angles are written back; the camera position from the rotated matrix
            // is not used, and the pan below makes up the shift of p.
            sphericalCamera.Attitude = attitude;
            sphericalCamera.Heading = heading;
            sphericalCamera.Bank = bank;

            // Correct the camera position on the screen for the original screen position of p

            var p2 = sphericalCamera.Point3DTo2D(p);
            var screenDx = p2.X - p1.X;
            var screenDy = p2.Y - p1.Y;

            MoveCamera(screenDx, screenDy);
        }

        /// <summary>
        /// Touch twist handler: the pivot is the touch point projected onto the origin plane and
        /// the axis is the normalized look direction, so the view rolls on screen; nothing happens
        /// if the point cannot be projected.
        /// </summary>
        public void RotateCamera(double angle, Point center)
        {
            var sphericalCamera = TargetCamera as Ab3d.Cameras.TargetPositionCamera;

            if (sphericalCamera != null && this.EventsSourceElement != null && !DoubleUtility.IsZero(this.EventsSourceElement.ActualWidth) && !double.IsNaN(this.EventsSourceElement.ActualWidth))
            {
                var axis = sphericalCamera.LookDirection;

                var cgPoint = GetGlobalCoordinate(center);


                if (cgPoint is Point3D)
                {
                    axis.Normalize();
                    RotateAboutAxis(sphericalCamera, cgPoint.Value, axis, angle);
                }
            }
        }
    }
}
