/*
 * Defines two parametric cross-sections on BaseParametricShape: a rolled rectangular tube and a
 * rolled tee. Each keeps its dimensions in private fields. The constructors, Read and every
 * dimension setter call SetupShape after storing values, so the outline and section properties are
 * rebuilt from the current dimensions. ValidateDimensions returns null on success or the first
 * failing message. SetupShapeOutline builds the boundary, and CalculateProperties runs the shared
 * shape calculator before overriding J, the shear center and, for the tee, Cw. Write and Read
 * store the base data and then the dimensions, with the same integer marker before and after them.
 */
using System;
using System.ComponentModel;
using System.Linq;
using IXRARIX.Core.Geometry;
using System.IO;
using IXRARIX.Core.Utility;
using IXRARIX.Core.Interfaces;
using IXRARIX.Data.Shapes.Parametric;
using IXRARIX.Core.Units;
using IXRARIX.Data.Shapes.Parametric.ParametricCalculators;

namespace IXRARIX.Data.Shapes.Parametric
{
    /// <summary>
    /// Rolled rectangular tube described by outside depth and width, one wall thickness, and
    /// separate radii for the inner and outer corners.
    /// </summary>
    [DisplayName("Rolled Tube")]
    [ShapeImage("RolledTubeShape.png", "RolledTubeShape.png")]
    [Category("Rolled Parametric")]
    public class RolledTubeShape : BaseParametricShape, IRolledRectangularTube
    {
        /// <summary>
        /// Outside dimensions of the tube. The hole is built from these minus twice the thickness.
        /// </summary>
        private double mDepth;
        private double mWidth;
        private double mThickness;
        /// <summary>
        /// The inside radius rounds the hole corners and the outside radius rounds the outer
        /// corners. Validation keeps the outside radius no larger than inside radius plus
        /// thickness.
        /// </summary>
        private double mInsideFillet;
        private double mOutsideFillet;

        /// <summary>
        /// Arguments map in order to depth, width, thickness, inside radius and outside radius. The
        /// geometry is built at once, so the new instance already has its outline and properties.
        /// </summary>
        public RolledTubeShape(double d, double b, double t, double r, double r2)
            : base("Rolled Tube")
        {
            mDepth = d;
            mWidth = b;
            mThickness = t;
            mInsideFillet = r;
            mOutsideFillet = r2;

            SetupShape(true);
        }
        /// <summary>
        /// Copies only the dimension fields, then recomputes the geometry from them.
        /// </summary>
        public RolledTubeShape(RolledTubeShape toCopy)
            : base(toCopy)
        {
            mDepth = toCopy.mDepth;
            mWidth = toCopy.mWidth;
            mThickness = toCopy.mThickness;
            mInsideFillet = toCopy.mInsideFillet;
            mOutsideFillet = toCopy.mOutsideFillet;

            SetupShape(true);
        }

        /// <summary>
        /// Defaults pass ValidateDimensions: inside radius 0.25 is below min(10, 6)/2 - 0.25 =
        /// 2.75, and outside radius 0.5 does not exceed 0.25 + 0.25.
        /// </summary>
        public RolledTubeShape()
            : base("Rolled Tube")
        {
            mDepth = 10.0;
            mWidth = 6.0;
            mThickness = .25;
            mInsideFillet = .25;
            mOutsideFillet = .5;

            SetupShape(true);
        }

        /// <summary>
        /// The generic helper runs the lambda and wraps the outcome in a Return, so callers can try
        /// dimensions that might not form a valid tube.
        /// </summary>
        public static Return<RolledTubeShape> TryConstruct(double d, double b, double t, double r, double r2)
        {
            return RolledTubeShape.TryConstruct<RolledTubeShape>(() => new RolledTubeShape(d, b, t, r, r2));
        }

        /// <summary>
        /// Uses the copy constructor, so the clone has its own dimension fields and rebuilt
        /// geometry.
        /// </summary>
        public override BaseParametricShape Clone()
        {
            return new RolledTubeShape(this);
        }

