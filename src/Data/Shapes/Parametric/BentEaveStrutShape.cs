/*
 * Models a bent, channel-like cross-section: a web, a flange at each end at an adjustable angle to
 * the web, and a lip at the tip of each flange, with the outline traced from those dimensions.
 * Only the primary dimensions are stored. Flat web height and flat flange lengths are computed
 * from them by VerticalDistance and FlatLegLength, and the setters for those derived values invert
 * the formulas (HorizontalLegWidth) to update depth or width instead. Every constructor, setter
 * and Read ends by calling the base SetupShape so the outline and properties follow the new
 * values. Write and Read must keep the same field order between two matching integer markers.
 */
using System;
using System.ComponentModel;
using System.IO;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Units;
using IXRARIX.Core.Utility.Reflection;

using Util = IXRARIX.Core.Utility.DoubleUtility;

namespace IXRARIX.Data.Shapes.Parametric
{
    /// <summary>
    /// Bent Eave Strut (Single Lip)
    /// </summary>
    [ShapeImage("BentEaveStrutShape.png", "BentEaveStrutShape.png")]
    [Category("Bent Parametric")]
    [DisplayName("Bent Eave Strut")]
    public class BentEaveStrutShape : BaseParametricShape, IChannel, ICrossSectionProperties, IAnalysisBlob
    {
        /// <summary>
        /// Overall depth, corner allowances included; VerticalFlatLength subtracts those allowances
        /// to get the straight web length.
        /// </summary>
        private double mDepth;
        /// <summary>
        /// Overall horizontal extent of the top flange including its bends; the straight part is
        /// derived by FlatLegLength.
        /// </summary>
        private double mTopWidth;
        /// <summary>
        /// Overall horizontal extent of the bottom flange including its bends, derived the same way
        /// as the top.
        /// </summary>
        private double mBottomWidth;
        /// <summary>
        /// One thickness serves the web, both flanges and both lips.
        /// </summary>
        private double mThickness;
        /// <summary>
        /// Inside bend radius; the outer bend radius used throughout is this plus the thickness.
        /// </summary>
        private double mInsideRadius;
        /// <summary>
        /// Straight length of each lip, beyond its bend.
        /// </summary>
        private double mLip;
        /// <summary>
        /// Radians, as the defaults show (π/2 is square); values above π/2 make the top flange rise
        /// away from the web, values below tilt it toward the bottom flange.
        /// </summary>
        private double mTopFlangeAngle;
        /// <summary>
        /// Radians; above π/2 the bottom flange drops away from the web, below it tilts upward
        /// toward the top flange.
        /// </summary>
        private double mBottomFlangeAngle;
        /// <summary>
        /// Switches both the lip direction in the outline and the formula used to turn a width into
        /// a flat flange length.
        /// </summary>
        private bool mIsLipParallelToWeb;

        /// <summary>
        /// The default constructor
        /// </summary>
        /// <param name="depth"></param>
        /// <param name="topWidth"></param>
        /// <param name="bottomWidth"></param>
        /// <param name="thickness"></param>
        /// <param name="insideRadius"></param>
        /// <param name="lip"></param>
        /// <param name="topFlangeAngle">Angle between the web and the top flange.</param>
        /// <param name="bottomFlangeAngle">Angle between the web and the bottom flange.</param>
        /// <param name="lipParallelToWeb">Parallel to the web if true.</param>
        public BentEaveStrutShape(double depth, double topWidth, double bottomWidth, double thickness, double insideRadius,
            double lip, double topFlangeAngle, double bottomFlangeAngle, bool lipParallelToWeb)
            : base("Bent Eave Strut")
        {
            mDepth = depth;
            mTopWidth = topWidth;
            mBottomWidth = bottomWidth;
            mThickness = thickness;
            mInsideRadius = insideRadius;
            mLip = lip;
            mTopFlangeAngle = topFlangeAngle;
            mBottomFlangeAngle = bottomFlangeAngle;
            mIsLipParallelToWeb = lipParallelToWeb;

            // Runs only after every field is assigned, because validation and outline building
            // read all of them.
            SetupShape(true);
        }

        /// <summary>
        /// Copy constructor
        /// </summary>
        /// <param name="toCopy">The BaseParametricShape to copy</param>
        public BentEaveStrutShape(BentEaveStrutShape toCopy)
            : base(toCopy)
        {
            // Only the primary fields are copied; the outline is rebuilt from them below rather
            // than taken from the source.
            this.mDepth = toCopy.mDepth;
            this.mTopWidth = toCopy.mTopWidth;
            this.mBottomWidth = toCopy.mBottomWidth;
            this.mThickness = toCopy.mThickness;
            this.mInsideRadius = toCopy.mInsideRadius;
            this.mLip = toCopy.mLip;
            this.mTopFlangeAngle = toCopy.mTopFlangeAngle;
            this.mBottomFlangeAngle = toCopy.mBottomFlangeAngle;
            this.mIsLipParallelToWeb = toCopy.mIsLipParallelToWeb;
            
            SetupShape(true);
        }

