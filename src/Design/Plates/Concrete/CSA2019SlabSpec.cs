/*
 * Runs slab and wall design checks with CSA 2019 clause references: flexure, one-way shear,
 * minimum steel, bar spacing and punching shear. Values arrive in inches, kips and ksi and are
 * converted to mm, N and MPa wherever a formula is metric, then converted back. Each check returns
 * a CheckUnity (demand against capacity) or a SpecCapacity carrying details for display. A
 * SpecCapacity built from a message instead of a number marks a failed precondition, and the
 * punching methods return it before any capacity is combined. The flexure helpers build on each
 * other: FlexuralSteelStrain feeds PhiMn, and PhiMn is the capacity callback that AsMax and
 * AsPerUnitLength_Required search with.
 */
using IXRARIX.Core.Utility;
using IXRARIX.Design.Members.Concrete;
using IXRARIX.Design.Results;
using IXRARIX.Core.Units;
using IXRARIX.Core.Units.Support;
using System;

namespace IXRARIX.Design.Plates.Concrete
{

    /// <summary>
    /// Stateless singleton: every method works only from its arguments, so the shared instance
    /// needs no synchronisation beyond the Lazy.
    /// </summary>
    public sealed class CSA2019SlabSpec : IConcreteSlabSpec
    {
        // Lazy holds the single instance—initialized on first access in a thread-safe way.
        private static readonly Lazy<CSA2019SlabSpec> lazy = new Lazy<CSA2019SlabSpec>(() => new CSA2019SlabSpec());

        /// <summary>
        /// Static accessor for the singleton instance.
        /// </summary>
        public static CSA2019SlabSpec Instance => lazy.Value;

        /// <summary>
        /// Private so that Instance is the only way to obtain the spec.
        /// </summary>
        private CSA2019SlabSpec() { }

        //---------------------------FLEXURE--------------------//
        public (CheckUnity, FlexureDetails) CheckFlexure(double mu, bool xDirection, double thickness,
            IXRARIX.Data.Materials.Concrete concrete, ConcreteSlabParameters parameters,
            bool containsSeismic, Func<IXRARIX.Core.Utility.Return<double>> getGamma)
        {
            Debugging.AssertCondition(thickness > 0, "Thickness sent to CheckFlexure must be positive");
            Debugging.AssertObject(concrete, "concrete material sent to CheckFlexure cannot be null");
            Debugging.AssertObject(parameters, "parameters sent to CheckFlexure cannot be null");

            // The sign of the first argument picks the bar set (MinSteelUnity passes +1 for top
            // and -1 for bottom), and AreaPerInch is steel area per unit of slab width.
            double aOfS = parameters.Reinforcement.GetBars(mu, xDirection).AreaPerInch;
            double d = parameters.Reinforcement.GetD(mu, xDirection, thickness);

            // PhiMn already includes ϕs = 0.85, which is why the CheckUnity below uses a factor of
            // 1.0.
            var capacity = PhiMn(aOfS, d, concrete.Fc, parameters.Reinforcement.Fy);
            double? asReqd = AsPerUnitLength_Required(mu, d, concrete.Fc, parameters.Reinforcement.Fy);

            // The As,reqd detail is only attached under asReqd.HasValue, which is what makes the
            // null-forgiving access valid.
            var closest = new CheckUnity(mu, 1.0, capacity).MapIf(asReqd.HasValue, u => u.WithDetail(new LinearAreaDetail("As,reqd", asReqd!.Value)));
            // ϕs is read back from the capacity's details and falls back to 0 when PhiMn returned
            // its below-yield error capacity, which has no such detail.
            var asCase = new FlexureDetails(mu >= 0, xDirection, capacity.TryGetDetailValue("ϕs") ?? 0, d, asReqd, aOfS);
            return (closest, asCase);
        }

