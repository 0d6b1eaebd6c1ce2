/*
 * Turns mouse input on the model view into editing actions. Hovering finds any column line under
 * the cursor and picks the cursor icon. A left press chooses a start point from a snap, a grid
 * point, a hit shape or the raw world point, and updates the selection. Moving more than five
 * pixels with the button held starts a rubber band whose shape follows the draw mode. Releasing
 * the button reads the finished band and asks the controller to add beams, supports, boundaries,
 * areas or loads, or to move a column line. The hovered line in mLastColumnLine and the start
 * point in mStartDragPoint carry state between these handlers.
 */
using IXRARIX.ConcreteBending.Data;
using IXRARIX.ConcreteBending.Data.Loads;
using IXRARIX.ConcreteBending.Data.Structure;
using IXRARIX.ConcreteBending.Dialogs;
using IXRARIX.ConcreteBending.Filters;
using static IXRARIX.ConcreteBending.Management.CB;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Media3D;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Utility;
using IXRARIX.Data;
using ChangeType = IXRARIX.Data.Management.ChangeType;
using IXRARIX.Data.UI;
using IXRARIX.UI.Utilities;
using Point3D = IXRARIX.Core.Geometry.Point3D;


namespace IXRARIX.ConcreteBending.Graphics.Views
{
    /// <summary>
    /// Model-editing view on top of BaseView. Its handlers all branch on mDrawMode; in NONE only
    /// selection, column line dragging and column line editing remain.
    /// </summary>
    public class ModelView : BaseView
    {
        /// <summary>
        /// Column line under the cursor at the last hover pass, or null. When set, a drag moves
        /// this line instead of drawing, button release commits the move, and a double click opens
        /// its edit dialog.
        /// </summary>
        private ColumnLineXY mLastColumnLine;
        /// <summary>
        /// World point under the cursor when the context menu opened. The column line commands
        /// place the new line here and use it up. It is null when the screen point has no world
        /// position or no menu opened since the last line (a ribbon click); the line then starts
        /// at the origin.
        /// </summary>
        private System.Windows.Media.Media3D.Point3D? mContextMenuDownPoint;

        public ModelView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// After the base adopts the view, grid lines are switched on; the null check skips this
        /// when no underlying view is attached.
        /// </summary>
        public override void AdoptView()
        {
            base.AdoptView();
            if (mView != null)
            {
                mView.ShowGridLines(true);
            }
        }

        /// <summary>
        /// Same test as UpdateCursor but with no side effects: it needs column lines shown, a
        /// ColumnLines object present and at least one hit, and it tests only the first hit's world
        /// point; otherwise it returns null.
        /// </summary>
        public ColumnLineXY ColumnLineHit
        {
            get
            {
                if (ModelFilter.Filter.ShowColumnLines && Controller.Project.ColumnLines != null && mHitTestResult.Count >= 1)
                {
                    var worldPos = mHitTestResult[0].PointHit;
                    return ((ColumnLineVisual)Controller.Project.ColumnLines.Visual).HitTest(worldPos);
                }
                return null;
            }
        }