        /// <summary>
        /// Initializes with sensible values
        /// </summary>
        public BentEaveStrutShape() : base("Bent Eave Strut")
        {
            // With these defaults the derived values are h = 5 - 2 × (0.25 + 0.25) = 4 and w1 = w2
            // = 3 - 2 × 0.5 = 2.
            mDepth = 5.0;
            mTopWidth = 3.0;
            mBottomWidth = 3.0;
            mThickness = 1.0 / 4.0;
            mInsideRadius = 1.0 / 4.0;
            mLip = 3.0 / 4.0;
            mTopFlangeAngle = Math.PI / 2;
            mBottomFlangeAngle = Math.PI / 2;
            mIsLipParallelToWeb = true;

            SetupShape(true);
        }

        /// <summary>
        /// Best to assign the ShapeInTransition properties after creation.
        /// </summary>
        /// <param name="depth"></param>
        /// <param name="topWidth"></param>
        /// <param name="bottomWidth"></param>
        /// <param name="thickness"></param>
        /// <param name="insideRadius"></param>
        /// <param name="lip"></param>
        /// <param name="topFlangeAngle"></param>
        /// <param name="bottomFlangeAngle"></param>
        /// <param name="lipParallelToWeb"></param>
        /// <returns></returns>
        public static Core.Utility.Return<BentEaveStrutShape> TryConstruct(
            double depth, double topWidth, double bottomWidth, double thickness, double insideRadius, double lip,
            double topFlangeAngle, double bottomFlangeAngle, bool lipParallelToWeb)
        {
            // The constructor is wrapped in a lambda so the base helper decides when construction
            // runs and how its outcome is reported.
            return TryConstruct(() => new BentEaveStrutShape(
                depth, topWidth, bottomWidth, thickness, insideRadius, lip, topFlangeAngle, bottomFlangeAngle,
                lipParallelToWeb));
        }

        /// <returns>A new BaseParametricShape which is a copy of this</returns>
        public override BaseParametricShape Clone()
        {
            // Goes through the copy constructor, so the clone gets its own freshly built outline.
            return new BentEaveStrutShape(this);
        }

        /// <summary>
        /// Returns a detailed name that describes this shape..
        /// </summary>
        public override string DetailedName
        {
            get
            {
                // Uses Width, the larger of the two flange widths, so with a top width of 3 and a
                // bottom width of 4 only 4 appears in the name.
                return string.Format("{0} {1} x {2} x {3}", Name,
                    Unit.show(ETUnit.LENGTH_SMALL_UNIT, mDepth, ETUnitFormat.NICE_UNIT, -1, ETShowUnit.NO_UNIT),
                    Unit.show(ETUnit.LENGTH_SMALL_UNIT, Width, ETUnitFormat.NICE_UNIT, -1, ETShowUnit.NO_UNIT),
                    Unit.show(ETUnit.LENGTH_SMALL_UNIT, mThickness, ETUnitFormat.NICE_UNIT, -1, ETShowUnit.NO_UNIT));
            }
        }

