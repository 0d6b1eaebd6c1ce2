/*
 * Draws temporary rubber-band feedback on a 2D overlay canvas while the user drags the mouse: a
 * straight line (which can be held to move a column gridline along one axis), a selection box in
 * screen space, and filled shapes such as free polygons, rectangles, circles, regular polygons,
 * rings and rectangular tubes. Line and shape geometry is kept as 3D model points in lists; each
 * Start and Drag call rebuilds those lists and then calls UpdateLine or UpdatePolygon. Those two
 * methods pass every point through the main window's GraphicController.GetTextCanvasPoint to place
 * WPF shapes that the constructor creates once. The screen box skips that step and works in canvas
 * coordinates directly. The expected order is a Start call, any number of Drag calls (plus
 * SetPolygonPoint for free polygons), a read through a Get method or CurrentDraggingLine, and
 * finally EndRubberBanding to hide everything and clear the state.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System.Windows.Shapes;
using System.Windows;
using System.Linq;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Interfaces;
using IXRARIX.Data.UI;
using IXRARIX.UI.Graphics;
using IXRARIX.ConcreteBending.Data.Structure;
using Point3D = System.Windows.Media.Media3D.Point3D;

#endregion

namespace IXRARIX.ConcreteBending.Graphics
{
    /// <summary>RubberBanding can be used to draw the rubber bandings lines for the mouse actions</summary>
    public class RubberBanding : ModelVisual3D
    {
        /// <summary>
        /// Chooses which coordinates a dragged line may change: XOnly moves the line sideways in X
        /// with Y fixed, YOnly moves it in Y with X fixed, and BothDirection leaves the end point
        /// free.
        /// </summary>
        private enum LineType { BothDirection, XOnly, YOnly }
        /// <summary>
        /// Records which shape the polygon lists currently hold, so GetCircle, GetEquaPolygon and
        /// GetRing can return zeros when the last shape was a different kind; BadPolygonType marks
        /// the state after EndRubberBanding.
        /// </summary>
        private enum PolygonType { VariablePoints, Rectangle, Circle, EqualSidedPolygon, RectangularTube, CircularRing, BadPolygonType }

        //Graphic
        private List<Point3D> m3DMouseLine;
        /// <summary>
        /// Canvas (screen) coordinate of the box corner where dragging began, not a model point.
        /// </summary>
        Point mScreenBoxStartPoint;
        /// <summary>
        /// Outer outline of the current shape in model coordinates; for free polygons the last
        /// entry is the point that follows the mouse and has not been set yet.
        /// </summary>
        private List<Point3D> m3DPolygonLines;
        /// <summary>
        /// Inner outline for rings and tubes; empty for every other shape.
        /// </summary>
        private List<Point3D> m3DPolygonHoleLines;
        private Polyline m2DPolyLine;
        /// <summary>
        /// Filled shape that uses the same points as m2DPolyLine and is shown only once those
        /// points can enclose an area.
        /// </summary>
        private Polygon m2DPolygon;
        /// <summary>
        /// Drawn with the canvas background brush at full opacity, so it hides the part of the fill
        /// that forms the hole of a ring or tube.
        /// </summary>
        private Polygon m2DPolygonHole;
        private Line m2DLine;
        /// <summary>
        /// Symbol marker that travels with a dragged gridline.
        /// </summary>
        private Ellipse m2DEllipse;
        private PolygonType mPolygonType;
        private LineType mLineType;
        Rectangle m2DBoxOutline;

        /// <summary>
        /// Model XY of the fixed point of the current shape (rectangle or tube corner, circle, ring
        /// or regular polygon centre); Z is dropped.
        /// </summary>
        Point mStartPoint;
        /// <summary>
        /// Model XY of the last dragged point, read by the Get methods; only the Drag calls set it,
        /// so it keeps its previous value until the first drag.
        /// </summary>
        Point mEndPoint;

        /// <summary>
        /// Number of vertices used to approximate a circle and the inner circle of a ring; 20 gives
        /// steps of 18 degrees.
        /// </summary>
        int nSegments = 20;
        /// <summary>
        /// Angle of the first vertex of the regular polygon, measured from the +X axis around
        /// mStartPoint.
        /// </summary>
        double startAngle;    //in radians
        /// <summary>
        /// Wall thickness in model units for both rings and tubes. It is static, so changing it
        /// affects every instance, and GetRing and GetTube report whatever value it has when they
        /// are called.
        /// </summary>
        public static double ringThickness = 6.0;

        /// <summary>
        /// RubberBanding constructor
        /// </summary>
        /// <param name="canvas">The canvas for adding the rubber banding's headup display</param>
        /// <param name="background">The background brush that is same as graphiccontroller's graphic view canvas's background color</param>
        public RubberBanding(Canvas canvas, System.Windows.Media.Brush background)
        {
            // Every shape below starts collapsed and is added to the canvas once; the methods
            // below only change points, sizes and visibility afterwards.
            m3DMouseLine = new List<Point3D>();

            // Screen-box outline, stroke only, placed by Margin from the canvas's top-left corner.
            m2DBoxOutline = new Rectangle();
            m2DBoxOutline.Stroke = System.Windows.Media.Brushes.Green;
            m2DBoxOutline.StrokeThickness = 3;
            m2DBoxOutline.Visibility = Visibility.Collapsed;
            m2DBoxOutline.HorizontalAlignment = HorizontalAlignment.Left;
            m2DBoxOutline.VerticalAlignment = VerticalAlignment.Top;
            // In a WPF panel, later children draw over earlier ones when their z-index is equal,
            // so the order of these Add calls sets the stacking.
            canvas.Children.Add(m2DBoxOutline);

            m2DPolyLine = new Polyline();
            m2DPolyLine.Stroke = System.Windows.Media.Brushes.Green;
            m2DPolyLine.StrokeThickness = 3;
            m2DPolyLine.Visibility = Visibility.Collapsed;
            m2DPolyLine.HorizontalAlignment = HorizontalAlignment.Left;
            m2DPolyLine.VerticalAlignment = VerticalAlignment.Top;
            canvas.Children.Add(m2DPolyLine);

            m2DPolygon = new Polygon();
            // Partial opacity lets the model behind the fill show through.
            m2DPolygon.Opacity = 0.8;
            m2DPolygon.StrokeThickness = 3;
            m2DPolygon.Visibility = Visibility.Collapsed;
            m2DPolygon.HorizontalAlignment = HorizontalAlignment.Left;
            m2DPolygon.VerticalAlignment = VerticalAlignment.Top;
            m2DPolygon.Fill = System.Windows.Media.Brushes.LightGreen;
            canvas.Children.Add(m2DPolygon);


            // Added after m2DPolygon so it draws over the fill and covers the hole area with the
            // background colour.
            m2DPolygonHole = new Polygon();
            m2DPolygonHole.Opacity = 1.0;
            // No stroke, so only the background-coloured fill shows and no hole edge is outlined.
            m2DPolygonHole.StrokeThickness = 0;
            m2DPolygonHole.Visibility = Visibility.Collapsed;
            m2DPolygonHole.HorizontalAlignment = HorizontalAlignment.Left;
            m2DPolygonHole.VerticalAlignment = VerticalAlignment.Top;
            m2DPolygonHole.Fill = background;
            canvas.Children.Add(m2DPolygonHole);

            m2DLine = new Line();
            m2DLine.Stroke = System.Windows.Media.Brushes.Green;
            m2DLine.StrokeThickness = 1.5;
            m2DLine.Visibility = Visibility.Collapsed;
            m2DLine.HorizontalAlignment = HorizontalAlignment.Left;
            m2DLine.VerticalAlignment = VerticalAlignment.Top;
            canvas.Children.Add(m2DLine);

            m2DEllipse = new Ellipse();
            m2DEllipse.Stroke = System.Windows.Media.Brushes.Green;
            m2DEllipse.StrokeThickness = 1.5;
            m2DEllipse.Fill = System.Windows.Media.Brushes.Transparent;
            m2DEllipse.Visibility = Visibility.Collapsed;
            // Center alignment is set here, but UpdateLine positions the ellipse through Margin.
            m2DEllipse.HorizontalAlignment = HorizontalAlignment.Center;
            m2DEllipse.VerticalAlignment = VerticalAlignment.Center;
            canvas.Children.Add(m2DEllipse);

            // Both polygon lists start empty, so DraggingPolygon is false until a polygon Start
            // call.
            m3DPolygonLines = new List<Point3D>();
            m3DPolygonHoleLines = new List<Point3D>();
        }
        #region Draw Line Methods
        /// <summary>
        /// StartDraggingLine
        /// </summary>
        /// <param name="startPoint">The start point of this dragging line when mouse down</param>
        public void StartDraggingLine(Point3D startPoint, Point3D? endPoint = null,ColumnLineXY gridline = null)
        {
            //StartDraggingLine free end point when mouse down, else, have end point or gridline
            m3DMouseLine.Clear();
            // Both an end point and a gridline are needed to enter the gridline-move mode; with
            // either one missing the line starts as a zero-length segment that has a free end.
            if (endPoint != null && gridline != null)
            {
                // Gets the gridline's symbol start point and symbol size in model units; the
                // computed endP is not used here.
                ColumnLineDrawing.ColumnGridSymbol(gridline, out Point3D startP, out Point3D endP, out Size symbolSize);
                //need to transfer size into 3D width and height
                MainWindow mw = (MainWindow)System.Windows.Application.Current.MainWindow;
                // Projects the symbol size vector and the origin, then takes the absolute
                // difference in canvas units. For example, if (w,h,0) maps to (130,80) and the
                // origin maps to (100,100), the ellipse becomes 30 wide and 20 high.
                var pin1 = mw.TabbedWindowFrame.GraphicController.GetTextCanvasPoint(new Point3D(symbolSize.Width, symbolSize.Height, 0));
                var pin2 = mw.TabbedWindowFrame.GraphicController.GetTextCanvasPoint(new Point3D(0, 0, 0));
                //the symbol height
                double symbolHeight = Math.Abs(pin1.Y - pin2.Y);
                double symbolWidth = Math.Abs(pin1.X - pin2.X);

                //draw the ellipse symbol
                this.m2DEllipse.Height = symbolHeight;
                this.m2DEllipse.Width = symbolWidth;
                //dragging line to relocate the gridline if it's horizontal line, just change the y value and vertical is x
                if (endPoint.Value.X > startPoint.X)
                {
                    //horizontal line
                    mLineType = LineType.YOnly;
                }
                else if (endPoint.Value.Y > startPoint.Y)
                {
                    mLineType = LineType.XOnly;
                }
                else
                {
                    mLineType = LineType.BothDirection;
                }

                // The start is replaced by the symbol point only after the line type is chosen, so
                // the choice still rests on the start point that was passed in.
                startPoint = startP;
                m3DMouseLine.Add(startPoint);
                m3DMouseLine.Add(endPoint.Value);
            }
            else
            {
                // Both points are the same until the first DragLineTo, which gives a zero-length
                // line at the mouse-down point.
                m3DMouseLine.Add(startPoint);
                m3DMouseLine.Add(startPoint);

                mLineType = LineType.BothDirection;
            }

            //add ellipse

            m2DLine.Visibility = Visibility.Visible;
            // The symbol ellipse appears only for a constrained gridline move, never for a free
            // line.
            if (mLineType != LineType.BothDirection && gridline != null)
            {
                m2DEllipse.Visibility = Visibility.Visible;
            }

            // Sets the canvas positions now, so the line shows at once without waiting for a drag.
            UpdateLine();
        }

        /// <summary>
        /// DragLineTo is to update the line's end point along the mouse dragging
        /// </summary>
        /// <param name="endPoint">End point is for updating the line</param>
        public void DragLineTo(Point3D endPoint)
        {

            //need to dragline only on perpendicular direction
            if (mLineType == LineType.XOnly)
            {
                // XOnly keeps the stored end's Y and moves the start to the new X, so the whole
                // line shifts sideways without changing length. For example, a line from (5,0) to
                // (5,10) dragged to (8,3) becomes (8,0) to (8,10).
                endPoint.Y = m3DMouseLine[1].Y;

                //update starting point as well
                var startPoint = m3DMouseLine[0];
                // Point3D is a struct, so changing the copy does nothing to the list; the copy has
                // to be put back into slot 0.
                startPoint.X = endPoint.X;
                m3DMouseLine.RemoveAt(0);
                m3DMouseLine.Insert(0, startPoint);
            }
            else if (mLineType == LineType.YOnly)
            {
                // YOnly keeps the stored end's X and moves the start to the new Y. For example, a
                // line from (0,4) to (10,4) dragged to (7,9) becomes (0,9) to (10,9).
                endPoint.X = m3DMouseLine[1].X;

                //update starting point as well
                var startPoint = m3DMouseLine[0];
                startPoint.Y = endPoint.Y;
                m3DMouseLine.RemoveAt(0);
                m3DMouseLine.Insert(0, startPoint);
            }


            // Replaces the end point while keeping the start in slot 0; in free mode only the end
            // moves.
            m3DMouseLine.RemoveAt(1);
            m3DMouseLine.Add(endPoint);
            UpdateLine();
        }
        /// <summary>
        /// Make the 2D lines' location changed matched with the 3D graphic view's location
        /// </summary>
        private void UpdateLine()
        {
            // Each call fetches the graphic controller again through the application's main
            // window, so the positions follow the current view projection.
            MainWindow mw = (MainWindow)System.Windows.Application.Current.MainWindow;

            Point p1 = mw.TabbedWindowFrame.GraphicController.GetTextCanvasPoint(m3DMouseLine[0]);
            Point p2 = mw.TabbedWindowFrame.GraphicController.GetTextCanvasPoint(m3DMouseLine[1]);

            m2DLine.X1 = p1.X;
            m2DLine.X2 = p2.X;
            m2DLine.Y1 = p1.Y;
            m2DLine.Y2 = p2.Y;


            //move ellipse with line if necessary
            if (m2DEllipse.IsVisible)
            {
                // For an X move the ellipse is centred horizontally on the line start and its top
                // sits at the start's Y. For a Y move its right edge touches the start's X and it
                // is centred vertically on the start's Y.
                if (mLineType == LineType.XOnly)
                {
                    m2DEllipse.Margin = new Thickness(m2DLine.X1 - m2DEllipse.Width / 2, m2DLine.Y1, 0, 0);
                }
                else if (mLineType == LineType.YOnly)
                {
                    m2DEllipse.Margin = new Thickness(m2DLine.X1 - m2DEllipse.Width, m2DLine.Y1 - m2DEllipse.Height / 2, 0, 0);
                }
            }

        }

        #endregion
        /// <summary>
        ///EndRubberBanding
        /// </summary>
        public void EndRubberBanding()
        {
            // Resets every mode at once, so a line, a screen box and a polygon all stop being
            // reported as dragging. mStartPoint and mEndPoint are kept, so GetRectangle and
            // GetTube still return the last shape afterwards.
            m3DMouseLine.Clear();
            m2DBoxOutline.Visibility = Visibility.Collapsed;
            m2DLine.Visibility = Visibility.Collapsed;
            m2DEllipse.Visibility = Visibility.Collapsed;
            m2DPolyLine.Visibility = Visibility.Collapsed;
            m2DPolygon.Visibility = Visibility.Collapsed;
            m2DPolygonHole.Visibility = Visibility.Collapsed;
            m3DPolygonLines.Clear();
            m3DPolygonHoleLines.Clear();

            // Makes GetCircle, GetEquaPolygon and GetRing return zeros until a new shape starts.
            mPolygonType = PolygonType.BadPolygonType;
        }
        #region Line

        /// <summary>
        /// DraggingAnything
        /// </summary>
        public bool DraggingAnything
        {
            get
            {
                // True while any of the three modes is active; each mode is detected in its own
                // way.
                return DraggingLine || DraggingPolygon || DraggingScreenBox;
            }
        }

        /// <summary>
        /// DraggingLine
        /// </summary>
        public bool DraggingLine
        {
            get
            {
                // Uses the line's IsVisible, which WPF reports as true only when the line is set
                // Visible and is actually shown in the visual tree.
                return m2DLine.IsVisible;
            }
        }

        /// <summary>
        /// CurrentDraggingLine
        /// </summary>
        public Line3D CurrentDraggingLine
        {
            get
            {
                // Converts the two WPF points into the core geometry type, keeping Z. It needs the
                // two points set by StartDraggingLine, so it cannot be read after EndRubberBanding
                // has emptied the list.
                return new Line3D(new IXRARIX.Core.Geometry.Point3D(m3DMouseLine[0].X, m3DMouseLine[0].Y, m3DMouseLine[0].Z), new IXRARIX.Core.Geometry.Point3D(m3DMouseLine[1].X, m3DMouseLine[1].Y, m3DMouseLine[1].Z));
            }
        }
        #endregion
        #region ScreenBox
        /// <summary>
        /// StartDraggingScreenBox
        /// </summary>
        /// <param name="startPoint">The start point of ScreenBox</param>
        public void StartDraggingScreenBox(Point startPoint)
        {
            // Screen coordinates are stored as given and not projected; the box lives only on the
            // canvas.
            mScreenBoxStartPoint = startPoint;

            m2DBoxOutline.Visibility = Visibility.Visible;
            m2DBoxOutline.Margin = new Thickness(startPoint.X, startPoint.Y, 0, 0);
            // A tiny non-zero size is used instead of zero until the first DragScreenBoxTo call.
            m2DBoxOutline.Width = 0.00001;
            m2DBoxOutline.Height = 0.00001;

        }

        /// <summary>
        /// DraggingScreenBox
        /// </summary>
        public bool DraggingScreenBox
        {
            get
            {
                return (m2DBoxOutline.Visibility == Visibility.Visible);
            }
        }
        /// <summary>
        /// DragScreenBoxTo
        /// </summary>
        /// <param name="endPoint">EndPoint for updateing the ScreenBox</param>
        public void DragScreenBoxTo(Point endPoint)
        {
            // Normalises the box so a drag in any direction gives a positive size. For example, a
            // start of (100,50) and an end of (40,80) give a margin of (40,50), a width of 60 and
            // a height of 30.
            double minx = Math.Min(endPoint.X, mScreenBoxStartPoint.X);
            double miny = Math.Min(endPoint.Y, mScreenBoxStartPoint.Y);
            double width = Math.Abs(endPoint.X - mScreenBoxStartPoint.X);
            double height = Math.Abs(endPoint.Y - mScreenBoxStartPoint.Y);

            m2DBoxOutline.Margin = new Thickness(minx, miny, 0, 0);
            m2DBoxOutline.Width = width;
            // Width is always updated, but height changes only when it is positive, so a drag back
            // to the starting row leaves the previous height in place.
            if (height > 0)
            {
                m2DBoxOutline.Height = height;
            }
        }

        #endregion

        #region Polygon

        /// <summary>
        ///StartDraggingPolygon
        /// </summary>
        /// <param name="startPoint">The first point of the polygon</param>
        public void StartDraggingPolygon(Point3D startPoint)
        {
            // A free polygon is kept as its set vertices followed by one trailing point that
            // tracks the mouse.
            mPolygonType = PolygonType.VariablePoints;

            m3DPolygonLines.Clear();
            m3DPolygonHoleLines.Clear();

            m3DPolygonLines.Add(startPoint);
            // The trailing point is offset by 0.00001 on each axis so it differs from the first
            // vertex.
            m3DPolygonLines.Add(new Point3D(startPoint.X + 0.00001, startPoint.Y + 0.00001, startPoint.Z + 0.00001));

            UpdatePolygon();
        }


        /// <summary>
        /// DragPolygonTo
        /// </summary>
        /// <param name="endPoint">The point the last polygon point is dragged to</param>
        public void DragPolygonTo(Point3D endPoint)
        {

            // The index of the trailing point. The replacement runs only when the list has at
            // least two points, so set vertices are never overwritten and an empty list stays
            // empty.
            int nCount = m3DPolygonLines.Count - 1;

            if (nCount >= 1)
            {
                m3DPolygonLines.RemoveAt(nCount);
                // Used by every polygon type through SetPolygonPoint, but the Start methods for
                // the other shapes fill whole outlines, where this would move only their last
                // vertex.
                m3DPolygonLines.Add(endPoint);
            }

            UpdatePolygon();
        }
        /// <summary>
        /// SetPolygonPoint
        /// </summary>
        /// <param name="startPoint">The point to be set</param>
        public void SetPolygonPoint(Point3D startPoint)
        {
            // Moving the trailing point to the clicked location turns it into a set vertex; then a
            // new trailing point is appended just past it. For example, [A, A'] with a click at B
            // becomes [A, B, B'].
            DragPolygonTo(startPoint);

            m3DPolygonLines.Add(new Point3D(startPoint.X + 0.00001, startPoint.Y + 0.00001, startPoint.Z + 0.00001));

            UpdatePolygon();
        }

        /// <summary>
        /// RemovePolygonPoint
        /// </summary>
        /// <param name="index">Index</param>
        public void RemovePolygonPoint(int index)
        {
            // The last index is excluded, so the trailing mouse point can never be removed; any
            // out-of-range index changes nothing, but the shape is still redrawn.
            if (index >= 0 && index < m3DPolygonLines.Count - 1)
            {
                m3DPolygonLines.RemoveAt(index);
            }

            UpdatePolygon();
        }

        /// <summary>
        /// Make the 2D polygon's location changed matched with the 3D graphic view's location
        /// </summary>
        private void UpdatePolygon()
        {
            MainWindow mw = (MainWindow)System.Windows.Application.Current.MainWindow;

            // The outline and the fill are rebuilt from scratch on every update, so the canvas
            // always shows exactly the current list.
            if (m3DPolygonLines.Count >= 1)
            {
                m2DPolyLine.Points.Clear();
                m2DPolygon.Points.Clear();

                foreach (Point3D point in m3DPolygonLines)
                {
                    Point p = mw.TabbedWindowFrame.GraphicController.GetTextCanvasPoint(point);
                    m2DPolyLine.Points.Add(p);
                    m2DPolygon.Points.Add(p);
                }

                // With three or more model points the outline is closed back to its first point;
                // with two it stays an open segment.
                if (m3DPolygonLines.Count > 2)
                {
                    m2DPolyLine.Points.Add(m2DPolyLine.Points[0]);
                }

                m2DPolyLine.Visibility = Visibility.Visible;

                // The fill counts polyline points. Two model points give two polyline points, so
                // the fill stays hidden; three model points give four, so the fill is shown.
                if (m2DPolyLine.Points.Count > 2)
                {
                    m2DPolygon.Visibility = Visibility.Visible;
                }
                else
                {
                    m2DPolygon.Visibility = Visibility.Collapsed;
                }
            }
            else
            {
                m2DPolyLine.Visibility = Visibility.Collapsed;
                m2DPolygon.Visibility = Visibility.Collapsed;
            }

            //hole
            if (m3DPolygonHoleLines.Count > 1)
            {
                m2DPolygonHole.Points.Clear();
                foreach (Point3D point in m3DPolygonHoleLines)
                {
                    Point p = mw.TabbedWindowFrame.GraphicController.GetTextCanvasPoint(point);
                    m2DPolygonHole.Points.Add(p);
                }
                m2DPolygonHole.Visibility = Visibility.Visible;
            }
            else
            {
                m2DPolygonHole.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// GetPolygonPoints
        /// </summary>
        /// <param name="includeOnlySetPoints">Only set points would be included, if ture</param>
        /// <returns>'exterior polygon's 3D lines coordinations</returns>
        public List<Point3D> GetPolygonPoints(bool includeOnlySetPoints)
        {
            // Returns a copy, so callers can change it without affecting the shape that is being
            // dragged.
            List<Point3D> points = new List<Point3D>();

            foreach (Point3D point in m3DPolygonLines)
            {
                points.Add(point);
            }

            // Drops the final entry, which for a free polygon is the trailing mouse point. For the
            // other shapes that entry is a real vertex, so passing true shortens their outline by
            // one.
            if (includeOnlySetPoints && points.Count > 0)
            {
                points.RemoveAt(points.Count - 1);
            }

            return points;
        }

        /// <summary>
        /// Return true if the polygon is being dragged
        /// </summary>
        public bool DraggingPolygon
        {
            get
            {
                // True for any shape that has outline points, not only free polygons. A circle,
                // ring, regular polygon or tube dragged to a size too small to draw empties the
                // list, so this turns false during that drag.
                return (m3DPolygonLines.Count > 0);
            }
        }

        /// <summary>
        /// StartDraggingRectangle
        /// </summary>
        /// <param name="startPoint">The first corner of the rectangle</param>
        public void StartDraggingRectangle(Point3D startPoint)
        {
            // Rectangles are kept as a fixed corner in mStartPoint plus four vertices rebuilt on
            // each drag; Z is set to 0 for every vertex except the first.
            mPolygonType = PolygonType.Rectangle;
            mStartPoint = new Point(startPoint.X, startPoint.Y);
            m3DPolygonHoleLines.Clear();
            m3DPolygonLines.Clear();

            // The start outline is a tiny 0.00001 square, so UpdatePolygon has four points and
            // shows the fill at once.
            m3DPolygonLines.Add(startPoint);
            m3DPolygonLines.Add(new Point3D(startPoint.X + 0.00001, startPoint.Y, 0));
            m3DPolygonLines.Add(new Point3D(startPoint.X + 0.00001, startPoint.Y + 0.00001, 0));
            m3DPolygonLines.Add(new Point3D(startPoint.X, startPoint.Y + 0.00001, 0));

            UpdatePolygon();
        }
        /// <summary>
        /// DragRectangleTo
        /// </summary>
        /// <param name="endPoint">The opposite corner of the rectangle</param>
        public void DragRectangleTo(Point3D endPoint)
        {
            // The width and height are signed, so dragging left or down builds the rectangle on
            // that side of the corner.
            mEndPoint = new Point(endPoint.X, endPoint.Y); ;
            double width = mEndPoint.X - mStartPoint.X;
            double height = mEndPoint.Y - mStartPoint.Y;

            m3DPolygonLines.Clear();

            m3DPolygonLines.Add(new Point3D(mStartPoint.X, mStartPoint.Y, 0));
            m3DPolygonLines.Add(new Point3D(mStartPoint.X + width, mStartPoint.Y, 0));
            m3DPolygonLines.Add(new Point3D(mStartPoint.X + width, mStartPoint.Y + height, 0));
            m3DPolygonLines.Add(new Point3D(mStartPoint.X, mStartPoint.Y + height, 0));

            UpdatePolygon();
        }

        /// <summary>
        /// GetRectangle
        /// </summary>
        /// <param name="center">Center</param>
        /// <param name="width">Width of the rectangle</param>
        /// <param name="height">Height of the rectangle</param>
        public void GetRectangle(out IPoint3D center, out double width, out double height)
        {
            // Reports the rectangle as centre and size with the signs removed. For example,
            // corners (2,3) and (8,-1) give centre (5,1), width 6 and height 4.
            center = new IXRARIX.Core.Geometry.Point3D((mStartPoint.X + mEndPoint.X) / 2.0, (mStartPoint.Y + mEndPoint.Y) / 2.0, 0.0);
            width = Math.Abs(mStartPoint.X - mEndPoint.X);
            height = Math.Abs(mStartPoint.Y - mEndPoint.Y);
        }

        /// <summary>
        /// StartDraggingCircle
        /// </summary>
        /// <param name="startPoint">The center of the circle</param>
        public void StartDraggingCircle(Point3D startPoint)
        {
            // Circles are kept as a centre in mStartPoint; the radius is worked out again from
            // mEndPoint whenever it is needed.
            mPolygonType = PolygonType.Circle;
            mStartPoint = new Point(startPoint.X, startPoint.Y);

            m3DPolygonHoleLines.Clear();
            m3DPolygonLines.Clear();

            // A radius of 0.00001 gives a tiny circle with nSegments points, so there is an
            // outline before the first drag.
            AddCircle(0.00001);
            UpdatePolygon();
        }
        /// <summary>
        /// DragCircleTo
        /// </summary>
        /// <param name="endPoint">A point on the circle</param>
        public void DragCircleTo(Point3D endPoint)
        {
            mEndPoint = new Point(endPoint.X, endPoint.Y); ;

            m3DPolygonLines.Clear();


            double width = mEndPoint.X - mStartPoint.X;
            double height = mEndPoint.Y - mStartPoint.Y;

            // The radius is the distance from the centre to the mouse. For example, centre (0,0)
            // and mouse (3,4) give radius 5.
            double radius = Math.Sqrt(width * width + height * height);

            AddCircle(radius);

            UpdatePolygon();
        }

        private void AddCircle(double radius)
        {
            // A radius of zero (mouse exactly on the centre) adds no points, so the outline and
            // fill are hidden. Otherwise nSegments vertices are added counter-clockwise, starting
            // on the +X axis.
            if (radius > 0)
            {
                double angle = 0;
                double angleStep = (Math.PI * 2.0) / (nSegments);

                for (int i = 0; i < nSegments; i++)
                {
                    m3DPolygonLines.Add(new Point3D(mStartPoint.X + radius * Math.Cos(angle), mStartPoint.Y + radius * Math.Sin(angle), 0));
                    angle = angle + angleStep;
                }
            }
        }

        /// <summary>
        /// GetCircle
        /// </summary>
        /// <param name="center">Center</param>
        /// <param name="radius">Circle radius</param>
        public void GetCircle(out IPoint3D center, out double radius)
        {
            center = new IXRARIX.Core.Geometry.Point3D();
            radius = 0;

            // Returns a zero centre and radius unless the current shape is a circle.
            if (mPolygonType == PolygonType.Circle)
            {
                center = new IXRARIX.Core.Geometry.Point3D(mStartPoint.X, mStartPoint.Y, 0);

                double width = mEndPoint.X - mStartPoint.X;
                double height = mEndPoint.Y - mStartPoint.Y;
                radius = Math.Sqrt(width * width + height * height);
            }
        }

        /// <summary>
        /// StartDraggingEqualPolygon
        /// </summary>
        /// <param name="startPoint">The center of the polygon</param>
        public void StartDraggingEqualPolygon(Point3D startPoint)
        {
            mPolygonType = PolygonType.EqualSidedPolygon;
            mStartPoint = new Point(startPoint.X, startPoint.Y);

            m3DPolygonHoleLines.Clear();
            m3DPolygonLines.Clear();

            // The first vertex starts on the +X axis until the first drag sets the angle.
            startAngle = 0;
            AddEqualPolygon(0.00001);
            UpdatePolygon();
        }
        /// <summary>
        /// DragEqualPolygonTo
        /// </summary>
        /// <param name="endPoint">A vertex of the polygon</param>
        public void DragEqualPolygonTo(Point3D endPoint)
        {
            mEndPoint = new Point(endPoint.X, endPoint.Y); ;

            m3DPolygonLines.Clear();


            double width = mEndPoint.X - mStartPoint.X;
            double height = mEndPoint.Y - mStartPoint.Y;

            double radius = Math.Sqrt(width * width + height * height);
            // Atan2 aims the first vertex at the mouse, so the dragged point becomes a corner. For
            // example, centre (0,0) and mouse (0,2) give an angle of pi/2 and a radius of 2, and
            // the first vertex is (0,2).
            startAngle = Math.Atan2(height, width);
            AddEqualPolygon(radius);

            UpdatePolygon();
        }
        private void AddEqualPolygon(double radius)
        {
            // Area.DefaultSideCount sets both the step angle and the vertex count; vertices go
            // counter-clockwise from startAngle.
            if (radius > 0)
            {
                double angle = startAngle;
                double angleStep = (Math.PI * 2.0) / (Area.DefaultSideCount);

                for (int i = 0; i < Area.DefaultSideCount; i++)
                {
                    m3DPolygonLines.Add(new Point3D(mStartPoint.X + radius * Math.Cos(angle), mStartPoint.Y + radius * Math.Sin(angle), 0));
                    angle = angle + angleStep;
                }
            }
        }
        /// <summary>
        /// GetEquaPolygon
        /// </summary>
        /// <param name="center">Center</param>
        /// <param name="radius">Radius</param>
        /// <param name="sides">Sides</param>
        /// <param name="angle">Angle</param>
        public void GetEquaPolygon(out IPoint3D center, out double radius, out int sides, out double angle)
        {
            center = new IXRARIX.Core.Geometry.Point3D();
            radius = 0;
            angle = 0;
            sides = 0;

            // Works out the angle and radius again from the stored points in the same way as
            // DragEqualPolygonTo, and returns zeros for any other shape.
            if (mPolygonType == PolygonType.EqualSidedPolygon)
            {
                center = new IXRARIX.Core.Geometry.Point3D(mStartPoint.X, mStartPoint.Y, 0);

                double width = mEndPoint.X - mStartPoint.X;
                double height = mEndPoint.Y - mStartPoint.Y;
                angle = Math.Atan2(height, width);
                radius = Math.Sqrt(width * width + height * height);

                sides = Area.DefaultSideCount;
            }
        }

        /// <summary>
        /// StartDraggingRing
        /// </summary>
        /// <param name="startPoint">The center of the ring</param>
        public void StartDraggingRing(Point3D startPoint)
        {
            mPolygonType = PolygonType.CircularRing;
            mStartPoint = new Point(startPoint.X, startPoint.Y);

            m3DPolygonHoleLines.Clear();
            m3DPolygonLines.Clear();

            // The starting radius sits just above ringThickness, so AddRing passes its size check
            // and draws a ring whose inner radius is only 0.00001.
            AddRing(ringThickness + 0.00001);
            UpdatePolygon();
        }

        /// <summary>
        /// DragRingTo
        /// </summary>
        /// <param name="endPoint">A point on the outer circle of the ring</param>
        public void DragRingTo(Point3D endPoint)
        {
            mEndPoint = new Point(endPoint.X, endPoint.Y);
            // Both lists are cleared because a ring fills the outer and the hole outlines.
            m3DPolygonHoleLines.Clear();
            m3DPolygonLines.Clear();

            double width = mEndPoint.X - mStartPoint.X;
            double height = mEndPoint.Y - mStartPoint.Y;

            double radius = Math.Sqrt(width * width + height * height);

            AddRing(radius);

            UpdatePolygon();
        }

        private void AddRing(double radius)
        {
            // A ring is drawn only when the radius is larger than the wall thickness; a smaller
            // drag leaves both lists empty and hides the shape. For example, a radius of 10 with a
            // thickness of 6 gives an inner radius of 4.
            if (radius > ringThickness)
            {
                AddCircle(radius);

                double angle = 0;
                double angleStep = (Math.PI * 2.0) / (nSegments);
                double radiusIn = radius - ringThickness;


                for (int i = 0; i < nSegments; i++)
                {
                    // The inner circle uses the same nSegments and start angle as the outer one,
                    // so the vertices line up one for one.
                    m3DPolygonHoleLines.Add(new Point3D(mStartPoint.X + radiusIn * Math.Cos(angle), mStartPoint.Y + radiusIn * Math.Sin(angle), 0));
                    angle = angle + angleStep;
                }
            }
        }

        /// <summary>
        /// GetRing
        /// </summary>
        /// <param name="center">Center</param>
        /// <param name="radius">Radius</param>
        /// <param name="thickness">Ring's thichness</param>
        public void GetRing(out IPoint3D center, out double radius, out double thickness)
        {
            center = new IXRARIX.Core.Geometry.Point3D();
            radius = 0;
            thickness = 0;

            // Returns zeros unless the current shape is a ring; the radius is the outer radius and
            // the thickness is the static ringThickness.
            if (mPolygonType == PolygonType.CircularRing)
            {
                center = new IXRARIX.Core.Geometry.Point3D(mStartPoint.X, mStartPoint.Y, 0);

                double width = mEndPoint.X - mStartPoint.X;
                double height = mEndPoint.Y - mStartPoint.Y;

                radius = Math.Sqrt(width * width + height * height);

                thickness = ringThickness;
            }
        }

        /// <summary>
        /// StartDraggingTube
        /// </summary>
        /// <param name="startPoint">The first corner of the tube</param>
        public void StartDraggingTube(Point3D startPoint)
        {
            mPolygonType = PolygonType.Rectangle;
            mStartPoint = new Point(startPoint.X, startPoint.Y);

            m3DPolygonHoleLines.Clear();
            m3DPolygonLines.Clear();

            // The starting size sits just above ringThickness on both axes, so AddTube passes its
            // size check on the first update.
            AddTube(ringThickness + 0.00001, ringThickness + 0.00001);
            UpdatePolygon();
        }
        /// <summary>
        /// DragTubeTo
        /// </summary>
        /// <param name="endPoint">The opposite corner of the tube</param>
        public void DragTubeTo(Point3D endPoint)
        {
            mEndPoint = new Point(endPoint.X, endPoint.Y); ;

            // The offsets are signed so that the tube grows toward the mouse from the fixed
            // corner.
            double width = mEndPoint.X - mStartPoint.X;
            double height = mEndPoint.Y - mStartPoint.Y;

            m3DPolygonHoleLines.Clear();
            m3DPolygonLines.Clear();

            AddTube(width, height);

            UpdatePolygon();
        }

        private void AddTube(double dx, double dy)
        {
            // Both side lengths must be larger than the wall thickness, or nothing is added and
            // the shape is hidden.
            if (Math.Abs(dx) > ringThickness && Math.Abs(dy) > ringThickness)
            {
                double x = mStartPoint.X;
                double y = mStartPoint.Y;
                double t = ringThickness;

                m3DPolygonLines.Add(new Point3D(x, y, 0));
                m3DPolygonLines.Add(new Point3D(x + dx, y, 0));
                m3DPolygonLines.Add(new Point3D(x + dx, y + dy, 0));
                m3DPolygonLines.Add(new Point3D(x, y + dy, 0));

                // Math.Sign moves each hole corner inward whichever way the drag went. For
                // example, a start of (0,0) with dx=-20, dy=20 and t=6 gives an outer box from
                // (0,0) to (-20,20) and a hole from (-6,6) to (-14,14).
                m3DPolygonHoleLines.Add(new Point3D(x + Math.Sign(dx) * t, y + Math.Sign(dy) * t, 0));
                m3DPolygonHoleLines.Add(new Point3D(x + dx - Math.Sign(dx) * t, y + Math.Sign(dy) * t, 0));
                m3DPolygonHoleLines.Add(new Point3D(x + dx - Math.Sign(dx) * t, y + dy - Math.Sign(dy) * t, 0));
                m3DPolygonHoleLines.Add(new Point3D(x + Math.Sign(dx) * t, y + dy - Math.Sign(dy) * t, 0));
            }
        }

        /// <summary>
        /// GetTube
        /// </summary>
        /// <param name="center">Center</param>
        /// <param name="width">Width</param>
        /// <param name="height">Height</param>
        /// <param name="thickness">Ring's thickness</param>
        public void GetTube(out IPoint3D center, out double width, out double height, out double thickness)
        {
            // Works out the size and centre from the stored corners whatever the current shape
            // type is, and always reports ringThickness as the wall thickness.
            double dx = mEndPoint.X - mStartPoint.X;
            double dy = mEndPoint.Y - mStartPoint.Y;
            width = Math.Abs(dx);
            height = Math.Abs(dy);

            center = new IXRARIX.Core.Geometry.Point3D(mStartPoint.X + dx / 2.0, mStartPoint.Y + dy / 2.0, 0.0);

            thickness = ringThickness;
        }
        #endregion
    }
}
