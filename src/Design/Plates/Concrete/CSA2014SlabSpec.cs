/*
 * Checks a reinforced concrete slab against CSA clauses for flexure, one-way shear, minimum steel,
 * bar spacing and two-way punching shear, giving each result as a CheckUnity or SpecCapacity that
 * carries details and a clause reference. For flexure, CheckFlexure reads the steel area and depth
 * from the reinforcement. PhiMn then derives capacity from the steel strain that
 * FlexuralSteelStrain reports, and the required-area and AsMax routines pass PhiMn to the
 * ConcreteUtility solvers as the capacity of a trial area. For inner punching, an unreinforced
 * branch is taken when there is no shear reinforcement. Otherwise detailing is checked first, then
 * Vc+Vs is compared with a reinforced upper limit, while the outer check first tests bar
 * extension. One lazily created instance is exposed, and the class keeps no mutable state.
 */
using IXRARIX.Core.Units;
using IXRARIX.Core.Units.Support;
using IXRARIX.Core.Utility;
using IXRARIX.Design.Members.Concrete;
using IXRARIX.Design.Results;
using IXRARIX.Data.Materials;
using System;
using static System.Math;

// F:: CSA2014SlabSpec
namespace IXRARIX.Design.Plates.Concrete
{
    public sealed class CSA2014SlabSpec : IConcreteSlabSpec
    {
        /// <summary>
        /// Concrete factor ϕc, applied to every punching concrete term; dividing a capacity by it
        /// gives the unfactored Vc that is reported as a detail.
        /// </summary>
        private const double BetaPhiC = 0.65;
        /// <summary>
        /// Steel factor ϕs for stud or stirrup Vs; it is divided back out for the reported Vs
        /// detail.
        /// </summary>
        private const double BetaPhiS = 0.85;

        /// <summary>
        /// Lazy&lt;T&gt; in its default mode builds the single instance once, thread-safely, on the
        /// first read of Instance.
        /// </summary>
        private static readonly Lazy<CSA2014SlabSpec> lazy = new Lazy<CSA2014SlabSpec>(() => new CSA2014SlabSpec());

        public static CSA2014SlabSpec Instance { get { return lazy.Value; } }

        /// <summary>
        /// A private constructor keeps Instance as the only way to obtain the spec.
        /// </summary>
        private CSA2014SlabSpec() { }

        #region Flexure

        // R:: CSA2014SlabSpec/CheckFlexure
        // M:: slabs.cppm/6/CheckFlexure
        public (CheckUnity, FlexureDetails) CheckFlexure(double mu, bool xDirection, double thickness, IXRARIX.Data.Materials.Concrete concrete, ConcreteSlabParameters parameters, bool containsSeismic, Func<Return<double>> getGamma)
        {
            Debugging.AssertCondition(thickness > 0, "Thickness sent to CheckFlexure must be positive");
            Debugging.AssertObject(concrete, "concrete material sent to CheckFlexure cannot be null");
            Debugging.AssertObject(parameters, "parameters sent to CheckFlexure cannot be null");

            // The sign of mu picks the bar layer, matching the isTop ? 1 : -1 convention used
            // elsewhere, so a positive moment maps to the top set; the area is per unit width, so
            // capacities are moments per unit length.
            double As = parameters.Reinforcement.GetBars(mu, xDirection).AreaPerInch;
            double d = parameters.Reinforcement.GetD(mu, xDirection, thickness);

            SpecCapacity cap = PhiMn(As, d, concrete.Fc, parameters.Reinforcement.Fy);

            // This is null when ConcreteUtility finds no area; the FlexureDetails below then
            // record null as well.
            double? asReqd = AsPerUnitLength_Required(mu, d, concrete.Fc, parameters.Reinforcement.Fy);
            // MapIf evaluates asReqd.Value only when a value exists, which prevents an exception
            // on a null required area.
            CheckUnity cu = new CheckUnity(mu, 1, cap).MapIf(asReqd.HasValue, u => u.WithDetail(new LinearAreaDetail("As,reqd", asReqd.Value)));

            // When PhiMn returned its error capacity, there is no ϕs detail, so 0 is reported in
            // its place.
            var dets = new FlexureDetails(mu >= 0, xDirection, cap.TryGetDetailValue("ϕs") ?? 0, d, asReqd, As);
            return (cu, dets);
        }