        /// <summary>
        /// Name followed by depth x width x thickness, each formatted as a small length with no
        /// unit suffix. The radii are not shown.
        /// </summary>
        public override string DetailedName
        {
            get
            {
                return String.Format("{0} {1} x {2} x {3}",
                    Name,
                    Unit.show(ETUnit.LENGTH_SMALL_UNIT, mDepth, ETUnitFormat.NICE_UNIT, -1, ETShowUnit.NO_UNIT),
                    Unit.show(ETUnit.LENGTH_SMALL_UNIT, mWidth, ETUnitFormat.NICE_UNIT, -1, ETShowUnit.NO_UNIT),
                    Unit.show(ETUnit.LENGTH_SMALL_UNIT, Thickness, ETUnitFormat.NICE_UNIT, -1, ETShowUnit.NO_UNIT));
            }
        }

        public override double Depth
        {
            get { return mDepth; }
            // Each setter stores the value and rebuilds the shape, so changing several dimensions
            // rebuilds once per assignment, each time with the other dimensions as they stand.
            set
            {
                mDepth = value;
                SetupShape();
            }
        }
        public override double Width
        {
            get { return mWidth; }
            set
            {
                mWidth = value;
                SetupShape();
            }
        }
        public double Thickness
        {
            get { return mThickness; }
            set
            {
                mThickness = value;
                SetupShape();
            }
        }
        public double InsideFillet
        {
            get
            {
                return mInsideFillet;
            }
            set
            {
                mInsideFillet = value;
                SetupShape();
            }
        }
        public double OutsideFillet
        {
            get
            {
                return mOutsideFillet;
            }
            set
            {
                mOutsideFillet = value;
                SetupShape();
            }
        }


        /// <summary>
        /// Flat width between the inside corner radii, divided by thickness. Example with the
        /// defaults: (6 - 0.5 - 0.5) / 0.25 = 20.
        /// </summary>
        public double B_t
        {
            get
            {
                return CalcB_t(mWidth, mThickness, mInsideFillet);
            }
        }
        /// <summary>
        /// Static form so the ratio can be computed from raw dimensions without an instance.
        /// Thickness zero divides by zero, which validation rejects for instances.
        /// </summary>
        public static double CalcB_t(double width, double thickness, double insideFillet)
        {
            return (width - 2 * thickness - 2 * insideFillet) / thickness;
        }

        /// <summary>
        /// Same ratio along the depth. Defaults: (10 - 0.5 - 0.5) / 0.25 = 36.
        /// </summary>
        public double Ht_t
        {
            get
            {
                return CalcHt_t(mDepth, mThickness, mInsideFillet);
            }
        }
        public static double CalcHt_t(double depth, double thickness, double insideFillet)
        {
            return (depth - 2 * thickness - 2 * insideFillet) / thickness;
        }

        public double C
        {
            get
            {
                return CalcC(mDepth, mWidth, mThickness);
            }
        }
        /// <summary>
        /// Defaults trace: 2 * 0.25 * 5.75 * 9.75 = 28.03125, minus 4.5 * 0.015625 * (4 - π) ≈
        /// 0.0604, giving about 27.97.
        /// </summary>
        public static double CalcC(double depth, double width, double thickness)
        {
            return 2 * thickness * (width - thickness) * (depth - thickness)
                   - 4.5 * Math.Pow(thickness, 3) * (4 - Math.PI);
        }



        /// <summary>
        /// Checks run in order and the first failure wins. Positive sizes are checked before the
        /// radius limits that depend on them.
        /// </summary>
        public override string ValidateDimensions()
        {
            if (mDepth <= minDimension) return "Depth must be positive";
            if (mWidth <= minDimension) return "Width must be positive";
            if (mThickness <= minDimension) return "Thickness must be positive";

            if (mInsideFillet < 0) return "Fillet radius cannot be negative";

            double minDim = Math.Min(mDepth, mWidth);
            // Keeps the hole, whose sides are min dimension minus 2t, wider than two inside radii.
            // For 10 x 6 with t = 0.25 the radius must stay below 2.75.
            if (mInsideFillet >= minDim / 2 - mThickness) return "Inside fillet radius too large";

            // The tolerance lets an outside radius equal to inside radius plus thickness pass
            // despite rounding.
            if (mOutsideFillet > mInsideFillet + mThickness + DoubleUtility.Tolerance) return "Outside fillet radius too large";

            return null;
        }

