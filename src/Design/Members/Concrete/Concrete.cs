/*
 * Maps concrete design code choices to member and slab specification singletons and display names,
 * and provides numeric helpers for flexural, torsion and bend checks on rectangular and flanged
 * beam sections. The helpers take caller-supplied closures such as phiMn(As) and steelStrain(As)
 * and search them by bisection in IntHalfSolve to find required or maximum steel. Compression
 * depth, neutral axis and steel strain are built from the compression block, with flanged sections
 * split into a flange part and a web part. ConcreteBeamCover holds top, bottom and side cover,
 * with preference-based defaults, validation text, versioned binary persistence and value
 * equality.
 */
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Units;
using IXRARIX.Core.Utility;
using IXRARIX.Data.Preferences;
using IXRARIX.Design.Plates.Concrete;
using System;
using System.Collections.Generic;
using System.IO;
namespace IXRARIX.Design.Members.Concrete
{
    public static class ConcreteCodes
    {
        public enum Specification { ACI2014, CSA2014, ACI350_06, ACI2019, CSA2019, ACI350_20 }

        /// <summary>
        /// Member design lists only ACI 318 and CSA values, matching GetSpecification, which throws
        /// for both ACI 350 values; the thread-safe Lazy builds the array once on first read.
        /// </summary>
        private static readonly Lazy<IReadOnlyList<Specification>> mMemberSpecs = new(() => new Specification[] { Specification.ACI2019, Specification.ACI2014, Specification.CSA2019, Specification.CSA2014 }, true);

        /// <summary>
        /// Holds all six values, newest first within each family, and GetSlabSpecification maps
        /// each one.
        /// </summary>
        private static readonly Lazy<IReadOnlyList<Specification>> mSlabSpecs = new(() => new Specification[] { Specification.ACI2019, Specification.ACI2014, Specification.CSA2019, Specification.CSA2014, Specification.ACI350_20, Specification.ACI350_06 }, true);

        public static IReadOnlyList<Specification> MemberSpecifications => mMemberSpecs.Value;

        public static IReadOnlyList<Specification> SlabSpecifications => mSlabSpecs.Value;


        public static Specification Default => mDefault;

        private static readonly Specification mDefault = Specification.ACI2019;
        /// <summary>
        /// Returns shared singleton spec instances; a value outside the enum reaches the discard
        /// arm and throws.
        /// </summary>
        public static IConcreteSpec GetSpecification(Specification spec) => spec switch
        {
            Specification.ACI2014 => ACI2014Spec.Instance,
            Specification.CSA2014 => CSA2014Spec.Instance,
            Specification.ACI350_06 or Specification.ACI350_20 => throw new IXRARIXException("ACI 350 not implemented for members."),
            Specification.ACI2019 => ACI2019Spec.Instance,
            Specification.CSA2019 => CSA2019Spec.Instance,
            _ => throw new IXRARIXException("Bad concrete code in GetSpecification"),
        };
        public static IConcreteSlabSpec GetSlabSpecification(Specification spec) => spec switch
        {
            Specification.ACI2014 => ACI2014SlabSpec.Instance,
            Specification.CSA2014 => CSA2014SlabSpec.Instance,
            Specification.ACI350_06 => ACI350SlabSpec.Instance,
            Specification.ACI2019 => ACI2019SlabSpec.Instance,
            Specification.CSA2019 => CSA2019SlabSpec.Instance,
            Specification.ACI350_20 => ACI35020SlabSpec.Instance,
            _ => throw new IXRARIXException("Bad concrete code in GetSlabSpecification"),
        };

        /// <summary>
        /// A Specification value added later needs an arm here, in both Get methods and in the
        /// lists above, or this throws.
        /// </summary>
        public static string Name(this Specification spec) => spec switch
        {
            Specification.ACI2014 => "ACI 318-14",
            Specification.CSA2014 => "CSA A23.3-14",
            Specification.ACI350_06 => "ACI 350-06",
            Specification.ACI2019 => "ACI 318-19",
            Specification.CSA2019 => "CSA A23.3:19",
            Specification.ACI350_20 => "ACI 350-20",
            _ => throw new IXRARIXException("Add a new concrete code?"),
        };