        // R:: CSA2014SlabSpec/PhiMn
        private static SpecCapacity PhiMn(double areaOfSteel, double d, double fc, double fy)
        {
            Debugging.AssertCondition(d > 0, "d <= 0.0 in PhiMn");

            // DesignFy yields the possibly limited fy and a capped flag; the Fy detail is attached
            // only when the value was capped.
            var Fy = CSA2014Spec.DesignFy(fy);

            var strain = FlexuralSteelStrain(areaOfSteel, d, fc, fy);
            // A null strain, meaning the utility rejected the section, gives an error capacity
            // rather than a moment.
            if (!strain.HasValue) { return new SpecCapacity("Reinforcement strain is less than yield.", ETUnit.LINEAR_MOMENT_UNIT, "10.5.2"); }

            // Strain compatibility gives c = d·εcu/(εs+εcu); for example, with d = 6 and εs equal
            // to εcu, c = 3.
            double c = d * CSA2014Spec.Instance.ConcreteStrainLimit / (strain.Value + CSA2014Spec.Instance.ConcreteStrainLimit);
            // The stress-block depth a = β1·c depends on f'c through Beta1.
            double a = CSA2014Spec.Beta1(fc) * c;
            // Mr = ϕs·As·fy·(d − a/2); for example, with As = 0.2, fy = 60, d = 6 and a = 1, this
            // is 0.85·0.2·60·5.5 = 56.1.
            return new SpecCapacity(0.85 * areaOfSteel * Fy.fy * (d - a / 2), ETUnit.LINEAR_MOMENT_UNIT, "10.1")
                .WithDetail("ϕs", ETUnit.UNITLESS_UNIT, 0.85)
                .WithDetail("d", ETUnit.LENGTH_SMALL_UNIT, d)
                .WithDetail(new LinearAreaDetail("As Prov.", areaOfSteel))
                .MapIf(Fy.capped, sc => sc.WithDetail("Fy", ETUnit.STRESS_UNIT, Fy.fy));
        }

        // R:: CSA2014SlabSpec/FlexuralSteelStrain
        // M:: slabs.cppm/6/εs
        // M:: slabs.cppm/6/isUnderReinforced
        private static double? FlexuralSteelStrain(double areaOfSteel, double d, double fc, double fy)
        {
            var Fy = CSA2014Spec.DesignFy(fy);
            // The width is 1 so the result is per unit length, the tension force is the factored
            // 0.85·As·fy, and the concrete factor is α1·0.65. The predicate accepts a strain when
            // c/d does not exceed the CDRatio limit, and the 1.0001 factor tolerates round-off at
            // the boundary.
            return ConcreteSlabUtility.FlexuralSteelStrain(d, 1, areaOfSteel, 0.85 * areaOfSteel * Fy.fy,
                CSA2014Spec.Beta1(fc), fc, CSA2014Spec.Instance.ConcreteStrainLimit, CSA2014Spec.Alpha1(fc) * 0.65,
                es => { var (cd, dc) = CSA2014Spec.Instance.CDRatio(es, Fy.fy); return cd <= dc * 1.0001; }
                );
        }

        // R:: CSA2014SlabSpec/As,Reqd
        // M:: slabs.cppm/6/As required
        public double? AsPerUnitLength_Required(double mu, double d, double fc, double fy)
        {
            // The utility receives the design fy, the AsMax bound and PhiMn as the capacity
            // function for a trial area, so the required area is consistent with this class's own
            // moment formula.
            return ConcreteUtility.AsPerUnitLengthRequired(mu, d, fc, CSA2014Spec.DesignFy(fy).fy, AsMax(fy, fc, d), steel => PhiMn(steel, d, fc, fy).Capacity);
        }


        // R:: CSA2014SlabSpec/AsMax
        // M:: slabs.cppm/6/AsMax
        private static double AsMax(double fy, double fc, double d)
        {
            // Because '-' binds tighter than '??', a null strain turns the whole difference into
            // -1, so an area that FlexuralSteelStrain rejects counts as below the limit. Otherwise
            // the first function is zero where the strain equals the design fy divided by the
            // constant.
            return ConcreteUtility.CalcAsMax(
                       steel => FlexuralSteelStrain(steel, d, fc, fy) - (CSA2014Spec.DesignFy(fy).fy / 29007.54756)
                       ?? -1,
                       steel => PhiMn(steel, d, fc, fy).Capacity);
        }
        #endregion