        /// <summary>
        /// Factored moment resistance per unit width: steel strain, then neutral axis c by strain
        /// compatibility, then block depth a = β1·c, then Mr = 0.85·As·Fyr·(d − a/2). Example: As =
        /// 0.02 in²/in, Fyr = 60 ksi, d = 6 in, a = 0.5 in gives 0.85·0.02·60·5.75 ≈ 5.87
        /// kip·in/in.
        /// </summary>
        private static SpecCapacity PhiMn(double areaOfSteel, double d, double fc, double fy)
        {
            Debugging.AssertCondition(d > 0, "d <= 0.0 in PhiMn");

            // Fyr is the Fy used in design, and when Fail is set it is shown as an extra Fy detail
            // so the reduced value is visible.
            var (Fyr, Fail) = CSA2019Spec.DesignFy(fy);
            double? es = FlexuralSteelStrain(areaOfSteel, d, fc, fy);

            // A null strain means the steel does not yield, so a message capacity is returned
            // instead of a number.
            if (es is null)
                return new SpecCapacity("Reinforcement strain is less than yield.", ETUnit.LINEAR_MOMENT_UNIT, "10.5.2");

            // Linear strain profile from the concrete strain limit at the top to es at the steel.
            // If es equals the limit, c = d/2.
            double c = d * CSA2019Spec.Instance.ConcreteStrainLimit / (es.Value + CSA2019Spec.Instance.ConcreteStrainLimit);
            double a = CSA2019Spec.Beta1(fc) * c;

            return new SpecCapacity(0.85 * areaOfSteel * Fyr * (d - a / 2), ETUnit.LINEAR_MOMENT_UNIT, "10.1")
                .WithDetail("ϕs", ETUnit.UNITLESS_UNIT, 0.85).WithDetail("d", ETUnit.LENGTH_SMALL_UNIT, d)
                .WithDetail(new LinearAreaDetail("As Prov.", areaOfSteel)).MapIf(Fail, sc => sc.WithDetail("Fy", ETUnit.STRESS_UNIT, Fyr));
        }

        // Given d and As, calculate the steel strain
        // return null if steel below yield, else the strain
        private static double? FlexuralSteelStrain(double areaOfSteel, double d, double fc, double fy)
        {
            // Fail is not needed here because only the strain is returned.
            var (Fyr, _) = CSA2019Spec.DesignFy(fy);
            // Width 1 makes the result per unit width, the tension force carries ϕs = 0.85, and
            // α1·0.65 is the factored concrete block stress factor. The lambda is the strain
            // acceptance test handed to the utility, comparing the two CDRatio results.
            return ConcreteSlabUtility.FlexuralSteelStrain(d, 1, areaOfSteel, 0.85 * areaOfSteel * Fyr, CSA2019Spec.Beta1(fc), fc,
                CSA2019Spec.Instance.ConcreteStrainLimit, CSA2019Spec.Alpha1(fc) * .65,
                es => CSA2019Spec.Instance.CDRatio(es, Fyr) is (var mu, var lambda) && mu <= lambda * 1.0001); // Slight tolerance to keep rho max consistency
        }

        /// <summary>Return as/inch</summary>
        public double? AsPerUnitLength_Required(double mu, double d, double fc, double fy)
        {
            // Fyr goes to the utility, while the capacity callback gets the raw fy because PhiMn
            // applies DesignFy itself, so the reduction is not applied twice.
            var (Fyr, Fail) = CSA2019Spec.DesignFy(fy);
            // AsMax bounds the search and PhiMn supplies the capacity of each trial area. A null
            // result is passed straight through, and CheckFlexure then omits As,reqd.
            double? asReqd = ConcreteUtility.AsPerUnitLengthRequired(mu, d, fc, Fyr,
                AsMax(fy, fc, d), steel => PhiMn(steel, d, fc, fy).Capacity);
            return asReqd;
        }

        /// <summary>Return tensile steel area per inch for maximum allowed</summary>
        public static double AsMax(double fy, double fc, double d)
        {
            // The first callback is the strain margin above the minimum strain. A double? minus a
            // double stays nullable, so a non-yielding trial (null strain) turns into −1.0 through
            // ??, which counts as failing like any negative margin.
            return ConcreteUtility.CalcAsMax(
                steel => FlexuralSteelStrain(steel, d, fc, fy) - CSA2019Spec.Instance.MinStrain(fy) ?? -1.0,
                steel => PhiMn(steel, d, fc, fy).Capacity);
        }

