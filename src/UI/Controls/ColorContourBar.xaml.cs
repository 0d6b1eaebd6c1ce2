/*
 * Shows a horizontal colour legend for a numeric result range, with a two-thumb slider that picks
 * a sub-range, and turns that selection into a 128-pixel gradient image brush that is raised to
 * ancestors through a bubbling routed event. SetData fixes the full range, units and title, resets
 * the selection to the whole range and builds the brush. After that, each selection change from
 * the slider stores the new bounds and rebuilds the brush through MakeStops and CreateImageBrush.
 * The stops grey out the parts of the range outside the selection and draw either a continuous
 * ramp or equal-width colour bands. Value labels are placed from measured text widths, and the
 * whole control can be dragged with the left mouse button.
 */
using IXRARIX.Core.Units;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;

namespace IXRARIX.UI.Controls
{
    public partial class ColorContourBar : UserControl
    {
        /// <summary>
        /// Bubbling, so a containing element can handle the brush change without holding a
        /// reference to this control; the CLR event further down wraps it.
        /// </summary>
        public static readonly RoutedEvent LinearGradientBrushChangedEvent =
            EventManager.RegisterRoutedEvent("LinearGradientBrushChanged", RoutingStrategy.Bubble,
                typeof(LinearGradientBrushChangedEventHandler),
                typeof(ColorContourBar));

        /// <summary>
        /// Full data range set by SetData; gradient offsets 0 to 1 stand for this span.
        /// </summary>
        private double mRangeStart;
        private double mRangeEnd;
        /// <summary>
        /// Selected sub-range reported by the slider; MakeStops greys out everything outside it,
        /// and the thumb labels show these values.
        /// </summary>
        private double mCurrentSliderRangeStart;
        private double mCurrentSliderRangeEnd;

        private ETUnit mUnits;
        private ImageBrush mGradientBrush = null;
        /// <summary>
        /// Band count: below 1 gives a continuous ramp, and 1 or more gives that many flat colour
        /// bands. A value from 3 to 6 also sets how many sections the intermediate labels divide
        /// the selection into.
        /// </summary>
        private int mColorStopCount;
        /// <summary>
        /// Colour of the top end of every ramp, also used for the border shown while dragging.
        /// </summary>
        private System.Windows.Media.Color mLastColor = Colors.Red;
        private string mName = "";
        /// <summary>
        /// Static, so one flag is shared by every instance; it is true only while a SetData call
        /// reconfigures the slider.
        /// </summary>
        public static bool mInSetup = false;

        /// <summary>
        /// Format for every value label; SetData switches it to scientific for spans narrower than
        /// 1e-6.
        /// </summary>
        private ETUnitFormat mUnitFormat;
        public ColorContourBar()
        {          
            // Placeholder range of -100 to 1000 gives the slider a valid span before SetData is
            // called.
            string title = "Color Contour Slider";
            double startVal = -100.0;
            double endVal = 1000.0;
            InitializeComponent();
            // The handler is attached before the range properties below are assigned, so any
            // selection change those assignments raise already reaches
            // RangeSliderRangeSelectionChanged.
            rangeSlider.RangeSelectionChanged += new RangeSelectionChangedEventHandler(RangeSliderRangeSelectionChanged);
            rangeSlider.RangeStart = startVal;
            rangeSlider.RangeStop = endVal;
            mRangeStart = startVal;
            mRangeEnd = endVal;
            rangeSlider.RangeStartSelected = startVal;
            rangeSlider.RangeStopSelected = endVal;
            // Smallest selection the slider allows is 1% of the span, here (1000 - (-100)) / 100 =
            // 11.
            rangeSlider.MinRange = (endVal - startVal) / 100.0;
            titleValue.Text = title;
            // "{0,-10:0.00}" left-aligns in a 10-character field with two decimals, so -100
            // becomes "-100.00" followed by three spaces.
            rangeSliderStartValue.Text = String.Format("{0,-10:0.00}", startVal);
            rangeSliderEndValue.Text = String.Format("{0,-10:0.00}", endVal);
            mUnitFormat = ETUnitFormat.NICE_UNIT;
            mUnits = ETUnit.UNITLESS_UNIT;
            mColorStopCount = 0;
            mLastColor = Colors.Red;
            // Label positions depend on laid-out thumb positions, so they are placed again
            // whenever visibility changes to visible.
            this.IsVisibleChanged += ColorContourBar_IsVisibleChanged;
        }


        /// <summary>
        /// Units last given to SetData; unitless until then.
        /// </summary>
        public ETUnit Units
        {
            get
            {
                return mUnits;
            }
        }



        public string ResultName
        {
            get
            {
                return mName;
            }
        }

        /// <summary>
        /// Only stores the count and forwards it to the slider; the brush is not rebuilt, so the
        /// new banding appears at the next selection change or SetData.
        /// </summary>
        public void SetColorBandSteps(int value)
        {
            mColorStopCount = value;
            this.rangeSlider.SetColorBandSteps(value);
        }

