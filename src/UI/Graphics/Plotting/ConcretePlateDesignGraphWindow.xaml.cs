/*
 * Shows a modal window that plots concrete plate design results along a straight, axis-aligned
 * slice across a plate boundary. Display writes the caller's reinforcement direction, layer and
 * layer-display choices into the shared ConcretePlateDesignGraphFilter.Filter, then shows the
 * window. Each change from the filter inspector, the unit combo or the precision button runs
 * FilterChanged, which builds the slice line from the boundary's corner extents and the filter
 * location. It then samples the result callback at 501 points, scales the values to display units
 * and redraws up to two ProEssentials plots. Print and copy hide the controls, put the slice
 * location in the first plot's x-axis label and render the window to a bitmap.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Licensing;
using IXRARIX.Core.Units;
using IXRARIX.Core.Units.Support;
using IXRARIX.Core.Utility;
using IXRARIX.UI.Inspector;
using IXRARIX.UI.Utilities;

namespace IXRARIX.UI.Graphics.Plotting
{
    public partial class ConcretePlateDesignGraphWindow : INotifyPropertyChanged
    {
        ///<summary> Gets the list of unit system item sources. </summary>
        public List<string> UnitStyles => Unit.UnitStyleNames.ToList();
        ///<summary> Gets the tool tip text for the precision increment button. </summary>
        public string PrecisionToolTip => DisplayPrecision.PrecisionTooltip;

        /// <summary>
        /// Called after every unit or precision change so the caller can refresh its own
        /// unit-dependent display, because the unit style and precision are global settings.
        /// </summary>
        private /*s*/readonly Action mUnitChange;
        /// <summary>
        /// Only the corner points are used, to find the slice's start and end along the slice
        /// direction.
        /// </summary>
        private /*s*/readonly IPolygon3D mBoundary;
        private /*s*/readonly bool mUseMetric;
        /// <summary>
        /// Returns the design result at a plan point, or null; null samples are plotted as zero.
        /// </summary>
        private /*s*/readonly Func<IPoint3D, LocationResult> mPlateDesignResults;

        private readonly string mFilePath;
        private readonly string mEngineer;
        private readonly string mResultCase;
        /// <summary>
        /// Backs ControlsVisible; it is false only while a bitmap of the plots is being captured.
        /// </summary>
        private /*s*/bool mControlsVisible;

        #region Constructors

        /// <summary>
        /// Blocks until the window closes. wantXReinf picks X or Y reinforcement and wantTopReinf
        /// picks the top or bottom layer in the shared filter.
        /// </summary>
        public static void Display(string filePath, IPolygon3D boundary, bool wantXReinf, bool wantTopReinf, bool displayReinforcementLayer, bool useMetric, Func<IPoint3D, LocationResult> plateResult, Action unitChange)
        {
            ConcretePlateDesignGraphWindow pltWin = new ConcretePlateDesignGraphWindow(filePath, boundary, wantXReinf, wantTopReinf, displayReinforcementLayer, useMetric, plateResult, unitChange);
            pltWin.ShowDialog();
        }

        private ConcretePlateDesignGraphWindow(string filePath, IPolygon3D boundary, bool wantXReinf, bool wantTopReinf, bool displayReinforcementLayer, bool useMetric, Func<IPoint3D, LocationResult> plateDesignResults, Action unitChange)
        {
            Owner = Application.Current.MainWindow;
            mEngineer = LicenseeInformation.Engineer;
            mResultCase = "All Design Cases";

            // Shortened to 50 characters for the header display.
            mFilePath = StringHelpers.ShortenPathname(filePath, 50);

            ControlsVisible = true;
            mUnitChange = unitChange;
            mBoundary = boundary;
            mUseMetric = useMetric;
            mPlateDesignResults = plateDesignResults;

            // Both plot controls exist before the first FilterChanged call, which formats and
            // fills them.
            mPlot0 = new Gigasoft.ProEssentials.PesgoWpf();
            mPlot1 = new Gigasoft.ProEssentials.PesgoWpf();

            // The filter is set before the inspector is bound to it, so the inspector opens
            // showing the caller's choices.
            ConcretePlateDesignGraphFilter.Filter.IsXDirectionReinforcementDropdown = wantXReinf ? ConcretePlateDesignGraphFilter.REINFORCEMENT_X : ConcretePlateDesignGraphFilter.REINFORCEMENT_Y;
            ConcretePlateDesignGraphFilter.Filter.ReinforcementLayer = wantTopReinf ? ConcretePlateDesignGraphFilter.TOPLAYER : ConcretePlateDesignGraphFilter.BOTTOMLAYER;
            ConcretePlateDesignGraphFilter.Filter.DisplayReinforcementLayer = displayReinforcementLayer;

            InitializeComponent();
            DataContext = this;

            // If this raises the SelectionChanged handler, the inspector is still unassigned here;
            // UpdateUnitControls tolerates that with its null check.
            mUnitsCombo.SelectedItem = Unit.UnitStyle;

            // NotifyInspector calls FilterChanged after filter edits; the explicit call draws the
            // initial plots.
            mFilterInsp.Inspector = new NotifyInspector(ConcretePlateDesignGraphFilter.Filter, FilterChanged);
            FilterChanged();
        }

        #endregion

        #region PROPERTIES

        public string FilePath => mFilePath;
        public string Engineer => mEngineer;
        public string ResultCase => mResultCase;

        #endregion
        #region Private Methods

        /// <summary>
        /// Visibility is set first, then one result line is computed and shared by both plots, so
        /// they always show the same slice.
        /// </summary>
        private void FilterChanged()
        {
            SetPlotVisibility();

            ILine3D resultLine = GetResultLine();

            SetupPlot(mPlot0, 0, resultLine);
            SetupPlot(mPlot1, 1, resultLine);
        }

        ///<summary>Sets up the specified concrete plate design graph.</summary>
        ///<param name="plot"> The graph to be formatted. </param>
        ///<param name="plotNumber"> The plot number. </param>
        ///<param name="resultLine"> The results line along which the design values are sampled. </param>
        private void SetupPlot(Gigasoft.ProEssentials.PesgoWpf plot, int plotNumber, ILine3D resultLine)
        {
            // Filter.N is the number of plots to show; an index at or beyond N is skipped here and
            // collapsed by Visible.
            if (plotNumber >= ConcretePlateDesignGraphFilter.Filter.N) return;

            // The design result is chosen by position in PlotTypes.Values, so that collection's
            // order decides which result appears in which plot.
            var designType = ConcretePlateDesignGraphFilter.Filter.PlotTypes.Values.ElementAt(plotNumber);

            string plotTitle = GetPlotTitle(designType);
            string xAxisTitle = XAxisTitle();
            string yAxisTitle = GetPlotYAxisTitle(designType);

            PlotData plotData = GetPlotData(designType, resultLine);

            SetupPlot(plot, plotTitle, xAxisTitle, yAxisTitle, plotData.Data, plotData.XStart, plotData.XLength);
        }

        private string XAxisTitle()
        {
            // An X-direction slice runs along X, so its horizontal axis is the X coordinate;
            // otherwise it is Y.
            if (!ConcretePlateDesignGraphFilter.Filter.XDirectionSlice())
                return "Y Coordinate, " + Unit.showUnit(ETUnit.LENGTH_LARGE_UNIT);
            else
                return "X Coordinate, " + Unit.showUnit(ETUnit.LENGTH_LARGE_UNIT);
        }

        private PlotData GetPlotData(ConcretePlateDesignGraphFilter.DesignResult designType, ILine3D resultLine)
        {
            // 501 samples cover 500 equal intervals and include both ends; for example, i = 250
            // gives ratio 0.5, the midpoint of the line.
            double[] yDataPoints = new double[501];
            double dataCorrection = GetDataCorrection(designType);

            for (int i = 0; i <= 500; i++)
            {
                // Zero is kept wherever the callback returns null.
                yDataPoints[i] = 0;
                Point3D p = resultLine.PointAtRatio(i / 500d);
                var result = mPlateDesignResults(p);
                if (result != null)
                {
                    switch (designType)
                    {
                        case ConcretePlateDesignGraphFilter.DesignResult.AsRequired:
                            yDataPoints[i] = result.AsRequired * dataCorrection;
                            break;
                        case ConcretePlateDesignGraphFilter.DesignResult.ShearUnity:
                            yDataPoints[i] = result.ShearUnity * dataCorrection;
                            break;
                        // Any other design type throws here, so a new DesignResult value also
                        // needs a case in this switch.
                        default:
                            throw new ArgumentOutOfRangeException(nameof(designType), designType, null);
                    }
                }
            }

            return new PlotData(resultLine, yDataPoints);
        }

        /// <summary>
        /// Every branch returns the enum's nice name.
        /// </summary>
        private string GetPlotTitle(ConcretePlateDesignGraphFilter.DesignResult designType)
        {
            switch (designType)
            {
                case ConcretePlateDesignGraphFilter.DesignResult.AsRequired:
                    return designType.GetNiceName();
                case ConcretePlateDesignGraphFilter.DesignResult.ShearUnity:
                    return designType.GetNiceName();
                default:
                    return designType.GetNiceName();
            }
        }

        private string GetPlotYAxisTitle(ConcretePlateDesignGraphFilter.DesignResult designType)
        {
            switch (designType)
            {
                case ConcretePlateDesignGraphFilter.DesignResult.AsRequired:
                    // The per-length unit follows mUseMetric, matching the length multiplier used
                    // in GetDataCorrection.
                    return $"Steel Required/{(mUseMetric ? "meter" : "ft")} [{Unit.showUnit(ETUnit.AREA_SMALL_UNIT)}]";
                case ConcretePlateDesignGraphFilter.DesignResult.ShearUnity:
                    return "Unity";
                default:
                    return designType.GetNiceName();
            }
        }

        private double GetDataCorrection(ConcretePlateDesignGraphFilter.DesignResult designType)
        {
            switch (designType)
            {
                case ConcretePlateDesignGraphFilter.DesignResult.AsRequired:
                    // The length multiplier is 12 for imperial, or MetricUtility.ToInches(1000)
                    // for metric, matching the per ft or per meter y-axis label. The squared
                    // small-length unit factor converts the area into the displayed area unit.
                    double metersToIn = mUseMetric ? MetricUtility.ToInches(1000d) : 12;
                    return Math.Pow(Unit.unitFactor(ETUnit.LENGTH_SMALL_UNIT), 2) * metersToIn;
                case ConcretePlateDesignGraphFilter.DesignResult.ShearUnity:
                default:
                    // Shear unity is a ratio, so it is plotted unscaled.
                    return 1;
            }
        }

        private static void SetupPlot(Gigasoft.ProEssentials.PesgoWpf plot, string plotTitle, string xAxisTitle, string yAxisTitle, IReadOnlyList<double> yDataPoints, double xStart, double xLength)
        {
            FormatPlot(plot);

            plot.PeString.MainTitle = plotTitle;
            plot.PeString.SubTitle = "";
            plot.PeString.YAxisLabel = yAxisTitle;
            plot.PeString.XAxisLabel = xAxisTitle;

            // One subset holds every sample. Points takes the sample count, which is 501 from
            // GetPlotData.
            plot.PeData.Subsets = 1;
            plot.PeData.Points = yDataPoints.Count;
            // -99999 marks missing data; zero samples are real values and are not gaps.
            plot.PeData.NullDataValue = -99999;
            plot.PeData.NullDataValueX = -99999;

            for (int i = 0; i < yDataPoints.Count; i++)
            {
                // Samples are spread evenly from xStart over xLength. For example, with 501 points
                // and xLength 10, i = 1 gives xStart + 0.02.
                plot.PeData.X[0, i] = (float)(xStart +  xLength * i / (yDataPoints.Count - 1));
                plot.PeData.Y[0, i] = (float)yDataPoints[i];
            }

            // The image is rebuilt after the data is loaded so that the new values are drawn.
            plot.PeFunction.ReinitializeResetImage();
            plot.Invalidate();
            plot.UpdateLayout();
        }

        #endregion

        #region Events

        #region Plots...

        private static void FormatPlot(Gigasoft.ProEssentials.PesgoWpf plot)
        {
            // The same control is reused on every filter change, so all previous settings are
            // reset before the control is configured again.
            plot.PeFunction.Reset();
            plot.PeFunction.Reinitialize();

            plot.PeConfigure.AntiAliasGraphics = true;
            plot.PeConfigure.AntiAliasText = true;

            plot.PeConfigure.BorderTypes = Gigasoft.ProEssentials.Enums.TABorder.SingleLine;

            plot.PeConfigure.ImageAdjustTop = 100;
            plot.PeConfigure.ImageAdjustBottom = 100;
            plot.PeConfigure.ImageAdjustLeft = 100;
            plot.PeConfigure.ImageAdjustRight = 100;

            plot.PeConfigure.PrepareImages = true;
            plot.PeConfigure.RenderEngine = Gigasoft.ProEssentials.Enums.RenderEngine.Hybrid;
            plot.PeConfigure.TextShadows = Gigasoft.ProEssentials.Enums.TextShadows.Shadows;

            // Scatter/Line Graph Properties
            plot.PePlot.Method = Gigasoft.ProEssentials.Enums.SGraphPlottingMethod.PointsPlusSpline;
            plot.PePlot.Show3dShadows = false;
            plot.PePlot.DataShadows = Gigasoft.ProEssentials.Enums.DataShadows.None;
            plot.PePlot.Option.LineSymbolThickness = 3;
            plot.PePlot.Option.NullDataGaps = true;
            plot.PePlot.Option.LineGapThreshold = 0;
            plot.PePlot.Option.GradientBars = 8;
            plot.PePlot.Option.LineShadows = true;

            plot.PeGrid.LineControl = Gigasoft.ProEssentials.Enums.GridLineControl.Both;
            plot.PeGrid.Style = Gigasoft.ProEssentials.Enums.GridStyle.Thin;
            plot.PeGrid.InFront = true;

            plot.PeUserInterface.Dialog.AllowSvgExport = true;

            plot.PeUserInterface.Allow.FocalRect = false;
            plot.PeUserInterface.Allow.Zooming = Gigasoft.ProEssentials.Enums.AllowZooming.HorzAndVert;
            plot.PeUserInterface.Allow.ZoomStyle = Gigasoft.ProEssentials.Enums.ZoomStyle.FramedRect;

            plot.PeUserInterface.Scrollbar.MouseDraggingX = true;
            plot.PeUserInterface.Scrollbar.MouseDraggingY = true;

            plot.PeUserInterface.HotSpot.Data = true;

            plot.PeUserInterface.Scrollbar.ScrollingHorzZoom = true;

            plot.PeUserInterface.Dialog.ExportSizeDef = Gigasoft.ProEssentials.Enums.ExportSizeDef.NoSizeOrPixel;
            plot.PeUserInterface.Dialog.ExportTypeDef = Gigasoft.ProEssentials.Enums.ExportTypeDef.Jpeg;
            plot.PeUserInterface.Dialog.ExportDestDef = Gigasoft.ProEssentials.Enums.ExportDestDef.Clipboard;
            plot.PeUserInterface.Dialog.ExportUnitXDef = "1280";
            plot.PeUserInterface.Dialog.ExportUnitYDef = "768";
            plot.PeUserInterface.Dialog.ExportImageDpi = 300;

            plot.PeFont.FontSize = Gigasoft.ProEssentials.Enums.FontSize.Large;
            plot.PeFont.MainTitle.Font = "Arial";
            plot.PeFont.SubTitle.Font = "Arial";
            plot.PeFont.Label.Font = "Arial";

            // Auto-scaling is off, so the plotted values are those already scaled by
            // GetDataCorrection.
            plot.PeData.AutoScaleData = false;
            plot.PeData.Precision = Gigasoft.ProEssentials.Enums.DataPrecision.ThreeDecimals;

            plot.PeColor.BitmapGradientMode = false;
            plot.PeColor.QuickStyle = Gigasoft.ProEssentials.Enums.QuickStyle.NoStyle;
            plot.PeColor.Desk = Colors.White;
            plot.PeColor.SubsetColors[0] = Colors.Gray;

            plot.PeColor.PointBorderColor = Color.FromArgb(100, 0, 0, 0);

            plot.PeSpecial.DpiX = 600;
            plot.PeSpecial.DpiY = 600;
            plot.PeFunction.ReinitializeResetImage();
        }

        #endregion

        #region Unit Handling

        private void AdjustPrecisionClick(object sender, RoutedEventArgs e)
        {
            // Precision is a global setting, so the plots, the inspector and the caller are all
            // refreshed afterwards.
            UIUtilities.IncrementDecimals();
            UpdateUnitControls();
        }

        private void mUnitsCombo_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            System.Windows.Controls.ComboBox unitCombox = sender as System.Windows.Controls.ComboBox;
            if (unitCombox != null)
            {
                // The unit style is global, so UpdateUnitControls also notifies the caller through
                // mUnitChange.
                Unit.UnitStyle = (string)unitCombox.SelectedItem;
                UpdateUnitControls();
            }
        }

        private void UpdateUnitControls()
        {
            // Redraws the plots in the new units, refreshes the inspector's displayed values, then
            // notifies the caller.
            FilterChanged();
            if (mFilterInsp.Inspector != null)
                mFilterInsp.Inspector.Refresh();
            mUnitChange();
        }