        //------------------------SHEAR------------------------------//
        public CheckUnity CheckFlexuralShear(double vu, double mu, bool isXDirection, double thickness, IXRARIX.Data.Materials.Concrete concrete, ConcreteSlabParameters parameters)
        {
            Debugging.AssertObject(concrete, "concrete material sent to CheckFlexuralShear cannot be null");

            // The sign of mu selects the effective depth, as in CheckFlexure.
            double d = parameters.Reinforcement.GetD(mu, isXDirection, thickness);
            double fy = parameters.Reinforcement.Fy;
            // ϕc = 0.65 is applied through the CheckUnity factor here, unlike flexure, where ϕ is
            // built into the capacity.
            return new CheckUnity(vu, 0.65, Vc(concrete, fy, thickness, d));
        }

        /// <summary>
        /// Unfactored one-way shear resistance per unit width, with β either fixed or from the
        /// simplified method.
        /// </summary>
        private static SpecCapacity Vc(IXRARIX.Data.Materials.Concrete concrete, double fy, double t, double d)
        {
            double lam = CSA2019Spec.Lambda(concrete);

            // Slabs no thicker than 356 mm (compared in inches) use the fixed β = 0.21 and skip
            // the simplified-method limits.
            bool special = t <= MetricUtility.ToInches(356);
            var (Fyr, Fail) = CSA2019Spec.DesignFy(fy);
            // Axial force is passed as 0, so only the Fy and f'c limits can fail.
            bool simplified = WithinSimplifiedMethodLimits(Fyr, concrete.Fc, 0.0);
            // An error is returned only when the slab is thick and the material limits are also
            // exceeded.
            if (!special && !simplified)
                return new SpecCapacity("Limits exceeded for calculating β using the Simplified Method.", ETUnit.LINEAR_FORCE_UNIT, "11.3.6");

            // √f'c is capped at 8 MPa, so any f'c above 64 MPa counts as 64.
            double rootFc = Math.Min(Math.Sqrt(MetricUtility.ToMPa(concrete.Fc)), 8.0);
            double dv = CSA2019Spec.EffectiveShearDepth(t, d);
            // dv goes to mm because both the β formula and the resistance formula are metric.
            double dv_mm = MetricUtility.ToMM(dv);
            // Example: dv = 500 mm gives β = 230/1500 ≈ 0.153. β is then floored at 0.05.
            var (beta, type) = (special ? (0.21, "Special") : (230 / (1000.0 + dv_mm), "Simple")).Map(b => (Math.Max(b.Item1, 0.05), b.Item2));
            // λ·β·√f'c·dv in MPa·mm gives N per mm of width. Example: 1.0·0.153·√30·500 ≈ 420
            // N/mm, then converted to kip/in.
            return new SpecCapacity(MetricUtility.ToKipPerInch(lam * beta * rootFc * dv_mm),
                ETUnit.LINEAR_FORCE_UNIT, "11.3.4")
                .WithDetail("dv", ETUnit.LENGTH_SMALL_UNIT, dv).WithDetail($"β ({type})", ETUnit.UNITLESS_UNIT, beta)
                .MapIf(Fail, sc => sc.WithDetail("Fy", ETUnit.STRESS_UNIT, Fyr));
        }

        //--------------Reinforcement Checks------------//
        /// <summary>Return demand capacity of T1 Steel area per inch width for rho, or null if no spec for this</summary>
        /// <param name="isTop">true if T1 is the top (else bottom) steel</param>
        /// <param name="xDirection">primary direction</param>
        public CheckUnity CheckMinimumSteel(bool isTop, bool xDirection, double thickness, ConcreteSlabParameters parameters)
        {
            Debugging.AssertCondition(thickness > 0, "Thickness sent to CheckMinimumSteel must be positive");
            Debugging.AssertObject(parameters, "parameters sent to CheckMinimumSteel cannot be null");

            // MinimumSteelOption.None produces a zero-demand check, and any option not listed
            // throws.
            return parameters.MinimumSteelOption switch
            {
                MinimumSteelOption.SlabST => CheckMinimumSteelSlab(isTop, xDirection, thickness, parameters),
                MinimumSteelOption.Wall => CheckMinimumSteelWall(isTop, xDirection, thickness, parameters),
                MinimumSteelOption.UserSpecifiedRatio => CheckMinimumSteelUser(isTop, xDirection, thickness, parameters),
                MinimumSteelOption.None => MinSteelUnity(0.0, 0.0, isTop, xDirection, parameters.Reinforcement, "Minimum Steel (none)"),
                _ => throw new IXRARIXException("Unknown minimum steel option"),
            };
        }

