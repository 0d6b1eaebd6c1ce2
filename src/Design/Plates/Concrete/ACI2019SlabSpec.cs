/*
 * Checks concrete slabs and walls against ACI 318-19 for one-way shear, flexure, minimum steel,
 * bar spacing and two-way punching shear. Each result comes back as a CheckUnity or SpecCapacity
 * that carries code references and details. Flexure is the core: PhiMn computes the design moment
 * per unit width from a rectangular stress block and rejects sections that are not
 * tension-controlled. AsMax solves for the steel area at that tension-control boundary, and both
 * the required-area search and the ϕMn-versus-As plot call back into PhiMn. Punching shear starts
 * at PhiVnPunchingInner, which runs detailing rules first and then combines concrete and
 * reinforcement capacities under an upper bound. The class holds no mutable state, and shared code
 * values come from ACI2019Spec.
 */
using IXRARIX.Core;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Units;
using IXRARIX.Core.Utility;
using IXRARIX.Data;
using IXRARIX.Data.Materials;
using IXRARIX.Design.Members.Concrete;
using IXRARIX.Design.Results;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Xml.Linq;

namespace IXRARIX.Design.Plates.Concrete
{
    /// <summary>
    /// Single stateless instance implementing IConcreteSlabSpec. Every check reads its inputs from
    /// its arguments and from ACI2019Spec, so the one instance can serve any slab.
    /// </summary>
    public sealed class ACI2019SlabSpec : IConcreteSlabSpec
    {
        #region Notes

        // ACI, (2019). ACI Building code requirements for structural concrete and commentary. ACI 318-19. Farmington Hills, MI.

        #endregion

        #region Singleton

        private static readonly Lazy<ACI2019SlabSpec> lazy = new Lazy<ACI2019SlabSpec>(() => new ACI2019SlabSpec());

        /// <summary>
        /// Lazy&lt;T&gt; builds the instance on first access, and in its default mode that creation
        /// is thread-safe and happens once.
        /// </summary>
        public static ACI2019SlabSpec Instance { get { return lazy.Value; } }

        /// <summary>
        /// Private, so Instance is the only way to obtain the spec.
        /// </summary>
        private ACI2019SlabSpec() { }

        #endregion

        #region Flexural Shear

        /// <summary>
        /// </summary>
        /// <param name="vu"></param>
        /// <param name="mu"></param>
        /// <param name="isXDirection"></param>
        /// <param name="thickness"></param>
        /// <param name="concrete"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public CheckUnity CheckFlexuralShear(double vu, double mu, bool isXDirection, double thickness, IXRARIX.Data.Materials.Concrete concrete, ConcreteSlabParameters parameters)
        {
            Debugging.AssertObject(concrete, "concrete material sent to CheckFlexuralShear cannot be null");

            // Shear capacity uses the same bar set that flexure would use for this moment sign.
            // Both d and the area per unit length come from the reinforcement chosen by the sign
            // of mu and the direction, so flipping the sign of mu can change Vc.
            var vc = ACI2019Spec.Vc(0.0, 1.0, parameters.Reinforcement.GetD(mu, isXDirection, thickness), concrete, parameters.Reinforcement.GetBars(mu, isXDirection).AreaPerInch, thickness, null, null, parameters.NeglectSizeEffect);
            // The capacity is per unit width (LINEAR_FORCE_UNIT), so vu must also be a force per
            // unit width. Phi is the shear factor for the HighSeismic setting.
            return new CheckUnity(vu, ACI2019Spec.PhiShear(parameters.HighSeismic), new SpecCapacity(vc.Capacity, ETUnit.LINEAR_FORCE_UNIT, "8.5.3.1.1", vc.Details));
        }

        #endregion

        #region Flexure

        /// <summary>
        /// </summary>
        /// <param name="mu"></param>
        /// <param name="xDirection"></param>
        /// <param name="thickness"></param>
        /// <param name="concrete"></param>
        /// <param name="parameters"></param>
        /// <param name="containsSeismic"></param>
        /// <param name="getGamma"></param>
        /// <returns></returns>
        public (CheckUnity, FlexureDetails) CheckFlexure(double mu, bool xDirection, double thickness, IXRARIX.Data.Materials.Concrete concrete, ConcreteSlabParameters parameters, bool containsSeismic, Func<Return<double>> getGamma)
        {
            Debugging.AssertCondition(thickness > 0.0, "Thickness sent to CheckFlexure must be positive");
            Debugging.AssertObject(concrete, "concrete material sent to CheckFlexure cannot be null");
            Debugging.AssertObject(parameters, "parameters sent to CheckFlexure cannot be null");

            // The sign of mu selects the tension-face bars. Positive mu picks the same set as
            // isTop does elsewhere in this class, where GetBars is called with +1 for top.
            var areaOfSteel = parameters.Reinforcement.GetBars(mu, xDirection).AreaPerInch;
            var d = parameters.Reinforcement.GetD(mu, xDirection, thickness);

            var phiMn = PhiMn(areaOfSteel, d, concrete.Fc, parameters.Reinforcement.Fy);

            // A null asReqd means no required area was found. The As,reqd detail is then left out,
            // but the unity against the provided steel is still reported.
            var asReqd = AsPerUnitLength_Required(mu, d, concrete.Fc, parameters.Reinforcement.Fy);
            // FlexureDetails records whether the moment is positive and reads Phi back from the
            // capacity details. GetValueOrDefault gives 0 when PhiMn returned the zero-steel or
            // non-tension-controlled result, because neither of those carries a Phi detail.
            return
                (asReqd.HasValue
                    ? new CheckUnity(mu, 1.0, phiMn).Map
                    (
                        u => u.WithDetail(new LinearAreaDetail("As,reqd", asReqd.Value)))
                    : new CheckUnity(mu, 1.0, phiMn),
                 new FlexureDetails(mu >= 0.0, xDirection, phiMn.TryGetDetailValue("Phi").GetValueOrDefault(), d, asReqd, areaOfSteel)
                 );
        }