        #region Flexural Shear

        // R:: CSA2014SlabSpec/CheckFlexuralShear
        // M:: slabs.cppm/9/CheckFlexuralShear
        public CheckUnity CheckFlexuralShear(double vu, double mu, bool isXDirection, double thickness, IXRARIX.Data.Materials.Concrete concrete, ConcreteSlabParameters parameters)
        {
            Debugging.AssertObject(concrete, "concrete material sent to CheckFlexuralShear cannot be null");

            // As in flexure, the sign of mu chooses which layer supplies d.
            double d = parameters.Reinforcement.GetD(mu, isXDirection, thickness);
            double fy = parameters.Reinforcement.Fy;
            return new CheckUnity(vu, 0.65, Vc(concrete, fy, thickness, d));
        }

        // R:: CSA2014SlabSpec/Vc
        // M:: slabs.cppm/9/Vc
        private static SpecCapacity Vc(IXRARIX.Data.Materials.Concrete concrete, double fy, double t, double d)
        {
            var lambda = CSA2014Spec.Lambda(concrete);
            // The 356 mm limit is converted to inches because thickness arrives in inches.
            var specialDeterminationPermitted = t <= MetricUtility.ToInches(356);
            var Fy = CSA2014Spec.DesignFy(fy);
            // An axial force of zero is passed because slab shear here carries no axial load.
            var simplifiedLimitsMet = SimplifiedMethodApplies(Fy.fy, concrete.Fc, 0);
            // An error is returned only when the slab is too thick for the special value and fy or
            // f'c also exceeds the simplified limits.
            if (!specialDeterminationPermitted && !simplifiedLimitsMet)
            {
                return new SpecCapacity("Limits exceeded for calculating β using the Simplified Method.",
                                        ETUnit.LINEAR_FORCE_UNIT, "11.3.6");
            }

            // √f'c is taken in MPa and capped at 8.
            var sqrtFc = Min(Sqrt(MetricUtility.ToMPa(concrete.Fc)), 8);
            var dv = CSA2014Spec.EffectiveShearDepth(t, d);
            var dvMm = MetricUtility.ToMM(dv);
            // β is 0.21 for thin slabs, otherwise 230/(1000+dv) floored at 0.05. For example, dv =
            // 500 mm gives 230/1500 ≈ 0.153, and the floor applies only once dv reaches 3600 mm.
            var (b, name) = (specialDeterminationPermitted ? (0.21, "Special") :
                                                             (230 / (1000 + dvMm), "Simple")).Map(x => (Max(x.Item1, 0.05), x.Item2));

            // λ·β·√f'c·dv, with dv in mm and stress in MPa, is a force per unit width in N/mm,
            // which is then converted to kip/in.
            return new SpecCapacity(MetricUtility.ToKipPerInch(lambda * b * sqrtFc * dvMm), ETUnit.LINEAR_FORCE_UNIT, "11.3.4")
                .WithDetail("dv", ETUnit.LENGTH_SMALL_UNIT, dv)
                .WithDetail("β (" + name + ")", ETUnit.UNITLESS_UNIT, b)
                .MapIf(Fy.capped, sc => sc.WithDetail("Fy", ETUnit.STRESS_UNIT, Fy.fy));
        }

        internal static bool SimplifiedMethodApplies(double steelFy, double concFc, double axialForce)
        {
            // The MPa limits are converted to ksi to match the inputs, and the 0.001 allows an
            // axial force of essentially zero.
            return steelFy <= MetricUtility.ToKSI(414) && concFc <= MetricUtility.ToKSI(63) && axialForce <= 0.001;
        }
        #endregion

        #region Minimum Steel