        public static bool IsACI318Spec(this Specification spec) => spec is Specification.ACI2019 or Specification.ACI2014;
        public static bool IsACI350Spec(this Specification spec) => spec is Specification.ACI350_20 or Specification.ACI350_06;
        public static bool IsCSASpec(this Specification spec) => spec is Specification.CSA2019 or Specification.CSA2014;

        /// <summary>
        /// Goes through the slab spec, so it accepts ACI 350 values that GetSpecification rejects.
        /// </summary>
        public static string FlexuralAsMinReference(Specification spec) => GetSlabSpecification(spec).FlexuralAsMinSpecRef;
    }

    public static class ConcreteUtility
    {
        /// <summary>
        /// beta1_c is the depth of the compression block from the compression face; the centroid
        /// returned is measured from that same face.
        /// </summary>
        public static (double area, double compressionCentroid) CompressionArea(ConcreteBeamSection section, double beta1_c, bool isPositive)
        {
            Debugging.AssertCondition(beta1_c > 0, "beta1_c <= 0 in compressionArea");
            return (area(), centroid());
            // For a flanged section the area is the sum of the two parts from dimensions(); a
            // second part of zero depth adds nothing.
            double area() => section.Type == ConcreteBeamType.Rectangle
                ? beta1_c * section.Width
                : dimensions() switch
                {
                    (double width1, double depth1, double width2, double depth2) =>
                        (width1 * depth1) + (width2 * depth2),
                };
            // Weighted mean of the part centroids; the second part sits below the first. Example:
            // flange 48 by 4, web 12, depth 6 gives parts 192 and 24, area 216, centroid (2·192 +
            // 5·24)/216 ≈ 2.33.
            double centroid() => section.Type == ConcreteBeamType.Rectangle ? beta1_c / 2 :
                          dimensions() switch
                          {
                              (double width1, double depth1, double width2, double depth2) =>
                                  (((depth1 / 2) * width1 * depth1) + ((depth2.IsZero() ? 0 : depth1 + (depth2 / 2)) * width2 * depth2)) / ((width1 * depth1) + (width2 * depth2))
                          };
            (double topWidth, double topDepth, double bottomWidth, double bottomDepth) dimensions()
            {
                    // Positive moment compresses the flange first (EffectiveWidth, up to
                    // SlabThickness), then the web; negative moment compresses the web first (up
                    // to Height − SlabThickness), then the flange.
                    return isPositive
                        ? (section.EffectiveWidth, Math.Min(section.SlabThickness, beta1_c), section.Width, Math.Max(beta1_c - section.SlabThickness, 0))
                        : (section.Width, Math.Min(beta1_c, section.Height - section.SlabThickness), section.EffectiveWidth, Math.Max(beta1_c - section.Height + section.SlabThickness, 0));
            }
        }

        public static double? AsRequired(Func<double, double> phiMnOfAs, double asMax, double mu, bool perInchBasis)
        {
            // Sign is dropped so the same search serves both moment directions.
            mu = Math.Abs(mu);
            if (mu < MuZeroTolerance(perInchBasis))
            {
                return 0;
            }

            // Bisects phiMn(As) − mu over [0, asMax] to the tolerance for the chosen basis.
            var oneDegreeOfFreedom = IntHalfSolve((a) => phiMnOfAs(a) - mu, 0, asMax, AsRequiredTolerance(perInchBasis));
            // null only when the endpoints show no sign change and the found capacity is short by
            // more than 2%; Unity gives 10 for zero capacity, so that case also yields null.
            if ((phiMnOfAs(0) - mu) * (phiMnOfAs(asMax) - mu) >= 0 && Unity(mu, phiMnOfAs(oneDegreeOfFreedom)) > 1.02) // Unlikely
            {
                return null;
            }

            return oneDegreeOfFreedom;
        }