        /// <summary>
        /// Per ACI 2014 (22.2.2.4.1)
        /// </summary>
        private static SpecCapacity PhiMn(double areaOfSteel, double d, double fc, double fy)
        {
            Debugging.AssertCondition(areaOfSteel >= 0.0, "areaOfSteel < 0.0 in PhiMn");
            Debugging.AssertCondition(fc > 0.0, "fc <= 0.0 in PhiMn");
            Debugging.AssertCondition(fy > 0.0, "fy <= 0.0 in PhiMn");
            Debugging.AssertCondition(d > 0.0, "d <= 0.0 in PhiMn");

            // No steel means no moment capacity. Returning here also keeps a at zero out of the d
            // / a strain formula below.
            if (areaOfSteel.IsZero())
                return new SpecCapacity(0, ETUnit.LINEAR_MOMENT_UNIT, "8.2.1");

            // DesignFy returns a pair. Item1 is the stress used in every later step, and Item2
            // decides at the end whether that stress is shown as an Fy detail.
            var Fy = ACI2019Spec.DesignFy(fy, 100);
            // Steel force per unit width, assuming the steel yields.
            var T = areaOfSteel * Fy.Item1;
            // Dividing by Beta1 makes a the neutral-axis depth rather than the stress-block depth;
            // Beta1 × a is the block depth used for Mn below. Example: T = 1.2, fc = 4 and Beta1 =
            // 0.85 give a = 1.2 / 2.89 ≈ 0.415.
            var a = T / (0.85 * fc * ACI2019Spec.Beta1(fc));
            // Steel strain from linear strain compatibility, with the concrete at
            // ConcreteStrainLimit: et = limit × (d − a) / a.
            var et = ACI2019Spec.Instance.ConcreteStrainLimit * (d / a - 1.0);

            // Yield strain, using 29000 as the steel modulus in the same stress units as fy.
            var ey = Fy.Item1 / 29000;
            // A section with et below ey plus ConcreteStrainLimit is returned as an error capacity
            // rather than a number. AsMax computes exactly the area at which et reaches this
            // limit.
            if (et < ey + ACI2019Spec.Instance.ConcreteStrainLimit)
                return new SpecCapacity("Nonprestressed slabs must be tension-controlled.", ETUnit.LINEAR_MOMENT_UNIT, "8.3.3.1");

            // Nominal moment about the centre of the stress block, whose depth is Beta1 × a.
            // Continuing the example with d = 5: Mn = 1.2 × (5 − 0.85 × 0.415 / 2) ≈ 5.79 per unit
            // width.
            var Mn = T * (d - ACI2019Spec.Beta1(fc) * a / 2.0);

            // The check above has already rejected non-tension-controlled strains, so et here is
            // at least ey plus ConcreteStrainLimit when PhiFlexure turns it into phi.
            var phi = ACI2019Spec.PhiFlexure(false, et, ey);

            // On this path Phi and d are always attached as details, so CheckFlexure can read Phi
            // back by name. Fy is added only when DesignFy flagged it.
            return new SpecCapacity(phi * Mn, ETUnit.LINEAR_MOMENT_UNIT, "8.2.1")
                .WithDetail("Phi", ETUnit.UNITLESS_UNIT, phi)
                .WithDetail("d", ETUnit.LENGTH_SMALL_UNIT, d)
                .MapIf(Fy.Item2, u => u.WithDetail("Fy", ETUnit.STRESS_UNIT, Fy.Item1));
        }

        /// <summary>
        /// Finds the steel area needed for mu by handing ConcreteUtility the PhiMn capacity as a
        /// function of area, with AsMax as the area bound. A null result means no area was
        /// returned.
        /// </summary>
        public double? AsPerUnitLength_Required(double mu, double d, double fc, double fy)
        {
            // Only Item1 of the design stress is passed on directly. The raw fy still goes to
            // AsMax and PhiMn, which apply DesignFy again themselves.
            var Fy = ACI2019Spec.DesignFy(fy, 100);

            return ConcreteUtility.AsPerUnitLengthRequired(mu, d, fc, Fy.Item1, AsMax(fy, fc, d), steel => PhiMn(steel, d, fc, fy).Capacity);
        }

        /// <summary>
        /// get the maximum area of steel from ACI 2014 (10.2.3)
        /// </summary>
        public static double AsMax(double fy, double fc, double d)
        {
            // Map feeds the DesignFy pair into the local RHS function.
            return ACI2019Spec.DesignFy(fy, 100).Map(RHS);

            double RHS((double, bool) Fy)
            {
                // Despite its name, c is a steel area. Setting et = ey + ConcreteStrainLimit in
                // PhiMn's strain formula gives a neutral-axis depth of d / (2 + ey / limit).
                // Multiplying that depth by 0.85 fc Beta1 / Fy gives the As that puts the section
                // exactly on the tension-controlled boundary.
                var c = d * 0.85 * fc * ACI2019Spec.Beta1(fc) / ((2.0 + Fy.Item1 / (29000 * ACI2019Spec.Instance.ConcreteStrainLimit)) * Fy.Item1);
                // The closed-form area is then passed through TrimAsMax, which may reduce it using
                // PhiMn as the capacity function.
                return c.Map(asMax => TrimAsMax(asMax, d, fc, Fy.Item1));
            }
        }

