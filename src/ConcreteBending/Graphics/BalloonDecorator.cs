using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
namespace IXRARIX.ConcreteBending.Graphics
{
    /// <summary>
    /// BalloonDecorator is a standard WPF Decorator (a base class for
    /// classes that take a single child and apply some effects to it)
    /// that provides a Balloon like look for a UIElement.  The Balloon
    /// shape is similar to the border drawn by a Callout, as
    /// implemented by the ComboBox and ToolTip.
    /// </summary>
    public class BalloonDecorator : Decorator
    {
        //this property holds the string describing the
        //position of the corner of the Balloon, a value of 'Left'
        //'Right'
        public string CornerPosition
        {
            get
            {
                return (string)GetValue(CornerPositionProperty);
            }
            set
            {
                SetValue(CornerPositionProperty, value);
            }
        }
        //This property is true if the Pointer should be on the
        //top of the bubble
        public bool UseTop
        {
            get
            {
                return (bool)GetValue(UseTopProperty);
            }
            set
            {
                SetValue(UseTopProperty, value);
            }
        }
        // Brush for the background color
        public System.Windows.Media.Brush Background
        {
            get
            {
                return (System.Windows.Media.Brush)GetValue(BackgroundProperty);
            }
            set
            {
                SetValue(BackgroundProperty, value);
            }
        }
        //Brush for the Outside color of the Bubble
        public System.Windows.Media.Brush BorderBrush
        {
            get
            {
                return (System.Windows.Media.Brush)GetValue(BorderBrushProperty);
            }
            set
            {
                SetValue(BorderBrushProperty, value);
            }
        }
        // Double holding how long the pointer arm should be
        public double PointerLength
        {
            get
            {
                return (double)GetValue(PointerLengthProperty);
            }
            set
            {
                SetValue(PointerLengthProperty, value);
            }
        }
        //Double holding how round the corners of the bubble should be
        public double CornerRadius
        {
            get
            {
                return (double)GetValue(CornerRadiusProperty);
            }
            set
            {
                SetValue(CornerRadiusProperty, value);
            }
        }
        private static double _thickness = 0;

        //keep track of how big the opening should be
        private static int OpeningGap = 10;
        /// <summary>
        /// Move the Control to the point p1
        /// </summary>
        /// <param name="p1">the point that the user last clicked - the window origin is top left</param>
        public void MoveToMouse(Point p1)
        {
            double renderWidth = this.ActualWidth;
            double renderHeight = this.ActualHeight;

            //check if the baloon would go off the top - if so use the top for the pointer
            if (p1.Y - this.ActualHeight < 0)
            {
                UseTop = true;
            }
            else
            {
                UseTop = false;
            }

            //check if the bubble fits to the left of the point
            if (p1.X - renderWidth > PointerLength)
            {
                CornerPosition = "Right";
            }
            else 
            {
                if (CornerPosition != "Left ")
                {
                    CornerPosition = "Left";
                }
            }

            // Offset for the pointed arm if it should be on the left side (top = false)
            double xOffset = p1.X;
            double yOffset = p1.Y;

            //if the balloon should be on the right need to move it left ie Offset the width of the bubble
            if (CornerPosition == "Right")
            {
                xOffset -= renderWidth;
            }

            //if the pointer should be at the bottom move it up the Height of the Bubble
            if (UseTop == false)
            {
                yOffset -= renderHeight;
            }

            //move the bubble to the offset specified
            this.Margin = new Thickness(xOffset, yOffset,0,0);
        }

        /// <summary>
        /// Places the child beside the arm strip. With "Right" the child starts at x = 0 and the
        /// strip is on the right; any other value starts the child at x = PointerLength. For
        /// example, 130 wide with a pointer of 10 gives a child rect from 10 to 130 when the arm is
        /// on the left.
        /// </summary>
        protected override Size ArrangeOverride(Size arrangeSize)
        {
            UIElement child = this.Child;
            if (child != null)
            {
                // Respect the Pointer Length, contract the Upper Bounds accordingly
                double pointerLength = this.PointerLength;
                // Respect the Pointer Length, and also inset the MarginRect by the BorderThickness so
                // everything fits the coordinate system, and otherwise we will lose the lower bounds 
                // using the edge as the stroke-line is drawn around the inside of the rect
                Rect arrangeRect = (CornerPosition == "Right")
                    ? Rect.Inflate(new Rect(0, 0, Math.Max(0, arrangeSize.Width - pointerLength), arrangeSize.Height), -1 * _thickness, -1 * _thickness)
                    : Rect.Inflate(new Rect(pointerLength, 0, Math.Max(0, arrangeSize.Width - pointerLength),      arrangeSize.Height), -1 * _thickness, -1 * _thickness);

                child.Arrange(arrangeRect);
            }
            return arrangeSize;
        }