        public static double? AsPerUnitLengthRequired(double mu, double d, double fc, double fy, double asMax, Func<double, double> phiMn)
        {
            mu = Math.Abs(mu);
            // Same cutoff as MuZeroTolerance(true), the per-unit-length basis used by the fallback
            // below.
            if (mu < 0.02)
            {
                return 0;
            }

            // The roots are accepted only if a check through phiMn agrees; otherwise the bisection
            // search decides.
            var roots = quad();

            // Not sure why this is not an exact match but still a good estimate.
            // Some code recommends multiplying by 0.95. Equation found in "Strength of Reinforced Concrete Members" by Mattock.
            if (firstOrderCheck(roots.root1))
            {
                return roots.root1;
            }
            if (firstOrderCheck(roots.root2))
            {
                return roots.root2;
            }
            // Falls back to bisection on the per-inch basis when neither root is positive or
            // within 3%.
            return AsRequired(phiMn, asMax, mu, true);

            (double root1, double root2) quad() // x is As
            {
                // Coefficients of 0.9·As·fy·(d − As·fy/(1.7·fc)) = mu for unit width. Example: fy
                // 60, fc 4, d 10, mu 100 give roots ≈ 0.233 and 0.900, and 0.233 reproduces mu.
                var a = -fy * fy / (1.7 * fc);
                var b = fy * d;
                var c = -mu / 0.9;
                // When mu exceeds the parabola's peak the radicand is negative, the roots are NaN,
                // and both checks fail because NaN > 0 is false.
                var underRoot = Math.Sqrt((b * b) - (4 * a * c));
                var denom = 2 * a;
                // a is negative, so root1 is the smaller root and is tried first.
                var root1 = (-b + underRoot) / denom;
                var root2 = (-b - underRoot) / denom;
                return (root1, root2);
            }
            bool firstOrderCheck(double steel) // Fast check to see if the quadratic equation gives a result.
            {
                if (steel > 0)
                {
                    var muCheck = phiMn(steel);
                    return Math.Abs((mu - muCheck) / mu) < 0.03;
                }
                return false;
            }
        }

        public static double CalcAsMax(Func<double, double> steelStrain, Func<double, double> phiMnOfAs)
        {
            // Finds the steel area where steel strain changes sign between 0.001 and 400, to 1e-7.
            var asMax = IntHalfSolve(steelStrain, .001, 400, 1e-7);
            Debugging.AssertCondition(steelStrain(.001) * steelStrain(400) < 0, "AsMax calculation");
            Debugging.CheckCondition(steelStrain(asMax).IsZeroWithTolerance(1e-5));
            return TrimAsMax(phiMnOfAs, asMax);
        }

        public static double TrimAsMax(Func<double, double> phiMnOfAs, double asMax)
        {
            // Shrinks asMax by a relative 1e-7 per recursive step until capacity is strictly
            // positive; the negated test also catches NaN.
            return !(phiMnOfAs(asMax) > 0) ? TrimAsMax(phiMnOfAs, asMax * .9999999) : asMax;
        }

        /// <summary>Assumes there is two root solution.</summary>
        private static double IntHalfSolve(Func<double, double> func, double start, double stop, double stepZero)
        {
            // Only start is evaluated at the bracket end; func(stop) is never called.
            var x1 = start;
            var val1 = func(x1);
            var x2 = stop;
            var middleX = (x1 + x2) / 2.0;
            var val3 = func(middleX);
            double errorCriterion;
            do
            {
                // A sign change in the left half keeps x1 and moves x2 to the midpoint; otherwise
                // the left end moves right. If no root lies in the bracket the result drifts
                // toward stop.
                if (val1 * val3 < 0) // Check interval of change of sign.
                {
                    x2 = middleX;
                    middleX = (x1 + middleX) / 2.0;
                    errorCriterion = ErrorCriterion(middleX, x1);
                }
                else
                {
                    val1 = val3;
                    x1 = middleX;
                    middleX = (middleX + x2) / 2.0;
                    errorCriterion = ErrorCriterion(x2, middleX);
                }
                val3 = func(middleX);
            } while (errorCriterion > stepZero);
            // Returns the midpoint once the remaining half-interval is within stepZero.
            return middleX;
        }

