/*
 * Draws a contour color bar. Its range slider picks part of the data range, which is painted as a
 * blue-to-green gradient with gray outside it, and the result is published. SetData and the
 * slider's RangeSelectionChanged feed the selected range into UpdateGraphics, which rebuilds the
 * static stop list and ImageBrush and passes the brush to mProcrastinator, whose callback Update
 * raises the bubbling LinearGradientBrushChanged event. GetColor reads those same static stops, so
 * it depends on UpdateGraphics having run, and all instances share the stops, the last brush and
 * the legend brushes. Mouse handlers let the user drag the whole control through its
 * RenderTransform, a button-up handler opens a dialog for typing the selection, and MultilinePopup
 * is a separate editable text popup shown at the mouse.
 */
using IXRARIX.Core.Units;
using IXRARIX.Core.Pipeline;
using IXRARIX.Design.Members;
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

using System.Windows.Controls.Primitives;

namespace IXRARIX.UI.Controls
{
    /// <summary>
    /// Carries the ImageBrush built by UpdateGraphics to handlers of LinearGradientBrushChanged;
    /// despite the name, the payload is an ImageBrush, not a LinearGradientBrush.
    /// </summary>
    public class LinearGradientBrushChangedEventArgs : RoutedEventArgs
    {
        private ImageBrush newBrush;
        public ImageBrush NewGradientBrush
        {
            get { return newBrush; }
            set { newBrush = value; }
        }

        public LinearGradientBrushChangedEventArgs(ImageBrush newB)
        {
            newBrush = newB;
        }
    }
    /// <summary>
    /// Interaction logic for DesignContourBar.xaml
    /// </summary>
    public partial class DesignContourBar : UserControl
    {
        #region Brushes and Colors

        /// <summary>
        /// Legend brushes are static, so the constructor builds them once and every instance fills
        /// its legend rectangles with the same objects.
        /// </summary>
        public static DrawingBrush UngroupedBrush = null, ErrorBrush = null;
        public static SolidColorBrush NoResultsBrush = null;
        public static SolidColorBrush FailedBrush = new SolidColorBrush(Colors.Red);
        public static SolidColorBrush WarningBrush = null;
        /// <summary>
        /// Static, so the last brush built by any instance is what CurrentGradientBrush returns and
        /// what rangeSlider_Loaded checks.
        /// </summary>
        private static System.Windows.Media.ImageBrush mGradientBrush = null;
        public static Color ErrorColor = Colors.Red;
        public static Color UngroupedColor = Colors.Black;
        private Procrastinator<System.Windows.Media.ImageBrush> mProcrastinator;

        #endregion

        /// <summary>
        /// Public static flag that is true only while SetData is pushing values into the slider.
        /// </summary>
        public static bool mInSetup = false;

        double mRangeStart;
        double mRangeEnd;
        /// <summary>
        /// The user's current selection, kept separate from mRangeStart/mRangeEnd, which hold the
        /// full data range the bar spans.
        /// </summary>
        double mCurrentSliderRangeStart;
        double mCurrentSliderRangeEnd;

        ETUnit mUnits;
        ETUnitFormat mUnitFormat;

        public double RangeStart
        {
            get { return mRangeStart; }
        }

        public double RangeEnd
        {
            get { return mRangeEnd; }
        }

