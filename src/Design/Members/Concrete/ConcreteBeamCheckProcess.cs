/*
 * Checks a concrete member as a beam. Construction looks up the design specification from the code
 * type, rejects any material that is not concrete, and builds the beam model; for non-rectangular
 * sections it then applies an effective slab width. Check runs a fixed list of limit-state
 * producers. Flexure and minimum longitudinal steel are evaluated per side, with top for negative
 * moment and bottom for positive. Shear, torsion and transverse detailing walk the check points
 * across the clear span between half framing sizes. Warnings are then attached to the result:
 * those from the strong-axis-only force checks, plus the specification's deep-beam messages.
 */
using IXRARIX.Core.Engineering.Results;
using IXRARIX.Core.Utility;
using IXRARIX.Data.Materials;
using IXRARIX.Design.Members.Model;
using IXRARIX.Design.Members.Results;
using IXRARIX.Design.Results;
using System;
using IXRARIX.Core.Units;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Threading;

namespace IXRARIX.Design.Members.Concrete
{
    /// <summary>
    /// Holds the specification, the beam model and three flags for the whole run. The flags are
    /// fixed at construction and decide which flexural sides are evaluated and whether shear and
    /// torsion produce results.
    /// </summary>
    public class ConcreteBeamCheckProcess : CheckProcess<ConcreteBeamParameters>
    {
        /// <summary>
        /// Looked up once from the code type. Every capacity, required steel area, shear depth and
        /// deep-beam message below comes from it.
        /// </summary>
        private readonly IConcreteSpec mSpec;
        /// <summary>
        /// Replaced inside the constructor when the section is not rectangular, so every later
        /// GetSection call sees the effective-width beam.
        /// </summary>
        private readonly ConcreteBeam mBeam;
        /// <summary>
        /// When set, CheckShear and CheckTorsion yield nothing. The minimum transverse area and
        /// spacing checks still run.
        /// </summary>
        private readonly bool mIgnoreShearAndTorsion;

        /// <summary>
        /// When set, Sides omits false, so no negative-moment flexure or minimum-steel results are
        /// produced.
        /// </summary>
        private readonly bool mIgnoreTopSteel;

        //  ReSharper disable InconsistentNaming
        private readonly bool mIgnoreBottomSteel;
        // ReSharper restore InconsistentNaming

        public ConcreteBeam Beam => mBeam;

        /// <summary>
        /// Checks both sides plus shear and torsion. A failed construction returns null and puts
        /// the message in error.
        /// </summary>
        public static ConcreteBeamCheckProcess TryConstruct(DesignMember member,
            ConcreteBeamParameters parameters, CancellationToken cancel, out string error)
        {
            return TryConstruct(() => new ConcreteBeamCheckProcess(member, parameters, cancel), out error);
        }

        /// <summary>
        /// Keeps only the negative-moment (top) side; bottom flexure, shear and torsion are
        /// suppressed.
        /// </summary>
        public static ConcreteBeamCheckProcess TryConstructTopOnly(DesignMember member,
            ConcreteBeamParameters parameters, CancellationToken cancel, out string error)
        {
            return TryConstruct(() => new ConcreteBeamCheckProcess(member, parameters, true, false, true, cancel), out error);
        }

        /// <summary>
        /// Keeps only the positive-moment (bottom) side; top flexure, shear and torsion are
        /// suppressed.
        /// </summary>
        public static ConcreteBeamCheckProcess TryConstructBottomOnly(DesignMember member,
            ConcreteBeamParameters parameters, CancellationToken cancel, out string error)
        {
            return TryConstruct(() => new ConcreteBeamCheckProcess(member, parameters, true, true, false, cancel), out error);
        }

        /// <summary>
        /// Suppresses both flexural sides but keeps shear and torsion, so bending and minimum
        /// longitudinal steel return no results.
        /// </summary>
        public static ConcreteBeamCheckProcess TryConstructShearOnly(DesignMember member,
            ConcreteBeamParameters parameters, CancellationToken cancel, out string error)
        {
            return TryConstruct(() => new ConcreteBeamCheckProcess(member, parameters, false, true, true, cancel), out error);
        }