        private static CheckUnity CheckMinimumSteelSlab(bool isTop, bool xDirection, double thickness, ConcreteSlabParameters parameters)
        {
            // ρ applies to the gross section; SplitMinSteel's face share times thickness gives
            // area per unit width. Example: t = 8 in with the full 0.002 gives 0.016 in²/in.
            double rho = 0.002;
            double asMin = ConcreteSlabUtility.SplitMinSteel(isTop, rho, parameters) * thickness;
            return MinSteelUnity(rho, asMin, isTop, xDirection, parameters.Reinforcement, "7.8.1");
        }

        private static CheckUnity CheckMinimumSteelWall(bool isTop, bool xDirection, double thickness, ConcreteSlabParameters parameters)
        {
            // When the checked direction is not the vertical one, the bars are horizontal and need
            // 0.002; vertical bars need 0.0015.
            var (rho, spec) = parameters.IsXVerticalDirection != xDirection
                    ? (0.002, "14.1.8.6") : (0.0015, "14.1.8.5");
            double asMin = ConcreteSlabUtility.SplitMinSteel(isTop, rho, parameters) * thickness;
            var result = MinSteelUnity(rho, asMin, isTop, xDirection, parameters.Reinforcement, spec);
            return result.MapIf(thickness > MetricUtility.ToInches(210), u => u.WithWarning("14.1.8.3 must be checked by user."));
        }

        private static CheckUnity CheckMinimumSteelUser(bool isTop, bool xDirection, double thickness, ConcreteSlabParameters parameters)
        {
            // The user-entered ratio for the checked direction replaces the fixed ρ but is split
            // and scaled the same way.
            return (xDirection ? parameters.XDirectionRhoMin : parameters.YDirectionRhoMin)
                .Map(rho => MinSteelUnity(rho, ConcreteSlabUtility.SplitMinSteel(isTop, rho, parameters) * thickness, isTop, xDirection, parameters.Reinforcement, "Custom Minimum Steel"));
        }

        /// <summary>
        /// Demand is the required area per unit width and capacity is the provided area on that
        /// face. Details show the bars, ρ and, when DesignFy flags it, the reduced Fy.
        /// </summary>
        private static CheckUnity MinSteelUnity(double rho, double asReqd, bool isTop, bool xDirection, ISlabReinforcement reinforcement, string reference)
        {
            return new CheckUnity(asReqd, ConcreteSlabUtility.RebarArea(isTop, xDirection, reinforcement),
                ETUnit.LENGTH_SMALL_UNIT, reference).WithDetail(reinforcement.GetBars(isTop ? 1 : -1, xDirection).Text(true))
                .WithDetail("ρ", rho, ETUnit.UNITLESS_UNIT)
                .Map(c =>
                {
                    var (Fyr, Fail) = CSA2019Spec.DesignFy(reinforcement.Fy);
                    return c.MapIf(Fail, cu => cu.WithDetail("Fy", Fyr, ETUnit.STRESS_UNIT));
                });
        }

        public string FlexuralAsMinSpecRef => "13.10.1";
        /// <summary>Return demand capacity of Flexural AsMin, or null if no spec for this slab</summary>
        /// <param name="isTop">true if this is top steel, else bottom</param>
        public CheckUnity CheckFlexuralMinimumSteel(bool isTop, bool xDirection, double thickness, ConcreteSlabParameters parameters)
        {
            // The demand is the full 0.002·t with no SplitMinSteel share, unlike the slab
            // minimum-steel option.
            return MinSteelUnity(0.002, 0.002 * thickness, isTop, xDirection, parameters.Reinforcement, FlexuralAsMinSpecRef);
        }