        // R:: CSA2014SlabSpec/CheckMinimumSteel
        // M:: slabs.cppm/1/MinimumSteel
        public CheckUnity CheckMinimumSteel(bool isTop, bool xDirection, double thickness, ConcreteSlabParameters parameters)
        {
            Debugging.AssertCondition(thickness > 0, "Thickness sent to CheckMinimumSteel must be positive");
            Debugging.AssertObject(parameters, "parameters sent to CheckMinimumSteel cannot be null");

            // Each option returns a CheckUnity of required against provided area; None requires
            // zero, so it always passes.
            switch (parameters.MinimumSteelOption)
            {
                case MinimumSteelOption.SlabST: return CheckMinimumSteelSlab(isTop, xDirection, thickness, parameters);
                case MinimumSteelOption.Wall: return CheckMinimumSteelWall(isTop, xDirection, thickness, parameters);
                case MinimumSteelOption.UserSpecifiedRatio: return CheckMinimumSteelUser(isTop, xDirection, thickness, parameters);
                case MinimumSteelOption.None: return MinSteelUnity(0, 0, isTop, xDirection, parameters.Reinforcement, "Minimum Steel (none)");
                // Any enum value not handled above throws, so new options must be added here.
                default: throw new IXRARIXException("Unknown minimum steel option");
            }
        }

        // R:: CSA2014SlabSpec/CheckMinimumSteelSlab
        private static CheckUnity CheckMinimumSteelSlab(bool isTop, bool xDirection, double thickness, ConcreteSlabParameters parameters)
        {
            // ρ = 0.002 of gross thickness, divided between the faces by SplitMinSteel.
            return MinSteelUnity(0.002, (ConcreteSlabUtility.SplitMinSteel(isTop, 0.002, parameters) * thickness), isTop, xDirection, parameters.Reinforcement, "7.8.1");
        }

        // R:: CSA2014SlabSpec/CheckMinimumSteelWall
        private static CheckUnity CheckMinimumSteelWall(bool isTop, bool xDirection, double thickness, ConcreteSlabParameters parameters)
        {
            // Bars running across the vertical direction get 0.002, and vertical bars get 0.0015;
            // for example, with x vertical, checking x gives 0.0015.
            var (rho, reference) = (parameters.IsXVerticalDirection != xDirection) ? (0.002, "14.1.8.6") : (0.0015, "14.1.8.5");
            // Walls thicker than 210 mm get a warning, because that clause is not evaluated here.
            return MinSteelUnity(rho, (ConcreteSlabUtility.SplitMinSteel(isTop, rho, parameters) * thickness), isTop, xDirection, parameters.Reinforcement, reference).MapIf(thickness > MetricUtility.ToInches(210), u => u.WithWarning("14.1.8.3 must be checked by user."));
        }

        // R:: CSA2014SlabSpec/CheckMinimumSteelUser
        private static CheckUnity CheckMinimumSteelUser(bool isTop, bool xDirection, double thickness, ConcreteSlabParameters parameters)
        {
            // The user ratio for the checked direction feeds the same face split as the slab
            // option.
            return (xDirection ? parameters.XDirectionRhoMin : parameters.YDirectionRhoMin).Map(rho => MinSteelUnity(rho, (ConcreteSlabUtility.SplitMinSteel(isTop, rho, parameters) * thickness), isTop, xDirection, parameters.Reinforcement, "Custom Minimum Steel"));
        }

        // R:: CSA2014SlabSpec/MinSteelUnity
        private static CheckUnity MinSteelUnity(double rho, double asReqd, bool isTop, bool xDirection, ISlabReinforcement reinforcement, string reference)
        {
            // Required area is compared with the provided area for that face and direction; the
            // bar text and ρ are always attached, Fy only when capped.
            return new CheckUnity(asReqd, ConcreteSlabUtility.RebarArea(isTop, xDirection, reinforcement), ETUnit.LENGTH_SMALL_UNIT, reference)
                .WithDetail(reinforcement.GetBars(isTop ? 1 : -1, xDirection).Text(true))
                .WithDetail("ρ", rho, ETUnit.UNITLESS_UNIT)
                .Map(c => c.MapIf(CSA2014Spec.DesignFy(reinforcement.Fy).capped, cu => cu.WithDetail("Fy", CSA2014Spec.DesignFy(reinforcement.Fy).fy, ETUnit.STRESS_UNIT)));
        }

        // PI:: CSA2014Slab.cs/FlexureAsMinSpecRef
        public string FlexuralAsMinSpecRef { get { return ("CSA 13.10.1"); } }