        /// <summary>
        /// If it's not a +/- iteration, the ACI's As,max limit is fine.
        /// If it is a +/- iteration, have to step back and arbitrarily limit AsMax
        /// </summary>
        private static double TrimAsMax(double asMax, double d, double fc, double fy)
        {
            // ConcreteUtility.TrimAsMax receives the PhiMn capacity as a function of steel area,
            // together with the closed-form limit.
            return ConcreteUtility.TrimAsMax(steel => PhiMn(steel, d, fc, fy).Capacity, asMax);
        }

        #endregion

        #region Minimum Flexural Steel

        /// <summary>
        /// For ACI we just use 0.0018bt no matter what.
        /// </summary>
        public string FlexuralAsMinSpecRef { get { return "ACI 8.6.1.1"; } }

        /// <summary>
        /// Uses 0.0018 × thickness directly, without SplitMinSteel. Unlike the SlabST option, the
        /// full amount is therefore required from the face being checked.
        /// </summary>
        public CheckUnity CheckFlexuralMinimumSteel(bool isTop, bool xDirection, double thickness, ConcreteSlabParameters parameters)
        {
            return MinSteelUnity(0.0018, 0.0018 * thickness, isTop, xDirection, parameters.Reinforcement, FlexuralAsMinSpecRef);
        }

        #endregion

        #region Minimum Steel

        public CheckUnity CheckMinimumSteel(bool isTop, bool xDirection, double thickness, ConcreteSlabParameters parameters)
        {
            Debugging.AssertCondition(thickness > 0.0, "Thickness sent to CheckMinimumSteel must be positive");
            Debugging.AssertObject(parameters, "parameters sent to CheckMinimumSteel cannot be null");

            // Dispatches on the user's minimum steel option. None still produces a unity, with
            // zero required area, so a result is always reported; an unlisted option throws.
            switch (parameters.MinimumSteelOption)
            {
                case MinimumSteelOption.SlabST:
                    return CheckMinimumSteelSlab(isTop, xDirection, thickness, parameters);

                case MinimumSteelOption.Wall:
                    return CheckMinimumSteelWall(isTop, xDirection, thickness, parameters);

                case MinimumSteelOption.UserSpecifiedRatio:
                    return CheckMinimumSteelUser(isTop, xDirection, thickness, parameters);

                case MinimumSteelOption.None:
                    return MinSteelUnity(0, 0, isTop, xDirection, parameters.Reinforcement, "Minimum Steel (none)");

                default:
                    throw new IXRARIXException("Unknown minimum steel option");
            }
        }

        private static CheckUnity CheckMinimumSteelSlab(bool isTop, bool xDirection, double thickness, ConcreteSlabParameters parameters)
        {
            // Ratio of the gross section per unit width, shared between the faces by SplitMinSteel
            // before it is multiplied by thickness.
            var rhoMin = 0.0018;
            return MinSteelUnity(rhoMin, ConcreteSlabUtility.SplitMinSteel(isTop, rhoMin, parameters) * thickness, isTop, xDirection, parameters.Reinforcement, "24.4.3.2");
        }

        private static CheckUnity CheckMinimumSteelWall(bool isTop, bool xDirection, double thickness, ConcreteSlabParameters parameters)
        {
            // Bars of the checked face and direction: +1 selects top and −1 bottom, as throughout
            // this class.
            var barDia = parameters.Reinforcement.GetBars(isTop ? 1 : -1, xDirection).Diameter;
            var fy = parameters.Reinforcement.Fy;

            // The vertical ratios apply when this direction matches the slab's vertical axis (x
            // vertical and checking x, or x horizontal and checking y). The lower ratios apply
            // only to bars no larger than #5 with fy of at least 60. For example, vertical #4 bars
            // at fy 60 give 0.0012, while horizontal #6 bars give 0.0025.
            var rho = (parameters.IsXVerticalDirection == xDirection)
                            ? ((barDia <= Rebar.RebarDiameter(RebarSize.REBAR_5) && fy >= 60.0) ? 0.0012 : 0.0015)
                            : ((barDia <= Rebar.RebarDiameter(RebarSize.REBAR_5) && fy >= 60.0) ? 0.0020 : 0.0025);

            var unity = ACI2019SlabSpec.MinSteelUnity(rho, ConcreteSlabUtility.SplitMinSteel(isTop, rho, parameters) * thickness, isTop, xDirection, parameters.Reinforcement, "11.6.1");

            // Thicker walls only get a warning; the unity itself is unchanged.
            if (thickness > 10.0)
                return unity.WithWarning("11.7.2.3 must be checked by user.");

            return unity;
        }

        private static CheckUnity CheckMinimumSteelUser(bool isTop, bool xDirection, double thickness, ConcreteSlabParameters parameters)
        {
            // The ratio comes straight from the user's per-direction setting, then follows the
            // same split-and-multiply path as the slab option.
            var rho = xDirection ? parameters.XDirectionRhoMin : parameters.YDirectionRhoMin;
            return rho
                .Map(r => ConcreteSlabUtility.SplitMinSteel(isTop, r, parameters) * thickness)
                .Map(asReqd => MinSteelUnity(rho, asReqd, isTop, xDirection, parameters.Reinforcement, "Custom Minimum Steel"));
        }

