/*
 * Models a cold-formed channel with inward lips from five stored dimensions, centered on the
 * origin with the web on the left and a lip turned in at the right end of each flange. Every
 * constructor, every dimension setter and Read store raw values and then call SetupShape.
 * SetupShape builds the outline in SetupShapeOutline and the section properties in
 * CalculateProperties, so both always follow the stored fields. ValidateDimensions states the
 * rules those fields must meet. Write and Read must keep the same field order between matching
 * integer markers.
 */
using System;
using System.ComponentModel;
using System.Linq;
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
    /// This represents a bent channel with lips in the gui. Its properties are calculated
    /// with the shape calculator.
    /// </summary>
    [System.ComponentModel.DisplayName("Bent Channel w/ Lips")]
    [ShapeImage("BentChannelLipsShape.png", "BentChannelLipsShape.png")]
    [System.ComponentModel.Category("Bent Parametric")]
    public class BentChannelLipsShape : BaseParametricShape, IChannel, ICrossSectionProperties, IAnalysisBlob
    {
        #region members
        /// <summary>
        /// Outer depth and width (the outline spans -depth/2..depth/2 and -width/2..width/2), one
        /// thickness shared by web, flanges and lips, the inside bend radius, and the lip length
        /// measured from the outer flange face to the lip tip.
        /// </summary>
        double mDepth, mWidth, mThickness, mInsideRadius, mLip;

        #endregion

        #region construction
        /// <summary>
        /// The default constructor
        /// </summary>
        /// <param name="depth">Depth, in length units</param>
        /// <param name="width">Width (flange width), in length units</param>
        /// <param name="thickness">Thickness, in length units</param>
        /// <param name="insideRadius">Inside radius, in length units</param>
        /// /// <param name="lip">Distance from outside edge of flange to tip, in length units</param>
        public BentChannelLipsShape(double depth, double width,
                               double thickness, double insideRadius, double lip)
            : base("Bent Channel w/ Lips")
        {
            mDepth = depth;
            mWidth = width;
            mThickness = thickness;
            mInsideRadius = insideRadius;
            mLip = lip;
            SetupShape(true);
        }

        public BentChannelLipsShape(BentChannelLipsShape toCopy)
            : base(toCopy)
        {
            mDepth = toCopy.mDepth;
            mWidth = toCopy.mWidth;
            mThickness = toCopy.mThickness;
            mInsideRadius = toCopy.mInsideRadius;
            mLip = toCopy.mLip;
            // The outline and properties are rebuilt from the copied dimensions rather than taken
            // from the source shape.
            SetupShape(true);
        }

        /// <summary>
        /// Initializes with default values of 4.5" depth, 4.5" width, 0.25" thickness,
        /// 0.25" inside radius and 0.75" lip.
        /// </summary>
        public BentChannelLipsShape()
            : base("Bent Channel w/ Lips")
        {
            mDepth = 4.5;
            mWidth = 4.5;
            mThickness = 0.25;
            mInsideRadius = 0.25;
            mLip = 0.75;
            SetupShape(true);
        }
        public static Return<BentChannelLipsShape> TryConstruct(
            double depth, double width, double thickness, double insideRadius, double lip)
        {
            // The constructor call is wrapped in a lambda and handed to
            // BaseParametricShape.TryConstruct, which produces the Return wrapper.
            return BaseParametricShape.TryConstruct(
                () => new BentChannelLipsShape(depth, width, thickness, insideRadius, lip));
        }

        #endregion

        #region interface
        public override BaseParametricShape Clone()
        {
            return new BentChannelLipsShape(this);
        }

        public override string DetailedName
        {
            get
            {
                // Only depth x width x thickness are listed, so shapes that differ just in lip or
                // radius give the same text; IsSameShape compares all five values.
                return string.Format("{0} {1} x {2} x {3}", Name,
                                     Unit.show(ETUnit.LENGTH_SMALL_UNIT, mDepth, ETUnitFormat.NICE_UNIT),
                                     Unit.show(ETUnit.LENGTH_SMALL_UNIT, mWidth, ETUnitFormat.NICE_UNIT),
                                     Unit.show(ETUnit.LENGTH_SMALL_UNIT, mThickness, ETUnitFormat.NICE_UNIT));
            }
        }

        public override double Depth
        {
            get { return mDepth; }
            // Each dimension setter stores its value and rebuilds at once, so changing several
            // dimensions one after another builds every intermediate shape.
            set { mDepth = value; SetupShape(false); }
        }

        public override double Width
        {
            get { return mWidth; }
            set { mWidth = value; SetupShape(false); }
        }

        [DisplayName("Thickness, t")]
        [Description("Thickness of the web and flanges, length units.")]
        [Category("Dimensions")]
        [Units(ETUnit.LENGTH_SMALL_UNIT, ETUnitRange.POSITIVE_VALUE)]
        public double Thickness
        {
            get { return mThickness; }
            set { mThickness = value; SetupShape(false);}
        }
        [Category("Derived Dimensions")]
        [DisplayName("Flange Thickness, tf")]
        public double FlangeThickness
        { get { return mThickness; } }
        [Category("Derived Dimensions")]
        [DisplayName("Web Thickness, tw")]
        public double WebThickness
        { get { return mThickness; } }

        [DisplayName("Inside radius, r")]
        [Description("Radius of the inside bend, length units.")]
        [Category("Dimensions")]
        [Units(ETUnit.LENGTH_SMALL_UNIT, ETUnitRange.NOT_NEGATIVE_VALUE)]
        public double InsideRadius
        {
            get { return mInsideRadius; }
            set { mInsideRadius = value; SetupShape(false);}
        }

        [DisplayName("Lip")]
        [Description("Distance from outside edge of flange to tip, length units.")]
        [Category("Dimensions")]
        [Units(ETUnit.LENGTH_SMALL_UNIT, ETUnitRange.POSITIVE_VALUE)]
        public double Lip
        {
            get { return mLip; }
            set { mLip = value; SetupShape(false);}
        }

        [DisplayName("Flat leg height, h")]
        [Description("Vertical distance inside the two rounded edges, length units.")]
        [Category("Dimensions")]
        [Units(ETUnit.LENGTH_SMALL_UNIT, ETUnitRange.POSITIVE_VALUE)]
        public double VerticalFlatLength
        {
            // This is the straight part of the web between the two outer bends: depth minus two
            // outer bend radii (t + r). With the defaults, 4.5 - 2*(0.25 + 0.25) = 3.5. The setter
            // solves the same relation for depth and leaves thickness and radius fixed. Because
            // depth is what is stored, changing thickness or radius later changes this value.
            get { return mDepth - 2 * (mThickness + mInsideRadius); }
            set { mDepth = value + 2 * (mThickness + mInsideRadius); SetupShape(false); }
        }
        [DisplayName("Flat leg width, w")]
        [Description("Horizontal distance inside the two rounded edges, length units.")]
        [Category("Dimensions")]
        [Units(ETUnit.LENGTH_SMALL_UNIT, ETUnitRange.POSITIVE_VALUE)]
        public double HorizontalFlatLength
        {
            // Same relation across the flange, with one bend at the web end and one at the lip
            // end. The defaults give 3.5, and ValidateDimensions keeps it at least minDimension.
            get { return mWidth - 2 * (mThickness + mInsideRadius); }
            set { mWidth = value + 2 * (mThickness + mInsideRadius); SetupShape(false); }
        }
        public double Kdes
        {
            // Equals the outer bend radius used in the outline, that is, the distance from an
            // outer face to where the bend ends.
            get { return mThickness + mInsideRadius; }
        }
        /// <summary>
        /// This shape supplies no value for either nullable property.
        /// </summary>
        public double? Wno
        {
            get { return null; }
        }
        public double? SwMax
        {
            get { return null; }
        }
        public override string ValidateDimensions()
        {
            // Returns the message of the first rule that fails, or null when all pass. The
            // defaults pass every check: lip 0.75 > 0.5, depth 4.5 ≥ 1.5, width 4.5 ≥ 1.0.
            if (mDepth <= minDimension)
                return "Depth must be positive.";
            if (mWidth <= minDimension)
                return "Width must be positive.";
            if (mThickness <= minDimension)
                return "Thickness must be positive.";
            if (mInsideRadius < 0)
                return "Radius must be positive.";
            // The lip must reach past the outer bend (t + r), so that its outer straight edge from
            // y3 up to y4 has positive length.
            if (mLip <= mInsideRadius + mThickness + minDimension)
                return "Lip must be greater than radius + thickness.";
            // Keeps the bottom lip tip (at -depth/2 + lip) from passing the top lip tip (at
            // depth/2 - lip).
            if (mDepth < 2 * mLip + minDimension)
                return "Depth must be greater than 2 * lip";
            // Both bends take t + r from the flange ends, so this keeps the flat flange from x1 to
            // x2 from reversing.
            if (mWidth < 2 * mThickness + 2 * mInsideRadius + minDimension)
                return "Width must be greater than 2 * thickness + 2 * radius";
            return null;
        }
        #endregion

        #region overridden methods
        protected override void SetupShapeOutline()
        {
            // Only the single outline is built; any second outline and any hole are cleared.
            mOutline2 = null;
            mHole = null;
            // Points 1 to 8 trace the bottom flange and its lip. Points 9 to 18 run up the inner
            // web and back over the top, mostly mirroring earlier points through y = 0. Points 19
            // and 20 finish the outer web. With the defaults, x1 = -1.75, x2 = 1.75, y1 = -2.25,
            // y3 = -1.75, y4 = -1.5, x5 = 2.0 and y7 = -2.0.
            var x1 = -mWidth / 2 + mThickness + mInsideRadius;
            var y1 = -mDepth / 2;
            var x2 = mWidth / 2 - mThickness - mInsideRadius;
            var y2 = y1;
            var x3 = mWidth / 2;
            var y3 = y1 + mThickness + mInsideRadius;
            var x4 = x3;
            var y4 = y1 + mLip;
            var x5 = x4 - mThickness;
            var y5 = y4;
            var x6 = x5;
            var y6 = y3;
            var x7 = x2;
            // Inner face of the bottom flange, one thickness above the outer face.
            var y7 = -(mDepth / 2) + mThickness;
            var x8 = x1;
            var y8 = y7;
            var x9 = -x6;
            var y9 = y6;
            var x10 = x9;
            var y10 = -y9;
            var x11 = x8;
            var y11 = -y8;
            var x12 = x7;
            var y12 = -y7;
            var x13 = x6;
            var y13 = -y6;
            var x14 = x5;
            var y14 = -y5;
            var x15 = x4;
            var y15 = -y4;
            var x16 = x3;
            var y16 = -y3;
            var x17 = x2;
            var y17 = -y2;
            var x18 = x1;
            var y18 = -y1;
            var x19 = -mWidth / 2;
            var y19 = -y9;
            var x20 = x19;
            var y20 = y3;

            // Outer bend at the bottom-right corner, radius t + r around (x2, y3). The inner bend
            // from start2 to end2 shares this center with radius r.
            var start1 = new Point3D(x2, y2);
            var end1 = new Point3D(x3, y3);
            var center1 = new Point3D(x2, y3);

            var start2 = new Point3D(x6, y6);
            var end2 = new Point3D(x7, y7);

            var start3 = new Point3D(x8, y8);
            var end3 = new Point3D(x9, y9);
            var center3 = new Point3D(x8, y9);

            var start4 = new Point3D(x10, y10);
            var end4 = new Point3D(x11, y11);
            var center4 = new Point3D(x11, y10);

            var start5 = new Point3D(x12, y12);
            var end5 = new Point3D(x13, y13);
            var center5 = new Point3D(x12, y13);

            var start6 = new Point3D(x16, y16);
            var end6 = new Point3D(x17, y17);

            var start7 = new Point3D(x18, y18);
            var end7 = new Point3D(x19, y19);

            var start8 = new Point3D(x20, y20);
            var end8 = new Point3D(x1, y1);


            // The edges run along the outer bottom, up the outer face of the bottom lip, across
            // its tip and down its inner face, then back along the inner bottom. They continue up
            // the inner web, along the inner top and down the top lip. They come back over its
            // tip, along the outer top and down the outer web to the start. Each edge starts where
            // the previous one ended, so reordering the calls breaks the closed loop.
            AddStraightEdge(x1, y1, x2, y2,mOutline,false);
            AddCurvedEdge(start1, end1, center1, Sweep.CounterClockwise,mOutline,false);
            AddStraightEdge(x3, y3, x4, y4,mOutline,false);
            AddStraightEdge(x4, y4, x5, y5,mOutline,false);
            AddStraightEdge(x5, y5, x6, y6,mOutline,false);
            // Inner bends (radius r) pass true as the last argument and run clockwise; outer bends
            // pass false and run counterclockwise.
            AddCurvedEdge(start2, end2, center1, Sweep.Clockwise,mOutline, true);
            AddStraightEdge(x7, y7, x8, y8,mOutline,false);
            AddCurvedEdge(start3, end3, center3,Sweep.Clockwise,mOutline,true);
            AddStraightEdge(x9, y9, x10, y10,mOutline,false);
            AddCurvedEdge(start4, end4, center4,Sweep.Clockwise,mOutline,true);
            AddStraightEdge(x11, y11, x12, y12,mOutline,false);
            AddCurvedEdge(start5, end5, center5,Sweep.Clockwise,mOutline,true);
            AddStraightEdge(x13, y13, x14, y14,mOutline,false);
            AddStraightEdge(x14, y14, x15, y15,mOutline,false);
            AddStraightEdge(x15, y15, x16, y16,mOutline,false);
            AddCurvedEdge(start6, end6, center5,Sweep.CounterClockwise,mOutline,false);
            AddStraightEdge(x17, y17, x18, y18,mOutline,false);
            AddCurvedEdge(start7, end7, center4,Sweep.CounterClockwise,mOutline,false);
            AddStraightEdge(x19, y19, x20, y20,mOutline,false);
            AddCurvedEdge(start8, end8, center3, Sweep.CounterClockwise,mOutline,false);
        }

        protected override void CalculateProperties()
        {
            // Every property comes from the general shape calculator working on the outline built
            // above.
            CalculatePropertiesUsingShapeCalculator();
        }
        #endregion

        #region factories
        public override void Write(BinaryWriter stream)
        {
            // The same integer marker is written before and after the data, and Read checks both,
            // so these five doubles must stay in the order Read expects.
            stream.Write(20140923);
            base.Write(stream);

            stream.Write(mDepth);
            stream.Write(mWidth);
            stream.Write(mThickness);
            stream.Write(mInsideRadius);
            stream.Write(mLip);

            stream.Write(20140923);
        }
        public override void Read(BinaryReader stream)
        {
            // Checks the leading marker, reads the base data and then the five doubles in Write's
            // order, and checks the trailing marker. It then rebuilds the outline and properties
            // from the loaded values.
            int version = ReadFile.CheckVersion(stream, "BentChannelLips", 20140923);
            base.Read(stream);

            mDepth = stream.ReadDouble();
            mWidth = stream.ReadDouble();
            mThickness = stream.ReadDouble();
            mInsideRadius = stream.ReadDouble();
            mLip = stream.ReadDouble();
            ReadFile.DoubleCheckVersion(stream, version);
            SetupShape(true);
        }

        public override bool IsSameShape(BaseParametricShape shape)
        {
            // Compares the base first, then the type, then each dimension through
            // DoubleUtility.Equals; the first mismatch returns false.
            if (!base.IsSameShape(shape))
                return false;
            var channel = shape as BentChannelLipsShape;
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
            if (!DoubleUtility.Equals(mLip, channel.mLip))
                return false;
            return true;
        }
        #endregion
    }
}
