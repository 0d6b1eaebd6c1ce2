/*
 * Models a bent C channel without lips from its outer depth and width, one thickness for web and
 * flanges, and an inside bend radius. The shape is centered on the origin with the web on the left
 * and the flanges open to the right. Constructors, setters and Read store the values and call
 * SetupShape, which draws the outline in SetupShapeOutline and computes properties in
 * CalculateProperties. There the general shape calculator runs first, and ChannelCalculator then
 * uses its centroid and Ix to set shear center and Cw, while J comes from a thin-plate formula.
 */
using System;
using System.ComponentModel;
using IXRARIX.Core.Utility;
using IXRARIX.Core.Interfaces;
using System.IO;
using IXRARIX.Core.Units;
using IXRARIX.Core.Utility.Reflection;
using IXRARIX.Core.Geometry;
using IXRARIX.Data.Shapes.Parametric.ParametricCalculators;

namespace IXRARIX.Data.Shapes.Parametric
{
    /// <summary>
    /// The shape of a C channel
    /// </summary>
    [DisplayName("Bent Channel")]
    [ShapeImage("BentChannelShape.png", "BentChannelShape.png")]
    [Category("Bent Parametric")]
    public class BentChannelShape : BaseParametricShape, IChannel, ICrossSectionProperties, IAnalysisBlob
    {
        #region members

        /// <summary>
        /// Outer depth and width (the outline spans -depth/2..depth/2 and -width/2..width/2), one
        /// thickness for web and both flanges, and the inside bend radius.
        /// </summary>
        private double mDepth, mWidth, mThickness, mInsideRadius;
        #endregion

        #region construction
        public BentChannelShape(
            double depth, double width,
            double thickness, double insideRadius)
            : base("Bent Channel")
        {
            mDepth = depth;
            mWidth = width;
            mThickness = thickness;
            mInsideRadius = insideRadius;
            SetupShape(true);
        }

        public BentChannelShape(BentChannelShape toCopy)
            : base(toCopy)
        {
            mDepth = toCopy.mDepth;
            mWidth = toCopy.mWidth;
            mThickness = toCopy.mThickness;
            mInsideRadius = toCopy.mInsideRadius;
            // Derived geometry is rebuilt from the copied dimensions.
            SetupShape(true);
        }

        public BentChannelShape()
            : base("Bent Channel")
        {
            mDepth = 5;
            mWidth = 3;
            mThickness = 0.5;
            mInsideRadius = 0.25;
            SetupShape(true);
        }

        public static Return<BentChannelShape> TryConstruct(
            double depth, double width,
            double thickness, double insideRadius)
        {
           // The constructor call is wrapped in a lambda and handed to
           // BaseParametricShape.TryConstruct, which produces the Return wrapper.
           return BaseParametricShape.TryConstruct(
                () => new BentChannelShape(depth, width, thickness, insideRadius));
        }

        #endregion

        #region interface
        /// <summary>
        /// Make an exact copy of this object.
        /// </summary>
        /// <returns>Returns a copy of this shape.</returns>
        public override BaseParametricShape Clone()
        {
            return new BentChannelShape(this);
        }
        public override string DetailedName
        {
            get
            {
                // The radius does not appear here, so IsSameShape is the full comparison.
                return string.Format("{0} {1} x {2} x {3}", Name,
                                     Unit.show(ETUnit.LENGTH_SMALL_UNIT, mDepth, ETUnitFormat.NICE_UNIT),
                                     Unit.show(ETUnit.LENGTH_SMALL_UNIT, mWidth, ETUnitFormat.NICE_UNIT),
                                     Unit.show(ETUnit.LENGTH_SMALL_UNIT, mThickness, ETUnitFormat.NICE_UNIT));
            }
        }
        public override double Depth
        {
            get { return mDepth; }
            set { mDepth = value; SetupShape(false); }
        }
        public override double Width
        {
            get { return mWidth; }
            set { mWidth = value; SetupShape(false); }
        }
        [DisplayName("Thickness, t")]
        [Description("Thickness of the legs, length units.")]
        [Category("Dimensions")]
        [Units(ETUnit.LENGTH_SMALL_UNIT, ETUnitRange.POSITIVE_VALUE)]
        public double Thickness
        {
            get { return mThickness; }
            set { mThickness = value; SetupShape(false); }
        }