        /// <summary>
        /// Checks the minimum rebar ratio requirements per ACI 2019 24.4.3.2 and per the user (if the user specifies a ratio).
        /// </summary>
        private static CheckUnity MinSteelUnity(double rho, double asReqd, bool isTop, bool xDirection, ISlabReinforcement reinforcement, string reference)
        {
            // Compares the required area with the provided area for that face and direction,
            // recording the bar description and the ratio used as details.
            return new CheckUnity(asReqd, ConcreteSlabUtility.RebarArea(isTop, xDirection, reinforcement), ETUnit.LENGTH_SMALL_UNIT, reference)
                        .WithDetail(reinforcement.GetBars(isTop ? 1 : -1, xDirection).Text(true))
                        .WithDetail("ρ", rho, ETUnit.UNITLESS_UNIT);
        }

        #endregion

        #region Spacing Limits

        public CheckUnity CheckSpacingLimits(bool isTop, bool xDirection, double thickness, ConcreteSlabParameters parameters)
        {
            Debugging.AssertCondition(thickness > 0.0, "Thickness sent to CheckSpacingLimits must be positive");
            Debugging.AssertObject(parameters, "parameters sent to CheckSpacingLimits cannot be null");
            Debugging.AssertObject(parameters.Reinforcement, "ConcreteSlabParameters Reinforcement sent to CheckSpacingLimits cannot be null");

            // Both checks read the same bar set, and Worst reports the more severe of the two.
            // With SpacingCheckOption.NONE, its second argument is null.
            var unity0 = MinSpacingLimit(parameters.Reinforcement.GetBars(isTop ? 1 : -1, xDirection)); // Minimum spacing checks will always be done!
            var unity1 = MaxSpacingLimit(thickness, parameters.Reinforcement.GetBars(isTop ? 1 : -1, xDirection).Spacing, parameters.SpacingCheckOption); // This max spacing check may be done by the user.

            return CheckUnityComparer.Worst(unity0, unity1);
        }

        private static CheckUnity MinSpacingLimit(SlabRebarSet barSet)
        {
            // Minimum spacing is the larger of two bar diameters and one diameter plus 1.0. For
            // example, a 0.625 bar gives max(1.25, 1.625) = 1.625.
            var minSpacing = Math.Max(2.0 * barSet.Diameter, barSet.Diameter + 1.0);
            // Adequate spacing yields a zero unity with no details; only failing bar sets carry s
            // and s,min.
            if (barSet.Spacing >= minSpacing)
                return new CheckUnity(0.0, "25.2.1");
            return new CheckUnity(minSpacing, barSet.Spacing, ETUnit.UNITLESS_UNIT, "25.2.1")
                            .WithDetail("s", barSet.Spacing, ETUnit.LENGTH_SMALL_UNIT)
                            .WithDetail("s,min", minSpacing, ETUnit.LENGTH_SMALL_UNIT);
        }

        private static CheckUnity MaxSpacingLimit(double thickness, double spacing, SpacingCheckOption spacingCheck)
        {
            double maxSpacing;
            string reference;

            // Each option applies its own multiple of thickness, capped at 18. For thickness 8,
            // one-way slabs and walls allow min(24, 18) = 18, and two-way slabs allow min(16, 18)
            // = 16.
            switch(spacingCheck)
            {
                case SpacingCheckOption.ONEWAYSLAB:
                    maxSpacing = Math.Min(3.0 * thickness, 18.0);
                    reference = "7.7.2.3";
                    break;

                case SpacingCheckOption.WALL:
                    maxSpacing = Math.Min(3.0 * thickness, 18.0);
                    reference = "11.7.2.1/11.7.3.1";
                    break;

                case SpacingCheckOption.TWOWAYSLAB:
                    maxSpacing = Math.Min(2.0 * thickness, 18.0);
                    reference = "8.7.2.2";
                    break;

                // NONE returns null instead of a passing unity, so no maximum-spacing result is
                // produced at all.
                case SpacingCheckOption.NONE:
                    return null;

                default:
                    // Any new enum member must be added to this switch, or the method throws.
                    throw new IXRARIXException("Unrecognized SpacingCheckOption in MaxSpacingLimit, did you add a new spacing option?");

            }

            if (spacing <= maxSpacing)
                return new CheckUnity(0.0, reference);
            return new CheckUnity(spacing, maxSpacing, ETUnit.UNITLESS_UNIT, reference)
                            .WithDetail("s", spacing, ETUnit.LENGTH_SMALL_UNIT)
                            .WithDetail("s,max", maxSpacing, ETUnit.LENGTH_SMALL_UNIT);
        }

        #endregion

        #region Phi Mn plot vs AsMax

        /// <summary>
        /// Inputs for a ϕMn-versus-As plot. The constructor rejects non-positive d and fc before
        /// storing the values.
        /// </summary>
        public class SlabSection
        {
            public SlabSection(double d, double fc, double fy)
            {
                if (d <= 0.0)
                    throw new ArgumentOutOfRangeException(nameof(d), d, "depth to reinforcement must be positive");
                if (fc <= 0.0)
                    throw new ArgumentOutOfRangeException(nameof(fc), fc, "f'c must be positive");
                if (fc <= 0.0)
                    throw new ArgumentOutOfRangeException(nameof(fy), fy, "fy must be positive");
                this.d = d;
                this.fc = fc;
                this.fy = fy;
            }
            
            public double d { get; }
            public double fc { get; }
            public double fy { get; }

            public override string ToString() => $"d={d}, fc={fc}, fy={fy}";
        }

