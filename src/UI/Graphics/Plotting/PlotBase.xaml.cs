/*
 * Builds and drives a multi-axis line chart: derived plots size the data with SetupGraphCounts,
 * fill it through SetDataPoints, SetXAnnotations and SetTitles, and then call ChangeGraph to push
 * everything into a freshly created chart control. ChangeGraph rebuilds the control, reloads the
 * per-user saved settings, copies the x and y data, and places automatic value annotations at
 * endpoints, slope reversals and sharp slope changes. It also sets padded axis ranges and reserves
 * one extra annotation slot for the mouse-hover readout. User changes made in the chart's own
 * dialogs are written back to two settings files through the parameter-update and customize
 * events. The data arrays are shared between the setup methods, ChangeGraph and the MouseMove
 * readout, so the setup calls must come before ChangeGraph.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Threading;
using IXRARIX.Core.Utility;
using System.Windows.Media.Imaging;
using System.Windows.Automation;
using Gigasoft.ProEssentials;
using Gigasoft.ProEssentials.Enums;
using Gigasoft.ProEssentials.Structs;
using Gigasoft.ProEssentials.EventArg;

namespace IXRARIX.UI.Graphics.Plotting
{
    public abstract partial class PlotBase : UserControl, IPlotBase
    {
        /// <summary>
        /// Hover readouts are skipped when the x or y value's magnitude reaches this threshold.
        /// </summary>
        public static double BIG = 1.0E30;
        public static int MAX_SUBGRAPH_COUNT = 6;
        /// <summary>
        /// Upper bound on points per subgraph checked by SetupGraphCounts; max/min plots allocate
        /// twice this many y values.
        /// </summary>
        public static int MAX_GRAPH_DATA_COUNT = 15000;
        public static int MAX_X_ANNOTATION_COUNT = 1000;

		/// <summary>
		/// Passed to the control as the null value for both X and Y; y points equal to it are
		/// skipped by the annotation pass and never become the "previous point" for slope checks.
		/// </summary>
		protected static double NULL_VALUE = -9.999999E6;
        /// <summary>
        /// SetDataPoints stores y values whose magnitude is below this as exactly 0.0.
        /// </summary>
        protected static double SMALL_VALUE = 1.0E-9;
        protected static int DATATEXTSIZE = 75;

        /// <summary>
        /// Number of y subgraphs, each drawn on its own axis; it is also part of the settings file
        /// name, so plots with different counts keep separate saved settings.
        /// </summary>
        protected int m_nSubGraphs = 0;
        /// <summary>
        /// Points per subgraph; in a max/min plot each y array holds twice this, with the second
        /// half drawn back toward the first x value.
        /// </summary>
        protected int m_nPointCount = 0;
        protected int m_nXAnnotations = 0;
        /// <summary>
        /// Count of static graph annotations written by ChangeGraph; the same number is the index
        /// of the extra slot that MouseMove reuses for the hover readout.
        /// </summary>
        protected int m_nGraphAnnotations = 0;
        /// <summary>
        /// One slot per possible subgraph; slot k holds the y values passed to SetDataPoints as
        /// graph k + 1.
        /// </summary>
        protected List<double[]> m_pDataArray = null;    // y-values
        protected double[] m_pXArray = null; // x-values
        protected double[] m_pXAnnotationLocations = null;
        /// <summary>
        /// Filled per subgraph by ChangeGraph and read by MouseMove to place the hover readout
        /// above or below the point.
        /// </summary>
        protected double[] m_pDataRange = null;        // ymax - ymin
        protected double[] m_pDataMax = null;        

        /// <summary>
        /// Extra (x, y, text) labels that ChangeGraph appends after the automatic value
        /// annotations.
        /// </summary>
        protected Tuple<double, double, string>[] m_PointAnnotations = null;
        protected Color mPointAnnotationColor = Colors.Navy;
        
        protected string[] m_pXAnnotations = null;
        protected string[] m_pDataTitles = new string[MAX_SUBGRAPH_COUNT];
        protected Core.Units.ETUnit[] m_pDataUnits = new Core.Units.ETUnit[MAX_SUBGRAPH_COUNT];
        protected string m_pXTitle = "";        // x-axis label
        protected string m_pXUnit = "";        // x-axis unit
        protected string m_pMainTitle = "";     // main title
        /// <summary>
        /// Five subtitle slots: slot 0 goes into the bottom title, slots 1 to 4 become chart
        /// subtitles.
        /// </summary>
        protected string[] m_pSubTitles = new string[5];     // sub title
        protected int m_nSubTitles = 0;
        protected bool m_bHaveAnnotation = false;
        protected double m_AnnotationXvalue = 0.0;
        protected double m_AnnotationYvalue = 0.0;
        private Color m_BackgroundColor = Color.FromScRgb(255, 255, 255, 255);
        private Color m_TextColor = Color.FromScRgb(128, 0, 0, 0);
        /// <summary>
        /// When true, each y array carries 2 × m_nPointCount values and the plot traces out and
        /// back over the same x values.
        /// </summary>
        protected bool m_bMaxMinPlot = false;
        /// <summary>
        /// When false, the x-axis label gets an explanatory note and every y-axis label gets a
        /// trailing asterisk.
        /// </summary>
        protected bool mHasConsistentLocalAxes = true;

        protected IXRARIX.Data.Preferences.FontPreference mTitleFont;
        protected IXRARIX.Data.Preferences.FontPreference mPlotDataFont;

        /// <summary>
        /// Cached display options; DefaultSetup reapplies them and LoadCurrentSettings refreshes
        /// them from a loaded settings file.
        /// </summary>
        private bool mAnnotations = false;
        private bool mDataPoints = false;
        private GridStyle mGridLines = GridStyle.Thin;
        private DataShadows mShadows = DataShadows.None;
        
       	/// <summary>
       	/// Replaced by a new instance on every ChangeGraph, so nothing set on an earlier instance
       	/// carries over.
       	/// </summary>
       	protected PesgoWpf Pesgo1 = null;

        private System.Windows.Controls.Border mBorder = new Border();

        /// <summary>
        /// Set only while ChangeGraph resets the control, so the parameter-update events raised
        /// then do not save the reset defaults over the user's settings.
        /// </summary>
        protected bool bResetting;
        /// <summary>
        /// Plotting method per data unit; SetDataPoints seeds entries, SaveCurrentSettings captures
        /// the user's choice per axis, and the styles file persists the map.
        /// </summary>
        protected Dictionary<Core.Units.ETUnit, SGraphPlottingMethod> mPlottingMethods = new Dictionary<Core.Units.ETUnit, SGraphPlottingMethod>();

        public PlotBase()
        {
            for (int i = 0; i < 5; i++)
            {
                m_pSubTitles[i] = "";
            }

            m_pDataArray = new List<double[]>();

            // Pre-fills the list with nulls so SetupGraphCounts can assign by index; titles start
            // as "\0" and units as the small length unit.
            for (int i = 0; i < MAX_SUBGRAPH_COUNT; i++)
            {
                m_pDataArray.Add(null);
                m_pDataTitles[i] = "\0";
                m_pDataUnits[i] = Core.Units.ETUnit.LENGTH_SMALL_UNIT;
            }

            // The border hosts the chart so CreateGraph can swap in a new control by replacing its
            // child.
            Content = mBorder;
            CreateGraph();

            // The Loaded handler forces one repaint once the control is shown.
            Loaded += new RoutedEventHandler(Pesgo1_Loaded);
        }

        /// <summary>
        /// Creates a new chart control, puts it inside the border in place of any previous one, and
        /// attaches every event handler to the new instance.
        /// </summary>
        protected void CreateGraph()
        {
            Pesgo1 = new PesgoWpf();
            mBorder.Child = Pesgo1;

            Pesgo1.PeCustomizeDlg += new PesgoWpf.CustomizeDlgEventHandler(Pesgo1_PeCustomizeDlg);
            Pesgo1.MouseUp += new MouseButtonEventHandler(Pesgo1_MouseUp);
            Pesgo1.MouseMove += new MouseEventHandler(Pesgo1_MouseMove);
            Pesgo1.PeCustomGridNumber += new PesgoWpf.CustomGridNumberEventHandler(Pesgo1_PeCustomGridNumber);
            Pesgo1.PeCustomMenu += new PesgoWpf.CustomMenuEventHandler(Pesgo1_PeCustomMenu);
            Pesgo1.PeDataHotSpot += new PesgoWpf.DataHotSpotEventHandler(Pesgo1_PeDataHotSpot);
            Pesgo1.PeCursorMoved += new PesgoWpf.CursorMovedEventHandler(Pesgo1_PeCursorMoved);
            Pesgo1.PeZoomIn += new PesgoWpf.ZoomInEventHandler(Pesgo1_PeZoomIn);
            Pesgo1.PeTableAnnotation += new PesgoWpf.TableAnnotationEventHandler(Pesgo1_PeTableAnnotation);
            Pesgo1.PeParamUpdate += new PesgoWpf.ParamUpdateEventHandler(Pesgo1_PeParamUpdate);
        }
        
        /// <summary>
        /// Any change made through the chart's own interface is saved immediately, except during
        /// the reset in ChangeGraph.
        /// </summary>
        private void Pesgo1_PeParamUpdate(object sender, EventArgs e)
        {
            if (!bResetting)
                SaveCurrentSettings();
        }

        /// <summary>
        /// Saves when the customize dialog is used, even while bResetting is set.
        /// </summary>
        private void Pesgo1_PeCustomizeDlg(object sender, EventArgs e)
        {
            SaveCurrentSettings();
        }


        public abstract string PlotStyle{ get; }

        public virtual void SetupGraph(object filter, string fileName = null, int width = 0, int height = 0)
        {
        }        

		public virtual void PrintPreview(bool justPrint = false)
		{
		}
        
        /// <summary>
        /// Renders the current data into a new control: reset, restore saved settings, load points,
        /// add annotations, scale the axes, then optionally export a metafile.
        /// </summary>
        protected virtual void ChangeGraph(string metafileName, int metafileWidth, int metafileHeight)
        {
            // Nothing is drawn without 1 to 6 subgraphs and at least two points, which
            // SetupGraphCounts guarantees once it has succeeded.
            if ((m_nSubGraphs < 1) || (m_nSubGraphs > MAX_SUBGRAPH_COUNT) || (m_nPointCount <= 1))
                return;
            CreateGraph();

            //need to recreate the pesgo control when we switch plot style to clear any settings left over from previous plot style
            if (Pesgo1 == null) return;
            // Reset and Reinitialize raise parameter updates; the flag keeps those from
            // overwriting the saved settings with defaults before they are loaded.
            bResetting = true;
            Pesgo1.PeFunction.Reset();
            Pesgo1.PeFunction.Reinitialize();
            Pesgo1.PeConfigure.PrepareImages = true;
            bResetting = false;
            // Restores the user's saved object settings, or applies DefaultSetup when no file
            // loads, before the data-specific settings below override parts of them.
            LoadCurrentSettings();

            // Clears graph annotations that may have come back with the loaded settings, so only
            // those built below appear.
            Pesgo1.PeAnnotation.Graph.X.Clear();
            Pesgo1.PeAnnotation.Graph.Y.Clear();
            Pesgo1.PeAnnotation.Graph.Type.Clear();
            Pesgo1.PeAnnotation.Graph.Text.Clear();
            Pesgo1.PeAnnotation.Graph.Axis.Clear();

            Pesgo1.PeUserInterface.HotSpot.GraphAnnotation = AnnotationHotSpot.Medium;
            Pesgo1.PeAnnotation.Graph.Moveable = true;
            Pesgo1.PeUserInterface.HotSpot.Data = true;
            Pesgo1.PeUserInterface.Cursor.MouseCursorControl = true;

            // Each axis gets the plotting method stored for its data unit; a unit without an entry
            // keeps the control's current method.
            for (int iGraph = 0; iGraph < m_nSubGraphs; iGraph++)
            {
                Pesgo1.PeGrid.WorkingAxis = iGraph;
                Core.Units.ETUnit units = m_pDataUnits[iGraph];

                if (mPlottingMethods.Any(m => m.Key == units))
                {
                    Pesgo1.PePlot.Method = mPlottingMethods[units];
                }
            }

            Pesgo1.PeConfigure.PrepareImages = true;

            // A max/min plot sends twice as many points per subset to the control.
            int nMultiplier = 1;
            if (m_bMaxMinPlot)
                nMultiplier = 2;
            Pesgo1.PeConfigure.PrepareImages = true;
            Pesgo1.PeData.Subsets = m_nSubGraphs;
            Pesgo1.PeData.Points = m_nPointCount * nMultiplier;
            Pesgo1.PeData.NullDataValueX = NULL_VALUE;
            Pesgo1.PeData.NullDataValue = NULL_VALUE;

            // Don't have a Legend/Parameter Listing showing up in our plots
            int defaultSetting = -1;  // Always Legend/Parameter Off

            // -1 in the first legend slot turns the legend and parameter listing off.
            Pesgo1.PeLegend.SubsetsToLegend[0] = defaultSetting;

            Pesgo1.PeConfigure.BorderTypes = TABorder.SingleLine;
            Pesgo1.PeColor.TickColor = Colors.Gray;

            // The title font applies to the control as a whole; the data font applies only to
            // labels and, below, to point annotations.
            if (mTitleFont != null)
            {
                Pesgo1.FontWeight = mTitleFont.FontValue.Bold ? FontWeights.Bold : FontWeights.Medium;
                Pesgo1.FontStyle = mTitleFont.FontValue.Italic ? FontStyles.Italic : FontStyles.Normal;
                Pesgo1.FontFamily = new FontFamily(mTitleFont.FontValue.Name);

                Pesgo1.FontSize = mTitleFont.FontValue.Size;
            }

            if (mPlotDataFont != null)
            {
                Pesgo1.PeFont.Label.Bold = mPlotDataFont.FontValue.Bold;
                Pesgo1.PeFont.Label.Italic = mPlotDataFont.FontValue.Italic;
                Pesgo1.PeFont.Label.Font = mPlotDataFont.FontValue.Name;
            }

            // Load data
            double[] fminArray = new double[m_nSubGraphs];
            // Start at the opposite extremes so the first point replaces both values; these arrays
            // later drive the y-axis ranges.
            double[] fmaxArray = new double[m_nSubGraphs];
            
            // First load pass: copies x and y as floats and tracks each subgraph's y min and max
            // for scaling; the annotation pass below writes every X and Y slot again, and its
            // values are the ones the control keeps.
            for (int iGraph = 0; iGraph < m_nSubGraphs; iGraph++)
            {
                Debugging.AssertCondition(m_pXArray != null, "Null x data in member view");
                Debugging.AssertCondition(m_pDataArray[iGraph] != null, "Null y data in member view");

                fmaxArray[iGraph] = double.MinValue;
                fminArray[iGraph] = double.MaxValue;

                for (int ipt = 0; ipt < m_nPointCount; ipt++)
                {
                    float fX = (float)m_pXArray[ipt];
                    Pesgo1.PeData.X[iGraph, ipt] = fX;

                    float fY = (float)m_pDataArray[iGraph][ipt];
                    Pesgo1.PeData.Y[iGraph, ipt] = fY;

                    if (fY > fmaxArray[iGraph])
                        fmaxArray[iGraph] = fY;

                    if (fY < fminArray[iGraph])
                        fminArray[iGraph] = fY;
                }

                // The second half is stored after the first n points, with x taken in reverse so
                // the trace runs back from the last x value to the first.
                if (m_bMaxMinPlot)
                {
                    for (int ipt = 0; ipt < m_nPointCount; ipt++)
                    {
                        float fX = (float)m_pXArray[m_nPointCount - ipt - 1];
                        Pesgo1.PeData.X[iGraph, ipt + m_nPointCount] = fX;

                        float fY = (float)m_pDataArray[iGraph][ipt + m_nPointCount];
                        Pesgo1.PeData.Y[iGraph, ipt + m_nPointCount] = fY;

                        if (fY > fmaxArray[iGraph])
                            fmaxArray[iGraph] = fY;

                        if (fY < fminArray[iGraph])
                            fminArray[iGraph] = fY;
                    }
                }
            }

            // Multiaxis graph display
            for (int iGraph = 0; iGraph < m_nSubGraphs; iGraph++)
                Pesgo1.PeGrid.MultiAxesSubsets[iGraph] = 1; // one subsets on axis
            // Each subset sits on its own axis, and all axes are grouped in one chart with thin
            // separators.
            Pesgo1.PeGrid.Option.MultiAxesSeparators = MultiAxesSeparators.ThinPlusTick;
            Pesgo1.PeGrid.Option.MultiAxisStyle = MultiAxisStyle.GroupAllAxes;

            // Colors and line styles are set per subset index after the subset count is known.
            SetupSubgraphColors();

            Pesgo1.PeGrid.WorkingAxis = 0;
            // Set Plot titles
            Pesgo1.PeString.MainTitle = "";
            Pesgo1.PeString.SubTitle = "";

            // Slots shift down by one, because slot 0 goes into the bottom title; with
            // m_nSubTitles = 3, slots 1 and 2 become MultiSubTitles 0 and 1.
            for (int iTitle = 1; iTitle < m_nSubTitles; iTitle++)
            {
                Pesgo1.PeString.MultiSubTitles[iTitle - 1] = m_pSubTitles[iTitle];
            }
            // Subtitle slot 0 follows the "||" separator in the first bottom title, and the second
            // bottom title carries the product name and version.
            Pesgo1.PeString.MultiBottomTitles[0] = "www.vendorsite.example||" + m_pSubTitles[0];
            Pesgo1.PeString.MultiBottomTitles[1] = Core.Licensing.Product.Information.ProductNameAndVersion + "||";

            // Builds a label such as "Distance (ft)" from the title and unit text stored by
            // SetDataPoints for graph 0.
            String strXAxisLabel = m_pXTitle + " (" + m_pXUnit + ")";
            if (!mHasConsistentLocalAxes)
            {
                strXAxisLabel += " *Member Chain Has Inconsistent Local Axes";
            }
            Pesgo1.PeString.XAxisLabel = strXAxisLabel;

            // Each y axis is labeled with its data title and unit, and the same text becomes the
            // subset label.
            for (int iGraph = 0; iGraph < m_nSubGraphs; iGraph++)
            {
                Pesgo1.PeGrid.WorkingAxis = iGraph;
                Pesgo1.PeData.ScaleForYData = 0;
                Pesgo1.PeColor.YAxis = Colors.Black;
                String strYAxisLabel = m_pDataTitles[iGraph] + " (" + Core.Units.Unit.showUnit(m_pDataUnits[iGraph]) + ")";
                if (!mHasConsistentLocalAxes)
                {
                    strYAxisLabel = strYAxisLabel + "*";
                }
                Pesgo1.PeString.YAxisLabel = strYAxisLabel;
                Pesgo1.PeString.SubsetLabels[iGraph] = strYAxisLabel;
            }

            Pesgo1.PeAnnotation.Table.Location = SGraphTALocation.leftBottom;

            Pesgo1.PeConfigure.ImageAdjustLeft = 50;
            Pesgo1.PeFont.SizeGridNumberCntl = 0.75f;
            Pesgo1.PeFont.SizeAxisLabelCntl = 1.0f;
            Pesgo1.PeString.TruncateYAxisLabels = true;
            Pesgo1.PeUserInterface.Scrollbar.ScrollingHorzZoom = false;
            Pesgo1.PeUserInterface.Scrollbar.ScrollingVertZoom = false;
            Pesgo1.PeUserInterface.Allow.Zooming = AllowZooming.HorzAndVert;
            Pesgo1.PeUserInterface.Dialog.Subsets = false;
            Pesgo1.PeUserInterface.Menu.AnnotationControl = false;
            Pesgo1.PeUserInterface.Menu.GridLine = MenuControl.Hide;
            Pesgo1.PeUserInterface.Menu.MarkDataPoints = MenuControl.Hide;
            Pesgo1.PeUserInterface.Menu.DataShadow = MenuControl.Hide;
            Pesgo1.PeFont.AxesAnnotationTextSize = DATATEXTSIZE;
            Color annotationColor = Pesgo1.PeColor.Text;

            // X-axis annotations use the control's current text color, read after the loaded
            // settings were applied.
            for (int iAnnotation = 0; iAnnotation < m_nXAnnotations; iAnnotation++)
            {
                double xValue = m_pXAnnotationLocations[iAnnotation];
                Pesgo1.PeAnnotation.Axis.XColor[iAnnotation] = annotationColor;
                Pesgo1.PeAnnotation.Axis.X[iAnnotation] = xValue;
                Pesgo1.PeAnnotation.Axis.XText[iAnnotation] = m_pXAnnotations[iAnnotation];
            }

            Pesgo1.PeUserInterface.Menu.MaxDataPrecision = 7;
            Pesgo1.PeUserInterface.Allow.Popup = true;
            Pesgo1.PeUserInterface.Allow.Customization = true;
            // Counts automatic value annotations as they are written; the final count is stored in
            // m_nGraphAnnotations.
            int nGraphAnnotations = 0;

            // Autorange values
            double xmax = -1.0E10;
            // X extremes are gathered across every subgraph, so all axes share one x range.
            double xmin = 1.0E10;
            Pesgo1.PeFont.GraphAnnotationTextSize = 85;
            Pesgo1.PeAnnotation.Show = mAnnotations;
            Pesgo1.PeAnnotation.InFront = true;

            // This table is copied into the control's annotation text-location list once all
            // annotations are in place.
            int[] annotationLocation = new int[] { 315, 270, 275, 0, 45, 85, 5, 95 };
            
            // Second pass: rewrites every point, snaps tiny values to zero, and decides which
            // points get a value label.
            for (int iGraph = 0; iGraph < m_nSubGraphs; iGraph++)
            {
                float lastMaxSlope = 0.0f;
                float lastY = 0.0f;
                float lastX = 0.0f;
                string lastAnnotationValue = "";
                int lastAnnotationNumber = 0;
                double ymax = -1.0E10;
                double ymin = 1.0E10;

                for (int ipt = 0; ipt < m_nPointCount * nMultiplier; ipt++)
                {
                    // Maps a control index to storage; with n = 3, ipt 3, 4 and 5 use y indices 5,
                    // 4, 3 and x indices 2, 1, 0. The mapping applies only when nMultiplier is 2.
                    int iYtoUse = ipt;
                    if (ipt >= m_nPointCount)
                        iYtoUse = 3 * m_nPointCount - ipt - 1;

                    int iXtouse = ipt;
                    if (ipt >= m_nPointCount)
                        iXtouse = 2 * m_nPointCount - ipt - 1;
                    float fX = (float)m_pXArray[iXtouse];

                    xmax = Math.Max(xmax, fX);
                    xmin = Math.Min(xmin, fX);

                    Pesgo1.PeData.X[iGraph, ipt] = fX;

                    float fY = (float)m_pDataArray[iGraph][iYtoUse];
                    // Values within 1e-5 of zero are plotted and labeled as exactly 0.
                    if (Math.Abs(fY) < 0.00001)
                    {
                        fY = 0.0f;
                    }

                    ymax = Math.Max(ymax, fY);
                    ymin = Math.Min(ymin, fY);

                    Pesgo1.PeData.Y[iGraph, ipt] = fY;
                    // The float-rounded, zero-snapped values are written back, so hover readouts
                    // show exactly what is drawn; x is written back once, on the first subgraph.
                    m_pDataArray[iGraph][iYtoUse] = fY;

                    if (iGraph == 0)
                        m_pXArray[iXtouse] = fX;

                    String sAnnotation = "";
                    float fXAnnot = 0;
                    float fYAnnot = 0;
                    float fSlope = 0;

                    // Null points produce no label and leave the previous-point state untouched,
                    // so slopes bridge across them.
                    if (!Core.Utility.DoubleUtility.Equals(fY, NULL_VALUE))
                    {
                        //
                        //Turn On/off graph data points annotation
                        //
                        //-- we always want to show label points (we've fixed slope denominator decision below)
                        if (ipt == 0 || ipt == m_nPointCount - 1 || ipt == m_nPointCount || ipt == 2 * m_nPointCount - 1)
                        {
                            // Both ends of each half are labeled with their own value unless it is
                            // within 0.01 of zero; indices n and 2n − 1 occur only in max/min
                            // plots.
                            if (Math.Abs(fY) > 0.01)
                            {
                                sAnnotation = Core.Units.Support.DisplayPrecision.Nice(fY);
                            }
                            fXAnnot = fX;
                            fYAnnot = fY;
                        }
                        else
                        {
                            //
                            //-- do "slope" calc
                            //
                            float deltaX = fX - lastX;
                            // All other points label the previous point, judged by the slope
                            // between it and the current point.
                            float deltaY = fY - lastY;

                            // A vertical step gets a huge signed slope, so the sign and size tests
                            // below still work; a zero deltaY there counts as negative.
                            if (Math.Abs(deltaX) > 0)
                                fSlope = deltaY / deltaX;
                            else
                                if (deltaY > 0)
                                    fSlope = 1.0E10f;
                                else
                                    fSlope = -1.0E10f;

                            // A sign change marks a peak or valley at the previous point; for
                            // example, a slope of 2 followed by -1 gives a product of -2, so lastY
                            // is labeled.
                            if (fSlope * lastMaxSlope < 0)
                            {
                                sAnnotation = Core.Units.Support.DisplayPrecision.NiceWithDecimals(lastY, Core.Units.Unit.DisplayDecimalPlaces);
                            }
                            else
                            {
                                // Otherwise label only a sharp change in steepness: slopes of 4
                                // then 0.5 give (4 − 0.5) / 4 = 0.875, which is above 0.75, so
                                // lastY is labeled.
                                double d1 = Math.Max(Math.Abs(fSlope), Math.Abs(lastMaxSlope));
                                double d2 = Math.Min(Math.Abs(fSlope), Math.Abs(lastMaxSlope));

                                // only write if 75% change
                                if (d1 > 0 && ((d1 - d2) / d1 > 0.75) && (d1 - d2 > 0.00001))
                                {
                                    sAnnotation = Core.Units.Support.DisplayPrecision.NiceWithDecimals(lastY, Core.Units.Unit.DisplayDecimalPlaces);
                                }
                            }

                            fXAnnot = lastX;
                            fYAnnot = lastY;
                        }

                        //
                        // turn of annotation if previously have done this anno. 
                        // make it too close to previous one
                        //
                        if ((ipt - lastAnnotationNumber == 1) && (sAnnotation == lastAnnotationValue))
                        {
                            // Drops a label identical to the one written on the immediately
                            // preceding index, which would otherwise repeat at nearly the same
                            // spot.
                            sAnnotation = "";
                        }

                        //
                        // do annototion at (fXAnnot, fYAnnot)
                        //
                        if (sAnnotation.Length > 0)
                        {
                            // Remembers this label's text and index for the duplicate check above.
                            lastAnnotationValue = sAnnotation;
                            lastAnnotationNumber = ipt;

                            Pesgo1.PeAnnotation.Graph.X[nGraphAnnotations] = fXAnnot;
                            Pesgo1.PeAnnotation.Graph.Y[nGraphAnnotations] = fYAnnot;
                            Pesgo1.PeAnnotation.Graph.Text[nGraphAnnotations] = sAnnotation;
                            Pesgo1.PeAnnotation.Graph.Type[nGraphAnnotations] = 37;
                            Pesgo1.PeAnnotation.Graph.Axis[nGraphAnnotations] = iGraph;
                            Pesgo1.PeAnnotation.Graph.FontSize[nGraphAnnotations] = 1f;
                            Pesgo1.PeAnnotation.Graph.Color[nGraphAnnotations] = mPointAnnotationColor;
                            nGraphAnnotations++;
                        }

                        // Update values to previous
                        if (ipt > 0)
                        {
                            // The slope is kept only from the second point on; at index 0 no slope
                            // is computed, so lastMaxSlope stays 0.
                            lastMaxSlope = fSlope;

                        }
                        // Only non-null points become the reference for the next slope.
                        lastY = fY;
                        lastX = fX;
                    }
                }

                // Range and max come from the zero-snapped values of this pass, for use by
                // MouseMove.
                m_pDataRange[iGraph] = ymax - ymin;
                m_pDataMax[iGraph] = ymax;
            }

            // override annotation obstacle checking(??)
            for (int iSubset = 0; iSubset < m_nSubGraphs; iSubset++)
            {
                // Subset obstacles are turned on for every subset.
                Pesgo1.PeAnnotation.Graph.SubsetObstacles[iSubset] = true;
            }
            
            // Pads x by a tenth of its span on each side: x from 0 to 20 gives an axis from -2 to
            // 22.
            double xExtraRange = (xmax - xmin) / 10.0;
            Pesgo1.PeGrid.Configure.XAxisScaleControl = ScaleControl.Normal;

            for (int iGraph = 0; iGraph < m_nSubGraphs; iGraph++)
            {
                Pesgo1.PeGrid.WorkingAxis = iGraph;
                Pesgo1.PeGrid.Configure.ManualScaleControlX = ManualScaleControl.MinMax;

                double value = xmin - xExtraRange;
                Pesgo1.PeGrid.Configure.ManualMinX = value;

                value = xmax + xExtraRange;
                Pesgo1.PeGrid.Configure.ManualMaxX = value;

                // The y range is forced to include zero and padded by a fifth of its span: data
                // from 2 to 8 becomes 0 to 8, padded by 1.6 to give -1.6 to 9.6.
                if (fminArray[iGraph] > 0)
                    fminArray[iGraph] = 0;

                if (fmaxArray[iGraph] < 0)
                    fmaxArray[iGraph] = 0;

                double yExtraRange = (fmaxArray[iGraph] - fminArray[iGraph]) / 5.0;
                Pesgo1.PeGrid.WorkingAxis = iGraph;
                Pesgo1.PeGrid.Configure.ManualScaleControlY = ManualScaleControl.MinMax;

                value = fminArray[iGraph] - yExtraRange;
                Pesgo1.PeGrid.Configure.ManualMinY = value;

                value = fmaxArray[iGraph] + yExtraRange;
                Pesgo1.PeGrid.Configure.ManualMaxY = value;
            }

            // Caller-supplied point labels follow the automatic ones and use the data font and the
            // color given to SetDataPointAnnotations.
            if (m_PointAnnotations != null && m_PointAnnotations.Length > 0)
            {
                //add the point annotations
                foreach (Tuple<double, double, string> point in m_PointAnnotations)
                {
                    Pesgo1.PeAnnotation.Graph.SizeCntl = 0.5;
                    Pesgo1.PeAnnotation.Graph.X[nGraphAnnotations] = point.Item1;
                    Pesgo1.PeAnnotation.Graph.Y[nGraphAnnotations] = point.Item2;
                    Pesgo1.PeAnnotation.Graph.Type[nGraphAnnotations] = 6;
                    Pesgo1.PeAnnotation.Graph.Bold[nGraphAnnotations] = mPlotDataFont.FontValue.Bold;
                    Pesgo1.PeAnnotation.Graph.Text[nGraphAnnotations] = point.Item3;
                    Pesgo1.PeAnnotation.Graph.InFront[nGraphAnnotations] = AnnotationInFront.FrontOfGraph;
                    Pesgo1.PeAnnotation.Graph.Font[nGraphAnnotations] = mPlotDataFont.FontValue.Name;
                    Pesgo1.PeAnnotation.Graph.FontSize[nGraphAnnotations] = 1f;
                    Pesgo1.PeAnnotation.Graph.Color[nGraphAnnotations] = mPointAnnotationColor;
                    nGraphAnnotations++;
                }
            }
            
            // The slot right after the last annotation is written empty and reserved for the hover
            // readout; MouseMove writes there at index m_nGraphAnnotations.
            m_nGraphAnnotations = nGraphAnnotations;
            Pesgo1.PeAnnotation.Graph.X[nGraphAnnotations] = 0.0;
            Pesgo1.PeAnnotation.Graph.Y[nGraphAnnotations] = 0.0;
            Pesgo1.PeAnnotation.Graph.Bold[nGraphAnnotations] = mPlotDataFont.FontValue.Bold;
            Pesgo1.PeAnnotation.Graph.Text[nGraphAnnotations] = "";
            Pesgo1.PeAnnotation.Graph.InFront[nGraphAnnotations] = AnnotationInFront.FrontOfGraph;
            Pesgo1.PeAnnotation.Graph.Font[nGraphAnnotations] = mPlotDataFont.FontValue.Name;
            Pesgo1.PeAnnotation.Graph.FontSize[nGraphAnnotations] = 1f;
            Pesgo1.PeAnnotation.Graph.Color[nGraphAnnotations] = mPointAnnotationColor;
            Pesgo1.PeAnnotation.Graph.Type[nGraphAnnotations] = 0;
            Pesgo1.PeAnnotation.Graph.Axis[nGraphAnnotations] = 0;
            // Replaces the control's text-location list with the fixed table built above.
            Pesgo1.PeAnnotation.Graph.TextLocation.Clear();
            Pesgo1.PeAnnotation.Graph.TextLocation.CopyFrom(annotationLocation);

            // Exports and images are prepared at 600 dpi with the hybrid render engine.
            Pesgo1.PeFunction.Image.DpiX = Pesgo1.PeFunction.Image.DpiY = 600;
            Pesgo1.PeConfigure.RenderEngine = RenderEngine.Hybrid;

            // Rebuilds the image with all of the settings above before the repaint.
            Pesgo1.PeFunction.ReinitializeResetImage();
            Pesgo1.Invalidate();

            // Expects the control to sit directly in a TabItem; the cast fails otherwise.
            Pesgo1.UpdateLayout();
            ((TabItem)this.Parent).InvalidateMeasure();

            // A metafile is written only when a name and a positive width and height are all
            // given.
            if (metafileName != null && metafileWidth > 0 && metafileHeight > 0)
                Pesgo1.PeFunction.Image.MetafileToFile(metafileWidth, metafileHeight, metafileName);
        }

        /// <summary>
        /// Six colors, one for each possible subgraph, matching MAX_SUBGRAPH_COUNT; every subset
        /// gets a medium solid line and solid dot markers.
        /// </summary>
        protected void SetupSubgraphColors()
        {
            List<Color> colors = new List<Color>()
            {
                Color.FromRgb(66, 133, 244), 
                Color.FromRgb(52, 168, 83), 
                Color.FromRgb(234, 67, 53), 
                Color.FromRgb(43, 153, 161), 
                Color.FromRgb(251, 188, 5), 
                Color.FromRgb(63, 114, 155)
            };

            for (int j = 0; j < colors.Count(); j++)
            {
                Pesgo1.PeColor.SubsetColors[j] = colors[j];
                Pesgo1.PePlot.SubsetLineTypes[j] = LineType.MediumSolid;
                Pesgo1.PePlot.SubsetPointTypes[j] = PointType.DotSolid;
            }
        }

        /// <summary>
        /// Copies a bitmap at the control's current on-screen size, truncated to whole pixels.
        /// </summary>
        public void CopyToClipboard()
        {
            Pesgo1.PeFunction.Image.BitmapToClipboard((int)ActualWidth, (int)ActualHeight);
        }

        /// <summary>
        /// Goes through the clipboard, so any clipboard contents the user had are replaced by a
        /// 1024 × 1024 chart image.
        /// </summary>
        public virtual BitmapSource GetImage()
        {
            Pesgo1.PeFunction.Image.BitmapToClipboard(1024, 1024);
            return Clipboard.GetImage();
        }

        public void DoCustomizeDialog()
        {
            Pesgo1.PeFunction.Dialog.Customize(PageIDs.General);
        }

        private void DoZoomOut()
        {
            Pesgo1.PeFunction.UndoZoom();
       }

        /// <summary>
        /// Baseline look used when no saved settings load; the last four lines reapply the cached
        /// user options.
        /// </summary>
        protected void DefaultSetup()
        {
            Pesgo1.PeLegend.Location = LegendLocation.Bottom;
            Pesgo1.PeConfigure.CacheBmp = true;
            Pesgo1.PePlot.DataShadows = DataShadows.None;
            Pesgo1.PeGrid.InFront = true;
            Pesgo1.PeGrid.LineControl = GridLineControl.Both;
            Pesgo1.PeGrid.Style = GridStyle.Thin;
            Pesgo1.PeGrid.Configure.AutoMinMaxPadding = 10;
            Pesgo1.PeData.AutoScaleData = false;
            Pesgo1.PeData.Precision = DataPrecision.ThreeDecimals;
            Pesgo1.PeColor.BitmapGradientMode = false;
            Pesgo1.PeColor.Desk = Colors.White;
            Pesgo1.PeColor.QuickStyle = QuickStyle.NoStyle;
            Pesgo1.PeAnnotation.Show = mAnnotations;            
            Pesgo1.PePlot.MarkDataPoints = mDataPoints;//defaults to false
            Pesgo1.PeGrid.Style = mGridLines;//defaults to thin
            Pesgo1.PePlot.DataShadows = mShadows;//defaults to none
        }

        /// <summary>
        /// Drops the data arrays and resets titles, units and the annotation state;
        /// SetupGraphCounts calls it before allocating new sizes.
        /// </summary>
        protected void ClearGraphData()
        {
            for (int iSubGraph = 0; iSubGraph < m_nSubGraphs; iSubGraph++)
            {
                if (m_pDataArray[iSubGraph] != null)
                {
                    m_pDataArray[iSubGraph] = null;
                }

                m_pDataTitles[iSubGraph] = "\0";
                m_pDataUnits[iSubGraph] = Core.Units.ETUnit.LENGTH_SMALL_UNIT;
            }

            if (m_pXArray != null)
                m_pXArray = null;

            m_pXTitle = "\0";
            m_pXUnit = "\0";

            if (m_pXAnnotationLocations != null)
                m_pXAnnotationLocations = null;

            if (m_pXAnnotations != null)
                m_pXAnnotations = null;

            if (m_pDataRange != null)
                m_pDataRange = null;

            if (m_pDataMax != null)
                m_pDataMax = null;

            m_nSubGraphs = 0;
            m_nSubGraphs = 0;
            m_nXAnnotations = 0; 
            m_bHaveAnnotation = false;
        }

        /// <summary>
        /// This method sets up a graph of a particular size
        /// </summary>
        protected bool SetupGraphCounts(int graphCount, int dataCount, int xAnnotationCount, bool isMaxMinPlot)
        {
            // Bad sizes return false and leave the existing data as it is; for example, 7
            // subgraphs or a single point are rejected.
            if (graphCount < 1 || graphCount > MAX_SUBGRAPH_COUNT)
                return false;

            if (dataCount < 2 || dataCount > MAX_GRAPH_DATA_COUNT)
                return false;

            // clear old data if it's not the first time
            if (m_nSubGraphs > 0 || m_nPointCount > 0)
            {
                // Old data is cleared only when something was set up before.
                ClearGraphData();
            }

            m_nSubGraphs = graphCount;
            m_nPointCount = dataCount;
            m_bMaxMinPlot = isMaxMinPlot;

            // A max/min plot with 100 points allocates 200 y values per subgraph.
            int datSize = dataCount;
            if (isMaxMinPlot)
                datSize *= 2;

            // Allocate data arrays
            for (int iGraph = 0; iGraph < graphCount; iGraph++)
            {
                m_pDataArray[iGraph] = new double[datSize];

                for (int ipt = 0; ipt < datSize; ipt++)
                {
                    m_pDataArray[iGraph][ipt] = 0.0;
                }
            }

            // The x array gets the same size, but only its first m_nPointCount entries are used;
            // the second half of a max/min plot reads x in reverse from them.
            m_pXArray = new double[datSize];
            m_pDataRange = new double[graphCount];
            m_pDataMax = new double[graphCount];

            // Allocate Annotation arrays
            m_nXAnnotations = xAnnotationCount;
            // Annotation arrays are allocated only for a positive count and are filled through
            // SetXAnnotations.
            if (m_nXAnnotations > 0)
            {
                m_pXAnnotationLocations = new double[m_nXAnnotations];
                m_pXAnnotations = new string[m_nXAnnotations];
            }

            return true;
        }

        /// <summary>
        /// This method sets the selected graph's datapoints
        /// if iGraph = 0; it sets x values for all subgraphs
        /// else it sets y values for the subgraphstructure
        /// </summary>
        protected void SetDataPoints(int iGraph, double[] anArray, string dataTitle, Core.Units.ETUnit dataUnit)
        {
            //Error check
            if (iGraph < 0 || iGraph > m_nSubGraphs)
                return;

            // Graph 0 stores x values and their title and unit; graphs 1 to m_nSubGraphs store y
            // values in slot iGraph − 1. The array must be at least as long as the count copied.
            int nDataPoints = m_nPointCount;

            // Only m_nPointCount x values are copied, even for max/min plots.
            if (iGraph == 0)
            {
                // Save X-Axis data
                for (int ipt = 0; ipt < nDataPoints; ipt++)
                {
                    m_pXArray[ipt] = anArray[ipt];
                }
                m_pXTitle = dataTitle;
                m_pXUnit = Core.Units.Unit.showUnit(dataUnit);
            }
            else
            {
                // Load the data into a Y-axis
                if (this.m_bMaxMinPlot)
                {
                    // Y arrays for max/min plots take 2 × n values: the first half and then the
                    // return half.
                    nDataPoints *= 2;
                }

                // Save data into data array
                for (int ipt = 0; ipt < nDataPoints; ipt++)
                {
                    // Values below SMALL_VALUE in magnitude are stored as exactly 0.0.
                    if (Math.Abs(anArray[ipt]) < SMALL_VALUE)
                        m_pDataArray[iGraph - 1][ipt] = 0.0;
                    else
                        m_pDataArray[iGraph - 1][ipt] = anArray[ipt];
                }

                m_pDataTitles[iGraph - 1] = dataTitle;
                m_pDataUnits[iGraph - 1] = dataUnit;

                // The first time a unit appears it gets a default method, Line for length units
                // and PointsPlusLine otherwise; an entry already present, for example from loaded
                // settings, is kept.
                if (!mPlottingMethods.Any(d => d.Key == dataUnit))
                {
                    if ((dataUnit == Core.Units.ETUnit.LENGTH_LARGE_UNIT) || (dataUnit == Core.Units.ETUnit.LENGTH_SMALL_UNIT))
                    {
                        mPlottingMethods.Add(dataUnit, SGraphPlottingMethod.Line);
                    }
                    else
                    {
                        mPlottingMethods.Add(dataUnit, SGraphPlottingMethod.PointsPlusLine);
                    }
                }
            }
        }

        /// <summary>
        /// An empty sequence clears the point labels, but the color is stored either way; the
        /// sequence is enumerated twice, once to count and once to copy.
        /// </summary>
        public void SetDataPointAnnotations(IEnumerable<Tuple<double, double, string>> annotations, Color color)
        {
            int count = annotations.Count();
            if (count > 0)
            {
                m_PointAnnotations = new Tuple<double, double, string>[count];

                int index = 0;
                foreach (var annotation in annotations)
                {
                    m_PointAnnotations[index] = annotation;
                    index += 1;
                }
            }
            else
            {
                m_PointAnnotations = null;
            }
            
            mPointAnnotationColor = color;
        }
        
        /// <summary>
        /// Set X annotations...
        /// </summary>
        protected bool SetXAnnotations(int iAnnotation, double xValue, string annotation)
        {
            // Annotation indices are 1-based: index 1 is stored in slot 0, and 0 or anything above
            // the count set in SetupGraphCounts is rejected.
            if (iAnnotation < 1 || iAnnotation > m_nXAnnotations)
                return false;
            if (iAnnotation >= MAX_X_ANNOTATION_COUNT)
                return false;

            m_pXAnnotations[iAnnotation - 1] = annotation;
            m_pXAnnotationLocations[iAnnotation - 1] = xValue;

            return true;
        }

        /// <summary>
        /// Sets the graph's title.  Main title is on top, subtitle is under
        /// </summary>
        protected void SetTitles(string mainTitle, string[] subTitle, int nSubTitles)
        {
            // Titles reset to "\0" first, so a null main title leaves that marker in place.
            m_pMainTitle = "\0";
            if (mainTitle != null)
                m_pMainTitle = mainTitle;

            for (int i = 0; i < 5; i++)
            {
                m_pSubTitles[i] = "\0";
            }

            // m_nSubTitles changes only when 1 to 5 subtitles are given; otherwise the old count
            // is kept while the slots hold "\0".
            if (subTitle != null && nSubTitles > 0 && nSubTitles <= 5)
            {
                m_nSubTitles = nSubTitles;
                for (int i = 0; i < nSubTitles; i++)
                {
                    m_pSubTitles[i] = subTitle[i];
                }
            }
        }

        /// <summary>
        /// Builds the per-user path of the saved control settings, creating the folder if needed.
        /// </summary>
        private String SettingsFile()
        {
            DirectoryInfo di = DataFolders.GetUserFolder("PlotSettings");
            if (!di.Exists)
                di.Create();

            string path = DataFolders.GetUserFolder("PlotSettings").FullName;

            // The name joins the full type name, the plot style and the subgraph count with no
            // separator; type A.B with style S and 3 subgraphs gives "A.BS3".
            string fileName = string.Format("{0}{1}{2}", GetType().ToString(), PlotStyle, m_nSubGraphs);
            return path + "\\" + fileName;
        }

        /// <summary>
        /// The styles file has one fixed name, so every plot type and subgraph count shares one
        /// plotting-method map.
        /// </summary>
        private String StylesFile()
        {
            DirectoryInfo di = DataFolders.GetUserFolder("PlotSettings");
            if (!di.Exists)
                di.Create();

            return DataFolders.GetUserFolder("PlotSettings").FullName + "\\Styles";
        }

        /// <summary>
        /// Deletes every file in the settings folder, which covers all plot types and the shared
        /// styles file.
        /// </summary>
        public static void ClearSettingsFiles()
        {
            DirectoryInfo di = DataFolders.GetUserFolder("PlotSettings");
            if (!di.Exists)
                return;
            foreach (FileInfo fi in di.GetFiles())
            {
                fi.Delete();
            }
        }

        /// <summary>
        /// Captures each axis's current plotting method by unit, then saves the control object; the
        /// styles file is written only when that save reports success.
        /// </summary>
        private bool SaveCurrentSettings()
        {
            int result = 0;

            try
            {
                // When axes share a unit, the last axis with that unit decides its stored method.
                for (int iGraph = 0; iGraph < m_nSubGraphs; iGraph++)
                {
                    Pesgo1.PeGrid.WorkingAxis = iGraph;
                    Core.Units.ETUnit units = m_pDataUnits[iGraph];
                    // Remove the old entry so we can add the new one
                    if (mPlottingMethods.Any(m => m.Key == units))
                    {
                        mPlottingMethods.Remove(units);
                    }

                    mPlottingMethods.Add(units, Pesgo1.PePlot.Method);
                }
                
                String fn = SettingsFile();
                // A nonzero result from the save is treated as success and is what this method
                // returns.
                result = Pesgo1.PeFunction.SaveObjectToFile(fn);

                if (result != 0)
                {
                    fn = StylesFile();
                    // Format: a version byte 0, a count byte, then one key byte and one value byte
                    // for each unit's method.
                    FileStream fs = new FileStream(fn, FileMode.Create);
                    fs.WriteByte(0); // Preferences file version number
                    // Each count, unit and method is cast to a single byte.
                    fs.WriteByte((byte)mPlottingMethods.Count);
                    foreach (KeyValuePair<Core.Units.ETUnit, SGraphPlottingMethod> k in mPlottingMethods)
                    {
                        fs.WriteByte((byte)k.Key);
                        fs.WriteByte((byte)k.Value);
                    }
                    fs.Close();
                }
            }
            catch (Exception e)
            {
                CrashHandler.SilentCrashReport("PlotBase, Save settings failed: ", e);
            }

            return result != 0;
        }

        /// <summary>
        /// Returns true only when the control settings file loads; otherwise it resets the cached
        /// options and applies DefaultSetup.
        /// </summary>
        protected bool LoadCurrentSettings()
        {
            try
            {
                String fileName = SettingsFile();
                int result = Pesgo1.PeFunction.LoadObjectFromFile(fileName);

                if (result != 0)
                {
                    // The cached options follow whatever the loaded file set, so later rebuilds
                    // keep them.
                    mAnnotations = Pesgo1.PeAnnotation.Show;
                    mDataPoints = Pesgo1.PePlot.MarkDataPoints;
                    mGridLines = Pesgo1.PeGrid.Style;
                    mShadows = Pesgo1.PePlot.DataShadows;

                    // Load data plotting Method
                    fileName = StylesFile();

                    if (File.Exists(fileName))
                    {
                        FileStream fs = new FileStream(fileName, FileMode.Open);
                        // The version byte is read and ignored.
                        fs.ReadByte();
                        // ReadByte returns -1 at end of file, so an empty or truncated file leaves
                        // the current map unchanged.
                        int count = fs.ReadByte();
                        if (count > 0)
                        {
                            mPlottingMethods.Clear();
                            for (int i = 0; i < count; ++i)
                            {
                                Core.Units.ETUnit key = (Core.Units.ETUnit)fs.ReadByte();
                                SGraphPlottingMethod value = (SGraphPlottingMethod)fs.ReadByte();
                                mPlottingMethods.Add(key, value);
                            }
                        }
                        fs.Close();
                    }

                    return true;
                }
                else
                {
                    // No saved settings: the options return to the defaults before DefaultSetup
                    // applies them.
                    mAnnotations = false;
                    mDataPoints = false;
                    mGridLines = GridStyle.Thin;
                    mShadows = DataShadows.None;

                    DefaultSetup();
                }
            }
            catch (Exception e)
            {
                CrashHandler.SilentCrashReport("PlotBase, Load settings failed: ", e);
            }

            return false;
        }

        private void ShowGraph()
        {
            Pesgo1.Visibility = Visibility.Visible;
        }

        private void HideGraph()
        {
            Pesgo1.Visibility = Visibility.Hidden;
        }

        private void PutLegendOnBottom()
        {
            Pesgo1.PeLegend.Location = LegendLocation.Bottom;
        }

        private void SetBlackBackground()
        {
            m_BackgroundColor = Color.FromScRgb(128, 0, 0, 0);
            m_TextColor = Color.FromScRgb(128, 255, 255, 255);
        }

        /// <summary>
        /// The repaint is queued at ContextIdle priority, so it runs after pending layout and
        /// rendering work.
        /// </summary>
        void Pesgo1_Loaded(object sender, RoutedEventArgs e)
        {
            if (IsVisible)
            {
                Dispatcher.BeginInvoke(new Action(() => Pesgo1.Invalidate()), DispatcherPriority.ContextIdle);
            }
        }
        
        private void Pesgo1_PeZoomIn(object sender, EventArgs e)
        {

        }        
      
        void Pesgo1_PeCursorMoved(object sender, EventArgs e)
        {
        }

        void Pesgo1_PeDataHotSpot(object sender, DataHotSpotEventArgs e)
        {

        }

        void Pesgo1_PeCustomMenu(object sender, CustomMenuEventArgs e)
        {
            
        }

        void Pesgo1_PeCustomGridNumber(object sender, CustomGridNumberEventArgs e)
        {

        }

        void Pesgo1_MouseUp(object sender, MouseButtonEventArgs e)
        {
            
        }

        /// <summary>
        /// Updates annotations depending on where the cursor mouse is.  white just reads out points
        /// </summary>
        public virtual void Pesgo1_MouseMove(object sender, MouseEventArgs e)
        {
            // Reads the last mouse position from the control, asks for the hot spot there, and
            // shows or clears the readout in the reserved annotation slot.
            int cx, cy;
            Point mousePoint = Pesgo1.PeUserInterface.Cursor.LastMouseMove;
            cx = (int) mousePoint.X;
            cy = (int) mousePoint.Y;
            String sHotSpot = "";

            Pesgo1.PeFunction.GetHotSpot(cx, cy);
            HotSpotData hotSpot = Pesgo1.PeFunction.GetHotSpotData();
            
            if (hotSpot.Type == HotSpotType.DataPoint) // near data
            {
                m_bHaveAnnotation = false;
                // Data1 is the subset index and Data2 the point index; indices past the loaded
                // data are ignored.
                if (hotSpot.Data1 >= m_nSubGraphs)
                    return; // too bad...

                if (hotSpot.Data2 >= (m_bMaxMinPlot ? 2 * m_nPointCount : m_nPointCount))
                    return;

                bool bSecondHalf = m_bMaxMinPlot && hotSpot.Data2 >= m_nPointCount;
                float fYdata = (float)m_pDataArray[hotSpot.Data1][bSecondHalf ? 3 * m_nPointCount - hotSpot.Data2 - 1 : hotSpot.Data2];
                // In the second half of a max/min plot Data2 reaches past n and x and y are stored
                // reversed, so the same reversed indices used when the plot was loaded are applied
                // here.
                float fXdata = (float)m_pXArray[bSecondHalf ? 2 * m_nPointCount - hotSpot.Data2 - 1 : hotSpot.Data2];

                // Values at or beyond BIG produce no readout.
                if (Math.Abs(fYdata) >= BIG)
                    return;

                if (Math.Abs(fXdata) >= BIG)
                    return;

                string sYVal = IXRARIX.Core.Units.Support.DisplayPrecision.Nice(fYdata);
                string sXVal = IXRARIX.Core.Units.Support.DisplayPrecision.Nice(fXdata);
                // The text reads "y @ x", using the same number formatting as the value
                // annotations.
                sHotSpot = String.Format("{0} @ {1}", sYVal, sXVal);
                double tmp;
                tmp = fXdata;
                m_AnnotationXvalue = fXdata;
                Pesgo1.PeAnnotation.Graph.X[m_nGraphAnnotations] = tmp;

                //Y location
                tmp = fYdata;
                // The readout is raised by 10% of the subgraph's range, unless that passes 90% of
                // its max; with range 10 and max 10, y = 9 would go to 10 > 9, so it is placed at
                // 8 instead.
                tmp += m_pDataRange[hotSpot.Data1] * 0.1;
                if (tmp > m_pDataMax[hotSpot.Data1] * 0.9)
                {
                    tmp = fYdata;
                    tmp -= m_pDataRange[hotSpot.Data1] * 0.1;
                }

                m_AnnotationYvalue = tmp;
                Pesgo1.PeAnnotation.Graph.Axis[m_nGraphAnnotations] = hotSpot.Data1;
                Pesgo1.PeAnnotation.Graph.Y[m_nGraphAnnotations] = tmp;
                Pesgo1.PeAnnotation.Graph.Type[m_nGraphAnnotations] = 0; //legend entry
                Pesgo1.PeAnnotation.Graph.Text[m_nGraphAnnotations] = sHotSpot;
                m_bHaveAnnotation = true;
                Pesgo1.Invalidate();
            }
            else // Not near any data.  Clear past hotspot annotation
            {
                // Only a readout that was showing is cleared, so moving over empty chart area does
                // not force a redraw each time.
                if (m_bHaveAnnotation) // If there was past a hotspot annotation, clear it
                {
                    Pesgo1.PeAnnotation.Graph.Type[m_nGraphAnnotations] = 0; //legend entry
                    Pesgo1.PeAnnotation.Graph.Text[m_nGraphAnnotations] = "";
                    Pesgo1.PeFunction.ReinitializeResetImage();
                    Pesgo1.Invalidate();
                    m_bHaveAnnotation = false;
                }
            }
        }


        private void Pesgo1_PeTableAnnotation(object sender, TableAnnotationEventArgs e)
        {

        }


        /// <summary>
        /// Hands the control to a caller-supplied print or preview routine.
        /// </summary>
        protected void PrintPreview(Action<UserControl, bool> DoIt, bool justPrint)
        {
            DoIt(this, justPrint);
        }

        public void Print()
        {
            // Calls the virtual PrintPreview, which does nothing unless a derived plot overrides
            // it.
            PrintPreview(true);
        }

        #region Bindable properties

        /// <summary>
        /// Gets or sets a value indicating whether annotations are shown on the plots
        /// </summary>
        public bool Annotations
        {
            // The getter reads the live control; the setter also caches the value so DefaultSetup
            // and later rebuilds keep it.
            get { return Pesgo1.PeAnnotation.Show; }
            set {
                if (Pesgo1.PeAnnotation.Show != value)
                {
                    mAnnotations = value;

                    //need to set this at time of setup graph, and ALSO give the graph a chance to refresh itself
                    Pesgo1.PeAnnotation.Show = mAnnotations;
                    Pesgo1.Invalidate();
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether datapoints are shown on the plots
        /// </summary>
        public bool DataPoints
        {
            // Reads and writes the live control in the same way, caching the value for rebuilds.
            get { return Pesgo1.PePlot.MarkDataPoints; }
            set {
                if(Pesgo1.PePlot.MarkDataPoints != value)
                {
                    mDataPoints = value;

                    //need to set this at time of setup graph, and ALSO give the graph a chance to refresh itself
                    Pesgo1.PePlot.MarkDataPoints = mDataPoints;
                    Pesgo1.Invalidate();
                }
            }
        }

        /// <summary>
        /// Gets or sets the styling for the gridlines on the plots
        /// </summary>
        public GridStyle GridLines
        {
            // Same pattern for the grid style; an unchanged value causes no repaint.
            get { return Pesgo1.PeGrid.Style; }
            set {
                if(Pesgo1.PeGrid.Style != value)
                {
                    mGridLines = value;

                    //need to set this at time of setup graph, and ALSO give the graph a chance to refresh itself
                    Pesgo1.PeGrid.Style = mGridLines;
                    Pesgo1.Invalidate();
                }
            }
        }

        /// <summary>
        /// Gets or sets the styling for the datapoint shadows
        /// </summary>
        public DataShadows Shadows
        {
            // Same pattern for data shadows.
            get { return Pesgo1.PePlot.DataShadows; }
            set {
                if (Pesgo1.PePlot.DataShadows != value)
                {
                    mShadows = value;

                    //need to set this at time of setup graph, and ALSO give the graph a chance to refresh itself
                    Pesgo1.PePlot.DataShadows = mShadows;
                    Pesgo1.Invalidate();
                }
            }
        }

        #endregion

        #region IPlotBase

        /// <summary>
        /// Exposes the control's WPF visibility through the interface.
        /// </summary>
        bool IPlotBase.IsVisible
        {
            get
            {
                return IsVisible;
            }
        }

        #endregion IPlotBase
    }
}