        /// <summary>
        /// Reserves PointerLength of extra width beyond the child so the arm never overlaps
        /// content. For example, a child wanting 120 by 40 with a pointer of 10 reports 130 by 40
        /// while _thickness is 0.
        /// </summary>
        protected override Size MeasureOverride(Size constraint)
        {
            UIElement child = this.Child;
            Size measureSize = new Size();
            if (child != null)
            {
                Size availSize = new Size(Math.Max(0, constraint.Width - PointerLength), constraint.Height);

                child.Measure(availSize);

                measureSize.Width += child.DesiredSize.Width;
                measureSize.Height += child.DesiredSize.Height;
            }

            // Add border space
            Size borderSize = new Size(2 * _thickness, 2 * _thickness);

            measureSize.Width += (borderSize.Width + this.PointerLength);
            measureSize.Height += borderSize.Height;

            return measureSize;
        }
        protected override void OnRender(DrawingContext dc)
        {
            // Clipping to the render bounds cuts off any part of the pen stroke that would fall
            // outside the element.
            Rect rect = new Rect(0d, 0d, RenderSize.Width, RenderSize.Height);

            // Define the callout bounds
            dc.PushClip(new RectangleGeometry(rect));

            // This draws nothing without Background, but without a brush the sub-elements
            // within it will not paint any MouseEvents
            dc.DrawGeometry(Background, new Pen(BorderBrush, _thickness), CreateBalloonGeometry(rect));

            dc.Pop();
        }

        /// <summary>
        /// Builds the outline clockwise from the top edge. Each corner is either a rounded arc or,
        /// at the arm corner, two straight lines out to the bounding-box corner and back. The body
        /// takes the full width minus the pointer strip on the arm's side.
        /// </summary>
        private StreamGeometry CreateBalloonGeometry(Rect rect)
        {
            // Limit the crnr radius, we don't want an exception because roundoff errors cause the radius to be greater than the boundaries
            double cnrRadius = Math.Min(CornerRadius, rect.Height / 2);
            double pointerLength = PointerLength;
            Point[] p = new Point[8];

            //draw the points differently if CornerPosition has been set to Left
            if (CornerPosition == "Left")
            {
                // Define the points starting from the upper left, going CW
                p[0] = new Point(pointerLength + cnrRadius, 0);
                p[1] = new Point(rect.Width - cnrRadius, 0);
                p[2] = new Point(rect.Width, cnrRadius);
                p[3] = new Point(rect.Width, rect.Height - cnrRadius);
                p[4] = new Point(rect.Width - cnrRadius, rect.Height);
                p[5] = new Point(pointerLength + cnrRadius, rect.Height);
                p[6] = new Point(pointerLength, rect.Height - cnrRadius);
                p[7] = new Point(pointerLength, cnrRadius);
            }
            else
            {
                // With the arm on the right, every right-hand point is pulled in by PointerLength.
                // This leaves the rightmost strip free for the arm.
                int offsetWidth = 0;
                // Define the points starting from the upper left, going CW
                p[0] = new Point(offsetWidth + cnrRadius, 0);
                p[1] = new Point(rect.Width - cnrRadius - PointerLength, 0);
                p[2] = new Point(rect.Width - PointerLength, cnrRadius);
                p[3] = new Point(rect.Width - PointerLength, rect.Height - cnrRadius);
                p[4] = new Point(rect.Width - cnrRadius - PointerLength, rect.Height);
                p[5] = new Point(offsetWidth + cnrRadius, rect.Height);
                p[6] = new Point(offsetWidth, rect.Height - cnrRadius);
                p[7] = new Point(offsetWidth, cnrRadius);
            }
            // Create the Element's BorderBounds as StreamGeometry, using Path commands
            StreamGeometry formBorderGeometry = new StreamGeometry();

            // The arm and body form one closed figure, so Nonzero fills it as a single region.
            formBorderGeometry.FillRule = FillRule.Nonzero;

            // Open a StreamGeometry context block
            using (StreamGeometryContext ctx = formBorderGeometry.Open())
            {
                // A filled, closed figure lets the fill cover the whole balloon, including the arm
                // triangle.
                ctx.BeginFigure(p[0], true /* is filled */, true /* is Closed; ignored when IsFilled is ture*/ );

                ctx.LineTo(p[1], true /* isStroked */, false /* isSmoothJoin */ );

                // If the pointer is on the right and the little arm is to be at the top, do not give the arc!
                if (pointerLength > 0 && CornerPosition == "Right" && UseTop)
                {
                    ctx.LineTo(new Point(rect.Width, 0), true /* isStroked */, false /* isSmoothJoin */ );
                    ctx.LineTo(new Point(rect.Width - pointerLength, cnrRadius), true /* isStroked */, false /* isSmoothJoin */ );
                }
                else
                {
                    ctx.ArcTo(p[2], new Size(cnrRadius, cnrRadius), 0, false /* isLargeArc */, SweepDirection.Clockwise, true /* isStroked */, false /* isSmoothJoin */ );
                }

                ctx.LineTo(p[3], true /* isStroked */, false /* isSmoothJoin */ );

                // If the pointer is on the right and the little arm is to be at the bottom, do not give the arc!
                if (pointerLength > 0 && CornerPosition == "Right" && !UseTop)
                {
                    ctx.LineTo(new Point(rect.Width, rect.Height), true /* isStroked */, false /* isSmoothJoin */ );
                    ctx.LineTo(new Point(rect.Width - pointerLength - cnrRadius, rect.Height), true /* isStroked */, false /* isSmoothJoin */ );
                }
                else
                {
                    ctx.ArcTo(p[4], new Size(cnrRadius, cnrRadius), 0, false /* isLargeArc */, SweepDirection.Clockwise, true /* isStroked */, false /* isSmoothJoin */ );
                }
                
                ctx.LineTo(p[5], true /* isStroked */, false /* isSmoothJoin */ );
                ctx.ArcTo(p[6], new Size(cnrRadius, cnrRadius), 0, false /* isLargeArc */, SweepDirection.Clockwise, true /* isStroked */, false /* isSmoothJoin */ );

                //If the pointer should be on and the little arm is to be at the bottom, do not give the arc!
                if (pointerLength > 0 && CornerPosition == "Left" && !UseTop)
                {
                    ctx.LineTo(rect.BottomLeft, true /* isStroked */, false /* isSmoothJoin */);
                    ctx.LineTo(new Point(pointerLength, rect.Height - cnrRadius - OpeningGap), true /* isStroked */, false /* isSmoothJoin */);
                }

                ctx.LineTo(p[7], true /* isStroked */, false /* isSmoothJoin */);

                //If the pointer should be on and the little arm is to be at the top, do not give the arc!
                if (pointerLength > 0 && CornerPosition == "Left" && UseTop)
                {
                    ctx.LineTo(rect.TopLeft, true /* isStroked */, false /* isSmoothJoin */);
                    ctx.LineTo(new Point(pointerLength + cnrRadius, 0), true /* isStroked */, false /* isSmoothJoin */);
                }
                else
                {
                    ctx.ArcTo(p[0], new Size(cnrRadius, cnrRadius), 0, false /* isLargeArc */, SweepDirection.Clockwise, true /* isStroked */, false /* isSmoothJoin */ );
                }
                
            }


            return formBorderGeometry;
        }
        /// <summary>
        /// Background and BorderBrush are registered without layout or render options, unlike the
        /// sizing properties below.
        /// </summary>
        public static readonly DependencyProperty BackgroundProperty =
            DependencyProperty.Register("Background", typeof(Brush), typeof(BalloonDecorator));