        /// <summary>
        /// The vertical dimension of the shape, length units.
        /// </summary>
        public override double Depth
        {
            get { return mDepth; }
            set
            {
                // Each setter rebuilds at once, so changing several dimensions one by one passes
                // every intermediate combination through SetupShape.
                mDepth = value;
                SetupShape(false);
            }
        }
        /// <summary>
        /// The horizontal dimension of the shape, length units.
        /// </summary>
        public override double Width
        {
            get
            {
                // Reports the wider flange; it does not describe the narrower one.
                return Math.Max(mTopWidth, mBottomWidth);
            }
            set
            {
                // Setting Width makes both flanges equal: with top 3 and bottom 4, assigning 5
                // leaves both at 5.
                mTopWidth = value;
                mBottomWidth = value;
                
                SetupShape(false);
            }
        }
        /// <summary>
        /// The width of the top flange, length units.
        /// </summary>
        [DisplayName("Top flange width, b1")]
        [Units(ETUnit.LENGTH_SMALL_UNIT, ETUnitRange.POSITIVE_VALUE)]
        [Description("Top flange width, length units.")]
        [Category("Dimensions")]
        public double TopWidth
        {
            get { return mTopWidth; }
            set
            {
                mTopWidth = value;
                SetupShape(false);
            }
        }
        /// <summary>
        /// The maximum width of the lower flange, length units.
        /// </summary>
        [DisplayName("Bottom flange width, b2")]
        [Units(ETUnit.LENGTH_SMALL_UNIT, ETUnitRange.POSITIVE_VALUE)]
        [Description("Bottom flange width, length units.")]
        [Category("Dimensions")]
        public double BottomWidth
        {
            get { return mBottomWidth; }
            set
            {
                mBottomWidth = value;
                SetupShape(false);
            }
        }
        /// <summary>
        /// The thickness - in length units. The thickness is that of the web and of both flanges.
        /// </summary>
        [DisplayName("Thickness, t")]
        [Units(ETUnit.LENGTH_SMALL_UNIT, ETUnitRange.POSITIVE_VALUE)]
        [Description("Thickness of the web and flanges, length units.")]
        [Category("Dimensions")]
        public double Thickness
        {
            get { return mThickness; }
            set
            {
                mThickness = value;
                SetupShape(false);
            }
        }
        /// <summary>
        /// The thickness of the flanges, tf, in length units. Equal to the thickness.
        /// </summary>
        [DisplayName("Flange Thickness, tf")]
        [Category("Derived Dimensions")]
        public double FlangeThickness
        {
            // Same field as Thickness; read-only here, so change it through Thickness.
            get { return mThickness; }
        }
        /// <summary>
        /// The thickness of the web, tw, in length units. Equal to the thickness.
        /// </summary>
        [DisplayName("Web Thickness, tw")]
        [Category("Derived Dimensions")]
        public double WebThickness
        {
            // Same field as Thickness; read-only here, so change it through Thickness.
            get { return mThickness; }
        }
        /// <summary>
        /// The radius of the inside bend, in length units.
        /// </summary>
        [DisplayName("Inside radius, r")]
        [Units(ETUnit.LENGTH_SMALL_UNIT, ETUnitRange.NOT_NEGATIVE_VALUE)]
        [Description("Radius of the inside bend, length units.")]
        [Category("Dimensions")]
        public double InsideRadius
        {
            get { return mInsideRadius; }
            set
            {
                mInsideRadius = value;
                SetupShape(false);
            }
        }
        /// <summary>
        /// The length of the lip, length units.
        /// </summary>
        [DisplayName("Lip")]
        [Units(ETUnit.LENGTH_SMALL_UNIT, ETUnitRange.POSITIVE_VALUE)]
        [Description("Length of the straight portion of the lip, length units.")]
        [Category("Dimensions")]
        public double Lip
        {
            get { return mLip; }
            set
            {
                mLip = value;
                SetupShape(false);
            }
        }
        /// <summary>
        /// The vertical dimension of the straight portion of the shape's center line, length units.
        /// </summary>
        [DisplayName("Flat leg height, h")]
        [Units(ETUnit.LENGTH_SMALL_UNIT, ETUnitRange.POSITIVE_VALUE)]
        [Description("Vertical distance inside the two rounded edges, length units.")]
        [Category("Dimensions")]
        public double VerticalFlatLength
        {
            // Depth minus both corner allowances; at the defaults 5 - (0.5 + 0.5) = 4.
            get { return mDepth - VerticalDistance(mTopFlangeAngle, mBottomFlangeAngle); }
            set
            {
                // Inverse of the getter: widths and angles stay fixed and depth absorbs the
                // change, so setting h = 4 at the defaults gives depth 5.
                mDepth = value + VerticalDistance(mTopFlangeAngle, mBottomFlangeAngle);
                SetupShape(false);
            }
        }

        /// <summary>
        /// Sum of the top and bottom corner allowances, each from the single-flange overload below.
        /// </summary>
        private double VerticalDistance(double topFlangeAngle, double bottomFlangeAngle)
        {
            return VerticalDistance(topFlangeAngle, true) + VerticalDistance(bottomFlangeAngle, false);
        }

        /// <summary>
        /// The horizontal dimension of the top straight portion of the shape's center line, length units.
        /// </summary>
        [DisplayName("Top flat leg width, w1")]
        [Description("Distance inside the two rounded edges for the top flange, length units.")]
        [Units(ETUnit.LENGTH_SMALL_UNIT, ETUnitRange.POSITIVE_VALUE)]
        [Category("Dimensions")]
        public double TopFlatLength
        {
            // Depends on the current angle, radius, thickness, lip and lip flag as well as the
            // width, so changing any of those changes this value while TopWidth stays put.
            get { return FlatLegLength(mTopWidth, mTopFlangeAngle); }
            set
            {
                // Stores a width, not the flat length, so the flat length typed here only holds
                // until another input of FlatLegLength changes.
                mTopWidth = HorizontalLegWidth(value, mTopFlangeAngle);
                SetupShape(false);
            }
        }
        /// <summary>
        /// The horizontal dimension of the bottom straight portion of the shape's center line, length units.
        /// </summary>
        [DisplayName("Bottom flat leg width, w2")]
        [Description("Distance inside the two rounded edges for the top flange, length units.")]
        [Units(ETUnit.LENGTH_SMALL_UNIT, ETUnitRange.POSITIVE_VALUE)]
        [Category("Dimensions")]
        public double BottomFlatLength
        {
            // Same derivation as the top flange, using the bottom width and bottom angle.
            get { return FlatLegLength(mBottomWidth, mBottomFlangeAngle); }
            set
            {
                // Stores the equivalent bottom width; later angle or lip changes alter the flat
                // length again.
                mBottomWidth = HorizontalLegWidth(value, mBottomFlangeAngle);
                SetupShape(false);
            }
        }

