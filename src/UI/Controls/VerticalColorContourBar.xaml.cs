/*
 * Implements a WPF user control that shows a vertical color scale beside a range slider, labels
 * the selected range in physical units or as named discrete bands, and maps result values to
 * colors. SetData sets the full range, units, title and colors, resets the slider selection to
 * that range, and then calls UpdateGraphics. UpdateGraphics rebuilds the gradient as a 128-pixel
 * image brush, redraws the labels and raises the bubbling brush-changed event. Slider moves
 * re-enter UpdateGraphics through the selection handler, and the inSetData flag keeps events quiet
 * while SetData is still changing the slider. A left-button drag moves the whole control with a
 * render transform, and Line_MouseButtonUp opens a dialog for typing the selected range.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;

using IXRARIX.Core.Units;
using IXRARIX.Core.Utility;
using IXRARIX.UI.Graphics;

namespace IXRARIX.UI.Controls
{
    /// <summary>
    /// Interaction logic for VerticalColorContourBar.xaml
    /// </summary>
    public partial class VerticalColorContourBar : UserControl
    {
        #region Member Variables
        /// <summary>
        /// Full data range given to the last SetData call; the slider's ends and the gradient stops
        /// are measured against it.
        /// </summary>
        private double mRangeStart;
        private double mRangeEnd;
        /// <summary>
        /// Sub-range currently selected by the slider thumbs, or the override start passed to
        /// SetData; labels, stops and GetColorForValue use it.
        /// </summary>
        private double mCurrentSliderRangeStart;
        private double mCurrentSliderRangeEnd;
        private ETUnit mUnits;
        private ETUnitFormat mUnitFormat;
        /// <summary>
        /// Number of equal color steps, where 0 means none; setting discrete bands resets it to 0,
        /// so only one band mode is active at a time.
        /// </summary>
        private int mEvenColorStepCount;
        /// <summary>
        /// Discrete bands as (label, value) pairs, kept as the caller's list reference; null or
        /// empty means the bar is continuous.
        /// </summary>
        private System.Collections.Generic.List<System.Tuple<string, double>> mDiscreteColorBandSteps;
        /// <summary>
        /// Each instance of the control keeps its own brush.
        /// </summary>
        private ImageBrush mGradientBrush = null;

        /// <summary>
        /// Stops built by the last SetData call; GetColorForValue reads them, and UpdateGraphics
        /// builds its own stops without replacing them.
        /// </summary>
        private GradientStopCollection mGradientStopCollection;
        private Color mStartColor = Colors.Blue;
        private Color mOneThirdColor = Colors.Green;
        private Color mTwoThirdsColor = Colors.Yellow;
        private Color mLastColor = Colors.Red;
        /// <summary>
        /// True while SetData is changing slider properties; if the slider raises selection events
        /// during that time, UpdateGraphics runs without raising the brush-changed event.
        /// </summary>
        private bool inSetData;

        /// <summary>
        /// Routed bubbling event whose arguments carry the newly rendered image brush; handlers
        /// attach through the VerticalLinearGradientBrushChanged accessor.
        /// </summary>
        public static readonly RoutedEvent LinearGradientBrushChangedEvent =
            EventManager.RegisterRoutedEvent("VerticalLinearGradientBrushChanged",
            RoutingStrategy.Bubble, typeof(LinearGradientBrushChangedEventHandler),
            typeof(VerticalColorContourBar));

        // Added for drag window
        private bool isLeftMouseButtonDownOnWindow = false;
        /// <summary>
        /// Mouse-down position in screen coordinates, so later moves are compared in the same space
        /// even after the control has been translated.
        /// </summary>
        private Point origMouseDownPoint;
        /// <summary>
        /// RenderTransform from before the drag; every drag translation is layered on top of it, so
        /// successive drags add up.
        /// </summary>
        private Transform origTransform;
        private bool isDraggingSelectionRect = false;

        // The minimum amount of pixels for the mouse to be dragged in order to start a drag operation with the left mouse button
        private double DragThreshold = 5;
        #endregion // Member Variables

        #region Constructors
        /// <summary>
        /// Sets a placeholder range of -100 to 1000 so the control draws before the first SetData
        /// call.
        /// </summary>
        public VerticalColorContourBar()
        {
            string defaultTitle = "Color Contour Slider";

            double defaultMinimum = -100;
            double defaultMaximum = 1000;

            InitializeComponent();
            // The control is its own data context, so the XAML bindings resolve against this
            // instance.
            DataContext = this;

            // Subscribing before the range properties are set below lets any selection event they
            // cause reach the handler.
            verticalRangeSlider.VerticalRangeSelectionChanged += verticalRangeSlider_VerticalRangeSelectionChanged;

            verticalRangeSlider.RangeStart = defaultMinimum;
            verticalRangeSlider.RangeStop = defaultMaximum;

            mRangeStart = defaultMinimum;
            mRangeEnd = defaultMaximum;
            mEvenColorStepCount = 0;
            mDiscreteColorBandSteps = null;
        
            verticalRangeSlider.RangeStartSelected = defaultMinimum; 
            verticalRangeSlider.RangeStopSelected = defaultMaximum;
            // The smallest selectable span is 1% of the full range: (1000 - -100) / 100 = 11.
            verticalRangeSlider.MinRange = (defaultMaximum - defaultMinimum) / 100.0;

            titleValue.Text = defaultTitle;
            // Left-aligned in a 10-character field with two decimals, for example "-100.00   ".
            rangeSliderStartValue.Text = string.Format("{0,-10:0.00}", defaultMinimum);
            rangeSliderEndValue.Text = string.Format("{0,-10:0.00}", defaultMaximum);
            // Labels need a presentation source and thumb positions, so they are refreshed
            // whenever the control becomes visible.
            IsVisibleChanged += VerticalColorContourBar_IsVisibleChanged;
        }
        #endregion // Constructors

        #region Public Methods

        // data for equal steps
        public void SetColorBandSteps(int value)
        {
            // Selects equal-step mode: the step count is stored and any discrete bands are
            // dropped, and the slider is switched to even-step dragging.
            mEvenColorStepCount = value;
            mDiscreteColorBandSteps = null;

            // setting event behavior for equal steps
            verticalRangeSlider.UpdateDragBehavior(updateEvenStep: true);

            verticalRangeSlider.SetEvenColorBandSteps(value);
        }

        // data for discrete bands
        public void SetColorBandSteps(System.Collections.Generic.List<System.Tuple<string, double>> steps)
        {
            // Selects discrete-band mode and clears the equal-step count; an empty list leaves
            // HaveDiscreteBands false, so the bar then behaves as continuous with no steps.
            mDiscreteColorBandSteps = steps;
            mEvenColorStepCount = 0;

            // setting event behavior for discrete steps
            verticalRangeSlider.UpdateDragBehavior(updateEvenStep: false);

            verticalRangeSlider.SetDiscreteColorBandSteps(steps);
        }

        /// <summary>
        /// Band values in list order, or null when there are no bands; Select is deferred, so the
        /// sequence reads the stored list each time it is enumerated.
        /// </summary>
        public System.Collections.Generic.IEnumerable<double> DiscreteSteps 
        {
            get
            {
                if (mDiscreteColorBandSteps == null || mDiscreteColorBandSteps.Count < 1) return null;

                return mDiscreteColorBandSteps.Select(p => p.Item2);
            }
        }

        // Color Contour Given Last Color
        public void SetLastColor(Color lastColor)
        {
            // Only stores the color; nothing is redrawn until the next SetData or slider move.
            mLastColor = lastColor;
        }

        // Color Contour Given Range and Last Color
        public void SetData(double _wMin, double _wMax, string _resultName, ETUnit _units, Color lastColor)
        {
            // Set before any slider property changes, so selection events caused by them do not
            // raise the brush-changed event.
            inSetData = true;

            mLastColor = lastColor;
            verticalRangeSlider.SetLastColor(mLastColor);

            // An empty or inverted range is widened to a tiny positive span, so the 1% MinRange
            // and later divisions by the span stay above zero; for example 5..5 becomes
            // 5..5.000001.
            if (_wMax - _wMin <= 0) _wMax = _wMin + 0.000001;

            verticalRangeSlider.RangeStart = _wMin;
            verticalRangeSlider.RangeStop = _wMax;

            mRangeStart = _wMin;
            mRangeEnd = _wMax;

            verticalRangeSlider.RangeStartSelected = _wMin;
            verticalRangeSlider.RangeStopSelected = _wMax;
            verticalRangeSlider.MinRange = (_wMax - _wMin) / 100.0;

            mUnits = _units;

            // Unitless results and discrete bands show the bare result name; other results get the
            // unit in brackets, as in "Name [unit]".
            if (ETUnit.UNITLESS_UNIT == mUnits || HaveDiscreteBands)
            {
                titleValue.Text = _resultName;
            }
            else
            {
                titleValue.Text = string.Format("{0} [{1}]", _resultName, Unit.showUnit(mUnits));
            }

            if (!HaveDiscreteBands)
            {
                // Spans under 0.000001 switch the end labels to scientific format; for example a
                // span of 0.0000005 is shown in scientific form.
                mUnitFormat = (_wMax - _wMin) < 0.000001 ? ETUnitFormat.SCIENTIFIC_UNIT : ETUnitFormat.NICE_UNIT;
                rangeSliderStartValue.Text = IXRARIX.Core.Units.Unit.show(mUnits, _wMin, mUnitFormat);
                rangeSliderEndValue.Text = IXRARIX.Core.Units.Unit.show(mUnits, _wMax, mUnitFormat);
            }
            else
            {
                // Discrete bands are labelled by name in UpdateRangeSliderLabels, so the numeric
                // end labels are blanked.
                rangeSliderStartValue.Text = "";
                rangeSliderEndValue.Text = "";
            }

            // The selection is reset to the full range after the slider changes, so values left by
            // any selection events raised while the slider properties were set are overwritten.
            mCurrentSliderRangeEnd = mRangeEnd;
            mCurrentSliderRangeStart = mRangeStart;

            mGradientStopCollection = ColorContourBar.MakeStops(mCurrentSliderRangeStart, mRangeStart, mCurrentSliderRangeEnd, mRangeEnd, mEvenColorStepCount, null, mLastColor);

            // This brush is replaced when UpdateGraphics runs below, unless that method's early
            // checks return first.
            mGradientBrush = ColorContourBar.CreateImageBrush(new LinearGradientBrush(mGradientStopCollection)
            {
                StartPoint = new Point(0.0, 0.0),
                EndPoint = new Point(1.0, 0.0),
                MappingMode = BrushMappingMode.RelativeToBoundingBox,
                ColorInterpolationMode = ColorInterpolationMode.SRgbLinearInterpolation,
                SpreadMethod = GradientSpreadMethod.Pad
            });

            inSetData = false;

            // Runs after inSetData is cleared, so this call raises exactly one brush-changed event
            // for the new data.
            UpdateGraphics(true);
        }

        // Color Contour Given Ranges and Three Color Stops
        public void SetData(double _wMin, double _wMax, string _resultName, ETUnit _units, 
                            Color firstColor, Color oneThirdColor, Color twoThirdsColor, Color lastColor, double? overrideStart = null)
        {
            inSetData = true;

            mStartColor = firstColor; 
            mOneThirdColor = oneThirdColor;
            mTwoThirdsColor = twoThirdsColor;
            mLastColor = lastColor;

            // Unlike the other overload, this one stores all four colors, so UpdateGraphics draws
            // with them.
            verticalRangeSlider.SetColors(mStartColor, mOneThirdColor, mTwoThirdsColor, mLastColor);

            if (_wMax - _wMin <= 0) _wMax = _wMin + 0.000001;

            verticalRangeSlider.RangeStart = _wMin;
            verticalRangeSlider.RangeStop = _wMax;

            mRangeStart = _wMin;
            mRangeEnd = _wMax;

            verticalRangeSlider.RangeStartSelected = _wMin;
            verticalRangeSlider.RangeStopSelected = _wMax;
            verticalRangeSlider.MinRange = (_wMax - _wMin) / 100.0;

            mUnits = _units;              

            if (ETUnit.UNITLESS_UNIT == mUnits || HaveDiscreteBands)
            {
                titleValue.Text = _resultName;
            }
            else
            {
                titleValue.Text = string.Format("{0} [{1}]", _resultName, Unit.showUnit(mUnits));
            }


            if (!HaveDiscreteBands)
            {
                mUnitFormat = (_wMax - _wMin) < 0.000001 ? ETUnitFormat.SCIENTIFIC_UNIT : ETUnitFormat.NICE_UNIT;
                rangeSliderStartValue.Text = IXRARIX.Core.Units.Unit.show(mUnits, _wMin, mUnitFormat);
                rangeSliderEndValue.Text = IXRARIX.Core.Units.Unit.show(mUnits, _wMax, mUnitFormat);
            }
            else
            {
                rangeSliderStartValue.Text = "";
                rangeSliderEndValue.Text = "";
            }

            mCurrentSliderRangeEnd = mRangeEnd;
            // overrideStart only moves the start of the selection used for the stops, while the
            // slider selection still starts at _wMin. For example, a range of 0..100 with
            // overrideStart 20 gives stops for 20..100 inside 0..100.
            mCurrentSliderRangeStart = overrideStart ?? mRangeStart;

            mGradientStopCollection = ColorContourBar.MakeStops(mCurrentSliderRangeStart, mRangeStart, mCurrentSliderRangeEnd, mRangeEnd, mEvenColorStepCount, null, firstColor, oneThirdColor, twoThirdsColor, lastColor);

            mGradientBrush = ColorContourBar.CreateImageBrush(new LinearGradientBrush(mGradientStopCollection)
            {
                StartPoint = new Point(0.0, 0.0),
                EndPoint = new Point(1.0, 0.0),
                MappingMode = BrushMappingMode.RelativeToBoundingBox,
                ColorInterpolationMode = ColorInterpolationMode.SRgbLinearInterpolation,
                SpreadMethod = GradientSpreadMethod.Pad
            });

            inSetData = false;

            UpdateGraphics(true);
    }

        /// <summary>
        /// True only when the band list holds at least one entry; most label and title logic
        /// branches on it.
        /// </summary>
        public bool HaveDiscreteBands
        {
            get { return mDiscreteColorBandSteps != null && mDiscreteColorBandSteps.Count >= 1; }
        }

        public double RangeStart { get { return mRangeStart; } }
        public double RangeEnd { get { return mRangeEnd; } }
        /// <summary>
        /// Returns whichever brush was built last, by SetData or by UpdateGraphics.
        /// </summary>
        public ImageBrush CurrentGradientBrush()
        {
            return mGradientBrush;
        }
        #endregion // Public Methods

        #region Events
        // Event fired when slider is moved
        private void verticalRangeSlider_VerticalRangeSelectionChanged(object sender, VerticalRangeSelectionChangedEventArgs e)
        {
            // Before layout the height is not a number, and an empty or inverted selection is not
            // drawn, so both are ignored.
            if (double.IsNaN(ActualHeight)) return;
            if (e.NewRangeStart >= e.NewRangeStop) return;

            mCurrentSliderRangeEnd = e.NewRangeStop;
            mCurrentSliderRangeStart = e.NewRangeStart;

            // Raises the brush-changed event only for moves made outside SetData.
            UpdateGraphics(!inSetData);
        }

        /// <summary>
        /// Redraws the labels, builds stops for the current selection inside the full range and
        /// renders them into a new image brush; the event is raised only when createEvent is true
        /// and inSetData is false.
        /// </summary>
        private void UpdateGraphics(Boolean createEvent = false)
        {
            if (double.IsNaN(ActualWidth)) return;
            // Returns early on an empty or inverted full range, leaving the previous brush and
            // labels as they are.
            if (mRangeEnd - mRangeStart <= 0) return;

            UpdateRangeSliderLabels();

            var lg = new LinearGradientBrush(ColorContourBar.MakeStops(mCurrentSliderRangeStart, mRangeStart, mCurrentSliderRangeEnd, mRangeEnd, mEvenColorStepCount, mDiscreteColorBandSteps, mStartColor, mOneThirdColor, mTwoThirdsColor, mLastColor));
            // A horizontal gradient from left to right across its bounds; Pad repeats the end
            // colors beyond the first and last stops.
            lg.StartPoint = new Point(0.0, 0.0);
            lg.EndPoint = new Point(1.0, 0.0);
            lg.MappingMode = BrushMappingMode.RelativeToBoundingBox;
            lg.ColorInterpolationMode = ColorInterpolationMode.SRgbLinearInterpolation;
            lg.SpreadMethod = GradientSpreadMethod.Pad;

            var imageBrush = CreateImageBrush(lg);
            mGradientBrush = imageBrush;

            mGradientBrush.Opacity = 1.0; // For both Vertical and Horizontal

            if (createEvent)
            {
                LinearGradientBrushChangedEventArgs eLGChanged = new LinearGradientBrushChangedEventArgs(imageBrush);
                OnLinearGradientBrushChanged(eLGChanged);
            }
        }

        /// <summary>
        /// Draws the gradient on an off-screen 128 by 1 rectangle and captures it in a 96 DPI
        /// premultiplied bitmap, so the brush holds 128 sampled colors instead of a live gradient.
        /// </summary>
        public ImageBrush CreateImageBrush(LinearGradientBrush linearGradientBrush)
        {
            Rectangle rectangle = new Rectangle();
            rectangle.Fill = linearGradientBrush;

            int width = 128;
            int height = 1;
            rectangle.Width = width;
            rectangle.Height = height;
            // Measure and Arrange give the detached rectangle a layout size; RenderTargetBitmap
            // draws it at that size.
            rectangle.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            rectangle.Arrange(new Rect(0, 0, width, height));

            RenderTargetBitmap rtb = new RenderTargetBitmap(width, height, 96, 96, PixelFormats.Pbgra32);
            rtb.Render(rectangle);

            ImageBrush imageBrush = new ImageBrush(rtb);
            // Viewport units are absolute, so any viewport set on the brush is read in
            // device-independent pixels.
            imageBrush.ViewportUnits = BrushMappingMode.Absolute;

            return imageBrush;
        }

        /// <summary>
        /// Rebuilds every label from the thumb pixel positions, so it runs after slider moves, size
        /// changes, visibility changes and dialog edits.
        /// </summary>
        private void UpdateRangeSliderLabels()
        {
            var hwnd = PresentationSource.FromVisual(this.verticalRangeSlider);

            // Returns without drawing until the unit system is ready and the slider is attached to
            // a presentation source, because positions and formatted values are not available
            // before that.
            if (!IXRARIX.Core.Units.Unit.SystemIsInitialized || hwnd == null) return;

            // The in-between labels are rebuilt from scratch on each call; the two thumb labels
            // are kept and repositioned.
            mTextGrid.Children.Clear();

            double topThumbLocation = verticalRangeSlider.topThumbLocation;
            double bottomThumbLocation = verticalRangeSlider.bottomThumbLocation;

            // Measures a sample string only to get the line height of the thumb label font; that
            // height sets the spacing and fit tests below.
            FormattedText ft = new FormattedText("Testing", System.Globalization.CultureInfo.GetCultureInfo("en-us"), FlowDirection.LeftToRight, new Typeface(topThumbLabel.FontFamily.ToString()), topThumbLabel.FontSize, Brushes.Black, 1.0);
            var textHeight = ft.Height;

            if (!HaveDiscreteBands)
            {
                // Calculate the position and value of the top thumb
                topThumbLabel.Text = Unit.show(mUnits, mCurrentSliderRangeStart, mUnitFormat);
                bottomThumbLabel.Text = Unit.show(mUnits, mCurrentSliderRangeEnd, mUnitFormat);

              
                // Only display the label if it will be equal to or above the bottom of the slider
                topThumbLabel.Visibility = Visibility.Hidden;
                // Shows the top label at the thumb's offset only when the thumb sits more than
                // half a line below the top.
                if (!double.IsNaN(topThumbLocation) && topThumbLocation > textHeight / 2.0)
                {
                    topThumbLabel.Visibility = Visibility.Visible;
                    topThumbLabel.HorizontalContentAlignment = HorizontalAlignment.Left;
                    topThumbLabel.HorizontalAlignment = HorizontalAlignment.Left;
                    topThumbLabel.VerticalAlignment = VerticalAlignment.Top;
                    topThumbLabel.VerticalContentAlignment = VerticalAlignment.Top;
                    topThumbLabel.Margin = new Thickness(0, topThumbLocation, 0, 0);
                }

                // Calculate the position and value of the bottom thumb
                bottomThumbLabel.Visibility = Visibility.Hidden;
                // Bottom margin that places the label's bottom line at the bottom thumb; the label
                // is shown only if that margin exceeds half a line.
                double distFromBottom = verticalRangeSlider.ActualHeight - bottomThumbLocation - textHeight;
                if (!double.IsNaN(bottomThumbLocation) && distFromBottom > textHeight / 2.0)
                {
                    bottomThumbLabel.Visibility = Visibility.Visible;
                    bottomThumbLabel.HorizontalContentAlignment = HorizontalAlignment.Left;
                    bottomThumbLabel.HorizontalAlignment = HorizontalAlignment.Left;
                    bottomThumbLabel.VerticalAlignment = VerticalAlignment.Bottom;
                    bottomThumbLabel.VerticalContentAlignment = VerticalAlignment.Bottom;
                    bottomThumbLabel.Margin = new Thickness(0.0, 0.0, 0.0, distFromBottom);
                }

                // Create the in between labels
                double selectedRange = bottomThumbLocation - topThumbLocation;
                // Equal-step counts from 3 to 6 set the number of divisions; any other count gives
                // 4. With 4 divisions over 0..100, the labels at ratios 0.25, 0.5 and 0.75 read
                // 75, 50 and 25.
                if (selectedRange != 0.0)
                {
                    // Display the full range if there're no even bin steps
                    int divisionsBetweenTopAndBottomThumbs = (mEvenColorStepCount > 2 && mEvenColorStepCount < 7) ? mEvenColorStepCount : 4;

                    for (int height = 1; height < divisionsBetweenTopAndBottomThumbs; ++height)
                    {
                        double ratio = (double)height / divisionsBetweenTopAndBottomThumbs;
                        // Values are measured down from the selection end, because a larger ratio
                        // places the label higher above the bottom thumb.
                        double value = mCurrentSliderRangeEnd - ((mCurrentSliderRangeEnd - mCurrentSliderRangeStart) * ratio);

                        string labelString = Unit.show(mUnits, value, mUnitFormat);

                        // The margin lifts the label from the bottom thumb by the ratio times the
                        // selected pixel span, less half a line so the text is centered on that
                        // point.
                        var marginBottom = mTextGrid.ActualHeight - bottomThumbLocation + (ratio * selectedRange) - (textHeight / 2);

                        // Don\'t display labels if they can\'t fit in the remaining space
                        if (marginBottom > textHeight && ((1.0 - ratio) * selectedRange) > (textHeight * 1.25))
                        {
                            var tb = new TextBox();
                            tb.FontFamily = bottomThumbLabel.FontFamily;
                            tb.FontSize = bottomThumbLabel.FontSize;
                            tb.Background = bottomThumbLabel.Background;
                            tb.Foreground = bottomThumbLabel.Foreground;
                            tb.BorderBrush = bottomThumbLabel.BorderBrush;
                            tb.BorderThickness = bottomThumbLabel.BorderThickness;
                            tb.Text = labelString;
                            tb.HorizontalContentAlignment = HorizontalAlignment.Left;
                            tb.HorizontalAlignment = HorizontalAlignment.Left;
                            tb.VerticalAlignment = VerticalAlignment.Bottom;
                            tb.VerticalContentAlignment = VerticalAlignment.Bottom;
                            tb.Margin = new Thickness(0.0, 0.0, 0.0, marginBottom);
                            tb.ToolTip = "Value At This Position";
                            mTextGrid.Children.Add(tb);
                        }
                    }
                }
            }
            else
            {
                // In band mode the thumb labels are hidden and emptied, and one name label per
                // band is drawn instead.
                topThumbLabel.Visibility = Visibility.Hidden;
                bottomThumbLabel.Visibility = Visibility.Hidden;

                bottomThumbLabel.Text = "";
                topThumbLabel.Text = "";

                var selectedRange = bottomThumbLocation - topThumbLocation;

                for (int i = 0; i < mDiscreteColorBandSteps.Count; ++i)
                {
                    // Each label sits at the middle of its equal share of the selected span; with
                    // 4 bands the ratios are 0.125, 0.375, 0.625 and 0.875, and the first band
                    // ends up highest.
                    var ratio = (i + 0.5) / mDiscreteColorBandSteps.Count;

                    var labelString = mDiscreteColorBandSteps[i].Item1;

                    // Every band gets a label; this branch has no fit test.
                    var marginBottom = verticalRangeSlider.ActualHeight - ((1.0 - ratio) * selectedRange) - textHeight;

                    var tb = new TextBox();
                    tb.FontFamily = bottomThumbLabel.FontFamily;
                    tb.FontSize = bottomThumbLabel.FontSize;
                    tb.Background = bottomThumbLabel.Background;
                    tb.Foreground = bottomThumbLabel.Foreground;
                    tb.BorderBrush = bottomThumbLabel.BorderBrush;
                    tb.BorderThickness = bottomThumbLabel.BorderThickness;
                    tb.Text = labelString;
                    tb.HorizontalContentAlignment = HorizontalAlignment.Left;
                    tb.HorizontalAlignment = HorizontalAlignment.Left;
                    tb.VerticalAlignment = VerticalAlignment.Bottom;
                    tb.VerticalContentAlignment = VerticalAlignment.Bottom;
                    tb.Margin = new Thickness(0.0, 0.0, 0.0, marginBottom);

                    mTextGrid.Children.Add(tb);
                }
            }
        }

        /// <summary>
        /// Returns the value's distance from the selection start as a fraction of the selection
        /// span, with the sign dropped; a span within the tolerance of zero gives 0.
        /// </summary>
        private double GetRatio(double _value, double tolerance)
        {
            double ratio = 0;
            double diff = (mCurrentSliderRangeEnd - mCurrentSliderRangeStart);

            // Only calculate the distance ratio if the distance wont be 0, causing a divide by zero error
            if (DoubleUtility.NotZeroWithTolerance(diff, tolerance) == true
            ) ratio = Math.Abs((_value - mCurrentSliderRangeStart) / diff);

            return ratio;
        }

        public Color GetColorForValue(double resultValue, double tolerance)
        {
            // Values outside the current selection, in either direction, are shown in gray.
            if (resultValue < Math.Min(mCurrentSliderRangeStart, mCurrentSliderRangeEnd) ||
                resultValue > Math.Max(mCurrentSliderRangeStart, mCurrentSliderRangeEnd)) return Colors.Gray;

            double fraction = 1.0;
            fraction = GetRatio(resultValue, tolerance);

            // Uses the stops from the last SetData call.
            GradientStopCollection col = mGradientStopCollection;

            // The search starts from the lowest and highest stop offsets and narrows inward to the
            // nearest stops strictly below and strictly above the fraction.
            GradientStop start_gs = col.Where(w => w.Offset == col.Min(m => m.Offset)).First();
            GradientStop end_gs = col.Where(w => w.Offset == col.Max(m => m.Offset)).First();

            foreach (GradientStop gs in col)
            {
              
                if (gs.Offset < fraction && gs.Offset > start_gs.Offset)
                {
                    start_gs = gs;
                }
                if (gs.Offset > fraction && gs.Offset < end_gs.Offset)
                {
                    end_gs = gs;
                }
            }

            Color lerped = new Color();
            // Each scRGB channel, alpha included, is interpolated linearly between the two
            // bracketing stops. For stops at 0.5 (green) and 1.0 (red), a value of 75 in a 0..100
            // selection gives a fraction of 0.75 and a color halfway between them.
            double lerp_delta = fraction - start_gs.Offset;
            double lerp_range = end_gs.Offset - start_gs.Offset;
            lerped.ScA = (float)((lerp_delta * (end_gs.Color.ScA - start_gs.Color.ScA)) / lerp_range + start_gs.Color.ScA);
            lerped.ScR = (float)((lerp_delta * (end_gs.Color.ScR - start_gs.Color.ScR)) / lerp_range + start_gs.Color.ScR);
            lerped.ScG = (float)((lerp_delta * (end_gs.Color.ScG - start_gs.Color.ScG)) / lerp_range + start_gs.Color.ScG);
            lerped.ScB = (float)((lerp_delta * (end_gs.Color.ScB - start_gs.Color.ScB)) / lerp_range + start_gs.Color.ScB);
            return lerped;
        }
        #endregion // Events

        /// <summary>
        /// Label margins are in pixels, so a resize needs them recomputed.
        /// </summary>
        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateRangeSliderLabels();
        }

        #region Custom Event
        private void OnLinearGradientBrushChanged(LinearGradientBrushChangedEventArgs e)
        {
            // Events are suppressed while SetData is running; SetData raises a single event once
            // it has finished.
            if (inSetData) return;

            e.RoutedEvent = LinearGradientBrushChangedEvent;
            RaiseEvent(e);
        }

        // Provide CLR accessors for the event
        public event LinearGradientBrushChangedEventHandler VerticalLinearGradientBrushChanged
        {
            add { AddHandler(LinearGradientBrushChangedEvent, value); }
            remove { RemoveHandler(LinearGradientBrushChangedEvent, value); }
        }

        #endregion

        #region Handle Mouse Events

        /// <summary>
        /// Records a possible drag start. The control captures the mouse so moves and the release
        /// still arrive when the pointer leaves its bounds, but no movement happens until the
        /// threshold is passed.
        /// </summary>
        private void UserControl_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                this.isLeftMouseButtonDownOnWindow = true;
                var point = e.GetPosition(this);
                this.origMouseDownPoint = this.PointToScreen(point);
                this.origTransform = this.RenderTransform;

                this.CaptureMouse();

                e.Handled = true;
            }
        }

        private void InitDragSelectionRect(Point pt1, Point pt2)
        {
           // Applies the first translation before the border and cursor change, so the control
           // jumps to the pointer as the drag starts.
           UpdateDragSelectionRect(pt1, pt2);
 
            this.BorderBrush = new SolidColorBrush(UIColors.ContourDragBorder);
            this.BorderThickness = new Thickness(2);
            this.Cursor = Cursors.Hand;
        }

        private void UpdateDragSelectionRect(Point pt1, Point pt2)
        {
            // The offset is the screen-space difference from the mouse-down point, added after the
            // pre-drag transform.
            var translation = new TranslateTransform(pt2.X - pt1.X, pt2.Y - pt1.Y);
            var transforms = new TransformGroup();
            transforms.Children.Add(origTransform);
            transforms.Children.Add(translation);

            RenderTransform = transforms;
        }

        private void UserControl_MouseMove(object sender, MouseEventArgs e)
        {
            // Once a drag is active, every move recomputes the offset from the original press
            // point, so the offsets do not add up within one drag.
            if (this.isDraggingSelectionRect)
            {
                // When the mouse is held down, reposition the drag selection rectangle
                var point = e.GetPosition(this);
                var absolute_point = this.PointToScreen(point);

                UpdateDragSelectionRect(origMouseDownPoint, absolute_point);

            }
            else if (this.isLeftMouseButtonDownOnWindow)
            {
                // When the mouse is held down, reposition the drag selection rectangle
                var point = e.GetPosition(this);
                var absolute_point = this.PointToScreen(point);
                // Just because the user is pressing the mouse (left) button and moving the window
                // Doesn't mean that they want to move the window. Maybe they just moved the mouse
                // accidentally. We want to wait until the mouse has moved a certain minimum distance
                // away from the original click point before we move the window.
                if (Math.Abs((absolute_point - origMouseDownPoint).Length) > this.DragThreshold)
                {
                    this.isDraggingSelectionRect = true;
                    this.InitDragSelectionRect(this.origMouseDownPoint, absolute_point);
                }
            }

            e.Handled = true;
        }

        private void UserControl_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                // A press that never became a drag still resets the state and releases capture.
                if (this.isDraggingSelectionRect || this.isLeftMouseButtonDownOnWindow)
                {
                    this.EndDragSelection();
                    e.Handled = true;
                }
             }
        }

        /// <summary>
        /// Restores the idle look and clears both flags, so the next press starts a new threshold
        /// check.
        /// </summary>
        private void EndDragSelection()
        {
            this.isLeftMouseButtonDownOnWindow = false;
            this.isDraggingSelectionRect = false;
            this.ReleaseMouseCapture();
            this.BorderBrush = new SolidColorBrush(UIColors.ContourBorder);
            this.BorderThickness = new Thickness(0);
            this.Cursor = Cursors.Arrow;
        }

        #endregion // Handle Mouse Events

        private void PART_TopThumb_MouseEnter(object sender, MouseEventArgs e)
        {
            // In discrete-band mode the vertical-resize cursor is not shown.
            if (HaveDiscreteBands) return;

            // OverrideCursor applies application-wide until MouseLeave clears it.
            Mouse.OverrideCursor = Cursors.SizeNS;
        }
        private void PART_TopThumb_MouseLeave(object sender, MouseEventArgs e)
        {
            Mouse.OverrideCursor = null;
        }

        /* Hint local property */
        public string PART_TopThumb_Hint
        {
            get { return "top thumb"; }
        }

        /// <summary>
        /// Opens a range dialog at the control's top-left screen corner, owned by the host window,
        /// so it stays above that window.
        /// </summary>
        private void Line_MouseButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            var window = Window.GetWindow(this);
            var pos = this.PointToScreen(new Point(0.0, 0.0));
            RangeEditDialog redg = new RangeEditDialog(mCurrentSliderRangeStart, mCurrentSliderRangeEnd, mRangeStart, mRangeEnd, mUnits);
            redg.Top = pos.Y;
            redg.Left = pos.X;
            redg.Owner = window;
 
            if (redg.ShowDialog() == true)
            {
                verticalRangeSlider.RangeStartSelected = redg.Start;
                verticalRangeSlider.RangeStopSelected = redg.End;
                // Forces layout so the thumb positions reflect the typed range before the labels
                // are placed from them.
                verticalRangeSlider.UpdateLayout();
                UpdateRangeSliderLabels();
            }
        }

        private void VerticalColorContourBar_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Hidden controls are skipped, because the label layout relies on the control being
            // shown.
            if (!this.IsVisible) return;

            // If we are visible, update the range slider
            UpdateRangeSliderLabels();
        }
    }
}