        protected override void SetupShapeOutline()
        {
            // The outline is only meaningful for valid dimensions, so validation must succeed
            // before this runs.
            Debugging.AssertCondition(this.ValidateDimensions() == null, "Shape must be valid before setting outline");

            mOutline = RolledRectangleShape.Outline(Depth, Width, OutsideFillet);
            mOutline2 = null;

            // The hole uses the same rounded-rectangle builder on the reduced size. Each edge is
            // reversed and the list order is reversed, so the hole runs opposite to the outer
            // boundary.
            mHole = RolledRectangleShape.Outline(Depth - 2 * Thickness, Width - 2 * Thickness, InsideFillet).Select(h => h.ReversedClone()).Reverse().ToList();
        }

        protected override void CalculateProperties()
        {
            // The calculator works from the outline, so the overrides below must follow it or they
            // would be replaced.
            CalculatePropertiesUsingShapeCalculator();

            // Shear Center is center of tube
            mShearCenterX = mShearCenterY = 0.0;

            // Set Override of J (for now)
            SetCalculatedJ(TubeCalculator.J(mDepth, mWidth, mThickness, mInsideFillet, mOutsideFillet));
        }

        protected override string JWarning()
        {
            // Only depth, width and thickness feed the warning; the radii do not.
            return TubeCalculator.DimensionWarning(mDepth, mWidth, mThickness);
        }

        /// <summary>
        /// Layout: marker, base data, depth, width, thickness, inside radius, outside radius,
        /// marker. Read consumes the same order, so any change must be made in both.
        /// </summary>
        public override void Write(BinaryWriter stream)
        {
            stream.Write(20140923);
            base.Write(stream);

            stream.Write(mDepth);
            stream.Write(mWidth);
            stream.Write(mThickness);

            stream.Write(mInsideFillet);
            stream.Write(mOutsideFillet);
            stream.Write(20140923);
        }
        public override void Read(BinaryReader stream)
        {
            // The version read from the leading marker is checked again after the fields, against
            // the trailing marker.
            int version = ReadFile.CheckVersion(stream, "Rolled Tube", 20140923);

            base.Read(stream);
            mDepth = stream.ReadDouble();
            mWidth = stream.ReadDouble();
            mThickness = stream.ReadDouble();

            mInsideFillet = stream.ReadDouble();
            mOutsideFillet = stream.ReadDouble();

            ReadFile.DoubleCheckVersion(stream, version);
            // Fields were assigned directly rather than through the setters, so the geometry is
            // rebuilt once all of them are loaded.
            SetupShape(true);
        }

        /// <summary>
        /// True only when the base comparison passes, the other shape is a RolledTubeShape, and all
        /// five dimensions match within DoubleUtility tolerance.
        /// </summary>
        public override bool IsSameShape(BaseParametricShape shape)
        {
            if (!base.IsSameShape(shape))
                return false;

            RolledTubeShape other = shape as RolledTubeShape;
            if (other == null)
                return false;

            if (!DoubleUtility.Equals(mDepth, other.mDepth))
                return false;
            if (!DoubleUtility.Equals(mWidth, other.Width))
                return false;
            if (!DoubleUtility.Equals(mThickness, other.mThickness))
                return false;
            if (!DoubleUtility.Equals(mInsideFillet, other.mInsideFillet))
                return false;
            if (!DoubleUtility.Equals(mOutsideFillet, other.mOutsideFillet))
                return false;

            return true;
        }
    }





    /// <summary>
    /// Rolled tee whose outline puts the flange across the top (y from depth minus flange thickness
    /// to depth) and the web centered at width / 2 down to y = 0. Both the web and the flange may
    /// taper.
    /// </summary>
    [Category("Rolled Parametric")]
    [DisplayName("Rolled Tee")]
    [ShapeImage("RolledTeeShape.png", "RolledTeeShape.png")]
    public class RolledTeeShape : BaseParametricShape, IRolledTee
    {
        private double mDepth;
        private double mWidth;
        /// <summary>
        /// Web thickness where it meets the flange fillet (top) and at its free end (bottom).
        /// </summary>
        private double mTopWebThickness;
        private double mBottomWebThickness;
        /// <summary>
        /// Flange thickness beside the web and at its outer edges. The flange underside slopes
        /// between them.
        /// </summary>
        private double mFlangeCenterThickness;
        private double mFlangeEdgeThickness;
        /// <summary>
        /// Center radius joins web and flange underside. Flange radius rounds the lower corners of
        /// the flange tips. Web radius rounds the corners of the web end.
        /// </summary>
        private double mCenterFillet;
        private double mFlangeFillet;
        private double mWebFillet;

