/*
 * Evaluates beam and column strength and detailing checks in the ACI 318-19 style, in kips and
 * inches. A single lazily created instance supplies shared values such as the 0.003 strain limit,
 * and static helpers read them through Instance. Beam flexure runs through steel strain, then ϕ,
 * then moment. Shear capacity adds Vc and Vs in PhiVn, and the required Vs from VsRequired drives
 * the Av/s and spacing checks. Torsion checks expect AboveTorsionThreshold to be true first.
 * Column checks reuse the same Vc and Vs primitives with geometry from ShearGeometry, and every
 * steel yield strength first passes through DesignFy.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using IXRARIX.Core.Engineering.Results;
using IXRARIX.Core.Units;
using IXRARIX.Core.Utility;
using IXRARIX.Data.Materials;
using IXRARIX.Design.Members.Concrete.Column;
using IXRARIX.Design.Results;

namespace IXRARIX.Design.Members.Concrete
{
    // MoreLinq's MaxBy, MinBy, Max and Min rather than System.Linq's
    using IXRARIX.Core.Utility;
    /// <summary>
    /// Holds no per-call state: each check rebuilds its values from the section and forces passed
    /// in, so one shared instance serves all callers.
    /// </summary>
    public sealed class ACI2019Spec : IConcreteSpec
    {
        /// <summary>
        /// Specification label for this rule set.
        /// </summary>
        public const string SpecificationName = "ACI 318-19";
        /// <summary>
        /// Steel modulus in ksi; it turns a yield stress into a yield strain, e.g. 60 / 29000 ≈
        /// 0.00207.
        /// </summary>
        public const double Es = 29000; //ksi   ACI-318-19 19.2.2.1(a)
        /// <summary>
        /// Lazy&lt;T&gt; builds the single instance on first access; with its default mode that
        /// construction is thread-safe.
        /// </summary>
        private static readonly Lazy<ACI2019Spec> lazy =
            new Lazy<ACI2019Spec>(() => new ACI2019Spec());

        /// <summary>
        /// Static methods such as PhiFlexure and IsTensionControlled read ConcreteStrainLimit
        /// through this property, so calling them also creates the instance.
        /// </summary>
        public static ACI2019Spec Instance => lazy.Value;
        /// <summary>
        /// Private constructor: Instance is the only way to get an object.
        /// </summary>
        private ACI2019Spec() { }

        /// <summary>
        /// Strain limit in concrete, used in Eqn 22.2.2.1
        /// </summary>
        public double ConcreteStrainLimit => 0.003;

        /// <summary>
        /// Chooses ϕ from the extreme tension strain eps_t compared with the yield strain eps_ty.
        /// When eps_ty &lt; eps_t &lt; eps_ty + 0.003, it interpolates linearly between the
        /// compression-controlled and tension-controlled values. For a tied member with eps_ty =
        /// 0.00207 and eps_t = 0.0036, ϕ = 0.65 + 0.25 × 0.00153 / 0.003 ≈ 0.778. At eps_t = eps_ty
        /// + 0.003 both branches give 0.90, so the result has no jump.
        /// </summary>
        public static double PhiFlexure(bool isSpiral, double eps_t, double eps_ty)
        {
            /* phi values determined from ACI 318-14 Table 9.3.2.1
             * and interpreted as
             * isSpiral  -> Spiral (1)
             * !isSpiral -> Tied (2)
             * 
             * Also, for medium tension-controlled members, must interpolate linearly between the 
             * member's critical tension-controlled state (3) and the onset of tension-controlled state (4). 
             * See ACI 318-14 Table 9.3.2.1 paragraph 2.*/

            if (IsCompressionControlled(eps_t, eps_ty)) { return isSpiral ? 0.75 : 0.65; }       //(1)(2)
            else if (IsTensionControlled(eps_t, eps_ty)) { return 0.90; }                        //(3)
            else if (!isSpiral) { return 0.65 + 0.25 * (eps_t - eps_ty) / Instance.ConcreteStrainLimit; } //(4)
            else { return 0.75 + 0.15 * (eps_t - eps_ty) / Instance.ConcreteStrainLimit; }
        }

        /// <summary>
        /// True once the strain reaches yield plus 0.003, e.g. 0.00207 + 0.003 = 0.00507 for 60 ksi
        /// steel; equality counts as tension-controlled.
        /// </summary>
        private static bool IsTensionControlled(double eps_t, double eps_ty) => eps_t >= eps_ty + Instance.ConcreteStrainLimit;
        /// <summary>
        /// Equality with yield counts as compression-controlled, so eps_t = eps_ty gives 0.65 or
        /// 0.75.
        /// </summary>
        private static bool IsCompressionControlled(double eps_t, double eps_ty) => eps_t <= eps_ty;
        
        /// <summary>
        /// 0.60 when high-seismic, otherwise 0.75. It is shared by every beam and column shear,
        /// spacing and torsion check in this class.
        /// </summary>
        public static double PhiShear(bool isHighSeismic) => isHighSeismic ? 0.60 : 0.750;

        /// <summary>
        /// Same 0.75 spiral and 0.65 tied values that PhiFlexure returns in the
        /// compression-controlled range.
        /// </summary>
        public double PhiAxial(bool isSpiral) => isSpiral ? 0.75 : 0.65;

        /// <summary>minimum center-to-center spacing of bars. </summary>
        public static double MinimumParallelBarSpacing(RebarSize barSize) => Math.Max(Diameter(barSize), 1);
        /// <summary>minimum center-to-center spacing of longitudinal bars. </summary>
        private static double MinimumLongitudinalColumnBarSpacing(RebarSize barSize) => Math.Max(1.5, 1.5 * Diameter(barSize));

        /// <summary>
        /// Stress-block factor from f'c in ksi. It drops 0.05 per ksi above 4 and never goes below
        /// 0.65. For example, 5 ksi gives 0.80, and 9 ksi would give 0.60 but is held at 0.65.
        /// </summary>
        public static double Beta1(double fc)
        {
            if (fc <= 4) { return 0.85; }
            else { return Math.Max(0.85 - 0.05 * (fc - 4), 0.65); }
        }

        /// <summary>
        /// Entry point for beam moment capacity. A section with no tension-side steel returns an
        /// error capacity, and so does reinforcement that fails the fit check. Only sections that
        /// pass both checks reach the strain-based calculation.
        /// </summary>
        public SpecCapacity PhiMn(ConcreteBeamSection section, bool isPositive)
        {
            // Rejects a null section before any member is read.
            Debugging.AssertObject(section, "section sent to PhiMn");

            // Passes +1 or -1 as a moment sign, so the section picks bottom steel for positive
            // bending and top steel for negative bending.
            double steel = section.BarArea(isPositive ? 1 : -1, true);
            if (steel.IsZero()) { return new SpecCapacity("Section is missing required bending reinforcement.", ETUnit.MOMENT_UNIT, "ACI Chapter 22"); }

            // The fit test uses MinimumParallelBarSpacing, which is the larger of the bar diameter
            // and 1 inch, along with the other two fixed arguments shown.
            bool fits = section.RebarFitsInBeam(isPositive, MinimumParallelBarSpacing, bar => 1.0, 2);
            if (!fits) { return new SpecCapacity("Reinforcement doesn't fit in cross-section", ETUnit.MOMENT_UNIT, "ACI Chapter 25"); }

            // Continues with the provided area; AsRequired and AsMax call the same private
            // overload with trial areas instead.
            return PhiMn(section, steel, isPositive);
        }

        /// <summary>
        /// Strain compatibility: it solves the neutral axis depth c from the tension strain and
        /// builds the stress block a = β1·c. The moment is ϕ·As·fy·(d − depth to the compression
        /// centroid), with fy capped at 100 ksi. Strains below the tension-controlled limit return
        /// an error instead of a number.
        /// </summary>
        private SpecCapacity PhiMn(ConcreteBeamSection section, double areaOfSteel, bool isPositive)
        {
            // distance from compressive face to centrod of reinf for Tention or Compression
            double d = CalcD(section, isPositive);

            // ksi
            var Fy = DesignFy(section.Fy, 100);
            
            // strain of farthest tension steel, aka most tension, aka smallest strain
            var epsT = FlexuralSteelStrain(section, areaOfSteel, isPositive);
            // The yield strain uses the capped design fy, so the tension-controlled limit moves
            // when fy exceeds 100 ksi.
            double epsY = Fy.designFy / Es;

            // A null strain means the helper found no equilibrium state, which is reported the
            // same as a member that is not tension-controlled.
            if (epsT == null || !IsTensionControlled(epsT.Value, epsY))
                return new SpecCapacity("Member must be tension controlled.", ETUnit.MOMENT_UNIT, "9.3.3.1");

            // The extreme compression fiber strain used in the similar-triangles step below.
            double epsU = ConcreteStrainLimit;

            // depth of NA
            double c = d * epsU / (epsT.Value + epsU);

            // Rectangular stress block base
            // (ACI 2019 Eq 22.2.2.4.2)
            double a = Beta1(section.Concrete.Fc) * c;

            // depth to the centroid of the compression zone
            double cArea = ConcreteUtility.CompressionArea(section, a, isPositive).Item2;

            // distance from NA to the compressive centroid
            // (ACI 2019 Eq 22.2.2.4.1 without alpha'fc)
            double lever = d - cArea;

            // PhiFlexure receives isSpiral = false. Past the tension-controlled guard above it can
            // only return 0.90.
            double phi = PhiFlexure(false, epsT.Value, epsY);
            // Capacity = ϕ·As·fy·lever. For example, 0.9 × 2.0 in² × 60 ksi × 18 in = 1944 kip-in.
            // The capped Fy is added as a detail only when DesignFy limited it.
            return new SpecCapacity(phi * areaOfSteel * Fy.designFy * lever, ETUnit.MOMENT_UNIT, "22.3",
                MoreLinq.Enumerate<Detail>(
                    new PhysicalDetail("ϕ", ETUnit.UNITLESS_UNIT, phi),
                    new PhysicalDetail("d", ETUnit.LENGTH_SMALL_UNIT, d),
                    new PhysicalDetail("beff", ETUnit.LENGTH_SMALL_UNIT, section.EffectiveWidth),
                    new TextDetail("Tension at: " + (isPositive ? "Bottom" : "Top")),
                    new TextDetail("Bar Set: " + ((isPositive) ? section.BottomBarText : section.TopBarText)),
                    new PhysicalDetail("As Prov.", ETUnit.AREA_SMALL_UNIT, areaOfSteel))
            ).MapIf(Fy.isLimited, sc => sc.WithDetail("Fy", ETUnit.STRESS_UNIT, Fy.designFy));
        }

        /// <summary>
        /// The bool overload: bottom = true measures d to the bottom bars. It uses the same spacing
        /// rule as the fit check, so d matches the bar layout assumed there.
        /// </summary>
        public double CalcD(ConcreteBeamSection section, bool bottom) => section.CalcD(bottom, MinimumParallelBarSpacing, bar => 1.0);
        /// <summary>
        /// Shear uses the same effective depth as flexure.
        /// </summary>
        public double ShearD(ConcreteBeamSection section, bool bottom) => CalcD(section, bottom);

        /// <summary>
        /// The moment overload picks the tension face from the sign of mu. Passing a bool selects
        /// the public overload and passing a double selects this one, so the argument type decides
        /// which face is used.
        /// </summary>
        private double CalcD(ConcreteBeamSection section, double mu) => CalcD(section, section.TensionOnBottom(mu));

        /// <summary>
        /// Column effective depth. Non-rectangular shapes, and rectangular ones without a
        /// rectangular bar pattern, use 0.8 × Depth. Otherwise it is the dimension minus cover, tie
        /// diameter and half a bar diameter. For example, weak axis, width 16, cover 1.5, #3 tie
        /// (0.375) and #8 bar (1.0): 16 − 1.5 − 0.375 − 0.5 = 13.625 in.
        /// </summary>
        private static double CalcD(ConcreteColumnShape section, bool isWeak)
        {
            // The 0.8 × Depth fallback ignores isWeak, so both axes get the same d in that case.
            if (!section.IsRectangleShape || !(section.Reinforcement is RectangularPattern)) { return 0.8 * section.Depth; }

            return (isWeak ? section.Width : section.Depth)
                    - section.Cover
                    - Rebar.RebarDiameter(section.Reinforcement.ConfinementSize)
                    - 0.5 * Rebar.RebarDiameter(section.Reinforcement.BarSize);
        }

        /// <summary>
        /// ACI318-19 Eq 22.2.2.1.
        /// </summary>
        private double? FlexuralSteelStrain(ConcreteBeamSection section, double aSteel, bool isPositive)
        {
            // Computes the strain for a trial steel area, using the tension force As·fy with fy
            // capped at 100 ksi. It also passes β1, the 0.003 limit, 0.85 and a predicate that is
            // true once the steel strain reaches yield. The result is null when the helper finds
            // no solution.
            var Fy = DesignFy(section.Fy, 100);
            return ConcreteUtility.FlexuralSteelStrain(section, isPositive,
                CalcD(section, isPositive), aSteel, aSteel * Fy.designFy,
                Beta1(section.Concrete.Fc), ConcreteStrainLimit, 0.85, es => es >= Fy.designFy / Es);
        }

        /// <summary>
        /// returns null if no steel possible to satisfy Mu
        /// </summary>
        public double? AsRequired(ConcreteBeamSection section, double mu) => 
            ConcreteUtility.AsRequired(steel => PhiMn(section, steel, mu >= 0).Capacity, AsMax(section, mu >= 0), mu, false);

        /// <summary>
        /// Returns reinf ratio limit according to code. 
        /// </summary>
        public double AsMax(ConcreteBeamSection section, bool isPositive) => 
            ConcreteUtility.CalcAsMax(steel => 
                FlexuralSteelStrain(section, steel, isPositive) - (DesignFy(section.Fy, 100).designFy / Es + ConcreteStrainLimit) ?? -1, 
                steel => PhiMn(section, steel, isPositive).Capacity);


        #region Shear Functions

        /// <summary>
        /// Wrapper function that combines Vc and Vs to calculate PhiVn
        /// </summary>
        public SpecCapacity PhiVn(ConcreteBeamSection section, double vu, double mu, double fx, double tu, bool highSeismic)
        {
            // Concrete shear comes first; an error result is returned as is and stops the
            // calculation.
            var vc = Vc(section, fx, mu);

            // Returns early so that an invalid Vc never reaches the ϕ(Vc + Vs) sum.
            if (vc.Error != null) { return vc; }

            // Steel shear uses the same moment-based d as Vc.
            var vs = Vs(section, mu);

            // Returns the first error found, so a caller sees at most one of the two.
            if (vs.Error != null) { return vs; }

            // Assembles the combined capacity; d is recomputed from mu only to report it.
            return PhiVn(vc, vs, section.Width, CalcD(section, mu), section.StirrupText, highSeismic);
        }

        /// <summary>
        /// Shared by beams and columns: ϕ·(Vc + Vs) with both component capacities attached as
        /// details. For example, ϕ = 0.75, Vc = 40 and Vs = 33 give 54.75 kips.
        /// </summary>
        private static SpecCapacity PhiVn(SpecCapacity vc, SpecCapacity vs, double width, double depth, string stirrupText, bool highSeismic)
        {
            // Picks 0.60 or 0.75 from the seismic flag.
            var phiShear = PhiShear(highSeismic);
            // Each component's code reference goes into its detail label, so the report shows
            // which Vc or Vs case governed.
            return new SpecCapacity(phiShear * (vc.Capacity + vs.Capacity), ETUnit.FORCE_UNIT, "22.5")
                            .WithDetail("ϕ", ETUnit.UNITLESS_UNIT, phiShear)
                            .WithDetail("Vc (" + vc.Reference + ")", vc)
                            .WithDetail("Vs (" + vs.Reference + ")", vs)
                            .WithDetail("b", ETUnit.LENGTH_SMALL_UNIT, width)
                            .WithDetail("d", ETUnit.LENGTH_SMALL_UNIT, depth)
                            .WithDetail(new TextDetail("Stirrups: " + stirrupText));
        }

        /// <summary>
        /// Wrapper method that calls Vc for ACI 318-19
        /// </summary>
        public SpecCapacity Vc(ConcreteBeamSection section, double fx, double mu)
            => Vc(fx, section.Width, CalcD(section, mu), section.Concrete, section.BarArea(mu, true), 
                  section.Agross(true), section.Stirrup, section.StirrupSpacing, neglectSizeEffect: false);

        /// <summary>
        /// Primative function including all inputs to calc ACI 318-19 Eqn 22.5.5.1
        /// </summary>
        public static SpecCapacity Vc(double fx, double bw, double d, IXRARIX.Data.Materials.Concrete concrete, double As, double Ag, Stirrup stirrup, double? stirrupSpacing, bool neglectSizeEffect)
        {
            // λ from unit weight: 0.75 up to 100 pcf, then 0.0075·w up to 135 pcf, else 1.
            var lam = Lambda(concrete.Gamma);
            // Longitudinal steel ratio, e.g. 2.37 / (12 × 20) ≈ 0.0099.
            var rho = As / (bw * d);
            // Nu/(6Ag), with Nu = −fx so compression is positive, and capped at 0.05 f'c. For
            // example, fx = −120 kips and Ag = 144 in² give 0.139 ksi, which is below the 0.2 ksi
            // cap at f'c = 4 ksi. Tension gives a negative term that lowers Vc.
            var axialEffect = Math.Min(-fx / (6 * Ag), 0.05 * concrete.Fc);

            // A section with no stirrup object always uses the reduced case (c) and reports fewer
            // details.
            if (stirrup == null) // (ACI 2019 Eq 22.5.5.1)
            {
                // λ is reported only when it differs from 1, i.e. for lightweight concrete.
                return VcBelowMinAvOverS()
                                      .WithDetail("d", ETUnit.LENGTH_SMALL_UNIT, d)
                                      .MapIf(!DoubleUtility.Equals(lam, 1.0), sc => sc.WithDetail("λ", ETUnit.UNITLESS_UNIT, lam));
            }

            // per 9.6.3.3, when transverse reinforcement is required per 22.5.10.5.3, then As/s shall 
            // not be less than the larger of the two criteria Av/s as limited by Eq (9.6.3.3a) 
            // or (9.6.3.3b)
            double AvOverS = stirrup.Av / (stirrupSpacing ?? double.PositiveInfinity);
            // Minimum Av/s; the provided value is compared against it to choose between the table
            // cases.
            var minAvOverS = MinAvOverS(concrete, stirrup.Fy, bw);

            // If provided Av/s meets the minimum, the larger of (a) and (b) is used; otherwise the
            // size-effect case (c) is used. A null spacing makes Av/s = Av / ∞ = 0, so it falls
            // into case (c).
            return (AvOverS >= minAvOverS.Capacity ? VcWithMinAvOverS()
                                   : VcBelowMinAvOverS())
                                  .WithDetail("Av/s Prov.", ETUnit.LENGTH_SMALL_UNIT, AvOverS)
                                  .WithDetail("Av/s Min", ETUnit.LENGTH_SMALL_UNIT, minAvOverS.Capacity).WithDetails(minAvOverS.Details)
                                  .WithDetail("d", ETUnit.LENGTH_SMALL_UNIT, d)
                                  .WithDetail("bw", ETUnit.LENGTH_SMALL_UNIT, bw)
                                  .WithDetail("Nu", ETUnit.FORCE_UNIT, -fx)
                                  .WithDetail("Ag", ETUnit.AREA_SMALL_UNIT, Ag)
                                  .MapIf(!DoubleUtility.Equals(lam, 1.0), sc => sc.WithDetail("λ", ETUnit.UNITLESS_UNIT, lam));

            // Table 22.5.5.1 (a) and (b), Av/s at least the minimum
            SpecCapacity VcWithMinAvOverS()
            {
                // The local functions read lam, rho, axialEffect, bw and d from the enclosing
                // method, so they must stay inside it.
                double sqrtFc = ConcreteUtility.SqrtFcKSI(concrete.Fc);
                // Case (a) is 2λ√f'c + Nu/6Ag and case (b) is 8λρ^(1/3)√f'c + Nu/6Ag, each floored
                // at 0 so tension cannot make Vc negative. MaxBy keeps whichever is larger.
                var vc = MoreLinq.Enumerate<SpecCapacity>(
                                new SpecCapacity(Math.Max(2 * lam * sqrtFc + axialEffect, 0) * bw * d, ETUnit.FORCE_UNIT, "22.5.5.1(a)"),
                                new SpecCapacity(Math.Max(8 * lam * Math.Pow(rho, 1.0 / 3) * sqrtFc + axialEffect, 0) * bw * d, ETUnit.FORCE_UNIT, "22.5.5.1(b)")
                                    .WithDetail("ρw", ETUnit.UNITLESS_UNIT, rho))
                            .MaxBy(sc => sc.Capacity);
                // Upper bound 5λ√f'c·bw·d; SpecCapacityComparer.Controlling picks between the
                // table value and this bound.
                var vcMax = new SpecCapacity(5 * lam * sqrtFc * bw * d, ETUnit.FORCE_UNIT, "22.5.5.1.1");
                // The chosen capacity keeps its own reference, so the report names the governing
                // clause.
                return SpecCapacityComparer.Controlling(vc, vcMax);
            }

            // Table 22.5.5.1 (c), Av/s less than the minimum
            SpecCapacity VcBelowMinAvOverS()
            {
                // λs reduces capacity for deep members; neglectSizeEffect forces 1.0.
                var (lambdaS, sizeReference) = SizeEffectFactor(d, neglectSizeEffect);
                // Uses the limited √f'c for case (c); the capped flag adds a text note below.
                var (sqrtFc, capped) = ConcreteUtility.SqrtFcWithLimit(concrete.Fc, 0.1, true);
                // Case (c) is 8λsλρ^(1/3)√f'c + Nu/6Ag, floored at 0. For example, λs = 0.816, λ =
                // 1, ρ = 0.0099 and √f'c = 0.0632 ksi give about 0.0884 ksi before the axial term.
                var vc = new SpecCapacity(Math.Max(8 * lambdaS * lam * Math.Pow(rho, 1.0 / 3) * sqrtFc + axialEffect, 0) * bw * d, ETUnit.FORCE_UNIT, "22.5.5.1(c)")
                                .WithDetail("λs (" + sizeReference + ")", ETUnit.UNITLESS_UNIT, lambdaS)
                                .WithDetail("ρw", ETUnit.UNITLESS_UNIT, rho);
                // This bound uses the possibly limited √f'c, while case (a) above uses the
                // unlimited value.
                var vcMax = new SpecCapacity(5 * lam * sqrtFc * bw * d, ETUnit.FORCE_UNIT, "22.5.5.1.1");
                // The note is attached only when the √f'c limit was active.
                return SpecCapacityComparer.Controlling(vc, vcMax)
                            .MapIf(capped, sc => sc.WithDetail(new TextDetail("Sqrt(f'c) limited by 22.5.3.1")));
            }
        }

        /// <summary>
        /// Primary wrapper function to IXRARIX.Capacity ACI318-19 Vs equation
        /// </summary>
        private SpecCapacity Vs(ConcreteBeamSection section, double mu) => Vs(section.Concrete, section.Width, CalcD(section, mu), section.Stirrup, section.StirrupSpacing);
        

        /// <summary>
        /// Primative function for 318-19 Eqn 22.5.1.2 
        /// </summary>
        private static SpecCapacity Vs(IXRARIX.Data.Materials.Concrete concrete, double width, double d, Stirrup stirrup, double? stirrupSpacing)
        {
            // With no stirrup spacing, Vs is zero and carries only a reference, so PhiVn still
            // works for unreinforced sections. A stirrup object is needed only when a spacing
            // exists.
            if (!stirrupSpacing.HasValue)
            {
                // Zero capacity, not an error, so PhiVn continues.
                return new SpecCapacity(0, ETUnit.FORCE_UNIT, "22.5.8.5");
            }

            // ksi
            var Fyt = DesignFy(stirrup.Fy, 80);

            // Av·fyt·d / s, with fyt capped at 80 ksi. For example, 0.22 × 60 × 20 / 8 = 33 kips.
            var controllingVs = new SpecCapacity(stirrup.Av * Fyt.designFy * d / stirrupSpacing.Value, ETUnit.FORCE_UNIT, "22.5.8.5.3")
                                    .WithDetail("Av", ETUnit.AREA_SMALL_UNIT, stirrup.Av)
                                    .WithDetail("s", ETUnit.LENGTH_SMALL_UNIT, stirrupSpacing.Value)
                                    .MapIf(Fyt.isLimited, sc => sc.WithDetail("Fyt", ETUnit.STRESS_UNIT, Fyt.designFy));
            // Comparison value 8√f'c·bw·d; Controlling picks between it and the stirrup capacity.
            var backCheckVs = new SpecCapacity(8 * ConcreteUtility.SqrtFcKSI(concrete.Fc) * width * d, ETUnit.FORCE_UNIT, "22.5.1.2");

            // The chosen result keeps its reference, which PhiVn shows in the Vs label.
            return SpecCapacityComparer.Controlling(controllingVs, backCheckVs);
        }

        /// <summary>
        /// Returns Vs required, which is 0 if Phi*Vc > vu and greater than 0 
        /// when stirrups are needed for shear.
        /// </summary>
        private double VsRequired(ConcreteBeamSection section, double vu, double mu, double fx, bool isHighSeismic) => 
            VsRequired(vu, () => Vc(section, fx, mu).Capacity, isHighSeismic);

        /// <summary>
        /// Required Av/s = Vs,req / (fyt·d), with fyt capped at 80 ksi. Vs,req comes from
        /// VsRequired as max(|vu| / ϕ − Vc, 0). For example, vu = 50, ϕ = 0.75 and Vc = 40 give
        /// 26.7 kips, and 26.7 / (60 × 20) ≈ 0.022 in²/in. Zero means concrete alone carries the
        /// shear.
        /// </summary>
        public SpecCapacity StrengthAvOverS(ConcreteBeamSection section, double vu, double mu, double fx, bool isHighSeismic)
        {
            // ACI318 9.6.2.2

            double vsReqd = VsRequired(section, vu, mu, fx, isHighSeismic);

            // Reads section.Stirrup.Fy, so the section must have a stirrup object.
            var Fyt = DesignFy(section.Stirrup.Fy, 80);
            // The capped fyt appears in the details only when the cap applied.
            return new SpecCapacity(vsReqd / (Fyt.designFy * CalcD(section, mu)), ETUnit.LENGTH_SMALL_UNIT, "22.5.8.1")
                       .MapIf(Fyt.isLimited, sc => sc.WithDetail("Fyt", ETUnit.STRESS_UNIT, Fyt.designFy));
        }

        #endregion Shear Functions


        #region Size Effect Factor

        /// <summary> lambda-s   ACI 318-19 22.5.5.1.3 </summary>
        public static (double factor, string reference) SizeEffectFactor(double d, bool neglectSizeEffect)
        {
            // Used by callers that want the size effect ignored; the reference text says so.
            if (neglectSizeEffect) { return (1.0, "neglected"); }

            // √(2 / (1 + d/10)), capped at 1. For example, d = 20 gives √(2/3) ≈ 0.816, and any d
            // ≤ 10 gives 1.0.
            return (Math.Min(Math.Sqrt(2 / (1 + d / 10)), 1.0), "22.5.5.1.3");
        }

        #endregion Size Effect Factor


        #region Torsion

        /// <summary>
        /// Runs the gates in order: stirrups present, closed stirrups, top bars, bottom bars, side
        /// bars, then the cross-section limit. The first failing gate returns an error unity
        /// carrying tu. Otherwise it returns the worst of the transverse strength, longitudinal
        /// strength, minimum longitudinal steel and bar-spacing checks.
        /// </summary>
        public CheckUnity PhiTn(ConcreteBeamSection section, double vu, double mu, double fx, double tu, bool highSeismic)
        {
            // Both assertions are debugging aids; callers must already have checked the torsion
            // threshold.
            Debugging.AssertObject(section, "Concrete Beam Section sent to CheckTorsion cannot be null");
            // Callers are expected to have confirmed AboveTorsionThreshold, which
            // CheckTransverseMinSteel and CheckTransverseTorsionSpacing also use.
            Debugging.AssertCondition(AboveTorsionThreshold(section, fx, tu), "Do not check torsion if below the threshold limit.");

            // HasStirrups is checked before Stirrup.AreClosed is read, so this order protects the
            // next line.
            if (!section.HasStirrups) { return new CheckUnity(tu, ETUnit.MOMENT_UNIT, "9.7.6.3", "Members subjected to torsion must have closed stirrups along their full length."); }
            if (!section.Stirrup.AreClosed) { return new CheckUnity(tu, ETUnit.MOMENT_UNIT,"22.7.6", "Members subjected to torsion must have closed stirrups."); }
            // Top and bottom bar sets are checked for at least one non-empty layer.
            if (!section.TopBars.Any(bars => bars.Count > 0)) { return new CheckUnity(tu, ETUnit.MOMENT_UNIT, "22.7.6", "Members subjected to torsion must have top bars."); }
            if (!section.BottomBars.Any(bars => bars.Count > 0)) { return new CheckUnity(tu, ETUnit.MOMENT_UNIT, "22.7.6", "Members subjected to torsion must have bottom bars."); }
            // Side bars are checked by count; their area is used later in AlProvided.
            if (section.SideBars.Count == 0) { return new CheckUnity(tu, ETUnit.MOMENT_UNIT, "22.7.6", "Members subjected to torsion must have side bars."); }

            // Area and perimeter enclosed by the stirrup centerline, shared by the section check
            // and both strength equations.
            double Aoh = section.Aoh();
            double ph = section.Ph();

            // Oversized combined stress stops the check here, before any reinforcement strength is
            // computed.
            if (!TorsionCrossSectionOkay(tu, vu, mu, fx, section, Aoh, ph)) { return new CheckUnity(tu, ETUnit.MOMENT_UNIT, "22.7.7", "Cross-section dimensions do not meet code limits for torsion."); }

            // longitudinal steel spec does not back-calc into the Stirrup unity check

            double Al = AlProvided(mu, section);

            // The min-steel check and the spacing checks return null when they pass;
            // CheckUnityComparer.Worst receives those nulls together with the two strength
            // unities.
            return CheckUnityComparer.Worst(PhiTn_Transverse(tu, vu, mu, fx, section, highSeismic, Aoh),
                                            PhiTn_Longitudinal(tu, section, Al, Aoh, ph).WithDetail("Mu", mu, ETUnit.MOMENT_UNIT),
                                            LongitudinalMinSteel(tu, section, Al, ph),
                                            LongitudinalSpacingLimits(tu, section));
        }

        /// <summary>
        /// Threshold torsion 0.75·λ·√f'c·(Acp²/Pcp)·√(1 + Nu/(4·Acp·λ·√f'c)), with Nu = −fx.
        /// Compression raises the threshold and tension lowers it. The result compares against
        /// |tu|, so torsion of either sign counts, and equality counts as above the threshold.
        /// </summary>
        public bool AboveTorsionThreshold(ConcreteBeamSection section, double fx, double tu)
        {
            // Acp includes flange overhangs for Tee and Spandrel sections, so flanged beams get a
            // larger threshold.
            var acp = Acp(section);
            // The capped flag is ignored here; only the limited √f'c value is used.
            var (sqrtFc, capped) = ConcreteUtility.SqrtFcWithLimit(section.Concrete.Fc, 0.1, true);
            var Tth = 0.75 * Lambda(section.Concrete.Gamma) * sqrtFc * (Math.Pow(acp, 2) / Pcp(section))
                           * Math.Sqrt(1 + -fx / (4 * acp * Lambda(section.Concrete.Gamma) * sqrtFc));
            // The caller decides what to do with the result; beam transverse checks use it to
            // switch torsion requirements on.
            return Math.Abs(tu) >= Tth;
        }

        /// <summary>
        /// Acp from Eqn 22.7.5.1
        /// </summary>
        private static double Acp(ConcreteBeamSection section)
        {
            // Web rectangle plus flange overhang area. For example, a Tee with h = 24, bw = 12, hf
            // = 6 and a counted width of 48: 24 × 12 + 6 × 36 = 504 in².
            return section.Height * section.Width + section.SlabThickness * (CalcAcpAndPcpWidth(section) - section.Width);
        }

        /// <summary>
        /// Perimeter of the rectangle of height h and counted width, e.g. 2 × (24 + 48) = 144 in.
        /// </summary>
        private static double Pcp(ConcreteBeamSection section) => 2 * (section.Height + CalcAcpAndPcpWidth(section));

        /// <summary>
        /// Width counted for Acp and Pcp. A Tee counts overhangs on both sides and a Spandrel on
        /// one side, each limited by the web height below the slab, by a multiple of hf and by
        /// FlangeWidth.
        /// </summary>
        private static double CalcAcpAndPcpWidth(ConcreteBeamSection section)
        {
            // Web height below the slab, one of the limits on each overhang.
            double overhang = section.Height - section.SlabThickness;
            switch(section.Type)
            {
                // For example, bw = 12, h − hf = 18, hf = 6 and flange 60: min(48, 60, 60) = 48.
                case ConcreteBeamType.Tee:
                    return DoubleUtility.Min(section.Width + 2 * overhang, section.Width + 8 * section.SlabThickness, section.FlangeWidth);
                // One-sided version: bw + min(overhang, 4hf), still capped by FlangeWidth.
                case ConcreteBeamType.Spandrel:
                    return DoubleUtility.Min(section.Width + overhang, section.Width + 4 * section.SlabThickness, section.FlangeWidth);
                // A plain rectangle counts no overhang, so Acp = h·bw.
                case ConcreteBeamType.Rectangle:
                    return section.Width;
                default:
                    // Any ConcreteBeamType value not handled above throws instead of guessing a
                    // width.
                    throw new ArgumentOutOfRangeException("Type", string.Format(Core.Properties.Resources.AddedANewEnumValue, nameof(ConcreteBeamType)));
            }
        }

        /// <summary>
        /// Combined stress √((vu / (bw·d))² + (tu·ph / (1.7·Aoh²))²) must not exceed 0.75·(Vc /
        /// (bw·d) + 8√f'c). It uses the non-seismic ϕ whatever the member's seismic flag.
        /// </summary>
        private bool TorsionCrossSectionOkay(double tu, double vu, double mu, double fx, ConcreteBeamSection section, double Aoh, double ph)
        {
            // The shear term and the torsion term combine by the square root of the sum of
            // squares.
            double shear = Math.Sqrt(Math.Pow(vu / (section.Width * CalcD(section, mu)), 2) + Math.Pow(tu * ph / (1.7 * Math.Pow(Aoh, 2)), 2));
            // Vc is recomputed from fx and mu so the limit follows the same axial and size effects
            // as the shear check.
            double limit = PhiShear(false) 
                           * (Vc(section, fx, mu).Capacity / (section.Width * CalcD(section, mu)) + 8 * ConcreteUtility.SqrtFcKSI(section.Concrete.Fc));
            // Equality passes.
            return shear <= limit;
        }

        /// <summary>
        /// Calculates unity for 22.7.6.1a
        /// </summary>
        private CheckUnity PhiTn_Transverse(double tu, double vu, double mu, double fx, ConcreteBeamSection section, bool highSeismic, double Aoh)
        {
            // This ϕ is only reported as a detail; it is not used in the capacity expression.
            var PhiTorsion = 0.75; // ACI 318-19, 21.2.1(f)

            // Torsion strength caps stirrup yield at 60 ksi, not the 80 ksi used for shear.
            var Fyt = DesignFy(section.Stirrup.Fy, 60);
            // Stirrup area per spacing that remains for torsion after the shear demand is taken
            // out; see TransverseSteelAvailableForTorsion.
            double At_s = TransverseSteelAvailableForTorsion(section, vu, mu, fx, highSeismic);

            // The capacity is linear in Aoh·(At/s)·fyt; dividing by tan(π/4) = 1 fixes the crack
            // angle at 45° without changing the value.
            return new CheckUnity(tu, 1.275 * Aoh * At_s * Fyt.designFy / Math.Tan(Math.PI / 4), ETUnit.MOMENT_UNIT, "22.7.6.1a")
                                        .WithDetail("ϕ", PhiTorsion, ETUnit.UNITLESS_UNIT)
                                        .WithDetail("Vu", vu, ETUnit.FORCE_UNIT)
                                        .WithDetail("Mu", mu, ETUnit.MOMENT_UNIT)
                                        .WithDetail("Nu", -fx, ETUnit.FORCE_UNIT)
                                        .WithDetail("Aoh", Aoh, ETUnit.AREA_SMALL_UNIT)
                                        .WithDetail("At/s, available", At_s, ETUnit.LENGTH_SMALL_UNIT)
                                        .MapIf(Fyt.isLimited, cu => cu.WithDetail("Fyt", Fyt.designFy, ETUnit.STRESS_UNIT));
        }

        /// <summary>Calculates unity for 22.7.6.1b</summary>
        private CheckUnity PhiTn_Longitudinal(double tu, ConcreteBeamSection section, double Al, double Aoh, double ph)
        {
            // Reported only as a detail, as in the transverse check.
            var PhiTorsion = 0.75; // ACI 318-19, 21.2.1(f)

            // Longitudinal yield is also capped at 60 ksi for torsion.
            var Fy = DesignFy(section.Fy, 60); // ksi

            // ACI 318-19, Eqn 22.7.6.1b
            return new CheckUnity(tu, 1.275 * Aoh * Al * Fy.designFy * Math.Tan(Math.PI / 4) / ph, ETUnit.MOMENT_UNIT, "22.7.6.1b")
                                        .WithDetail("ϕ", PhiTorsion, ETUnit.UNITLESS_UNIT)
                                        .WithDetail("Al", Al, ETUnit.AREA_SMALL_UNIT)
                                        .WithDetail("Aoh", Aoh, ETUnit.AREA_SMALL_UNIT)
                                        .WithDetail("ph", ph, ETUnit.LENGTH_SMALL_UNIT)
                                        .MapIf(Fy.isLimited, cu => cu.WithDetail("Fy", Fy.designFy, ETUnit.STRESS_UNIT));
        }

        /// <summary>
        /// Minimum longitudinal torsion steel: 5√f'c·Acp / fy − max(0.5·Av/s, 25·bw /
        /// fyt[psi])·ph·fyt / fy. It returns a zero-capacity unity when Al falls short and null
        /// when Al is enough.
        /// </summary>
        private static CheckUnity LongitudinalMinSteel(double tu, ConcreteBeamSection section, double Al, double ph)
        {
            // Reads StirrupSpacing.Value below, so the section must have a spacing.
            Debugging.AssertObject(section.StirrupSpacing, "stirrup spacing in torsion checks cannot be null");
            var Fyt = DesignFy(section.Stirrup.Fy, 60); // ksi
            // Both yields are capped at 60 ksi, matching the torsion strength checks.
            var Fy = DesignFy(section.Fy, 60); //ksi

            // ACI 318-19, Eqn 9.6.4.4
            double boundLimit = 5 * ConcreteUtility.SqrtFcKSI(section.Concrete.Fc) * Acp(section) / Fy.designFy;
            // The second term converts fyt from ksi to psi inside the denominator. For example, bw
            // = 12 and fyt = 60 give 25 × 12 / 60000 = 0.005 in.
            double torsionalRebarLimit = Math.Max(0.5 * section.Stirrup.Av / section.StirrupSpacing.Value, 25 * section.Width / (Fyt.designFy * 1000));
            // ph·fyt/fy scales the transverse term into longitudinal area.
            double transverseRein = ph * Fyt.designFy / Fy.designFy;

            // A large transverse term can make the minimum negative, in which case any Al passes.
            double minTorsionalRein = boundLimit - torsionalRebarLimit * transverseRein;
            // 9.6.4.3
            if (Al < minTorsionalRein)
            {
                // Zero capacity makes this unity fail whatever tu is; Al and Al,min are shown for
                // comparison.
                return new CheckUnity(tu, 0, ETUnit.MOMENT_UNIT, "9.6.4.3")
                            .WithDetail("Al", Al, ETUnit.AREA_SMALL_UNIT)
                            .WithDetail("Al,min", minTorsionalRein, ETUnit.AREA_SMALL_UNIT)
                            .MapIf(Fy.isLimited, cu => cu.WithDetail("Fy", Fy.designFy, ETUnit.STRESS_UNIT))
                            .MapIf(Fyt.isLimited, cu => cu.WithDetail("Fyt", Fyt.designFy, ETUnit.STRESS_UNIT));
            }
            // Null signals a pass to CheckUnityComparer.Worst.
            return null;
        }

        /// <summary>
        /// Computes the bar spacings once and feeds them to the corner, maximum-spacing,
        /// minimum-spacing and bar-diameter checks, returning the worst.
        /// </summary>
        private static CheckUnity LongitudinalSpacingLimits(double tu, ConcreteBeamSection section)
        {
            // Uses the same spacing rule and fixed per-bar value as the flexural fit check.
            return ConcreteBeamFitGuide.CalculateBarSpacing(section, MinimumParallelBarSpacing, bar => 1.0)
                            .Map(spacingOfBars => CheckUnityComparer.Worst(CheckOneBarPerCorner(section, tu),
                                CheckMaxSpacingLimit(spacingOfBars, tu), CheckMinSpacingLimit(section, spacingOfBars, tu),
                                CheckMinTransverseBarDiameter(section, tu)));
        }

        /// <summary>
        /// Passes when the top layers hold at least two bars in total and the bottom layers do too,
        /// taken as one bar per corner.
        /// </summary>
        private static CheckUnity CheckOneBarPerCorner(ConcreteBeamSection section, double tu)
        {
            // Counts are summed across all layers, so two bars split over two layers also pass.
            if (section.TopBars.Sum(set => set.Count) >= 2 && section.BottomBars.Sum(set => set.Count) >= 2)
            { return null; }
            else // As provided is not usefull for unity check, not backcalc.
            { return new CheckUnity(tu, 0, ETUnit.MOMENT_UNIT, "9.7.5.1").WithDetail("Must have at least one bar in each corner."); }
        }

        /// <summary>
        /// Passes only when at least one spacing exists and every spacing is known and at most 12
        /// in. An empty list or any unknown spacing fails.
        /// </summary>
        private static CheckUnity CheckMaxSpacingLimit(IReadOnlyCollection<double?> spacingOfBars, double tu)
        {
            // Equality at 12 in passes.
            if (spacingOfBars.Count != 0 && !spacingOfBars.Any(s => !s.HasValue || s > 12)) { return null; }
            else { return new CheckUnity(tu, 0, ETUnit.MOMENT_UNIT, "9.7.5.1").WithDetail("Spacing of bars exceeds max spacing requirement"); }
        }

        /// <summary>
        /// Every spacing must be known and at least max(db, 1 in) of the largest bar. An empty list
        /// fails here as well.
        /// </summary>
        private static CheckUnity CheckMinSpacingLimit(ConcreteBeamSection section, IReadOnlyCollection<double?> spacingOfBars, double tu)
        {
            // The largest bar gives the strictest minimum spacing for the whole section.
            var maxBarSize = section.GetMaxBarSize();
            // For example, #9 bars (1.128 in) need every spacing ≥ 1.128 in.
            if (spacingOfBars.Count != 0 && !spacingOfBars.Any(s => !s.HasValue || s < MinimumParallelBarSpacing(maxBarSize))) { return null; }
            else { return new CheckUnity(tu, 0, ETUnit.MOMENT_UNIT, "25.2.1").WithDetail("Spacing of bars is less than Code minimum."); }
        }

        /// <summary>
        /// The smallest longitudinal bar must be at least max(0.042·s, 0.375 in). For example, s =
        /// 12 requires 0.504 in, so a #4 bar (0.5 in) fails.
        /// </summary>
        private static CheckUnity CheckMinTransverseBarDiameter(ConcreteBeamSection section, double tu)
        {
            // Reads StirrupSpacing.Value below, so a spacing must exist.
            Debugging.AssertObject(section.StirrupSpacing, "stirrup spacing in torsion checks cannot be null");
            // Spacings up to about 8.9 in leave the 0.375 in floor in control.
            double maxBarDiameter = Math.Max(0.042 * section.StirrupSpacing.Value, 0.375);
            // Equality passes; the required diameter is reported on failure.
            if (Rebar.RebarDiameter(section.GetMinBarSize()) >= maxBarDiameter) { return null; }
            else { return new CheckUnity(tu, 0, ETUnit.MOMENT_UNIT, "9.7.5.2").WithDetail("min. bar diameter", maxBarDiameter, ETUnit.LENGTH_SMALL_UNIT); }
        }

        /// <summary>
        /// Converts the shear demand into an Av/s using fyt capped at 60 ksi.
        /// ConcreteUtility.TransverseSteelAvailableForTorsion then compares it with the section's
        /// stirrups.
        /// </summary>
        private double TransverseSteelAvailableForTorsion(ConcreteBeamSection section, double vu, double mu, double fx, bool isHighSeismic)
        {
            // Same 60 ksi cap as the torsion strength equation, so the two values match.
            var Fyt = DesignFy(section.Stirrup.Fy, 60); // ksi

            // Zero required Vs gives zero shear Av/s, leaving the whole stirrup for torsion in the
            // helper's calculation.
            double avOverS = VsRequired(section, vu, mu, fx, isHighSeismic) / (Fyt.designFy * CalcD(section, mu));
            // Result is in area per unit length, used as At/s.
            return ConcreteUtility.TransverseSteelAvailableForTorsion(section, avOverS);
        }

        /// <summary>
        /// Takes the smallest of the top steel available, the bottom steel available and the side
        /// bar area, then multiplies by 2 × 2. For example, 0.6, 0.8 and 0.4 in² give 0.4 × 4 = 1.6
        /// in².
        /// </summary>
        private double AlProvided(double mu, ConcreteBeamSection section)
        {
            // The AsRequired method group is passed, so the helper can subtract the flexural need
            // from each face.
            double alProv = ImmutableList<double>.Empty.Add(ConcreteUtility.LongitSteelAvailableForTorsion(section, mu, AsRequired, true))
                                                       .Add(ConcreteUtility.LongitSteelAvailableForTorsion(section, mu, AsRequired, false))
                                                       .Add(section.SideBars.Area).Min() * 2 * 2; // per 22.6.3.1(a)

            // The smallest face governs, so adding steel to only one face may not raise Al.
            return alProv;
        }

        #endregion

        #region Minimum Flexural Reinforcement

        /// <summary>
        /// Minimum steel is the larger of 3√f'c·bw·d/fy and 200·bw·d/fy[psi], with fy capped at 80
        /// ksi. It is compared with 4/3 of the steel required for strength, whose fy is capped at
        /// 100 ksi. Controlling picks between the two, and the result becomes the unity against the
        /// provided tension-face area.
        /// </summary>
        public CheckUnity CheckAsMin(ConcreteBeamSection section, double mu)
        {
            // The 80 ksi cap applies only to the yield-based minimum.
            var designFy = DesignFy(section.Fy, 80); // ksi

            // Moment sign picks the tension face, and the same d is reported below.
            double d = CalcD(section, mu);

            // precompute yieldy minimum as in (ACI 2019 Eq. 9.6.1.2a | 9.6.1.2b)
            var smallestSteel = new[] { ("9.6.1.2(a)", 3 * ConcreteUtility.SqrtFcKSI(section.Concrete.Fc) * section.Width * d / designFy.designFy),
                ("9.6.1.2(b)", 200 * section.Width * d / (designFy.designFy * 1000)) } // ksi
                            .MaxBy(i => i.Item2)
                            .Map(i => new SpecCapacity(i.Item2, ETUnit.AREA_SMALL_UNIT, i.Item1)
                                    .MapIf(designFy.isLimited, sc => sc.WithDetail("Fy", ETUnit.STRESS_UNIT, designFy.designFy))); // ksi
            
            // design steel provided must be greater than 1/3 (4/3 As,reqd) (ACI 2019 Eq. 9.6.1.3)
            var settableAs = DesignFy(section.Fy, 100); // ksi
            // A null AsRequired, meaning no area can reach mu, becomes double.MaxValue instead of
            // null. For example, a requirement of 1.5 in² gives 2.0 in².
            var designSteel = new SpecCapacity(4 * AsRequired(section, mu) / 3 ?? double.MaxValue, ETUnit.AREA_SMALL_UNIT, "9.6.1.3")
                            .MapIf(settableAs.isLimited, sc => sc.WithDetail("Fy", ETUnit.STRESS_UNIT, settableAs.designFy));

            // The details explain the chosen minimum with Mu, d, effective width and the tension
            // face.
            var checkResult = SpecCapacityComparer.Controlling(smallestSteel, designSteel)
                                                 .WithDetail("Mu", ETUnit.MOMENT_UNIT, mu)
                                                 .WithDetail("d", ETUnit.LENGTH_SMALL_UNIT, d)
                                                 .WithDetail("beff", ETUnit.LENGTH_SMALL_UNIT, section.EffectiveWidth)
                                                 .WithDetail(new TextDetail("Tension at: " + ((section.TensionOnBottom(mu)) ? "Bottom" : "Top")))
                                                 .WithDetail(new TextDetail("Bar Set: " + ((section.TensionOnBottom(mu)) ? section.BottomBarText : section.TopBarText)));

            // Demand is the provided tension-face area chosen by the moment sign.
            var designDemand = new SpecCapacity(section.BarArea(mu, true), ETUnit.AREA_SMALL_UNIT, "9.6.1");

            // Takes the details and reference from the chosen minimum, so the report cites the
            // clause that governed.
            return new CheckUnity(checkResult.Capacity, 1.0, designDemand)
                            .WithDetails(checkResult.Details)
                            .WithReference(checkResult.Reference);
        }

        #endregion Minimum Flexural Reinforcement

        #region Transverse Requirements

        /// <summary>
        /// Returns null when neither shear nor torsion needs stirrups. Otherwise it checks the
        /// minimum Av/s once for shear using Av/s, and once for torsion using twice one leg's area
        /// per spacing, and returns the worse of the two.
        /// </summary>
        public CheckUnity CheckTransverseMinSteel(ConcreteBeamSection section, double vu, double mu, double fx, double tu, bool isHighSeismic)
        {
            // The section must be non-null, and later lines also read section.Stirrup.
            Debugging.AssertObject(section, "ConcreteBeamSection sent to CheckTransverseMinSteel cannot be null.");

            // Both triggers are computed up front; each decides whether its own unity is built.
            bool isTorsionLargerThanThreshold = AboveTorsionThreshold(section, fx, tu);
            bool areStirrupsRequiredForShear = AreStirrupsRequiredForShear(section, vu, mu, fx, isHighSeismic);
            // Neither trigger means the rule does not apply; null, not a passing unity.
            if (!areStirrupsRequiredForShear && !isTorsionLargerThanThreshold) { return null; }

            // The same minimum Av/s value serves both the shear and torsion unities.
            var minAvOverS = MinAvOverS(section.Concrete, section.Stirrup.Fy, section.Width);

            // Null spacing turns the provided Av/s into 0, so a stirrup object without spacing
            // fails.
            var shear = areStirrupsRequiredForShear ? new CheckUnity(minAvOverS.Capacity, section.Stirrup.Av / section.StirrupSpacing ?? 0, ETUnit.LENGTH_SMALL_UNIT, minAvOverS.Reference) : null;
            // Two legs of the stirrup bar size per spacing. For example, a #4 (0.20 in²) at 10 in
            // gives 0.04 in.
            var torsion = isTorsionLargerThanThreshold ? new CheckUnity(minAvOverS.Capacity, 2 * Rebar.RebarArea(section.Stirrup.Size) / section.StirrupSpacing ?? 0, ETUnit.LENGTH_SMALL_UNIT, "9.6.4.2") : null;

            return CheckUnityComparer.Worst(shear, torsion)
                                     .WithDetail("Vu", vu, ETUnit.FORCE_UNIT)
                                     .WithDetail("Mu", mu, ETUnit.MOMENT_UNIT)
                                     .WithDetail("Tu", tu, ETUnit.MOMENT_UNIT)
                                     .WithDetail("Nu", -fx, ETUnit.FORCE_UNIT)
                                     .WithDetail(new TextDetail("Stirrups: " + section.StirrupText))
                                     .WithDetails(minAvOverS.Details);
        }

        /// <summary>
        /// Stirrups are not required when the section is exempt and |vu| ≤ ϕVc. Otherwise they are
        /// required when |vu| exceeds ϕλ√f'c·bw·d.
        /// </summary>
        private bool AreStirrupsRequiredForShear(ConcreteBeamSection section, double vu,double mu, double fx, bool isHighSeismic)
        {
            // ACI-318-19 Section 9.6.3.3
            double phiShear = PhiShear(isHighSeismic);
            // Width and depth feed the ϕλ√f'c·bw·d comparison value below.
            var w = section.Width;
            var d = CalcD(section, mu);
            // The variable name says half Vc, but the value is ϕλ√f'c·bw·d with no 0.5 factor.
            double halfVc = phiShear * Lambda(section.Concrete.Gamma) * ConcreteUtility.SqrtFcKSI(section.Concrete.Fc) * w * d;
            // Full Vc including axial and size effects, used only in the exemption test.
            double vc = Vc(section, fx, mu).Capacity;

            // The exemption uses the full ϕVc, so exempt sections may carry more shear before
            // stirrups are needed.
            if (IsExemptFromMinimumShearSteel() && System.Math.Abs(vu) <= phiShear * vc) { return false; }

            // Strictly greater: |vu| equal to the comparison value does not require stirrups.
            return System.Math.Abs(vu) > halfVc;

            // && binds tighter than ||, so it reads as (Rectangle and h ≤ 10) or h ≤ min(24,
            // max(2.5hf, 0.5bw)). With bw = 12 and no slab, the second test exempts h ≤ 6 for any
            // type.
            bool IsExemptFromMinimumShearSteel() =>
                section.Type == ConcreteBeamType.Rectangle && section.Height <= 10
                || section.Height <= System.Math.Min(24, System.Math.Max(2.5 * section.SlabThickness, 0.5 * section.Width));
        }

        /// <summary> 
        /// Eqn 9.6.3.3.3 set equal to 0.75*SQRT(fc)*bw/fyt (using fyt = 60 ksi) 
        /// </summary>
        private static SpecCapacity MinAvOverS(IXRARIX.Data.Materials.Concrete concrete, double Fyt, double bw)
        {
            // ACI318 9.6.3.4, however there's no design basis here - only limited to 60 ksi
            var FytDesign = DesignFy(Fyt, 80);
            // Larger of 0.75√f'c·bw/fyt and 50·bw/fyt[psi], with fyt capped at 80 ksi. For
            // example, bw = 12 and fyt = 60 make the second term 0.01 in.
            return new SpecCapacity(Math.Max(0.75 * ConcreteUtility.SqrtFcKSI(concrete.Fc) * bw / (FytDesign.designFy), 50 * bw / (FytDesign.designFy * 1000)), ETUnit.LENGTH_SMALL_UNIT, "9.6.3.4")
                        .WithDetail("bw", ETUnit.LENGTH_SMALL_UNIT, bw)
                        .MapIf(FytDesign.isLimited, sc => sc.WithDetail("Fyt", ETUnit.STRESS_UNIT, FytDesign.designFy));
        }

        /// <summary> ACI2019 22.5.1.2. Returns kind of a weird Av/s design demand. </summary>
        public Tuple<double, string> MaxAvOverS(ConcreteBeamSection section)
            => DesignFy(section.Stirrup.Fy, 80).Map(Fyt => Tuple.Create(
                                                8 * ConcreteUtility.SqrtFcKSI(section.Concrete.Fc) * section.Width / Fyt.designFy,
                                                "22.5.1.2"));

        #endregion Transverse Requirements

        #region Transverse Spacing

        /// <summary>
        /// Worst of the along-length spacing, the across-width leg spacing and the torsion spacing;
        /// each returns null when its trigger is off.
        /// </summary>
        public CheckUnity CheckTransverseSpacing(ConcreteBeamSection section, double vu, double mu, double fx, double tu, bool isHighSeismic)
            => CheckUnityComparer.Worst(CheckTransverseShearSpacingAlongLength(section, vu, mu, fx, isHighSeismic),
                         CheckTransverseShearSpacingAcrossWidth(section, vu, mu, fx, isHighSeismic),
                         CheckTransverseTorsionSpacing(section, fx, tu));

        /// <summary>
        /// Limits stirrup spacing along the span when shear needs stirrups. A section without
        /// stirrups returns an error unity carrying the limit.
        /// </summary>
        private CheckUnity CheckTransverseShearSpacingAlongLength(ConcreteBeamSection section, double vu, double mu, double fx, bool isHighSeismic)
        {
            // Null means the shear spacing rule does not apply.
            if (!AreStirrupsRequiredForShear(section, vu, mu, fx, isHighSeismic)) { return null; } // code not applicable

            // The required Vs decides whether the tighter spacing limit applies.
            var vsReqd = VsRequired(section, vu, mu, fx, isHighSeismic);         // lb
            // See SmaxShear for the two limit sets.
            double smax = SmaxShear(section.Width, CalcD(section, mu), section.Concrete.Fc, vsReqd);
            // StirrupSpacing.Value is read only when HasStirrups is true, and a section with
            // stirrups must have a spacing there.
            return (section.HasStirrups ? new CheckUnity(section.StirrupSpacing.Value, smax, ETUnit.LENGTH_SMALL_UNIT, "9.7.6.2.2")
                                    .WithDetail("s,act", section.StirrupSpacing.Value, ETUnit.LENGTH_SMALL_UNIT)
                                  : new CheckUnity(smax, ETUnit.LENGTH_SMALL_UNIT, "9.7.6.2.2", "Transverse reinforcement is required per 9.7.6.2.2"))
                                .WithDetail("s,max", smax, ETUnit.LENGTH_SMALL_UNIT)
                                .WithDetail("Vu", vu, ETUnit.FORCE_UNIT)
                                .WithDetail("Mu", mu, ETUnit.MOMENT_UNIT)
                                .WithDetail("Nu", -fx, ETUnit.FORCE_UNIT)
                                .WithDetail(new TextDetail("Stirrups: " + section.StirrupText));
        }

        /// <summary>
        /// Per 22.5.1.1 and 9.2.1(c)
        /// </summary>
        private CheckUnity CheckTransverseShearSpacingAcrossWidth(ConcreteBeamSection section, double vu, double mu, double fx, bool isHighSeismic)
        {
            // Same trigger as the along-length check, so both apply together.
            if (!AreStirrupsRequiredForShear(section, vu, mu, fx, isHighSeismic)) { return null; } // code not applicable

            // Transverse distance between stirrup legs, compared against the across-width limit.
            double legSpacing = section.StirrupLegSpacing();
            // The same Vs demand as along the length chooses the limit set.
            var vsReqd = VsRequired(section, vu, mu, fx, isHighSeismic);         // lb
            // StirrupLegSpacingLimit gives min(d/2, 12) when Vs,req is above 4√f'c·bw·d, else
            // min(d, 24). For d = 20 that is 10 or 20 in.
            double sCross = StirrupLegSpacingLimit(section.Width, CalcD(section, mu), section.Concrete.Fc, vsReqd);
            // Without stirrups the error carries the limit so the report still shows s,max.
            return (section.HasStirrups ? new CheckUnity(legSpacing, sCross, ETUnit.LENGTH_SMALL_UNIT, "9.7.6.2.2 (across width)")
                                    .WithDetail("s,act", legSpacing, ETUnit.LENGTH_SMALL_UNIT) :
                                new CheckUnity(sCross, ETUnit.LENGTH_SMALL_UNIT, "9.7.6.2.2", "Transverse reinforcement is required per 9.7.6.2.2"))
                                .WithDetail("s,max", sCross, ETUnit.LENGTH_SMALL_UNIT)
                                .WithDetail("Vu", vu, ETUnit.FORCE_UNIT)
                                .WithDetail("Mu", mu, ETUnit.MOMENT_UNIT)
                                .WithDetail("Nu", -fx, ETUnit.FORCE_UNIT)
                                .WithDetail(new TextDetail("Stirrups: " + section.StirrupText));
        }

        /// <summary>
        /// Per 22.6.3.1(a)
        /// </summary>
        private CheckUnity CheckTransverseTorsionSpacing(ConcreteBeamSection section, double fx, double tu)
        {
            // Torsion below the threshold needs no torsion spacing check.
            if (!AboveTorsionThreshold(section, fx, tu)) { return null; } // code not applicable

            // Stirrup centerline perimeter; the limit scales with it.
            double ph = section.Ph();
            // For example, ph = 80 gives min(10, 12) = 10 in; ph over 96 leaves 12 in in control.
            double spcerrorLimit = Math.Min(ph / 8, 12);

            // The no-stirrup branch reuses the closed-stirrup message from PhiTn.
            return (section.HasStirrups ? new CheckUnity(section.StirrupSpacing.Value, spcerrorLimit, ETUnit.LENGTH_SMALL_UNIT, "9.7.6.3.3")
                                            .WithDetail("s,act", section.StirrupSpacing.Value, ETUnit.LENGTH_SMALL_UNIT)
                                         : new CheckUnity(spcerrorLimit, ETUnit.LENGTH_SMALL_UNIT, "9.7.6.3.3", "Members subjected to torsion must have closed stirrups along their full length."))
                                        .WithDetail("s,max", spcerrorLimit, ETUnit.LENGTH_SMALL_UNIT)
                                        .WithDetail("ph", ph, ETUnit.LENGTH_SMALL_UNIT)
                                        .WithDetail("Tu", tu, ETUnit.MOMENT_UNIT)
                                        .WithDetail("Nu", -fx, ETUnit.FORCE_UNIT)
                                        .WithDetail(new TextDetail("Stirrups: " + section.StirrupText));
        }

        /// <summary>
        /// Converts f'c from ksi to psi for the root, then divides by 1000 back to kips. For
        /// example, f'c = 4, bw = 12 and d = 20 give 4 × 63.25 × 240 / 1000 ≈ 60.7 kips. Above
        /// that, the limit is min(d/4, 12) = 5 in; otherwise it is min(d/2, 24) = 10 in.
        /// </summary>
        private static double SmaxShear(double bw, double d, double fc, double vsReqd) =>
            vsReqd > 4 * Math.Sqrt(fc * 1000) * bw * d / 1000 ? Math.Min(d / 4, 12) : Math.Min(d / 2, 24);

        /// <summary> returns Smax in inches </summary>
        private static double StirrupLegSpacingLimit(double bw, double d, double fc, double vsReqd) =>
            vsReqd > 4 * Math.Sqrt(fc * 1000) * bw * d / 1000 ? Math.Min(d / 2, 12) : Math.Min(d, 24);

        #endregion Transverse Spacing

        #region Calc Effective Width
        /// <summary> per 9.7.1.1 and 9.7.1.2, does not apply for T in non-composite flexure (slab wider than stem) </summary>
        /// <param name="L">from center of supports</param>
        /// <param name="beamSpacing">c-c distance between beams</param>
        public double CalcEffectiveSlabWidth(ConcreteBeamSection section, double L, double beamSpacing)
        {
            // Debugging assertion only; L ≤ 0 would make the L/12 or L/8 limits zero or negative.
            Debugging.AssertCondition(L > 0, "L <= 0 in effectiveSlabWidth");

            // Clear distance to the next beam split in half, e.g. (120 − 12) / 2 = 54 in.
            double halfOfSpacing = (beamSpacing - section.Width) / 2;

            // The type picks the overhang rules; FlangeWidth caps every flanged result.
            switch (section.Type)
            {
                // One overhang: min(6hf, half spacing, L/12) plus the web, capped by FlangeWidth.
                case ConcreteBeamType.Spandrel:
                    // For example, hf = 6, half spacing 54 and L = 240: min(36, 54, 20) = 20, so
                    // the width is 32 in if the flange allows.
                    double leftWidth = DoubleUtility.Min(6 * section.SlabThickness, halfOfSpacing, L / 12); // (LRFD 9.9.1.1)
                    return Math.Min(leftWidth + section.Width, section.FlangeWidth);
                // Two equal overhangs of min(8hf, half spacing, L/8).
                case ConcreteBeamType.Tee:
                    // For example, hf = 6, half spacing 54 and L = 240: min(48, 54, 30) = 30, so
                    // the width is 2 × 30 + 12 = 72 in, capped by FlangeWidth.
                    double overhang = DoubleUtility.Min(8 * section.SlabThickness, halfOfSpacing, L / 8); // (LRFD 9.9.1.1)
                    return Math.Min(2 * overhang + section.Width, section.FlangeWidth);
                case ConcreteBeamType.Rectangle:
                    // Rectangles return the web width, ignoring span and spacing.
                    return section.Width;
                default:
                    // Any ConcreteBeamType value not handled above throws.
                    throw new IXRARIXException("add a new ConcreteBeamType in CalcEffectiveSlabWidth");
            }
        }

        #endregion Calc Effective Width


        #region Deep Beam

        /// <summary> A member should be classified as a deep beam if its clear span, ln, does not exceed four times the overall member depth.
        /// clear dimension is from 22.2.4.2 and 25.2.2 </summary>
        /// <returns>Warnings</returns>
        public IEnumerable<string> DeepBeamWarning(ConcreteBeamSection section, double clearSpan)
        {
            // Clear span under 4h triggers the warning. For example, h = 24 warns for spans below
            // 96 in; as an iterator this runs only when the result is enumerated.
            if (clearSpan < 4 * section.Height)
            {
                // At most one warning is produced.
                yield return "Member may be a deep beam per 9.9.1.1. Design checks do not consider deep beam behavior.";
            }
        }

        #endregion Deep Beam


        #region Columns

        /// <summary>
        /// Returns true when kl / (factor × dimension) exceeds the limit. The factor is 0.3 for
        /// rectangles and 0.25 otherwise, and the limit is 22 with sway or min(34 − 12|M1/M2|, 40)
        /// without. For example, a rectangle 12 in deep, kl = 120 and M1/M2 = 0.5 give a limit of
        /// 28, and 120 / (0.3 × 28) ≈ 14.3 &gt; 12, so the column is slender.
        /// </summary>
        public bool CheckForSlenderColumn(ConcreteColumnShape shape, double kl, double m1, double m2, double fx, bool isWeak, bool isSideSway)
        {
            // Uses the column dimension in the chosen direction; the factor turns it into the
            // comparison length.
            double rad = isWeak ? shape.Width : shape.Depth;
            double factor = shape.IsRectangleShape ? 0.3 : 0.25;
            // With M2 zero the ratio becomes huge, the limit goes negative, and the method returns
            // true.
            double m1OverM2 = m2.IsZero() ? 1E30 : Math.Abs(m1 / m2);
            // The absolute value is taken, so single and double curvature reduce the limit alike.
            double slenderness = isSideSway ? 22 : Math.Min(34 - 12 * m1OverM2, 40);
            // A limit at or below zero counts as slender, which covers the M2 = 0 case.
            return slenderness <= 0 || kl / (factor * slenderness) > rad;
        }

        /// <summary>
        /// Worst of the maximum steel, minimum steel and bar-fit checks for longitudinal column
        /// bars.
        /// </summary>
        public CheckUnity CheckColumnMaxMinSteel(ConcreteColumnShape shape, SpliceType spliceType)
            => CheckUnityComparer.Worst(CheckMaxSteel(shape), CheckMinSteel(shape), CheckColumnReinfFit(shape, spliceType));

        /// <summary>
        /// Fails with unity 10 when longitudinal steel exceeds 8% of the gross area, else 0. For
        /// example, Ag = 144 allows 11.52 in².
        /// </summary>
        private static CheckUnity CheckMaxSteel(ConcreteColumnShape shape)
        {
            double aGross = shape.Area;
            double asMax = 0.08 * aGross;
            // Assumes every bar is the single BarSize.
            double asActual = Rebar.RebarArea(shape.Reinforcement.BarSize) * shape.Reinforcement.TotalBarCount;
            return new CheckUnity(asActual > asMax ? 10 : 0, "10.6.1.1")
                        .WithDetail("Ag", aGross, ETUnit.AREA_SMALL_UNIT)
                        .WithDetail("As,max", asMax, ETUnit.AREA_SMALL_UNIT)
                        .WithDetail("As,act", asActual, ETUnit.AREA_SMALL_UNIT);
        }

        /// <summary>
        /// Fails with unity 10 below 1% of the gross area. For example, Ag = 144 needs 1.44 in²;
        /// equality passes.
        /// </summary>
        private static CheckUnity CheckMinSteel(ConcreteColumnShape shape)
        {
            double aGross = shape.Area;
            double asMin = 0.01 * aGross;
            double asActual = Rebar.RebarArea(shape.Reinforcement.BarSize) * shape.Reinforcement.TotalBarCount;
            return new CheckUnity(asActual < asMin ? 10 : 0, "10.6.1.1")
                        .WithDetail("Ag", aGross, ETUnit.AREA_SMALL_UNIT)
                        .WithDetail("As,min", asMin, ETUnit.AREA_SMALL_UNIT)
                        .WithDetail("As,act", asActual, ETUnit.AREA_SMALL_UNIT);
        }

        /// <summary>
        /// Minimum clear spacing between longitudinal bars is max(1.5 in, 1.5db). For example, a
        /// #11 (1.41 in) needs about 2.12 in; the reference is replaced with this clause.
        /// </summary>
        private static CheckUnity CheckColumnReinfFit(ConcreteColumnShape shape, SpliceType spliceType)
            => ConcreteColumnUtility.MinLongitudinalBarsSpacing(shape, spliceType, MinimumLongitudinalColumnBarSpacing(shape.Reinforcement.BarSize))
                                    .WithReference("25.2.3");

        /// <summary>
        /// Stirrups are required when |Vu| exceeds 0.5·ϕ·Vc, with Vc computed using the typical tie
        /// as the stirrup.
        /// </summary>
        private bool AreStirrupsRequiredForShear(ConcreteColumnShape section, ConcreteColumnCheckProcess.ShearForceSet shearSet, bool isHighSeismic)
        {
            // Width and depth follow the shear direction in the set.
            var geom = ShearGeometry(section, shearSet.IsWeakShear);
            double vc = Vc(section, shearSet.IsWeakShear, shearSet.Fx, geom.bw, geom.d, ColumnReinforcementExtensions.TypicalStirrup(section.Reinforcement)).Capacity;
            // Strictly greater, so |Vu| equal to half ϕVc does not require stirrups.
            return Math.Abs(shearSet.Vu) > 0.5 * PhiShear(isHighSeismic) * vc;
        }

        /// <summary>Axial compressive strength (Eqn 22.4.2.1)</summary>
        public SpecCapacity PhiPn(ConcreteColumnShape shape)
        {
            // 0.75 for spiral and 0.65 for ties.
            double phi = PhiAxial(shape.Reinforcement.IsConfinementSpiral);//factor of safety
            // Longitudinal fy is capped at 100 ksi and shown only when capped.
            var fy = DesignFy(shape.Fy, 100);

            // ϕ·α·(0.85f'c(Ag − As) + As·fy). For example, tied, Ag = 144, As = 2.37, f'c = 4 and
            // fy = 60: 0.65 × 0.80 × (481.5 + 142.2) ≈ 324 kips.
            return new SpecCapacity(phi * Pn(shape.Reinforcement.IsConfinementSpiral, shape.Reinforcement.LongitudinalAs(), shape.Area, shape.Fc,
                                                                                shape.Reinforcement.LongitudinalAs() * fy.designFy), 
                                    ETUnit.FORCE_UNIT, "22.4.2")
                            .WithDetail("ϕ", ETUnit.UNITLESS_UNIT, phi)
                            .MapIf(fy.isLimited, sc => sc.WithDetail("Fy", ETUnit.STRESS_UNIT, fy.designFy));
        }

        /// <summary> Eqn 22.4.2.3 </summary>
        public double PhiPn(double fpc, double aGross, double aSteel, double steelAsFy, ConfinementReinfType transverseType, double minDimension)
            => transverseType == ConfinementReinfType.Spiral ? PhiAxial(isSpiral: true) * Pn(true, aSteel, aGross, fpc, steelAsFy) 
                                                             : PhiAxial(isSpiral: false) * Pn(false, aSteel, aGross, fpc, steelAsFy);

        /// <summary>
        /// The steel force is passed in ready-made, so the caller decides whether fy is capped.
        /// </summary>
        private static double Pn(bool isSpiral, double aSteel, double aGross, double fc, double aSteelFy)
        {
            // Concrete stress factor applied to the net concrete area.
            double alphaCc = 0.85;  // Code facter
            // Spiral members keep 0.85 of the nominal load and tied ones 0.80.
            double alpha = isSpiral ? 0.85 : 0.80; // Code factor for capacity reduction with load eccentricity
            // Net concrete area Ag − As avoids counting the bar area twice.
            return alpha * (alphaCc * fc * (aGross - aSteel) + aSteelFy);
        }

        /// <summary>
        /// Builds the interaction diagram from two anchor points. The compression end is φPn at
        /// zero moment and −0.003 strain, with the axial ϕ. The tension end is −φPnt with the yield
        /// strain and 0.90. PhiFlexure is passed twice so the helper can assign ϕ along the curve.
        /// </summary>
        public InteractionDiagramPair InteractionCapacity(ConcreteColumnShape shape)
        {
            // ACI318-14 Section 9.3.2.1 and 10.3.6
            // it gives the following equations
            // as a linear interpolation between the pure-axial and pure-tension regimes defined as
            // Pu   <= phi*Pn_max            (1)
            // Pu*e <= phi*Pn_max*(ec - c)/c (2)
            // and (then from strain geometry)
            // Pu*e <= phi*(0.85*f_c'*a*(h/2-a/2)+(A_s1*f_s1*(d-h/2)))
            // Fss = Es * 0.003 * (d - c) / c -- (pretension_limited to Fy) -- (3)
            // f_pc = Pu/Ag                   -- (4)
            // For the onset of compression (ec) Eq (2) is a cubic curve in terms of the member dimensions and rebar layout
            return ConcreteColumnInteraction.InteractionCapacity(shape, new InteractionPoint(PhiPn(shape).Capacity, 0, -ConcreteStrainLimit, PhiAxial(shape.Reinforcement.IsConfinementSpiral), PhiAxial(shape.Reinforcement.IsConfinementSpiral)),
                         new InteractionPoint(-PhiPnTension(shape).Capacity, 0, shape.Reinforcement.MainFy / Es, 0.90, 0.90), DesignFy(shape.Fy, 100).designFy,
                      Es, ConcreteStrainLimit, Beta1(shape.Fc), 0.85, PhiFlexure, PhiFlexure);
        }

        /// <summary>
        /// Uses the total longitudinal area and the shape's fy as given, without DesignFy.
        /// </summary>
        public SpecCapacity PhiPnTension(ConcreteColumnShape shape) => PhiPnTension(shape.Reinforcement.LongitudinalAs(), shape.Fy, shape.Area);

        /// <summary> Eqn 22.4.3 </summary>
        public SpecCapacity PhiPnTension(double @as, double fy, double aGross) => 
            new SpecCapacity(0.9 * @as * fy, ETUnit.FORCE_UNIT, "22.4.3").WithDetail("As", ETUnit.AREA_SMALL_UNIT, @as)
                                                                                                         .WithDetail("Fy", ETUnit.STRESS_UNIT, fy)
                                                                                                         .WithDetail("ϕ", ETUnit.UNITLESS_UNIT, 0.9);


        #endregion Columns


        #region Transverse Checks for Columns

        /// <summary>
        /// Returns null when shear does not require stirrups. Otherwise it compares the typical
        /// tie's Av with minimum Av/s × spacing and returns unity 10 on failure, else 0.
        /// </summary>
        public CheckUnity CheckTransverseMinSteel(ConcreteColumnShape section, ConcreteColumnCheckProcess.ShearForceSet shearSet, bool isHighSeismic)
        {
            // assume stirrups provide only rectangular confinement, not cross ties
            if (!AreStirrupsRequiredForShear(section, shearSet, isHighSeismic)) { return null; }

            // Same direction-dependent bw as the shear strength check.
            var geom = ShearGeometry(section, shearSet.IsWeakShear);

            // min Av/s in 10.6.2.2
            var minAvOverS = MinAvOverS(section.Concrete, section.Reinforcement.ConfinementFy, geom.bw);
            
            // For example, a minimum Av/s of 0.01 in at 12 in spacing needs 0.12 in².
            double avMin = minAvOverS.Capacity * section.Reinforcement.ConfinementSpacing;
            // Only the typical tie is counted; cross ties are not added.
            double avProv = ColumnReinforcementExtensions.TypicalStirrup(section.Reinforcement).Av;

            // Strictly less fails, so equality passes.
            return new CheckUnity(avProv < avMin ? 10 : 0, "10.6.2.1")
                        .WithDetails(minAvOverS.Details)
                        .WithDetail("s", section.Reinforcement.ConfinementSpacing, ETUnit.LENGTH_SMALL_UNIT)
                        .WithDetail("Av", avProv, ETUnit.AREA_SMALL_UNIT)
                        .WithDetail("Av,min", avMin, ETUnit.AREA_SMALL_UNIT);
        }

        /// <summary>
        /// Worst of the confinement detailing and the shear spacing check.
        /// </summary>
        public CheckUnity CheckTransverseSpacing(ConcreteColumnShape section, ConcreteColumnCheckProcess.ShearForceSet shearSet, bool isHighSeismic)
            => CheckUnityComparer.Worst(CheckConfinementSpacing(section), 
                                        CheckTransverseShearSpacing(section, shearSet, isHighSeismic));

        /// <summary>
        /// Ties and spirals follow separate rule sets.
        /// </summary>
        private static CheckUnity CheckConfinementSpacing(ConcreteColumnShape shape)
        {
            // Anything that is not a spiral goes to the tie checks.
            if (!shape.Reinforcement.IsConfinementSpiral) { return TieChecks(shape); }

            return SpiralChecks(shape);
        }

        /// <summary>
        /// Worst of the tie spacing and tie size checks.
        /// </summary>
        private static CheckUnity TieChecks(ConcreteColumnShape shape)
            => CheckUnityComparer.Worst(TieSpacingCheck(shape), TieSizeCheck(shape.Reinforcement));

        /// <summary>
        /// The spacing limit is the smallest of 16 bar diameters, 48 tie diameters and the column
        /// width. For example, #8 bars, #3 ties and width 14 give min(16, 18, 14) = 14 in.
        /// </summary>
        private static CheckUnity TieSpacingCheck(ConcreteColumnShape shape)
        {
            // Center-to-center spacing is compared directly with the limit.
            double sActual = shape.Reinforcement.ConfinementSpacing;
            double sMax = DoubleUtility.Min(16 * Rebar.RebarDiameter(shape.Reinforcement.BarSize),                   // 25.7.2.1(a)
                                             48 * Rebar.RebarDiameter(shape.Reinforcement.ConfinementSize),         // 25.7.2.1(b)
                                             shape.Width);                                                          // 25.7.2.1(c)
            // Fails with unity 10 only when the spacing is strictly greater than the limit.
            return new CheckUnity(sActual > sMax ? 10 : 0, "25.7.2.1b")
                        .WithDetail("s,actual", sActual, ETUnit.LENGTH_SMALL_UNIT)
                        .WithDetail("s,max", sMax, ETUnit.LENGTH_SMALL_UNIT);
        }

        /// <summary>
        /// Bars up to #10 need ties of at least #3, and #11 or larger need at least #4. A failing
        /// pair returns CouldNotFind, otherwise null.
        /// </summary>
        private static CheckUnity TieSizeCheck(IColumnReinforcement reinf)
        {
            // Rebar.CompareBySize orders the bar sizes; strictly smaller than the minimum fails.
            if (Rebar.CompareBySize.Compare(reinf.BarSize, RebarSize.REBAR_10) <= 0 && Rebar.CompareBySize.Compare(reinf.ConfinementSize, RebarSize.REBAR_3) < 0)
            { return ACI2019Spec.CouldNotFind("25.7.2.1 and 25.7.3.2"); }
            else if (Rebar.CompareBySize.Compare(reinf.BarSize, RebarSize.REBAR_11) >= 0 &&
                Rebar.CompareBySize.Compare(reinf.ConfinementSize, RebarSize.REBAR_4) < 0)
            { return ACI2019Spec.CouldNotFind("25.7.2.1 and 25.7.3.2"); }
            else
            { return null; }
        }

        /// <summary>
        /// Worst of the 1 in clear minimum, the 3 in clear maximum, the spiral size and the spiral
        /// volume checks.
        /// </summary>
        private static CheckUnity SpiralChecks(ConcreteColumnShape shape)
            => CheckUnityComparer.Worst(SpiralMaxMinCheck(shape.Reinforcement, 1, "25.7.3.1a", false),
                                         SpiralMaxMinCheck(shape.Reinforcement, 3, "25.7.3.1b", true),
                                         SpiralSizeCheck(shape.Reinforcement),
                                         SpiralVolumeCheck(shape));

        /// <summary>
        /// Compares clear pitch, the spacing minus the spiral bar diameter, with the limit as a
        /// maximum or a minimum. For example, a 3 in pitch with a #4 spiral gives 2.5 in clear,
        /// which passes both.
        /// </summary>
        private static CheckUnity SpiralMaxMinCheck(IColumnReinforcement reinf, double limit, string codeRef, bool isMax)
        {
            // these spacing limits are for clear spacing, not center-to-center
            double sActual = reinf.ConfinementSpacing - Rebar.RebarDiameter(reinf.ConfinementSize);
            // && binds tighter than ||, so only the comparison matching isMax is applied.
            return new CheckUnity(isMax && (sActual > limit) || !isMax && (sActual < limit) ? 10 : 0, codeRef)
                        .WithDetail("s,clear actual", sActual, ETUnit.LENGTH_SMALL_UNIT)
                        .WithDetail("s,clear " + (isMax ? "max" : "min"), limit, ETUnit.LENGTH_SMALL_UNIT);
        }

        /// <summary>
        /// The spiral must be #3 or larger, else unity 10 with a warning.
        /// </summary>
        private static CheckUnity SpiralSizeCheck(IColumnReinforcement reinf)
        {
            // Null means the size passes.
            return Rebar.CompareBySize.Compare(reinf.ConfinementSize, RebarSize.REBAR_3) >= 0 ? null
                   : new CheckUnity(10, "25.7.3.2").WithWarning("Confinement ties do not meet minimum bar size limitations.");
        }

        /// <summary>
        /// Largest pitch that meets the minimum volumetric ratio: the spiral volume per loop
        /// divided by the core area gives the steel per unit of pitch, and dividing by ρs gives the
        /// maximum spacing.
        /// </summary>
        private static CheckUnity SpiralVolumeCheck(ConcreteColumnShape shape)
        {
            // Volume of spiral steel in one turn, from the column utility.
            double lp = ConcreteColumnUtility.VolumeOfSpiralPerLoop(shape);
            // Core area, as used in Eqn25_7_3_3.
            double aCh = ConcreteColumnUtility.AchSpiral(shape.Depth, shape.Cover);
            // Spiral yield is capped at 100 ksi for the ratio.
            var fyt = DesignFy(shape.Reinforcement.ConfinementFy, 100);
            // A larger Ag/Ach or f'c raises ρs and shortens the allowed pitch.
            double minVolumeRatio = Eqn25_7_3_3(shape, fyt.designFy);
            // 25.7.3.3 (Eqn 25.7.3.3) is the minium percentage of spiral for confinement
            //        (factor 101)   (actual steel area) 
            double maxSpacing = lp / aCh / minVolumeRatio;    // lp/aCh is volume of spiral per area region confined
            // Actual pitch, compared with the maximum.
            double actualSpacing = shape.Reinforcement.ConfinementSpacing;

            // Fails only when the pitch is strictly above the maximum.
            return new CheckUnity(actualSpacing > maxSpacing ? 10 : 0, "25.7.3.3")
                        .WithDetail("s,actual", actualSpacing, ETUnit.LENGTH_SMALL_UNIT)
                        .WithDetail("s,max", maxSpacing, ETUnit.LENGTH_SMALL_UNIT)
                        .WithDetail("ρs", minVolumeRatio, ETUnit.UNITLESS_UNIT)
                        .MapIf(fyt.isLimited, cu => cu.WithDetail("Fyt", fyt.designFy, ETUnit.STRESS_UNIT));
        }

        #endregion Transverse Checks for Columns

        #region Shear

        /// <summary>
        /// ρs = 0.45·(Ag/Ach − 1)·f'c/fyt. For example, Ag = 201, Ach = 154, f'c = 5 and fyt = 60
        /// give about 0.0114.
        /// </summary>
        private static double Eqn25_7_3_3(ConcreteColumnShape shape, double designFyt)
        {
            // 25.7.3.3 (Eqn 25.7.3.3) is the minium percentage of spiral for confinement
            //        (factor 101)   (actual steel area)    
            double aCh = ConcreteColumnUtility.AchSpiral(shape.Depth, shape.Cover);
            // Ag equal to Ach makes ρs zero, and then SpiralVolumeCheck divides by zero.
            return 0.45 * (shape.Area / aCh - 1) * (shape.Fc / designFyt);
        }

        /// <summary>
        /// Checks the tie spacing against the shear spacing limit.
        /// </summary>
        private CheckUnity CheckTransverseShearSpacing(ConcreteColumnShape section, ConcreteColumnCheckProcess.ShearForceSet shearSet, bool isHighSeismic)
        {
            // No shear-required stirrups means the shear spacing rule does not apply.
            if (!AreStirrupsRequiredForShear(section, shearSet, isHighSeismic)) { return null; } // code not applicable

            // Direction-dependent bw and d, as in PhiVn.
            var geom = ShearGeometry(section, shearSet.IsWeakShear);
            
            // Required Vs uses the typical tie as the stirrup in Vc.
            double vsReqd = VsRequired(section, shearSet, geom.bw, geom.d, ColumnReinforcementExtensions.TypicalStirrup(section.Reinforcement), isHighSeismic);
            // Same two limit sets as beams, e.g. 5 in or 10 in for d = 20.
            double sMax = SmaxShear(geom.bw, geom.d, section.Concrete.Fc, vsReqd);

            // Unity 10 when the tie spacing exceeds the limit, else 0.
            return new CheckUnity(section.Reinforcement.ConfinementSpacing > sMax ? 10 : 0, "10.7.6.5.2")
                        .WithDetail("s,act", section.Reinforcement.ConfinementSpacing, ETUnit.LENGTH_SMALL_UNIT)
                        .WithDetail("s,max", sMax, ETUnit.LENGTH_SMALL_UNIT);
        }

        /// <summary>
        /// Demand Vu over ϕVn for one direction; errors from PhiVn pass through inside the unity.
        /// </summary>
        public CheckUnity CheckShear(ConcreteColumnShape section, ConcreteColumnCheckProcess.ShearForceSet shearSet, bool highSeismic) => 
            new CheckUnity(shearSet.Vu, 1.0, PhiVn(section, shearSet, highSeismic));

        /// <summary> Biaxial Shear Unity. </summary>
        public CheckUnity CheckBiaxialShear(ConcreteColumnShape section, bool highSeismic,
                                            ConcreteColumnCheckProcess.ShearForceSet strong, ConcreteColumnCheckProcess.ShearForceSet weak)
        {
            // Round and other non-rectangular shapes combine the two directions into a single
            // resultant.
            if (!section.IsRectangleShape)
            {
                // Round shapes get one resultant shear check.
                return CheckRoundBiaxialShear(section, highSeismic, strong, weak);
            }

            // Rectangular shapes add the two directional unities.
            return CheckRectBiaxialShear(section, highSeismic, strong, weak);
        }

        /// <summary>
        /// Combine unity checks for bi-axial shear per 22.5.1.11 for Rectangular shapes.
        /// Returns null if biaxial shear checks is not needed. If it is needed, the Unities are the sum of the [strong, weak] unity checks.
        /// </summary>
        private CheckUnity CheckRectBiaxialShear(ConcreteColumnShape section, bool highSeismic, 
                                                 ConcreteColumnCheckProcess.ShearForceSet strong, ConcreteColumnCheckProcess.ShearForceSet weak)
        {
            // Each direction is checked on its own first, and an error stops further work.
            var vyCheck = CheckShear(section, strong, highSeismic);
            // Strong-axis errors are returned before the weak axis is evaluated.
            if (vyCheck.Error != null) { return vyCheck; }

            // The weak axis uses its own geometry through the IsWeakShear flag.
            var vzCheck = CheckShear(section, weak, highSeismic);
            if (vzCheck.Error != null) { return vzCheck; }

            // If either unity is at or below 0.5, the interaction check is skipped and null is
            // returned.
            if (vyCheck.Ratio <= 0.5 || vzCheck.Ratio <= 0.5)
            {
                // Null means no biaxial requirement; the single-axis checks stand.
                return null;
            }

            // Sum of unities over 1.5. For example, 0.7 and 0.8 give 1.5 / 1.5 = 1.0, so the check
            // fails when the sum exceeds 1.5.
            return new CheckUnity((vyCheck.Ratio + vzCheck.Ratio) / (0.5 + 1.0), "22.5.1.11")
                           .WithDetail("Vy Unity", vyCheck.Ratio, ETUnit.UNITLESS_UNIT)
                           .WithDetail("Vz Unity", vzCheck.Ratio, ETUnit.UNITLESS_UNIT);
        }


        /// <summary>
        /// Combines the two shears, and separately the two moments, by the square root of the sum
        /// of squares, then checks them as one shear set.
        /// </summary>
        private CheckUnity CheckRoundBiaxialShear(ConcreteColumnShape section, bool highSeismic,
                                                  ConcreteColumnCheckProcess.ShearForceSet strong, ConcreteColumnCheckProcess.ShearForceSet weak)
        {
            // For example, Vu of 30 and 40 kips gives 50 kips; only the strong set's Fx is used.
            var beamShears = new ConcreteColumnCheckProcess.ShearForceSet(Math.Sqrt(Math.Pow(strong.Vu, 2) + Math.Pow(weak.Vu, 2)),
                                               Math.Sqrt(Math.Pow(strong.Mu, 2) + Math.Pow(weak.Mu, 2)),
                                               strong.Fx, MemberForce.Vy);
            // The combined set is tagged Vy, so it goes through the strong-direction geometry.
            return CheckShear(section, beamShears, highSeismic);
        }

        /// <summary>
        /// Column shear ϕ(Vc + Vs) with the typical tie as the stirrup and the direction-dependent
        /// bw and d, built the same way as for beams.
        /// </summary>
        private SpecCapacity PhiVn(ConcreteColumnShape section, ConcreteColumnCheckProcess.ShearForceSet shearSet, bool highSeismic)
        {
            // bw and d depend on the shape and on the shear direction.
            var geom = ShearGeometry(section, shearSet.IsWeakShear);
            // The typical tie is the stirrup for both Vc and Vs.
            var stirrup = ColumnReinforcementExtensions.TypicalStirrup(section.Reinforcement);
            // Stirrup text for the report uses the confinement spacing.
            var stirrupText = ConcreteBeamSection.GetStirrupText(section.Reinforcement.ConfinementSpacing, stirrup);
            // Vc for the column includes its axial force and the longitudinal steel for the
            // direction.
            var vc = Vc(section, shearSet.IsWeakShear, shearSet.Fx, geom.bw, geom.d, stirrup);
            // Errors are returned before Vs is computed.
            if (vc.Error != null) { return vc; }
            // Vs uses the confinement spacing as the stirrup spacing.
            var vs = Vs(section.Concrete, geom.bw, geom.d, stirrup, section.Reinforcement.ConfinementSpacing);
            // Second error check, matching the beam version.
            if (vs.Error != null) { return vs; }

            // The shared assembler adds ϕ and the details.
            return PhiVn(vc, vs, geom.bw, geom.d, stirrupText, highSeismic);
        }

        /// <summary>
        /// Column wrapper over the general Vc. Gross area is used for the axial term, and the steel
        /// area comes from ConcreteColumnUtility.LongitudinalBarArea.
        /// </summary>
        private SpecCapacity Vc(ConcreteColumnShape section, bool isWeakShear, double fx, double bw, double d, Stirrup stirrup)
        {
            // The area returned here is passed to Vc as As.
            double nBars = ConcreteColumnUtility.LongitudinalBarArea(section, 2.0/3, isWeakShear, 100);
            // The size effect is always included for columns.
            return Vc(fx, bw, d, section.Concrete, nBars, section.Area, stirrup, section.Reinforcement.ConfinementSpacing, false);
        }

        /// <summary>
        /// Same required-Vs rule as beams, with Vc built from the column wrapper.
        /// </summary>
        private double VsRequired(ConcreteColumnShape section, ConcreteColumnCheckProcess.ShearForceSet shearSet, double bw, double d, Stirrup stirrup,  bool isHighSeismic)
            => VsRequired(shearSet.Vu, () => Vc(section, shearSet.IsWeakShear, shearSet.Fx, bw, d, stirrup).Capacity, isHighSeismic);

        /// <summary>
        /// get the width and depth (of concrete beam, or conc. col) per 22.5.2.1(b) for Av/s used in calcs for Nominal Stirrup Shear Capacity, 
        /// but only when calculating Fine or Coarse (which one is determined by <paramref name="isWeakShear"/>) Shear Capacity for columns
        /// </summary>
        private static (double bw, double d) ShearGeometry(ConcreteColumnShape section, bool isWeakShear)
        {
            // Rectangular sections use depth as bw for weak-axis shear and width for strong-axis
            // shear; round shapes use depth either way. d comes from the column CalcD.
            return (section.IsRectangleShape ? (isWeakShear ? section.Depth : section.Width) : section.Depth, CalcD(section, isWeakShear));
        }

        /// <summary>
        /// Returns Vs required, which is 0 if Phi*Vc > vu and greater than 0 
        /// when stirrups are needed for shear.
        /// </summary>
        private static double VsRequired(double vu, Func<double> vc, bool isHighSeismic)
            => Math.Max(Math.Abs(vu) / PhiShear(isHighSeismic) - vc(), 0);

        #endregion Shear


        #region Miscellaneous

        /// <summary>
        /// Caps a yield strength and flags the cap. For example, fy = 120 with limit 100 gives
        /// (100, true), and fy = 60 gives (60, false).
        /// </summary>
        public static (double designFy, bool isLimited) DesignFy(double fy, double fyLimit) => fy > fyLimit ? (fyLimit, true) : (fy, false);

        /// <summary>
        /// Thin wrapper over the rebar diameter table.
        /// </summary>
        private static double Diameter(RebarSize barSize) => Rebar.RebarDiameter(barSize);

        /// <summary> Lightweight concrete factor from the unit weight in kip/in^3 </summary>
        public static double Lambda(double concreteWeight)
        {
            // Unit weight is in kip/in³; w × 12³ × 1000 converts it to pcf. For example, 120 pcf
            // gives 0.0075 × 120 = 0.90.
            if (concreteWeight <= 5.787037037037038E-05) { return 0.75; }      // 100 pcf
            else if (concreteWeight <= 7.8125E-05)                                // 135 pcf
            { return Math.Min(0.0075 * concreteWeight * Math.Pow(12, 3) * 1000, 1); }
            else { return 1; }
        }

        /// <summary>
        /// Public instance wrapper over the static test.
        /// </summary>
        public bool IsLightWeight(double concreteWeight) => IsLightWeightConcrete(concreteWeight);

        /// <summary>
        /// Lightweight means at or below the 135 pcf bound used by Lambda.
        /// </summary>
        private static bool IsLightWeightConcrete(double concreteWeight) => concreteWeight <= 7.8125E-05;

        /// <summary>
        /// Failing unity 10 with a fixed tie-size warning; only the code reference changes.
        /// </summary>
        internal static CheckUnity CouldNotFind(string codeRef) => new CheckUnity(10, codeRef).WithWarning("Confinement ties do not meet minimum bar size limitations.");

        #endregion
    }
}