        private static double ErrorCriterion(double x1, double x2) => Math.Abs(x1 - x2);

        /// <summary>
        /// Per-inch inputs use a tenfold smaller moment cutoff than whole-section inputs.
        /// </summary>
        private static double MuZeroTolerance(bool perInchBasis) => perInchBasis ? .02 : .2;
        private static double AsRequiredTolerance(bool perInchBasis) => perInchBasis ? 1e-6 : 1e-5;

        private static double Unity(double demand, double capacity) => capacity.IsZero() ? 10 : demand / capacity;

        /// <summary>
        /// The multiplier grows with bar size: 4, 6, 8 or 10 diameters; any size not listed throws.
        /// </summary>
        public static double MinimumBendDiameter(RebarSize barSize) => barSize switch
        {
            RebarSize.REBAR_3 or RebarSize.REBAR_4 or RebarSize.REBAR_5 or RebarSize.REBAR_10M or RebarSize.REBAR_15M => 4 * Rebar.RebarDiameter(barSize),
            RebarSize.REBAR_6 or RebarSize.REBAR_7 or RebarSize.REBAR_8 or RebarSize.REBAR_20M or RebarSize.REBAR_25M => 6 * Rebar.RebarDiameter(barSize),
            RebarSize.REBAR_9 or RebarSize.REBAR_10 or RebarSize.REBAR_11 or RebarSize.REBAR_30M or RebarSize.REBAR_35M => 8 * Rebar.RebarDiameter(barSize),
            RebarSize.REBAR_14 or RebarSize.REBAR_18 or RebarSize.REBAR_45M or RebarSize.REBAR_55M => 10 * Rebar.RebarDiameter(barSize),
            _ => throw new IXRARIXException("Unknown bar size in MinimumBendDiameter"),
        };

        public static double LongitSteelAvailableForTorsion(ConcreteBeamSection section, double mu, Func<ConcreteBeamSection, double, double?> AsRequired, bool isTopBarSet)
        {
            var Al1 = isTopBarSet ? section.TopBarArea : section.BottomBarArea;
            // Positive moment leaves the top set free of flexural tension and negative moment the
            // bottom set, so the whole set counts; zero moment goes to the delegate.
            if (mu > 0 & isTopBarSet) // Top bar set has negative moment.
            {
                return Al1;
            }
            if (mu < 0 && !isTopBarSet) // Bottom bar set has positive moment.
            {
                return Al1;
            }

            // Only the excess over flexural demand is available, clamped at zero; a null
            // requirement means the flexure search failed, so nothing is available.
            var Al2 = AsRequired(section, mu); // This impacted by torsional stresses causing this method to be called.
            if (Al2 == null) { return 0; }
            return Math.Max(Al1 - Al2.Value, 0);
        }

        public static double? FlexuralSteelStrain(ConcreteBeamSection section, bool positiveM, double d, double As, double Tforce, double beta1, double concStrainLimit, double concStressFactor, Func<double, bool> steelStrainOkay)
        {
            // Zero steel area has no strain, and a strain the predicate rejects is also reported
            // as null.
            if (As.IsZero())
            {
                return null;
            }

            // Steel area is used only for the zero test; the compression depth comes from the
            // tension force. Example: limit 0.003, d 20, a 4, beta1 0.85 give c ≈ 4.71 and strain
            // ≈ 0.00975.
            var steel = SteelStrain(concStrainLimit, d, CompressionDepth(section, positiveM, concStressFactor, Tforce), beta1);
            if (!steelStrainOkay(steel))
            {
                return null;
            }
            return steel;
        }

        /// <summary>
        /// Linear strain profile: zero at the neutral axis c and the concrete limit at the
        /// compression face.
        /// </summary>
        public static double SteelStrain(double concStrainLimit, double d, double c) => concStrainLimit * ((d / c) - 1);
        /// <summary>The only way to get steel strain is from the location of the neutral axis and location of compression block.</summary>
        public static double SteelStrain(double concStrainLimit, double d, double a, double beta1)
        {
            // Converts block depth to neutral-axis depth by c = a / beta1.
            return SteelStrain(concStrainLimit, d, a / beta1);
        }