        /// <summary>
        /// Updates mouse cursor icon based on where the mouse is hovering
        /// </summary>
        private void UpdateCursor()
        {
            // The cursor and the hovered line stay fixed while any rubber band drag runs, so a
            // line being dragged is not swapped mid-drag.
            if (mRubberBanding.DraggingAnything)
                return;
            if (ModelFilter.Filter.ShowColumnLines && Controller.Project.ColumnLines != null && mHitTestResult.Count >= 1)
            {
                var worldPos = mHitTestResult[0].PointHit;
                var line = ((ColumnLineVisual)Controller.Project.ColumnLines.Visual).HitTest(worldPos);
                // A line running in direction Y is moved along X, hence the left-right resize
                // cursor and an X drag direction; a direction X line gets the up-down cursor and a
                // Y drag direction.
                if (line != null && line.Direction == ColumnLineXY.ETGridLineXYDir.Y)
                    Cursor = Cursors.SizeWE;
                else if (line != null && line.Direction == ColumnLineXY.ETGridLineXYDir.X)
                    Cursor = Cursors.SizeNS;
                mLastColumnLine = line;
                // Returning here keeps the resize cursor, so the draw-mode cursor below cannot
                // overwrite it.
                if (mLastColumnLine != null)
                {
                    if (mLastColumnLine.Direction == ColumnLineXY.ETGridLineXYDir.X)
                        mDirectionaDrag = Cartesian.Y;
                    else
                        mDirectionaDrag = Cartesian.X;
                    return;
                }
            }
            // Cleared whenever no line is found, so a later drag cannot move a line the cursor has
            // already left.
            mLastColumnLine = null;
            // The four load shape modes share one cursor; NONE and any mode not listed fall back
            // to the arrow.
            switch (ModelFilter.Filter.DrawMode)
            {
                case DrawMode.DRAW_RECTANGLE_BOUNDARY:
                    Cursor = MainWindow.RectangleCursor;
                    break;
                case DrawMode.DRAW_CIRCLE_BOUNDARY:
                    Cursor = MainWindow.CircleCursor;
                    break;
                case DrawMode.DRAW_POLYGON_BOUNDARY:
                    Cursor = MainWindow.PolygonCursor;
                    break;
                case DrawMode.DRAW_AREAS:
                    Cursor = MainWindow.SlabCursor;
                    break;
                case DrawMode.DRAW_BEAMS:
                    Cursor = MainWindow.BeamCursor;
                    break;
                case DrawMode.DRAW_LINESUPPORTS:
                    Cursor = MainWindow.WallCursor;
                    break;
                case DrawMode.PLACE_POINTSUPPORTS:
                    Cursor = MainWindow.PointSupportCursor;
                    break;
                case DrawMode.PLACE_LOADPOINTS:
                    Cursor = MainWindow.LoadPointCursor;
                    break;
                case DrawMode.DRAW_RECTANGLE_LOAD:
                case DrawMode.DRAW_CIRCLE_LOAD:
                case DrawMode.DRAW_TUBE_LOAD:
                case DrawMode.DRAW_RING_LOAD:
                    Cursor = MainWindow.LoadCursor;
                    break;
                default:
                    Cursor = Cursors.Arrow;
                    break;
            }
        }

        /// <summary>
        /// Grid adorners are wanted only while a draw mode is active.
        /// </summary>
        protected override bool WantGridAdorners => (mDrawMode != DrawMode.NONE);

        protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnLostKeyboardFocus(e);
        }

        protected override void CreateContextMenu()
        {
            // Remember down point for context menu
            var downPoint = Mouse.GetPosition(this);
            mContextMenuDownPoint = WorldFromScreen(downPoint);
            // Create context menu
            base.CreateContextMenu();

            // Each command appears only when available, in the order written here, after the base
            // menu items.
            AddToMenuIfAvailable(UICommands.CreateLoad);
            AddToMenuIfAvailable(UICommands.CreateFullBoundaryLoad);
            AddToMenuIfAvailable(UICommands.CopySelectedLoadsToOtherCases);
            AddToMenuIfAvailable(UICommands.CopySelectedLoadsToOtherObjects);
            AddToMenuIfAvailable(UICommands.GenerateCopies);
            AddToMenuIfAvailable(UICommands.AddVerticalColumnLine);
            AddToMenuIfAvailable(UICommands.AddHorizontalColumnLine);
            AddToMenuIfAvailable(UICommands.InsertVertex);
            AddToMenuIfAvailable(UICommands.MergeSelectedAreas);
            AddToMenuIfAvailable(UICommands.Move);
            AddToMenuIfAvailable(UICommands.Rotate);
            AddToMenuIfAvailable(UICommands.Rename);
            AddToMenuIfAvailable(UICommands.ReportSelectedItems);
        }

        public override void OnChange(Change change)
        {
            // Only a window-level FilterChange of the DrawMode property refreshes the cursor, so
            // switching tools changes the icon without a mouse move; every change, including this
            // one, then goes to the base handler.
            if (change.Type == ChangeType.Window && change is FilterChange && (change as FilterChange).ChangedProperty == "DrawMode")
            {
                UpdateCursor();
            }
            base.OnChange(change);
        }