        /// <summary>
        /// Converts an overall flange width into the straight length measured along the sloping
        /// flange, by removing the bend allowances and dividing by the cosine of the slope.
        /// </summary>
        private double FlatLegLength(double widthX, double angle)
        {
            // Deviation from square, so 60° and 120° both give 30°; the branch below tells the two
            // apart.
            double angle2 = Math.Abs(angle - Math.PI / 2);
            // Outer bend radius, the horizontal allowance taken by a square bend.
            double L2 = mInsideRadius + mThickness;

            // For flanges at or below square, or when lips are parallel to the web, each end loses
            // a full outer radius: at the defaults (3 - 2 × 0.5) / cos 0 = 2.
            if (angle <= Math.PI / 2 || mIsLipParallelToWeb)
                return (widthX - 2*L2)/Math.Cos(angle2);

            // For a flange above square with its lip square to the flange, the far end loses
            // L2·cos plus the lip's horizontal run: width 3 at 120° gives (3 - 0.5 - 0.433 -
            // 0.375) / 0.866 ≈ 1.954.
            return (widthX - L2 - L2 * Math.Cos(angle2) - Lip * Math.Sin(angle2)) / Math.Cos(angle2);
        }

        /// <summary>
        /// Exact inverse of FlatLegLength, using the same branch condition, so a round trip through
        /// both returns the starting value.
        /// </summary>
        private double HorizontalLegWidth(double flatLegWidth, double angle)
        {
            double angle2 = Math.Abs(angle - Math.PI / 2);
            double L2 = mInsideRadius + mThickness;
            if (angle <= Math.PI / 2 || mIsLipParallelToWeb)
                return flatLegWidth * Math.Cos(angle2) + 2*L2;
            // Reverses the sloped-flange case; flat 1.954 at 120° gives about 1.692 + 0.5 + 0.433
            // + 0.375 = 3.
            return flatLegWidth * Math.Cos(angle2) + L2 + L2 * Math.Cos(angle2) + Lip * Math.Sin(angle2);
        }

        /// <summary>
        /// Stored in radians; ValidateDimensions limits it to π/4..3π/4, and crossing π/2 switches
        /// VerticalDistance and FlatLegLength to their other formulas.
        /// </summary>
        [DisplayName("Top flange angle, α1")]
        [Description("Angle measured between the web and the top flange, angle units.")]
        [Units(ETUnit.ANGLE_UNIT, ETUnitRange.NOT_NEGATIVE_VALUE)]
        [Category("Dimensions")]
        public double TopFlangeAngle
        {
            get { return mTopFlangeAngle; }
            set
            {
                mTopFlangeAngle = value;
                SetupShape(false);
            }
        }

        /// <summary>
        /// Same range and branching as the top angle, applied to the bottom flange.
        /// </summary>
        [DisplayName("Bottom flange angle, α2")]
        [Units(ETUnit.ANGLE_UNIT, ETUnitRange.NOT_NEGATIVE_VALUE)]
        [Description("Angle measured between the web and the bottom flange, angle units.")]
        [Category("Dimensions")]
        public double BottomFlangeAngle
        {
            get { return mBottomFlangeAngle; }
            set
            {
                mBottomFlangeAngle = value;
                SetupShape(false);
            }
        }
        /// <summary>
        /// Toggling this changes the flat flange lengths of any flange above square while the
        /// stored widths stay the same.
        /// </summary>
        [Category("Dimensions")]
        [DisplayName("Lips Parallel?")]
        [Description("Are the lips parallel to the web?")]
        public bool IsLipParallelToWeb
        {
            get { return mIsLipParallelToWeb; }
            set
            {
                mIsLipParallelToWeb = value;
                SetupShape(false);
            }
        }

        /// <summary>
        /// Kdes is the thickness plus the inside bend radius.
        /// </summary>
        public double Kdes
        {
            get
            {
                // Equals the outer bend radius (L1, L2) used in the geometry code.
                return mThickness + mInsideRadius;
            }
        }

        /// <summary>
        /// Warping constant, length^4 units. Not specified for this shape.
        /// </summary>
        public double? Wno
        {
            // Null means no value is supplied for this shape.
            get { return null; }
        }

        /// <summary>
        /// Plastic section modulus, length^3 units. Not specified for this shape.
        /// </summary>
        public double? SwMax
        {
            // Null means no value is supplied for this shape.
            get { return null; }
        }