        /// <summary>
        /// Resets the bar to a new data range and selects all of it, then redraws the gradient and
        /// the thumb labels.
        /// </summary>
        public void SetData(double _wMin, double _wMax, ETUnit _units)
        {
            mInSetup = true;

            rangeSlider.RangeStart = _wMin;
            rangeSlider.RangeStop = _wMax;
            mRangeStart = _wMin;
            mRangeEnd = _wMax;
            rangeSlider.RangeStartSelected = _wMin;
            rangeSlider.RangeStopSelected = _wMax;
            // The slider cannot be narrowed below one hundredth of the span, e.g. a range of 0 to
            // 2 gives a minimum selection of 0.02.
            rangeSlider.MinRange = (_wMax - _wMin) / 100.0;
            mUnits = _units;


            // A span under 1e-6 switches the thumb labels to scientific formatting so that nearly
            // equal ends still read differently.
            if (Math.Abs(_wMax - _wMin) < 1e-6)
                mUnitFormat = ETUnitFormat.SCIENTIFIC_UNIT;
            else
                mUnitFormat = ETUnitFormat.NICE_UNIT;

            rangeSliderStartValue.Text = "0";
            rangeSliderEndValue.Text = "1";

            GradientStopCollection stops = new GradientStopCollection();
            stops.Add(new GradientStop(Colors.Blue, 0.0));
            stops.Add(new GradientStop(Colors.Green, 1.0));

            rangeSlider.SetColorGradient(stops);

            // The selection is reset to the whole range before UpdateGraphics so the new stops
            // cover the full bar with no gray margins.
            mCurrentSliderRangeEnd = mRangeEnd;
            mCurrentSliderRangeStart = mRangeStart;
            mInSetup = false;
            UpdateGraphics();
            UpdateRangeSliderLabels();
        }


        /// <summary>
        /// Subscribes to selection changes before seeding the slider with a 0 to 1 range, and
        /// builds the shared legend brushes if any is still missing.
        /// </summary>
        public DesignContourBar()
        {
            // Update is the callback that later raises LinearGradientBrushChanged with the brush
            // passed to Start.
            mProcrastinator = new Procrastinator<System.Windows.Media.ImageBrush>((n) => Update(n), 10);
            double zero = 0;
            double one = 1;

            InitializeComponent();

            this.rangeSlider.RangeSelectionChanged += new RangeSelectionChangedEventHandler(RangeSliderRangeSelectionChanged);
            rangeSlider.RangeStart = zero;
            rangeSlider.RangeStop = one;
            mRangeStart = zero;
            mRangeEnd = one;
            rangeSlider.RangeStartSelected = zero;
            rangeSlider.RangeStopSelected = one;
            rangeSlider.MinRange = (one - zero) / 100.0;
            rangeSliderStartValue.Text = "0";
            rangeSliderEndValue.Text = "1";
            GradientStopCollection stops = new GradientStopCollection();
            stops.Add(new GradientStop(Colors.Blue, 0.0));
            stops.Add(new GradientStop(Colors.Green, 1.0));

            rangeSlider.SetColorStops(stops);

            mUnitFormat = ETUnitFormat.NICE_UNIT;
            mUnits = ETUnit.UNITLESS_UNIT;
            // FailedBrush is not checked here because its static initializer already creates it.
            if (WarningBrush == null || UngroupedBrush == null || NoResultsBrush == null || ErrorBrush == null)
            {
                DrawingBrush cmTableBrush;
                cmTableBrush = new DrawingBrush();
                // The 6 by 2 absolute tile holds two 2 by 2 squares at x 0 and x 4, leaving x 2 to
                // 4 empty, so the tiled fill reads as a row of dashes.
                cmTableBrush.Viewport = new System.Windows.Rect(0, 0, 6, 2);
                cmTableBrush.ViewportUnits = BrushMappingMode.Absolute;
                cmTableBrush.TileMode = TileMode.Tile;

                DrawingGroup backgroundSquares = new DrawingGroup();
                System.Windows.Media.GeometryDrawing backgroundSquare;
                backgroundSquare = new System.Windows.Media.GeometryDrawing();
                backgroundSquare.Brush = new SolidColorBrush(UngroupedColor);
                GeometryGroup geometryGroup = new GeometryGroup();
                geometryGroup.Children.Add(new RectangleGeometry(new System.Windows.Rect(0, 0, 2, 2)));
                geometryGroup.Children.Add(new RectangleGeometry(new System.Windows.Rect(4, 0, 2, 2)));
                backgroundSquare.Geometry = geometryGroup;
                backgroundSquares.Children.Add(backgroundSquare);

                cmTableBrush.Drawing = backgroundSquares;

                // The clone is taken before the square's brush is switched to ErrorColor, so
                // UngroupedBrush keeps the black squares and ErrorBrush gets red ones.
                UngroupedBrush = cmTableBrush.Clone();
                backgroundSquare.Brush = new SolidColorBrush(ErrorColor);
                ErrorBrush = cmTableBrush.Clone();
                NoResultsBrush = CreateBrush(System.Windows.Media.Colors.LightGray);
                WarningBrush = CreateBrush(System.Windows.Media.Colors.Aqua);
            }
            mUngroupedRectangle.Fill = UngroupedBrush;
            mFailedRectangle.Fill = FailedBrush;
            mWarningRectangle.Fill = WarningBrush;
            mErrorRectangle.Fill = ErrorBrush;

            mCurrentSliderRangeStart = 0;
            mCurrentSliderRangeEnd = 1;
        }