        // R:: CSA2014SlabSpec/CheckFlexuralMinimumSteel
        public CheckUnity CheckFlexuralMinimumSteel(bool isTop, bool xDirection, double thickness, ConcreteSlabParameters parameters)
        {
            // Unlike the slab option, the full 0.002·t is required here, with no split between
            // faces.
            return MinSteelUnity(0.002, 0.002 * thickness, isTop, xDirection, parameters.Reinforcement, FlexuralAsMinSpecRef);
        }

        #endregion

        #region Spacing Limits

        // R:: CSA2014SlabSpec/CheckSpacingLimits
        // M:: slabs.cppm/2/CheckMinSpacing
        // M:: slabs.cppm/2/CheckMaxSpacing
        public CheckUnity CheckSpacingLimits(bool isTop, bool xDirection, double thickness, ConcreteSlabParameters parameters)
        {
            Debugging.AssertCondition(thickness > 0, "Thickness sent to CheckSpacingLimits must be positive");
            Debugging.AssertObject(parameters, "parameters sent to CheckSpacingLimits cannot be null");
            Debugging.AssertObject(parameters.Reinforcement, "ConcreteSlabParameters Reinforcement sent to CheckSpacingLimits cannot be null");
            // The same ±1 convention as flexure selects the face's bar set.
            SlabRebarSet rebarSet = parameters.Reinforcement.GetBars(isTop ? 1 : -1, xDirection);

            // For the NONE option the max-spacing result is null, so only the minimum check has
            // content.
            return CheckUnityComparer.Worst(MinSpacingLimit(rebarSet), MaxSpacingLimit(thickness, rebarSet.Spacing, parameters.SpacingCheckOption));
        }

        private static CheckUnity MinSpacingLimit(SlabRebarSet barSet)
        {
            // The clear-spacing minimum plus one bar diameter gives a centre-to-centre limit that
            // is comparable with Spacing.
            var minSpacing = CSA2014Spec.MinimumParallelBarSpacing(barSet.Size) + barSet.Diameter;
            // A passing spacing yields a zero unity with no details.
            if (barSet.Spacing >= minSpacing) { return new CheckUnity(0, "CSA Annex A Clause 6.6.5.2"); }
            return new CheckUnity(minSpacing, barSet.Spacing, ETUnit.UNITLESS_UNIT, "CSA Annex A Clause 6.6.5.2")
                .WithDetail("s", barSet.Spacing, ETUnit.LENGTH_SMALL_UNIT)
                .WithDetail("s,min", minSpacing, ETUnit.LENGTH_SMALL_UNIT);
        }

        // PI:: CSA2014Slab.cs/MaxSpacingLimit(paraVer2.8cpp)
        private static CheckUnity MaxSpacingLimit(double thickness, double spacing, SpacingCheckOption spacingCheck)
        {
            double maxSpacing;
            string reference;
            switch (spacingCheck)
            {
                case SpacingCheckOption.ONEWAYSLAB:
                    // All three options use min(3t, 500 mm) and differ only in the clause
                    // reference; for example, t = 6 in gives 18 in, below 500 mm.
                    maxSpacing = Min(3 * thickness, MetricUtility.ToInches(500));
                    reference = "7.4.1.2";
                    break;
                case SpacingCheckOption.WALL:
                    maxSpacing = Min(3 * thickness, MetricUtility.ToInches(500));
                    reference = "14.1.8.4";
                    break;
                case SpacingCheckOption.TWOWAYSLAB:
                    maxSpacing = Min(3 * thickness, MetricUtility.ToInches(500));
                    reference = "13.10.4";
                    break;
                // Null means no maximum spacing check is made.
                case SpacingCheckOption.NONE: return null;
                default: throw new IXRARIXException("Unrecognized SpacingCheckOption in MaxSpacingLimit, did you add a new spacing option?");
            }

            if (spacing <= maxSpacing) { return new CheckUnity(0, reference); }
            return new CheckUnity(spacing, maxSpacing, ETUnit.UNITLESS_UNIT, reference)
                .WithDetail("s", spacing, ETUnit.LENGTH_SMALL_UNIT)
                .WithDetail("s,max", maxSpacing, ETUnit.LENGTH_SMALL_UNIT);
        }


        #endregion

