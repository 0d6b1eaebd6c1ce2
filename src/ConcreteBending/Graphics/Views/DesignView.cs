/*
 * Turns mouse gestures in the design view into selection, zooming and plate design diagrams. A
 * left press records the screen position in mMouseDownPoint, works out a 3D start point in
 * mStartDragPoint and updates the selection. While plates are shown, moving the pointer more than
 * 5 pixels from that press starts a rubber-band line. The line is then held parallel to the X or Y
 * axis as it follows the pointer. On release, that line goes to CreatePlateDesignDiagram, which
 * opens a graph window that asks each point for its reinforcement and shear values. A Shift drag
 * on empty space draws a screen box instead, which selects or zooms on release.
 */
using IXRARIX.ConcreteBending.Data.Design;
using static IXRARIX.ConcreteBending.Management.CB;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;
using IXRARIX.UI.Graphics;
using IXRARIX.UI.Graphics.Plotting;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Media3D;
using static IXRARIX.ConcreteBending.Filters.DesignFilter;
using IXRARIX.ConcreteBending.Data;
using System;
using Point3D = System.Windows.Media.Media3D.Point3D;

namespace IXRARIX.ConcreteBending.Graphics.Views
{
    /// <summary>
    /// A Design View is specific kind of View representing the Design.
    /// It has the ability to set the Shapes required to show which items are selected and highlighted by a Customer.
    /// It also allows for zooming, clicking and dragging of item shapes in a 3D Environment.
    /// </summary>
    public class DesignView : BaseView
    {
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
                // Ctrl or the middle button leaves the gesture to orbiting, so no drag is started
                // or extended.
                return;
            }

