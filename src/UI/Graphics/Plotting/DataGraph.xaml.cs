/*
 * Draws up to three Y series against one shared X array in the Pesgo1 chart. Each call to
 * UpdateGraph rebuilds the chart's settings and data from scratch. The first series is required
 * and fills subset 0, and the optional second and third series fill the next free subsets in
 * order, each with a fixed color and an optional legend label. Axis ranges are set by hand from
 * the data's minimum and maximum plus 5% padding. An optional dotted red line marks the largest
 * value of the first series, and the chart is redrawn at the end of the call.
 */
using IXRARIX.Core.Units;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Annotations;
using System.Windows.Controls;
using System.Windows.Media;

namespace IXRARIX.UI.Graphics.Plotting
{
    /// <summary>
    /// Interaction logic for DataGraph.xaml
    /// </summary>
    public partial class DataGraph : UserControl
    {
        /// <summary>
        /// The chart treats this value as a missing point for both X and Y; it is set once in the
        /// constructor and passed to the chart on every UpdateGraph call.
        /// </summary>
        private double mNullValue;
        public DataGraph()
        {
            InitializeComponent();
            mNullValue = -99999;
        }
        /// <summary>
        /// gSpecY, gSpecY1 and gSpecY2 must each hold at least as many values as gSpecX, because
        /// every loop below runs over gSpecX and uses the same index in the Y arrays, while the
        /// point count comes from gSpecY. An empty X or Y array makes Max and Min throw.
        /// </summary>
        public void UpdateGraph(double[] gSpecX, double[] gSpecY, string title, string xLabel, string yLabel, bool useMaxValueLine, double[] gSpecY1 = null, double[] gSpecY2 = null ,string data1Label = null, string data2Label = null, string data3Label = null)
        {
            // Every call starts from Reset, so all the steps below must run in full, with the
            // redraw calls last.
            Pesgo1.PeFunction.Reset();
            Pesgo1.PeFunction.Reinitialize();
            Pesgo1.PeConfigure.PrepareImages = true;
            Pesgo1.PeConfigure.ImageAdjustTop = 100;
            Pesgo1.PeConfigure.ImageAdjustBottom = 100;
            Pesgo1.PeConfigure.ImageAdjustLeft = 100;
            Pesgo1.PeConfigure.ImageAdjustRight = 100;
            // One subset for gSpecY plus one for each optional series present, giving 1, 2 or 3.
            int cnt = 1;
            if (gSpecY1 != null)
                cnt++;
            if (gSpecY2 != null)
                cnt++;
            Pesgo1.PeData.Subsets = cnt;   // Number of lines on the graph
            Pesgo1.PeData.Points = gSpecY.Count();   // Number of points on graph

            // fonts
            Pesgo1.PeFont.FontSize = Gigasoft.ProEssentials.Enums.FontSize.Large;

            // grid control
            Pesgo1.PeGrid.InFront = false;
            Pesgo1.PeGrid.LineControl = Gigasoft.ProEssentials.Enums.GridLineControl.Both;
            Pesgo1.PeGrid.Style = Gigasoft.ProEssentials.Enums.GridStyle.Thin;

            // Annotation setup
            Pesgo1.PeAnnotation.Show = true;
            Pesgo1.PeAnnotation.Graph.Moveable = true;
            Pesgo1.PeFont.GraphAnnotationTextSize = 100;     // Size of annotation text

            // null data handling
            Pesgo1.PeData.NullDataValue = mNullValue;
            Pesgo1.PeData.NullDataValueX = mNullValue;
            Pesgo1.PeUserInterface.Menu.AnnotationControl = true;

            if (useMaxValueLine)
            {
                // The search starts at 0, so the line marks the largest value above zero and stays
                // at 0 if every value is 0 or less. Only gSpecY is scanned, not the optional
                // series.
                double yVal = 0;
                for (int x = 0; x < gSpecY.Count(); x++)
                {
                    if (gSpecY[x] > yVal)
                    {
                        yVal = gSpecY[x];
                    }
                }
                Pesgo1.PeAnnotation.Line.YAxis[0] = yVal;
                Pesgo1.PeAnnotation.Line.YAxisType[0] = Gigasoft.ProEssentials.Enums.LineAnnotationType.Dot;
                Pesgo1.PeAnnotation.Line.YAxisColor[0] = Colors.Red;
            }

            double maxX;
            double minX;
            double maxY;
            double minY;
            maxX = gSpecX.Max();
            minX = gSpecX.Min();
            maxY = gSpecY.Max();
            minY = gSpecY.Min();

            // Set Data
            float tmpx;
            float tmpy;
            // Values are stored as float, so each is rounded to single precision before plotting.
            for (int x = 0; x < gSpecX.Count(); x++)
            {
                tmpx = (float)gSpecX[x];
                Pesgo1.PeData.X[0, x] = tmpx;
                tmpy = (float)gSpecY[x];
                Pesgo1.PeData.Y[0, x] = tmpy;
            }
            int iSubset = 0;
            // Subsets are filled in order. gSpecY1 takes subset 1 when present, and gSpecY2 takes
            // the next index, which is 1 if gSpecY1 is null and 2 otherwise. Both series reuse
            // gSpecX as their X values.
            if (gSpecY1 != null)
            {
                maxY = Math.Max(maxY, gSpecY1.Max());
                minY = Math.Min(minY, gSpecY1.Min());

                iSubset++;
                for (int x = 0; x < gSpecX.Count(); x++)
                {
                    tmpx = (float)gSpecX[x];
                    Pesgo1.PeData.X[iSubset, x] = tmpx;
                    tmpy = (float)gSpecY1[x];
                    Pesgo1.PeData.Y[iSubset, x] = tmpy;
                }
            }
            if (gSpecY2 != null)
            {
                maxY = Math.Max(maxY, gSpecY2.Max());
                minY = Math.Min(minY, gSpecY2.Min());

                iSubset++;
                for (int x = 0; x < gSpecX.Count(); x++)
                {
                    tmpx = (float)gSpecX[x];
                    Pesgo1.PeData.X[iSubset, x] = tmpx;
                    tmpy = (float)gSpecY2[x];
                    Pesgo1.PeData.Y[iSubset, x] = tmpy;
                }
            }
            // Manual min and max on both axes replace the chart's own scaling with the padded
            // range computed below.
            Pesgo1.PeGrid.Configure.YAxisScaleControl = Gigasoft.ProEssentials.Enums.ScaleControl.PerGraphComplete;
            Pesgo1.PeGrid.Configure.XAxisScaleControl = Gigasoft.ProEssentials.Enums.ScaleControl.PerGraphComplete;
            Pesgo1.PeGrid.Configure.ManualScaleControlX = Gigasoft.ProEssentials.Enums.ManualScaleControl.MinMax;
            Pesgo1.PeGrid.Configure.ManualScaleControlY = Gigasoft.ProEssentials.Enums.ManualScaleControl.MinMax;

            double dx = maxX - minX;
            // Padding is one twentieth of each span. For example, X from 0 to 100 gives dx = 100
            // and an axis from -5 to 105. If all values are equal the span is 0 and no padding is
            // added.
            double dy = maxY - minY;

            Pesgo1.PeGrid.Configure.ManualMinX = minX-(dx/20); // 5% extra left of lowest value
            Pesgo1.PeGrid.Configure.ManualMaxX = maxX+(dx/20); // 5% extra right of highest value
            Pesgo1.PeGrid.Configure.ManualMinY = minY-(dy/20); // 5% extra below lowest value
            Pesgo1.PeGrid.Configure.ManualMaxY = maxY+(dy/20); // 5% extra above highest value

            //Iterate through the Data sets and set Labels and Colors for each
            //labels
            if (data1Label != null)
            {
                Pesgo1.PeString.SubsetLabels[0] = data1Label;
            }
            // cnt is at least 1, so subset 0 is styled blue on every call; subsets 1 and 2 become
            // red and green only when that many series were passed.
            if (cnt > 0)
            {
                Color lineColor = Color.FromRgb(0, 0, 0xFF);
                Pesgo1.PeColor.SubsetColors[0] = lineColor;
                Pesgo1.PeLegend.SubsetLineTypes[0] = Gigasoft.ProEssentials.Enums.LineType.MediumSolid;
                Pesgo1.PeLegend.SubsetPointTypes[0] = Gigasoft.ProEssentials.Enums.PointType.DotSolid;
            }
            if (data2Label != null)
            {
                Pesgo1.PeString.SubsetLabels[1] = data2Label;
            }
            if (cnt > 1)
            {
                Color lineColor = Color.FromRgb(0xFF, 0x00, 0x00);
                Pesgo1.PeColor.SubsetColors[1] = lineColor;
                Pesgo1.PeLegend.SubsetLineTypes[1] = Gigasoft.ProEssentials.Enums.LineType.MediumSolid;
                Pesgo1.PeLegend.SubsetPointTypes[1] = Gigasoft.ProEssentials.Enums.PointType.DotSolid;
            }
            if (data3Label != null)
            {
                Pesgo1.PeString.SubsetLabels[2] = data3Label;
            }
            if (cnt > 2)
            {
                Color lineColor = Color.FromRgb(0x00, 0xFF, 0x00);
                Pesgo1.PeColor.SubsetColors[2] = lineColor;
                Pesgo1.PeLegend.SubsetLineTypes[2] = Gigasoft.ProEssentials.Enums.LineType.MediumSolid;
                Pesgo1.PeLegend.SubsetPointTypes[2] = Gigasoft.ProEssentials.Enums.PointType.DotSolid;
            }
            Pesgo1.PePlot.DataShadows = Gigasoft.ProEssentials.Enums.DataShadows.ThreeDimensional;
            Pesgo1.PeString.MainTitle = title;
            Pesgo1.PeString.SubTitle = "";
            Pesgo1.PeString.YAxisLabel = yLabel;
            Pesgo1.PeString.XAxisLabel = xLabel;
            Pesgo1.PeUserInterface.Allow.FocalRect = false;
            Pesgo1.PeUserInterface.Allow.Popup = false;
            Pesgo1.PeUserInterface.Allow.Customization = false;
            // rendering control
            Pesgo1.PeFunction.Image.DpiX = 600;
            Pesgo1.PeFunction.Image.DpiY = 600;
            Pesgo1.PeConfigure.RenderEngine = Gigasoft.ProEssentials.Enums.RenderEngine.MetaFileCache;

            // Applies all the settings and data above and rebuilds the image, then asks WPF to
            // repaint and re-measure the control.
            Pesgo1.PeFunction.ReinitializeResetImage();
            Pesgo1.Invalidate();
            Pesgo1.UpdateLayout();
        }
        private void Pesgo1_Loaded(object sender, RoutedEventArgs e)
        {

        }
    }
}
