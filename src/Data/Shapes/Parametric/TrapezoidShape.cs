/*
 * Models a trapezoidal section with a horizontal base and a parallel top, described by depth, base
 * width and how far the ends of the top are set in from the base corners. Top width is derived
 * rather than stored, so changing an offset or the base width changes it. The constructors and
 * Read store values and call SetupShape(true), and the setters call SetupShape(false).
 * SetupShapeOutline places the four-edge polygon with its area centroid at the origin. All section
 * properties come from the shape-calculator step, and persistence writes and reads the four stored
 * doubles between version markers.
 */
using System;

using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;
using IXRARIX.Core.Utility.Reflection;
using IXRARIX.Core.Units;

using System.ComponentModel;
using System.IO;

namespace IXRARIX.Data.Shapes.Parametric {
    [DisplayName("Trapezoid")]
    [ShapeImage("TrapezoidShape.png", "TrapezoidShape.png")]
    [Category("Simple Parametric")]
    public class TrapezoidShape : BaseParametricShape  {

        #region private instance variables

        /// <summary>
        /// Height between the parallel base and top edges.
        /// </summary>
        private double mDepth;
        private double mBaseWidth;
        /// <summary>
        /// Horizontal inset of the top's left end from the base's left corner, so zero gives a
        /// vertical left side; mRightOffset does the same from the right corner.
        /// </summary>
        private double mLeftOffset;
        private double mRightOffset;

        #endregion

        #region constructors

        public TrapezoidShape(double depth, double baseWidth, double leftOffset, double rightOffset) : base( "Trapezoid" ) {
            mDepth = depth;
            mBaseWidth = baseWidth;
            mLeftOffset = leftOffset;
            mRightOffset = rightOffset;
            SetupShape(true);
        }

        public TrapezoidShape(TrapezoidShape tocopy) : base( tocopy ) {
            mDepth = tocopy.mDepth;
            mBaseWidth = tocopy.mBaseWidth;
            mLeftOffset = tocopy.mLeftOffset;
            mRightOffset = tocopy.mRightOffset;
            SetupShape(true);
        }

        public TrapezoidShape()
            : base("Trapezoid")
        {
            // Defaults: depth 8, base 6, offsets 1 and 2, which give a top width of 3.
            mDepth = 8.0;
            mBaseWidth = 6.0;
            mLeftOffset = 1.0;
            mRightOffset = 2.0;
            SetupShape(true);
        }
        public static Return<TrapezoidShape> TryConstruct(double depth, double baseWidth, double leftOffset, double rightOffset)
        {
            return BaseParametricShape.TryConstruct(() => new TrapezoidShape(depth, baseWidth, leftOffset, rightOffset));
        }
        #endregion

        public override BaseParametricShape Clone( ) {
            return new TrapezoidShape( this );
        }

        public override string DetailedName
        {
            get
            {
                // Name followed by depth, base width and derived top width; the offsets are not
                // included, so shapes that differ only in how the same total offset is split share
                // a name.
                return String.Format("{0} {1} x {2} x {3}", Name,
                    Unit.show(ETUnit.LENGTH_SMALL_UNIT, mDepth, ETUnitFormat.NICE_UNIT, -1, ETShowUnit.NO_UNIT),
                    Unit.show(ETUnit.LENGTH_SMALL_UNIT, mBaseWidth, ETUnitFormat.NICE_UNIT, -1, ETShowUnit.NO_UNIT),
                    Unit.show(ETUnit.LENGTH_SMALL_UNIT, TopWidth, ETUnitFormat.NICE_UNIT, -1, ETShowUnit.NO_UNIT)
                );
            }
        }

        public override double Depth {
            get {
                return mDepth;
            }
            set
            {
                mDepth = value;
                SetupShape(false);
            }
        }

        /// <summary>
        /// Width reports and sets the base width.
        /// </summary>
        public override double Width {
            get {
                return mBaseWidth;
            }
            set
            {
                mBaseWidth = value;
                SetupShape(false);
            }
        }