        /// <summary>
        /// Stores the new slider selection and rebuilds the gradient, which also repositions the
        /// thumb labels.
        /// </summary>
        private void RangeSliderRangeSelectionChanged(object sender, RangeSelectionChangedEventArgs e)
        {
            if (e.NewRangeStart >= e.NewRangeStop)
                return; // this will get called when the first color button is added if a value is selected

            mCurrentSliderRangeEnd = e.NewRangeStop;
            mCurrentSliderRangeStart = e.NewRangeStart;
            UpdateGraphics();
        }

        static GradientStopCollection mStops = null;
        public static GradientStopCollection CurrentStops
        {
            get
            {
                return mStops;
            }
        }

        /// <summary>
        /// Fixed at 0.01.
        /// </summary>
        public static double ZeroValue
        {
            get
            {
                return 0.01;
            }
        }

        /// <summary>
        /// The success limit of a unity value; GetColor returns the failed color above it.
        /// </summary>
        public static double FailedValue
        {
            get
            {
                return DesignParameters.DefaultUnitySuccessLimit.DoubleValue;
            }
        }

        /// <summary>
        /// RedStartValue and RedEndValue bracket FailedValue by 1e-6 on each side, and RedValue is
        /// their midpoint, which is FailedValue up to rounding.
        /// </summary>
        public static double RedStartValue
        {
            get
            {
                return FailedValue - 0.000001;
            }
        }

        public static double RedEndValue
        {
            get
            {
                return FailedValue + 0.000001;
            }
        }

        public static double RedValue
        {
            get
            {
                return (RedStartValue + RedEndValue) / 2.0;
            }
        }

        /// <summary>
        /// Rebuilds the shared stop list from the current selection and publishes a new ImageBrush.
        /// It does nothing until Width is set, which rangeSlider_Loaded does, or when the data
        /// range is empty or inverted.
        /// </summary>
        private void UpdateGraphics()
        {
            if (double.IsNaN(this.Width))
                return;
            var rangeWidth = mRangeEnd - mRangeStart;
            if (rangeWidth <= 0)
                return;


            UpdateRangeSliderLabels();

            // Create stops
            mStops = new GradientStopCollection();
            double zero = 0;
            // Stops sit at fractions of the full range. For range 0 to 1 with selection 0.2 to 0.7
            // the stops are gray 0, gray 0.199, blue 0.2, green 0.7, gray 0.701, gray 1.0; the
            // 0.001 gaps give hard edges instead of a blend into gray.
            if (mCurrentSliderRangeStart > mRangeStart)
            {
                mStops.Add(new GradientStop(Colors.Gray, 0));
                zero = (mCurrentSliderRangeStart - mRangeStart) / rangeWidth;
                mStops.Add(new GradientStop(Colors.Gray, zero - 0.001));
            }
            mStops.Add(new GradientStop(Colors.Blue, zero));
            var selected = (mCurrentSliderRangeEnd - mCurrentSliderRangeStart) / rangeWidth;
            zero += selected;
            mStops.Add(new GradientStop(Colors.Green, zero));
            // A selection reaching the range end gives zero equal to 1.0, so no trailing gray is
            // added.
            if (zero < 1.0)
            {
                mStops.Add(new GradientStop(Colors.Gray, zero + 0.001));
                mStops.Add(new GradientStop(Colors.Gray, 1.0));
            }
            ImageBrush brushFinal = ColorContourBar.CreateImageBrush(new System.Windows.Media.LinearGradientBrush(mStops)
            {
                StartPoint = new System.Windows.Point(mRangeStart, mRangeStart),
                EndPoint = new System.Windows.Point(mRangeEnd, mRangeEnd),
                MappingMode = BrushMappingMode.RelativeToBoundingBox,
                ColorInterpolationMode = ColorInterpolationMode.SRgbLinearInterpolation,
                SpreadMethod = GradientSpreadMethod.Pad
            });
            // Kept in the static field before publishing, so CurrentGradientBrush already returns
            // this brush while the change event is pending.
            mGradientBrush = brushFinal;
            OnLinearGradientBrushChanged(brushFinal);
        }

