/*
 * Wraps a wood material and a cross-section for member design. The constructor checks that both
 * are usable, classifies the member type from the material and shape pairing, and fixes the
 * lamination count and nominal sizes once. The design-value methods then pick a material property
 * by switching on the material's concrete type, adjusting for lamination count, multi-piece
 * laminations, which face carries tension, and whether the strong or weak axis is asked for. IsX
 * converts that strong or weak request into the section's x or y axis from its actual width and
 * depth. Invalid input raises IXRARIXException, which TryConstruct turns into a message.
 */
using System;
using IXRARIX.Core.Utility;
using IXRARIX.Data.Materials;
using IXRARIX.Data.Shapes;
using IXRARIX.Data.Shapes.Database;
using IXRARIX.Core.Units;

namespace IXRARIX.Design.Members.Wood
{
    public class WoodShape
    {
        private readonly IWood mMaterial;
        private readonly ICrossSectionProperties mShape;
        private readonly WoodMemberType mType;
        private readonly bool mTensionFlangeOnBottom;
        private readonly bool mHasMultiPieceLams;
        private readonly int mLaminations;
        private readonly double mNominalWidth, mNominalDepth;
        private readonly double? mSclCv;

        public static string ValidateShape(ISection section)
        {
            // Tests the section against a default material, PilesAndPoles for circles and Timber
            // otherwise, so only shape problems or that material's own validity can fail; the
            // built shape is discarded.
            ISection check = section;
            Material mat = section is ICircle ? PilesAndPoles.Default : Timber.Default;
            WoodShape validMemberSection;
            return TryConstruct(check, mat, true, false, out validMemberSection);
        }

        /// <summary>
        /// Returns null on success and the error message on failure, so callers can show the
        /// message instead of catching. Only IXRARIXException is caught; any other exception passes
        /// through to the caller.
        /// </summary>
        public static string TryConstruct(ISection section, IXRARIX.Data.Materials.Material material, bool tensionFlangeOnBottom, bool hasMultiPieceLams, out WoodShape woodShape)
        {
            try
            {
                woodShape = new WoodShape(section, material, tensionFlangeOnBottom, hasMultiPieceLams);
                return null;
            }
            catch (IXRARIXException issue)
            {
                woodShape = null;
                return issue.Message;
            }
        }

        public WoodShape(ISection crossSection, Material material, bool tensionFlangeOnBottom, bool hasMultiPieceLams)
        {
            // The material checks run before the shape cast, so a bad material is reported even
            // when the shape is also unusable.
            mMaterial = material as IWood;
            if (mMaterial == null)
                throw new IXRARIXException("Member must have a valid wood material for design.");

            var incompatibleCodeComplianceIssue = material.IsValid();
            if (incompatibleCodeComplianceIssue != null)
                throw new IXRARIXException("Member must have a valid wood material for design (" + incompatibleCodeComplianceIssue + ").");

            mShape = crossSection as ICrossSectionProperties;
            if (mShape == null)
                throw new IXRARIXException("Shape is not valid for wood design.");

            // Zero width or depth is tested only after these steps, so a zero-depth glulam shape
            // without a stored lamination count fails first in InitLaminations with its depth
            // message (0 / 1.5 gives 0 laminations).
            mType = InitType(mMaterial, mShape);
            mTensionFlangeOnBottom = tensionFlangeOnBottom;
            mHasMultiPieceLams = hasMultiPieceLams;
            mLaminations = InitLaminations(mMaterial, mShape);

            mNominalDepth = InitNominalDepth(mShape);
            mNominalWidth = InitNominaWidth(mShape);
            mSclCv = (mShape as DB_SCL)?.Cv;

            if (mShape.Width.IsZero())
                throw new IXRARIXException("Cross-section width cannot be zero.");
            if (mShape.Depth.IsZero())
                throw new IXRARIXException("Cross-section depth cannot be zero.");
        }

        private static WoodMemberType InitType(IWood material, ICrossSectionProperties shape)
        {
            // Circles are accepted only with PilesAndPoles and rectangles only with the other four
            // material families; every other pairing, including a rectangle with PilesAndPoles,
            // falls through to the exception.
            bool rect = shape is IRectangle;

            if (material is PilesAndPoles)
            {
                if (shape is ICircle)
                    return WoodMemberType.Post;
            }
            else if (material is Lumber lumber)
            {
                if (rect)
                {
                    if (lumber.IsVisuallyGraded)
                        return WoodMemberType.VisualLumber;

                    return WoodMemberType.MechanicalLumber;
                }
            }
            else if (material is Timber)
            {
                if (rect)
                    return WoodMemberType.Timber;
            }
            else if (material is Glulam)
            {
                if (rect)
                    return WoodMemberType.Glulam;
            }
            else if (material is SCL)
            {
                if (rect)
                    return WoodMemberType.SCL;
            }

            throw new IXRARIXException("Invalid shape and material combination for wood design.");
        }