        /// <summary>
        /// Only IXRARIXException is turned into an error string with a null result. Any other
        /// exception still propagates.
        /// </summary>
        private static ConcreteBeamCheckProcess TryConstruct(Func<ConcreteBeamCheckProcess> func, out string error)
        {
            try
            {
                // Cleared before func runs so that a successful construction reports a null error.
                error = null;
                return func();
            }
            catch (IXRARIXException e)
            {
                error = e.Message;
                return null;
            }
        }

        /// <summary>
        /// Material and Parameters used below are already set by the base constructor, which runs
        /// first.
        /// </summary>
        private ConcreteBeamCheckProcess(DesignMember member, ConcreteBeamParameters parameters, CancellationToken cancel)
            : base(member, parameters, cancel)
        {
            mSpec = ConcreteCodes.GetSpecification(parameters.CodeType);

            var concrete = Material as IXRARIX.Data.Materials.Concrete;
            if (concrete == null)
            {
                // Thrown as IXRARIXException so the TryConstruct wrappers turn it into an error
                // string.
                throw new IXRARIXException("Member's material is not concrete.");
            }

            mBeam = new ConcreteBeam(member.Section, concrete, member.Length, Parameters);

            // For non-rectangular sections, one effective width is computed from the first bending
            // region's section, the member length and the beam spacing. It is then applied to the
            // whole beam.
            if (Beam.SectionType != ConcreteBeamType.Rectangle)
            {
                var region = Beam.BendingRegions[0];
                var be = mSpec.CalcEffectiveSlabWidth(region.Section, member.Length, parameters.BeamSpacing);
                mBeam = Beam.WithEffectiveWidth(be);
            }

            // Defaults for the full check. The flag-taking constructor overwrites them after this
            // body has run.
            mIgnoreShearAndTorsion = false;
            mIgnoreTopSteel = false;
            mIgnoreBottomSteel = false;
        }

        private ConcreteBeamCheckProcess(DesignMember member, ConcreteBeamParameters parameters,
            bool ignoreShearAndTorsion, bool ignoreTop, bool ignoreBottom, CancellationToken cancel)
            : this(member, parameters, cancel)
        {//this method is used to find max rebar
            // Runs after the chained constructor, so the flags have no effect on how the beam or
            // its effective width is built.
            mIgnoreShearAndTorsion = ignoreShearAndTorsion;

            mIgnoreTopSteel = ignoreTop;
            mIgnoreBottomSteel = ignoreBottom;
        }

        /// <summary>
        /// Warnings are folded into whatever the limit-state run returns.
        /// </summary>
        protected override MemberCheck Check() => CheckLimitStates().Map(ApplyWarnings);

        /// <summary>
        /// The checks are handed over in this order; each producer returns a sequence of results.
        /// </summary>
        private MemberCheck CheckLimitStates() =>
            CheckLimitStates(
                CheckSize,
                CheckDeflection,
                CheckBending,
                CheckMinimumLongSteel,
                CheckShear,
                CheckTorsion,
                CheckMinimumTransArea,
                CheckMinimumTransSpacing);

        /// <summary>
        /// Read from Beam, which already holds any effective-width replacement.
        /// </summary>
        protected override double? ConstrainedDepth => Beam.Height;
        protected override double? ConstrainedWidth => Beam.Bw;

        /// <summary>
        /// Adds the warnings one at a time; with no warnings the check passes through unchanged.
        /// </summary>
        private MemberCheck ApplyWarnings(MemberCheck check) =>
            Warnings().Aggregate(check, (c, w) => c.WithWarning(w));

        /// <summary>
        /// The specification's deep-beam messages may include nulls, and these are dropped along
        /// with any other null.
        /// </summary>
        private IEnumerable<string> Warnings() =>
            UnsupportedForcesWarnings().Concat(DeepBeamWarning()).Where(warning => warning != null);