        /// <summary>
        /// Validates the dimensions. Called by SetupShape().
        /// </summary>
        /// <returns>If valid, null, or, if invalid, the reason for invalid related to the bad parameter.</returns>
        public override string ValidateDimensions()
        {
            // Checks run in this order and the first failure is returned, so a later problem is
            // only reported once earlier ones pass; minDimension comes from the base class.
            if (mDepth <= minDimension)
                return "Depth must be positive.";
            // Both width checks use the same message, so it does not say which flange failed.
            if (mTopWidth <= minDimension)
                return "Width must be positive.";
            if (mBottomWidth <= minDimension)
                return "Width must be positive.";
            if (mThickness <= minDimension)
                return "Thickness must be positive.";
            // A zero inside radius passes; only negative radii fail.
            if (mInsideRadius < 0)
                return "Radius must be positive.";
            if (mLip <= minDimension)
                return "Lip cannot be zero.";
            // Same quantity as VerticalFlatLength: the corners must leave some straight web.
            if (mDepth - VerticalDistance(mTopFlangeAngle, mBottomFlangeAngle) < minDimension)
                return "Flat leg height, h, must be positive.";
            // Uses the same formula as TopFlatLength, so wide bends or a long lip on a sloped
            // flange can fail this even when the width is positive.
            if (FlatLegLength(mTopWidth, mTopFlangeAngle) < minDimension)
                return "Top flat leg width, w1, must be positive";
            if (FlatLegLength(mBottomWidth, mBottomFlangeAngle) < minDimension)
                return "Bottom flat leg width, w2, must be positive";
            // The angle limits are checked after the leg checks, which already use the angles.
            if (mTopFlangeAngle < Math.PI / 4)
                return "Top flange angle cannot be less than 45 degrees";
            if (mTopFlangeAngle > 3 * Math.PI / 4)
                return "Top flange angle cannot be greater than 135 degrees";
            if (mBottomFlangeAngle < Math.PI / 4)
                return "Bottom flange angle cannot be less than 45 degrees";
            if (mBottomFlangeAngle > 3 * Math.PI / 4)
                return "Bottom flange angle cannot be greater than 135 degrees";
            return null;
        }