            // A line drag can only start after a press that produced a start point; a press with
            // no 3D point leaves mStartDragPoint null and blocks it.
            if (!mRubberBanding.DraggingLine && mMouseDownPointRecorded && mStartDragPoint != null && (Filters.DesignFilter.Filter.ShowPlates))
            {
                if (mStartDragPoint != null)
                {
                    // May be dragging something out
                    Point newPoint = e.GetPosition(this);
                    // A 5-pixel dead zone separates a click from a drag: a press at (100,100) and
                    // a move to (103,104) stays a click, but (104,107) starts a drag because Y
                    // moved 7.
                    if (Math.Abs(newPoint.X - mMouseDownPoint.X) > 5 || Math.Abs(newPoint.Y - mMouseDownPoint.Y) > 5)
                    {
                        mRubberBanding.StartDraggingLine(mStartDragPoint.Value, null);
                        UpdateCursor();
                        return;
                    }
                }
            }
            else if (mRubberBanding.DraggingLine && mStartDragPoint != null)
            {
                var mousePoint = e.GetPosition(this);

                // The hit results are refreshed from the current pointer position before they are
                // read.
                GetHits(mousePoint);

                if (mHitTestResult.Count > 0)
                {
                    // Hit a point
                    var newPoint = mHitTestResult[0].PointHit;
                    mMouseCurrentLocation.SetLocation(newPoint);

                    // Point3D is a value type, so the changes below alter only dragPoint and not
                    // the recorded hit point.
                    var dragPoint = newPoint;

                    // Conrain to direction

                    if (Math.Abs(dragPoint.X - mStartDragPoint.Value.X) > Math.Abs(dragPoint.Y - mStartDragPoint.Value.Y))
                    {
                        // The larger offset decides the axis: with a start of (0,0), a hit at
                        // (10,3) becomes (10,0,0) and a hit at (2,8) becomes (0,8,0); equal
                        // offsets keep Y.
                        dragPoint.Y = mStartDragPoint.Value.Y;
                    }
                    else
                    {
                        dragPoint.X = mStartDragPoint.Value.X;
                    }
                    // The line is flattened onto the Z = 0 plane whatever the height of the hit.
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

            // This is the release position, paired with the press position to span the box.
            Point mouseDownPoint = e.GetPosition(this);

            if (mRubberBanding.DraggingScreenBox)
            {
                if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
                {
                    // With Shift held, the box selects what it encloses; without it, the view
                    // zooms to the box and clears the selection.
                    mView.SelectWhatsInsideBox(mMouseDownPoint, mouseDownPoint);
                }
                else
                {
                    mView.ZoomToBox(mMouseDownPoint, mouseDownPoint, mRubberbandingScreenCanvas.ActualWidth, mRubberbandingScreenCanvas.ActualHeight);
                    Controller.UnselectAll();
                }

                mRubberBanding.EndRubberBanding();
            }

            if (mRubberBanding.DraggingLine)
            {
                // A zero-length line ends the rubber band without opening any diagram.
                if (mRubberBanding.CurrentDraggingLine.Length > 0)
                {
                    // Do the selection
                    var v = mRubberBanding.CurrentDraggingLine;
                    // The line is read before the rubber band is ended and is then passed on for
                    // the diagram.
                    mRubberBanding.EndRubberBanding();
                    CreatePlateDesignDiagram(v);

                }
                else
                {
                    mRubberBanding.EndRubberBanding();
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

            // A double click returns before any start point is recorded, so it cannot begin a
            // drag.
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

            // A press on the view cube is left to the base view and changes neither the drag state
            // nor the selection.
            if (mHitTestResult.Count > 0 && mHitTestResult[0].Type == HitType.ViewCube)
            {
                return;
            }


            Point mouseDownScreenPoint = e.GetPosition(this);
            mMouseDownPoint = mouseDownScreenPoint;

            if (mHitTestResult.Count > 0 && mHitTestResult[0].Type == HitType.Grid)
            {
                // A hit on a grid starts the drag from the snapped grid point.
                mStartDragPoint = mHitTestResult[0].SnappedPointHit;
            }
            else
            {
                // Check if it will be the start of a drag operation
                Point3D? worldFromScreen = WorldFromScreen(mouseDownScreenPoint);

                // Elsewhere the screen point is projected into the world and snapped to the
                // nearest grid point when grids are visible; a failed projection leaves null.
                mStartDragPoint = mView.mGrids.HasVisibleGrids && worldFromScreen.HasValue ?
                    mView.mGrids.NearestGridPoint(worldFromScreen.Value.X, worldFromScreen.Value.Y, worldFromScreen.Value.Z) :
                    worldFromScreen;
            }

            // Shift only matters when nothing is hit: it then starts a screen box instead of
            // clearing the selection.
            bool addSelection = Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift);

            // See if we've hit anything
            if (mHitTestResult.Count > 0)
            {
                if (mHitTestResult[0].Type == HitType.Shape)
                {
                    CBBaseVisual3D hittedShape = mHitTestResult[0].Shape;
                    if (hittedShape != null)
                    {
                        // A shape hit replaces the selection with that shape's data object, even
                        // with Shift held; any other hit type clears the selection.
                        Controller.ChangeSelection(hittedShape.DataObject);
                    }
                }
                else
                {
                    Controller.UnselectAll();
                }
            }
            else if (!addSelection)
            {
                Controller.UnselectAll();
            }
            else
            {
                // Stop rotating
                mRubberBanding.StartDraggingScreenBox(mouseDownScreenPoint);
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DesignView"/> class.
        /// </summary>
        public DesignView()
        {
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
                // Grid lines are hidden whenever this view is adopted.
                mView.ShowGridLines(false);
            }
        }

        /// <summary>
        /// Updates the current cursor.
        /// </summary>
        private void UpdateCursor()
        {
            // The stress-line cursor shows only while a line is being dragged without Shift. The
            // inequality checks avoid setting the cursor again when it is already correct.
            if (mRubberBanding.DraggingLine && !(Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift)) && Cursor != MainWindow.StressLineCursor)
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
        private static void CreatePlateDesignDiagram(ILine3D l)
        {
            // A line shorter than 1 unit opens nothing, for example one 0.5 long that passed the
            // zero-length check on release. A diagram is also skipped when plates are hidden, the
            // design is not done or there are no plate checks.
            if (l.Length < 1 || !Filters.DesignFilter.Filter.ShowPlates || !Controller.Project.IsDesignDone ||
                !Controller.Project.Design.HavePlateChecks) return;

            ConcretePlateDesignGraphFilter.Filter.SetLocation(l);

            // Edge results are requested if at least one designed plate's check is not a single
            // mat.
            bool edges = Controller.Project.Design.DesignPlates.Any(p => !p.Check.IsSingleMat);
            // The arguments are the file path, the model's outside boundary, flags for X
            // direction, top layer, edges and per-metre width, a per-point lookup and a
            // units-change callback.
            ConcretePlateDesignGraphWindow.Display(
                Controller.FullFileNameAndPath,
                new Polygon3D(Controller.Project.Model.Boundary.OutsideBoundary),
                Filter.PlateReinforcingDirection == ETReinforcingDirection.X, // x direction?
                Filter.PlateReinforcingLayer == ETReinforcingLayer.Top, // Top?
                edges, Controller.Project.Criteria.ConcreteCriteria.UnitWidth == SlabUnitWidth.PerMeter,
                (pt) =>
                {
                    // The first designed plate that contains the point supplies the values; a
                    // point inside no plate yields a null check and falls back to
                    // LocationResult(0, 0).
                    var plateDesign = Controller.Project.Design.DesignPlates.FirstOrDefault(p => p.Plate.IsPointContained(pt));

                    return plateDesign?.Check
                               .Map(c =>
                               {
                                   // The required values for the graph filter's top/bottom and X/Y
                                   // choice are reduced with MaxOrZero, and so are the shear
                                   // factors below.
                                   var reinforcement = c
                                       .AsRequired(ConcretePlateDesignGraphFilter.Filter.IsTopReinforcement(),
                                           ConcretePlateDesignGraphFilter.Filter.XDirectionReinforcement())
                                       .Select(i => i.Item2)
                                       .MaxOrZero();
                                   var shear = c.ShearFactors
                                       .Select(i => i.Item2)
                                       .MaxOrZero();
                                   return new ConcretePlateDesignGraphWindow.LocationResult(reinforcement, shear);
                               }) ??
                           new ConcretePlateDesignGraphWindow.LocationResult(0, 0);
                }, () => Controller.UnitsChange());
        }

        protected override void CreateContextMenu()
        {
            base.CreateContextMenu();

            // Both commands are added only if AddToMenuIfAvailable allows them.
            AddToMenuIfAvailable(UICommands.ReportSelectedItems);
            AddToMenuIfAvailable(UICommands.ShowPlateDesignDiagram);
        }
    }
}