        /// <summary>
        /// Immutable result of PhiMnVsAs: the section, the limiting area and its ϕMn, and the
        /// sampled area/ϕMn points.
        /// </summary>
        public class PhiMnPlot
        {
            public PhiMnPlot(SlabSection input, double asMax, double phiMn_AsMax, IEnumerable<IPoint3D> plot)
            {
                if (input == null)
                    throw new ArgumentNullException(nameof(input));
                if (plot == null)
                    throw new ArgumentNullException(nameof(plot));

                this.Section = input;
                this.AsMax = asMax;
                this.PhiMn_AsMax = phiMn_AsMax;
                // Copying into an immutable list also enumerates the lazy sequence from Plot, so
                // every PhiMn evaluation for the curve happens here. The emptiness check comes
                // after the copy because only the list has a Count.
                this.Plot = plot.Select(pt => pt.ToImmutable()).ToImmutableList();

                if (this.Plot.Count == 0)
                    throw new ArgumentOutOfRangeException(nameof(plot), "plot cannot be empty");
                // A plot whose ϕMn at AsMax is below tolerance is rejected, so PhiMn_AsMax is at
                // least DoubleUtility.Tolerance in any constructed plot.
                if (this.PhiMn_AsMax < DoubleUtility.Tolerance)
                    throw new ArgumentException("the plot has PhiMn(Asmax) = 0.0");
            }

            public SlabSection Section { get; }
            public double AsMax {get; }
            public double PhiMn_AsMax { get; }

            public ImmutableList<ImmutablePoint3D> Plot { get; }

            /// <summary>
            /// Largest ϕMn over the sampled points. X holds the steel area, Y holds ϕMn and Z is 0.
            /// </summary>
            public double PhiMnMax => Plot.Max(pt => pt.Y);

            /// <summary>
            /// Serializes each point, in plot order, as a Point element with Area and PhiMn
            /// children.
            /// </summary>
            public XElement Write()
            {
                var el = new XElement("Plot");
                foreach (var pt in Plot)
                {
                    var point = new XElement("Point");
                    point.Add(new XElement("Area", pt.X));
                    point.Add(new XElement("PhiMn", pt.Y));
                    el.Add(point);
                }
                return el;
            }
        }

        /// <summary>
        /// Computes AsMax for the section, then samples from startAtFractionOfAsMax × AsMax up to
        /// AsMax. For example, AsMax 0.03 with a fraction of 0.5 samples from 0.015 to 0.03.
        /// </summary>
        public static PhiMnPlot PhiMnVsAs(SlabSection input, int numberOfPoints = 300, double startAtFractionOfAsMax = 0.0)
        {
            return CalcAsMax(input).Map(asMax => PhiMnVsAs(input, numberOfPoints, asMax, asMax * startAtFractionOfAsMax, asMax));
        }

        private static PhiMnPlot PhiMnVsAs(SlabSection input, int numberOfPoints, double asMax, double asStart, double asStop)
        {
            // ϕMn at AsMax is computed separately from the curve, so the plot object holds it even
            // if no sample lands exactly on AsMax.
            return new PhiMnPlot(input, asMax, CalcPhiMn(input, asMax), Plot(input, numberOfPoints, asStart, asStop));
        }

        private static IEnumerable<IPoint3D> Plot(SlabSection input, int numberOfPoints, double asStart, double asStop)
        {
            // Each sampled area is clamped to asStop and becomes a point with X = area and Y =
            // ϕMn. The sequence stays lazy until PhiMnPlot copies it.
            return MoreLinq.InclusiveRange_Count(asStart, asStop, numberOfPoints).Select
                (
                    areaOfSteel =>
                        ClampAs(areaOfSteel, asStop).Map(a =>
                            new ImmutablePoint3D(a, CalcPhiMn(input, a), 0.0))
                );
        }

        /// <summary>
        /// Clamps the area of steel to AsMax and returns the clamped steel area.
        /// Had to do this since using a fixed number of points for the plot will likely skip right over the final, eleventh-hour value of AsMax.
        /// </summary>
        private static double ClampAs(double areaOfSteel, double asMax)
        {
            return areaOfSteel > asMax ? asMax : areaOfSteel;
        }

        private static double CalcAsMax(SlabSection section)
        {
            return AsMax(section.fy, section.fc, section.d);
        }

        private static double CalcPhiMn(SlabSection section, double areaOfSteel)
        {
            // Only the numeric capacity is kept; the details and any error text from PhiMn are
            // dropped.
            return PhiMn(areaOfSteel, section.d, section.fc, section.fy).Capacity;
        }

        #endregion

        #region Two-Way Shear