        /// <summary>
        /// Builds a new column line at the remembered menu point and shows it in the edit dialog. A
        /// vertical line gets direction Y and a horizontal one direction X. The line is added only
        /// when the dialog returns true, and it is added as dialog.Data, so a cancel leaves the
        /// project unchanged.
        /// </summary>
        public void AddColumnLine(bool isVertical)
        {
            // Taken once, so a later ribbon click does not reuse this menu's point.
            var downPoint = mContextMenuDownPoint ?? new System.Windows.Media.Media3D.Point3D();
            mContextMenuDownPoint = null;
            ColumnLineXY line;
            // Z is forced to 0 so the line lies in the XY plane whatever depth the picked point
            // had.
            var start = new Point3D(downPoint.X, downPoint.Y, 0);
            if (isVertical)
                line = new ColumnLineXY(start, 120, ColumnLineXY.ETGridLineXYDir.Y, "new line", Controller.Project.ColumnLines);
            else
                line = new ColumnLineXY(start, 120, ColumnLineXY.ETGridLineXYDir.X, "new line", Controller.Project.ColumnLines);
            // The line is flagged as user modified before the dialog sees it.
            line.UserModified = true;
            var dialog = new EditColumnlineDialog(Application.Current.MainWindow, line);
            if (dialog.ShowDialog() == true)
            {
                Controller.AddColumnLine(dialog.Data);
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            // With either Ctrl key or the middle button held, no drag starts and the cursor is not
            // updated.
            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl) || e.MiddleButton == MouseButtonState.Pressed)
                return;
            // mouse button pressed and did not previously hit start dragging
            if (!mRubberBanding.DraggingScreenBox && !mRubberBanding.DraggingLine && !mRubberBanding.DraggingPolygon && mMouseDownPointRecorded && mStartDragPoint != null)
            {
                var screenPoint = e.GetPosition(this);
                // A press becomes a drag only past five pixels in either axis. For a press at
                // (100,100), a move to (104,103) does nothing, but a move to (106,100) starts the
                // band.
                if (mStartDragPoint != null && mStartDragPoint.HasValue && (Math.Abs(screenPoint.X - mMouseDownPoint.X) > 5 || Math.Abs(screenPoint.Y - mMouseDownPoint.Y) > 5))
                {
                    // A hovered column line takes priority and is dragged by its own endpoints.
                    // Otherwise the band shape follows the draw mode; the placement modes and NONE
                    // start no band.
                    if (mLastColumnLine != null)
                        mRubberBanding.StartDraggingLine(mLastColumnLine.StartPos.ToMediaPoint3D(), mLastColumnLine.EndPos.ToMediaPoint3D(), mLastColumnLine);
                    else if (mDrawMode == DrawMode.DRAW_BEAMS || mDrawMode == DrawMode.DRAW_LINESUPPORTS)
                        mRubberBanding.StartDraggingLine(mStartDragPoint.Value);
                    else if (mDrawMode == DrawMode.DRAW_AREAS)
                        mRubberBanding.StartDraggingPolygon(mStartDragPoint.Value);
                    else if (mDrawMode == DrawMode.DRAW_RECTANGLE_BOUNDARY || mDrawMode == DrawMode.DRAW_RECTANGLE_LOAD)
                        mRubberBanding.StartDraggingRectangle(mStartDragPoint.Value);
                    else if (mDrawMode == DrawMode.DRAW_CIRCLE_BOUNDARY || mDrawMode == DrawMode.DRAW_CIRCLE_LOAD)
                        mRubberBanding.StartDraggingCircle(mStartDragPoint.Value);
                    else if (mDrawMode == DrawMode.DRAW_POLYGON_BOUNDARY)
                        mRubberBanding.StartDraggingEqualPolygon(mStartDragPoint.Value);
                    else if (mDrawMode == DrawMode.DRAW_TUBE_LOAD)
                        mRubberBanding.StartDraggingTube(mStartDragPoint.Value);
                    else if (mDrawMode == DrawMode.DRAW_RING_LOAD)
                        mRubberBanding.StartDraggingRing(mStartDragPoint.Value);

                    // Once a drawing drag begins, the areas selected at that moment are handed to
                    // ToggleSelection; an empty list skips the call.
                    if (mDrawMode != DrawMode.NONE)
                    {
                        var areas = (from a in Controller.Project.Areas where a.IsSelected select a).ToList();
                        if (areas.Any())
                            Controller.ToggleSelection(areas);

                    }
                }
            }
            // mouse over mode
            else if (!mRubberBanding.DraggingScreenBox && !mRubberBanding.DraggingLine && !mRubberBanding.DraggingPolygon)
            {
                // Hover with no pending press and no drag refreshes the cursor and the hovered
                // column line.
                UpdateCursor();
            }
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            // Without a hovered column line the drag direction resets to Z; otherwise the X or Y
            // direction chosen in UpdateCursor is kept.
            if (mLastColumnLine == null)
                mDirectionaDrag = Cartesian.Z;
            // Skip it?
            if (e.ClickCount > 1) return;
            if (e.Handled) return;
            if (mHitTestResult.Count > 0 && mHitTestResult[0].Type == HitType.ViewCube) return;
            var screenPoint = e.GetPosition(this);