        private static int InitLaminations(IWood material, ICrossSectionProperties shape)
        {
            if (material is Glulam)
            {
                var db = shape as DB_Glulam;
                // Database glulam shapes carry their own count; otherwise the depth is divided by
                // 1.375 for southern pine or 1.5 and truncated. Depth 12 gives 8 either way (8.73
                // becomes 8), while depth 2.9 without southern pine gives 1 and is rejected.
                int laminations = db != null ? db.Laminations : (int)(shape.Depth / (material.IsSouthernPine ? 1.375 : 1.5));
                if (laminations < 2)
                    throw new IXRARIXException("Invalid shape depth for glulam design.");

                return laminations;
            }

            // Non-glulam materials get 1; the count is consulted only in glulam branches below.
            return 1;
        }

        private static double InitNominalDepth(ICrossSectionProperties shape)
        {
            // Sawn-lumber entries supply nominal sizes, and posts use their nominal diameter for
            // both width and depth. Any other shape falls back to its actual dimension.
            var lumber = shape as DB_SawnLumber;
            if (lumber != null)
                return lumber.NominalDepth;

            var post = shape as DB_Post;
            return post?.NominalDiameter ?? shape.Depth;
        }

        private static double InitNominaWidth(ICrossSectionProperties shape)
        {
            var lumber = shape as DB_SawnLumber;
            if (lumber != null)
                return lumber.NominalWidth;

            var post = shape as DB_Post;
            return post?.NominalDiameter ?? shape.Width;
        }

        public WoodMemberType MemberType => mType;

        public double ActualB => mShape.Width;
        public double ActualD => mShape.Depth;
        public double Sz      => mShape.S1Plus;
        public double Sy      => mShape.S2Plus;
        public double Area    => mShape.Area;

        public double NominalB => mNominalWidth;
        public double NominalD => mNominalDepth;

        /// <summary>
        /// These are the larger and smaller of actual width and depth, so width 5.5 and depth 1.5
        /// give 5.5 and 1.5 whichever way the section lies.
        /// </summary>
        public double StrongDepth => System.Math.Max(ActualB, ActualD);
        public double WeakDepth   => System.Math.Min(ActualB, ActualD);

        public double? SCLCv => mSclCv;

        public string VisualGradeName
        {
            get
            {
                // Gives a grade only for visually graded lumber or for timber; mechanically graded
                // lumber and every other material yield null.
                return LumberGrade(mMaterial as Lumber) ?? (mMaterial as Timber)?.Grade;
            }
        }

        private static string LumberGrade(Lumber lumber)
        {
            if (lumber == null)
                return null;

            if (!lumber.IsVisuallyGraded)
                return null;

            return lumber.Grade;
        }

        public bool IsBeamAndStringerMaterial => (mMaterial as Timber)?.IsBeamAndStringer ?? false;
        public bool IsPostAndTimberMaterial   => (mMaterial as Timber)?.IsPostAndTimber   ?? false;
        public bool IsSouthernPine            => mMaterial.IsSouthernPine;

        public string LumberSizeWarning()
        {
            var lumber = mMaterial as Lumber;
            // Only sawn lumber is checked, and the bounds are inclusive, so a depth equal to Dmin
            // or Dmax gives no warning; null means no warning.
            if (lumber != null && (mShape.Depth > lumber.Dmax || mShape.Depth < lumber.Dmin))
            {
                Func<double, string> Show = x => Unit.show(ETUnit.LENGTH_SMALL_UNIT, x, ETUnitFormat.NICE_UNIT);

                return "The wood material is only valid for depths between " + Show(lumber.Dmin) + " and " + Show(lumber.Dmax) + ".";
            }
            return null;
        }

        public double Ft()
        {
            switch (mMaterial)
            {
                case Glulam    glulam:    return glulam.Ft;
                case SCL       scl:       return scl.Ft;
                case SolidWood solidWood: return solidWood.Ft;
                default: throw Fail(nameof(Ft));
            }
        }

        public double Fc()
        {
            switch (mMaterial)
            {
                // Axial glulam uses Fc23 for two or three laminations and Fc4 from four up.
                case GlulamHardwoodAxial  glulam:     return mLaminations <= 3 ? glulam.Fc23 : glulam.Fc4;
                case GlulamHardwoodBending glulam:    return glulam.Fc;
                case GlulamSoftwoodAxial  glulam:     return mLaminations <= 3 ? glulam.Fc23 : glulam.Fc4;
                case GlulamSoftwoodBending glulam:    return glulam.Fc;
                case SCL       scl:                   return scl.Fc;
                case SolidWood solidWood:             return solidWood.Fc;
                default: throw Fail(nameof(Fc));
            }
        }