        public void SetName(string s)
        {
            mUnityText.Text = s;
        }

        public System.Windows.Media.ImageBrush CurrentGradientBrush()
        {
            return mGradientBrush;
        }

        /// <summary>
        /// Builds text only to measure its width for label placement, using en-us culture and 1.0
        /// pixels per dip.
        /// </summary>
        private FormattedText MakeFormatted(string text, FontFamily family, double size)
        {
            return new FormattedText(
                text,
                CultureInfo.GetCultureInfo("en-us"),
                FlowDirection.LeftToRight,
                new Typeface(family.ToString()),
                size,
                Brushes.Black,
                1.0);
        }

        /// <summary>
        /// Maps a unity value to a color. Values above the success limit get the failed color,
        /// values outside the data range get the no-results color, and the rest are interpolated
        /// between the neighboring gradient stops.
        /// </summary>
        public Color GetColor(double unity)
        {
            // Negative values are clamped to 0, so they are colored as 0, or as no results if the
            // range starts above 0.
            if (unity < 0)
            {
                // for small fails...
                unity = 0;
            }
            else if (unity > DesignParameters.DefaultUnitySuccessLimit.DoubleValue)
            {
                return FailedBrush.Color;
            }
            else if (unity > mRangeEnd || unity < mRangeStart)
            {
                return NoResultsBrush.Color;
            }

            // Offsets from CurrentStops are compared with the position of unity as a fraction
            // along the data range. CurrentStops is null until UpdateGraphics has built it,
            // and Last()/First() throw if no stop lies on that side of unity.
            double pos = Math.Min(1.0, Math.Max(0.0, (unity - mRangeStart) / (mRangeEnd - mRangeStart)));
            // The stops at or below pos and at or above pos bracket it; when pos lies exactly on a
            // stop, both are that stop.
            var beforeIndex = CurrentStops.Where(n => n.Offset <= pos).OrderBy(n => n.Offset).Last();
            var afterIndex = CurrentStops.Where(n => n.Offset >= pos).OrderBy(n => n.Offset).First();
            float frac = 0.0F;
            // Equal offsets leave frac at 0, so the lower stop's color is used and no division by
            // zero happens.
            if (beforeIndex.Offset != afterIndex.Offset)
            {
                frac = (float)((pos - beforeIndex.Offset) / (afterIndex.Offset - beforeIndex.Offset));
            }
            // Each channel is interpolated linearly in scRGB. With only blue at 0 and green at 1
            // over range 0 to 1, unity 0.25 gives frac 0.25, a color three quarters blue and one
            // quarter green.
            float a = (afterIndex.Color.ScA - beforeIndex.Color.ScA) * frac + beforeIndex.Color.ScA;
            float r = (afterIndex.Color.ScR - beforeIndex.Color.ScR) * frac + beforeIndex.Color.ScR;
            float g = (afterIndex.Color.ScG - beforeIndex.Color.ScG) * frac + beforeIndex.Color.ScG;
            float b = (afterIndex.Color.ScB - beforeIndex.Color.ScB) * frac + beforeIndex.Color.ScB;
            return Color.FromScRgb(a, r, g, b);
        }