        [DisplayName("Flange Thickness, tf")]
        [Category("Derived Dimensions")]
        public double FlangeThickness
        { get { return mThickness; } }

        [DisplayName("Web Thickness, tw")]
        [Category("Derived Dimensions")]
        public double WebThickness
        { get { return mThickness; } }

        [DisplayName("Inside Radius, r")]
        [Description("Radius of the inside bend, length units.")]
        [Category("Dimensions")]
        [Units(ETUnit.LENGTH_SMALL_UNIT, ETUnitRange.NOT_NEGATIVE_VALUE)]
        public double InsideRadius
        {
            get { return mInsideRadius; }
            set { mInsideRadius = value; SetupShape(false); }
        }



        public double Kdes
        {
            // Equals the outer bend radius used in the outline.
            get { return mThickness + mInsideRadius; }
        }
        public double? Wno
        {
            get { return null; }
        }
        public double? SwMax
        {
            get { return null; }
        }

        /// <summary>
        /// Returns the first failing rule's message, or null. The defaults (5, 3, 0.5, 0.25) pass:
        /// width 3 &gt; 0.75 and depth 5 &gt; 1.5.
        /// </summary>
        public override string ValidateDimensions()
        {
            if (mDepth <= minDimension)
                return "Depth length must be positive.";
            if (mWidth <= minDimension)
                return "Width must be positive.";
            if (mThickness <= minDimension)
                return "Thickness must be positive.";
            if (mInsideRadius < 0)
                return "Radius must be positive.";
            // The flange must extend past the one bend at the web (t + r); otherwise x1 would
            // reach the flange tip at width/2.
            if (mWidth <= mThickness + mInsideRadius + minDimension)
                return "Width must be greater than thickness + radius.";
            // The web needs a straight part between its two bends, each of which takes t + r from
            // the depth.
            if (mDepth <= 2 * mThickness + 2 * mInsideRadius + minDimension)
                return "Depth must be greater than 2 * thickness + 2 * radius.";
            return null;
        }
        #endregion

        #region overridden methods
        protected override void SetupShapeOutline()
        {
            mOutline2 = null;
            mHole = null;
            // With the defaults, x1 = -0.75, y1 = -2.5, y3 = -2.0, x5 = -1.0 and y5 = -1.75; the
            // top points mirror these through y = 0.
            var x1 = -mWidth / 2 + mThickness + mInsideRadius;
            var y1 = -mDepth / 2;
            var x2 = mWidth / 2;
            var y2 = y1;
            var x3 = x2;
            var y3 = y1 + mThickness;
            var x4 = x1;
            var y4 = y3;
            var x5 = x1 - mInsideRadius;
            var y5 = y3 + mInsideRadius;
            var x6 = x5;
            var y6 = -y5;
            var x7 = x1;
            var y7 = -y3;
            var x8 = mWidth / 2;
            var y8 = y7;
            var x9 = x8;
            var y9 = -y1;
            var x10 = x1;
            var y10 = y9;
            var x11 = -x2;
            var y11 = y6;
            var x12 = x11;
            var y12 = y5;
            var start1 = new Point3D(x4, y4);
            var end1 = new Point3D(x5, y5);
            // Inner bend at the bottom of the web, radius r around (x1, y5). The closing outer
            // bend uses the same center with radius t + r.
            var center1 = new Point3D(x4, y5);

            var start2 = new Point3D(x6, y6);
            var end2 = new Point3D(x7, y7);
            var center2 = new Point3D(x7, y6);

            var start3 = new Point3D(x10, y10);
            var end3 = new Point3D(x11, y11);

            var start4 = new Point3D(x12, y12);
            var end4 = new Point3D(x1, y1);

            // The edges run along the outer bottom to the flange tip, up the tip and back along
            // the inner bottom. They go round the inner bends and along the inner top, up the top
            // tip and back along the outer top. Finally they go round the outer bends and down the
            // outer web to the start. Each edge starts where the last one ended.
            AddStraightEdge(x1, y1, x2, y2,mOutline,false);
            AddStraightEdge(x2, y2, x3, y3,mOutline,false);
            AddStraightEdge(x3, y3, x4, y4,mOutline,false);
            // Inner bends pass true and run clockwise; outer bends pass false and run
            // counterclockwise.
            AddCurvedEdge(start1, end1, center1, Sweep.Clockwise,mOutline,true);
            AddStraightEdge(x5, y5, x6, y6,mOutline,false);
            AddCurvedEdge(start2, end2, center2, Sweep.Clockwise,mOutline,true);
            AddStraightEdge(x7, y7, x8, y8,mOutline,false);
            AddStraightEdge(x8, y8, x9, y9,mOutline,false);
            AddStraightEdge(x9, y9, x10, y10,mOutline,false);
            AddCurvedEdge(start3, end3, center2, Sweep.CounterClockwise,mOutline,false);
            AddStraightEdge(x11, y11, x12, y12,mOutline,false);
            AddCurvedEdge(start4, end4, center1, Sweep.CounterClockwise,mOutline,false);
        }
        protected override void CalculateProperties()
        {
            // This call must run first because it sets mCentroidX and mIx, which ShearCenterX and
            // Cw read below.
            CalculatePropertiesUsingShapeCalculator();
            // The outline is mirrored through y = 0, so the shear center lies on that axis.
            mShearCenterY = 0;
            mShearCenterX = ChannelCalculator.ShearCenterX(mDepth, mWidth, mThickness, mThickness, mCentroidX);
            // Sum of b*t^3/3 over thin rectangles, ignoring the bends. With equal flange and web
            // thickness, the first term is two flanges of length width - t and the second is the
            // web of length depth - 2t. The defaults give 2.5*1.0*0.5/6 ≈ 0.2083 plus 4*0.125/3 ≈
            // 0.1667, so J = 0.375.
            var j = (mWidth - mThickness) * (mThickness + mThickness) * (Math.Pow(mThickness, 2) + Math.Pow(mThickness, 2)) / 6
                    + (mDepth - 2 * mThickness) * Math.Pow(mThickness, 3) / 3;
            SetCalculatedJ(j);
            mCw = ChannelCalculator.Cw(mDepth, mWidth, mThickness, mThickness, mIx);
        }