        #region Punching Shear
        // R:: CSA2014Slab::PhiVnPunchingInner
        public SpecCapacity PhiVnPunchingInner(TwoWayShearInput input, TwoWayShearSlab slab, bool isHighSeismic, bool neglectSizeEffect, double Vu)
        {
            if (input.Reinforcement == null)
            {
                // Without reinforcement, the reported Vc detail is the factored capacity divided
                // by ϕc.
                return PhiVcPunching_NoReinforcement(input, slab, input.bo).Map(vc =>
                    vc.WithDetail("bo", ETUnit.LENGTH_SMALL_UNIT, input.bo).WithDetail("Vc (" + vc.Reference + ")", ETUnit.FORCE_UNIT, vc.Capacity / BetaPhiC));
            }

            // A detailing violation is returned as the error capacity before any strength is
            // combined.
            var stressReq = VsDetailing(input, slab, Vu);
            if (stressReq != null) { return stressReq; }

            var vc = PhiVcPunching_WithReinforcement(slab, input.Reinforcement.AreHeadedStuds, input.bo, true);
            var vs = PhiVsPunching(input.Reinforcement, slab.d);
            // Vc's error takes precedence over Vs's when both fail.
            if (vc.Error != null) { return vc; }
            if (vs.Error != null) { return vs; }

            // Controlling picks the governing result between the summed ϕVc+ϕVs and the reinforced
            // limit from ReinforcedLimit.
            return SpecCapacityComparer.Controlling(
                new SpecCapacity(vc.Capacity + vs.Capacity, ETUnit.FORCE_UNIT, "13.3.7.3")
                    .WithDetail("Vs (" + vs.Reference + ")", ETUnit.FORCE_UNIT, vs.Capacity / BetaPhiS)
                    .WithDetails(vs.Details)
                    .WithDetail("VcInner (" + vc.Reference + ")", ETUnit.FORCE_UNIT, vc.Capacity / BetaPhiC)
                    .WithDetails(vc.Details),
                ReinforcedLimit(slab, input.bo, input.Reinforcement.AreHeadedStuds));
        }

        // R:: CSA2014Slab::PhiVnPunchingOuter
        public SpecCapacity PhiVnPunchingOuter(PunchingReinforcement reinf, TwoWayShearSlab slab, double b0, bool isHighSeismic, bool neglectSizeEffect, double Vu)
        {
            // Reinforcement ending closer than 2d to the outer perimeter returns an error instead
            // of a capacity.
            var barExtension = CheckBarExtension(slab, reinf);
            if (barExtension != null) { return barExtension; }

            // The outer perimeter always uses the non-stud coefficient (0.19) and clause, whatever
            // the reinforcement type.
            return PhiVcPunching_WithReinforcement(slab, false, b0, false).Map(sc =>
                    sc.WithDetail("boOuter", ETUnit.LENGTH_SMALL_UNIT, b0)
                      .WithDetail("VcOuter (" + sc.Reference + ")", ETUnit.FORCE_UNIT, sc.Capacity / BetaPhiC));
        }