        /// <summary>
        /// Arguments are stored in the same order as the fields.
        /// </summary>
        public RolledTeeShape(double d, double b, double topWebThickness, double bottomWebThickness,
            double flangeCenterThickness, double flangeEdgeThickness,
            double centerFillet, double flangeFillet, double webFillet)
            : base("Rolled Tee")
        {
            mDepth = d;
            mWidth = b;
            mTopWebThickness = topWebThickness;
            mBottomWebThickness = bottomWebThickness;
            mFlangeCenterThickness = flangeCenterThickness;
            mFlangeEdgeThickness = flangeEdgeThickness;
            mCenterFillet = centerFillet;
            mFlangeFillet = flangeFillet;
            mWebFillet = webFillet;

            SetupShape(true);
        }

        public RolledTeeShape(RolledTeeShape toCopy)
            : base(toCopy)
        {
            mDepth = toCopy.mDepth;
            mWidth = toCopy.mWidth;
            mTopWebThickness = toCopy.mTopWebThickness;
            mBottomWebThickness = toCopy.mBottomWebThickness;
            mFlangeCenterThickness = toCopy.mFlangeCenterThickness;
            mFlangeEdgeThickness = toCopy.mFlangeEdgeThickness;
            mCenterFillet = toCopy.mCenterFillet;
            mFlangeFillet = toCopy.mFlangeFillet;
            mWebFillet = toCopy.mWebFillet;

            SetupShape(true);
        }

        /// <summary>
        /// Defaults pass validation: center radius 0.125 &lt; 1.5 - 0.125 - 0 and 0.125 &lt; 4 -
        /// 0.5 - 0. A zero flange or web radius leaves those corners sharp.
        /// </summary>
        public RolledTeeShape()
            : base("Rolled Tee")
        {
            mDepth = 4.0;
            mWidth = 3.0;
            mTopWebThickness = .25;
            mBottomWebThickness = .25;
            mFlangeCenterThickness = .50;
            mFlangeEdgeThickness = .25;
            mCenterFillet = .125;
            mFlangeFillet = 0;
            mWebFillet = 0;

            SetupShape(true);
        }

        public static Return<RolledTeeShape> TryConstruct(double d, double b, double topWebThickness, double bottomWebThickness,
            double flangeCenterThickness, double flangeEdgeThickness,
            double centerFillet, double flangeFillet, double webFillet)
        {
            // Same wrapping as the tube: the lambda is run by the generic helper and the outcome
            // is returned as a Return.
            return BaseParametricShape.TryConstruct<RolledTeeShape>(() => new RolledTeeShape(d, b, topWebThickness, bottomWebThickness,
                                                                                    flangeCenterThickness, flangeEdgeThickness,
                                                                                    centerFillet, flangeFillet, webFillet));
        }

        public override BaseParametricShape Clone()
        {
            return new RolledTeeShape(this);
        }

        public override string DetailedName
        {
            get
            {
                // Depth x average web thickness x width x average flange thickness. The taper and
                // radii are not shown.
                return String.Format("{0} {1} x {2} x {3} x {4}",
                    Name,
                    Unit.show(ETUnit.LENGTH_SMALL_UNIT, mDepth, ETUnitFormat.NICE_UNIT, -1, ETShowUnit.NO_UNIT),
                    Unit.show(ETUnit.LENGTH_SMALL_UNIT, WebThickness, ETUnitFormat.NICE_UNIT, -1, ETShowUnit.NO_UNIT),
                    Unit.show(ETUnit.LENGTH_SMALL_UNIT, mWidth, ETUnitFormat.NICE_UNIT, -1, ETShowUnit.NO_UNIT),
                    Unit.show(ETUnit.LENGTH_SMALL_UNIT, FlangeThickness, ETUnitFormat.NICE_UNIT, -1, ETShowUnit.NO_UNIT));
            }
        }