        public double Fcp(bool isStrongOrientation, bool tensionFlangeOnBottom)
        {
            switch (mMaterial)
            {
                case GlulamHardwoodAxial  glulam:     return glulam.Fcp;
                case GlulamHardwoodBending glulam:    return isStrongOrientation ? glulam.Fcpx : glulam.Fcpy;
                case GlulamSoftwoodAxial  glulam:     return glulam.Fcp;
                // For softwood bending glulam about the strong axis, the argument and not the
                // stored tension-flange flag picks FcpxT or FcpxC. SCL maps strong to Fcpy and
                // weak to Fcpz.
                case GlulamSoftwoodBending glulam:    return isStrongOrientation ? tensionFlangeOnBottom ? glulam.FcpxT : glulam.FcpxC : glulam.Fcpy;
                case SCL       scl:                   return isStrongOrientation ? scl.Fcpy : scl.Fcpz;
                case SolidWood solidWood:             return solidWood.Fcp;
                default: throw Fail(nameof(Fcp));
            }
        }

        public double Fb(bool isWeak, double m)
        {
            // IsX turns the strong or weak request into the x or y axis. isWeak is still passed on
            // because the moment sign test in Fbx depends on it.
            return IsX(isWeak) ? Fbx(isWeak, m) : Fby();
        }

        private double Fbx(bool isWeak, double moment)
        {
            switch (mMaterial)
            {
                case GlulamHardwoodAxial  glulam:     return IsCentroidalPost(glulam.Fbx);
                case GlulamHardwoodBending glulam:    return IsPositiveMoment(glulam.Fbxminus, glulam.Fbxplus);
                case GlulamSoftwoodAxial  glulam:     return IsCentroidalPost(glulam.Fbx);
                case GlulamSoftwoodBending glulam:    return IsPositiveMoment(glulam.Fbxminus, glulam.Fbxplus);
                case SCL       scl:                   return scl.Fbz;
                case SolidWood solidWood:             return solidWood.Fb;
                default: throw Fail(nameof(Fbx));
            }

            // Axial glulam with more than ten laminations is reduced by 0.88, so 12 laminations
            // and Fbx 2000 give 1760.
            double IsCentroidalPost(double Fbx) => mLaminations > 10 ? 0.88 * Fbx : Fbx;

            // Picks plus when the sign test matches the stored tension-flange flag. A strong
            // request with moment -5 and the tension flange on the bottom gives true == true, so
            // plus. A zero moment always tests false, giving plus only when the flag is false.
            double IsPositiveMoment(double minus, double plus) => (isWeak ? moment > 0 : moment < 0) == mTensionFlangeOnBottom ? plus : minus;
        }

        private double Fby()
        {
            switch (mMaterial)
            {
                case GlulamHardwoodAxial  glulam:     return IsEmperical(glulam.Fby4, glulam.Fby3, glulam.Fby2);
                case GlulamHardwoodBending glulam:    return glulam.Fby;
                case GlulamSoftwoodAxial  glulam:     return IsEmperical(glulam.Fby4, glulam.Fby3, glulam.Fby2);
                case GlulamSoftwoodBending glulam:    return glulam.Fby;
                case SCL       scl:                   return scl.Fby;
                case SolidWood solidWood:             return solidWood.Fb;
                default: throw Fail(nameof(Fby));
            }

            // Constructed glulam always has at least two laminations, so this gives Fby2 for two,
            // Fby3 for three and Fby4 from four up.
            double IsEmperical(double Fby4mp, double Fby3, double Fby2) => mLaminations < 4 ? mLaminations == 3 ? Fby3 : Fby2 : Fby4mp;
        }

        public double Fv(bool isWeak)
        {
            return IsX(isWeak) ? Fvx() : Fvy();
        }

        private double Fvx()
        {
            switch (mMaterial)
            {
                case GlulamHardwoodAxial  glulam:     return glulam.Fvx;
                case GlulamHardwoodBending glulam:    return glulam.Fvx;
                case GlulamSoftwoodAxial  glulam:     return glulam.Fvx;
                case GlulamSoftwoodBending glulam:    return glulam.Fvx;
                case SCL       scl:                   return scl.Fvy;
                case SolidWood solidWood:             return solidWood.Fv;
                default: throw Fail(nameof(Fvx));
            }
        }