        private IEnumerable<string> UnsupportedForcesWarnings()
        {
            // Reported only when the largest weak-axis moment magnitude across the clear span
            // exceeds 0.3. With no check points ExtremeMy is 0, so nothing is reported.
            if (Math.Abs(ExtremeMy()) > 0.3)
            {
                yield return "Concrete beams are not checked for weak bending.";
            }

            // The axial extreme covers the whole member. A null extreme fails the pattern match
            // and gives no warning.
            if (MemberExtreme(MemberForce.Fx, ExtremeMethod.Absolute) is Demand fxExtreme &&
                Math.Abs(fxExtreme.Value) > 0.3)
            {
                yield return "Concrete beams are not checked for axial forces.";
            }

            // Vx is searched only over the shear window from ShearPoints, so points excluded near
            // the supports cannot raise this warning.
            if (Math.Abs(ExtremeVx()) > 0.2)
            {// note the Vx means the shear on Ox-z plane
                yield return "Concrete beams are not checked for weak shear.";
            }
        }

        private double ExtremeMy()
        {
            return ExtremeDemand(
                DemandSearch.CheckPoints(DesiredResults, XStart, XEnd),
                GeometricMy);
        }

        private double ExtremeVx()
        {
            return ExtremeDemand(ShearPoints(), GeometricVx);
        }

        /// <summary>
        /// Wraps each point's value as a Demand and takes the largest magnitude with
        /// ForceScaleFactor applied. It returns 0 when the search finds nothing.
        /// </summary>
        private double ExtremeDemand(IEnumerable<CheckPoint> points, Func<CheckPoint, double> demand)
        {
            return DemandSearch.Extreme(
                points.Select(cp => new Demand(demand(cp), cp)),
                ForceScaleFactor,
                ExtremeMethod.Absolute)?.Value ?? 0;
        }

        private IEnumerable<string> DeepBeamWarning()
        {
            // Passes the section at the member start and the clear length between the half framing
            // sizes.
            return mSpec.DeepBeamWarning(Beam.GetSection(0), XEnd - XStart);
        }

        private IEnumerable<CheckResult> CheckMinimumLongSteel()
        {
            //  ReSharper disable once IteratorMethodResultIsIgnored
            return Sides().SelectMany(isPositive =>
                BendingPoints(isPositive).Select(CheckMinSteelHere));
        }


        private CheckResult CheckMinSteelHere(CheckPoint point)
        {
            // The signed Mx is passed through, so CheckAsMin gets the same demand the flexure
            // check uses at this point.
            var mu = GeometricMx(point);
            var section = Beam.GetSection(point.Location.Offset);
            var unity = mSpec.CheckAsMin(section, mu);

            return new CheckResult(CheckType.MinLongSteel, point, unity)
                .WithTitles(LimitStateTitle(CheckType.MinLongSteel), "As min", "As");
        }

        private IEnumerable<CheckResult> CheckBending()
        {
            //  ReSharper disable once IteratorMethodResultIsIgnored
            return Sides().SelectMany(isPositive => 
                BendingPoints(isPositive).Select(CheckBendingHere));
        }

        private IEnumerable<bool> Sides()
        {//return true if this is the positive demand
            // Yields false for the negative (top) side before true for the positive (bottom) side,
            // so negative-moment results come first.
            if (!mIgnoreTopSteel)
            {
                yield return false;
            }

            if (!mIgnoreBottomSteel)
            {
                yield return true;
            }
        }

        private CheckResult CheckBendingHere(CheckPoint point)
        {
            // A moment of exactly zero selects the positive capacity through mu >= 0. For example,
            // mu = -50 asks PhiMn for the negative side.
            var mu = GeometricMx(point);
            var section = Beam.GetSection(point.Location.Offset);

            // AsRequired may have no value; in that case the As Reqd detail is left out.
            var asReqd = mSpec.AsRequired(section, mu);

            return new CheckResult(
                CheckType.StrongFlexure,
                point,
                new CheckUnity(mu, 1, mSpec.PhiMn(section, mu >= 0)
                    .WithDetail(new TextDetail($"Span Region: {Beam.GetBeamRegion(point.Location.Offset)}"))
                    .MapIf(asReqd.HasValue, phiMn => phiMn.WithDetail("As Reqd", ETUnit.AREA_SMALL_UNIT, asReqd.Value))))
                        .WithTitles(LimitStateTitle(CheckType.StrongFlexure), "Demand M", "Capacity Mn");
        }

