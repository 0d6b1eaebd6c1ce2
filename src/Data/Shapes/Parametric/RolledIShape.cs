using IXRARIX.Core.Geometry;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Units;
using IXRARIX.Core.Utility;
using IXRARIX.Core.Utility.Reflection;
using IXRARIX.Data.Shapes.Parametric.ParametricCalculators;
using System;
using System.ComponentModel;
using System.IO;

namespace IXRARIX.Data.Shapes.Parametric
{
    /// <summary>
    /// I-Shape, old AISC Shape, see AISC Specification for the Design of Steel Hot-Rolled Shapes and Plate building manual 1995
    /// http://http://www.aisc.org/WorkArea/DownloadAsset.aspx?id=3016
    /// Or more modern I-Shape From Manual of Steel Construction, AISC 13th edition.
    /// http://http://www.aisc.org/WorkArea/DownloadAsset.aspx?id=19368
    /// Page 1-21, All Welded Plate Girders and Rolled I-shape Beam dimension tables.
    /// </summary>
    [ShapeImage("RolledIShape.png", "RolledIShape.png")]
    [Category("Rolled Parametric")]
    [DisplayName("Rolled I Shape")]
    public class RolledIShape : BaseParametricShape, IRolledIShape
    {
        /// <summary>
        /// Raw dimensions only; FlangeThickness and Kdes are computed from them on each read, and
        /// the outline is rebuilt from them whenever SetupShape runs.
        /// </summary>
        private double mDepth;
        private double mWidth;
        private double mWebThickness;
        private double mFlangeCenterThickness;
        private double mFlangeEdgeThickness;
        private double mCenterFillet;
        private double mEdgeFillet;
        /// <summary>
        /// Stores the arguments unchanged and builds the shape through SetupShape(true).
        /// </summary>
        public RolledIShape(double depth, double width, double web, double flangeCenter, double flangeEdge, double centerFilletRadius, double edgeFilletRadius) : base("Rolled I Shape")
        {
            mDepth = depth;
            mWidth = width;
            mWebThickness = web;
            mFlangeCenterThickness = flangeCenter;
            mFlangeEdgeThickness = flangeEdge;
            mCenterFillet = centerFilletRadius;
            mEdgeFillet = edgeFilletRadius;
            SetupShape(true);
        }



        /// <summary>
        /// Copies the fields directly rather than through the setters, so SetupShape runs once,
        /// after every dimension is in place.
        /// </summary>
        public RolledIShape(RolledIShape shape) : base(shape)
        {
            mDepth = shape.mDepth;
            mWidth = shape.mWidth;
            mWebThickness = shape.mWebThickness;
            mFlangeCenterThickness = shape.mFlangeCenterThickness;
            mFlangeEdgeThickness = shape.mFlangeEdgeThickness;
            mCenterFillet = shape.mCenterFillet;
            mEdgeFillet = shape.mEdgeFillet;
            SetupShape(true);
        }

        /// <summary>
        /// These defaults pass every ValidateDimensions rule, e.g. 0.5 * (6.25 - 0.25) - 0.125 =
        /// 2.875, which exceeds the 0.125 center fillet.
        /// </summary>
        public RolledIShape() : base("Rolled I Shape")
        {
            mDepth = 6.0;
            mWidth = 6.25;
            mWebThickness = 0.25;
            mFlangeCenterThickness = 0.5;
            mFlangeEdgeThickness = 0.25;
            mEdgeFillet = 0.125;
            mCenterFillet = 0.125;
            SetupShape(true);
        }

        /// <summary>
        /// Constructs the rolled I shape if the given parameters are valid, returning a Failure if they are not.
        /// </summary>
        /// <param name="depth"></param>
        /// <param name="width"></param>
        /// <param name="web"></param>
        /// <param name="flangeCenter"></param>
        /// <param name="flangeEdge"></param>
        /// <param name="centerFilletRadius"></param>
        /// <param name="edgeFilletRadius"></param>
        /// <returns>the rolled I shape, or a Failure indicating that it was unable to be created with the given parameters</returns>
        public static Return<RolledIShape> TryConstruct(double depth, double width, double web, double flangeCenter, double flangeEdge, double centerFilletRadius, double edgeFilletRadius)
        {
            // The lambda defers construction so the base TryConstruct can run it and turn a
            // rejected dimension set into a Failure.
            return TryConstruct(
                () => new RolledIShape(depth, width, web, flangeCenter, flangeEdge, centerFilletRadius, edgeFilletRadius)
            );
        }

