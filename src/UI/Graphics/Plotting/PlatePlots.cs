/*
 * Shows one data series as a line chart in a window, with a header of coordinate name, result
 * case, project title and engineer. The constructor stores the x-axis span and fonts, fills the
 * header, and calls SetupPlot, which styles the chart through FormatPlot and then loads the
 * points. Once the window has its final size, Window_Loaded applies the title font and shortens
 * any header text that is too wide. The print button hands the window to a caller-supplied preview
 * callback, and the copy button puts a bitmap of the window on the clipboard.
 */
using Gigasoft.ProEssentials;
using Gigasoft.ProEssentials.Enums;
using IXRARIX.Data.Preferences;
using IXRARIX.UI.Utilities;
using Microsoft.Win32;
using System;
using System.Drawing.Printing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace IXRARIX.UI.Graphics.Plotting
{
    public partial class PlatePlots : Window
    {
        /// <summary>
        /// Length of the x-axis span; the points are spread evenly from mStartLocation to
        /// mStartLocation + mBeamLength.
        /// </summary>
        private double mBeamLength;
        private double mStartLocation;
        private Color mBackground;
        /// <summary>
        /// Supplied by the caller; the print button hands this window to it, so printing depends
        /// entirely on what the caller passes.
        /// </summary>
        private Action<Control> mPrintPreview;
        private FontPreference mTitleFont;
        private FontPreference mPlotDataFont;

        public PlatePlots(Window parent, string name, string resultCaseName, double startCoordinate,
            double xLength, string xName, string projectTitle, string engineer, double[] values,
            string unitsText, string valueName, FontPreference titleFont, FontPreference plotDataFont,
            Action<Control> thePrintPreviewCallback)
        {
            mBackground = Colors.White;
            Owner = parent;
            mPlot1 = new PesgoWpf();
            mTitleFont = titleFont;
            mPlotDataFont = plotDataFont;
            mPrintPreview = thePrintPreviewCallback;

            this.InitializeComponent();

            // Both span values must be set before SetupPlot below, because it reads them to
            // compute each point's x coordinate.
            mBeamLength = xLength;
            mStartLocation = startCoordinate;
            mCoordinateText.Text = name;
            mResultCaseText.Text = "Result Case: " + resultCaseName;
            mProjectTitle.Text = projectTitle;
            mEngineerName.Text = engineer;
            this.Background = new SolidColorBrush(mBackground);

            this.SetupPlot(mPlot1, values, xName, unitsText, valueName);
            mPlot1.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Measures the block's current text using the block's own font family, style, weight,
        /// stretch and size, so its result changes once Window_Loaded sets the font.
        /// </summary>
        private double TextWidth(TextBlock block)
        {
            FormattedText ft = new FormattedText(block.Text, 
                System.Globalization.CultureInfo.CurrentUICulture, 
                FlowDirection.LeftToRight,
                new Typeface(block.FontFamily, block.FontStyle, block.FontWeight, block.FontStretch),
                block.FontSize, Brushes.Black, 1.0);

            return ft.Width;
        }

        private FormattedText MakeFormatted(string text, string family, double size)
        {
            return new FormattedText(text, 
                System.Globalization.CultureInfo.GetCultureInfo("en-us"), FlowDirection.LeftToRight, 
                new Typeface(family), size, 
                Brushes.Black, 1.0);
        }

        private void mCloseButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Runs on Loaded because ActualWidth is only meaningful after layout. Fonts are applied
        /// first because every width check below depends on them.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            TextUtility.SetTextBlockFont(mTitleFont.FontValue, mCoordinateText);
            TextUtility.SetTextBlockFont(mTitleFont.FontValue, mResultCaseText);

            // The coordinate text and the result-case text may each take half of the width inside
            // the grid margins.
            double remainingWidth = (this.ActualWidth - this.mGrid.Margin.Left - this.mGrid.Margin.Right) / 2.0;
            if (TextWidth(mCoordinateText) > remainingWidth)
            {
                mCoordinateText.Text = mCoordinateText.Text + "...";

                // Each pass cuts the last four characters, the three-dot ellipsis plus one
                // character of text, and adds the ellipsis back, so one real character goes per
                // pass. The loop aims at 95% of the limit to leave some slack.
                while (TextWidth(mCoordinateText) > (remainingWidth * 0.95))
                {
                    if (mCoordinateText.Text.Length < 5) // remove minimum of 1 character + "..."
                        break; 
                    mCoordinateText.Text = mCoordinateText.Text.Substring(0, mCoordinateText.Text.Length - 4) + "...";
                }
            }

            if (TextWidth(mResultCaseText) > remainingWidth)
            {
                mResultCaseText.Text = mResultCaseText.Text + "...";

                while (TextWidth(mResultCaseText) > (remainingWidth * 0.95))
                {
                    if (mResultCaseText.Text.Length < 5) // remove minimum of 1 character + "..."
                        break;
                    mResultCaseText.Text = mResultCaseText.Text.Substring(0, mResultCaseText.Text.Length - 4) + "...";
                }
            }

            // The project title is allowed about two thirds of the width and the engineer name
            // about one third, trimmed the same way.
            remainingWidth = (this.ActualWidth - this.mGrid.Margin.Left - this.mGrid.Margin.Right) * 0.67;
            if (TextWidth(mProjectTitle) > remainingWidth)
            {
                mProjectTitle.Text = mProjectTitle.Text + "...";

                while (TextWidth(mProjectTitle) > (remainingWidth * 0.95))
                {
                    if (mProjectTitle.Text.Length < 5) // remove minimum of 1 character + "..."
                        break;
                    mProjectTitle.Text = mProjectTitle.Text.Substring(0, mProjectTitle.Text.Length - 4) + "...";
                }
            }

            remainingWidth = (this.ActualWidth - this.mGrid.Margin.Left - this.mGrid.Margin.Right) * 0.33;
            if (TextWidth(mEngineerName) > remainingWidth)
            {
                mEngineerName.Text = mEngineerName.Text + "...";

                while (TextWidth(mEngineerName) > (remainingWidth * 0.95))
                {
                    if (mEngineerName.Text.Length < 5) // remove minimum of 1 character + "..."
                        break;
                    mEngineerName.Text = mEngineerName.Text.Substring(0, mEngineerName.Text.Length - 4) + "...";
                }
            }
        }

        /// <summary>
        /// Clears and styles the chart, sets the labels, then loads a single series whose x values
        /// come from the stored span.
        /// </summary>
        private void SetupPlot(PesgoWpf Pesgo1, double[] _data, string _xAxis, string _yAxis, string _dataName)
        {
            FormatPlot(Pesgo1);

            Pesgo1.PeString.MainTitle = _dataName;
            Pesgo1.PeString.SubTitle = "";
            Pesgo1.PeString.YAxisLabel = _yAxis;
            Pesgo1.PeString.XAxisLabel = _xAxis;
            Pesgo1.PeData.Subsets = 1;
            Pesgo1.PeData.Points = _data.Length;
            // The chart treats values equal to -99999 as null, and NullDataGaps in FormatPlot
            // leaves the line open at those points.
            Pesgo1.PeData.NullDataValue = -99999;
            Pesgo1.PeData.NullDataValueX = -99999;

            for (int i = 0; i < _data.Length; i++)
            {
                // Point i sits at a fraction i/(n-1) along the span. For example, with start 2,
                // length 10 and 5 values, the x values are 2, 4.5, 7, 9.5 and 12.
                Pesgo1.PeData.X[0, i] = (float)(mStartLocation + (mBeamLength * (i / (double)(_data.Length - 1))));
                Pesgo1.PeData.Y[0, i] = (float)(_data[i]);
            }

            Pesgo1.PeFunction.ReinitializeResetImage();
            Pesgo1.Invalidate();
        }

        /// <summary>
        /// Resets the control to its defaults before applying this window's styling, so styling
        /// from an earlier call is not carried over.
        /// </summary>
        private static void FormatPlot(PesgoWpf plot)
        {
            plot.PeFunction.Reset();
            plot.PeFunction.Reinitialize();
            plot.PeConfigure.AntiAliasGraphics = true;
            plot.PeConfigure.AntiAliasText = true;
            plot.PeConfigure.BorderTypes = TABorder.SingleLine;
            plot.PeConfigure.ImageAdjustTop = 100;
            plot.PeConfigure.ImageAdjustBottom = 100;
            plot.PeConfigure.ImageAdjustLeft = 100;
            plot.PeConfigure.ImageAdjustRight = 100;
            plot.PeConfigure.PrepareImages = true;
            plot.PeConfigure.RenderEngine = RenderEngine.GdiPlus;
            plot.PeConfigure.TextShadows = TextShadows.Shadows;
            plot.PePlot.Method = SGraphPlottingMethod.PointsPlusSpline;
            plot.PePlot.Show3dShadows = false;
            plot.PePlot.DataShadows = DataShadows.None;
            plot.PePlot.Option.LineSymbolThickness = 3;
            plot.PePlot.Option.NullDataGaps = true;
            plot.PePlot.Option.LineGapThreshold = 0;
            plot.PePlot.Option.GradientBars = 8;
            plot.PePlot.Option.LineShadows = true;
            plot.PeGrid.LineControl = GridLineControl.Both;
            plot.PeGrid.Style = GridStyle.Thin;
            plot.PeGrid.InFront = true;
            plot.PeUserInterface.Dialog.AllowSvgExport = true;
            plot.PeUserInterface.Allow.FocalRect = false;
            plot.PeUserInterface.Allow.Zooming = AllowZooming.HorzAndVert;
            plot.PeUserInterface.Allow.ZoomStyle = ZoomStyle.FramedRect;
            plot.PeUserInterface.Scrollbar.MouseDraggingX = true;
            plot.PeUserInterface.Scrollbar.MouseDraggingY = true;
            plot.PeUserInterface.HotSpot.Data = true;
            plot.PeUserInterface.Scrollbar.ScrollingHorzZoom = true;
            // These are only the export dialog's defaults: a JPEG sent to the clipboard at 1280 by
            // 768, with 300 dpi.
            plot.PeUserInterface.Dialog.ExportSizeDef = ExportSizeDef.NoSizeOrPixel;
            plot.PeUserInterface.Dialog.ExportTypeDef = ExportTypeDef.Jpeg;
            plot.PeUserInterface.Dialog.ExportDestDef = ExportDestDef.Clipboard;
            plot.PeUserInterface.Dialog.ExportUnitXDef = "1280";
            plot.PeUserInterface.Dialog.ExportUnitYDef = "768";
            plot.PeUserInterface.Dialog.ExportImageDpi = 300;
            plot.PeFont.FontSize = Gigasoft.ProEssentials.Enums.FontSize.Large;
            plot.PeFont.MainTitle.Font = "Arial";
            plot.PeFont.SubTitle.Font = "Arial";
            plot.PeFont.Label.Font = "Arial";
            // With auto-scaling off, the data values are shown as given.
            plot.PeData.AutoScaleData = false;
            plot.PeData.Precision = DataPrecision.ThreeDecimals;
            plot.PeColor.BitmapGradientMode = false;
            plot.PeColor.QuickStyle = QuickStyle.LightInset;
            plot.PeColor.Desk = System.Windows.Media.Colors.White;
            plot.PeColor.SubsetColors[0] = System.Windows.Media.Colors.Gray;
            plot.PeColor.PointBorderColor = System.Windows.Media.Color.FromArgb(100, 0, 0, 0);
            plot.PeSpecial.DpiX = 600;
            plot.PeSpecial.DpiY = 600;

            plot.PeFunction.ReinitializeResetImage();
        }

        private void mPrintButton_Click(object sender, RoutedEventArgs e)
        {
            mPrintPreview(this);
        }

        /// <summary>
        /// Renders the window at its set Width and Height and replaces the clipboard contents with
        /// the image. Any exception is discarded, so a failed copy shows no message.
        /// </summary>
        private void mCopyButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                System.Windows.Media.Imaging.RenderTargetBitmap bmp = RenderVisaulToBitmap(this, (int)this.Width, (int)this.Height);
                Clipboard.Clear();
                Clipboard.SetImage(bmp);
            }
            catch { }
        }

        /// <summary>
        /// Creates a 96-dpi bitmap of the given pixel size and renders the visual into it. Content
        /// outside that size is not captured.
        /// </summary>
        public System.Windows.Media.Imaging.RenderTargetBitmap RenderVisaulToBitmap(Visual vsual, int width, int height)
        {
            System.Windows.Media.Imaging.RenderTargetBitmap bmp = new System.Windows.Media.Imaging.RenderTargetBitmap(
                width, height, 96, 96, PixelFormats.Default);
            bmp.Render(vsual);
            return bmp;
        }
    }
}
