/*
 * Draws a two-dimensional chart of a list of points onto a WPF canvas, with an optional filled
 * area, data-point markers, grid, tick labels and a hover bubble showing a point's values.
 * SetPoints stores the points and their bounding box, but nothing is drawn until DrawGraph runs;
 * the Loaded handler and every OnRender call trigger it. DrawGraph clears the canvas, lets
 * UpdateScale pick tick increments and pixels per unit, then draws grid, fill, line, markers and
 * labels in that order. Every draw step maps model values to pixels with the same formula as
 * TransformModelPoint. Axis limits and increments come either from the data, when UseAutoSettings
 * is on, or from the User* properties that ValidateUserOverrides checks. Values pass through the
 * Unit class both for tick text and for choosing round increments in display units.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Shapes;
using IXRARIX.UI.Controls;
using IXRARIX.Core.Units;
using IXRARIX.Core.Utility;
using IXRARIX.Core.Geometry;

namespace IXRARIX.UI.Controls
{
    /// <summary>
    /// Interaction logic for Graph2D.xaml
    /// </summary>
    public partial class Graph2D : System.Windows.Controls.UserControl, System.ComponentModel.INotifyPropertyChanged
    {
        #region Attributes

        /// <summary>
        /// Copies of the points passed to SetPoints, in model units and in the order given; every
        /// redraw maps them to pixels again.
        /// </summary>
        private List<System.Windows.Point> mPoints;
        /// <summary>
        /// Pixels per model unit along X, set by UpdateScale; it stays at 1.0 until the canvas has
        /// a nonzero size.
        /// </summary>
        private double mScaleX;
        /// <summary>
        /// Pixels per model unit along Y, stored negative because screen Y grows downward while
        /// chart values grow upward.
        /// </summary>
        private double mScaleY;
        /// <summary>
        /// Bounding box of the points, with Z always 0. In auto mode UpdateScale also widens it to
        /// the rounded axis limits, and only SetPoints resets it.
        /// </summary>
        private Box3D mExtents;
        /// <summary>
        /// Tick spacing chosen by SmartIncrements, read only in auto mode through the XIncrement
        /// property.
        /// </summary>
        private double mXIncrement;
        private double mYIncrement;
        private ETUnit mXUnit;
        private ETUnit mYUnit;
        private string mXLabel;
        private string mYLabel;
        /// <summary>
        /// User limits and increments, used in place of the data-derived values when
        /// UseAutoSettings is false.
        /// </summary>
        private double mUserXMax;
        private double mUserXMin;
        private double mUserYMax;
        private double mUserYMin;
        private double mUserXIncrement;
        private double mUserYIncrement;
        private double mYAxisOffset;
        /// <summary>
        /// Pixel margin between the canvas edge and the plot area on every side; every coordinate
        /// mapping adds or subtracts it.
        /// </summary>
        private double mGraphCushion = 8;
        /// <summary>
        /// Maps each marker ellipse drawn by DrawDataPoints to its data point so the hover handler
        /// can find the values.
        /// </summary>
        private Dictionary<Path, System.Windows.Point> mPointMap;
        private Popup mPopup;
        private Label mPopupLabel;
        private int mLineThickness;
        private int mGridThickness;
        private int mAxesTitleFontSize;
        private int mAxesLabelFontSize;
        /// <summary>
        /// Brushes are created once in SetupDefaultSettings and later recoloured in place by the
        /// Set*Color methods.
        /// </summary>
        private SolidColorBrush mFillBrush;
        private SolidColorBrush mLineBrush;
        private SolidColorBrush mPointBrush;
        private SolidColorBrush mGridBrush;
        private SolidColorBrush mTransparentBrush;

        #endregion

        #region Constructor

        public Graph2D()
        {
            InitializeComponent();
            // Makes the control its own binding source, so any binding inside it resolves against
            // properties such as XLabel and YLabel.
            this.DataContext = this;

            mPoints = new List<System.Windows.Point>();
            mExtents = new Box3D();
            mScaleX = 1.0;
            mScaleY = 1.0;
            // Starting increments, used only until SmartIncrements replaces them, which needs auto
            // mode and a canvas with a nonzero size.
            mXIncrement = 12;
            mYIncrement = 1000;
            mPointMap = new Dictionary<Path, System.Windows.Point>();

            SetupPopup();

            //NOTE: Small length units are default for now since there's no real use case for large length units here.
            mXUnit = ETUnit.LENGTH_SMALL_UNIT;
            mYUnit = ETUnit.UNITLESS_UNIT;

            // Must run before any drawing or Set*Color call, because it creates the brushes those
            // use.
            SetupDefaultSettings();
            
            // Drawing waits for Loaded because UpdateScale does nothing while the canvas has no
            // actual size.
            Loaded += new RoutedEventHandler(Graph2D_Loaded);
        }

        #endregion

        #region Events

        /// <summary>
        /// This event handler is called when the control is loaded so we are displayed properly.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Graph2D_Loaded(object sender, RoutedEventArgs e)
        {
            // Draws now, then InvalidateVisual queues a render pass whose OnRender draws again.
            DrawGraph();
            this.InvalidateVisual();
        }

        #endregion

        #region Private Methods

        private void SetupDefaultSettings()
        {
            mLineBrush = new SolidColorBrush(Colors.Black);
            // Default fill is red at alpha 150, the same alpha SetFillColor applies when asked for
            // semi-transparency.
            mFillBrush = new SolidColorBrush(Color.FromArgb(150, 255, 0, 0));
            mPointBrush = new SolidColorBrush(Colors.Black);
            mGridBrush = new SolidColorBrush(Colors.DarkGray);
            mTransparentBrush = new SolidColorBrush(Colors.Transparent);

            // Defaults are set through the properties, so the thickness and font-size setters run
            // their positive-value asserts. UseAutoSettings starts true, so limits come from the
            // data until a caller switches it off.
            DrawLine = true;
            FillGraph = true;
            DrawPoints = false;
            DrawGrid = true;
            LineThickness = 2;
            GridThickness = 1;
            LabelXAxis = true;
            LabelYAxis = true;
            AxesTitleFontSize = 16;
            AxesLabelFontSize = 12;
            UseAutoSettings = true;
        }

        /// <summary>
        /// Called whenever we must redraw the control
        /// </summary>
        /// <param name="drawingContext"></param>
        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            // Every render pass rebuilds all chart shapes from scratch, so property changes show
            // up at the next render.
            DrawGraph();
        }

        public void DrawGraph()
        {
            // A hidden control skips drawing and keeps whatever children it already had.
            if (IsVisible)
            {
                mCanvas.Children.Clear();
                // The map is cleared together with the canvas so it holds only ellipses that are
                // currently displayed.
                mPointMap.Clear();

                // Scale must be updated first, since every later step converts values with
                // mScaleX, mScaleY and the X/Y limits. The grid is drawn first so fill, line and
                // markers are painted over it, and markers come after the line so they sit on top
                // and receive the mouse.
                UpdateScale();
                DrawXGrid();
                DrawYGrid();
                DrawMainFill();
                DrawMainLine();
                DrawDataPoints();
                DrawXAxesLabels();
                DrawYAxesLabels();
            }
        }

        /// <summary>
        /// Replaces the data and the units used to format tick text, and sets the titles through
        /// XLabel and YLabel so PropertyChanged fires. It does not redraw; the new data shows at
        /// the next DrawGraph. Resetting mExtents also discards any widening UpdateScale did for
        /// earlier data.
        /// </summary>
        public void SetPoints(IEnumerable<System.Windows.Point> points, ETUnit xunit, string xAxisLabel, ETUnit yunit, string yAxisLabel)
        {
            mPoints.Clear();
            mExtents.Reset();
            mXUnit = xunit;
            mYUnit = yunit;
            XLabel = xAxisLabel;
            YLabel = yAxisLabel;

            foreach (System.Windows.Point point in points)
            {
                //Update the min max ranges
                mExtents.ExpandToInclude(new Point3D(point.X, point.Y, 0));
                // The enumerable is walked once and a new Point is stored for each item.
                mPoints.Add(new System.Windows.Point(point.X, point.Y));
            }
        }

        public void SetFillColor(System.Windows.Media.Color c, bool semiTransparent)
        {
            Debugging.AssertCondition(true, "color does not exist");
            // semiTransparent replaces the colour's own alpha with 150; otherwise c.A is kept.
            // Example: a colour with A = 255 and semiTransparent true ends up with alpha 150.
            byte alpha = semiTransparent ? ((byte)150) : c.A;
            // The existing brush is changed in place, so shapes already holding it take the new
            // colour.
            mFillBrush.Color = Color.FromArgb(alpha, c.R, c.G, c.B);
        }

        public void SetLineColor(System.Windows.Media.Color c)
        {
            Debugging.AssertCondition(true, "color does not exist");
            mLineBrush.Color = c;
        }

        public void SetPointColor(System.Windows.Media.Color c)
        {
            Debugging.AssertCondition(true, "color does not exist");
            mPointBrush.Color = c;
        }

        public void SetGridColor(System.Windows.Media.Color c)
        {
            Debugging.AssertCondition(true, "color does not exist");
            mGridBrush.Color = c;
        }

        /// <summary>
        /// Ensures that the user settings are valid (if they are being used)
        /// </summary>
        /// <returns>A nice error message if there is a problem, otherwise null.</returns>
        public string ValidateUserOverrides()
        {
            // Written as !(x > 0) so a NaN increment is rejected along with zero and negative
            // ones. Checks run in this order and only the first failure is reported.
            if (!(UserXIncrement > 0))
                return "x increment must be a positive value";
            if (!(UserYIncrement > 0))
                return "y increment must be a positive value";
            // Equal limits are rejected too, because a zero range would make UpdateScale divide by
            // zero.
            if (UserXMax <= UserXMin)
                return "maximum x value must be larger than minimum x value";
            if (UserYMax <= UserYMin)
                return "maximum y value must be larger than minimum y value";

            return null;
        }
        #endregion

        #region Public Properties

        #region Bools

        /// <summary>
        /// These flags are read only during drawing; changing one does not redraw by itself.
        /// </summary>
        public bool UseAutoSettings { get; set; }
        public bool FillGraph { get; set; }
        public bool DrawLine { get; set; }
        public bool DrawPoints { get; set; }
        public bool DrawGrid { get; set; }
        public bool LabelXAxis { get; set; }
        public bool LabelYAxis { get; set; }

        #endregion

        #region Ints

        public int LineThickness
        {
            get { return mLineThickness; }

            set
            {
                // Asserts rather than clamps, so a non-positive value still gets stored.
                Debugging.AssertCondition(value > 0, "line thickness must be positive");

                mLineThickness = value;
            }
        }

        public int GridThickness
        {
            get { return mGridThickness; }

            set
            {
                Debugging.AssertCondition(value > 0, "grid thickness must be positive");

                mGridThickness = value;
            }
        }

        public int AxesTitleFontSize
        {
            get { return mAxesTitleFontSize; }

            set
            {
                Debugging.AssertCondition(value > 0, "font size must be positive");

                mAxesTitleFontSize = value;
            }
        }


        public int AxesLabelFontSize
        {
            get { return mAxesLabelFontSize; }

            set
            {
                Debugging.AssertCondition(value > 0, "font size must be positive");

                mAxesLabelFontSize = value;
            }
        }

        #endregion

        #region Doubles

        /// <summary>
        /// Read when markers are created, so a change applies from the next redraw.
        /// </summary>
        public bool DisplayPointCoordinatesOnHover { get; set; }

        /// <summary>
        /// User limits apply only when UseAutoSettings is false; ValidateUserOverrides holds the
        /// rules they are expected to meet.
        /// </summary>
        public double UserXMax
        {
            get { return mUserXMax; }
            set { mUserXMax = value; } 
        }

        public double UserXMin
        {
            get { return mUserXMin; }
            set { mUserXMin = value; }
        }

        public double UserYMax
        {
            get { return mUserYMax; }
            set { mUserYMax = value; }
        }

        public double UserYMin
        {
            get { return mUserYMin; }
            set { mUserYMin = value; }
        }

        public double UserXIncrement
        {
            get { return mUserXIncrement; }
            set { mUserXIncrement = value; }
        }

        public double UserYIncrement
        {
            get { return mUserYIncrement; }
            set { mUserYIncrement = value; }
        }

        public string XLabel
        {
            get 
            {
                // Returns null when labelling is off or the title is empty, so a binding shows
                // nothing. The drawing code reads mXLabel directly and is not affected by this
                // check.
                if (LabelXAxis && !string.IsNullOrEmpty(mXLabel))
                    return mXLabel;

                return null;
            }
            set
            {
                mXLabel = value;
                // Notifies even when the value is unchanged.
                NotifyPropertyChanged("XLabel");
            }
        }

        public string YLabel 
        {
            get 
            {
                if (LabelYAxis && !string.IsNullOrEmpty(mYLabel))
                    return mYLabel;

                return null;
            }
            set
            {
                mYLabel = value;
                NotifyPropertyChanged("YLabel");
            }
        }

        #endregion
        #endregion

        #region Private Methods

        private void UpdateScale()
        {
            // Computes tick increments, rounds the limits outward to whole increments and derives
            // pixels per unit; with no canvas size nothing changes and earlier scales stay.
            // Example: data X 0..47 and Y 0..2300 with increments 5 and 500 round to 0..50 and
            // 0..2500, and on a 416×316 canvas mScaleX = (416 − 16) / 50 = 8 and mScaleY = −(316 −
            // 16) / 2500 = −0.12.
            if (mCanvas.ActualHeight > 0 && mCanvas.ActualWidth > 0)
            {
                SmartIncrements();

                //compute the x and y max and min values for the whole thing.
                double yMax = Math.Ceiling(YMax / YIncrement) * YIncrement;
                double yMin = Math.Floor(YMin / YIncrement) * YIncrement;
                double xMax = Math.Ceiling(XMax / XIncrement) * XIncrement;
                double xMin = Math.Floor(XMin / XIncrement) * XIncrement;

                // In manual mode the rounded values are discarded and the user limits are used
                // exactly as given.
                if (UseAutoSettings)
                {
                    // Data with no spread rounds to equal limits, so the top is raised one step.
                    if (xMax <= xMin) xMax = xMin + XIncrement;
                    if (yMax <= yMin) yMax = yMin + YIncrement;

                    //Update the min max ranges
                    mExtents.ExpandToInclude(new Point3D(xMax, yMax, 0));
                    // Widening mExtents makes XMax, XMin, YMax and YMin return the rounded limits
                    // from here on, so grid, borders and labels meet whole increments. Example:
                    // all X at 0 gives increment 1, xMax raised to 1, and limits 0..1.
                    mExtents.ExpandToInclude(new Point3D(xMin, yMin, 0));
                }

                // Two cushions are taken off each dimension before dividing, one per side.
                mScaleX = (mCanvas.ActualWidth - (2 * mGraphCushion)) / XRange;
                // Negative so that larger values land at smaller screen Y.
                mScaleY = -(mCanvas.ActualHeight - (2 * mGraphCushion)) / YRange;

                mYAxisOffset = YMax * mScaleY;
            }
        }

        /// <summary>
        /// Determines x and y tick marks for display
        /// </summary>
        private void SmartIncrements()
        {
            // In manual mode XIncrement and YIncrement read the user values instead, so nothing is
            // computed here.
            if (!UseAutoSettings) return;

            bool incrementFound = false;
            // The X range is split into about ten steps before rounding, the Y range into six.
            double markCount = 10;
            double tmp = 0;
            double val;
            int exp = 0;
            double increment = 0;
                     
            //Increments "round numbers" for x axis

            if (!Double.TryParse(Unit.show(mXUnit, XRange, ETUnitFormat.NICE_UNIT, -1, ETShowUnit.NO_UNIT), out tmp))
            {
                // The range is formatted in the axis unit and parsed back, so the increment is
                // rounded in the numbers shown on screen. On a failed parse TryParse leaves tmp at
                // 0, which leads to an increment of 1.
                Debugging.AssertCondition(false, "smart increments failed");
            }

            double intermediate = tmp / markCount;

            //Simple case
            if (intermediate.IsZero())
            {
                // A zero range gets an increment of 1 without searching.
                mXIncrement = 1;
            }
            else
            {
                exp = 0;
                increment = 0;

                // Tries exponents 0, 1, 2, and so on until intermediate, divided by 10^exp for
                // large values or multiplied by 10^exp for small ones, falls in [0.1, 1). Example:
                // 4.7 gives 0.47 at exp 1; 0.03 gives 0.3 at exp 1 through val1.
                while (incrementFound == false)
                {
                    double val0 = intermediate / Math.Pow(10, exp);
                    double val1 = intermediate / Math.Pow(10, -exp);

                    if ((val0 >= .1 && val0 < 1) || (val1 >= .1 && val1 < 1))
                    {
                        val = val0;
                        // When val1 matches, exp is negated so the later Math.Pow scales back by
                        // the same factor in the other direction; 0.03 then uses exp −1.
                        if (val1 >= .1 && val1 < 1)
                        {
                            val = val1;
                            exp *= -1;
                        }

                        // The mantissa is rounded up to 0.25, 0.5, 0.75 or 1, with exactly 0.1
                        // kept. Example: 0.47 becomes 0.5, so 4.7 yields 0.5 × 10 = 5, and 0.3
                        // with exp −1 yields 0.05; 0.12 becomes 0.25.
                        if (val.Equals(.1)) { val = .1; } //trivial case 
                        else if (val < .25) { val = .25; }
                        else if (val < .5) { val = .5; }
                        else if (val < .75) { val = .75; }
                        else { val = 1; }

                        increment = val * Math.Pow(10, exp);
                        incrementFound = true;
                    }
                    exp++;
                }

                // The rounded increment is turned into text and parsed with the X unit, the
                // reverse direction of the Unit.show call above.
                mXIncrement = Unit.parse(mXUnit, increment + "", ETUnitRange.ANY_VALUE);
            }

            // Must be reset, or the Y search loop would not run.
            incrementFound = false;

            //Increments "round numbers" for y axis

            markCount = 6.0;
            tmp = 0;

            if (!Double.TryParse(Unit.show(mYUnit, YRange, ETUnitFormat.NICE_UNIT, -1, ETShowUnit.NO_UNIT), out tmp))
            {
                Debugging.AssertCondition(false, "smart increments failed");
            }

            // With six marks a displayed range of 2300 gives 383.33…, which reaches 0.383 at exp 3
            // and rounds to 0.5 × 1000 = 500.
            intermediate = tmp / markCount;

            //Simple case
            if (intermediate.IsZero())
            {
                mYIncrement = 1;
                // Returns directly because Y is the last axis handled.
                return;
            }
            else
            {
                exp = 0;

                while (incrementFound == false)
                {
                    double val0 = intermediate / Math.Pow(10, exp);
                    double val1 = intermediate / Math.Pow(10, -exp);

                    if ((val0 >= .1 && val0 < 1) || (val1 >= .1 && val1 < 1))
                    {
                        val = val0;
                        if (val1 >= .1 && val1 < 1)
                        {
                            val = val1;
                            exp *= -1;
                        }

                        // Y also allows 0.2, so its mantissas are 0.1, 0.2, 0.25, 0.5, 0.75 and 1.
                        if (val.Equals(.1)) { val = .1; } //trivial case 
                        else if (val < .2) { val = .2; }
                        else if (val < .25) { val = .25; }
                        else if (val < .5) { val = .5; }
                        else if (val < .75) { val = .75; }
                        else { val = 1; }

                        increment = val * Math.Pow(10, exp);
                        incrementFound = true;
                    }
                    exp++;
                }

                mYIncrement = Unit.parse(mYUnit, increment + "", ETUnitRange.ANY_VALUE);
            }
        }

        private double XMax
        {
            get
            {
                // In auto mode returns the extents' maximum, with any value IsZero accepts
                // returned as exactly 0; otherwise the user maximum. Before UpdateScale widens the
                // extents this is the raw data maximum.
                if (UseAutoSettings)
                {
                    if (!mExtents.MaximumPoint.X.IsZero())
                        return mExtents.MaximumPoint.X;

                    return 0;
                }

                return mUserXMax;
            }
        }

        private double XMin
        {
            get
            {
                // Same pattern as XMax, reading the extents' minimum or the user minimum.
                if (UseAutoSettings)
                {
                    if (!mExtents.MinimumPoint.X.IsZero())
                        return mExtents.MinimumPoint.X;

                    return 0;
                }

                return mUserXMin;
            }
        }

        private double YMax
        {
            get 
            {
                if (UseAutoSettings)
                {
                    if (!mExtents.MaximumPoint.Y.IsZero())
                        return mExtents.MaximumPoint.Y;

                    return 0;
                }

                return mUserYMax;
            }
        }

        private double YMin
        {
            get 
            {
                if (UseAutoSettings)
                {
                    if (!mExtents.MinimumPoint.Y.IsZero())
                        return mExtents.MinimumPoint.Y;

                    return 0;
                }

                return mUserYMin;
            }
        }

        private double XRange
        {
            // Feeds both SmartIncrements and the X scale, so it is read before and after the
            // extents are widened.
            get { return XMax - XMin; }
        }

        private double YRange
        {
            get { return YMax - YMin; }
        }

        private double XIncrement
        {
            get 
            {
                // Switches between the computed and the user increment together with the limits,
                // so both always come from the same mode.
                if (UseAutoSettings)
                    return mXIncrement;

                return mUserXIncrement;
            }
        }
        
        private double YIncrement
        {
            get 
            {
                if (UseAutoSettings)
                    return mYIncrement;

                return mUserYIncrement;
            }
        }

        private double XAxisOffset
        {
            // Chosen so that (val + XAxisOffset) * mScaleX equals (val − XMin) * mScaleX +
            // mGraphCushion, the X mapping of TransformModelPoint; the grid and label code depends
            // on this.
            get { return -XMin + (mGraphCushion / mScaleX); }
        }

        private double YAxisOffset
        {
            // Likewise (val − YAxisOffset) * mScaleY equals (val − YMax) * mScaleY +
            // mGraphCushion.
            get { return YMax - (mGraphCushion / mScaleY); }
        }

        /// <summary>
        /// Draws the plot fill
        /// </summary>
        private void DrawMainFill()
        {
            // Builds a closed polygon that starts at the screen point of (XMin, 0), visits the
            // data points in stored order and closes straight back to the start; the points are
            // not sorted.
            if (FillGraph)
            {
                Path curve = new Path();

                // Last() would throw on an empty list, so the path is only built when points
                // exist.
                if (mPoints.Count > 0)
                {
                    curve.StrokeThickness = 0;
                    curve.Fill = mFillBrush;

                    PathGeometry geom = new PathGeometry();
                    PathSegmentCollection segCol = new PathSegmentCollection();

                    // Add Line Segments for each point
                    for (int i = 0; i < (mPoints.Count() - 1); i++)
                    {
                        LineSegment segment = new LineSegment(TransformModelPoint(mPoints[i]), true);
                        segCol.Add(segment);
                    }

                    LineSegment segment2 = new LineSegment(TransformModelPoint(mPoints.Last()), false);

                    segCol.Add(segment2);

                    // Setup a PathFigure, which draws a path on screen.  PathGeometry adds the actual lines to draw...
                    PathFigure fig = new PathFigure(new System.Windows.Point(mGraphCushion, -(YMax * mScaleY) + mGraphCushion), segCol, true);
                    // The start point is the mapping of X = XMin and Y = 0, since −(YMax *
                    // mScaleY) + mGraphCushion equals (0 − YMax) * mScaleY + mGraphCushion; with
                    // the example scales it is (8, 308). The figure's last argument, true, closes
                    // it.
                    geom.Figures.Add(fig);
                    curve.Data = geom;

                    mCanvas.Children.Add(curve);
                }
            }
        }

        private void DrawMainLine()
        {
            if (DrawLine)
            {
                // Uses the same points as the fill but open and stroked. Segments to every point
                // but the last are stroked; the segment to the last point is added with isStroked
                // false, so the drawn line stops at the second-to-last point and a single point
                // draws nothing.
                Path curve = new Path();
            
                if (mPoints.Count > 0)
                {
                    if (DrawLine)
                    {
                        curve.Stroke = mLineBrush;
                    }
                    else
                    {
                        curve.Stroke = mTransparentBrush;
                    }

                    curve.StrokeThickness = mLineThickness;
                    // Transparent rather than null, so the open path still has a brush set.
                    curve.Fill = mTransparentBrush;

                    PathGeometry geom = new PathGeometry();
                    PathSegmentCollection segCol = new PathSegmentCollection();

                    // Add Line Segments for each point
                    for (int i = 0; i < (mPoints.Count() - 1); i++)
                    {
                        LineSegment segment = new LineSegment(TransformModelPoint(mPoints[i]), true);
                        segCol.Add(segment);
                    }
                    LineSegment segment2 = new LineSegment(TransformModelPoint(mPoints.Last()), false);

                    segCol.Add(segment2);

                    // Setup a PathFigure, which draws a path on screen.  PathGeometry adds the actual lines to draw...
                    PathFigure fig = new PathFigure(new System.Windows.Point(mGraphCushion, -(YMax * mScaleY) + mGraphCushion), segCol, false);
                    // The figure is passed false, so no closing edge back to the start.
                    geom.Figures.Add(fig);
                    curve.Data = geom;

                    mCanvas.Children.Add(curve);
                }
            }
        }

        private void DrawDataPoints()
        {
            // Every point gets an ellipse even when DrawPoints is false: it is then transparent
            // with radius 8 instead of 4 and still acts as a hover target, since a transparent
            // brush, unlike a null one, takes part in WPF hit testing.
            foreach (System.Windows.Point point in mPoints)
            {
                Path curve = new Path();
                int size = 4;
                
                if (DrawPoints)
                {
                    curve.Fill = mPointBrush;
                }
                else
                {
                    curve.Fill = mTransparentBrush;
                    size = 8;
                }
                
                curve.Data = new EllipseGeometry(TransformModelPoint(point), size, size);

                // Handlers are attached to each new ellipse; ellipses from earlier draws are
                // removed from the canvas at the next clear.
                if (DisplayPointCoordinatesOnHover)
                {
                    curve.MouseEnter += new System.Windows.Input.MouseEventHandler(DataPointMouseEnter);
                    curve.MouseLeave += new System.Windows.Input.MouseEventHandler(DataPointMouseLeave);
                }

                mCanvas.Children.Add(curve);
                // Each Path is new, so Add never meets a duplicate key.
                mPointMap.Add(curve, point);
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Transforms a given data point to its proper on screen location
        /// </summary>
        /// <param name="pt"></param>
        /// <returns></returns>
        private System.Windows.Point TransformModelPoint(System.Windows.Point pt)
        {
            // Maps model units to canvas pixels: X is measured from XMin, Y from YMax going down
            // because mScaleY is negative, and both are offset by the cushion. Example: (25, 1000)
            // with XMin 0, YMax 2500, mScaleX 8 and mScaleY −0.12 gives (208, 188).
            System.Windows.Point ptOut = new System.Windows.Point();
            ptOut.X = ((pt.X - XMin) * mScaleX) + mGraphCushion;
            ptOut.Y = ((pt.Y - YMax) * mScaleY) + mGraphCushion;
            return ptOut;
        }

        /// <summary>
        /// Draws grid corresponding to x axis
        /// </summary>
        private void DrawXGrid()
        {
            // Vertical lines go at multiples of XIncrement counted from zero, first rightward
            // while below XMax, then leftward from −XIncrement while above XMin; lines exactly at
            // XMin or XMax are left to the borders. Counting starts at zero, so a positive XMin
            // puts the first lines left of the plot area.
            if (DrawGrid)
            {
                //Begin 0, draw right
                double val = 0;

                while (val < XMax)
                {
                    Line Line = new Line();

                    Line.X1 = Line.X2 = (val + XAxisOffset) * mScaleX;
                    Line.Y1 = mGraphCushion;
                    // Grid lines run from the top cushion to the canvas bottom, through the bottom
                    // margin.
                    Line.Y2 = mCanvas.ActualHeight;

                    Line.Stroke = mGridBrush;

                    Line.StrokeThickness = mGridThickness;
                    mCanvas.Children.Add(Line);


                    val += XIncrement;

                }

                //draw far left grid chart
                val = -XIncrement;
                while (val > XMin)
                {
                    Line Line = new Line();
                    Line.X1 = Line.X2 = (val + XAxisOffset) * mScaleX;
                    Line.Y1 = mGraphCushion;
                    Line.Y2 = mCanvas.ActualHeight;
                    Line.Stroke = mGridBrush;
                    Line.StrokeThickness = mGridThickness;
                    mCanvas.Children.Add(Line);
                    val -= XIncrement;
                }

                //draw left border
                Line chartLeft = new Line();
                chartLeft.X1 = chartLeft.X2 = mGraphCushion;
                chartLeft.Y1 = mGraphCushion;

                {
                    // The left border reaches the canvas bottom like a grid line only when XMin is
                    // a whole multiple of XIncrement; otherwise it stops at the bottom margin.
                    // With XMin 0 the remainder is 0 and the border runs full height.
                    double xMinAdjust = XMin % XIncrement;
                    double cush = mGraphCushion;

                    if (xMinAdjust.IsZero())
                    {
                        cush = 0;
                    }
                    chartLeft.Y2 = mCanvas.ActualHeight - cush;
                }

                chartLeft.Stroke = mGridBrush;
                chartLeft.StrokeThickness = mGridThickness;

                mCanvas.Children.Add(chartLeft);

                //draw right border
                Line chartRight = new Line();
                // Placed where XMax maps, since (XMax − XMin) * mScaleX + mGraphCushion equals the
                // canvas width minus one cushion.
                chartRight.X1 = chartRight.X2 = mCanvas.ActualWidth - mGraphCushion;
                chartRight.Y1 = mGraphCushion;

                {
                    double xMaxAdjust = XMax % XIncrement;
                    double cush = mGraphCushion;
                    if (xMaxAdjust.IsZero())
                    {
                        cush = 0;
                    }
                    chartRight.Y2 = mCanvas.ActualHeight - cush;
                }

                chartRight.Stroke = mGridBrush;
                chartRight.StrokeThickness = mGridThickness;
                
                mCanvas.Children.Add(chartRight);
            }
        }

        /// <summary>
        /// Draws labels for x axis
        /// </summary>
        private void DrawXAxesLabels()
        {
            // Old tick labels and the title are cleared even when labelling is off, so turning it
            // off removes them at the next redraw. New labels need both DrawGrid and LabelXAxis.
            XAxis.Children.Clear();

            XAxisLabel.Text = "";

            if (DrawGrid && LabelXAxis)
            {
                XAxisLabel.FontSize = mAxesTitleFontSize;
                // Uses the raw field rather than the XLabel property.
                XAxisLabel.Text = mXLabel;

                //Begin 0, draw right
                double val = 0;

                while (val < XMax)
                {
                    TextBlock label = new TextBlock();
                    label.FontSize = mAxesLabelFontSize;
                    label.TextAlignment = TextAlignment.Center;

                    // Tick text goes through the same Unit.show call that SmartIncrements uses for
                    // the range, with the X unit.
                    label.Text = Unit.show(mXUnit, val, ETUnitFormat.NICE_UNIT, -1, ETShowUnit.NO_UNIT);

                    ControlPlacement.SetControlLocation(label, ControlPlacement.Location.Top_Center);
                    // Shifts the label to the screen X of its grid line.
                    label.RenderTransform = new TranslateTransform((val + XAxisOffset) * mScaleX, 0);

                    XAxis.Children.Add(label);

                    val += XIncrement;

                }

                //draw far left grid chart
                val = -XIncrement;
                while (val > XMin)
                {
                    TextBlock label = new TextBlock();
                    label.FontSize = mAxesLabelFontSize;
                    label.TextAlignment = TextAlignment.Center;

                    label.Text = Unit.show(mXUnit, val, ETUnitFormat.NICE_UNIT, -1, ETShowUnit.NO_UNIT);

                    ControlPlacement.SetControlLocation(label, ControlPlacement.Location.Top_Center);
                    label.RenderTransform = new TranslateTransform((val + XAxisOffset) * mScaleX, 0);

                    XAxis.Children.Add(label);

                    val -= XIncrement;
                }

                // XMin gets a label only when it is a whole multiple of XIncrement, placed at
                // mGraphCushion where XMin maps; otherwise the left edge has none.
                if ((XMin % XIncrement).IsZero())
                {
                    TextBlock minlabel = new TextBlock();
                    minlabel.FontSize = mAxesLabelFontSize;
                    minlabel.TextAlignment = TextAlignment.Center;

                    minlabel.Text = Unit.show(mXUnit, XMin, ETUnitFormat.NICE_UNIT, -1, ETShowUnit.NO_UNIT);

                    ControlPlacement.SetControlLocation(minlabel, ControlPlacement.Location.Top_Center);
                    minlabel.RenderTransform = new TranslateTransform(mGraphCushion, 0);

                    XAxis.Children.Add(minlabel);
                }

                if ((XMax % XIncrement).IsZero())
                {
                    TextBlock label = new TextBlock();
                    label.FontSize = mAxesLabelFontSize;
                    label.TextAlignment = TextAlignment.Center;

                    label.Text = Unit.show(mXUnit, XMax, ETUnitFormat.NICE_UNIT, -1, ETShowUnit.NO_UNIT); ;

                    ControlPlacement.SetControlLocation(label, ControlPlacement.Location.Top_Center);
                    // (XMax + XAxisOffset) * mScaleX reduces to mCanvas.ActualWidth −
                    // mGraphCushion, the right border.
                    label.RenderTransform = new TranslateTransform((XMax + XAxisOffset) * mScaleX, 0);

                    XAxis.Children.Add(label);
                }
            }
        }

        /// <summary>
        /// Draws grid corresponding to y axis
        /// </summary>
        private void DrawYGrid()
        {
            // Horizontal lines follow the DrawXGrid scheme: multiples of YIncrement from zero
            // upward while below YMax, then downward while above YMin. They run from the canvas
            // left edge to the right border, through the left margin.
            if (DrawGrid)
            {
                //Begin 0, draw upwards
                double val = 0;

                while (val < YMax)
                {
                    Line Line = new Line();

                    // Matches the Y mapping of TransformModelPoint; with the example scales the
                    // value 1000 lands at 188.
                    Line.Y1 = Line.Y2 = (val - YAxisOffset) * mScaleY;
                    Line.X1 = 0;
                    Line.X2 = mCanvas.ActualWidth - mGraphCushion;

                    Line.Stroke = mGridBrush;

                    Line.StrokeThickness = mGridThickness;
                    mCanvas.Children.Add(Line);

                    val += YIncrement;
                    
                }
                //draw grid below zero
                val = -YIncrement;
                while (val > YMin)
                {
                    Line Line = new Line();
                    Line.Y1 = Line.Y2 = (val - YAxisOffset) * mScaleY;
                    Line.X1 = 0;
                    Line.X2 = mCanvas.ActualWidth - mGraphCushion;
                    Line.Stroke = mGridBrush;
                    Line.StrokeThickness = mGridThickness;
                    mCanvas.Children.Add(Line);
                    val -= YIncrement;
                }

                //draw top border
                Line chartTop = new Line();
                // The top border sits where YMax maps, and its left end reaches x = 0 only when
                // YMax is a whole multiple of YIncrement.
                chartTop.Y1 = chartTop.Y2 = mGraphCushion;
                chartTop.X1 = mCanvas.ActualWidth - mGraphCushion;

                {
                    double yMaxAdjust = YMax % YIncrement;
                    double cush = mGraphCushion;

                    if (yMaxAdjust.IsZero())
                    {
                        cush = 0;
                    }
                    chartTop.X2 = cush;
                }

                chartTop.Stroke = mGridBrush;
                chartTop.StrokeThickness = mGridThickness;

                mCanvas.Children.Add(chartTop);

                //draw bottom border
                Line chartBottom = new Line();
                // The bottom border sits where YMin maps, one cushion above the canvas bottom.
                chartBottom.Y1 = chartBottom.Y2 = mCanvas.ActualHeight - mGraphCushion;
                chartBottom.X1 = mCanvas.ActualWidth - mGraphCushion;

                {
                    double xMaxAdjust = XMax % XIncrement;
                    double cush = mGraphCushion;

                    if (xMaxAdjust.IsZero())
                    {
                        cush = 0;
                    }
                    chartBottom.X2 = cush;
                }

                chartBottom.Stroke = mGridBrush;
                chartBottom.StrokeThickness = mGridThickness;

                mCanvas.Children.Add(chartBottom);
            }
        }
        /// <summary>
        /// Draws labels corresponding to y axis
        /// </summary>
        private void DrawYAxesLabels()
        {
            // Mirrors DrawXAxesLabels for Y, with each label shifted right by the Y axis panel's
            // width and down to its grid line's screen Y.
            YAxis.Children.Clear();

            YAxisLabel.Text = "";

            if (DrawGrid && LabelYAxis)
            {
                YAxisLabel.FontSize = mAxesTitleFontSize;
                YAxisLabel.Text = mYLabel;

                double val = 0;

                while (val < YMax)
                {
                    TextBlock label = new TextBlock();
                    label.FontSize = mAxesLabelFontSize;
                    label.TextAlignment = TextAlignment.Center;

                    label.Text = Unit.show(mYUnit, val, ETUnitFormat.NICE_UNIT, -1, ETShowUnit.NO_UNIT);

                    
                   ControlPlacement.SetControlLocation(label, ControlPlacement.Location.Center_Right);
                   label.RenderTransform = new TranslateTransform(YAxis.ActualWidth, (val - YAxisOffset) * mScaleY);

                    YAxis.Children.Add(label);

                    val += YIncrement;
                    
                }

                //draw labels below zero
                val = -YIncrement;
                while (val > YMin)
                {
                    TextBlock label = new TextBlock();
                    label.FontSize = mAxesLabelFontSize;
                    label.TextAlignment = TextAlignment.Center;

                    label.Text = Unit.show(mYUnit, val, ETUnitFormat.NICE_UNIT, -1, ETShowUnit.NO_UNIT);

                    ControlPlacement.SetControlLocation(label, ControlPlacement.Location.Center_Right);
                    label.RenderTransform = new TranslateTransform(YAxis.ActualWidth, (val - YAxisOffset) * mScaleY);

                    YAxis.Children.Add(label);

                    val -= YIncrement;
                }

                if ((YMax % YIncrement).IsZero())
                {
                    TextBlock label = new TextBlock();
                    label.FontSize = mAxesLabelFontSize;
                    label.TextAlignment = TextAlignment.Center;

                    label.Text = Unit.show(mYUnit, YMax, ETUnitFormat.NICE_UNIT, -1, ETShowUnit.NO_UNIT); 

                   ControlPlacement.SetControlLocation(label, ControlPlacement.Location.Center_Right);
                   // YMax maps to mGraphCushion, so the top label is placed there directly.
                   label.RenderTransform = new TranslateTransform(YAxis.ActualWidth, mGraphCushion);

                    YAxis.Children.Add(label);
                    
                }

                if ((YMin % YIncrement).IsZero())
                {
                    TextBlock label = new TextBlock();
                    label.FontSize = mAxesLabelFontSize;
                    label.TextAlignment = TextAlignment.Center;

                    label.Text = Unit.show(mYUnit, YMin, ETUnitFormat.NICE_UNIT, -1, ETShowUnit.NO_UNIT); 

                    ControlPlacement.SetControlLocation(label, ControlPlacement.Location.Center_Right);
                    // YMin maps to mCanvas.ActualHeight − mGraphCushion, since (YMin − YMax) *
                    // mScaleY equals the full plot height.
                    label.RenderTransform = new TranslateTransform(YAxis.ActualWidth, mCanvas.ActualHeight - mGraphCushion);

                    YAxis.Children.Add(label);
                    
                }
            }
        }

        /// <summary>
        /// This event handler is called when a mouse hovers over a specific path. We use this to display the points coordinate in a bubble.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DataPointMouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Looks up the hovered ellipse's data point and fills the shared popup with "Y @ X": Y
            // through Unit.show with FIXED_UNIT and precision argument 1, X with NICE_UNIT. Only
            // ellipses from the current draw are in the map.
            Path pathSender = (Path)sender;

            if (pathSender != null)
            {
                System.Windows.Point datapoint = mPointMap[pathSender];
                System.Windows.Point chartPoint = TransformModelPoint(datapoint);

                // The bubble follows the current axis label font size, not the 12 set in
                // SetupPopup.
                mPopupLabel.FontSize = mAxesLabelFontSize;
                mPopupLabel.Content = String.Format("{0} @ {1}", Unit.show(mYUnit, datapoint.Y, ETUnitFormat.FIXED_UNIT, 1, ETShowUnit.NO_UNIT), Unit.show(mXUnit, datapoint.X, ETUnitFormat.NICE_UNIT, -1, ETShowUnit.NO_UNIT));

                // With Placement set to Mouse, the bubble opens at the pointer.
                mPopup.IsOpen = true;
            }
        }

        /// <summary>
        /// This event handler is called when a mouse leaves a path. We use this to hide the bubble that dispays the path.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DataPointMouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            Path pathSender = (Path)sender;

            if (pathSender != null)
            {
                // Any leave closes the one shared popup.
                mPopup.IsOpen = false;
            }
        }

        /// <summary>
        /// Creates the popup bubble that contains the data point coordinates when it is hovered over.
        /// </summary>
        private void SetupPopup()
        {
            // One popup and one label are reused for every point; DataPointMouseEnter only
            // replaces their text and font size.
            mPopup = new Popup();
            mPopupLabel = new Label();

            // Lets the white background at alpha 175 and the rounded corners show over the chart.
            mPopup.AllowsTransparency = true;

            Border border = new Border();
            border.Background = new SolidColorBrush(Color.FromArgb(175, 255, 255, 255));
            border.CornerRadius = new CornerRadius(5);

            border.Child = mPopupLabel;

            mPopup.Child = border;
            mPopup.Placement = PlacementMode.Mouse;

            // Neither the popup nor its label takes part in hit testing.
            mPopup.IsHitTestVisible = false;
            mPopupLabel.IsHitTestVisible = false;
            mPopupLabel.FontSize = 12;
            mPopupLabel.FontWeight = FontWeights.DemiBold;
        }

        #endregion

        #region INotifyPropertyChanged Interface

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged for the named property; in this class only the XLabel and YLabel
        /// setters call it.
        /// </summary>
        private void NotifyPropertyChanged(string info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(info));
            }
        }

        #endregion
    }
}