        /// <summary>
        /// Delegates to the copy constructor, so the clone gets its own rebuilt outline.
        /// </summary>
        public override BaseParametricShape Clone()
        {
            return new RolledIShape(this);
        }

        public override string DetailedName
        {
            get
            {
                // Dimensions appear as depth, web thickness, width, then the average flange
                // thickness, not in constructor order; e.g. the defaults give 6, 0.25, 6.25 and
                // 0.375 as formatted by Unit.show without unit labels.
                return string.Format("{0} {1} x {2} x {3} x {4}",
                    Name,
                    Unit.show(ETUnit.LENGTH_SMALL_UNIT, mDepth, ETUnitFormat.NICE_UNIT, -1, ETShowUnit.NO_UNIT),
                    Unit.show(ETUnit.LENGTH_SMALL_UNIT, mWebThickness, ETUnitFormat.NICE_UNIT, -1, ETShowUnit.NO_UNIT),
                    Unit.show(ETUnit.LENGTH_SMALL_UNIT, mWidth, ETUnitFormat.NICE_UNIT, -1, ETShowUnit.NO_UNIT),
                    Unit.show(ETUnit.LENGTH_SMALL_UNIT, FlangeThickness, ETUnitFormat.NICE_UNIT, -1, ETShowUnit.NO_UNIT)
                );
            }
        }


        /// <summary>
        /// Each setter stores one value and immediately calls SetupShape(false), so changing
        /// several dimensions rebuilds the shape once per change, including intermediate
        /// combinations.
        /// </summary>
        public override double Depth { get { return mDepth; } set { mDepth = value; SetupShape(false); } }

        public override double Width { get { return mWidth; } set { mWidth = value; SetupShape(false); } }

        public double WebThickness { get { return mWebThickness; } set { mWebThickness = value; SetupShape(false); } }

        /// <summary>
        /// Mean of tip and center thickness, e.g. (0.25 + 0.5) / 2 = 0.375 for the defaults; it is
        /// read-only because it is derived.
        /// </summary>
        public double FlangeThickness { get { return ((mFlangeEdgeThickness + mFlangeCenterThickness) / 2.0); } }

        public double FlangeCenterThickness { get { return mFlangeCenterThickness; } set { mFlangeCenterThickness = value; SetupShape(false); } }

        public double FlangeEdgeThickness { get { return mFlangeEdgeThickness; } set { mFlangeEdgeThickness = value; SetupShape(false); } }

        public double CenterFillet { get { return mCenterFillet; } set { mCenterFillet = value; SetupShape(false); } }

        public double EdgeFillet { get { return mEdgeFillet; } set { mEdgeFillet = value; SetupShape(false); } }

        /// <summary>
        /// Not used. Warping constant (alternative provided). Refer to Design Aids for Load and Resistance Factor Design (CAN/CSA-S16.1-M89), The Institute of Steel Construction Eastern Canada Region, January 1990 (reprinted with revisions).
        /// </summary>
        public double? Wno { get { return null; } }

        /// <summary>
        /// Not Used. Maximum sectorial area (alternative provided). Refer to Design Aids for Load and Resistance Factor Design (CAN/CSA-S16.1-M89), The Institute of Steel Construction Eastern Canada Region, January 1990 (reprinted with revisions).
        /// </summary>
		public double? SwMax { get { return null; } }

        /// <summary>
        /// Center flange thickness plus center fillet radius.
        /// </summary>
        public double Kdes { get { return mFlangeCenterThickness + mCenterFillet; } }