        /// <summary>Return demand capacity of T1 spacing, or null if no spec for this slab</summary>
        /// <param name="isTop">true if T1 is the top (else bottom) steel</param>
        /// <param name="xDirection">primary direction</param>
        public CheckUnity CheckSpacingLimits(bool isTop, bool xDirection, double thickness, ConcreteSlabParameters parameters)
        {
            Debugging.AssertCondition(thickness > 0, "Thickness sent to CheckSpacingLimits must be positive");
            Debugging.AssertObject(parameters, "parameters sent to CheckSpacingLimits cannot be null");
            Debugging.AssertObject(parameters.Reinforcement, "ConcreteSlabParameters Reinforcement sent to CheckSpacingLimits cannot be null");

            // Both limits use the same face bars, picked by ±1 as in MinSteelUnity.
            CheckUnity minLimit = MinSpacingLimit(parameters.Reinforcement.GetBars(isTop ? 1 : -1, xDirection));
            CheckUnity maxLimit = MaxSpacingLimit(thickness, parameters.Reinforcement.GetBars(isTop ? 1 : -1, xDirection).Spacing, parameters.SpacingCheckOption);

            // MaxSpacingLimit returns null for SpacingCheckOption.NONE, so Worst gets a null
            // second argument in that case.
            return CheckUnityComparer.Worst(minLimit, maxLimit);
        }

        // Return the min spacing check
        private static CheckUnity MinSpacingLimit(SlabRebarSet barSet)
        {
            // Centre-to-centre minimum: minimum clear spacing for the bar size plus one bar
            // diameter.
            double sMin = CSA2019Spec.MinimumParallelBarSpacing(barSet.Size) + barSet.Diameter;
            // A pass returns a zero-demand check. A fail sets demand to sMin over capacity s.
            // Example: sMin = 2.0 in and s = 1.8 in gives about 1.11.
            if (barSet.Spacing >= sMin)
                return new CheckUnity(0.0, "Annex A Clause 6.6.5.2");
            else return new CheckUnity(sMin, barSet.Spacing, ETUnit.UNITLESS_UNIT, "Annex A Clause 6.6.5.2")
                    .WithDetail("s", barSet.Spacing, ETUnit.LENGTH_SMALL_UNIT).WithDetail("s,min", sMin, ETUnit.LENGTH_SMALL_UNIT);
        }

        // Return the max spacing check
        private static CheckUnity MaxSpacingLimit(double thickness, double spacing,
            SpacingCheckOption spacingCheck)
        {
            // Returns null, not a passing check, when spacing checks are off.
            if (spacingCheck == SpacingCheckOption.NONE)
                return null;

            // All three options use the same limit, min(3t, 500 mm), and differ only in the
            // clause. Example: t = 6 in gives 18 in, since 500 mm ≈ 19.7 in.
            var len = (spacingCheck switch
            {
                SpacingCheckOption.ONEWAYSLAB => ("7.4.1.2", Math.Min(3 * thickness, MetricUtility.ToInches(500))),
                SpacingCheckOption.WALL => ("14.1.8.4", Math.Min(3 * thickness, MetricUtility.ToInches(500))),
                SpacingCheckOption.TWOWAYSLAB => ("13.10.4", Math.Min(3 * thickness, MetricUtility.ToInches(500))),
                _ => throw new ArgumentOutOfRangeException(nameof(spacingCheck), spacingCheck, null)
            });

            var sc = new SpecCapacity(len.Item2, ETUnit.UNITLESS_UNIT, len.Item1);
            var limit = new CheckUnity(spacing, 1.0, sc).WithDetail("s", spacing, ETUnit.LENGTH_SMALL_UNIT)
                .WithDetail("s,max", sc.Capacity, ETUnit.LENGTH_SMALL_UNIT);
            // Only a violation keeps its ratio and details. A pass becomes a zero-demand check
            // under the same clause.
            return limit.Ratio > 1.0 ?  limit : new CheckUnity(0.0, limit.SpecReference);
        }

        //---------------------Precheck--------------------//
        internal static bool WithinSimplifiedMethodLimits(double steelFy, double concFc, double axialForce)
            => steelFy <= MetricUtility.ToKSI(414)
               && concFc <= MetricUtility.ToKSI(63)
               && axialForce <= 0.001;