        /// <summary>
        /// Only stores the colour: the slider is not told and the brush is not rebuilt. SetData
        /// overwrites it with its own argument.
        /// </summary>
        public void SetLastColor(System.Windows.Media.Color lastColor)
        {
            mLastColor = lastColor;
        }

        /// <summary>
        /// Null until the first SetData, because the constructor builds no brush.
        /// </summary>
        public ImageBrush CurrentGradientBrush()
        {
            return mGradientBrush;
        }

        /// <summary>
        /// Four stops at 0, 0.333, 0.667 and 1; GetRelativeColor samples this ramp, so banded
        /// colours follow the same blue, green, yellow progression ending in lastColor.
        /// </summary>
        public static GradientStopCollection DefaultStops(System.Windows.Media.Color lastColor)
        {
            return new GradientStopCollection
            {
                new GradientStop(Colors.Blue, 0.0),
                new GradientStop(Colors.Green, 0.333),
                new GradientStop(Colors.Yellow, 0.667),
                new GradientStop(lastColor, 1.0)
            };
        }

        /// <summary>
        /// Same offsets as the ramp above, with all four colours supplied by the caller.
        /// </summary>
        public static GradientStopCollection DefaultStops(
            System.Windows.Media.Color startColor,
            System.Windows.Media.Color oneThirdColor,
            System.Windows.Media.Color twoThirdsColor,
            System.Windows.Media.Color lastColor)
        {
            return new GradientStopCollection
            {
                new GradientStop(startColor, 0.0),
                new GradientStop(oneThirdColor, 0.333),
                new GradientStop(twoThirdsColor, 0.667),
                new GradientStop(lastColor, 1.0)
            };
        }

        /// <summary>
        /// Offsets 0 to 1 stand for rangeStart to rangeEnd: grey before the selection, colours
        /// across it, then lastColor and grey after it. Pairs of stops 0.001 apart give sharp edges
        /// instead of fades. Example: range 0..100, selection 20..80, stopCount 0 gives grey at 0
        /// and 0.199, blue at 0.2 and 0.201, green 0.4, yellow 0.6, lastColor 0.799 and 0.8, and
        /// grey 0.801 and 1.0.
        /// </summary>
        public static GradientStopCollection MakeStops(double sliderRangeStart, double rangeStart,
                                                double sliderRangeEnd, double rangeEnd,
                                                int stopCount, List<Tuple<string, double>> descreteStops,
                                                System.Windows.Media.Color lastColor)
        {
            GradientStopCollection a = new GradientStopCollection();
            double rangeSpan = (rangeEnd - rangeStart);

            // A zero or inverted full range yields an empty collection, so a brush made from it
            // has no colour stops.
            if (rangeSpan <= 0)
            {
                return a;
            }
            double startOffset = 0.0;
            double epsilon = 0.001;
            // When the selection starts at the range start there is no leading grey, and
            // startOffset stays 0.
            if (sliderRangeStart > rangeStart)
            {
                a.Add(new GradientStop(Colors.Gray, 0.0));
                startOffset = (sliderRangeStart - rangeStart) / rangeSpan;
                a.Add(new GradientStop(Colors.Gray, startOffset - epsilon));
            }
            // Selection width as a fraction of the full range, e.g. (80 - 20) / 100 = 0.6.
            double spanLength = (sliderRangeEnd - sliderRangeStart) / rangeSpan;
            // Continuous case: blue, green and yellow a third of the selection apart; the
            // lastColor stops added after this branch complete the ramp.
            if (stopCount < 1 && descreteStops == null)
            {
                a.Add(new GradientStop(Colors.Blue, startOffset));
                a.Add(new GradientStop(Colors.Blue, startOffset + epsilon));
                startOffset += spanLength / 3.0;
                a.Add(new GradientStop(Colors.Green, startOffset));
                startOffset += spanLength / 3.0;
                a.Add(new GradientStop(Colors.Yellow, startOffset));
                startOffset += spanLength / 3.0;
            }
            else
			{
                // A non-empty discrete list overrides stopCount with its length; only its count is
                // used here.
                if ((null != descreteStops) && (descreteStops.Count() > 0))
                {
                    stopCount = descreteStops.Count();
                }
                // Each band gets two stops of one colour, at its start and end, so it is flat.
                // Example: 3 bands over 0.6 are 0.2 wide each, coloured from the ramp at 0, 0.5
                // and 1.
                double stopSpanLength = spanLength / stopCount;
                for (int i = 0; i < stopCount; i++)
                {
                    System.Windows.Media.Color stopColor = GetRelativeColor(0, lastColor);
                    // With a single band the divisor stopCount - 1 would be zero, so that band
                    // takes the ramp colour at 0.
                    if (stopCount > 1)
                    {
                        stopColor = GetRelativeColor(i / ((double)(stopCount - 1)), lastColor);
                    }
                    a.Add(new GradientStop(stopColor, startOffset));
                    startOffset += stopSpanLength;
                    a.Add(new GradientStop(stopColor, startOffset));
                }
            }

            // The lastColor stops and grey tail are appended whenever stopCount is not 1,
            // including the continuous case where it is 0. With a single band, no stops follow
            // that band.
            if (stopCount != 1)
            {
                a.Add(new GradientStop(lastColor, startOffset - epsilon));
                a.Add(new GradientStop(lastColor, startOffset));
                // The grey tail is added only when the selection ends before the range end.
                if (startOffset < 1.0)
                {
                    a.Add(new GradientStop(Colors.Gray, startOffset + epsilon));
                    a.Add(new GradientStop(Colors.Gray, 1.0));
                }
            }
            return a;
        }