        /// <summary>
        /// Writes the selection ends above the thumbs without a unit suffix and positions the
        /// labels and the unity caption. It is skipped until the unit system is initialized or
        /// while the data range is empty.
        /// </summary>
        void UpdateRangeSliderLabels()
        {
            if (!IXRARIX.Core.Units.Unit.SystemIsInitialized)
            {
                return;
            }

            if (mRangeEnd - mRangeStart == 0)
                return;


            leftThumbLabel.Text = IXRARIX.Core.Units.Unit.show(mUnits, mCurrentSliderRangeStart,
                mUnitFormat,
                -1, IXRARIX.Core.Units.ETShowUnit.NO_UNIT);
            rightThumbLabel.Text = IXRARIX.Core.Units.Unit.show(mUnits, mCurrentSliderRangeEnd,
                mUnitFormat,
                -1, IXRARIX.Core.Units.ETShowUnit.NO_UNIT);

            double leftCenter = rangeSlider.leftThumbCenter;
            double rightCenter = rangeSlider.rightThumbCenter;

            // A label stays hidden while its thumb's center is NaN.
            leftThumbLabel.Visibility = Visibility.Hidden;
            if (!double.IsNaN(leftCenter))
            {
                double size = MakeFormatted(leftThumbLabel.Text, leftThumbLabel.FontFamily, leftThumbLabel.FontSize).Width;
                // The left label ends at the thumb's center and is pushed right to 0 if it would
                // start off the left edge, e.g. center 30 with text 40 wide gives margin 0.
                double xx = leftCenter - size;
                if (xx < 0)
                {
                    xx = 0;
                }
                leftThumbLabel.Visibility = Visibility.Visible;
                leftThumbLabel.HorizontalContentAlignment = HorizontalAlignment.Left;
                leftThumbLabel.HorizontalAlignment = HorizontalAlignment.Left;
                leftThumbLabel.Margin = new Thickness(xx, 0, 0, 0);
            }
            rightThumbLabel.Visibility = Visibility.Hidden;
            if (!double.IsNaN(rightCenter))
            {
                double size = MakeFormatted(rightThumbLabel.Text, rightThumbLabel.FontFamily, rightThumbLabel.FontSize).Width;
                // The right label also ends at its thumb's center. If that start point lies past
                // the slider's width, it is moved so the text ends at the slider's right edge.
                double xx = rightCenter - size;
                if (xx > rangeSlider.ActualWidth)
                {
                    xx = rangeSlider.ActualWidth - size;
                }
                rightThumbLabel.Visibility = Visibility.Visible;
                rightThumbLabel.HorizontalContentAlignment = HorizontalAlignment.Left;
                rightThumbLabel.HorizontalAlignment = HorizontalAlignment.Left;
                rightThumbLabel.Margin = new Thickness(xx, 0, 0, 0);
            }
            // The caption's side is chosen from the raw selection values, not from fractions of
            // the range: left when the selection starts above 0.45, right when it ends below 0.70,
            // centered otherwise.
            if (mCurrentSliderRangeStart > 0.45)
            {
                mUnityText.HorizontalAlignment = HorizontalAlignment.Left;
            }
            else if (mCurrentSliderRangeEnd < 0.70)
            {
                mUnityText.HorizontalAlignment = HorizontalAlignment.Right;
            }
            else
            {
                mUnityText.HorizontalAlignment = HorizontalAlignment.Center;
            }
        }

        /// <summary>
        /// Thumb centers move when the control resizes, so the labels are repositioned.
        /// </summary>
        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateRangeSliderLabels();
        }

        /// <summary>
        /// The brush is handed to mProcrastinator rather than raised here; the event goes out when
        /// the procrastinator calls Update.
        /// </summary>
        private void OnLinearGradientBrushChanged(System.Windows.Media.ImageBrush brush)
        {
            mProcrastinator.Start(brush);
        }

        private void Update(System.Windows.Media.ImageBrush brush)
        {
            LinearGradientBrushChangedEventArgs arg = new LinearGradientBrushChangedEventArgs(brush);
            arg.RoutedEvent = DesignContourBar.LinearGradientBrushChangedEvent;
            this.RaiseEvent(arg);
        }