        protected override string JWarning()
        {
            // A radius larger than the thickness returns the fillet message. Otherwise
            // ChannelCalculator.DimensionWarning gives the result from depth, width and the two
            // thicknesses.
            if (mInsideRadius > mThickness)
                return "Property calculations (J, Cw, and Shear Center) assume fillet < thickness";
            return ChannelCalculator.DimensionWarning(mDepth, mWidth, mThickness, mThickness);
        }

        #endregion

        #region factories
        public override void Write(BinaryWriter stream)
        {
            // The same integer marker is written before and after the data, and Read checks both,
            // so the four doubles must keep this order.
            stream.Write(20140923);
            base.Write(stream);
            stream.Write(mDepth);
            stream.Write(mWidth);
            stream.Write(mThickness);
            stream.Write(mInsideRadius);
            stream.Write(20140923);
        }
        public override void Read(BinaryReader stream)
        {
            // Checks the leading marker, reads the base data and four doubles in Write's order,
            // and checks the trailing marker, then rebuilds from the loaded values.
            int version = ReadFile.CheckVersion(stream, "BentChannel", 20140923);
            base.Read(stream);
            mDepth = stream.ReadDouble();
            mWidth = stream.ReadDouble();
            mThickness = stream.ReadDouble();
            mInsideRadius = stream.ReadDouble();
            ReadFile.DoubleCheckVersion(stream, version);
            SetupShape(true);
        }

        public override bool IsSameShape(BaseParametricShape shape)
        {
            // Compares the base first, then the type, then each dimension through
            // DoubleUtility.Equals, stopping at the first mismatch.
            if (!base.IsSameShape(shape))
                return false;
            var channel = shape as BentChannelShape;
            if (channel == null)
                return false;
            if (!DoubleUtility.Equals(mDepth, channel.mDepth))
                return false;
            if (!DoubleUtility.Equals(mWidth, channel.mWidth))
                return false;
            if (!DoubleUtility.Equals(mThickness, channel.mThickness))
                return false;
            if (!DoubleUtility.Equals(mInsideRadius, channel.mInsideRadius))
                return false;
            return true;
        }

        #endregion
    }
}