        /// <summary>
        /// Same layout as the other overload. The three extra colours replace blue, green and
        /// yellow only in the continuous branch; the banded branch still samples the default ramp
        /// through GetRelativeColor.
        /// </summary>
        public static GradientStopCollection MakeStops(double sliderRangeStart, double rangeStart,
                                                        double sliderRangeEnd, double rangeEnd,
                                                        int stopCount, List<Tuple<string, double>> descreteStops,
                                                        System.Windows.Media.Color firstColor,
                                                        System.Windows.Media.Color oneThirdColor,
                                                        System.Windows.Media.Color twoThirdsColor,
                                                        System.Windows.Media.Color lastColor)

        {
            GradientStopCollection a = new GradientStopCollection();
            double rangeSpan = (rangeEnd - rangeStart);

            if (rangeSpan <= 0)
            {
                return a;
            }
            double startOffset = 0.0;
            double epsilon = 0.001;
            if (sliderRangeStart > rangeStart)
            {
                a.Add(new GradientStop(Colors.Gray, 0.0));
                startOffset = (sliderRangeStart - rangeStart) / rangeSpan;
                a.Add(new GradientStop(Colors.Gray, startOffset - epsilon));
            }
            double spanLength = (sliderRangeEnd - sliderRangeStart) / rangeSpan;
            if (stopCount < 1 && descreteStops == null)
            {
                a.Add(new GradientStop(firstColor, startOffset));
                a.Add(new GradientStop(firstColor, startOffset + epsilon));
                startOffset += spanLength / 3.0;
                a.Add(new GradientStop(oneThirdColor, startOffset));
                startOffset += spanLength / 3.0;
                a.Add(new GradientStop(twoThirdsColor, startOffset));
                startOffset += spanLength / 3.0;
            }
            else
            {
                if ((null != descreteStops) && (descreteStops.Count() > 0))
                {
                    stopCount = descreteStops.Count();
                }
                double stopSpanLength = spanLength / stopCount;
                for (int i = 0; i < stopCount; i++)
                {
                    System.Windows.Media.Color stopColor = GetRelativeColor(0, lastColor);
                    if (stopCount > 1)
                    {
                        stopColor = GetRelativeColor(i / ((double)(stopCount - 1)), lastColor);
                    }
                    a.Add(new GradientStop(stopColor, startOffset));
                    startOffset += stopSpanLength;
                    a.Add(new GradientStop(stopColor, startOffset));
                }
            }

            if (stopCount != 1)
            {
                a.Add(new GradientStop(lastColor, startOffset - epsilon));
                a.Add(new GradientStop(lastColor, startOffset));
                if (startOffset < 1.0)
                {
                    a.Add(new GradientStop(Colors.Gray, startOffset + epsilon));
                    a.Add(new GradientStop(Colors.Gray, 1.0));
                }
            }
            return a;
        }

        /// <summary>
        /// Interpolates the default ramp at an offset from 0 to 1. The search starts from the first
        /// and last stops, and the loop narrows them to the nearest stop strictly below and
        /// strictly above the offset. Each channel is then blended linearly. Example: 0.5 lies
        /// between green at 0.333 and yellow at 0.667, giving a weight of (0.5 - 0.333) / 0.334 ≈
        /// 0.5. Offset 0 gives blue exactly and offset 1 gives lastColor exactly.
        /// </summary>
        public static System.Windows.Media.Color GetRelativeColor(double offset, System.Windows.Media.Color lastColor)
        {
            GradientStopCollection gsc = DefaultStops(lastColor);
            GradientStop gsLower = gsc.Where(w => w.Offset == gsc.Min(m => m.Offset)).First();
            GradientStop gsUpper = gsc.Where(w => w.Offset == gsc.Max(m => m.Offset)).First();
            foreach (GradientStop stop in gsc)
            {
                if ((stop.Offset < offset) && (stop.Offset > gsLower.Offset))
                {
                    gsLower = stop;
                }
                if ((stop.Offset > offset) && (stop.Offset < gsUpper.Offset))
                {
                    gsUpper = stop;
                }
            }
            // Sc channels are linear-light floats, so the blend happens in linear space rather
            // than on sRGB bytes.
            return new System.Windows.Media.Color()
            {
                ScA = (float)((((offset - gsLower.Offset) * (gsUpper.Color.ScA - gsLower.Color.ScA)) / (gsUpper.Offset - gsLower.Offset)) + gsLower.Color.ScA),
                ScR = (float)((((offset - gsLower.Offset) * (gsUpper.Color.ScR - gsLower.Color.ScR)) / (gsUpper.Offset - gsLower.Offset)) + gsLower.Color.ScR),
                ScG = (float)((((offset - gsLower.Offset) * (gsUpper.Color.ScG - gsLower.Color.ScG)) / (gsUpper.Offset - gsLower.Offset)) + gsLower.Color.ScG),
                ScB = (float)((((offset - gsLower.Offset) * (gsUpper.Color.ScB - gsLower.Color.ScB)) / (gsUpper.Offset - gsLower.Offset)) + gsLower.Color.ScB)
            };
        }