            // Process
            mStartDragPoint = null;

            // The start point is chosen in this order: the snap point; then, in a draw mode on a
            // hit shape, the shape's snapped point; and last the world point under the cursor. If
            // WorldFromScreen gives null, mStartDragPoint stays null and no drag can start.
            var snappedPoint = GetSnapPoint();
            if (snappedPoint.HasValue)
            {
                mStartDragPoint = snappedPoint.Value;
            }
            else
            {
                if (mDrawMode != DrawMode.NONE && mHitTestResult.Count > 0 && mHitTestResult[0].Type == HitType.Shape)
                {
                    var snappedShape = mHitTestResult[0].SnappedPointHit;

                    // On a shape, showing column lines is enough to snap to the nearest grid
                    // point; empty space snaps only when grids are visible.
                    if (mView.mGrids.HasVisibleGrids || ModelFilter.Filter.ShowColumnLines)
                        // Find nearest grid point from world location and set it
                        mStartDragPoint = mView.mGrids.NearestGridPoint(snappedShape.X, snappedShape.Y, snappedShape.Z);
                    else
                        mStartDragPoint = snappedShape;
                }
                else
                {
                    var worldPos = WorldFromScreen(screenPoint);
                    if (mView.mGrids.HasVisibleGrids && worldPos != null)
                        mStartDragPoint = mView.mGrids.NearestGridPoint(worldPos.Value.X, worldPos.Value.Y, worldPos.Value.Z);
                    else
                        mStartDragPoint = worldPos;
                }
            }