        // ReSharper disable once ReturnTypeCanBeEnumerable.Local
        private IEnumerable<CheckPoint> BendingPoints(bool positive)
        {
            // With CheckAll, every check point that has demand of the asked-for sign is returned.
            if (CheckAll)
            {
                // Every check point on the clear span whose Mx has the requested sign is checked,
                // not just one point per region.
                return DemandSearch.CheckPoints(DesiredResults, XStart, XEnd)
                    .Select(p => new Demand(GeometricMx(p), p))
                    .Where(mu => HasDemand(mu) && Filter(mu.Value, positive ? ExtremeMethod.Positive : ExtremeMethod.Negative))
                    .Select(mu => mu.Point);
            }

            // Otherwise each bending region is clipped to the clear span and only its extreme
            // moment of the requested sign is kept; a region without such demand gives nothing.
            // For example, a region from 0 to 2 with XStart 0.2 is searched from 0.2 to 2.
            return Beam.BendingRegions.Select(r => 
                DemandSearch.Extreme(
                    DemandSearch.CheckPoints(DesiredResults, Math.Max(r.XStart, XStart), Math.Min(r.XEnd, XEnd))
                        .Select(p => new Demand(GeometricMx(p), p)),
                    ForceScaleFactor, (positive ? ExtremeMethod.Positive : ExtremeMethod.Negative)))
                .Where(HasDemand)
                .Select(mu => mu.Point);
        }

        private IEnumerable<CheckResult> CheckShear()
        {
            if (mIgnoreShearAndTorsion)
            {
                return Enumerable.Empty<CheckResult>();
            }

            return ShearPoints().Select(CheckShearHere);
        }

        private IEnumerable<CheckPoint> ShearPoints()
        {
            // The window runs between the clear-span limits, each moved inward by d where the
            // parameters ask to ignore shear within d of that support. For example, length 6,
            // framing 0.4 at both ends and d = 0.5 give a window from 0.7 to 5.3.
            var startX = ShearX(true);
            var endX = ShearX(false);

            // Large d or framing sizes can push the limits together or past each other, and then
            // there are no shear points.
            if (startX >= endX)
            {
                return Enumerable.Empty<CheckPoint>();
            }

            // Points without strong-axis shear demand are dropped.
            return DemandSearch.CheckPoints(DesiredResults, startX, endX)
                .Select(p => new Demand(GeometricVy(p), p))
                .Where(HasDemand)
                .Select(vu => vu.Point);
        }

        private double ShearX(bool atStart)
        {
            return GetShearD(atStart)
                .Map(d => atStart ? ShearStartX(d) : ShearEndX(d));
        }

        private double GetShearD(bool atStart)
        {
            // Takes the smaller of the two ShearD values for the section at that end, so the
            // ignored length is the shorter of them.
            return Beam.GetSection(atStart ? 0 : Member.Length)
                .Map(s => Math.Min(mSpec.ShearD(s, true), mSpec.ShearD(s, false)));
        }

        private double ShearStartX(double d)
        {
            return Parameters.IgnoreShearFromStartToD ? XStart + d : XStart;
        }

        private double ShearEndX(double d)
        {
            return Parameters.IgnoreShearFromDToEnd ? XEnd - d : XEnd;
        }