        [DisplayName("Top Width, e")]
        [Description("Width of the trapezoid at the top in the x direction, length units.")]
        [Units(ETUnit.LENGTH_SMALL_UNIT, ETUnitRange.POSITIVE_VALUE)]
        [Category("Dimensions")]
        public double TopWidth {
            // Base width minus both offsets, 6 - 1 - 2 = 3 with the defaults; it can reach zero or
            // below, which ValidateDimensions reports first.
            get { return mBaseWidth - mLeftOffset - mRightOffset; }
        }
        [Description("Offset of the left edge of the top of the trapezoid relative to the left edge of the bottom in the x direction, length units.")]
        [DisplayName("Left Offset, a")]
        [Units(ETUnit.LENGTH_SMALL_UNIT, ETUnitRange.NOT_NEGATIVE_VALUE)]
        [Category("Dimensions")]
        public double LeftOffset{
            get { return mLeftOffset; }
            set
            {
                mLeftOffset = value;
                SetupShape(false);
            }
        }
        [DisplayName("Right Offset, c")]
        [Units(ETUnit.LENGTH_SMALL_UNIT, ETUnitRange.NOT_NEGATIVE_VALUE)]
        [Description("Offset of the right edge of the top of the trapezoid relative to the right edge of the bottom in the x direction, length units.")]
        [Category("Dimensions")]
        public double RightOffset{
            get { return mRightOffset; }
            set
            {
                mRightOffset = value;
                SetupShape(false);
            }
        }
        public override string ValidateDimensions()
        {
            // Top width is checked first; the offsets may be zero but not negative, while the
            // other values must exceed minDimension. The first failure returns its message; null
            // means all checks passed.
            if (TopWidth <= minDimension)
                return "Top width must be positive.";
            if (mDepth <= minDimension)
                return "Depth must be positive.";
            if (mBaseWidth <= minDimension)
                return "Width (at base) must be positive.";
            if (mLeftOffset < 0)
                return "Left Offset must be a non-negative number";
            if (mRightOffset < 0)
                return "Right Offset must be a non-negative number";
            return null;
        }
        protected override void SetupShapeOutline() {
            mOutline2 = null;
            mHole = null;

            double rightOffset = mRightOffset;
            double Wb = mBaseWidth;
            double h = mDepth;
            double topWidth = TopWidth;

            // Horizontal distance from the base's left corner to the centroid. Defaults: (72 + 36
            // - 12 - 12 - 9) / 27 = 75 / 27, about 2.778, so the base runs from x = -2.778 to
            // 3.222.
            double distBetweenCentroidAndBottomCenterX = (2 * Wb * Wb + 2 * Wb * topWidth
                - rightOffset * Wb - 2 * rightOffset * topWidth - topWidth * topWidth) / (3 * (Wb + topWidth));
            // Vertical distance from the origin down to the base. With the defaults, 8 / 3 * 12 /
            // 9 is approximately 3.556, which puts the top edge near y = 4.444.
            double distBetweenCentroidAndBottomCenterY = h / 3 * (Wb + 2 * topWidth) / (Wb + topWidth);

            // Vertices run counterclockwise from the bottom-left corner: along the base, up the
            // right side, back across the top and down the left side. With the defaults the top
            // runs from x = 1.222 to -1.778, so its left end sits 1 unit right of x1, matching the
            // left offset.
            double x1 = -1 * distBetweenCentroidAndBottomCenterX;
            double y1 = -1 * distBetweenCentroidAndBottomCenterY;

            // Width, RightOffset and Depth are read through properties here; they return the same
            // stored values as the locals above.
            double x2 = x1 + Width;
            double y2 = y1;

            double x3 = x2 -  RightOffset;
            double y3 = y2 + Depth;

            double x4 = x3 - topWidth;
            double y4 = y3;

            AddStraightEdge(x1, y1, x2, y2, mOutline);
            AddStraightEdge(x2, y2, x3, y3, mOutline);
            AddStraightEdge(x3, y3, x4, y4, mOutline);
            AddStraightEdge(x4, y4, x1, y1, mOutline);
        }
          protected override void CalculateProperties() 
        {
            // No torsion, warping or shear-centre values are set here, unlike in the tee shapes.
            CalculatePropertiesUsingShapeCalculator();
        }
        #region IReadFile Members

        public override void Write(BinaryWriter stream)
        {
            // Layout is marker, base data, depth, base width, left offset, right offset, marker;
            // top width is not written because it is derived.
            stream.Write(20140923);

            base.Write(stream);

            stream.Write(mDepth);
            stream.Write(mBaseWidth);
            stream.Write(mLeftOffset);
            stream.Write(mRightOffset);
            stream.Write(20140923);
        }

        public override void Read(BinaryReader stream)
        {
            // Checks the leading marker under the tag TrapezoidShape, then the trailing one,
            // before SetupShape(true) runs on the loaded values.
            int iVersion = ReadFile.CheckVersion(stream, "TrapezoidShape", 20140923);

            base.Read(stream);

            mDepth = stream.ReadDouble();
            mBaseWidth = stream.ReadDouble();
            mLeftOffset = stream.ReadDouble();
            mRightOffset = stream.ReadDouble();

            ReadFile.DoubleCheckVersion(stream, iVersion);
            SetupShape(true);
        }

        #endregion

        public override bool IsSameShape(BaseParametricShape shape)
        {
            // The base check runs first, then each stored dimension is compared with
            // DoubleUtility.Equals; matching offsets and base width also means matching top width.
            if (!base.IsSameShape(shape))
                return false;
            TrapezoidShape castShape = shape as TrapezoidShape;

            // shouldn't happen
            if (castShape == null)
                return false;

            if (!DoubleUtility.Equals(mDepth, castShape.mDepth))
                return false;
            if (!DoubleUtility.Equals(mBaseWidth, castShape.mBaseWidth))
                return false;
            if (!DoubleUtility.Equals(mLeftOffset, castShape.mLeftOffset))
                return false;
            if (!DoubleUtility.Equals(mRightOffset, castShape.mRightOffset))
                return false;

            return true;
        }
    }
}