        //---------------------PUNCHING SHEAR--------------------//
        public SpecCapacity PhiVnPunchingInner(TwoWayShearInput input, TwoWayShearSlab slab, bool isHighSeismic, bool neglectSizeEffect, double Vu)
        {
            // Without shear reinforcement only concrete resists, on the inner perimeter. The Vc
            // detail divides out ϕc to show the unfactored value.
            if (input.Reinforcement is null)
                return PhiVcPunching_NoReinforcement(input, slab, input.bo).Map(vc => vc.WithDetail("bo", ETUnit.LENGTH_SMALL_UNIT, input.bo)
                    .WithDetail($"Vc ({vc.Reference})", ETUnit.FORCE_UNIT, vc.Capacity / 0.65));

            // Detailing errors are returned before any capacity is worked out. Vu only matters for
            // headed studs.
            var vsDetailing = VsDetailing(input, slab, Vu);
            if (vsDetailing != null)
                return vsDetailing;

            var vcInner = PhiVcPunching_WithReinforcement(slab, input.Reinforcement.AreHeadedStuds, input.bo, true);
            var vs = PhiVsPunching(input.Reinforcement, slab.d);
            // Both parts are computed first, then a concrete error is reported ahead of a steel
            // error.
            if (vcInner.Error != null)
                return vcInner;
            if (vs.Error != null)
                return vs;

            // Concrete plus steel resistance is weighed against the ReinforcedLimit cap through
            // Controlling. The Vs and Vc details divide out ϕ to show unfactored values.
            return SpecCapacityComparer.Controlling(new SpecCapacity(vcInner.Capacity + vs.Capacity, ETUnit.FORCE_UNIT, "13.3.7.3")
                .WithDetail($"Vs ({vs.Reference})", ETUnit.FORCE_UNIT, vs.Capacity / 0.85).WithDetails(vs.Details)
                .WithDetail($"VcInner ({vcInner.Reference})", ETUnit.FORCE_UNIT, vcInner.Capacity / 0.65).WithDetails(vcInner.Details),
                ReinforcedLimit(slab, input.bo, input.Reinforcement.AreHeadedStuds));
        }

        /// <summary>
        /// Checks the outer perimeter beyond the shear reinforcement. isHighSeismic,
        /// neglectSizeEffect and Vu are not read here.
        /// </summary>
        public SpecCapacity PhiVnPunchingOuter(PunchingReinforcement reinf, TwoWayShearSlab slab, double b0, bool isHighSeismic, bool neglectSizeEffect, double Vu)
        {
            // No detailing check for VcOuter
            var checkBarExt = CheckBarExtension(slab, reinf);
            // Reinforcement that ends too close to the column returns an error before the outer
            // capacity is computed.
            if (checkBarExt != null)
                return checkBarExt;
            // Outer shear
            return PhiVcPunching_WithReinforcement(slab, false, b0, false)
                .Map(sc => sc.WithDetail("boOuter", ETUnit.LENGTH_SMALL_UNIT, b0).WithDetail($"VcOuter ({sc.Reference})", ETUnit.FORCE_UNIT, sc.Capacity / 0.65));
        }

        // Code section 13.3.4.1
        private static SpecCapacity PhiVcPunching_NoReinforcement(TwoWayShearInput input, TwoWayShearSlab slab, double bo)
        {
            double lam = CSA2019Spec.Lambda(slab.Concrete);
            double d = MetricUtility.ToMM(slab.d);
            double bO = MetricUtility.ToMM(bo);

            // The location factor is 4 for interior, 3 for edge and 2 for corner columns. Any
            // other location throws.
            double alphaS = input.InnerClassification switch
            {
                PunchingLocation.Interior => 4,
                PunchingLocation.Edge => 3,
                PunchingLocation.Corner => 2,
                _ => throw new IXRARIXException("Added a new PunchingLocation in AlphaS?"),
            };

            double rootFc = Math.Sqrt(MetricUtility.ToMPa(slab.Concrete.Fc));
            double rootFcLimit = Math.Min(rootFc, 8);
            // Size-effect factor only for d above 300 mm. Example: d = 400 mm gives 1300/1400 ≈
            // 0.929.
            double kCsizeEffect = d > 300 ? 1300 / (1000 + d) : 1.0;
            // Common term λ·√f'c·bo·d·k in N, shared by the three equations.
            double nT1 = lam * rootFcLimit * bO * d * kCsizeEffect;

            // Each of the three clause equations is factored by ϕc = 0.65 and converted from N to
            // kips, and Controlling picks the governing one. Details show ϕc, d, β and αs, plus λ
            // when it is not 1 and a note when √f'c was capped.
            return SpecCapacityComparer.Controlling(new[]
            {
                new SpecCapacity(0.65 * MetricUtility.ToKips((1 + 2 / input.beta) * 0.19 * nT1), ETUnit.FORCE_UNIT, "13.3.4.1a"),
                new SpecCapacity(0.65 * MetricUtility.ToKips((alphaS * d / bO + 0.19) * nT1), ETUnit.FORCE_UNIT, "13.3.4.1b"),
                new SpecCapacity(0.65 * MetricUtility.ToKips(0.38 * nT1), ETUnit.FORCE_UNIT, "13.3.4.1c")
            }).WithDetail("ϕc", ETUnit.UNITLESS_UNIT, 0.65).WithDetail("d", ETUnit.LENGTH_SMALL_UNIT, slab.d).WithDetail("β", ETUnit.UNITLESS_UNIT, input.beta)
                .WithDetail($"αs ({input.InnerClassification.GetNiceName()})", ETUnit.UNITLESS_UNIT, alphaS)
                .MapIf(!DoubleUtility.Equals(lam, 1.0), sc => sc.WithDetail("λ", ETUnit.UNITLESS_UNIT, lam))
                .MapIf(rootFc > 8.0, sc => sc.WithDetail(new TextDetail("Concrete compressive stress limited by section 13.3.4.2")));
        }