        private CheckResult CheckShearHere(CheckPoint point)
        {
            // PhiVn receives Vy and Mx as the strong-axis demand, together with the member's Fx
            // and Mx forces, in the order its parameters take them.
            var vu = Force(point, MemberForce.Fx);
            var vuOy = GeometricVy(point);
            var muOx = GeometricMx(point);
            var nu = Force(point, MemberForce.Mx);
            var section = Beam.GetSection(point.Location.Offset);

            // The same inputs give Av/s required, and its Capacity is shown as a detail beside Vn.
            return new CheckResult(CheckType.StrongShear, point,
                new CheckUnity(vuOy, 1, mSpec.PhiVn(section, vuOy, muOx, vu, nu, Parameters.HighSeismic)
                        .WithDetail(new TextDetail($"Span Region: {Beam.GetBeamRegion(point.Location.Offset)}"))
                        .WithDetail("Av/s Reqd", ETUnit.LENGTH_SMALL_UNIT, mSpec.StrengthAvOverS(section, vuOy, muOx, vu, Parameters.HighSeismic).Capacity)))
                .WithTitles(LimitStateTitle(CheckType.StrongShear), "Demand V", "Capacity Vn");
        }

        private IEnumerable<CheckResult> CheckTorsion()
        {
            if (mIgnoreShearAndTorsion)
            {
                return Enumerable.Empty<CheckResult>();
            }

            // Torsion is screened at every check point of the clear span, not only inside the
            // shear window. Only points that pass the specification's threshold test are checked.
            var demands = DemandSearch.CheckPoints(DesiredResults, XStart, XEnd);
            var points = demands.Where(AboveTorsionThreshold);
            return points.Select(CheckTorsionHere);
        }

        private bool AboveTorsionThreshold(CheckPoint point)
        {
            var section = Beam.GetSection(point.Location.Offset);
            var vu = Force(point, MemberForce.Fx);
            var nu = Force(point, MemberForce.Mx);
            return mSpec.AboveTorsionThreshold(section, vu, nu);
        }

        private CheckResult CheckTorsionHere(CheckPoint point)
        {
            var section = Beam.GetSection(point.Location.Offset);

            // The shear paired with torsion is clamped to the shear window. A point before the
            // window uses Vy evaluated at its start, a point after it uses Vy at its end, and a
            // window whose start lies past its end gives zero. For example, with a window from 0.7
            // to 5.3, a point at 0.3 uses the shear at 0.7.
            var vu = ShearX(true) is var shearStart && shearStart > ShearX(false) ? 0 :
                point.Location.Offset < shearStart ? GeometricVy(point.Result, shearStart) :
                point.Location.Offset > ShearX(false) ? GeometricVy(point.Result, ShearX(false)) :
                GeometricVy(point);

            return new CheckResult(CheckType.Torsion, point,
                mSpec.PhiTn(section, vu, GeometricMx(point), Force(point, MemberForce.Fx), Force(point, MemberForce.Mx), Parameters.HighSeismic)
                    .WithDetail(new TextDetail($"Span Region: {Beam.GetBeamRegion(point.Location.Offset)}")));
        }

        private IEnumerable<CheckResult> CheckMinimumTransArea()
        {
            // Points where the specification returns no unity give null and are filtered out.
            return DemandSearch.CheckPoints(DesiredResults, XStart, XEnd)
                .Select(CheckMinimumTransSteelHere)
                .Where(result => result != null);
        }

        private CheckResult CheckMinimumTransSteelHere(CheckPoint checkPoint)
        {
            // A null from the specification produces no result for this point.
            var specCheck = CheckTransverse(checkPoint, mSpec.CheckTransverseMinSteel);
            if (specCheck == null)
            {
                return null;
            }

            return specCheck
                .WithDetail(new TextDetail($"Span Region: {Beam.GetBeamRegion(checkPoint.Location.Offset)}"))
                .Map(unity => unity == null ? null : new CheckResult(CheckType.MinTransArea, checkPoint, unity)
                    .WithTitle(LimitStateTitle(CheckType.MinTransArea))
                    .WithDemandTitle("Av/s Required")
                    .WithCapacityTitle("Av/s Provided"));
        }

        private IEnumerable<CheckResult> CheckMinimumTransSpacing()
        {
            // Same walk as CheckMinimumTransArea, with the spacing check and its own titles.
            return DemandSearch.CheckPoints(DesiredResults, XStart, XEnd)
                .Select(CheckMinimumTransSpacingHere)
                .Where(result => result != null);
        }