        /// <summary>
        /// Returns the message of the first rule that fails, or null when all pass.
        /// Single-dimension checks run before the checks that relate dimensions to each other.
        /// </summary>
        public override string ValidateDimensions()
        {
            // Check individual measurements.
            if (mDepth <= minDimension)
                return "Depth must be positive";

            if (mWidth <= minDimension)
                return "Width must be positive";

            if (mWebThickness <= minDimension)
                return "Web thickness must be positive";

            if (mFlangeCenterThickness <= minDimension)
                return "Center flange thickness must be positive";

            if (mFlangeEdgeThickness <= minDimension)
                return "Edge flange thickness must be positive";

            // Unlike the thicknesses, fillet radii may be exactly zero; only negative radii are
            // rejected.
            if (mCenterFillet < 0)
                return "Center fillet cannot be negative";

            if (mEdgeFillet < 0)
                return "Edge fillet cannot be negative";


            // Check inter-geometry compatibility.
            if (mWidth <= (mWebThickness + 0.008))
                return "Width must be greater than web thickness"; // Otherwise, polygon 2 will be ill-defined and self-intersecting.

            // Keeps the web fillet start (x = tw/2 + r1) left of the edge fillet start (x = b/2 -
            // r2); defaults give 0.5 * (6.25 - 0.25) - 0.125 = 2.875 > 0.125.
            if (((0.5 * (mWidth - mWebThickness)) - mEdgeFillet) <= mCenterFillet)
                return "Center fillet must be less than .5*(b-tw)-r2"; // Otherwise, polygon 2 will be ill-defined and self-intersecting.

            // The bottom web fillet ends at y = -d/2 + tf1 + r1, which must stay below zero;
            // defaults give 3 - 0.5 = 2.5 > 0.125.
            if (mCenterFillet >= (mDepth / 2) - mFlangeCenterThickness)
                return "Center fillet must be less than 0.5 * d - tf1"; // Otherwise the top and bottom centerlines will intersect.

            // Defaults give 6 against 2 * 0.5 = 1 plus minDimension.
            if (mDepth <= (2 * mFlangeCenterThickness) + minDimension)
                return "Depth must be greater than 2 * center flange thickness"; //Otherwise, top and bottom flanges will overlap.

            // The tip's vertical run is tfe - r2, so a larger radius would put the fillet start
            // below the outer flange face.
            if (mEdgeFillet > mFlangeEdgeThickness)
                return "Edge fillet radius cannot be greater than edge flange thickness";

            // Otherwise.
            return null;
        }