        /// <summary>
        /// Concrete share with reinforcement present: 0.28 for headed studs, 0.19 for stirrups.
        /// </summary>
        private static SpecCapacity PhiVcPunching_WithReinforcement(TwoWayShearSlab slab, bool headedStud, double b0, bool inner)
            => PhiVcPunch(slab, b0, headedStud ? 0.28 : 0.19, headedStud ? "13.3.8.3" : "13.3.9.3", inner);

        /// <summary>
        /// Upper limit on total resistance, 0.75 for studs and 0.55 for stirrups, always labelled
        /// as the inner perimeter.
        /// </summary>
        private static SpecCapacity ReinforcedLimit(TwoWayShearSlab slab, double b0, bool headedStud)
            => PhiVcPunch(slab, b0, headedStud ? 0.75 : 0.55, headedStud ? "13.3.8.2" : "13.3.9.2", true);

        private static SpecCapacity PhiVcPunch(TwoWayShearSlab slab, double b0, double f, string cref, bool inner)
        {
            double lam = CSA2019Spec.Lambda(slab.Concrete);
            double rootFc = Math.Sqrt(MetricUtility.ToMPa(slab.Concrete.Fc));
            // f·λ·√f'c is a stress in MPa, so it is converted to ksi before multiplying by d·b0 in
            // inches, giving kips. Example: 0.28·√30 ≈ 1.53 MPa ≈ 0.222 ksi, and with d = 8 and b0
            // = 100 this is ≈ 178 kips, or ≈ 116 kips after ϕc.
            double nT1 = MetricUtility.ToKSI(f * lam * rootFc) * slab.d * b0;

            return (new SpecCapacity(0.65 * nT1, ETUnit.FORCE_UNIT, cref)).WithDetail("ϕc", ETUnit.UNITLESS_UNIT, 0.65)
                .WithDetail("d", ETUnit.LENGTH_SMALL_UNIT, slab.d).WithDetail("bo" + (inner ? "Inner" : "Outer"), ETUnit.LENGTH_SMALL_UNIT, b0)
                .MapIf(!DoubleUtility.Equals(lam, 1.0), sc => sc.WithDetail("λ", ETUnit.UNITLESS_UNIT, lam));
        }

        private static SpecCapacity PhiVsPunching(PunchingReinforcement reinf, double d)
        {
            var (Fyr, Fail) = CSA2019Spec.DesignFy(reinf.Fyt);
            double avOverSv = reinf.Av / reinf.Spacing;
            // Vs = 0.85·(Av/s)·Fyr·d. Example: Av = 0.4 in² and s = 4 in give 0.1 in, and with Fyr
            // = 60 ksi and d = 8 in this is 40.8 kips.
            return (new SpecCapacity(0.85 * avOverSv * Fyr * d, ETUnit.FORCE_UNIT, reinf.AreHeadedStuds ? "13.3.8.5" : "13.3.9.4"))
                .WithDetail("ϕs", ETUnit.UNITLESS_UNIT, 0.85).WithDetail("Av/s", ETUnit.LENGTH_SMALL_UNIT, avOverSv).WithDetail("d", ETUnit.LENGTH_SMALL_UNIT, d)
                .MapIf(Fail, sc => sc.WithDetail("Fyv", ETUnit.STRESS_UNIT, Fyr));
        }