        private double Fvy()
        {
            switch (mMaterial)
            {
                case GlulamHardwoodAxial  glulam:
                    // Two or three laminations use their own values. From four up, Fvy4 applies
                    // unless laminations are multi-piece, in which case five, seven and nine take
                    // 0.8 of Fvy4mp and other counts take Fvy4mp itself.
                    if (mLaminations == 2) return glulam.Fvy2;
                    if (mLaminations == 3) return glulam.Fvy3;
                    if (!mHasMultiPieceLams) return glulam.Fvy4;
                    if (mLaminations == 5 || mLaminations == 7 || mLaminations == 9) return 0.8 * glulam.Fvy4mp;
                    return glulam.Fvy4mp;
                case GlulamSoftwoodAxial glulam:
                    double v;
                    // The base is scaled by lamination count: full above three, 0.95 at three,
                    // 0.84 at two. Multi-piece laminations then halve it, with a further 0.8 for
                    // five, seven or nine. For example, seven multi-piece laminations with Fvy 200
                    // give 0.5 * 0.8 * 200 = 80.
                    if (mLaminations > 3) v = glulam.Fvy;
                    else if (mLaminations == 3) v = 0.95 * glulam.Fvy;
                    else v = 0.84 * glulam.Fvy;
                    if (!mHasMultiPieceLams) return v;
                    if (mLaminations == 5 || mLaminations == 7 || mLaminations == 9) return 0.5 * 0.8 * v;
                    return 0.5 * v;
                case GlulamHardwoodBending glulam:    return IsMultipiece(glulam.Fvy);
                case GlulamSoftwoodBending glulam:    return IsMultipiece(glulam.Fvy);
                case SCL       scl:                   return scl.Fvz;
                case SolidWood solidWood:             return solidWood.Fv;
                default: throw Fail(nameof(Fvy));
            }

            // Applies the multi-piece rule without count scaling: 0.4 for five, seven or nine
            // laminations and 0.5 otherwise.
            double IsMultipiece(double Fvy)
            {
                if (!mHasMultiPieceLams)
                    return Fvy;
                if (mLaminations == 5 || mLaminations == 7 || mLaminations == 9)
                    return 0.4 * Fvy;
                return 0.5 * Fvy;
            }
        }

        public double Emin(bool isWeak)
        {
            switch (mMaterial)
            {
                case GlulamHardwoodAxial  glulam:     return glulam.Emin;
                case GlulamHardwoodBending glulam:    return IsX(isWeak) ? glulam.Exmin : glulam.Eymin;
                case GlulamSoftwoodAxial  glulam:     return glulam.Emin;
                // Axial glulam has a single Emin for both axes. For softwood bending glulam about
                // x, SoftBendingEx may replace Emin with a fixed value.
                case GlulamSoftwoodBending glulam:    return IsX(isWeak) ? SoftBendingEx(glulam.Exmin, 1060, glulam.CombinationSymbol) : glulam.Eymin;
                case SCL       scl:                   return scl.Emin;
                case SolidWood solidWood:             return solidWood.Emin;
                default: throw Fail(nameof(Emin));
            }
        }

        public double E(bool isWeak)
        {
            switch (mMaterial)
            {
                case GlulamHardwoodBending  glulam:   return IsX(isWeak) ? glulam.Ex : glulam.Ey;
                case GlulamSoftwoodBending  glulam:   return IsX(isWeak) ? SoftBendingEx(glulam.Ex, 2000, glulam.CombinationSymbol) : glulam.Ey;
                // Every material other than bending glulam has a single E regardless of axis.
                default:                              return mMaterial.E;
            }
        }

        public bool IsX(bool isWeak)
        {
            // A section lying flat (depth less than width) has its x axis as the weak one, so
            // width 5.5 and depth 1.5 make IsX(true) true. Equal width and depth are treated as
            // upright.
            return (ActualD < ActualB) ? isWeak : !isWeak;
        }

        private double SoftBendingEx(double e, double special, string combinationSymbol)
        {
            var combo = combinationSymbol.ToUpperInvariant();
            // The fixed value replaces e only when there are more than 15 laminations and the
            // uppercased symbol contains 28F or 30F. So 20 laminations with 30f-E2 qualify, while
            // 15 do not.
            return mLaminations > 15 && (combo.Contains("28F") || combo.Contains("30F")) ? special : e;
        }

        private static IXRARIXException Fail(string funcName)
        {
            // Returns the exception instead of throwing it so each switch default can be written
            // as throw Fail(...), which the compiler accepts as ending the method.
            return new IXRARIXException("Unrecognized material in " + funcName);
        }
    }
}
