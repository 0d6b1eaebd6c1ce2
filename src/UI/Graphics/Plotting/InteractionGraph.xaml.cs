/*
 * Plots one curve of force against moment in the Pesgo1 chart, converting raw values with the unit
 * factors for moment (X) and force (Y). Graph annotations are overlaid for extra marker points, a
 * balance point and a zero-strain point. All annotations share one index sequence: markers take
 * indices 0 to n-1, the balance point takes n, and the zero-strain group takes the four indices
 * n+2 to n+5. Axis maxima are set by hand to 10% above the largest scaled value, the minima are
 * left to the chart, and the chart is redrawn at the end of UpdateGraph.
 */
using IXRARIX.Core.Units;
using IXRARIX.Core.Utility;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;

namespace IXRARIX.UI.Graphics.Plotting
{
    /// <summary>
    /// Interaction logic for InteractionGraph.xaml
    /// </summary>
    public partial class InteractionGraph : UserControl
    {
        public InteractionGraph()
        {
            InitializeComponent();
        }

        /// <summary>
        /// gSpecY must hold at least as many values as gSpecX, which drives the data loop, and
        /// xPoints and yPoints must be non-null. iBalance and iZeroStrain index into gSpecX and
        /// gSpecY, and an index outside that range skips its annotation.
        /// </summary>
        public void UpdateGraph(double[] gSpecX, double[] gSpecY, string title, string xLabel, string yLabel, double[] yPoints, double[] xPoints, int iBalance, int iZeroStrain)
        {
            // Every call starts from Reset, so all settings and annotations below are rebuilt on
            // each update.
            Pesgo1.PeFunction.Reset();
            Pesgo1.PeFunction.Reinitialize();
            Pesgo1.PeConfigure.PrepareImages = true;
            int cnt = 1;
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
            Pesgo1.PeUserInterface.Menu.AnnotationControl = true;

            // Plotted data, markers and axis maxima are all multiplied by these factors, whereas
            // annotation text is formatted from the raw values by Unit.show.
            float fScale = (float)Unit.unitFactor(ETUnit.FORCE_UNIT);
            float fScaleM = (float)Unit.unitFactor(ETUnit.MOMENT_UNIT);

            // The axis maxima cover both the curve and the marker points, in display units.
            double maxX = Math.Max(gSpecX.Max(), xPoints.MaxOrZero()) * fScaleM;
            double maxY = Math.Max(gSpecY.Max(), yPoints.MaxOrZero()) * fScale;

            // Set Data
            float tmpx;
            float tmpy;
            for (int x = 0; x < gSpecX.Count(); x++)
            {
                // Each X is shifted by 0.00001 before scaling, so a plotted X differs slightly
                // from the raw value. The sum is a float, so values are rounded to single
                // precision.
                tmpx = (float)gSpecX[x] + 0.00001f;
                Pesgo1.PeData.X[0, x] = tmpx * fScaleM;
                tmpy = (float)gSpecY[x];
                Pesgo1.PeData.Y[0, x] = tmpy * fScale;
            }

            Pesgo1.PeColor.Desk = System.Windows.Media.Color.FromRgb(255, 255, 255);
            Pesgo1.PeColor.GraphBackground = System.Windows.Media.Color.FromRgb(255, 255, 255);
            Pesgo1.PeColor.GraphForeground = System.Windows.Media.Color.FromRgb(0, 0, 0);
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

            Pesgo1.PeAnnotation.Graph.SizeCntl = 1;
            // i is the marker count and becomes the next free annotation index, even when the
            // marker arrays differ in length and no markers are drawn.
            int i = yPoints.Length;
            // Markers are drawn only when both arrays are non-empty and equal in length. For
            // example, 3 pairs fill annotations 0 to 2 as red symbols.
            if (yPoints.Length > 0 && xPoints.Length == yPoints.Length)
            {
                for (int x = 0; x < i; x++)
                {
                    Pesgo1.PeAnnotation.Graph.X[x] = xPoints[x] * fScaleM;
                    Pesgo1.PeAnnotation.Graph.Y[x] = yPoints[x] * fScale;
                    Pesgo1.PeAnnotation.Graph.Type[x] = 28; // point in center, font symbols. font 28 is arial
                    Pesgo1.PeAnnotation.Graph.Color[x] = Color.FromArgb(0xFF, 0xFF, 0x00, 0x00);
                    Pesgo1.PeAnnotation.Graph.InFront[x] = Gigasoft.ProEssentials.Enums.AnnotationInFront.In;
                }
            }
            // Plot balance point as blue dot with coordinate value as text
            if (iBalance >= 0 && iBalance < gSpecX.Length)
            {
                // Uses index i, right after the markers, so with 3 markers the balance point is
                // annotation 3.
                Pesgo1.PeAnnotation.Graph.X[i] = gSpecX[iBalance] * fScaleM;
                Pesgo1.PeAnnotation.Graph.Y[i] = gSpecY[iBalance] * fScale;
                Pesgo1.PeAnnotation.Graph.Type[i] = 28; // point in center, font 28 = arial
                Pesgo1.PeAnnotation.Graph.Bold[i] = false;
                // The label is built from the raw, unscaled values, formatted by Unit.show as
                // (moment, force).
                string xstr = Unit.show(ETUnit.MOMENT_UNIT, gSpecX[iBalance], ETUnitFormat.NICE_UNIT, -1, ETShowUnit.NO_UNIT);
                string ystr = Unit.show(ETUnit.FORCE_UNIT, gSpecY[iBalance], ETUnitFormat.NICE_UNIT, -1, ETShowUnit.NO_UNIT);

                Pesgo1.PeAnnotation.Graph.Text[i] = "(" + xstr + ", " + ystr + ")"; ;
                Pesgo1.PeAnnotation.Graph.InFront[i] = Gigasoft.ProEssentials.Enums.AnnotationInFront.In;
                Pesgo1.PeAnnotation.Graph.TextLocation[i] = 0;
                Pesgo1.PeAnnotation.Graph.Font[i] = "Arial";
                Pesgo1.PeAnnotation.Graph.FontSize[i] = 1;
                Pesgo1.PeAnnotation.Graph.Color[i] = Color.FromArgb(0xFF, 0x00, 0x00, 0xFF);
            }
            // Plot zero strain point as blue dot with coordinate value as text
            if (iZeroStrain >= 0 && iZeroStrain < gSpecX.Length)
            {
                // Skips one index, so with 3 markers the zero-strain group uses 5 (origin), 6
                // (point), 7 and 8 (axis lines), and index 4 is not written here.
                i++;
                i++;
                // draw a line from origin to this point
                Pesgo1.PeAnnotation.Graph.X[i] = 0;
                Pesgo1.PeAnnotation.Graph.Y[i] = 0;
                Pesgo1.PeAnnotation.Graph.Type[i] = 39;
                Pesgo1.PeAnnotation.Graph.Color[i] = Color.FromArgb(0xFF, 0x00, 0x00, 0xFF);
                Pesgo1.PeAnnotation.Graph.Text[i] = "";
                Pesgo1.PeAnnotation.Graph.Bold[i] = false;

                // annotate the interaction point
                i++;
                Pesgo1.PeAnnotation.Graph.X[i] = gSpecX[iZeroStrain] * fScaleM;
                Pesgo1.PeAnnotation.Graph.Y[i] = gSpecY[iZeroStrain] * fScale;
                Pesgo1.PeAnnotation.Graph.Type[i] = 45; // filled circle
                string xstr = Unit.show(ETUnit.MOMENT_UNIT, gSpecX[iZeroStrain], ETUnitFormat.NICE_UNIT, -1, ETShowUnit.NO_UNIT);
                string ystr = Unit.show(ETUnit.FORCE_UNIT, gSpecY[iZeroStrain], ETUnitFormat.NICE_UNIT, -1, ETShowUnit.NO_UNIT);
                Pesgo1.PeAnnotation.Graph.Text[i] = "(" + xstr + ", " + ystr + ")";
                Pesgo1.PeAnnotation.Graph.InFront[i] = Gigasoft.ProEssentials.Enums.AnnotationInFront.In;
                Pesgo1.PeAnnotation.Graph.TextLocation[i] = 0;
                Pesgo1.PeAnnotation.Graph.Font[i] = "Arial";
                Pesgo1.PeAnnotation.Graph.FontSize[i] = 1;
                Pesgo1.PeAnnotation.Graph.Color[i] = Color.FromArgb(0xFF, 0x00, 0x00, 0xFF);

                // add the 0 axis lines
                i++;

                //vertical line
                Pesgo1.PeAnnotation.Graph.X[i] = 0;
                Pesgo1.PeAnnotation.Graph.Y[i] = 0;
                Pesgo1.PeAnnotation.Graph.Type[i] = 193; // Line
                Pesgo1.PeAnnotation.Graph.Color[i] = Color.FromArgb(0x00, 0x00, 0x00, 0x00);
                Pesgo1.PeAnnotation.Graph.Text[i] = "";
                i++;
                //horizontal line
                Pesgo1.PeAnnotation.Graph.X[i] = gSpecX[iZeroStrain] * fScaleM;
                Pesgo1.PeAnnotation.Graph.Y[i] = gSpecY[iZeroStrain] * fScale;
                Pesgo1.PeAnnotation.Graph.Type[i] = 194; // Line

                Pesgo1.PeAnnotation.Graph.Color[i] = Color.FromArgb(0xFF, 0x00, 0x00, 0xFF);
                Pesgo1.PeAnnotation.Graph.Text[i] = "fs = 0";
            }
            Pesgo1.PeAnnotation.Show = true;
            // Only the maxima are manual and the chart still picks the minima. For example, a
            // largest scaled moment of 200 gives an X axis up to 220.
            Pesgo1.PeGrid.Configure.ManualScaleControlX = Gigasoft.ProEssentials.Enums.ManualScaleControl.Max;
            Pesgo1.PeGrid.Configure.ManualScaleControlY = Gigasoft.ProEssentials.Enums.ManualScaleControl.Max;

            Pesgo1.PeGrid.Configure.ManualMaxY = maxY * 1.1; // 10% extra above highest value
            Pesgo1.PeGrid.Configure.ManualMaxX = maxX * 1.1; // 10% extra right of highest value
            // Applies all settings, data and annotations and rebuilds the image before WPF is
            // asked to repaint and re-measure the control.
            Pesgo1.PeFunction.ReinitializeResetImage();
            Pesgo1.Invalidate();
            Pesgo1.UpdateLayout();
        }

        private void Pesgo1_Loaded(object sender, RoutedEventArgs e)
        {

        }
    }
}