        /// <summary>
        /// Chooses the two widths and the first part's depth in the same order as CompressionArea,
        /// depending on moment sign.
        /// </summary>
        private static double CompressionDepth(ConcreteBeamSection section, bool positiveM, double concStressFactor, double tension)
        {
            return section.Type == ConcreteBeamType.Rectangle ? CompressionDepth(concStressFactor, section.Concrete.Fc, section.Width, tension) :
                  positiveM ? CompressionDepth(concStressFactor, section.Concrete.Fc, tension, section.SlabThickness, section.EffectiveWidth, section.Width) :
                  CompressionDepth(concStressFactor, section.Concrete.Fc, tension, section.Height - section.SlabThickness, section.Width, section.EffectiveWidth);
        }

        private static double CompressionDepth(double concStressFactor, double fc, double T, double t1, double b1, double b2)
        {
            var depth = CompressionDepth(concStressFactor, fc, b1, T);
            // If the first width cannot carry T within t1, it carries its full force and the rest
            // goes into the second width. Example: 0.85, fc 4, b1 48, t1 4, b2 12, T 800 give 4.90
            // > 4, then 4 + 147.2/40.8 ≈ 7.61.
            if (depth > t1)
            {
                var forceT1 = CompressionForce(concStressFactor, fc, b1, t1);
                depth = CompressionDepth(concStressFactor, fc, b2, T - forceT1) + t1;
            }
            return depth;
        }

        public static double CompressionDepth(double concStressFactor, double fc, double b, double T) => T / (concStressFactor * fc * b);

        private static double CompressionForce(double concStressFactor, double fc, double b, double a) => concStressFactor * fc * a * b;

        public static double TransverseSteelAvailableForTorsion(ConcreteBeamSection section, double AvOverS_Shear)
        {
            // Get the total force in the bar set
            if (!section.StirrupSpacing.HasValue) { return 0; }
            // Stirrup area per spacing left after shear, per leg, never negative; negative shear
            // demand counts as zero. Example: Av 0.4, s 8, shear 0.02, two legs give 0.015.
            return Math.Max(((section.Stirrup.Av / section.StirrupSpacing.Value) - Math.Max(AvOverS_Shear, 0)) / section.Stirrup.Legs, 0);
        }

        public static (double limitedSqrt, bool isLimit) SqrtFcWithLimit(double actualFc, double limit, bool isLimitMax)
        {
            // The flag is true when the limit is returned: the smaller value for a maximum limit,
            // the larger for a minimum.
            return isLimitMax ? (new (double, bool)[] { (SqrtFcKSI(actualFc), false), (limit, true) }).MinBy(d => d.Item1) : (new (double, bool)[] { (SqrtFcKSI(actualFc), false), (limit, true) }).MaxBy(d => d.Item1);
        }

        public static double SqrtFcKSI(double actualFcKSI)
        {
            // Takes the root in thousandths and scales back, so 4 gives sqrt(4000)/1000 ≈ 0.0632.
            return Math.Sqrt(actualFcKSI * 1000) / 1000;
        }
    }