        /// <summary>
        /// Sets up the outline of the shape from its dimensions. The shape has no hole.
        /// </summary>
        protected override void SetupShapeOutline()
        {
            // The section is built as one closed loop in mOutline, so any second outline or hole
            // from earlier is cleared.
            mOutline2 = null;
            mHole = null;
            // +1 when the bottom flange tilts up toward the top flange (angle below square), -1
            // when it drops away; it sets the sign of every vertical step along that flange.
            double RHS_dir = mBottomFlangeAngle < Math.PI / 2 ? 1 : -1;
            // Same sign rule for the top flange, where +1 means its far end moves down.
            double LHS_dir = mTopFlangeAngle < Math.PI / 2 ? 1 : -1;
            // Slope of each flange away from horizontal; sine and cosine of these give the flange
            // direction.
            double angle1 = Math.Abs(mBottomFlangeAngle - Math.PI / 2);
            double angle2 = Math.Abs(mTopFlangeAngle - Math.PI / 2);

            // Straight web length h; the web is centered on y = 0, running from -h/2 to h/2.
            double Height = mDepth - VerticalDistance(mTopFlangeAngle, mBottomFlangeAngle);
            double thickness1 = mThickness;
            double insideCornerRadius1 = mInsideRadius;
            // Outer bend radius; every bend center sits this far from the outer face.
            double L1 = mInsideRadius + thickness1;

            //BEND CENTERS AT THE WEB AND AT THE LIPS
            Point3D bottomFlangeCenter = new Point3D(L1, -Height / 2);
            // Web bend centers sit at x = L1, so the outer arc reaches x = 0 and the inner arc x =
            // t; each lip bend center lies one flat length along the flange direction, e.g. (0.5,
            // -2) + 2 × (1, 0) = (2.5, -2) at the defaults.
            Point3D bottomLipCenter = new Point3D(bottomFlangeCenter.X + BottomFlatLength * Math.Cos(angle1), bottomFlangeCenter.Y + RHS_dir * BottomFlatLength * Math.Sin(angle1));
            Point3D topFlangeCenter = new Point3D(L1, Height / 2);
            Point3D topLipCenter = new Point3D(topFlangeCenter.X + TopFlatLength * Math.Cos(angle2), topFlangeCenter.Y - LHS_dir * TopFlatLength * Math.Sin(angle2));

            //BOTTOM FLANGE, OUTER FACE
            double bottomOuterStart_x = bottomFlangeCenter.X + RHS_dir * L1 * Math.Sin(angle1);
            // The outer face is offset L1 from the bend centers, perpendicular to the flange and
            // away from the section's inside; at the defaults it runs from (0.5, -2.5) to (2.5,
            // -2.5).
            double bottomOuterStart_y = bottomFlangeCenter.Y - L1 * Math.Cos(angle1);
            double bottomOuterEnd_x = bottomOuterStart_x + BottomFlatLength * Math.Cos(angle1);
            double bottomOuterEnd_y = bottomOuterStart_y + RHS_dir * BottomFlatLength * Math.Sin(angle1);

            //BOTTOM LIP
            double bottomLipOuterStart_x = bottomLipCenter.X + L1 * Math.Cos(angle1);
            // The lip starts a bend radius beyond its center along the flange direction and runs
            // perpendicular to the flange.
            double bottomLipOuterStart_y = bottomLipCenter.Y + RHS_dir * L1 * Math.Sin(angle1);
            double bottomLipOuterEnd_x = bottomLipOuterStart_x - RHS_dir * Lip * Math.Sin(angle1);
            double bottomLipOuterEnd_y = bottomLipOuterStart_y + Lip * Math.Cos(angle1);
            double bottomLipInnerStart_x = bottomLipCenter.X + insideCornerRadius1 * Math.Cos(angle1);
            double bottomLipInnerStart_y = bottomLipCenter.Y + RHS_dir * insideCornerRadius1 * Math.Sin(angle1);
            double bottomLipInnerEnd_x = bottomLipInnerStart_x - RHS_dir * Lip * Math.Sin(angle1);
            double bottomLipInnerEnd_y = bottomLipInnerStart_y + Lip * Math.Cos(angle1);
            if (mIsLipParallelToWeb)
            {
                // Parallel lips run straight up from the lip bend; at the defaults the outer edge
                // goes from (3, -2) to (3, -1.25) and the inner edge from (2.75, -1.25) back to
                // (2.75, -2).
                bottomLipOuterStart_x = bottomLipCenter.X + L1;
                bottomLipOuterStart_y = bottomLipCenter.Y;
                bottomLipOuterEnd_x = bottomLipOuterStart_x;
                bottomLipOuterEnd_y = bottomLipOuterStart_y + Lip;
                bottomLipInnerEnd_x = bottomLipOuterEnd_x - thickness1;
                bottomLipInnerEnd_y = bottomLipOuterEnd_y;
                bottomLipInnerStart_x = bottomLipCenter.X + insideCornerRadius1;
                bottomLipInnerStart_y = bottomLipCenter.Y;
            }

            //BOTTOM FLANGE, INNER FACE
            double bottomInnerStart_x = bottomFlangeCenter.X + RHS_dir * insideCornerRadius1 * Math.Sin(angle1);
            // The inner face uses the inside radius, so it is parallel to the outer face and one
            // thickness from it.
            double bottomInnerStart_y = bottomFlangeCenter.Y - insideCornerRadius1 * Math.Cos(angle1);
            double bottomInnerEnd_x = bottomInnerStart_x + BottomFlatLength * Math.Cos(angle1);
            double bottomInnerEnd_y = bottomInnerStart_y + RHS_dir * BottomFlatLength * Math.Sin(angle1);

            //WEB, INNER FACE
            double webInnerBottom_x = thickness1;
            // The inner web face is one thickness in from the outer face at x = 0.
            double webInnerBottom_y = -Height / 2;
            double webInnerTop_x = thickness1;
            double webInnerTop_y = Height / 2;

            //TOP FLANGE, INNER FACE
            double topInnerStart_x = topFlangeCenter.X + LHS_dir * insideCornerRadius1 * Math.Sin(angle2);
            // Top flange mirrors the bottom: vertical offsets flip sign, and LHS_dir takes the
            // role of RHS_dir.
            double topInnerStart_y = topFlangeCenter.Y + insideCornerRadius1 * Math.Cos(angle2);
            double topInnerEnd_x = topInnerStart_x + TopFlatLength * Math.Cos(angle2);
            double topInnerEnd_y = topInnerStart_y - LHS_dir * TopFlatLength * Math.Sin(angle2);

            //TOP LIP
            double topLipInnerStart_x = topLipCenter.X + insideCornerRadius1 * Math.Cos(angle2);
            double topLipInnerStart_y = topLipCenter.Y - LHS_dir * insideCornerRadius1 * Math.Sin(angle2);
            // Without parallel lips the top lip points away from the top flange, perpendicular to
            // it.
            double topLipInnerEnd_x = topLipInnerStart_x - LHS_dir * Lip * Math.Sin(angle2);
            double topLipInnerEnd_y = topLipInnerStart_y - Lip * Math.Cos(angle2);
            double topLipOuterStart_x = topLipCenter.X + L1 * Math.Cos(angle2);
            double topLipOuterStart_y = topLipCenter.Y - LHS_dir * L1 * Math.Sin(angle2);
            double topLipOuterEnd_x = topLipOuterStart_x - LHS_dir * Lip * Math.Sin(angle2);
            double topLipOuterEnd_y = topLipOuterStart_y - Lip * Math.Cos(angle2);
            if (mIsLipParallelToWeb)
            {
                // Parallel top lips hang straight down, mirroring the bottom lip about y = 0.
                topLipInnerStart_x = topLipCenter.X + insideCornerRadius1;
                topLipInnerStart_y = topLipCenter.Y;
                topLipInnerEnd_x = topLipInnerStart_x;
                topLipInnerEnd_y = topLipInnerStart_y - Lip;
                topLipOuterEnd_x = topLipInnerEnd_x + thickness1;
                topLipOuterEnd_y = topLipInnerEnd_y;
                topLipOuterStart_x = topLipCenter.X + L1;
                topLipOuterStart_y = topLipCenter.Y;
            }

            //TOP FLANGE, OUTER FACE
            double topOuterStart_x = topFlangeCenter.X + LHS_dir * L1 * Math.Sin(angle2);
            double topOuterStart_y = topFlangeCenter.Y + L1 * Math.Cos(angle2);
            double topOuterEnd_x = topOuterStart_x + TopFlatLength * Math.Cos(angle2);
            double topOuterEnd_y = topOuterStart_y - LHS_dir * TopFlatLength * Math.Sin(angle2);

            //WEB, OUTER FACE
            double webOuterTop_x = 0;
            // Outer web face at x = 0 is the left edge of the section.
            double webOuterTop_y = Height / 2;
            double webOuterBottom_x = 0;
            double webOuterBottom_y = -Height / 2;

            // Arc endpoints and centers need Point3D values; straight edges take raw coordinates.
            Point3D bottomOuterStart = new Point3D(bottomOuterStart_x, bottomOuterStart_y);
            Point3D bottomOuterEnd = new Point3D(bottomOuterEnd_x, bottomOuterEnd_y);
            Point3D bottomLipOuterStart = new Point3D(bottomLipOuterStart_x, bottomLipOuterStart_y);
            Point3D bottomLipInnerStart = new Point3D(bottomLipInnerStart_x, bottomLipInnerStart_y);
            Point3D bottomInnerEnd = new Point3D(bottomInnerEnd_x, bottomInnerEnd_y);
            Point3D bottomInnerStart = new Point3D(bottomInnerStart_x, bottomInnerStart_y);
            Point3D webInnerBottom = new Point3D(webInnerBottom_x, webInnerBottom_y);
            Point3D webInnerTop = new Point3D(webInnerTop_x, webInnerTop_y);
            Point3D topInnerStart = new Point3D(topInnerStart_x, topInnerStart_y);
            Point3D topInnerEnd = new Point3D(topInnerEnd_x, topInnerEnd_y);
            Point3D topLipInnerStart = new Point3D(topLipInnerStart_x, topLipInnerStart_y);
            Point3D topLipOuterStart = new Point3D(topLipOuterStart_x, topLipOuterStart_y);
            Point3D topOuterEnd = new Point3D(topOuterEnd_x, topOuterEnd_y);
            Point3D topOuterStart = new Point3D(topOuterStart_x, topOuterStart_y);
            Point3D webOuterTop = new Point3D(webOuterTop_x, webOuterTop_y);
            Point3D webOuterBottom = new Point3D(webOuterBottom_x, webOuterBottom_y);

            // The edges trace one closed loop, each starting where the last ended: bottom outer
            // face, bottom lip and its return, bottom inner face, inner web, top inner face, top
            // lip and its return, top outer face, outer web, back to the start.
            AddStraightEdge(bottomOuterStart_x, bottomOuterStart_y, bottomOuterEnd_x, bottomOuterEnd_y, mOutline, false);
            AddCurvedEdge(bottomOuterEnd, bottomLipOuterStart, bottomLipCenter, Sweep.CounterClockwise, mOutline, false);
            AddStraightEdge(bottomLipOuterStart_x, bottomLipOuterStart_y, bottomLipOuterEnd_x, bottomLipOuterEnd_y, mOutline, false);
            AddStraightEdge(bottomLipOuterEnd_x, bottomLipOuterEnd_y, bottomLipInnerEnd_x, bottomLipInnerEnd_y, mOutline, false);
            AddStraightEdge(bottomLipInnerEnd_x, bottomLipInnerEnd_y, bottomLipInnerStart_x, bottomLipInnerStart_y, mOutline, false);
            // The last argument is true on the inside-radius arcs and false on the outer ones
            // throughout this sequence.
            AddCurvedEdge(bottomLipInnerStart, bottomInnerEnd, bottomLipCenter, Sweep.Clockwise, mOutline, true);
            AddStraightEdge(bottomInnerEnd_x, bottomInnerEnd_y, bottomInnerStart_x, bottomInnerStart_y, mOutline, false);
            AddCurvedEdge(bottomInnerStart, webInnerBottom, bottomFlangeCenter, Sweep.Clockwise, mOutline, true);
            AddStraightEdge(webInnerBottom_x, webInnerBottom_y, webInnerTop_x, webInnerTop_y, mOutline, false);
            AddCurvedEdge(webInnerTop, topInnerStart, topFlangeCenter, Sweep.Clockwise, mOutline, true);
            AddStraightEdge(topInnerStart_x, topInnerStart_y, topInnerEnd_x, topInnerEnd_y, mOutline, false);
            AddCurvedEdge(topInnerEnd, topLipInnerStart, topLipCenter, Sweep.Clockwise, mOutline, true);
            AddStraightEdge(topLipInnerStart_x, topLipInnerStart_y, topLipInnerEnd_x, topLipInnerEnd_y, mOutline, false);
            AddStraightEdge(topLipInnerEnd_x, topLipInnerEnd_y, topLipOuterEnd_x, topLipOuterEnd_y, mOutline, false);
            AddStraightEdge(topLipOuterEnd_x, topLipOuterEnd_y, topLipOuterStart_x, topLipOuterStart_y, mOutline, false);
            AddCurvedEdge(topLipOuterStart, topOuterEnd, topLipCenter, Sweep.CounterClockwise, mOutline, false);
            AddStraightEdge(topOuterEnd_x, topOuterEnd_y, topOuterStart_x, topOuterStart_y, mOutline, false);
            AddCurvedEdge(topOuterStart, webOuterTop, topFlangeCenter, Sweep.CounterClockwise, mOutline, false);
            AddStraightEdge(webOuterTop_x, webOuterTop_y, webOuterBottom_x, webOuterBottom_y, mOutline, false);
            // Ends at bottomOuterStart, where the first edge began, which closes the loop.
            AddCurvedEdge(webOuterBottom, bottomOuterStart, bottomFlangeCenter, Sweep.CounterClockwise, mOutline, false);
        }

