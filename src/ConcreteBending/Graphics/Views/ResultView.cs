using IXRARIX.ConcreteBending.Data;
using IXRARIX.ConcreteBending.Graphics.Objects;
using static IXRARIX.ConcreteBending.Management.CB;
using IXRARIX.Core.Geometry;
using ChangeType = IXRARIX.Data.Management.ChangeType;
using IXRARIX.UI.Graphics;
using IXRARIX.UI.Graphics.Plotting;
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using PlateResultGraphFilter = IXRARIX.UI.Graphics.Plotting.PlateResultGraphFilter;
using static IXRARIX.ConcreteBending.Filters.ResultFilter;

namespace IXRARIX.ConcreteBending.Graphics.Views
{
    /// <summary>
    /// A Result View is specific kind of View representing the Plate results.
    /// It has the ability to set the Shapes required to show the distrubutions of reinforcement and directions.
    /// It also allows for selecting nodes and plates for results in a 3D Environment.
    /// </summary>
    public class ResultView : BaseView
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ResultView"/> class.
        /// </summary>
        public ResultView()
        {
        }

        /// <summary>
        /// Called when a change occurs.
        /// </summary>
        /// <param name="change">The change.</param>
        public override void OnChange(Change change)
        {
            base.OnChange(change);
            // After a new analysis the hit results may point at result visuals that no longer
            // exist, so both lists are cleared.
            if (change.Type == ChangeType.AnalysisDone)
            {
                mLastHitTestResult.Clear();
                mHitTestResult.Clear();
            }
        }

        /// <summary>
        /// Adopts the View.
        /// <remarks>Please set the layers you wish to become visible exclusively.</remarks>
        /// </summary>
        public override void AdoptView()
        {
            base.AdoptView();

            if (mView != null)
            {
                mView.ShowGridLines(false);
            }
        }

        /// <summary>
        /// Resets the View.
        /// </summary>
        /// <param name="change">The change.</param>
        private void ResetView(Change change)
        {
            if (change.Type == ChangeType.AnalysisDone)
            {
                mView.OnChange(change);
            }
        }

        /// <summary>
        /// Updates the current cursor.
        /// </summary>
        private void UpdateCursor()
        {
            if (mRubberBanding.DraggingAnything && Cursor != MainWindow.StressLineCursor)
            {
                Cursor = MainWindow.StressLineCursor;
                return;
            }

            if (Cursor != Cursors.Arrow)
                Cursor = Cursors.Arrow;
        }

        /// <summary>
        /// Creates a plate moment shear diagram.
        /// </summary>
        /// <param name="l">The line defines the location of the wall.</param>
        private void CreatePlateMomentShearDiagram(Line3D l)
        {
            // Lines shorter than 1 unit are ignored, and with no visible result case there is
            // nothing to plot.
            if (l.Length < 1 || Filters.ResultFilter.Filter.VisibleResultCase == null)
                return;

            var outsidePerimeter = new Polygon3D(Controller.Project.Model.Boundary.OutsideBoundary);
            PlateResultGraphFilter.Filter.SetLocation(l);
            PlateResultGraphWindow.Display(Controller.FullFileNameAndPath, $"Result Case: {Filters.ResultFilter.Filter.VisibleResultCase.FullName}", 
                outsidePerimeter,
                Filters.ResultFilter.Filter.VisiblePlateResultAtPoint, () => Controller.UnitsChange());
        }

        public void PreviewCallback(RenderTargetBitmap bmp)
        {
            ((MainWindow)Application.Current.MainWindow).SwitchToPrintPreview(bmp, true);
        }

        protected override void CreateContextMenu()
        {
            base.CreateContextMenu();

            AddToMenuIfAvailable(UICommands.ReportSelectedItems);
            AddToMenuIfAvailable(UICommands.ShowPlateResultDiagrams);
        }
        