        /// <summary>
        /// Bubbles up from this control, so any ancestor can listen for a new gradient brush.
        /// </summary>
        public static readonly RoutedEvent LinearGradientBrushChangedEvent =
            EventManager.RegisterRoutedEvent("LinearGradientBrushChanged",
            RoutingStrategy.Bubble, typeof(LinearGradientBrushChangedEventHandler),
            typeof(DesignContourBar));

        public event LinearGradientBrushChangedEventHandler LinearGradientBrushChanged
        {
            add { AddHandler(LinearGradientBrushChangedEvent, value); }
            remove { RemoveHandler(LinearGradientBrushChangedEvent, value); }
        }
        /// <summary>
        /// Drag state: the left button is down on the control, and the mouse has moved far enough
        /// to count as a drag.
        /// </summary>
        bool isLeftMouseButtonDownOnWindow = false;
        /// <summary>
        /// Screen coordinates are stored because the control moves during the drag, so positions
        /// relative to the control would shift under the mouse.
        /// </summary>
        Point origMouseDownPoint;
        Transform origTransform;
        bool isDraggingSelectionRect = false;
        /// <summary>
        /// The mouse must move more than 2 device-independent pixels before a press becomes a drag.
        /// </summary>
        double DragThreshold = 2;

        /// <summary>
        /// Records the press point and the current RenderTransform as the drag's starting state. It
        /// captures the mouse so moves and the release still arrive when the pointer leaves the
        /// control.
        /// </summary>
        private void UserControl_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                isLeftMouseButtonDownOnWindow = true;

                // Capture and track the mouse.
                Point pt = e.GetPosition(this);

                origMouseDownPoint = this.PointToScreen(pt);
                origTransform = this.RenderTransform;

                this.CaptureMouse();