        public double RangeStart
        {
            get
            {
                return mRangeStart;
            }
        }

        public double RangeEnd
        {
            get
            {
                return mRangeEnd;
            }
        }



        /// <summary>
        /// Replaces the range, units, title and top colour, resets the selection to the whole range
        /// and builds the brush from MakeStops.
        /// </summary>
        public void SetData(double _wMin, double _wMax, string _resultName, ETUnit _units, System.Windows.Media.Color lastColor)
        {
            mInSetup = true;
            mLastColor = lastColor;
            rangeSlider.SetLastColor(mLastColor);
            // A zero or inverted range is widened to 1e-6 above the minimum, so the slider and
            // MakeStops get a positive span; min = max = 5 becomes 5 to 5.000001.
            if ((_wMax - _wMin) <= 0.0)
            {
                _wMax = _wMin + 0.000001;
            }
            rangeSlider.RangeStart = _wMin;
            rangeSlider.RangeStop = _wMax;
            mRangeStart = _wMin;
            mRangeEnd = _wMax;
            rangeSlider.RangeStartSelected = _wMin;
            rangeSlider.RangeStopSelected = _wMax;
            // Minimum selection is 1% of the span, e.g. 0.5 for a range of 0 to 50.
            rangeSlider.MinRange = (_wMax - _wMin) / 100.0;
            mUnits = _units;
            mName = _resultName;
            // Unitless results show the bare name; others append the unit in brackets.
            if (ETUnit.UNITLESS_UNIT == mUnits)
            {
                titleValue.Text = _resultName;
            }
            else
            {
                titleValue.Text = String.Format("{0} [{1}]", _resultName, Unit.showUnit(mUnits));
            }
            // Spans under 1e-6 switch every value label to scientific format.
            if (Math.Abs(_wMax - _wMin) < 0.000001)
            {
                mUnitFormat = ETUnitFormat.SCIENTIFIC_UNIT;
            }
            else
            {
                mUnitFormat = ETUnitFormat.NICE_UNIT;
            }
            rangeSliderStartValue.Text = Unit.show(mUnits, _wMin, mUnitFormat, -1, ETShowUnit.NO_UNIT);
            rangeSliderEndValue.Text = Unit.show(mUnits, _wMax, mUnitFormat, -1, ETShowUnit.NO_UNIT);
            // The selection is reset to the full range, so MakeStops adds no grey here.
            mCurrentSliderRangeEnd = mRangeEnd;
            mCurrentSliderRangeStart = mRangeStart;

            // UpdateGraphics returns before replacing this brush when Width is NaN, which is the
            // WPF default when no Width is set. In that case this is the brush
            // CurrentGradientBrush returns, and no change event is raised.
            mGradientBrush = CreateImageBrush(new LinearGradientBrush
            {
                GradientStops = MakeStops(mCurrentSliderRangeStart, mRangeStart, mCurrentSliderRangeEnd, mRangeEnd, this.mColorStopCount, null, mLastColor),
                StartPoint = new System.Windows.Point(0.0, 0.0),
                EndPoint = new System.Windows.Point(1.0, 0.0),
                MappingMode = BrushMappingMode.RelativeToBoundingBox,
                ColorInterpolationMode = ColorInterpolationMode.SRgbLinearInterpolation,
                SpreadMethod = GradientSpreadMethod.Pad
            });
            mInSetup = false;
            // Called without a brush, so it rebuilds from MakeStops and raises the change event.
            UpdateGraphics();
        }