        /// <summary>
        /// Clearing mOutline2 and mHole leaves a single solid outline. The bottom-right quarter is
        /// computed first, and the other quarters are mirrored from it.
        /// </summary>
        protected override void SetupShapeOutline()
        {
            mOutline2 = null;
            mHole = null;

            // Bottom right quarter.
            Point3D bottomLeftCorner = new Point3D(-mWidth / 2, -mDepth / 2);
            Point3D bottomRightCorner = new Point3D(-bottomLeftCorner.X, bottomLeftCorner.Y);
            // Tip point sits r2 below the flange's inner tip face; defaults give (3.125, -3 +
            // 0.125) = (3.125, -2.875).
            Point3D bottomRightFlangeEdge = new Point3D(-bottomLeftCorner.X, -(mDepth / 2) + (mFlangeEdgeThickness - mEdgeFillet));
            // Start of the inner flange face, r2 in from the tip; defaults give (3.0, -2.75).
            Point3D bottomRightFlangeTop = new Point3D(mWidth / 2 - mEdgeFillet, -(mDepth / 2) + mFlangeEdgeThickness);
            // The inner flange face reaches the center thickness here, at x = tw/2 + r1; defaults
            // give (0.25, -2.5).
            Point3D bottomRightWebFilletStart = new Point3D((mWebThickness / 2) + mCenterFillet, bottomLeftCorner.Y + mFlangeCenterThickness);
            // Fillet meets the web face r1 higher; defaults give (0.125, -2.375).
            Point3D bottomRightWebFilletEnd = new Point3D(mWebThickness / 2, bottomRightWebFilletStart.Y + mCenterFillet);

            // Top right quarter (reflected over the x-axis).
            Point3D topRightWebFilletStart = new Point3D(bottomRightWebFilletEnd.X, -bottomRightWebFilletEnd.Y);
            // Mirroring keeps start/end naming in the direction of travel, so each top point takes
            // its partner's opposite role.
            Point3D topRightWebFilletEnd = new Point3D(bottomRightWebFilletStart.X, -bottomRightWebFilletStart.Y);
            Point3D topRightFlangeBottom = new Point3D(bottomRightFlangeTop.X, -bottomRightFlangeTop.Y);
            Point3D topRightFlangeEdge = new Point3D(bottomRightFlangeEdge.X, -bottomRightFlangeEdge.Y);
            Point3D topRightCorner = new Point3D(bottomRightCorner.X, -bottomRightCorner.Y);

            // Left half (reflected over the y-axis).
            Point3D topLeftCorner = new Point3D(-topRightCorner.X, topRightCorner.Y);
            Point3D topLeftFlangeEdge = new Point3D(topLeftCorner.X, topRightFlangeEdge.Y);
            Point3D topLeftFlangeBottom = new Point3D(-topRightFlangeBottom.X, topRightFlangeBottom.Y);
            Point3D topLeftWebFilletStart = new Point3D(-topRightWebFilletEnd.X, topRightWebFilletEnd.Y);
            Point3D topLeftWebFilletEnd = new Point3D(-topRightWebFilletStart.X, topRightWebFilletStart.Y);
            Point3D bottomLeftWebFilletStart = new Point3D(topLeftWebFilletEnd.X, bottomRightWebFilletEnd.Y);
            Point3D bottomLeftWebFilletEnd = new Point3D(topLeftWebFilletStart.X, bottomRightWebFilletStart.Y);
            Point3D bottomLeftFlangeTop = new Point3D(-bottomRightFlangeTop.X, bottomRightFlangeTop.Y);
            Point3D bottomLeftFlangeEdge = new Point3D(bottomLeftCorner.X, bottomRightFlangeEdge.Y);

            // Fillet centers.
            Point3D bottomRightEdgeFilletCenter = new Point3D(bottomRightFlangeTop.X, bottomRightFlangeEdge.Y);
            Point3D bottomRightWebFilletCenter = new Point3D(bottomRightWebFilletStart.X, bottomRightWebFilletEnd.Y);
            Point3D topRightWebFilletCenter = new Point3D(topRightWebFilletEnd.X, topRightWebFilletStart.Y);
            Point3D topRightEdgeFilletCenter = new Point3D(topRightFlangeBottom.X, topRightFlangeEdge.Y);
            Point3D topLeftEdgeFilletCenter = new Point3D(topLeftFlangeBottom.X, topLeftFlangeEdge.Y);
            Point3D topLeftWebFilletCenter = new Point3D(topLeftWebFilletStart.X, topLeftWebFilletEnd.Y);
            Point3D bottomLeftWebFilletCenter = new Point3D(bottomLeftWebFilletEnd.X, bottomLeftWebFilletStart.Y);
            Point3D bottomLeftEdgeFilletCenter = new Point3D(bottomLeftFlangeTop.X, bottomLeftFlangeEdge.Y);

            // Outline, counterclockwise from the bottom left corner.
            AddStraightEdge(bottomLeftCorner, bottomRightCorner, mOutline, false);
            AddStraightEdge(bottomRightCorner, bottomRightFlangeEdge, mOutline, true);
            // Tip fillets turn CounterClockwise while the four web fillets turn Clockwise,
            // matching the convex and concave corners met while walking this outline.
            AddCurvedEdge(bottomRightFlangeEdge, bottomRightFlangeTop, bottomRightEdgeFilletCenter, Sweep.CounterClockwise, mOutline, true);
            // This sloped segment forms the tapered inner flange face, rising from tip thickness
            // to center thickness; defaults go from (3.0, -2.75) to (0.25, -2.5).
            AddStraightEdge(bottomRightFlangeTop, bottomRightWebFilletStart, mOutline, false);
            AddCurvedEdge(bottomRightWebFilletStart, bottomRightWebFilletEnd, bottomRightWebFilletCenter, Sweep.Clockwise, mOutline, true);
            AddStraightEdge(bottomRightWebFilletEnd, topRightWebFilletStart, mOutline, false);
            AddCurvedEdge(topRightWebFilletStart, topRightWebFilletEnd, topRightWebFilletCenter, Sweep.Clockwise, mOutline, true);
            AddStraightEdge(topRightWebFilletEnd, topRightFlangeBottom, mOutline, false);
            AddCurvedEdge(topRightFlangeBottom, topRightFlangeEdge, topRightEdgeFilletCenter, Sweep.CounterClockwise, mOutline, true);
            AddStraightEdge(topRightFlangeEdge, topRightCorner, mOutline, true);
            AddStraightEdge(topRightCorner, topLeftCorner, mOutline, false);
            AddStraightEdge(topLeftCorner, topLeftFlangeEdge, mOutline, true);
            AddCurvedEdge(topLeftFlangeEdge, topLeftFlangeBottom, topLeftEdgeFilletCenter, Sweep.CounterClockwise, mOutline, true);
            AddStraightEdge(topLeftFlangeBottom, topLeftWebFilletStart, mOutline, false);
            AddCurvedEdge(topLeftWebFilletStart, topLeftWebFilletEnd, topLeftWebFilletCenter, Sweep.Clockwise, mOutline, true);
            AddStraightEdge(topLeftWebFilletEnd, bottomLeftWebFilletStart, mOutline, false);
            AddCurvedEdge(bottomLeftWebFilletStart, bottomLeftWebFilletEnd, bottomLeftWebFilletCenter, Sweep.Clockwise, mOutline, true);
            AddStraightEdge(bottomLeftWebFilletEnd, bottomLeftFlangeTop, mOutline, false);
            AddCurvedEdge(bottomLeftFlangeTop, bottomLeftFlangeEdge, bottomLeftEdgeFilletCenter, Sweep.CounterClockwise, mOutline, true);
            AddStraightEdge(bottomLeftFlangeEdge, bottomLeftCorner, mOutline, true);
        }