        public override double Depth
        {
            get { return mDepth; }
            set
            {
                mDepth = value;
                SetupShape();
            }
        }
        public override double Width
        {
            get { return mWidth; }
            set
            {
                mWidth = value;
                SetupShape();
            }
        }
        /// <summary>
        /// Read-only average; example top 0.35 and bottom 0.25 gives 0.30. Set the top and bottom
        /// values to change it.
        /// </summary>
        public double WebThickness
        {
            get
            {
                return (mBottomWebThickness + mTopWebThickness) / 2;
            }
        }  
        /// <summary>
        /// Read-only average of center and edge flange thickness.
        /// </summary>
        public double FlangeThickness
        {
            get
            {
                return (mFlangeCenterThickness + mFlangeEdgeThickness) / 2;
            }
        }
        public double TopWebThickness
        {
            get
            {
                return mTopWebThickness;
            }
            set
            {
                mTopWebThickness = value;
                SetupShape();
            }
        }
        public double BottomWebThickness
        {
            get
            {
                return mBottomWebThickness;
            }
            set
            {
                mBottomWebThickness = value;
                SetupShape();
            }
        }
        public double FlangeCenterThickness
        {
            get
            {
                return mFlangeCenterThickness;
            }
            set
            {
                mFlangeCenterThickness = value;
                SetupShape();
            }
        }
        public double FlangeEdgeThickness
        {
            get
            {
                return mFlangeEdgeThickness;
            }
            set
            {
                mFlangeEdgeThickness = value;
                SetupShape();
            }
        }
        public double CenterFillet
        {
            get
            {
                return mCenterFillet;
            }
            set
            {
                mCenterFillet = value;
                SetupShape();
            }
        }
        public double FlangeFillet
        {
            get
            {
                return mFlangeFillet;
            }
            set
            {
                mFlangeFillet = value;
                SetupShape();
            }
        }
        public double WebFillet
        {
            get
            {
                return mWebFillet;
            }
            set
            {
                mWebFillet = value;
                SetupShape();
            }
        }

        /// <summary>
        /// Distance from the flange top to the point where the center fillet meets the web face,
        /// which equals depth minus the y of that point in the outline. Defaults: 0.5 + 0.125 =
        /// 0.625.
        /// </summary>
        public double Kdes
        {
            get
            {
                return mFlangeCenterThickness + mCenterFillet;
            }
        }


        /// <summary>
        /// Returns the first failing message or null. Thickness and size checks come before the
        /// radius limits.
        /// </summary>
        public override string ValidateDimensions()
        {
            if (mDepth <= minDimension) return "Depth must be positive";
            if (mWidth <= minDimension) return "Width must be positive";
            if (mTopWebThickness <= minDimension || mBottomWebThickness <= minDimension) return "Web thickness must be positive";
            if (mFlangeCenterThickness <= minDimension) return "Flange center thickness must be positive";
            if (mFlangeEdgeThickness <= minDimension) return "Edge Thickness must be positive";

            if (mCenterFillet < 0) return "Center fillet radius cannot be negative";
            if (mFlangeFillet < 0) return "Flange fillet radius cannot be negative";
            if (mWebFillet < 0) return "Web fillet radius cannot be negative";

            // A flange radius up to the edge thickness still leaves the tip's vertical side (from
            // depth - edge thickness + radius up to depth) non-negative.
            if (mFlangeFillet > mFlangeEdgeThickness) return "Flange fillet radius must be less than or equal to edge flange thickness";
            if (mWebFillet > mBottomWebThickness / 2) return "Web fillet radius must be less than or equal to bottom web thickness / 2";

            // The center fillet must fit between the top web face and the start of the flange tip
            // fillet.
            if (mCenterFillet >= mWidth / 2 - mTopWebThickness / 2 - mFlangeFillet)
                return "Center fillet too large";

            // The center fillet must also fit in the web height below the flange, above the web
            // end fillet. This keeps the straight web faces positive in length.
            if (mCenterFillet >= mDepth - mFlangeCenterThickness - mWebFillet)
                return "Center fillet too large";

            return null; // Sucess
        }