        /// <summary>
        /// Capacity of the slab without shear reinforcement
        /// </summary>
        public SpecCapacity PhiVnPunchingInner(TwoWayShearInput input, TwoWayShearSlab slab, bool isHighSeismic, bool neglectSizeEffect, double Vu)
        {
            // The same phi scales every component and is divided back out to show the nominal
            // values in the details.
            var phiPunch = ACI2019Spec.PhiShear(isHighSeismic);

            // Without reinforcement only the concrete capacity applies. The detail divides by phi
            // to show the nominal Vc.
            if (input.Reinforcement == null)
                return PhiVcPunchingNoReinf(phiPunch, slab.Concrete, input.InnerClassification, slab.d, input.bo, input.beta, neglectSizeEffect)
                            .Map(vc => vc
                                .WithDetail("bo", ETUnit.LENGTH_SMALL_UNIT, input.bo)
                                .WithDetail("Vc (" + vc.Reference + ")", ETUnit.FORCE_UNIT, vc.Capacity / phiPunch)
                            ); // This multiply and divide is done to simultaneously add the un-phi'd Vc to the spec capacity and also have the correct value in the details.

            // Detailing rules run before any capacity is computed, and a non-null result is an
            // error capacity returned as the final answer.
            var detailing = VsDetailing(input, slab, phiPunch, Vu);
            if (detailing != null)
                return detailing;

            var vc_inner = PhiVcPunchingWithReinf(phiPunch, slab.Concrete, input.Reinforcement, input.InnerClassification, slab.d, input.bo, input.beta, true, neglectSizeEffect)
                            .WithDetail("boInner", ETUnit.LENGTH_SMALL_UNIT, input.bo);

            var vs = PhiVsPunching(phiPunch, slab.Concrete, input.Reinforcement, input.bo, slab.d);

            // Both capacities are computed before either error is checked, and a concrete error is
            // reported ahead of a reinforcement error.
            if (vc_inner.Error != null)
                return vc_inner;
            if (vs.Error != null)
                return vs;

            // Design strength with reinforcement is ϕVc + ϕVs, with the nominal value of each
            // listed in the details.
            var PhiVn = new SpecCapacity(vc_inner.Capacity + vs.Capacity, ETUnit.FORCE_UNIT, "22.6.1.3")
                            .WithDetail("Vs (" + vs.Reference + ")", ETUnit.FORCE_UNIT, vs.Capacity / phiPunch)
                            .WithDetails(vs.Details)
                            .WithDetail("VcInner (" + vc_inner.Reference + ")", ETUnit.FORCE_UNIT, vc_inner.Capacity / phiPunch)
                            .WithDetails(vc_inner.Details);

            // Upper bound on ϕVn: phi times 8√f'c bo d for headed studs, or 6√f'c bo d for
            // stirrups. It copies PhiVn's details, so whichever capacity controls carries them.
            var PhiVnUpper = new SpecCapacity(phiPunch * (input.Reinforcement.AreHeadedStuds ? 8.0 : 6.0) * ConcreteUtility.SqrtFcKSI(slab.Concrete.Fc) * input.bo * slab.d, ETUnit.FORCE_UNIT, "22.6.6.3")
                                .Map(sc => sc
                                    .WithDetails(PhiVn.Details)
                                    .WithDetail("Vn Upper Bound (" + sc.Reference + ")", ETUnit.FORCE_UNIT, sc.Capacity / phiPunch)
                                );

            return SpecCapacityComparer.Controlling(PhiVn, PhiVnUpper);
        }

        /// <summary>
        /// Capacity of the slab in the outer perimeter of the shear reinforcement.
        /// </summary>
        public SpecCapacity PhiVnPunchingOuter(PunchingReinforcement reinf, TwoWayShearSlab slab, double b0, bool isHighSeismic, bool neglectSizeEffect, double Vu)
        {
            // Outside the reinforced zone the check uses an interior location, beta 1.0 and inner
            // false. That selects the 2.0 coefficient and the plain size-effect factor in
            // PhiVcPunchingWithReinf.
            return PhiVcPunchingWithReinf(ACI2019Spec.PhiShear(isHighSeismic), slab.Concrete, reinf, PunchingLocation.Interior, slab.d, b0, 1.0, false, neglectSizeEffect)
                    .Map
                    (sc => sc
                            .WithDetail("boOuter", ETUnit.LENGTH_SMALL_UNIT, b0)
                            .WithDetail("VcOuter (" + sc.Reference + ")", ETUnit.FORCE_UNIT, sc.Capacity / ACI2019Spec.PhiShear(isHighSeismic))
                           );
        }

        /// <summary>
        /// Calculates the capacity of the slab without any punching shear reinforcement.
        /// (See ACI-19 8.5, 8.13, 8.23.1, 8.23.2, & 8.23.3 for dimensions and specification strengths for shear applied to the surface of two-way systems.)
        /// </summary>
        /// <param name="concrete">Concrete material being checked</param>
        /// <param name="location">Interior/Edge/Corner?</param>
        /// <param name="d">Slab depth, [L].  (Variable d in ACI)</param>
        /// <param name="bo">Critical perimeter for shear, [L].  (Given in 22.6.4.1/2/3, variable b0 in ACI)</param>
        /// <param name="beta">Constraint factor</param>
        /// <param name="neglectSizeEffect">Whether or not to neglect the size effect factor, 22.5.5.1.3</param>
        /// <returns>The punching capacity of a direct shear check from PhiVc</returns>
        private static SpecCapacity PhiVcPunchingNoReinf(double phiPunch, IXRARIX.Data.Materials.Concrete concrete, PunchingLocation location, double d, double bo, double beta, bool neglectSizeEffect)
        {
            // sqrtFc is the value carried into every equation; sqrtFcLimited only controls the
            // text detail at the end.
            var (sqrtFc, sqrtFcLimited) = ConcreteUtility.SqrtFcWithLimit(concrete.Fc, limit: 0.1, isLimitMax: true);

            var (lss, lssSpec) = ACI2019Spec.SizeEffectFactor(d, neglectSizeEffect);

            var lam = ACI2019Spec.Lambda(concrete.Gamma);
            // VcEQ is the common factor λs λ √f'c bo d, and each equation multiplies it by its own
            // coefficient and phi.
            var VcEQ = lss * lam * sqrtFc * bo * d;

            var alphaS = AlphaS(location);

            // Three coefficients compete: 4; 2 + 4/β, which drops below 4 once β exceeds 2; and 2
            // + αs d / bo, which drops below 4 when bo exceeds αs d / 2. For example, that last
            // one drops below 4 for bo > 120 at an interior column with d = 6.
            return SpecCapacityComparer.Controlling(
                new SpecCapacity(phiPunch * 4.0 * VcEQ, ETUnit.FORCE_UNIT, "22.6.5.2a"),
                new SpecCapacity(phiPunch * (2.0 + 4.0 / beta) * VcEQ, ETUnit.FORCE_UNIT, "22.6.5.2b"),
                new SpecCapacity(phiPunch * (2.0 + (alphaS * d / bo)) * VcEQ, ETUnit.FORCE_UNIT, "22.6.5.2c")
                ).WithDetail("ϕ", ETUnit.UNITLESS_UNIT, phiPunch)
                .WithDetail("d", ETUnit.LENGTH_SMALL_UNIT, d)
                .WithDetail("bo", ETUnit.LENGTH_SMALL_UNIT, bo)
                .WithDetail("λs" + " (" + lssSpec + ")", ETUnit.UNITLESS_UNIT, lss)
                .WithDetail("β", ETUnit.UNITLESS_UNIT, beta)
                .WithDetail("αs" + " (" + location.GetNiceName() + ")", ETUnit.UNITLESS_UNIT, alphaS)
                .MapIf(!DoubleUtility.Equals(lam, 1.0), sc => sc.WithDetail("λ", ETUnit.UNITLESS_UNIT, lam))
                .MapIf(sqrtFcLimited, sc => sc.WithDetail(new TextDetail("Concrete compressive stress limited by section 22.6.3.1")));
        }