        /// <summary>
        /// Calculates the section properties using the shape calculator.
        /// </summary>
        protected override void CalculateProperties()
        {
            // Properties come from the shape calculator working on the outline built above, so
            // they follow any outline change.
            CalculatePropertiesUsingShapeCalculator();
        }

        /// <summary>
        /// Writes the shape to stream, with the file format version written before and after the data.
        /// </summary>
        /// <param name="stream">The stream to write to</param>
        public override void Write(BinaryWriter stream)
        {
            // The same integer marker is written before and after the data; Read checks both, and
            // the field order below must match Read exactly.
            stream.Write(20210205);
            base.Write(stream);
            stream.Write(mDepth);
            stream.Write(mTopWidth);
            stream.Write(mBottomWidth);
            stream.Write(mThickness);
            stream.Write(mInsideRadius);
            stream.Write(mLip);
            stream.Write(mTopFlangeAngle);
            stream.Write(mBottomFlangeAngle);
            stream.Write(mIsLipParallelToWeb);
            stream.Write(20210205);
        }

        /// <summary>
        /// Reads the shape from stream, checking the file format version before and after the data.
        /// </summary>
        /// <param name="stream">The binary reader to read from.</param>
        public override void Read(BinaryReader stream)
        {
            // Reads the leading marker; the fields must come back in the order Write stored them.
            int wwVersion = ReadFile.CheckVersion(stream, "Bent Eave Strut", 20210205);
            base.Read(stream);
            mDepth = stream.ReadDouble();
            mTopWidth = stream.ReadDouble();
            mBottomWidth = stream.ReadDouble();
            mThickness = stream.ReadDouble();
            mInsideRadius = stream.ReadDouble();
            mLip = stream.ReadDouble();
            mTopFlangeAngle = stream.ReadDouble();
            mBottomFlangeAngle = stream.ReadDouble();
            mIsLipParallelToWeb = stream.ReadBoolean();
            // Checks the trailing marker against the leading one, which catches a read that
            // consumed the wrong number of bytes.
            ReadFile.DoubleCheckVersion(stream, wwVersion);
            // Rebuilds the outline and properties, since only the primary fields were stored.
            SetupShape(true);
        }