        /// <summary>
        /// Like the other overload, except that the brush is a plain four-colour gradient over the
        /// whole width, with no grey and no banding. Only lastColor is stored, so a later selection
        /// change rebuilds the brush from MakeStops with the default ramp.
        /// </summary>
        public void SetData(double _wMin, double _wMax, string _resultName, ETUnit _units, 
                            System.Windows.Media.Color firstColor, 
                            System.Windows.Media.Color oneThirdColor,
                            System.Windows.Media.Color twoThirdsColor,
                            System.Windows.Media.Color lastColor)
        {
            mInSetup = true;
            mLastColor = lastColor;
            rangeSlider.SetLastColor(mLastColor);
            if ((_wMax - _wMin) <= 0.0)
            {
                _wMax = _wMin + 0.000001;
            }
            rangeSlider.RangeStart = _wMin;
            rangeSlider.RangeStop = _wMax;
            mRangeStart = _wMin;
            mRangeEnd = _wMax;
            rangeSlider.RangeStartSelected = _wMin;
            rangeSlider.RangeStopSelected = _wMax;
            rangeSlider.MinRange = (_wMax - _wMin) / 100.0;
            mUnits = _units;
            mName = _resultName;
            if (ETUnit.UNITLESS_UNIT == mUnits)
            {
                titleValue.Text = _resultName;
            }
            else
            {
                titleValue.Text = String.Format("{0} [{1}]", _resultName, Unit.showUnit(mUnits));
            }
            if (Math.Abs(_wMax - _wMin) < 0.000001)
            {
                mUnitFormat = ETUnitFormat.SCIENTIFIC_UNIT;
            }
            else
            {
                mUnitFormat = ETUnitFormat.NICE_UNIT;
            }
            rangeSliderStartValue.Text = Unit.show(mUnits, _wMin, mUnitFormat, -1, ETShowUnit.NO_UNIT);
            rangeSliderEndValue.Text = Unit.show(mUnits, _wMax, mUnitFormat, -1, ETShowUnit.NO_UNIT);
            mCurrentSliderRangeEnd = mRangeEnd;
            mCurrentSliderRangeStart = mRangeStart;

            mGradientBrush = CreateImageBrush(new LinearGradientBrush
            {
                GradientStops = DefaultStops(firstColor, oneThirdColor, twoThirdsColor, lastColor),
                StartPoint = new System.Windows.Point(0.0, 0.0),
                EndPoint = new System.Windows.Point(1.0, 0.0),
                MappingMode = BrushMappingMode.RelativeToBoundingBox,
                ColorInterpolationMode = ColorInterpolationMode.SRgbLinearInterpolation,
                SpreadMethod = GradientSpreadMethod.Pad
            });
            mInSetup = false;
            // Passing the brush makes UpdateGraphics raise it as built here, instead of rebuilding
            // from MakeStops.
            UpdateGraphics(mGradientBrush);
        }

        /// <summary>
        /// Rasterises the gradient into a 128 by 1 pixel bitmap at 96 dpi and wraps it in an
        /// ImageBrush. Each pixel covers 1/128 ≈ 0.0078 of the range, which is wider than the 0.001
        /// gaps MakeStops uses for hard edges.
        /// </summary>
        public static ImageBrush CreateImageBrush(LinearGradientBrush linearGradientBrush)
        {
            // Create a rectangle and fill it with the LinearGradientBrush. 
            Rectangle rectangle = new Rectangle();
            // The rectangle is sized to match the bitmap, so the gradient spans exactly the 128
            // rendered pixels.
            rectangle.Fill = linearGradientBrush;
            int width = 128;
            int height = 1;
            rectangle.Width = width;
            rectangle.Height = height;

            // Measure and Arrange the rectangle so it gets rendered. 
            rectangle.Measure(new System.Windows.Size(Double.PositiveInfinity, Double.PositiveInfinity));
            rectangle.Arrange(new Rect(0, 0, width, height));

            // Create a rendering of the rectangle as a RenderTargetBitmap. 
            RenderTargetBitmap renderTarget = new RenderTargetBitmap(width, height, 96, 96, PixelFormats.Pbgra32);
            renderTarget.Render(rectangle);

            // Create an ImageBrush from the rendering of the rectangle. 
            return new ImageBrush(renderTarget)
            {
                ViewportUnits = BrushMappingMode.Absolute
            };
        }

        /// <summary>
        /// Zero-width or inverted selections are ignored. Otherwise the bounds are stored before
        /// UpdateGraphics, because MakeStops and the labels read these fields.
        /// </summary>
        private void RangeSliderRangeSelectionChanged(object sender, RangeSelectionChangedEventArgs e)
        {
            if (e.NewRangeStart >= e.NewRangeStop)
            {
                return;
            }
            mCurrentSliderRangeEnd = e.NewRangeStop;
            mCurrentSliderRangeStart = e.NewRangeStart;
            UpdateGraphics();
        }