        private static SpecCapacity PhiVcPunchingWithReinf(double phiPunch, IXRARIX.Data.Materials.Concrete concrete, PunchingReinforcement reinf, PunchingLocation location, double d, double bo, double beta, bool inner, bool neglectSizeEffect)
        {
            var (sqrtFc, sqrtFcLimited) = ConcreteUtility.SqrtFcWithLimit(concrete.Fc, limit: 0.1, isLimitMax: true);

            // The local function may relax the size-effect factor to 1.0 when enough shear
            // reinforcement is provided on the inner perimeter.
            var (lss, lssSpec) = SizeEffect();

            var lam = ACI2019Spec.Lambda(concrete.Gamma);
            var VcEqua = lss * lam * sqrtFc * bo * d;

            // The inner perimeter with headed studs uses three competing equations; every other
            // case uses the single 2.0 coefficient below.
            if (reinf.AreHeadedStuds && inner) // Heaed studs at interior calculation is different from "normal" reinforcement
            {
                var alphaS = AlphaS(location);

                // Same structure as the unreinforced case, except the constant coefficient is 3
                // instead of 4.
                return SpecCapacityComparer.Controlling(
                    new SpecCapacity(phiPunch * 3.0 * VcEqua, ETUnit.FORCE_UNIT, "22.6.6.1b"),
                    new SpecCapacity(phiPunch * (2.0 + 4.0 / beta) * VcEqua, ETUnit.FORCE_UNIT, "22.6.6.1c"),
                    new SpecCapacity(phiPunch * (2.0 + (alphaS * d / bo)) * VcEqua, ETUnit.FORCE_UNIT, "22.6.6.1d")
                    ).WithDetail("ϕ", ETUnit.UNITLESS_UNIT, phiPunch)
                    .WithDetail("d", ETUnit.LENGTH_SMALL_UNIT, d)
                    .WithDetail("λs" + " (" + lssSpec + ")", ETUnit.UNITLESS_UNIT, lss)
                    .WithDetail("β", ETUnit.UNITLESS_UNIT, beta)
                    .WithDetail("αs" + " (" + location.GetNiceName() + ")", ETUnit.UNITLESS_UNIT, alphaS)
                    .MapIf(!DoubleUtility.Equals(lam, 1.0), u => u.WithDetail("λ", ETUnit.UNITLESS_UNIT, lam))
                    .MapIf(sqrtFcLimited, sc => sc.WithDetail(new TextDetail("Concrete compressive stress limited by section 22.6.3.1")));
            }

            // Outer perimeters and inner stirrup cases both use 2 × VcEqua; only the reference
            // changes with the reinforcement type.
            return new SpecCapacity(phiPunch * 2.0 * VcEqua, ETUnit.FORCE_UNIT, reinf.AreHeadedStuds ? "22.6.6.1e" : "22.6.6.1a") // stirrup and headed stud 2.0*VcEqua.
                    .WithDetail("ϕ", ETUnit.UNITLESS_UNIT, phiPunch)
                    .WithDetail("d", ETUnit.LENGTH_SMALL_UNIT, d)
                    .WithDetail("λs" + " (" + lssSpec + ")", ETUnit.UNITLESS_UNIT, lss)
                    .WithDetail("β", ETUnit.UNITLESS_UNIT, beta)
                    .MapIf(!DoubleUtility.Equals(lam, 1.0), u => u.WithDetail("λ", ETUnit.UNITLESS_UNIT, lam))
                    .MapIf(sqrtFcLimited, sc => sc.WithDetail(new TextDetail("Concrete compressive stress limited by section 22.6.3.1")));

            (double, string) SizeEffect()
            {
                var (lssBase, lssBaseSpec) = ACI2019Spec.SizeEffectFactor(d, neglectSizeEffect);
                // The outer perimeter keeps the base factor from ACI2019Spec unchanged.
                if (!inner)
                    return (lssBase, lssBaseSpec);

                var av_over_s = reinf.Av / reinf.Spacing;
                // The threshold is Av/s = 2√f'c bo / fyt. At or above it, stirrups always get λs =
                // 1.0, while headed studs get it only when d is at most 10.
                var av_over_s_limit = 2.0 * sqrtFc * bo / reinf.Fyt;

                return
                    (av_over_s >= av_over_s_limit && !reinf.AreHeadedStuds) ? (1.0, "22.6.6.2a") :
                    (av_over_s >= av_over_s_limit && d <= 10.0) ? (1.0, "22.6.6.2b") :
                    (lssBase, lssBaseSpec);
            }
        }