        /// <summary>
        /// The general calculation runs first, and the section-specific constants are set
        /// afterwards.
        /// </summary>
        protected override void CalculateProperties()
        {
            CalculatePropertiesUsingShapeCalculator();

            // The outline is symmetric about both axes through the origin, so the shear center is
            // placed there.
            mShearCenterX = 0;
            mShearCenterY = 0;

            double averageFlangeThickness = (mFlangeCenterThickness + mFlangeEdgeThickness) / 2.0;
            // J takes both flange thicknesses and the center fillet separately, while Cw below
            // uses only the average thickness together with mIy.
            SetCalculatedJ(IShapeCalculator.J(mDepth, mWidth, mFlangeCenterThickness, mFlangeEdgeThickness, mWebThickness, mCenterFillet));
            mCw = IShapeCalculator.Cw(mDepth, averageFlangeThickness, mIy);
        }

        /// <summary>
        /// Uses the same averaged flange thickness as the Cw calculation.
        /// </summary>
        protected override string JWarning()
        {
            double averageFlangeThickness = (mFlangeCenterThickness + mFlangeEdgeThickness) / 2.0;
            return IShapeCalculator.DimensionWarning(mDepth, mWidth, averageFlangeThickness, mWebThickness);
        }

        /// <summary>
        /// Layout is a marker, the base data, seven doubles in field order, then the marker again;
        /// Read must consume exactly this sequence.
        /// </summary>
        public override void Write(BinaryWriter stream)
        {
            stream.Write(20140923);
            base.Write(stream);

            stream.Write(mDepth);
            stream.Write(mWidth);
            stream.Write(mWebThickness);
            stream.Write(mFlangeCenterThickness);
            stream.Write(mFlangeEdgeThickness);
            stream.Write(mCenterFillet);
            stream.Write(mEdgeFillet);

            stream.Write(20140923);
        }

        /// <summary>
        /// Fields are read back in the exact order Write emitted them, so reordering either method
        /// breaks stored data.
        /// </summary>
        public override void Read(BinaryReader stream)
        {
            // The returned version is passed to DoubleCheckVersion, which compares it with the
            // trailing marker after the fields are read.
            int ver = ReadFile.CheckVersion(stream, "RolledIShape", 20140923);
            base.Read(stream);

            mDepth = stream.ReadDouble();
            mWidth = stream.ReadDouble();
            mWebThickness = stream.ReadDouble();
            mFlangeCenterThickness = stream.ReadDouble();
            mFlangeEdgeThickness = stream.ReadDouble();
            mCenterFillet = stream.ReadDouble();
            mEdgeFillet = stream.ReadDouble();

            ReadFile.DoubleCheckVersion(stream, ver);

            // The outline and properties are rebuilt from the loaded dimensions with requireValid
            // true, as in the constructors.
            SetupShape(true);
        }

        /// <summary>
        /// The base comparison runs first, and then the type check, so a shape of another type
        /// never reaches the field comparisons.
        /// </summary>
        public override bool IsSameShape(BaseParametricShape shape)
        {
            if (!base.IsSameShape(shape)) return false;
            RolledIShape other = shape as RolledIShape;
            if (other == null) return false;

            if (!DoubleUtility.Equals(mDepth, other.mDepth)) return false;
            if (!DoubleUtility.Equals(mWidth, other.Width)) return false;
            if (!DoubleUtility.Equals(mWebThickness, other.mWebThickness)) return false;
            if (!DoubleUtility.Equals(mFlangeCenterThickness, other.mFlangeCenterThickness)) return false;
            if (!DoubleUtility.Equals(mFlangeEdgeThickness, other.mFlangeEdgeThickness)) return false;
            if (!DoubleUtility.Equals(mCenterFillet, other.mCenterFillet)) return false;
            if (!DoubleUtility.Equals(mEdgeFillet, other.mEdgeFillet)) return false;

            return true;
        }
    }
}