#endregion

        #region PrintPreview/Copy

        private void OnPrintClick(object sender, RoutedEventArgs e)
        {
            var bitmap = GetPlotAreaBitmap();
            new PrintPreview().ShowPreview(bitmap, true);
        }

        private void CopyClick(object sender, RoutedEventArgs e)
        {
            try
            {
                Clipboard.Clear();
                Clipboard.SetImage(GetPlotAreaBitmap());
                // Any exception from the clipboard calls is reported as a warning instead of being
                // rethrown.
                MessageBoxLink.ShowInfo("The plots have been copied to the clipboard.", Product.Information.Name);
            }
            catch
            {
                MessageBoxLink.ShowWarning("Unable to access the clipboard.", Product.Information.Name);
            }
        }

        private System.Windows.Media.Imaging.RenderTargetBitmap GetPlotAreaBitmap()
        {
            // The controls are hidden only for the capture and are restored before returning;
            // hiding them also puts the slice location into the first plot's x-axis label.
            SetItemVis(false);

            // The width excludes the grid's left and right margins and the height excludes its top
            // margin. Rendering starts at the window's origin at 96 dpi, so anything beyond this
            // size is cropped.
            int width = (int) (ActualWidth - mGrid.Margin.Right - mGrid.Margin.Left);
            int height = (int) (mGrid.ActualHeight - mGrid.Margin.Top); 
            var bitmap = new System.Windows.Media.Imaging.RenderTargetBitmap(width, height, 96, 96, PixelFormats.Pbgra32);
            bitmap.Render(this);

            SetItemVis(true);
            return bitmap;
        }

        private void SetItemVis(bool controlsVisible)
        {
            ControlsVisible = controlsVisible;
            // The change notification lets bindings on ControlsVisible update. UpdateLayout then
            // applies it before the window is rendered.
            OnPropertyChanged("ControlsVisible");

            SetSubtitles(controlsVisible);
            UpdateLayout();
        }

        private void SetSubtitles(bool controlsVisible)
        {
            string xAxisTitle = XAxisTitle();
            // When the controls are hidden, the slice location is added to the label in large
            // length units; when they are shown, the plain title is restored.
            string location = controlsVisible
                ? ""
                : " (@ " + ConcretePlateDesignGraphFilter.Filter.DisplayName("Location") + " = "
                  + Unit.show(ETUnit.LENGTH_LARGE_UNIT, ConcretePlateDesignGraphFilter.Filter.Location, ETUnitFormat.NICE_UNIT, -1, ETShowUnit.SHOW_UNIT) + ")";
            // Only the first plot's label carries the location.
            mPlot0.PeString.XAxisLabel = xAxisTitle + location;
            mPlot0.PeFunction.ReinitializeResetImage();
            mPlot0.Invalidate();
        }

        public bool ControlsVisible
        {
            get
            {
                return mControlsVisible;
            }

            // Private, because changes are made and announced only through SetItemVis.
            private set
            {
                mControlsVisible = value;
            }
        }

        #endregion

        #endregion
        #region Plot Visibility

        private void SetPlotVisibility()
        {
            mPlot0.Visibility = Visible(0);
            mPlot1.Visibility = Visible(1);
        }

        internal static Visibility Visible(int i)
        {
            // Plot i is shown only when i is less than Filter.N.
            return i < ConcretePlateDesignGraphFilter.Filter.N ? Visibility.Visible : Visibility.Collapsed;
        }

        #endregion
        #region Property Handling

        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        #region Nested type: LocationResult

        /// <summary>
        /// The value pair the results callback returns for one point: required steel and shear
        /// unity, both in the callback's own units.
        /// </summary>
        public class LocationResult
        {
            public LocationResult(double asRequired, double shearUnity)
            {
                AsRequired = asRequired;
                ShearUnity = shearUnity;
            }

            public double AsRequired { get; }
            public double ShearUnity { get; }
        }

        #endregion

        #region Nested type: PlotData

        /// <summary>
        /// Holds the samples together with the horizontal-axis start and span, both converted to
        /// the large length unit.
        /// </summary>
        private class PlotData
        {
            public PlotData(ILine3D resultLine, IReadOnlyList<double> data)
            {
                XStart = GetXStart(resultLine);
                XLength = GetXLength(resultLine);
                Data = data;
            }

            private static double GetXStart(ILine3D resultLine)
            {
                // A line with equal start and end Y is an X slice, so the axis starts at its X;
                // otherwise the axis starts at its Y.
                return DoubleUtility.Equals(resultLine.StartPoint.Y, resultLine.EndPoint.Y)
                    ? resultLine.StartPoint.X * Unit.unitFactor(ETUnit.LENGTH_LARGE_UNIT)
                    : resultLine.StartPoint.Y * Unit.unitFactor(ETUnit.LENGTH_LARGE_UNIT);
            }

            private static double GetXLength(ILine3D resultLine)
            {
                // The result line is axis-aligned, so its length equals its span along the plotted
                // axis.
                return resultLine.Length * Unit.unitFactor(ETUnit.LENGTH_LARGE_UNIT);
            }

            public double XStart { get; }
            public double XLength { get; }
            public IReadOnlyList<double> Data { get; }
        }
        
        #endregion

        #region Original code

        #region Filter/Results Search

        /// <summary>
        /// For an X slice, the line runs from the minimum-X corner to the maximum-X corner at Y =
        /// Filter.Location. For example, corners (0,0), (10,0), (10,6) and (0,6) with Location 3
        /// give the line from (0,3) to (10,3). For a non-rectangular boundary the line spans the
        /// full extent, and any point where the callback returns null plots as zero.
        /// </summary>
        private ILine3D GetResultLine()
        {
            bool isXSlice = ConcretePlateDesignGraphFilter.Filter.XDirectionSlice();
            var xBoundaryLeft = MoreLinq.MinBy(mBoundary.CornerPoints, p => isXSlice ? p.X : p.Y);
            var xBoundaryRight = MoreLinq.MaxBy(mBoundary.CornerPoints, p => isXSlice ? p.X : p.Y);
            var pStart = new IXRARIX.Core.Geometry.Point3D(isXSlice ? xBoundaryLeft.X : ConcretePlateDesignGraphFilter.Filter.Location,
                                                       isXSlice ? ConcretePlateDesignGraphFilter.Filter.Location : xBoundaryLeft.Y);
            var pEnd = new IXRARIX.Core.Geometry.Point3D(isXSlice ? xBoundaryRight.X : ConcretePlateDesignGraphFilter.Filter.Location,
                                                     isXSlice ? ConcretePlateDesignGraphFilter.Filter.Location : xBoundaryRight.Y);
            return new Line3D(pStart, pEnd);
        }
        #endregion
        #endregion
    }
}