        /// <summary>
        /// Needed for search. 
        /// </summary>
        /// <param name="shape"></param>
        /// <returns></returns>
        public override bool IsSameShape(BaseParametricShape shape)
        {
            // Base comparison runs first; a shape of another type then fails the cast below.
            if (!(base.IsSameShape(shape)))
                return false;

            BentEaveStrutShape thatShape = shape as BentEaveStrutShape;
            if (thatShape == null)
                return false;

            // Doubles are compared through DoubleUtility.Equals instead of ==, and all nine
            // primary fields must match.
            if (!Util.Equals(mDepth, thatShape.mDepth))
                return false;
            if (!Util.Equals(mTopWidth, thatShape.mTopWidth))
                return false;
            if (!Util.Equals(mBottomWidth, thatShape.mBottomWidth))
                return false;
            if (!Util.Equals(mThickness, thatShape.mThickness))
                return false;
            if (!Util.Equals(mInsideRadius, thatShape.mInsideRadius))
                return false;
            if (!Util.Equals(mLip, thatShape.mLip))
                return false;
            if (!Util.Equals(mTopFlangeAngle, thatShape.mTopFlangeAngle))
                return false;
            if (!Util.Equals(mBottomFlangeAngle, thatShape.mBottomFlangeAngle))
                return false;
            // The lip flag must match exactly, since it changes the geometry even when every
            // number matches.
            if (mIsLipParallelToWeb != thatShape.mIsLipParallelToWeb)
                return false;

            return true;
        }

        /// <param name="flangeAngle">Angle between the web and the flange, radians.</param>
        /// <param name="isTopFlange">True if this was called on the top flange.</param>
        private double VerticalDistance(double flangeAngle, bool isTopFlange)
        {
            // At or above square the flange end rises past the bend, so its horizontal run beyond
            // the bends times the tangent of the slope is added: width 3 at 120° gives 0.5 + 2 ×
            // tan 30° ≈ 1.655.
            if (flangeAngle >= Math.PI / 2)
            {
                return mThickness + mInsideRadius + ((isTopFlange ? mTopWidth : mBottomWidth) - 2 * (mThickness + mInsideRadius)) * Math.Tan(flangeAngle - Math.PI / 2);
            }
            else
            {
                // Below square the flange tips inward and adds nothing beyond the outer bend
                // radius, 0.5 at the defaults.
                return mThickness + mInsideRadius;
            }
        }
    }
}