        protected override void SetupShapeOutline()
        {
            // The tee is a single solid region with no hole or second outline.
            mOutline2 = null;
            mHole = null;

            // Points go counterclockwise (y up): across the web end, up the right web face, out
            // along the right flange underside, across the top, down the left edge and back along
            // the left underside and web face. A zero radius makes an arc's endpoints and center
            // coincide.
            Point3D p1 = new Point3D(mWidth / 2 - mBottomWebThickness / 2, mWebFillet);
            Point3D p2 = new Point3D(p1.X + mWebFillet, 0);
            Point3D p3 = new Point3D(mWidth / 2 + mBottomWebThickness / 2 - mWebFillet, 0);
            Point3D p4 = new Point3D(p3.X + mWebFillet, mWebFillet);
            Point3D p5 = new Point3D(mWidth / 2 + mTopWebThickness / 2, mDepth - mFlangeCenterThickness - mCenterFillet);
            Point3D p6 = new Point3D(p5.X + mCenterFillet, mDepth - mFlangeCenterThickness);
            Point3D p7 = new Point3D(mWidth - mFlangeFillet, mDepth - mFlangeEdgeThickness);
            Point3D p8 = new Point3D(mWidth, p7.Y + mFlangeFillet);
            Point3D p9 = new Point3D(mWidth, mDepth);
            Point3D p10 = new Point3D(0, mDepth);
            Point3D p11 = new Point3D(0, p8.Y);
            Point3D p12 = new Point3D(mFlangeFillet, p7.Y);
            Point3D p13 = new Point3D(mWidth / 2 - mTopWebThickness / 2 - mCenterFillet, p6.Y);
            Point3D p14 = new Point3D(p13.X + mCenterFillet, p5.Y);

            // Each center sits at the corner between its arc's endpoints, offset by the radius
            // from both adjacent faces.
            Point3D pc1 = new Point3D(p2.X, p1.Y);
            Point3D pc2 = new Point3D(p3.X, p4.Y);
            Point3D pc3 = new Point3D(p6.X, p5.Y);
            Point3D pc4 = new Point3D(p7.X, p8.Y);
            Point3D pc5 = new Point3D(p12.X, p11.Y);
            Point3D pc6 = new Point3D(p13.X, p14.Y);

            // Convex corners (web end, flange tips) sweep counterclockwise. The concave
            // web-to-flange fillets sweep clockwise.
            AddCurvedEdge(p1, p2, pc1, Sweep.CounterClockwise, mOutline);
            AddStraightEdge(p2, p3, mOutline);
            AddCurvedEdge(p3, p4, pc2, Sweep.CounterClockwise, mOutline);
            AddStraightEdge(p4, p5, mOutline);
            AddCurvedEdge(p5, p6, pc3, Sweep.Clockwise, mOutline);
            AddStraightEdge(p6, p7, mOutline);
            AddCurvedEdge(p7, p8, pc4, Sweep.CounterClockwise, mOutline);
            AddStraightEdge(p8, p9, mOutline);
            AddStraightEdge(p9, p10, mOutline, false);
            AddStraightEdge(p10, p11, mOutline);
            AddCurvedEdge(p11, p12, pc5, Sweep.CounterClockwise, mOutline);
            AddStraightEdge(p12, p13, mOutline);
            AddCurvedEdge(p13, p14, pc6, Sweep.Clockwise, mOutline);
            AddStraightEdge(p14, p1, mOutline);

        }

        protected override void CalculateProperties()
        {
            // The calculator runs first because the shear-center step reads mCentroidY it
            // produces.
            CalculatePropertiesUsingShapeCalculator();

            // Various Properties
            double tf = (mFlangeCenterThickness + mFlangeEdgeThickness) / 2;
            double tw = (mTopWebThickness + mBottomWebThickness) / 2;
            // Slope of each web face: half the thickness difference over the straight face height.
            // The validation rule on the center fillet keeps that height positive. Example: top
            // 0.35, bottom 0.25, depth 4, flange center 0.5, center radius 0.125, web radius 0
            // gives 0.05 / 3.375 ≈ 0.0148.
            double wtl = (mTopWebThickness - mBottomWebThickness) / 2 / (mDepth - mFlangeCenterThickness - mCenterFillet - mWebFillet);

            // Set Override of J (for now)
            double j = TeeCalculator.J(mDepth, mWidth, mFlangeCenterThickness,
                                       mFlangeEdgeThickness, mTopWebThickness,
                                       mBottomWebThickness, mCenterFillet);

            SetCalculatedJ(j);

            // Cw from TeeCalculator is set only when the magnitude of the web taper is at most
            // .05. Otherwise mCw keeps whatever CalculatePropertiesUsingShapeCalculator left in it.
            if (Math.Abs(wtl) <= .05)
            {
                // Uses the averaged flange thickness but the bottom web thickness.
                mCw = TeeCalculator.Cw(mDepth, mWidth, tf, mBottomWebThickness);
            }

            // Shear Center is center of tee
            mShearCenterX = 0.0;
            // The shear center's vertical position depends on depth, the flange center thickness
            // and the centroid found above.
            mShearCenterY = TeeCalculator.ShearCenterY(mDepth, mFlangeCenterThickness, mCentroidY);
        }