        /// <summary>
        /// Without a brush, the brush is rebuilt from the default ramp over the current selection.
        /// </summary>
        private void UpdateGraphics(ImageBrush brush = null)
        {
            // Width is NaN unless set explicitly, so a control sized only by its layout skips the
            // labels, the brush rebuild and the event here.
            if (Double.IsNaN(this.Width))
            {
                return;
            }
            // With no positive span there is nothing to map.
            if ((mRangeEnd - mRangeStart) <= 0.0)
            {
                return;
            }
            UpdateRangeSliderLabels();

            // A supplied brush is used as is; otherwise the brush is rebuilt for the current
            // selection.
            mGradientBrush = brush ?? CreateImageBrush(new LinearGradientBrush
            {
                GradientStops = MakeStops(mCurrentSliderRangeStart, mRangeStart, mCurrentSliderRangeEnd, mRangeEnd, this.mColorStopCount, null, mLastColor),
                StartPoint = new System.Windows.Point(0.0, 0.0),
                EndPoint = new System.Windows.Point(1.0, 0.0),
                MappingMode = BrushMappingMode.RelativeToBoundingBox,
                ColorInterpolationMode = ColorInterpolationMode.SRgbLinearInterpolation,
                SpreadMethod = GradientSpreadMethod.Pad
            });
            // The event is raised on every call that passes the guards, even if the stops are
            // unchanged.
            LinearGradientBrushChangedEventArgs e = new LinearGradientBrushChangedEventArgs(mGradientBrush);
            OnLinearGradientBrushChanged(e);
        }

        /// <summary>
        /// Used only to measure text widths for placing labels. The en-US culture, black brush and
        /// pixels-per-dip of 1.0 do not affect what the labels show.
        /// </summary>
        private System.Windows.Media.FormattedText MakeFormatted(string text, FontFamily family, double size)
        {
            return new System.Windows.Media.FormattedText(
                text,
                System.Globalization.CultureInfo.GetCultureInfo("en-us"),
                FlowDirection.LeftToRight,
                new Typeface(family.ToString()),
                size, 
                System.Windows.Media.Brushes.Black,
                1.0);
        }