        private CheckResult CheckMinimumTransSpacingHere(CheckPoint checkPoint)
        {
            var specCheck = CheckTransverse(checkPoint, mSpec.CheckTransverseSpacing);
            if (specCheck == null)
            {
                return null;
            }

            return specCheck.Map(unity => BuildSpacingResult(unity, checkPoint));
        }

        private CheckResult BuildSpacingResult(CheckUnity unity, CheckPoint point)
        {
            return new CheckResult(CheckType.MinTransSpacing, point,
                    unity.WithDetail(new TextDetail($"Span Region: {Beam.GetBeamRegion(point.Location.Offset)}")))
                .WithTitle(LimitStateTitle(CheckType.MinTransSpacing))
                .WithDemandTitle("Spacing")
                .WithCapacityTitle("Maximum Permitted Spacing");
        }

        /// <summary>
        /// Signature shared by the specification's transverse area and spacing checks, so
        /// CheckTransverse can gather the inputs once for either of them.
        /// </summary>
        delegate CheckUnity CheckTransverseDetailing(ConcreteBeamSection section, double vu, double mu, double nu,
            double tu, bool hyperStatic);

        private CheckUnity CheckTransverse(CheckPoint checkPoint, CheckTransverseDetailing specCheck)
        {
            var section = Beam.GetSection(checkPoint.Location.Offset);
            // The inputs are the strong-axis Vy and Mx at the point plus the member's Fx and Mx
            // forces; HighSeismic fills the last flag.
            var vu = GeometricVy(checkPoint);
            var mu = GeometricMx(checkPoint);
            var nu = Force(checkPoint, MemberForce.Fx);
            var tu = Force(checkPoint, MemberForce.Mx);
            
            return specCheck(section, vu, mu, nu, tu, Parameters.HighSeismic);
        }

        /// <summary>
        /// The clear span starts half the start framing size in. For example, length 6 with framing
        /// sizes 0.4 and 0.6 gives XStart 0.2 and XEnd 5.7.
        /// </summary>
        private double XStart => Parameters.FramingSizeAtStart / 2;
        private double XEnd => Member.Length - Parameters.FramingSizeAtEnd / 2;
        private double PrincipalAngle => Section.PrincipalAngle;

        /// <summary>
        /// The six types this process reports, in the order TryParse searches them.
        /// </summary>
        private static readonly IReadOnlyList<CheckType> sLimitStates = ImmutableArray.Create(
            CheckType.StrongFlexure,
            CheckType.StrongShear,
            CheckType.Torsion,
            CheckType.MinLongSteel,
            CheckType.MinTransArea,
            CheckType.MinTransSpacing);

        public static IReadOnlyList<CheckType> LimitStates => sLimitStates;

        /// <summary>
        /// Torsion has no case here and falls through to the default title.
        /// </summary>
        public static string LimitStateTitle(CheckType type)
        {
            switch (type)
            {
                case CheckType.StrongFlexure:
                    return "Flexure Check";
                case CheckType.StrongShear:
                    return "Shear Check";
                case CheckType.MinLongSteel:
                    return "Minimum Steel";
                case CheckType.MinTransArea:
                    return "Minimum Transverse Steel Area";
                case CheckType.MinTransSpacing:
                    return "Minimum Transverse Steel Spacing";
                default:
                    return CheckResult.GetDefaultCheckTitle(type);
            }
        }

        /// <summary>
        /// Casting to nullable makes a failed match return null instead of the first enum value.
        /// Comparison ignores case under the current culture, so "shear check" parses to
        /// StrongShear.
        /// </summary>
        public static CheckType? TryParse(string title)
        {
            return LimitStates
                .Cast<CheckType?>()
                .FirstOrDefault(type => string.Equals(LimitStateTitle(type.Value),
                    title, StringComparison.CurrentCultureIgnoreCase));
        }
    }
}