        /// <summary>
        /// Uses the same averaged thicknesses as DetailedName; the taper and radii do not affect
        /// the warning.
        /// </summary>
        protected override string JWarning()
        {
            double tf = (mFlangeCenterThickness + mFlangeEdgeThickness) / 2;
            double tw = (mTopWebThickness + mBottomWebThickness) / 2;

            return TeeCalculator.DimensionWarning(mDepth, mWidth, tf, tw);
        }

        /// <summary>
        /// Layout: marker, base data, then the nine dimensions in field order, then the marker.
        /// Read must mirror this order exactly.
        /// </summary>
        public override void Write(BinaryWriter stream)
        {
            stream.Write(20140923);
            base.Write(stream);
            stream.Write(mDepth);
            stream.Write(mWidth);
            stream.Write(mTopWebThickness);
            stream.Write(mBottomWebThickness);
            stream.Write(mFlangeCenterThickness);
            stream.Write(mFlangeEdgeThickness);
            stream.Write(mCenterFillet);
            stream.Write(mFlangeFillet);
            stream.Write(mWebFillet);
            stream.Write(20140923);
        }
        public override void Read(BinaryReader stream)
        {
            // The version from the leading marker is checked again against the trailing marker
            // after all nine doubles.
            int version = ReadFile.CheckVersion(stream, "Rolled Tee", 20140923);

            base.Read(stream);
            mDepth = stream.ReadDouble();
            mWidth = stream.ReadDouble();
            mTopWebThickness = stream.ReadDouble();
            mBottomWebThickness = stream.ReadDouble();
            mFlangeCenterThickness = stream.ReadDouble();
            mFlangeEdgeThickness = stream.ReadDouble();
            mCenterFillet = stream.ReadDouble();
            mFlangeFillet = stream.ReadDouble();
            mWebFillet = stream.ReadDouble();

            ReadFile.DoubleCheckVersion(stream, version);
            // Fields were loaded directly, bypassing the setters, so the shape is rebuilt once
            // here.
            SetupShape(true);
        }


        /// <summary>
        /// True only when the base comparison passes, the other shape is a RolledTeeShape, and all
        /// nine dimensions match within DoubleUtility tolerance.
        /// </summary>
        public override bool IsSameShape(BaseParametricShape shape)
        {
            if (!base.IsSameShape(shape))
                return false;

            RolledTeeShape other = shape as RolledTeeShape;
            if (other == null)
                return false;

            if (!DoubleUtility.Equals(mDepth, other.mDepth))
                return false;
            if (!DoubleUtility.Equals(mWidth, other.Width))
                return false;
            if (!DoubleUtility.Equals(mTopWebThickness, other.mTopWebThickness))
                return false;
            if (!DoubleUtility.Equals(mBottomWebThickness, other.mBottomWebThickness))
                return false;
            if (!DoubleUtility.Equals(mFlangeCenterThickness, other.mFlangeCenterThickness))
                return false;
            if (!DoubleUtility.Equals(mFlangeEdgeThickness, other.mFlangeEdgeThickness))
                return false;
            if (!DoubleUtility.Equals(mCenterFillet, other.mCenterFillet))
                return false;
            if (!DoubleUtility.Equals(mFlangeFillet, other.mFlangeFillet))
                return false;
            if (!DoubleUtility.Equals(mWebFillet, other.mWebFillet))
                return false;

            return true;
        }
    }
}