        // R:: CSA2014Slab::PhiVcPunching_NoReinforcement
        private SpecCapacity PhiVcPunching_NoReinforcement(TwoWayShearInput input, TwoWayShearSlab slab, double bo)
        {
            var dMm = MetricUtility.ToMM(slab.d);
            var boMm = MetricUtility.ToMM(bo);
            // αs is 4 for interior, 3 for edge and 2 for corner locations; any other location
            // throws.
            var alpha = input.InnerClassification.Map(c => c is PunchingLocation.Interior ? 4 :
                c is PunchingLocation.Edge ? 3 : c is PunchingLocation.Corner ? 2 :
                throw new IXRARIXException("Added a new PunchingLocation in AlphaS?"));
            var lam = CSA2014Spec.Lambda(slab.Concrete);
            var sqrtFc = Sqrt(MetricUtility.ToMPa(slab.Concrete.Fc));
            var fcRatio = Min(sqrtFc, 8);
            // The size-effect factor applies only above d = 300 mm; for example, d = 400 mm gives
            // 1300/1400 ≈ 0.929.
            var beta = (dMm > 300) ? (1300) / (1000 + dMm) : 1;
            var value = lam * fcRatio * boMm * dMm * beta;

            // The three clause equations share the λ·√f'c·bo·d·size-effect base; each is factored
            // by ϕc and converted from N to kips, and Controlling selects the governing one.
            return SpecCapacityComparer.Controlling(new SpecCapacity[] {
                      new SpecCapacity(BetaPhiC * MetricUtility.ToKips((1 + 2 / input.beta) * 0.19 * value), ETUnit.FORCE_UNIT, "13.3.4.1a"),
                      new SpecCapacity(BetaPhiC * MetricUtility.ToKips((alpha * dMm / boMm + 0.19) * value), ETUnit.FORCE_UNIT, "13.3.4.1b"),
                      new SpecCapacity(BetaPhiC * MetricUtility.ToKips(0.38 * value), ETUnit.FORCE_UNIT, "13.3.4.1c") })
                      .WithDetail("ϕc", ETUnit.UNITLESS_UNIT, BetaPhiC)
                      .WithDetail("d", ETUnit.LENGTH_SMALL_UNIT, slab.d)
                      .WithDetail("β", ETUnit.UNITLESS_UNIT, input.beta)
                      .WithDetail("αs" + " (" + input.InnerClassification.GetNiceName() + ")", ETUnit.UNITLESS_UNIT, alpha)
                      .MapIf(!DoubleUtility.Equals(lam, 1), sc => sc.WithDetail("λ", ETUnit.UNITLESS_UNIT, lam))
                      .MapIf(sqrtFc > 8, sc => sc.WithDetail(new TextDetail("Concrete compressive stress limited by section 13.3.4.2")));
        }

        // R:: CSA2014Slab::PhiVcPunching_WithReinforcement
        private SpecCapacity PhiVcPunching_WithReinforcement(TwoWayShearSlab slab, bool headedStud, double b0, bool inner)
        {
            // Headed studs use 0.28, other reinforcement 0.19.
            return PhiVcPunch(slab, b0, (headedStud ? 0.28 : 0.19), (headedStud ? "13.3.8.3" : "13.3.9.3"), inner);
        }

        // R:: CSA2014Slab::ReinforcedLimit
        private SpecCapacity ReinforcedLimit(TwoWayShearSlab slab, double b0, bool headedStud)
        {
            // The upper limit uses 0.75 for studs and 0.55 otherwise, always on the inner
            // perimeter.
            return PhiVcPunch(slab, b0, (headedStud ? 0.75 : 0.55), (headedStud ? "13.3.8.2" : "13.3.9.2"), true);
        }

        // R:: CSA2014Slab::PhiVcPunch
        private SpecCapacity PhiVcPunch(TwoWayShearSlab slab, double b0, double f, string cref, bool inner)
        {
            var lam = CSA2014Spec.Lambda(slab.Concrete);
            var sqrtFc = Sqrt(MetricUtility.ToMPa(slab.Concrete.Fc));
            // The stress f·λ·√f'c is computed in MPa and converted to ksi before multiplying by
            // d·b0 in inches; unlike the unreinforced path, √f'c is not capped here.
            var vc = MetricUtility.ToKSI(f * lam * sqrtFc) * slab.d * b0;

            return new SpecCapacity(BetaPhiC * vc, ETUnit.FORCE_UNIT, cref)
                  .WithDetail("ϕc", ETUnit.UNITLESS_UNIT, BetaPhiC)
                  .WithDetail("d", ETUnit.LENGTH_SMALL_UNIT, slab.d)
                  .WithDetail("bo" + (inner ? "Inner" : "Outer"), ETUnit.LENGTH_SMALL_UNIT, b0)
                  .MapIf(!DoubleUtility.Equals(lam, 1), sc => sc.WithDetail("λ", ETUnit.UNITLESS_UNIT, lam));
        }

        // R:: CSA2014Slab::PhiVsPunching
        private SpecCapacity PhiVsPunching(PunchingReinforcement reinf, double d)
        {
            // Av/s is the shear reinforcement area per unit length around the perimeter.
            var perimeter = reinf.Av / reinf.Spacing;

            // Vs = ϕs·(Av/s)·fyt·d, with the clause chosen by reinforcement type.
            return new SpecCapacity(BetaPhiS * perimeter * reinf.Fyt * d, ETUnit.FORCE_UNIT,
                    reinf.AreHeadedStuds ? "13.3.8.5" : "13.3.9.4")
                .WithDetail("ϕs", ETUnit.UNITLESS_UNIT, BetaPhiS)
                .WithDetail("Av/s", ETUnit.LENGTH_SMALL_UNIT, perimeter)
                .WithDetail("d", ETUnit.LENGTH_SMALL_UNIT, d);
        }