        /// <summary>
        /// Places the left and right labels so each ends at its thumb centre, then adds
        /// intermediate values at even fractions between the thumbs, skipping any that would
        /// overlap.
        /// </summary>
        private void UpdateRangeSliderLabels()
        {
            // Values are formatted through Unit.show, so nothing is done until the unit system
            // reports it is initialised.
            if (!(IXRARIX.Core.Units.Unit.SystemIsInitialized))
            {
                return;
            }
            // Without a PresentationSource the slider is not in a displayed tree, so its thumb
            // centres and ActualWidth have not been laid out for display.
            if (PresentationSource.FromVisual(rangeSlider) == null)
            {
                return;
            }
            if ((mRangeEnd - mRangeStart) == 0.0)
            {
                return;
            }
            leftThumbLabel.Text = Unit.show(mUnits, mCurrentSliderRangeStart, mUnitFormat, -1, ETShowUnit.NO_UNIT);
            rightThumbLabel.Text = Unit.show(mUnits, mCurrentSliderRangeEnd, mUnitFormat, -1, ETShowUnit.NO_UNIT);
            // Thumb centres are in slider pixels and can be NaN; the NaN cases are handled below.
            double leftSpot = rangeSlider.leftThumbCenter;
            double rightSpot = rangeSlider.rightThumbCenter;

            leftThumbLabel.Visibility = Visibility.Hidden;
            double lowestEndPoint = leftSpot;
            if (!Double.IsNaN(leftSpot))
            {
                // The label's right edge goes at the thumb centre, clamped at 0: a thumb at 10
                // with text 40 wide gives -30, which becomes 0.
                double leftWidth = MakeFormatted(leftThumbLabel.Text, leftThumbLabel.FontFamily, leftThumbLabel.FontSize).Width;
                double leftPos = leftSpot - leftWidth;
                if (leftPos < 0.0)
                {
                    leftPos = 0.0;
                }
                // Intermediate labels must start after thumb centre plus label width: for a thumb
                // at 50 and width 30, that means after 80. If leftSpot is NaN, this stays NaN,
                // every comparison with it is false, and no intermediate labels are drawn.
                lowestEndPoint += leftWidth;
                leftThumbLabel.Visibility = Visibility.Visible;
                leftThumbLabel.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Left;
                leftThumbLabel.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                leftThumbLabel.Margin = new Thickness(leftPos, 0, 0, 0);
            }

            rightThumbLabel.Visibility = Visibility.Hidden;
            double highestStartPoint = rightSpot;
            // The right label stays hidden when its thumb centre is NaN or not positive.
            if (!Double.IsNaN(rightSpot) && rightSpot > 0)
            {
                double rightWidth = MakeFormatted(rightThumbLabel.Text, rightThumbLabel.FontFamily, rightThumbLabel.FontSize).Width;
                double rightPos = rightSpot - rightWidth;
                // A label that would start past the slider's width is pulled back so it ends at
                // that width.
                if (rightPos > this.rangeSlider.ActualWidth)
                {
                    rightPos = this.rangeSlider.ActualWidth - rightWidth;
                }
                // The right label's left edge; intermediate labels must end before it. A thumb at
                // 300 with text 40 wide gives 260.
                highestStartPoint -= rightWidth;
                rightThumbLabel.Visibility = Visibility.Visible;
                rightThumbLabel.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Left;
                rightThumbLabel.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                rightThumbLabel.Margin = new Thickness(rightPos, 0, 0, 0);
            }
            // Intermediate labels are rebuilt from scratch on each call.
            this.mTextGrid.Children.Clear();

            // Four sections (three labels) by default. A band count from 3 to 6 puts labels at the
            // band boundaries instead: 5 bands give labels at 20%, 40%, 60% and 80%.
            int stopCount = 4;
            if (this.mColorStopCount > 2 && this.mColorStopCount < 7)
            {
                stopCount = this.mColorStopCount;
            }

            // NaN thumb centres fall back to the slider ends for spacing only.
            double leftThumbPos = leftSpot;
            if (double.IsNaN(leftThumbPos))
            {
                leftThumbPos = 0.0;
            }

            double rightThumbPos = rightSpot;
            if (double.IsNaN(rightThumbPos))
            {
                rightThumbPos = this.rangeSlider.ActualWidth;
            }
            double slength = rightThumbPos - leftThumbPos;
            double lowestStartPoint = lowestEndPoint;
            // Example: selection 0 to 100, four sections, thumbs at 0 and 400. Value 25 is centred
            // at pixel 100, so text 30 wide starts at 85.
            for (int i = 1; i < stopCount; i++)
            {
                double relSpotWidth = ((double)i) / (stopCount);
                double relSpotValue = (mCurrentSliderRangeStart) + ((mCurrentSliderRangeEnd - mCurrentSliderRangeStart) * relSpotWidth);
                string relSpotText = Unit.show(this.mUnits, relSpotValue, this.mUnitFormat, -1, ETShowUnit.NO_UNIT);
                double textWidth = MakeFormatted(relSpotText, leftThumbLabel.FontFamily, leftThumbLabel.FontSize).Width;
                double relSpotPos = leftThumbPos + (relSpotWidth * slength) - (textWidth / 2.0);
                // A label is added only if it starts after the left label or the previous added
                // label and ends before the right label. lowestStartPoint then moves to its right
                // edge, and labels that do not fit are skipped rather than shifted.
                if ((relSpotPos > lowestStartPoint) && ((relSpotPos + textWidth) < highestStartPoint))
                {
                    // Copies the left label's font, colours and border so all value labels match.
                    TextBox relSpotLabel = new TextBox();
                    relSpotLabel.FontFamily = leftThumbLabel.FontFamily;
                    relSpotLabel.FontSize = leftThumbLabel.FontSize;
                    relSpotLabel.Background = leftThumbLabel.Background;
                    relSpotLabel.Foreground = leftThumbLabel.Foreground;
                    relSpotLabel.BorderBrush = leftThumbLabel.BorderBrush;
                    relSpotLabel.BorderThickness = leftThumbLabel.BorderThickness;
                    relSpotLabel.Text = relSpotText;
                    relSpotLabel.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Left;
                    relSpotLabel.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                    relSpotLabel.Margin = new Thickness(relSpotPos, 0, 0, 0);
                    relSpotLabel.ToolTip = "Value At This Position";
                    this.mTextGrid.Children.Add(relSpotLabel);
                    lowestStartPoint = relSpotPos + textWidth;
                }
            }
        }

        /// <summary>
        /// Thumb pixel positions change with size, so the labels are re-placed. The brush is not
        /// rebuilt because it is stretched rather than sized in pixels.
        /// </summary>
        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateRangeSliderLabels();
        }

        /// <summary>
        /// RaiseEvent routes by the RoutedEvent stored on the args, so it is set before raising.
        /// </summary>
        private void OnLinearGradientBrushChanged(LinearGradientBrushChangedEventArgs e)
        {
            //raise the alert
            e.RoutedEvent = ColorContourBar.LinearGradientBrushChangedEvent;

            this.RaiseEvent(e);
        }

        /// <summary>
        /// Wraps the routed event, so += and -= register on this element's handler store. Ancestors
        /// can also receive it through bubbling.
        /// </summary>
        public event LinearGradientBrushChangedEventHandler LinearGradientBrushChanged
        {
            add { AddHandler(ColorContourBar.LinearGradientBrushChangedEvent, value); }
            remove { RemoveHandler(ColorContourBar.LinearGradientBrushChangedEvent, value); }
        }