                e.Handled = true;
            }
        }

        /// <summary>
        /// Shows the drag has started with a green border and a hand cursor after applying the
        /// first offset.
        /// </summary>
        private void InitDragSelectionRect(Point pt1, Point pt2)
        {
            UpdateDragSelectionRect(pt1, pt2);

            this.BorderBrush = new SolidColorBrush(Colors.Green);
            this.BorderThickness = new Thickness(2);

            this.Cursor = System.Windows.Input.Cursors.Hand;
        }

        /// <summary>
        /// Each call rebuilds the transform from the original one plus the total screen offset, so
        /// offsets never accumulate between moves.
        /// </summary>
        private void UpdateDragSelectionRect(Point pt1, Point pt2)
        {
            TranslateTransform translate = new TranslateTransform(pt2.X - pt1.X, pt2.Y - pt1.Y);
            TransformGroup transGroup = new TransformGroup();
            transGroup.Children.Add(origTransform);
            transGroup.Children.Add(translate);
            this.RenderTransform = transGroup;
        }

        /// <summary>
        /// Moves the control while dragging; otherwise, once the button is down and the pointer
        /// passes DragThreshold, it starts the drag.
        /// </summary>
        private void UserControl_MouseMove(object sender, MouseEventArgs e)
        {
            if (this.isDraggingSelectionRect)
            {
                // Update the position of the visual feedback rectangle.
                Point pt = e.GetPosition(this);
                Point translatedPt = this.PointToScreen(pt);
                UpdateDragSelectionRect(origMouseDownPoint, translatedPt);
                e.Handled = true;
                return;
            }

            if (this.isLeftMouseButtonDownOnWindow)
            {
                Point pt = e.GetPosition(this);
                Point translatedPt = this.PointToScreen(pt);

                double dragDistance = Math.Abs((translatedPt - origMouseDownPoint).Length);
                if (dragDistance > DragThreshold)
                {
                    // When the mouse has been dragged more than the threshold value, commence dragging the selection rectangle.
                    isDraggingSelectionRect = true;
                    InitDragSelectionRect(origMouseDownPoint, translatedPt);
                }
                e.Handled = true;
            }

        }

        /// <summary>
        /// Ends a drag or a plain press; the last RenderTransform stays, so the control remains
        /// where it was dropped.
        /// </summary>
        private void UserControl_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                if (this.isDraggingSelectionRect || this.isLeftMouseButtonDownOnWindow)
                {
                    EndDragSelection();
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Clears both drag flags, releases capture and restores the idle border and cursor.
        /// </summary>
        private void EndDragSelection()
        {
            isLeftMouseButtonDownOnWindow = false;
            isDraggingSelectionRect = false;
            ReleaseMouseCapture();

            this.BorderBrush = new SolidColorBrush(Colors.White);
            this.BorderThickness = new Thickness(0);

            this.Cursor = System.Windows.Input.Cursors.Arrow;
        }

        private SolidColorBrush CreateBrush(Color brushColor)
        {
            return new SolidColorBrush(brushColor);
        }

        /// <summary>
        /// Width must be set for UpdateGraphics to draw. SetData runs only if no instance has built
        /// a gradient brush yet, because mGradientBrush is static.
        /// </summary>
        private void rangeSlider_Loaded(object sender, RoutedEventArgs e)
        {
            this.Width = 450;
            if (mGradientBrush == null) SetData(0, 1, ETUnit.UNITLESS_UNIT);
            UpdateRangeSliderLabels();
        }

        /// <summary>
        /// Opens the range dialog at the control's top-left screen corner with the current
        /// selection, full range and units. If the dialog is accepted, its Start and End become the
        /// slider selection.
        /// </summary>
        private void Line_MouseButtonUp(object sender, MouseButtonEventArgs e)
        {
            Window win = Window.GetWindow(this);
            Point screenPt = this.PointToScreen(new Point(0, 0));
            RangeEditDialog redo = new RangeEditDialog(mCurrentSliderRangeStart, mCurrentSliderRangeEnd, mRangeStart, mRangeEnd, mUnits);
            redo.Top = screenPt.Y;
            redo.Left = screenPt.X;
            redo.Owner = win;

            if (redo.ShowDialog() == true)
            {
                this.rangeSlider.RangeStartSelected = redo.Start;
                this.rangeSlider.RangeStopSelected = redo.End;
                // Layout is updated first so the thumb centers read by UpdateRangeSliderLabels
                // match the new selection.
                this.rangeSlider.UpdateLayout();
                UpdateRangeSliderLabels();
            }
        }
    }

    /// <summary>
    /// An editable multi-line text box in a popup placed at the mouse pointer. Its Text is readable
    /// after the popup closes.
    /// </summary>
    public class MultilinePopup
    {
        Popup msgPopup;
        TextBox tb1;
        /// <summary>
        /// Opens the popup immediately, 40 pixels to the right of the pointer, with the text box
        /// sized between minimumSize and twice it. Because StaysOpen is false it closes on an
        /// outside click, which invokes the caller's closed handler.
        /// </summary>
        public MultilinePopup(UIElement parent, Size minimumSize, string text, EventHandler closed)
        {
            this.tb1 = new TextBox();
            this.msgPopup = new Popup();
            this.msgPopup.Placement = PlacementMode.MousePoint;
            this.msgPopup.PlacementTarget = parent;
            this.tb1.AcceptsReturn = true;
            this.tb1.BorderBrush = Brushes.Black;
            this.tb1.BorderThickness = new Thickness(2);
            this.tb1.MinHeight = minimumSize.Height;
            this.tb1.MinWidth = minimumSize.Width;
            this.tb1.MaxHeight = 2 * this.tb1.MinHeight;
            this.tb1.MaxWidth = 2 * this.tb1.MinWidth;
            this.tb1.TextWrapping = TextWrapping.Wrap;
            this.tb1.Text = text;
            this.msgPopup.Child = this.tb1;
            this.msgPopup.IsEnabled = true;
            this.msgPopup.StaysOpen = false;
            this.msgPopup.IsOpen = true;
            this.msgPopup.HorizontalOffset = 40;
            this.tb1.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            this.tb1.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
            this.msgPopup.Closed += closed;
            this.tb1.Focus();
        }

        /// <summary>
        /// Reopens the popup after it has closed and focuses the text box again, keeping any text
        /// already typed.
        /// </summary>
        public void Open()
        {
            this.msgPopup.IsOpen = true;
            this.tb1.Focus();
        }

        public string Text
        {
            get { return this.tb1.Text; }
        }
    }
}