        public static readonly DependencyProperty BorderBrushProperty =
            DependencyProperty.Register("BorderBrush", typeof(Brush), typeof(BalloonDecorator));

        /// <summary>
        /// Changing the pointer length alters the measured width as well as the outline, so this
        /// triggers both a re-measure and a redraw.
        /// </summary>
        public static readonly DependencyProperty PointerLengthProperty =
            DependencyProperty.Register("PointerLength", typeof(Double), typeof(BalloonDecorator),
            new FrameworkPropertyMetadata((10.0), FrameworkPropertyMetadataOptions.AffectsMeasure |
                FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// The value is compared case-sensitively against "Right" and "Left". ArrangeOverride and
        /// CreateBalloonGeometry each test a different one of these strings.
        /// </summary>
        public static readonly DependencyProperty CornerPositionProperty =
            DependencyProperty.Register("CornerPosition", typeof(String), typeof(BalloonDecorator),
            new FrameworkPropertyMetadata(("Left"), FrameworkPropertyMetadataOptions.AffectsMeasure |
                FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty CornerRadiusProperty =
            DependencyProperty.Register("CornerRadius", typeof(Double), typeof(BalloonDecorator),
            new FrameworkPropertyMetadata((10.0), FrameworkPropertyMetadataOptions.AffectsMeasure |
                FrameworkPropertyMetadataOptions.AffectsRender));
        public static readonly DependencyProperty UseTopProperty =
            DependencyProperty.Register("UseTop", typeof(Boolean), typeof(BalloonDecorator),
            new FrameworkPropertyMetadata((false), FrameworkPropertyMetadataOptions.AffectsMeasure |
                FrameworkPropertyMetadataOptions.AffectsRender));
    }
}