        /// <summary>
        /// Drag state: left button pressed (a possible click), dragging under way, press point in
        /// screen coordinates, and the render transform at the press.
        /// </summary>
        bool isLeftMouseButtonDownOnWindow = false;
        Point origMouseDownPoint;
        bool isDraggingSelectionRect = false;
        double DragThreshold;
        Transform origTransform;
        /// <summary>
        /// The press is recorded in screen coordinates, and the mouse is captured so Move and Up
        /// arrive even outside the control. Marking the event handled stops it bubbling to
        /// ancestors.
        /// </summary>
        private void UserControl_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                isLeftMouseButtonDownOnWindow = true;
                Point point = e.GetPosition(this);
                origMouseDownPoint = this.PointToScreen(point);
                origTransform = this.RenderTransform;
                this.CaptureMouse();
                e.Handled = true;
            }
        }

        /// <summary>
        /// Applies the first offset, then shows drag feedback: a 2-pixel border in mLastColor and a
        /// hand cursor.
        /// </summary>
        private void InitDragSelectionRect(Point pt1, Point pt2)
        {
            this.UpdateDragSelectionRect(pt1, pt2);
            this.BorderBrush = new SolidColorBrush(mLastColor);
            this.BorderThickness = new Thickness(2.0);
            this.Cursor = Cursors.Hand;
        }

        /// <summary>
        /// The translation is measured from the press point and applied after the transform saved
        /// at the press. Because it is rebuilt on each move, offsets do not accumulate: a press at
        /// (100,100) with the pointer now at (130,90) translates by (30,-10).
        /// </summary>
        void UpdateDragSelectionRect(Point pt1, Point pt2)
        {
            var translation = new TranslateTransform(pt2.X - pt1.X, pt2.Y - pt1.Y);
            var transformGroup = new TransformGroup();
            transformGroup.Children.Add(origTransform);
            transformGroup.Children.Add(translation);
            this.RenderTransform = transformGroup;
        }

        /// <summary>
        /// Positions go through PointToScreen because GetPosition(this) is relative to the control,
        /// which moves with its transform. Screen points do not shift as the control moves.
        /// </summary>
        private void UserControl_MouseMove(object sender, MouseEventArgs e)
        {
            if (isDraggingSelectionRect)
            {
                Point ptMouse = e.GetPosition(this);
                this.UpdateDragSelectionRect(origMouseDownPoint, this.PointToScreen(ptMouse));
                e.Handled = true;
            }
            else if (isLeftMouseButtonDownOnWindow)
            {
                Point ptMouse = e.GetPosition(this);
                Point ptMouseInScreen = this.PointToScreen(ptMouse);
                // Dragging starts only once the pointer is farther than DragThreshold from the
                // press point; until then the gesture is still a possible click.
                if ((ptMouseInScreen - origMouseDownPoint).Length > DragThreshold)
                {
                    isDraggingSelectionRect = true;
                    this.InitDragSelectionRect(this.origMouseDownPoint, ptMouseInScreen);
                }
                e.Handled = true;
            }
        }

        private void UserControl_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                // Ends both a plain click and a drag.
                if (isDraggingSelectionRect || isLeftMouseButtonDownOnWindow)
                {
                    EndDragSelection();
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Releases capture and restores the border and cursor. RenderTransform is left as it is,
        /// so the control stays where it was dropped.
        /// </summary>
        void EndDragSelection()
        {
            this.isLeftMouseButtonDownOnWindow = false;
            this.isDraggingSelectionRect = false;
            this.ReleaseMouseCapture();
            this.BorderBrush = new SolidColorBrush(Colors.White);
            this.BorderThickness = new Thickness(0.0);
            this.Cursor = Cursors.Arrow;
        }

        private void PART_LeftThumb_MouseEnter(object sender, MouseEventArgs e)
        {
            // OverrideCursor applies across the whole application, so the leave handler must clear
            // it.
            Mouse.OverrideCursor = Cursors.SizeWE; 
        }

        private void PART_LeftThumb_MouseLeave(object sender, MouseEventArgs e)
        {
            // Null removes the override and lets element cursors apply again.
            Mouse.OverrideCursor = null; 
        }

        private void Line_MouseButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Opens a modal range editor at the control's top-left screen position, owned by its
            // window and seeded with the selection, full range and units.
            Window win = Window.GetWindow(this);
            Point sp = this.PointToScreen(new Point(0, 0));
            RangeEditDialog dlg = new RangeEditDialog(mCurrentSliderRangeStart, mCurrentSliderRangeEnd, mRangeStart, mRangeEnd, mUnits)
            {
                Top = sp.Y,
                Left = sp.X,
                Owner = win
            };
            bool? dialogResult = dlg.ShowDialog();
            // Only an OK result (true) applies the new bounds; false or null leaves the selection
            // unchanged.
            if (dialogResult.HasValue && dialogResult.Value)
            {
                this.rangeSlider.RangeStartSelected = dlg.Start;
                this.rangeSlider.RangeStopSelected = dlg.End;
                // Forces layout so the thumb centres reflect the new values before the labels are
                // placed from them.
                this.rangeSlider.UpdateLayout();
                UpdateRangeSliderLabels();
            }
        }
        private void ColorContourBar_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Becoming hidden does nothing; only becoming visible re-places the labels.
            if (this.IsVisible)
            {
                UpdateRangeSliderLabels();
            }
        }
    }
}