        private static SpecCapacity CheckBarExtension(TwoWayShearSlab slab, PunchingReinforcement reinf)
        {
            // Reinforcement reaching at least 2d from the column passes with null. Anything
            // shorter returns an error.
            if (reinf.OffsetDistance >= 2 * slab.d)
                return null;
            return new SpecCapacity("Shear reinforcement must be extended to meet code limits.", ETUnit.FORCE_UNIT, "13.3.7.4")
                .WithDetail("Reif. Offset", ETUnit.LENGTH_SMALL_UNIT, reinf.OffsetDistance).WithDetail("d", ETUnit.LENGTH_SMALL_UNIT, slab.d);
        }

        //--------------Shear detailing---------//
        /// <returns>Null if no detailing issues were found</returns>
        private static SpecCapacity VsDetailing(TwoWayShearInput input, TwoWayShearSlab slab, double Vu)
        {
            // Stirrups and headed studs have separate detailing rules, and only the stud rules
            // depend on Vu.
            if (!input.Reinforcement.AreHeadedStuds)
                return VsDetailingStirrups(input, slab);
            return VsDetailingShearStuds(input, slab, Vu);
        }

        /// <returns>Null if no detailing issues were found</returns>
        private static SpecCapacity VsDetailingShearStuds(TwoWayShearInput input, TwoWayShearSlab slab, double Vu)
        {
            double d = MetricUtility.ToMM(slab.d);
            double bO = MetricUtility.ToMM(input.bo);
            double lam = CSA2019Spec.Lambda(slab.Concrete);
            double rootFc = Math.Sqrt(MetricUtility.ToMPa(slab.Concrete.Fc));
            // Threshold 0.56·λ·ϕc·√f'c·bo·d in N, compared with Vu after conversion to kips.
            double tV = 0.56 * lam * 0.65 * rootFc * bO * d;
            // Above the threshold studs must be spaced no more than 0.5d apart, otherwise 0.75d.
            var (spacingLim, spacingText) =
                Vu > MetricUtility.ToKips(tV) ? (0.5 * slab.d, "0.5*d") : (0.75 * slab.d, "0.75*d");
            return input.Reinforcement.Spacing <= spacingLim ? null : new SpecCapacity($"The spacing between studs ({Unit.ShowWithUnit(input.Reinforcement.Spacing, ETUnit.LENGTH_SMALL_UNIT)}) exceeds the max allowed distance of {spacingText} = {Unit.ShowWithUnit(spacingLim, ETUnit.LENGTH_SMALL_UNIT)}", ETUnit.FORCE_UNIT, "13.3.8.6");
        }

        /// <returns>Null if no detailing issues were found</returns>
        private static SpecCapacity VsDetailingStirrups(TwoWayShearInput input, TwoWayShearSlab slab)
        {
            // Two independent stirrup rules, each null when it passes: the slab must be at least
            // 300 mm thick, and spacing must not exceed d/2.
            return SpecCapacityComparer.Controlling(
                MetricUtility.ToMM(slab.SlabThickness) < 300 ? new SpecCapacity($"The overall slab thickness must be at least {Unit.ShowWithUnit(MetricUtility.ToInches(300), ETUnit.LENGTH_SMALL_UNIT)} to use stirrup reinforcement.", ETUnit.FORCE_UNIT, "13.3.9.1") : null,
                input.Reinforcement.Spacing <= 0.5 * slab.d ? null : new SpecCapacity($"The spacing between stirrups ({Unit.ShowWithUnit(input.Reinforcement.Spacing, ETUnit.LENGTH_SMALL_UNIT)}) exceeds the max allowed distance of d/2 = {Unit.ShowWithUnit(0.5 * slab.d, ETUnit.LENGTH_SMALL_UNIT)}", ETUnit.FORCE_UNIT, "13.3.9.5"));
        }
    }
}