            // Hit an area?
            if (mHitTestResult.Count > 0 && mHitTestResult[0].Type == HitType.Shape && !mRubberBanding.DraggingLine && !mRubberBanding.DraggingPolygon)
            {
                // Selection uses only the first hit result, except for the load point and vertex
                // pair below.
                var geometry3D = mHitTestResult[0].Shape;
                if (geometry3D != null)
                {
                    // Pressing on a column line clears the selection and selects that line inside
                    // its ColumnLines. The flow then continues, so the ColumnLines object is also
                    // passed to ChangeSelection.
                    if (mLastColumnLine != null && geometry3D.DataObject is ColumnLines)
                    {
                        Controller.UnselectAll();
                        ((ColumnLines)geometry3D.DataObject).SelectGridLine(mLastColumnLine);
                    }
                    // When both a load point and a vertex are hit, both are selected together, and
                    // the return skips single selection. A load point alone falls through to the
                    // normal path.
                    if (mHitTestResult.Any(o => o.Shape is LoadPointVisual))
                    {
                        if (mHitTestResult.Any(o => o.Shape is VertexVisual))
                        {
                            HitResult vertex = mHitTestResult.First(ho => ho.Shape is VertexVisual);
                            HitResult loadpoint = mHitTestResult.First(o => o.Shape is LoadPointVisual);
                            List<BaseData> list = new List<BaseData>() { vertex.Shape.DataObject, loadpoint.Shape.DataObject };
                            Controller.ChangeSelection(list);
                            return;
                        }
                    }
                    Controller.ChangeSelection(geometry3D.DataObject);
                }
            }
            // Hit nothing, unselect objects
            else
            {
                // A press on empty space clears the selection unless Ctrl is held. The draw-mode
                // steps below then run.
                if (!Keyboard.IsKeyDown(Key.LeftCtrl) && !Keyboard.IsKeyDown(Key.RightCtrl))
                    Controller.UnselectAll();
                if (mDrawMode == DrawMode.DRAW_AREAS)
                {
                    // In area drawing, a press adds a vertex only if it differs from the last
                    // point by more than 0.1 on some axis. With the last point at (0,0,0), a press
                    // at (0.05,0,0) is ignored and one at (0.2,0,0) is added.
                    if (mStartDragPoint != null)
                    {
                        if (mRubberBanding.DraggingPolygon)
                        {
                            var points = mRubberBanding.GetPolygonPoints(true);
                            var lastPoint = points[points.Count - 1];
                            if (Math.Abs(lastPoint.X - mStartDragPoint.Value.X) > 0.1 ||
                                Math.Abs(lastPoint.Y - mStartDragPoint.Value.Y) > 0.1 ||
                                Math.Abs(lastPoint.Z - mStartDragPoint.Value.Z) > 0.1)
                            {
                                mRubberBanding.SetPolygonPoint(mStartDragPoint.Value);
                            }
                        }
                    }
                }
                else if (mDrawMode == DrawMode.DRAW_RECTANGLE_BOUNDARY && mStartDragPoint != null && mRubberBanding.DraggingPolygon)
                {
                    // While a shape band is active, a press moves its extent to the press point;
                    // ring and tube loads follow the same pattern below. Rectangle and circle
                    // loads have no branch here.
                    mRubberBanding.DragRectangleTo(mStartDragPoint.Value);
                }
                else if (mDrawMode == DrawMode.DRAW_CIRCLE_BOUNDARY && mStartDragPoint != null && mRubberBanding.DraggingPolygon)
                {
                    mRubberBanding.DragCircleTo(mStartDragPoint.Value);
                }
                else if (mDrawMode == DrawMode.DRAW_POLYGON_BOUNDARY && mStartDragPoint != null && mRubberBanding.DraggingPolygon)
                {
                    mRubberBanding.DragEqualPolygonTo(mStartDragPoint.Value);
                }
                else if (mDrawMode == DrawMode.DRAW_RING_LOAD && mStartDragPoint != null && mRubberBanding.DraggingPolygon)
                {
                    mRubberBanding.DragRingTo(mStartDragPoint.Value);
                }
                else if (mDrawMode == DrawMode.DRAW_TUBE_LOAD && mStartDragPoint != null && mRubberBanding.DraggingPolygon)
                {
                    mRubberBanding.DragTubeTo(mStartDragPoint.Value);
                }
            }
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);

            if (mHitTestResult.Count > 0 && mHitTestResult[0].Type == HitType.ViewCube) return;
            var screenPoint = e.GetPosition(this);

            // worldPos defaults to the origin, so when no snap, shape or world point is found,
            // placements use (0,0,0). Here only visible grids trigger grid snapping, even on
            // shapes.
            System.Windows.Media.Media3D.Point3D worldPos = new System.Windows.Media.Media3D.Point3D( );
            var snappedPoint = GetSnapPoint();
            if (snappedPoint.HasValue)
            {
                worldPos = snappedPoint.Value;
            }
            else
            {
                if (mHitTestResult.Count > 0 && mHitTestResult[0].Type == HitType.Shape)
                {
                    var snappedShape = mHitTestResult[0].SnappedPointHit;

                    if (mView.mGrids.HasVisibleGrids)
                        // Find nearest grid point from world location and set it
                        worldPos = mView.mGrids.NearestGridPoint(snappedShape.X, snappedShape.Y, snappedShape.Z);
                    else
                        worldPos = snappedShape;
                }
                else
                {
                    var movePos = WorldFromScreen(screenPoint);
                    if (movePos != null && mView.mGrids.HasVisibleGrids)
                        worldPos = mView.mGrids.NearestGridPoint(movePos.Value.X, movePos.Value.Y, movePos.Value.Z);
                    else if (movePos != null)
                        worldPos = movePos.Value;
                }
            }

            // The displacement is measured along the line's moving axis: X for direction Y lines,
            // Y for direction X lines. A start X of 10 released at 10.0005 moves nothing, while a
            // release at 12 calls MoveColumnLine with the band's end point. The band ends in both
            // cases.
            if (mRubberBanding.DraggingLine && mLastColumnLine != null)
            {
                var line = mRubberBanding.CurrentDraggingLine;
                double dragged = line.StartPoint.X - mLastColumnLine.StartPos.X;
                if (mLastColumnLine.Direction == ColumnLineXY.ETGridLineXYDir.X)
                    dragged = line.StartPoint.Y - mLastColumnLine.StartPos.Y;
                if (Math.Abs(dragged) > 0.001)
                    Controller.MoveColumnLine(mLastColumnLine, line.EndPoint);
                mRubberBanding.EndRubberBanding();
            }
            // Drag wall completed
            else if (mDrawMode == DrawMode.DRAW_BEAMS || mDrawMode == DrawMode.DRAW_LINESUPPORTS)
            {
                // A beam or line support needs a band of positive length. The end point comes from
                // the release position, not the band end, and a zero start-to-end distance adds
                // nothing. Any mode other than beams here means line supports.
                if (mRubberBanding.DraggingLine && mRubberBanding.CurrentDraggingLine.Length > 0)
                {
                    var line = mRubberBanding.CurrentDraggingLine;
                    var endPoint = new Point3D(worldPos.X, worldPos.Y, worldPos.Z);
                    if (!line.StartPoint.DistanceSquaredTo(endPoint).IsZero())
                    {
                        if (mDrawMode != DrawMode.DRAW_BEAMS)
                            Controller.AddLineSupport(line.StartPoint, endPoint);
                        else
                            Controller.AddBeam(line.StartPoint, endPoint);
                    }
                    mRubberBanding.EndRubberBanding();
                }
            }
            // Add point support
            else if (mDrawMode == DrawMode.PLACE_POINTSUPPORTS)
            {
                // Point supports and load points are placed only where the model has a boundary at
                // the release X and Y.
                if (Controller.Project.Model.HasBoundaryAt(worldPos.X, worldPos.Y))
                    Controller.AddPointSupport(new Point3D(worldPos.X, worldPos.Y, worldPos.Z));
            }
            else if (mDrawMode == DrawMode.PLACE_LOADPOINTS)
            {
                if (Controller.Project.Model.HasBoundaryAt(worldPos.X, worldPos.Y))
                    Controller.AddLoadPoint(new Point3D(worldPos.X, worldPos.Y, worldPos.Z));
            }
            // drag polygon
            else if (mDrawMode == DrawMode.DRAW_AREAS)
            {
                // The area closes when it has at least four points and the last lies within
                // 0.00001 of the first. For A, B, C, A, the repeated A is removed and triangle A,
                // B, C is added. For A, B, A, nothing closes.
                var polygonPoints = mRubberBanding.GetPolygonPoints(true);
                if (polygonPoints.Count >= 4)
                {
                    worldPos = polygonPoints[polygonPoints.Count - 1];
                    double xDif = polygonPoints[0].X - worldPos.X;
                    double yDif = polygonPoints[0].Y - worldPos.Y;
                    double zDif = polygonPoints[0].Z - worldPos.Z;
                    double dist = Math.Sqrt(xDif * xDif + yDif * yDif + zDif * zDif);
                    if (dist < 0.00001)
                    {
                        mRubberBanding.RemovePolygonPoint(polygonPoints.Count( ) - 1);
                        EndAreaDrawing();
                        mRubberBanding.EndRubberBanding();
                        mStartDragPoint = null;
                        Cursor = Cursors.Arrow;
                    }
                }
            }
            else if (mDrawMode == DrawMode.DRAW_RECTANGLE_BOUNDARY && mRubberBanding.DraggingPolygon)
            {
                // The band ends and the cursor resets before the size check, so a zero-size drag
                // still leaves drawing mode; only positive sizes reach the controller.
                mRubberBanding.GetRectangle(out var pos, out var width, out var height);
                mRubberBanding.EndRubberBanding();
                mStartDragPoint = null;
                Cursor = Cursors.Arrow;
                if (width > 0 && height > 0)
                {
                    Controller.AddRectangleBoundary(pos, width, height);
                }
            }
            else if (mDrawMode == DrawMode.DRAW_CIRCLE_BOUNDARY && mRubberBanding.DraggingPolygon)
            {
                mRubberBanding.GetCircle(out var pos, out var width);
                mRubberBanding.EndRubberBanding();
                mStartDragPoint = null;
                Cursor = Cursors.Arrow;
                if (width > 0)
                {
                    Controller.AddCircleBoundary( pos, width);
                }
            }
            else if (mDrawMode == DrawMode.DRAW_POLYGON_BOUNDARY && mRubberBanding.DraggingPolygon)
            {
                // A regular polygon needs a positive side length and at least three sides.
                mRubberBanding.GetEquaPolygon(out var pos, out var sidelength, out var sides, out var height);
                mRubberBanding.EndRubberBanding();
                mStartDragPoint = null;
                Cursor = Cursors.Arrow;
                if (sidelength > 0 && sides > 2)
                {
                    Controller.AddEqualSidePolygon( pos, sidelength, sides, height);
                }
            }
            else if (mDrawMode == DrawMode.DRAW_RING_LOAD && mRubberBanding.DraggingPolygon)
            {
                mRubberBanding.GetRing(out var position, out var outerRadius, out var innerRadius);
                mRubberBanding.EndRubberBanding();
                mStartDragPoint = null;
                Cursor = Cursors.Arrow;
                // The ring needs both radii positive. The load is built with the model's geometry
                // generator and added to the visible service case only when IsValid returns null.
                if (outerRadius > 0 && innerRadius > 0)
                {
                    AreaLoad load = new AreaLoad(position, new Tuple<double, double>(outerRadius, innerRadius), Controller.Project.Model.AreaLoadGeometryGenerator);
                    if (load.IsValid() == null)
                        Controller.AddLoad(load, ModelFilter.Filter.VisibleServiceCase);
                }
            }
            else if (mDrawMode == DrawMode.DRAW_TUBE_LOAD && mRubberBanding.DraggingPolygon)
            {
                mRubberBanding.GetTube(out var position, out var width, out var height, out var depth);
                mRubberBanding.EndRubberBanding();
                mStartDragPoint = null;
                Cursor = Cursors.Arrow;
                if (width > 0 && height > 0 && depth > 0)
                {
                    // The tube load needs all three sizes positive and passes the same IsValid
                    // test before it is added.
                    AreaLoad load = new AreaLoad(position, width, height, depth, Controller.Project.Model.AreaLoadGeometryGenerator);
                    if (load.IsValid() == null)
                        Controller.AddLoad(load, ModelFilter.Filter.VisibleServiceCase);
                }
            }
            else if (mDrawMode == DrawMode.DRAW_RECTANGLE_LOAD && mRubberBanding.DraggingPolygon)
            {
                mRubberBanding.GetRectangle(out var position, out var width, out var heigth);
                mRubberBanding.EndRubberBanding();
                mStartDragPoint = null;
                Cursor = Cursors.Arrow;
                if (width > 0 && heigth > 0)
                {
                    // The rectangle load uses the band's position and size and passes the same
                    // IsValid test as the other loads.
                    AreaLoad load = new AreaLoad(position, width, heigth, Controller.Project.Model.AreaLoadGeometryGenerator);
                    if (load.IsValid() == null)
                        Controller.AddLoad(load, ModelFilter.Filter.VisibleServiceCase);
                }
            }
            else if (mDrawMode == DrawMode.DRAW_CIRCLE_LOAD)
            {
                // Unlike the other shape branches, this one runs without checking DraggingPolygon.
                mRubberBanding.GetCircle(out var position, out var width);
                mRubberBanding.EndRubberBanding();
                mStartDragPoint = null;
                Cursor = Cursors.Arrow;

                if (width > 0)
                {
                    AreaLoad load = new AreaLoad(position, width, Controller.Project.Model.AreaLoadGeometryGenerator);
                    if (load.IsValid() == null)
                        Controller.AddLoad(load, ModelFilter.Filter.VisibleServiceCase);
                }
            }
        }

        protected override void OnMouseDoubleClick(MouseButtonEventArgs e)
        {
            base.OnMouseDoubleClick(e);

            // A double click closes the area polygon with the points drawn so far, then ends the
            // band and the start point.
            if (mDrawMode == DrawMode.DRAW_AREAS)
            {
                EndAreaDrawing();
                mRubberBanding.EndRubberBanding();
                mStartDragPoint = null;
                Cursor = Cursors.Arrow;
            }

            // A hovered column line opens in the edit dialog, and an accepted dialog replaces its
            // data. The hovered line is cleared either way, so the next hover must find it again.
            if (mLastColumnLine != null)
            {
                var dialog = new EditColumnlineDialog(Application.Current.MainWindow, mLastColumnLine);
                if (dialog.ShowDialog() == true)
                {
                    Controller.ModifyColumnLine(mLastColumnLine, dialog.Data);
                }
                mLastColumnLine = null;
            }
        }

        /// <summary>
        /// Adds an area only from three or more band points and flattens each point to Z = 0. It
        /// does not end the band; both callers do that right after.
        /// </summary>
        private void EndAreaDrawing()
        {
            var polygonPoints = mRubberBanding.GetPolygonPoints(true);
            if (polygonPoints.Count > 2)
            {
                var ixrarixPoints = new List<Point3D>();
                foreach (var media3DPoint in polygonPoints)
                {
                    ixrarixPoints.Add(new Point3D(media3DPoint.X, media3DPoint.Y, 0));
                }
                Controller.AddArea(ixrarixPoints);
            }
        }
    }
}