    // Input and results ------------------------------------------------------
    public sealed class ConcreteBeamCover
    {
        /// <summary>
        /// Top and bottom cover both come from this preference in GetPreferred; side cover has its
        /// own preference.
        /// </summary>
        public static readonly IXRARIX.Data.Preferences.PhysicalPreference DefaultCover = new IXRARIX.Data.Preferences.PhysicalPreference("Concrete Cover", defaultValue:1.5, ETUnit.LENGTH_SMALL_UNIT, minValue: 0.5, maxValue: 10);
        public static readonly IXRARIX.Data.Preferences.PhysicalPreference DefaultSideCover = new IXRARIX.Data.Preferences.PhysicalPreference("Concrete Side Cover", defaultValue: 1.5, ETUnit.LENGTH_SMALL_UNIT, minValue: 0.5, maxValue: 10);
        public static ConcreteBeamCover Default => mDefault;
        public static ConcreteBeamCover GetPreferred() => new ConcreteBeamCover(DefaultCover.DoubleValue, DefaultCover.DoubleValue, DefaultSideCover.DoubleValue);
        /// <summary>
        /// A single instance is shared by every caller of Default; the With methods return copies
        /// and leave it unchanged.
        /// </summary>
        private static readonly ConcreteBeamCover mDefault = new ConcreteBeamCover(1.5, 1.5, 1.5);
        private double mTop;
        public double Top { get => mTop; set => mTop = value; }
        private double mBottom;
        public double Bottom { get => mBottom; set => mBottom = value; }
        private double mSide;
        public double Side { get => mSide; set => mSide = value; }
        public ConcreteBeamCover WithTop(double top) => new ConcreteBeamCover(top, this.Bottom, this.Side);
        public ConcreteBeamCover WithBottom(double bottom) => new ConcreteBeamCover(this.Top, bottom, this.Side);
        public ConcreteBeamCover WithSide(double side) => new ConcreteBeamCover(this.Top, this.Bottom, side);
        private ConcreteBeamCover(double top, double bottom, double side)
        {
            Top = top;
            Bottom = bottom;
            Side = side;
        }
        public string TextWithBreaks
        {
            get
            {
                const ETUnit CoverUnit = ETUnit.LENGTH_SMALL_UNIT;
                var top = Unit.show(CoverUnit, Top, ETUnitFormat.NICE_UNIT, 2, ETShowUnit.SHOW_UNIT);
                var bottom = Unit.show(CoverUnit, Bottom, ETUnitFormat.NICE_UNIT, 2, ETShowUnit.SHOW_UNIT);
                var side = Unit.show(CoverUnit, Side, ETUnitFormat.NICE_UNIT, 2, ETShowUnit.SHOW_UNIT);
                return $"Top: {top} \nBottom: {bottom} \nSide: {side}";
            }
        }
        /// <summary>
        /// Reports the first non-positive value in the order top, bottom, side, or null when all
        /// are positive.
        /// </summary>
        public string Error => Top <= 0 ? "Reinforcing top cover must be positive." :
            Bottom <= 0 ? "Reinforcing bottom cover must be positive." :
            Side <= 0 ? "Reinforcing side cover must be positive." : null;
        private const int mVERSION = 20170214;
        /// <summary>
        /// Version is written before and after the three doubles; the reading constructor expects
        /// exactly this order.
        /// </summary>
        public void Write(BinaryWriter stream)
        {
            stream.Write(mVERSION);
            stream.Write(Top);
            stream.Write(Bottom);
            stream.Write(Side);
            stream.Write(mVERSION);
        }
        public ConcreteBeamCover(BinaryReader stream)
        {
            var version = ReadFile.CheckVersion(stream, "ConcreteBeamCover", mVERSION);
            Top = stream.ReadDouble();
            Bottom = stream.ReadDouble();
            Side = stream.ReadDouble();
            ReadFile.DoubleCheckVersion(stream, version);
        }

        public override bool Equals(object obj) => this.Equals(obj as ConcreteBeamCover);

        /// <summary>
        /// A constant hash keeps every pair that Equals accepts in the same bucket, whatever
        /// comparison DoubleUtility.Equals uses.
        /// </summary>
        public override int GetHashCode() => 0;
        public bool Equals(ConcreteBeamCover other)
        {
            return other != null && DoubleUtility.Equals(Top, other.Top) && DoubleUtility.Equals(Bottom, other.Bottom) && DoubleUtility.Equals(Side, other.Side);
        }

        public static bool operator==(ConcreteBeamCover a, ConcreteBeamCover b)
        {
            // Covers two nulls as well as the same instance; a single null is unequal.
            if (ReferenceEquals(a, b))
            {
                return true;
            }
            if ((a is null) || (b is null))
            {
                return false;
            }
            return a.Equals(b);
        }
        public static bool operator!=(ConcreteBeamCover a, ConcreteBeamCover b) => !(a == b);
    }
}