        // R:: CSA2014Slab::CheckBarExtension
        private SpecCapacity CheckBarExtension(TwoWayShearSlab slab, PunchingReinforcement reinf)
        {
            // Null means the offset of at least 2d is satisfied.
            return (reinf.OffsetDistance >= (2 * slab.d)) ? null :
                new SpecCapacity("Shear reinforcement must be extended to meet code limits.", ETUnit.FORCE_UNIT, "13.3.7.4")
                    .WithDetail("Reif. Offset", ETUnit.LENGTH_SMALL_UNIT, reinf.OffsetDistance)
                    .WithDetail("d", ETUnit.LENGTH_SMALL_UNIT, slab.d);
        }

        // R:: CSA2014Slab::VsDetailing
        private SpecCapacity VsDetailing(TwoWayShearInput input, TwoWayShearSlab slab, double Vu)
        {
            return input.Reinforcement.AreHeadedStuds ?
                VsDetailingShearStuds(input, slab, Vu) :
                VsDetailingStirrups(input, slab);
        }

        // R:: CSA2014SlabSpec::VsDetailingShearStuds 
        private SpecCapacity VsDetailingShearStuds(TwoWayShearInput input, TwoWayShearSlab slab, double Vu)
        {
            var dMm = MetricUtility.ToMM(slab.d);
            var boMm = MetricUtility.ToMM(input.bo);
            var lam = CSA2014Spec.Lambda(slab.Concrete);
            var sqrtFc = Sqrt(MetricUtility.ToMPa(slab.Concrete.Fc));
            // This is a threshold force in N, using 0.56·λ·ϕc·√f'c·bo·d in MPa and mm.
            var value = 0.56 * lam * BetaPhiC * sqrtFc * boMm * dMm;
            // When Vu exceeds the threshold in kips, the stud spacing limit tightens from 0.75d to
            // 0.5d.
            var (maxSpc, name) = Vu > MetricUtility.ToKips(value) ? (0.5 * slab.d, "0.5*d") : (0.75 * slab.d, "0.75*d");

            // Null signals that spacing is acceptable, and the caller then computes strength.
            if (input.Reinforcement.Spacing <= maxSpc) { return null; }

            return new SpecCapacity("The spacing between studs (" +
                    Unit.ShowWithUnit(input.Reinforcement.Spacing, ETUnit.LENGTH_SMALL_UNIT) +
                    ") exceeds the max allowed distance of " + name + " = " +
                    Unit.ShowWithUnit(maxSpc, ETUnit.LENGTH_SMALL_UNIT),
                ETUnit.FORCE_UNIT, "13.3.8.6");
        }

        // R:: CSA2014SlabSpec::VsDetailingStirrups
        private static SpecCapacity VsDetailingStirrups(TwoWayShearInput input, TwoWayShearSlab slab)
        {
            // The thickness and spacing checks each give null when satisfied, and Controlling
            // returns the governing error among them, if any.
            return SpecCapacityComparer.Controlling(MetricUtility.ToMM(slab.SlabThickness) < 300 ? new SpecCapacity("The overall slab thickness must be at least " +
                    Unit.ShowWithUnit(MetricUtility.ToInches(300), ETUnit.LENGTH_SMALL_UNIT) + " to use stirrup reinforcement.",
                    ETUnit.FORCE_UNIT, "13.3.9.1") : null, input.Reinforcement.Spacing <= 0.5 * slab.d ? null :
                new SpecCapacity("The spacing between stirrups (" +
                    Unit.ShowWithUnit(input.Reinforcement.Spacing, ETUnit.LENGTH_SMALL_UNIT) +
                    ") exceeds the max allowed distance of d/2 = " +
                    Unit.ShowWithUnit(0.5 * slab.d, ETUnit.LENGTH_SMALL_UNIT),
                ETUnit.FORCE_UNIT, "13.3.9.5"));
        }

        #endregion
    }

}