        private static SpecCapacity PhiVsPunching(double phiPunch, IXRARIX.Data.Materials.Concrete conc, PunchingReinforcement reinf, double bo, double d)
        {
            // This Av/s is shared by the stud threshold and the Vs formula.
            var av_over_s = reinf.Av / reinf.Spacing;

            // Only headed studs are compared with Av/s = 2√f'c bo / fyt. Falling below it returns
            // an error capacity with both values as details.
            if (reinf.AreHeadedStuds)
            {
                var av_over_s_limit = 2.0 * ConcreteUtility.SqrtFcKSI(conc.Fc) * bo / reinf.Fyt;

                if (av_over_s < av_over_s_limit)
                    return new SpecCapacity("The ratio of shear reinforcement area to spacing exceeds code limits.", ETUnit.FORCE_UNIT, "22.6.8.3").WithDetail("Av/s (actual)", ETUnit.LENGTH_SMALL_UNIT, av_over_s).WithDetail("Av/s (limit)", ETUnit.LENGTH_SMALL_UNIT, av_over_s_limit);
            }

            // Vs = phi × (Av/s) × fyt × d. For example, Av/s 0.2, fyt 60, d 8 and phi 0.75 give
            // 72.
            return new SpecCapacity
                        (
                            phiPunch * av_over_s * reinf.Fyt * d, 
                            ETUnit.FORCE_UNIT,
                            reinf.AreHeadedStuds ? "22.6.8.2" : "22.6.7.2"
                        )
                        .WithDetail("ϕ", ETUnit.UNITLESS_UNIT, phiPunch) 
                        .WithDetail("Av/s", ETUnit.LENGTH_SMALL_UNIT, av_over_s) 
                        .WithDetail("d", ETUnit.LENGTH_SMALL_UNIT, d);
        }

        private static SpecCapacity VsDetailing(TwoWayShearInput input, TwoWayShearSlab slab, double phiPunch, double Vu)
        {
            // The shear-reinforcement yield stress is checked first for both reinforcement types.
            // Exceeding it returns an error capacity whose reference depends on the type.
            if ((input.Reinforcement.Fyt > 72.0 && input.Reinforcement.AreHeadedStuds) || input.Reinforcement.Fyt > 60.0)
                return new SpecCapacity("The specified yield stress of the shear reinforcement exceeds the allowable limit.", ETUnit.FORCE_UNIT, input.Reinforcement.AreHeadedStuds ? "ACI 421.1R-99 Section 5.5" : "22.6.3.2");

            // Each helper returns null when its rules pass, which lets PhiVnPunchingInner continue
            // to the capacities.
            if (!input.Reinforcement.AreHeadedStuds)
                return VsDetailingStirrups(input, slab);

            return VsDetailingShearStuds(input, slab, phiPunch, Vu);
        }

        private static SpecCapacity VsDetailingStirrups(TwoWayShearInput input, TwoWayShearSlab slab)
        {
            // Stirrups need d of at least 6 and spacing of no more than d/2; for example, d = 7
            // allows at most 3.5.
            if (slab.d < 6.0)
                return new SpecCapacity("Stirrup reinforcement is not permitted when d < " + Unit.show(ETUnit.LENGTH_SMALL_UNIT, 6.0, ETUnitFormat.NICE_UNIT, -1, ETShowUnit.SHOW_UNIT) + ".", ETUnit.FORCE_UNIT, "22.6.7.1");
            if (input.Reinforcement.Spacing > 0.5 * slab.d)
                return new SpecCapacity("The spacing between stirrups (" + input.Reinforcement.Spacing.ShowWithUnit(ETUnit.LENGTH_SMALL_UNIT) + ") exceeds the max allowed distance of d/2 = " + (0.5 * slab.d).ShowWithUnit(ETUnit.LENGTH_SMALL_UNIT), ETUnit.FORCE_UNIT, "8.7.6.3");
            return null;
        }

        private static SpecCapacity VsDetailingShearStuds(TwoWayShearInput input, TwoWayShearSlab slab, double phiPunch, double Vu)
        {
            // This threshold, ϕ6√f'c bo d, decides which stud spacing limit applies.
            var vu_6sqrtfc_bod = phiPunch * 6.0 * ConcreteUtility.SqrtFcKSI(slab.Concrete.Fc) * input.bo * slab.d;

            // Above the threshold, studs may be at most d/2 apart, otherwise 3d/4; with d = 8
            // these are 4 and 6.
            var (max_s, log_max_s) = Vu > vu_6sqrtfc_bod ? (0.50 * slab.d, "d/2") : (0.75 * slab.d, "3d/4");
            if (input.Reinforcement.Spacing > max_s)
                return new SpecCapacity("The spacing between studs (" + input.Reinforcement.Spacing.ShowWithUnit(ETUnit.LENGTH_SMALL_UNIT) + ") exceeds the max allowed distance of " + log_max_s + " = " + max_s.ShowWithUnit(ETUnit.LENGTH_SMALL_UNIT), ETUnit.FORCE_UNIT, "8.7.7.1.2");
            return null;
        }

        /// <summary>
        /// αs for the third punching equation: 40 for interior, 30 for edge and 20 for corner
        /// locations; any other location throws.
        /// </summary>
        private static double AlphaS(PunchingLocation location)
        {
            switch (location)
            {
                case PunchingLocation.Interior:
                    return 40.0;
                case PunchingLocation.Edge:
                    return 30.0;
                case PunchingLocation.Corner:
                    return 20.0;
                default:
                    throw new IXRARIXException("Added a new PunchingLocation in AlphaS?");
            }
        }
        #endregion
    }
}