        /// <summary>
        /// Mouse move event handler.
        /// </summary>
        /// <param name="e">The eventargs.</param>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            // May be orbiting
            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl) || e.MiddleButton == MouseButtonState.Pressed)
            {
                return;
            }

            // A line drag starts only while the slab is shown and a start point was recorded at
            // mouse-down.
            if (!mRubberBanding.DraggingLine && mMouseDownPointRecorded && mStartDragPoint != null && (Filters.ResultFilter.Filter.ShowSlab))
            {
                // May be dragging something out
                Point newPoint = e.GetPosition(this);
                // Movement of more than 5 pixels from the press turns a click into a line drag.
                if (mStartDragPoint != null && (Math.Abs(newPoint.X - mMouseDownPoint.X) > 5 || Math.Abs(newPoint.Y - mMouseDownPoint.Y) > 5))
                {
                    mRubberBanding.StartDraggingLine(mStartDragPoint.Value, null);
                    UpdateCursor();
                    return;
                }
            }
            else if (mRubberBanding.DraggingLine && mStartDragPoint != null)
            {
                var mousePoint = e.GetPosition(this);

                GetHits(mousePoint);

                if (mHitTestResult.Count > 0)
                {
                    // Hit a point
                    var newPoint = mHitTestResult[0].PointHit;
                    mMouseCurrentLocation.SetLocation(newPoint);

                    var dragPoint = newPoint;

                    // Conrain to direction

                    if (Math.Abs(dragPoint.X - mStartDragPoint.Value.X) >
                        Math.Abs(dragPoint.Y - mStartDragPoint.Value.Y))
                    {
                        dragPoint.Y = mStartDragPoint.Value.Y;
                    }
                    else
                    {
                        dragPoint.X = mStartDragPoint.Value.X;
                    }
                    dragPoint.Z = 0;
                    mRubberBanding.DragLineTo(dragPoint);
                }
            }
            else if (!mRubberBanding.DraggingLine)
            {
                // Do the cursor
                UpdateCursor();
            }
        }

        /// <summary>
        /// Mouse left button up event handler.
        /// </summary>
        /// <param name="e">The event args.</param>
        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);

            if (mRubberBanding.DraggingLine)
            {
                if (mRubberBanding.CurrentDraggingLine.Length > 0)
                {
                    // Do the selection
                    var v = mRubberBanding.CurrentDraggingLine;
                    mRubberBanding.EndRubberBanding();
                    CreatePlateMomentShearDiagram(v);

                }
            }
        }

        /// <summary>
        /// Mouse left button down event handler.
        /// </summary>
        /// <param name="e">The event args.</param>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);

            if (e.ClickCount > 1)
            {
                // Stop it from getting into mouse down
                return;
            }

            if (e.Handled)
            {
                // The mouse was already processed
                return;
            }

            // Presses on the view cube are left to camera navigation.
            if (mHitTestResult.Count > 0 && mHitTestResult[0].Type == HitType.ViewCube)
            {
                return;
            }

            Point mouseDownScreenPoint = e.GetPosition(this);
            mMouseDownPoint = mouseDownScreenPoint;

            // The start point is chosen in order: a snap point, then a snapped grid hit, then the
            // nearest visible grid point to the world point, then the raw world point, which may
            // be null.
            var mouseDownPoint3 = GetSnapPoint();
            if (mouseDownPoint3.HasValue)
            {
                mStartDragPoint = mouseDownPoint3.Value;
            }
            else if (mHitTestResult.Count > 0 && mHitTestResult[0].Type == HitType.Grid)
            {
                var s = mHitTestResult[0].SnappedPointHit;
                mStartDragPoint = s;
            }
            else
            {
                var NearestGridPt = WorldFromScreen(mouseDownScreenPoint);
                if (mView.mGrids.HasVisibleGrids && NearestGridPt.HasValue)
                {
                    mStartDragPoint = mView.mGrids.NearestGridPoint(NearestGridPt.Value.X, NearestGridPt.Value.Y, NearestGridPt.Value.Z);
                }
                else
                {
                    mStartDragPoint = NearestGridPt;
                }
            }

            // See if we've hit anything
            CBBaseVisual3D hittedShape = null;
            if (mHitTestResult.Count > 0 && mHitTestResult[0].Type == HitType.Shape)
            {
                hittedShape = mHitTestResult[0].Shape;
                // Only result objects can be selected in this view; hits on other shape types are
                // ignored.
                if (hittedShape != null && hittedShape.ObjectType == BaseVisual3D.VisualObjectType.RESULT_OBJECT)
                {
                    Controller.ChangeSelection(hittedShape.DataObject);
                }
            }
            else
            {
                // Ctrl keeps the current selection when clicking empty space.
                if (!Keyboard.IsKeyDown(Key.LeftCtrl) && !Keyboard.IsKeyDown(Key.RightCtrl))
                    Controller.UnselectAll();
            }
        }

        /// <summary>
        /// Called when a mouse button has been double clicked.
        /// </summary>
        /// <param name="e">The eventArgs.</param>
        protected override void OnMouseDoubleClick(MouseButtonEventArgs e)
        {
            if (Filters.ResultFilter.Filter.VisibleResultCase != null)
            {
                Controller.CreateSelectedResultReport(Filters.ResultFilter.Filter.VisibleResultCase);
            }

            // The double click is marked handled even when no report is produced.
            e.Handled = true;
        }
    }
}
