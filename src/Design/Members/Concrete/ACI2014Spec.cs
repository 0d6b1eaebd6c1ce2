/*
 * Computes ACI 318-14 capacities and code checks for reinforced concrete beams and columns through
 * one lazily created shared instance. Beam flexure runs from PhiMn through effective depth
 * (CalcD), a steel strain solve and the compression block to a SpecCapacity with details.
 * AsRequired and AsMax search over trial steel areas by calling the private PhiMn overload
 * repeatedly. Shear, torsion, minimum-steel and spacing checks share Vc, Vs, the torsion threshold
 * and DesignFy, which caps yield strengths and flags the cap so the capped value is shown as a
 * detail. Checks return null when they do not apply, and CheckUnityComparer.Worst picks the
 * governing result among several.
 */
using IXRARIX.Core.Engineering.Results;
using IXRARIX.Core.Units;
using IXRARIX.Core.Utility;
using IXRARIX.Data.Materials;
using IXRARIX.Design.Members.Concrete.Column;
using IXRARIX.Design.Results;
using IXRARIX.Core.Properties;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.Immutable;

namespace IXRARIX.Design.Members.Concrete
{
	using Concrete = IXRARIX.Data.Materials.Concrete;

	/// <summary>
	/// The only instance state is the strain limit set in the private constructor, and callers
	/// reach the object only through Instance, so every caller shares the same spec.
	/// </summary>
	public sealed class ACI2014Spec : IConcreteSpec
	{
		public const string SpecificationName = "ACI 318-14";
		public double ConcreteStrainLimit => concreteStrainLimit;
		/// <summary>
		/// Set once to 0.003 in the constructor. It sets the neutral-axis depth in PhiMn, the
		/// flexural strain solve, and the compression end point of the column interaction diagram.
		/// </summary>
		private readonly double concreteStrainLimit;
		/// <summary>
		/// Steel modulus, in the same stress units as Fy. Yield strain is formed as Fy / Es, for
		/// example 60 / 29000 ≈ 0.00207.
		/// </summary>
		public const double Es = 29000;

		/// <summary>
		/// Lazy&lt;T&gt; with its default mode builds the instance once, even under concurrent
		/// first access.
		/// </summary>
		private static readonly Lazy<ACI2014Spec> lazy = new Lazy<ACI2014Spec>(() => new ACI2014Spec());
		public static ACI2014Spec Instance { get { return lazy.Value; } }

		private ACI2014Spec()
		{
			concreteStrainLimit = 0.003;
		}

		/// <summary>
		/// Strength reduction factor from net tensile strain. At or below yield strain it returns
		/// 0.75 for spiral or 0.65 for tied. From 0.005 up it returns 0.9, and between the two it
		/// interpolates linearly. Example, tied: eps_ty = 0.00207 and eps_t = 0.004 give 0.65 +
		/// 0.25·(0.00193 / 0.00293) ≈ 0.815. Both branches reach 0.9 at eps_t = 0.005, so the curve
		/// is continuous. It is also passed as a delegate to the column interaction diagram.
		/// </summary>
		public static double PhiFlexure(bool isSpiral, double eps_t, double esp_ty)
		{
			if (eps_t <= esp_ty)
				return isSpiral ? 0.75 : 0.65;
			else if (eps_t < 0.005)
				return isSpiral ? 0.75+0.15*(eps_t-esp_ty)/(0.005-esp_ty) : 0.65+0.25 * (eps_t-esp_ty)/(0.005-esp_ty); 
			return 0.9;
		}

		/// <summary>
		/// Used for beam and column shear capacity, for the stirrup-required tests, and for
		/// required Vs, so the seismic flag changes all of them together.
		/// </summary>
		public static double PhiShear(bool isHighSeismic)
		{
			return isHighSeismic ? 0.6 : 0.75;
		}

		/// <summary>
		/// Gives the same values as the compression-controlled branch of PhiFlexure. It is used for
		/// axial capacity and for both factor slots of the pure-compression interaction point.
		/// </summary>
		public double PhiAxial(bool isSpiral)
		{
			return isSpiral ? 0.75 : 0.65;
		}

		/// <summary>
		/// Minimum clear spacing between parallel bars is the larger of the bar diameter and 1. For
		/// example, a 0.75 diameter gives 1 and a 1.27 diameter gives 1.27. It is passed as a
		/// delegate to ConcreteBeamFitGuide and is reused by the torsion minimum-spacing check.
		/// </summary>
		public static double MinimumParallelBarSpacing(RebarSize barSize)
		{
			return Math.Max(Diameter(barSize), 1);
		}

		/// <summary>
		/// Returns 1 whatever the bar size. The parameter only makes the method match the delegate
		/// shape the fit guide expects.
		/// </summary>
		private static double MinimumLayerSpacing(RebarSize barSize)
		{
			return 1;
		}

		/// <summary>
		/// β1 is 0.85 up to fc = 4, then falls by 0.05 per unit of fc, with a floor of 0.65.
		/// Examples: fc = 5 gives 0.80, fc = 8 gives exactly 0.65, and fc = 10 gives 0.55, which is
		/// raised to 0.65.
		/// </summary>
		private static double Beta1(double fc)
		{
			var p = 0.85; //9.3.2.7
			if (fc >= 4) p = 0.85-0.05 * (fc-4);
			if (p < 0.65) p = 0.65;
			return p;
		}

		/// <summary>
		/// Takes the larger of 200 and 3·√(fc·1000), then multiplies by b·d / (fy·1000). Example
		/// with b = 12, d = 20, fy = 60: at fc = 4, 3·√4000 ≈ 189.7, so 200 governs and the result
		/// is 200·240 / 60000 = 0.8. At fc = 5, 212.1 governs instead.
		/// </summary>
		private static double AsMin(double b, double d, double fc, double fy)
		{
			return Math.Max(200, 3*Math.Sqrt(fc*1000)) * b*d/(fy*1000);
		}

		/// <summary>
		/// Public beam flexure entry. It picks the tension face from isPositive (bottom when
		/// positive), rejects missing or non-fitting steel with a message-bearing SpecCapacity, and
		/// only then computes capacity.
		/// </summary>
		public SpecCapacity PhiMn(ConcreteBeamSection section, bool isPositive)
		{
			Debugging.AssertObject(section, "section sent to PhiMn");

			// Step 1: Determine d based on distribution of reinforcement per ACI 9.7.2  
			var steelArea = isPositive ? section.BottomBarArea : section.TopBarArea;
			// With no steel on the tension face there is nothing to solve strain for, so the
			// method stops here rather than calling the strain solver with zero area.
			if (DoubleUtility.IsZero(steelArea))
				return new SpecCapacity("Section is missing required bending reinforcement.", ETUnit.MOMENT_UNIT, "ACI Chapter 22");
			// Fit is checked with the same spacing delegates that CalcD later uses, so the d used
			// for capacity belongs to a layout that actually fits.
			if (!ConcreteBeamFitGuide.RebarFitsInBeam(section, isPositive, MinimumParallelBarSpacing, MinimumLayerSpacing, 2))
				return new SpecCapacity("Reinforcement doesn't fit in cross-section", ETUnit.MOMENT_UNIT, "ACI Chapter 25");

			return PhiMn(section, steelArea, isPositive);
		}

		/// <summary>
		/// Takes any trial steel area, which is what lets AsRequired and AsMax probe capacity. The
		/// steps are: cap Fy at 80, compute d, solve steel strain, reject strain under 0.004, get c
		/// by strain compatibility, take the block depth β1·c, and find the compression resultant.
		/// The moment is φ·As·Fy·(d − ar).
		/// </summary>
		private SpecCapacity PhiMn(ConcreteBeamSection section, double areaOfSteel, bool isPositive)
		{
			var (Fy, limit) = DesignFy(section.Fy, 80);

			var d = CalcD(section, isPositive);
			// Step 2: Calculate the steel strain at the section determined by "d" and 
			// find the resistance factor phi per ACI 21.2.2 
			var eps_t = FlexuralSteelStrain(section, areaOfSteel, isPositive);
			// A null strain (no solution from the solver) and a strain under 0.004 both return an
			// error capacity, so a failed solve is treated the same as an over-reinforced section.
			if (!eps_t!.HasValue || eps_t - 0.004 < 0)
				return new SpecCapacity("Member strain is less than 0.004.", ETUnit.MOMENT_UNIT, "9.3.3.1");
			// Strain compatibility gives c = d·εcu / (εt + εcu). Example: d = 20 and εt = 0.006
			// give c = 20·0.003 / 0.009 ≈ 6.67; with β1 = 0.85 the block depth is about 5.67.
			var c = d * ConcreteStrainLimit / (eps_t.Value + ConcreteStrainLimit);
			var beta1 = Beta1(section.Concrete.Fc);
			var effectiveC = beta1 * c;

			var compressionResults = ConcreteUtility.CompressionArea(section, effectiveC, isPositive);
			// Item2 is subtracted from d below to form the lever arm of the tension steel.
			var ar = compressionResults.Item2;

			// Beams always use the tied (non-spiral) factor. Yield strain comes from the capped
			// Fy.
			var phi = PhiFlexure(false, eps_t.Value, Fy / Es);

			// The Fy detail is appended only when DesignFy capped the value, so a reported Fy
			// signals that the cap applied.
			return new SpecCapacity(phi * areaOfSteel * Fy * (d - ar), ETUnit.MOMENT_UNIT, "22.3", MoreLinq.Enumerate(new Detail[] {
				new PhysicalDetail("ϕ", ETUnit.UNITLESS_UNIT, phi),
				new PhysicalDetail("d", ETUnit.LENGTH_SMALL_UNIT, d),
				new PhysicalDetail("beff", ETUnit.LENGTH_SMALL_UNIT, section.EffectiveWidth),
				new TextDetail("Tension at: "+(isPositive?"Bottom":"Top")),
				new TextDetail("Bar Set: "+(isPositive?section.BottomBarText:section.TopBarText)),
				new PhysicalDetail("As Prov.", ETUnit.AREA_SMALL_UNIT, areaOfSteel)
			})).MapIf(limit, sc => sc.WithDetail("Fy", ETUnit.STRESS_UNIT, Fy));
		}

		/// <summary>
		/// Here "bottom" means tension at the bottom face. Depth comes from the fit guide with this
		/// spec's spacing rules, so bar layering affects d.
		/// </summary>
		public double CalcD(ConcreteBeamSection section, bool bottom)
		{
			// Calculates while considerating fit and library size adjustments
			return ConcreteBeamFitGuide.CalcD(section, bottom, MinimumParallelBarSpacing, MinimumLayerSpacing);
		}

		/// <summary>
		/// Shear uses the same effective depth as flexure.
		/// </summary>
		public double ShearD(ConcreteBeamSection section, bool bottom)
		{
			return CalcD(section, bottom);
		}

		/// <summary>
		/// The sign of Mu decides the tension face through the fit guide before depth is computed.
		/// The shear, torsion and minimum-steel code uses this overload.
		/// </summary>
		private double CalcD(ConcreteBeamSection section, double mu)
		{
			var tensionOnBottom = TensionOnBottom(section, mu);
			return CalcD(section, tensionOnBottom);
		}

		private static bool TensionOnBottom(ConcreteBeamSection section, double mu)
		{
			return ConcreteBeamFitGuide.TensionOnBottom(section, mu);
		}

		/// <summary>
		/// For a rectangular tied column, d is the chosen dimension minus cover, tie diameter and
		/// half a main bar. Example: 16 − 1.5 − 0.5 − 1.0/2 = 13.5. Any other shape or pattern uses
		/// 0.8·Depth, so a 24 depth gives 19.2.
		/// </summary>
		private static double CalcD(ConcreteColumnShape section, bool isWeak)
		{
			// 25.3.1 Circular columns are allowed to use 0.8h.  0.8h is less conservative than using ConfinementSize. 
			if (section.IsRectangleShape && section.Reinforcement is RectangularPattern pattern)
				return (isWeak ? section.Width : section.Depth) - section.Cover - Rebar.RebarDiameter(pattern.ConfinementSize) - Rebar.RebarDiameter(pattern.BarSize) / 2;
			return 0.8 * section.Depth;
		}

		/// <summary>
		/// Hands the solver d, the trial area, the tension force As·Fy, β1, the strain limit, 0.85
		/// and a yield test es ≥ Fy / Es. The result is null when the solver finds no strain, and
		/// PhiMn and AsMax each handle that case.
		/// </summary>
		private double? FlexuralSteelStrain(ConcreteBeamSection section, double aSteel, bool isPositive)
		{
			var (Fy, limit) = DesignFy(section.Fy, 80);
			return ConcreteUtility.FlexuralSteelStrain(section, isPositive, CalcD(section, isPositive), aSteel, aSteel * Fy, Beta1(section.Concrete.Fc), ConcreteStrainLimit, 0.85, es => es >= Fy/Es);
		}

		/// <summary>
		/// The sign of Mu picks the face (Mu ≥ 0 means bottom). ConcreteUtility receives a
		/// trial-area-to-capacity function and the AsMax bound, and the result may be null. This
		/// method is also passed as a delegate to the torsion steel split in AlProvided.
		/// </summary>
		public double? AsRequired(ConcreteBeamSection section, double mu)
		{
			return ConcreteUtility.AsRequired(steel => PhiMn(section, steel, mu >= 0).Capacity, AsMax(section, mu >= 0), mu, false);
		}

		/// <summary>
		/// The first function gives the strain margin over 0.004, with a null strain mapped to −1
		/// so an unsolved area counts as over the limit. The second gives the capacity at each
		/// trial area.
		/// </summary>
		public double AsMax(ConcreteBeamSection section, bool isPositive)
		{
			return ConcreteUtility.CalcAsMax(
				steel => FlexuralSteelStrain(section, steel, isPositive) - 0.004 ?? -1,
				steel => PhiMn(section, steel, isPositive).Capacity);
		}

		#region Shear (Transverse bar) design per ACI 22.5

		/// <summary>
		/// Vc is computed first and returned as-is if it carries an error. Vs is handled the same
		/// way, so only a clean pair reaches the combined capacity.
		/// </summary>
		public SpecCapacity PhiVn(ConcreteBeamSection section, double vu, double mu, double fx, double tu, bool highSeismic)
		{
			var vc = Vc(section, fx, mu);
			if (vc.Error != null)
				return vc;

			var vs = Vs(section, mu);
			if (vs.Error != null)
				return vs;

			return PhiVn(CalcD(section, mu), section.Width, vc, vs, section.StirrupText, fx, highSeismic);
		}

		/// <summary>
		/// The capacity is φ·(Vc + Vs). Vc and Vs are nested as details labelled with their own
		/// clause references, so the reported result shows which Vs branch applied.
		/// </summary>
		private static SpecCapacity PhiVn(double depth, double width, SpecCapacity vc, SpecCapacity vs, string stirrupText, double fx, bool highSeismic)
		{
			var phi = PhiShear(highSeismic);
			
			return new SpecCapacity(phi * (vc.Capacity + vs.Capacity), ETUnit.FORCE_UNIT, "22.5")
				.WithDetail("ϕ", ETUnit.UNITLESS_UNIT, phi)
				.WithDetail($"Vc ({vc.Reference})", vc)
				.WithDetail($"Vs ({vs.Reference})", vs)
				.WithDetail("Fx", ETUnit.FORCE_UNIT, fx)
				.WithDetail("d", ETUnit.LENGTH_SMALL_UNIT, depth)
				.WithDetail("b", ETUnit.LENGTH_SMALL_UNIT, width)
				.WithDetail(new TextDetail($"Stirrups: {stirrupText}"));
		}

		// 22.5.5.1 Vc for non prestressed componenets
		public SpecCapacity Vc(ConcreteBeamSection section, double Fx, double Mu)
		{
			// Uses the beam's gross area from the fit guide as Ag, which the axial terms of the
			// column overload need.
			return Vc(section.Width, CalcD(section, Mu), ConcreteBeamFitGuide.Agross(section, true), section.Concrete, Fx);
		}

		// Alternate method to Vc for columns
		public SpecCapacity Vc(double bw, double d, double Ag, Concrete concrete, double Fx)
		{
			// λ scales every √f'c term below. It is 0.85 for lightweight concrete and 1 otherwise.
			var lambda = Lambda(concrete.Gamma);
			// Fx within 0.001 of zero counts as no axial load: Vc = 2λ√(f'c·1000)·bw·d / 1000.
			// Example: fc = 4, bw = 12, d = 20, λ = 1 gives 2·63.25·240 / 1000 ≈ 30.36.
			if (DoubleUtility.IsZeroWithTolerance(Fx, 0.001))
				return new SpecCapacity(2*lambda*Math.Sqrt(concrete.Fc*1000)*bw*d/1000,
					ETUnit.FORCE_UNIT, "22.5.5.1")
					.WithDetail("d", ETUnit.LENGTH_SMALL_UNIT, d);
  
			// The sign is flipped so that negative Fx (compression) becomes positive Nu.
			var Nu = -Fx*1000; // N/lb
			if (Nu > 0) // compression
			{
				// Compression raises Vc. Example: Fx = −100 and Ag = 288 give a factor of 1 +
				// 100000 / 576000 ≈ 1.174, so 30.36 becomes about 35.6.
				var compressionCapacity = 2*(1+Nu/(2000*Ag))*lambda*Math.Sqrt(concrete.Fc*1000)*bw*d/1000;
				return new SpecCapacity(compressionCapacity, ETUnit.FORCE_UNIT, "22.5.6.1")
					.WithDetail("Fx", ETUnit.FORCE_UNIT, Fx)
					.WithDetail("d", ETUnit.LENGTH_SMALL_UNIT, d);
			}
			else // tension
			{
				// Tension lowers Vc, with a floor of zero. Example: Fx = 50 and Ag = 288 give a
				// factor of 1 − 50000 / 144000 ≈ 0.653, so Vc ≈ 19.8. A large enough tension gives
				// 0.
				var tensionCapacity = Math.Max(0, 2*(1+Nu/(500*Ag))*lambda*Math.Sqrt(concrete.Fc*1000)*bw *d/1000);
				return new SpecCapacity(tensionCapacity, ETUnit.FORCE_UNIT, "22.5.7.1")
					.WithDetail("Fx", ETUnit.FORCE_UNIT, Fx)
					.WithDetail("d", ETUnit.LENGTH_SMALL_UNIT, d);
			}
		}

		// 22.5.8.5.3&4: Vs 
		private SpecCapacity Vs(ConcreteBeamSection section, double mu)
		{
			// Depth follows the Mu sign, the same as the Vc call in PhiVn.
			return Vs(section.StirrupSpacing, section.Stirrup, CalcD(section, mu) , section.Width, section.Concrete);
		}
		private SpecCapacity Vs(double? stirrupSpacing, Stirrup? stirrup, double d, double width, Concrete concrete)
		{
			// With no stirrup spacing, Vs is zero with no error, so capacity comes from Vc alone.
			if (!stirrupSpacing!.HasValue)
				return new SpecCapacity(0, ETUnit.FORCE_UNIT, "22.5.10.5");

			// Stirrup yield is capped at 60 before use.
			var (Fyt, limit) = DesignFy(stirrup!.Fy, 60);
			// Vs = Av·Fyt·d / s. Example: Av = 0.4, Fyt = 60, d = 20, s = 8 give 60.
			var shearCapacityInTransverseSteel = stirrup!.Av*Fyt*d/stirrupSpacing.Value;
			var maximumShearCapacityInTransverseSteel = 8*Math.Sqrt(concrete.Fc*1000)*width*d/1000;
			return (shearCapacityInTransverseSteel <= maximumShearCapacityInTransverseSteel
				? new SpecCapacity(shearCapacityInTransverseSteel, ETUnit.FORCE_UNIT, "22.5.10.5")
					.WithDetail("Av", ETUnit.AREA_SMALL_UNIT, stirrup!.Av)
					.WithDetail("s", ETUnit.LENGTH_SMALL_UNIT, stirrupSpacing.Value)
				: new SpecCapacity(maximumShearCapacityInTransverseSteel, ETUnit.FORCE_UNIT, "22.5.1.2"))
				.MapIf(limit, sc => sc.WithDetail("Fyt", ETUnit.STRESS_UNIT, Fyt));
		}

		private double VcCapacity(ConcreteBeamSection section, double fx, double mu)
		{
			return Vc(section, fx, mu).Capacity;
		}

		/// <summary>
		/// Vc is passed as a function so that VsRequired evaluates it only when needed.
		/// </summary>
		private double VsRequired(ConcreteBeamSection section, double vu, double mu, double fx, bool isHighSeismic)
		{
			return VsRequired(vu, () => Vc(section, fx, mu).Capacity, isHighSeismic);
		}

		/// <summary>
		/// Av/s in 22.5.10.1
		/// </summary>
		public SpecCapacity StrengthAvOverS(ConcreteBeamSection section, double vu, double mu, double fx, bool isHighSeismic)
		{
            // The factor depends on the seismic flag, while the Vc call below does not.
            var phi = PhiShear(isHighSeismic);
            
			// Vc
			var vc = VcCapacity(section, fx, mu);
			// The absolute value makes negative shear design the same as positive shear.
			vu = Math.Abs(vu);

			var (Fyt, limit) = DesignFy(section.Stirrup.Fy, 60);
			// Required Av/s = (|Vu|/φ − Vc) / (Fyt·d) when Vu exceeds φVc, otherwise 0. Example:
			// Vu = 50, φ = 0.75, Vc = 30.36, Fyt = 60, d = 20 give (66.67 − 30.36) / 1200 ≈
			// 0.0303.
			var vsOverS = vu > phi * vc ? (vu / phi - vc) / (Fyt * CalcD(section, mu)) : 0;
			return new SpecCapacity(vsOverS, ETUnit.LENGTH_SMALL_UNIT, "22.5.10.1")
				.MapIf(limit, sc => sc.WithDetail("Fyt", ETUnit.STRESS_UNIT, Fyt));
		}
		#endregion

		#region - Torsion - 

		// Refer to ACI 22.7.5 and ACI 9.6.4
		public CheckUnity PhiTn(ConcreteBeamSection section, double vu, double mu, double fx, double tu, bool highSeismic)
		{
			// These asserts only flag misuse. Execution continues either way, so the caller must
			// already have tested the torsion threshold.
			Debugging.AssertObject(section, "Concrete Beam Section sent to CheckTorsion cannot be null");
			Debugging.AssertCondition(AboveTorsionThreshold(section, fx, tu), "Do not check torsion if below the threshold limit.");

			// The detailing preconditions below each return a failing result carrying Tu as
			// demand, and the first unmet one wins before any strength is computed.
			if (!section.HasStirrups)
				return new CheckUnity(tu, ETUnit.MOMENT_UNIT, "9.7.6.3", 
					"Members subjected to torsion must have closed stirrups along their full length.");

			// Stirrup is known to be non-null here because HasStirrups passed above.
			if (!section.Stirrup!.AreClosed)
				return new CheckUnity(tu, ETUnit.MOMENT_UNIT, "22.7.6", 
					$"Members subjected to torsion must have closed stirrups.");

			// Bars are grouped into sets, and at least one top set must be non-empty. The bottom
			// set is checked the same way next.
			if (!section.TopBars.Any(bars => bars.Count > 0))
				return new CheckUnity(tu, ETUnit.MOMENT_UNIT, "22.7.6", 
					$"Members subjected to torsion must have top bars.");

			if (!section.BottomBars.Any(bars => bars.Count > 0))
				return new CheckUnity(tu, ETUnit.MOMENT_UNIT, "22.7.6", 
					$"Members subjected to torsion must have bottom bars.");

			if (section.SideBars.Count == 0)
				return new CheckUnity(tu, ETUnit.MOMENT_UNIT, "22.7.6", 
					$"Members subjected to torsion must have side bars.");

			// Aoh and Ph are computed once and shared by the section check and both strength
			// checks.
			var A_oh = ConcreteBeamFitGuide.Aoh(section);
			var P_h = ConcreteBeamFitGuide.Ph(section);

			if (!TorsionCrossSectionOkay(tu, vu, mu, fx, section, A_oh, P_h))
				return new CheckUnity(tu, ETUnit.MOMENT_UNIT, "22.7.7", 
					$"Cross-section dimensions do not meet code limits for torsion.");
			
			// Transverse and longitudinal strength are checked separately, and the worse of the
			// two governs.
			return CheckUnityComparer.Worst(
				PhiTn_Transverse(tu, vu, mu, fx, section, highSeismic, A_oh, P_h),
				PhiTn_Longitudinal(tu, mu, section, A_oh, P_h));
			
		}

		// 22.7.4
		public bool AboveTorsionThreshold(ConcreteBeamSection section, double fx, double tu)
		{
			// The threshold is 0.75λ√f'c·(Acp²/Pcp)·√(1 + Nu/(4·Acp·λ·√f'c)), with Nu = −fx and
			// √f'c capped at 0.1. Example: a 12×24 rectangle has Acp = 288 and Pcp = 72; with fc =
			// 4 (√ ≈ 0.0632) and fx = 0 this gives 0.75·0.0632·1152 ≈ 54.6.
			var a_cp = Acp(section);
			var p_cp = Pcp(section);
			var tDesignMin = 0.75*Lambda(section.Concrete.Gamma)*SqrtFcWithLimit(section.Concrete.Fc, 0.1, true)*
				(Math.Pow(a_cp, 2)/p_cp)*Math.Sqrt(1+(-fx)/(4*a_cp*Lambda(section.Concrete.Gamma)*SqrtFcWithLimit(section.Concrete.Fc, 0.1, true)));
			var aboveTorsionThreshold = Math.Abs(tu) >= tDesignMin;
			return aboveTorsionThreshold;
		}
		// Area of concrete section per ACI 22.2.1.2
		private static double Acp(ConcreteBeamSection section)
		{
			// Adds the slab strip beyond the web width. For a rectangular section the width
			// difference is zero, so Acp is Height·Width.
			return section.Height * section.Width + section.SlabThickness * (CalcAcpAndPcpWidth(section) - section.Width);
		}
		// Perimeter of concrete section per ACI 22.2.1.3
		private static double Pcp(ConcreteBeamSection section)
		{
			return 2 * (section.Height + CalcAcpAndPcpWidth(section));
		}

        // Width for Acp and Pcp per 9.5.1.2
        private static double CalcAcpAndPcpWidth(ConcreteBeamSection section)
        {
            // Depth of web below the slab, which limits how far the flange may count on each side.
            var location = section.Height - section.SlabThickness;

            switch (section.Type)
            {
                case ConcreteBeamType.Tee:
                    // Tee flange width is the least of bw + 2·projection, bw + 8·slab and the
                    // flange width. Example: bw = 12, height 24, slab 6 give projection 18 and
                    // candidates 48, 60 and 72, so the result is 48.
                    return DoubleUtility.Min(section.Width + 2 * location, section.Width + 8 * section.SlabThickness,
                        section.FlangeWidth);
                case ConcreteBeamType.Spandrel:
                    // A spandrel counts one side only, so the projection and slab multipliers are
                    // halved relative to the tee case.
                    return DoubleUtility.Min(section.Width + location, section.Width + 4 * section.SlabThickness,
						section.FlangeWidth);
                case ConcreteBeamType.Rectangle:
                    return section.Width;
            }
            // Reached only for a beam type none of the cases handle.
            throw new ArgumentOutOfRangeException("Type", string.Format(Resources.AddedANewEnumValue, "ConcreteBeamType"));
        }

        /// <summary>
        /// 22.7.7.1 Cross-sectional dimensions are adequate to resist combined shear and torsion.
        /// </summary>
        /// <returns>True if the cross-section can resist the torsion.</returns>
        private bool TorsionCrossSectionOkay(double tu, double vu, double mu, double fx, ConcreteBeamSection section, double Aoh, double Ph)
		{
			// Combined stress is √((Vu/(bw·d))² + (Tu·Ph/(1.7·Aoh²))²), with shear and torsion
			// stresses added as a vector sum.
			var ultimateShearAndTorsion =
            Math.Sqrt(Math.Pow(vu / (section.Width * CalcD(section, mu)), 2) +
            Math.Pow(tu * Ph / (1.7 * Math.Pow(Aoh, 2)), 2));
        
            // The allowable is 0.75·(Vc/(bw·d) + 8√f'c), with √f'c in the same 1000-scaled form as
            // Vc. This uses a fixed 0.75 rather than PhiShear.
            var shearAndTorsionDesignStrength = 0.75 * (VcCapacity(section, fx, mu) / (section.Width * CalcD(section, mu)) + 8 * Math.Sqrt(section.Concrete.Fc * 1000) / 1000);
        
			return ultimateShearAndTorsion <= shearAndTorsionDesignStrength;
        }

		// Transverse (Shear) Torsion Reinforcement per ACI 22.7.6.1a 
		private CheckUnity PhiTn_Transverse(double tu, double vu, double mu, double fx, ConcreteBeamSection section, bool highSeismic, double Aoh, double Ph)
		{
			// φ here is only reported as a detail. The capacity below uses the constant 1.275 and
			// divides by tan(π/4), which equals 1.
			var phi = 0.75;

			var (Fyt, limit) = DesignFy(section.Stirrup.Fy, 60);

			// This is the stirrup area per spacing left for torsion after shear demand, as
			// ConcreteUtility computes it.
			var transverseSteelAvailableForTorsion = TransverseSteelAvailableForTorsion(vu, mu, fx, section, highSeismic);
			var phiTn_s = 1.275 * Aoh * transverseSteelAvailableForTorsion * Fyt / Math.Tan(Math.PI / 4);

			return new CheckUnity(tu, phiTn_s, ETUnit.MOMENT_UNIT, "22.7.6.1a")
				.WithDetail("ϕ", phi, ETUnit.UNITLESS_UNIT)
				.WithDetail("Vu", vu, ETUnit.FORCE_UNIT)
				.WithDetail("Mu", mu, ETUnit.MOMENT_UNIT)
				.WithDetail("Fx", fx, ETUnit.FORCE_UNIT)
				.WithDetail("Aoh", Aoh, ETUnit.AREA_SMALL_UNIT)
				.WithDetail("At/s, available", transverseSteelAvailableForTorsion, ETUnit.LENGTH_SMALL_UNIT)
				.WithDetail("Ph", Ph, ETUnit.LENGTH_SMALL_UNIT)
				.MapIf(limit, cu => cu.WithDetail("Fyt", Fyt, ETUnit.STRESS_UNIT));
		}

		// Longitudinal (Flexure) Torsion Reinforcement per ACI 22.7.6.1b
		private CheckUnity PhiTn_Longitudinal(double tu, double mu, ConcreteBeamSection section, double Aoh, double Ph)
		{
			// Longitudinal torsion steel caps Fy at 60, whereas flexure caps it at 80.
			var (Fy, limit) = DesignFy(section.Fy, 60);
			var phi = 0.75;

			var AlProvided = this.AlProvided(mu, section);
			// The same form as the transverse strength, but with the longitudinal area and divided
			// by Ph.
			var phiTn_l = 1.275 * Aoh * AlProvided * Fy / (Ph * Math.Tan(Math.PI / 4));

			// Minimum steel, spacing detailing and strength are combined so the worst governs. The
			// first two return null when satisfied.
			return CheckUnityComparer.Worst(
				LongitudinalMinSteel(tu, mu, section),
				LongitudinalSpacingLimits(tu, section),
				new CheckUnity(tu, phiTn_l, ETUnit.MOMENT_UNIT, "22.7.6.1b")
					.WithDetail("ϕ", phi, ETUnit.UNITLESS_UNIT)
					.WithDetail("Mu", mu, ETUnit.MOMENT_UNIT)
					.WithDetail("Al", AlProvided, ETUnit.AREA_SMALL_UNIT) 
					.WithDetail("Aoh", Aoh, ETUnit.AREA_SMALL_UNIT)
					.WithDetail("Ph", Ph, ETUnit.LENGTH_SMALL_UNIT)
					.MapIf(limit, cu => cu.WithDetail("Fy", Fy, ETUnit.STRESS_UNIT)));
		}

		// Minimum Gross Concrete Geometry for Torsion Demand checks on Transverse
		private CheckUnity LongitudinalMinSteel(double tu, double mu, ConcreteBeamSection section)
		{
			// The same AlProvided value as the strength check uses, recomputed here.
			var AlProvided = this.AlProvided(mu, section);
			var (Fy,limit) = DesignFy(section.Fy, 60);
			var (Fyt,limit2) = DesignFy(section.Stirrup.Fy, 60);
			var minimumLongitudinalSteel = MinimumLongitudinalSteel(section, Fy, Fyt);
			// Failing returns a capacity of 0, so any Tu fails. The Fy and Fyt details appear only
			// when each was capped.
			if (AlProvided < minimumLongitudinalSteel)
				return new CheckUnity(tu, 0, ETUnit.MOMENT_UNIT, "9.6.4.3")
					.WithDetail("Al", AlProvided, ETUnit.AREA_SMALL_UNIT)
					.WithDetail("Al,min", minimumLongitudinalSteel, ETUnit.AREA_SMALL_UNIT)
					.MapIf(limit, cu => cu.WithDetail("Fy", Fy, ETUnit.STRESS_UNIT))
					.MapIf(limit2, cu => cu.WithDetail("Fyt", Fyt, ETUnit.STRESS_UNIT));

			return null;
		}

		// Refer to ACI 9.7.5
		private static CheckUnity LongitudinalSpacingLimits(double tu, ConcreteBeamSection section)
		{
			// Per-layer spacings, each possibly null, come from the fit guide with the same
			// spacing rules as depth. The four detailing checks run on that collection.
			var bars = ConcreteBeamFitGuide.CalculateBarSpacing(section, MinimumParallelBarSpacing, MinimumLayerSpacing);
			return bars.Map(spacingOfBars =>
				CheckUnityComparer.Worst(
					CheckOneBarPerCorner(section, tu),
					CheckMaxSpacingLimit(spacingOfBars, tu),
                    CheckMinSpacingLimit(section, spacingOfBars, tu),
					CheckMinTransverseBarDiameter(section, tu) ));
		}

		private static CheckUnity CheckOneBarPerCorner(ConcreteBeamSection section, double tu)
		{
			// At least two bars on the top face and two on the bottom face is taken as one bar per
			// corner.
			if (section.TopBars.Sum(set => set.Count) >= 2 && section.BottomBars.Sum(set => set.Count) >= 2)
				return null;

			return new CheckUnity(tu, 0, ETUnit.MOMENT_UNIT, "9.7.5.1")
				.WithDetail("Must have at least one bar in each corner.");
		}

		private static CheckUnity CheckMaxSpacingLimit(IReadOnlyCollection<double?> spacingOfBars, double tu)
		{
			// Passes only when spacings exist, none are null and all are at most 12. An empty list
			// fails.
			if (spacingOfBars.Count != 0 &&
				!spacingOfBars.Any(s => s == null || s > 12))
				return null;

			return new CheckUnity(tu, 0, ETUnit.MOMENT_UNIT, "9.7.5.1")
				.WithDetail("Spacing of bars exceeds max spacing requirement");
		}

		private static CheckUnity CheckMinSpacingLimit(ConcreteBeamSection section, IReadOnlyCollection<double?> spacingOfBars, double tu)
        {
			// The minimum is taken from the largest bar present, so one large bar raises the limit
			// for every gap.
			var maxBarSize = ConcreteBeamFitGuide.GetMaxBarSize(section);

            // 25.2.1
			if (spacingOfBars.Count != 0 &&
				!spacingOfBars.Any(s => s == null || s < MinimumParallelBarSpacing(maxBarSize)))
				return null;

			return new CheckUnity(tu, 0, ETUnit.MOMENT_UNIT, "25.2.1")
				.WithDetail("Spacing of bars is less than Code minimum.");
		}

		private static CheckUnity CheckMinTransverseBarDiameter(ConcreteBeamSection section, double tu)
		{
			Debugging.AssertObject(section.StirrupSpacing, "stirrup spacing in torison checks cannot be null");
			// The limit is 0.042·s. For example, s = 12 gives 0.504, so a smallest bar of diameter
			// 0.5 returns the failing result.
			var sMax = 0.042 * section.StirrupSpacing!.Value;
			if (Rebar.RebarDiameter(ConcreteBeamFitGuide.GetMinBarSize(section)) < sMax)
				return new CheckUnity(tu, 0, ETUnit.MOMENT_UNIT, "9.7.5.2")
					.WithDetail("min. bar diameter", sMax, ETUnit.LENGTH_SMALL_UNIT);

			return null;
		}


		#region Shared torsion call outs

		
		private double TransverseSteelAvailableForTorsion(double vu, double mu, double fx, ConcreteBeamSection section, bool highSeismic)
		{
			// At/s  to resist torsion (single leg)
			// vu can't be zero at this point so we don't need to check for hasA
			var transverseShearRequired = (Math.Abs(vu)/PhiShear(highSeismic)-VcCapacity(section, fx, mu))/(DesignFy(section.Stirrup.Fy, 60).Fy*CalcD(section, mu));
			return ConcreteUtility.TransverseSteelAvailableForTorsion(section, transverseShearRequired);
		}

		private double AlProvided(double mu, ConcreteBeamSection section)
		{
			// AsRequired is supplied so ConcreteUtility can find each face's steel in excess of
			// flexure needs. True and false select the two faces.
			var bottomOrTop = ConcreteUtility.LongitSteelAvailableForTorsion(section, mu, AsRequired, true);
			var topOrBottom = ConcreteUtility.LongitSteelAvailableForTorsion(section, mu, AsRequired, false);
			var sideBars = section.SideBars.Area;

			var longitSteelAvailableForTorsion = ImmutableList<double>.Empty.Add(bottomOrTop).Add(topOrBottom).Add(sideBars);
			// The smallest of the top, bottom and side amounts is taken as governing and counted
			// on four sides. Example: 0.6, 0.8 and 0.4 give 1.6.
			return longitSteelAvailableForTorsion.Min() * 4;
		}

		private static double MinimumLongitudinalSteel(ConcreteBeamSection section, double designFy, double designFyt)
		{
			var p_h = ConcreteBeamFitGuide.Ph(section);
			// First term: 5√f'c·Acp/Fy. Example: fc = 4, Acp = 288, Fy = 60 give 5·0.0632·288/60 ≈
			// 1.52.
			var minimumLongitudinalSteel1 = 5 * (Math.Sqrt(section.Concrete.Fc * 1000) / 1000) * Acp(section) / designFy;
			// The larger of 0.5·Av/s and 25·bw/(Fyt·1000). Both Stirrup and StirrupSpacing are
			// assumed non-null here.
			var minimumLongitudinalSteel2 = Math.Max(0.5 * section.Stirrup!.Av / section!.StirrupSpacing!.Value, 25 * section.Width / (designFyt * 1000));
			var minimumLongitudinalSteel3 = p_h * designFyt / designFy;

			// The result is the first term minus the product of the second and third terms.
			return minimumLongitudinalSteel1 - minimumLongitudinalSteel2 * minimumLongitudinalSteel3;
		}

		#endregion
		#endregion

		#region - Min/Max - 
		public CheckUnity CheckAsMin(ConcreteBeamSection section, double mu)
		{
            // Flexural Fy is capped at 80, the same as in PhiMn.
            var (Fy, limit) = DesignFy(section.Fy, 80);
			var Asmin = AsMin(section.Width, CalcD(section, mu), section.Concrete.Fc, Fy);

			// Revise rule in 9.6.1.3.
			var step = "9.6.1";
			// With nonzero Mu and a found As,req, As,min drops to 1.33·As,req when that is
			// smaller. Example: As,min = 0.8 and As,req = 0.5 give 0.665 and step 9.6.1.3. As,req
			// = 0.7 gives 0.931, so 0.8 stays.
			if (!DoubleUtility.IsZero(mu))
			{
				var aSteel = AsRequired(section, mu);
				if (aSteel != null)
				{
					if (aSteel < Asmin)
					{
						if (Asmin > 1.33*aSteel)
						{
							Asmin = 1.33*aSteel.Value;
							step = "9.6.1.3";
						}
					}
				}
			}

			var d = CalcD(section, mu >= 0);

			// Demand is As,min and capacity is the summed area of every bar set on the face picked
			// by the Mu sign.
			return new CheckUnity(Asmin, (mu > 0 ? section.BottomBars : section.TopBars).Sum(set => set.Area), ETUnit.AREA_SMALL_UNIT, step)
				.WithDetail("Mu", mu, ETUnit.MOMENT_UNIT)
				.WithDetail("d", d, ETUnit.LENGTH_SMALL_UNIT)
				.WithDetail("beff", section.EffectiveWidth, ETUnit.LENGTH_SMALL_UNIT)
				.WithDetail(new TextDetail($"Tension at: {(mu >= 0 ? "Bottom" : "Top")}"))
				.WithDetail(new TextDetail($"Bar Set: {(mu >= 0 ? section.BottomBarText : section.TopBarText)}"))
				.MapIf(limit, cu => cu.WithDetail("Fy", Fy, ETUnit.STRESS_UNIT));
		}

		public CheckUnity CheckTransverseMinSteel(ConcreteBeamSection section, double vu, double mu, double fx, double tu, bool isHighSeismic)
        {
			// Null when neither shear nor torsion calls for stirrups.
			Debugging.AssertObject(section, "ConcreteBeamSection sent to CheckTransverseMinSteel cannot be null.");
			var aboveTorsionThreshold = AboveTorsionThreshold(section, fx, tu);
			var stirrupsRequiredForShear = AreStirrupsRequiredForShear(vu, mu, fx, section, isHighSeismic);
			if (!stirrupsRequiredForShear && !aboveTorsionThreshold)
				return null;
            
            // One minimum Av/s serves both the shear and the torsion comparisons.
            var avOverS = MinAvOverS(section.Concrete, section.Stirrup.Fy, section.Width);	

			// Shear compares Av/s, torsion compares 2·bar area/s, and a null spacing makes the
			// provided value 0. At least one branch is non-null because of the early return.
			return CheckUnityComparer.Worst(
				stirrupsRequiredForShear ? new CheckUnity(avOverS.Capacity, (section.Stirrup!.Av / section.StirrupSpacing) ?? 0, ETUnit.LENGTH_SMALL_UNIT, avOverS.Reference) : null,
				aboveTorsionThreshold ? new CheckUnity(avOverS.Capacity, (2 * Rebar.RebarArea(section.Stirrup!.Size) / section.StirrupSpacing) ?? 0, ETUnit.LENGTH_SMALL_UNIT, "9.6.4.2") : null)
				.WithDetail("Vu", vu, ETUnit.FORCE_UNIT)
				.WithDetail("Mu", mu, ETUnit.MOMENT_UNIT)
				.WithDetail("Tu", tu, ETUnit.MOMENT_UNIT)
				.WithDetail("Fx", fx, ETUnit.FORCE_UNIT)
				.WithDetail(new TextDetail($"Stirrups: {section.StirrupText}"))
				.WithDetails(avOverS.Details);
		}

		private bool AreStirrupsRequiredForShear(double vu, double mu, double fx, ConcreteBeamSection section, bool isHighSeismic)
		{
			// Half of φVc marks where stirrups start to be needed.
			var phi = PhiShear(isHighSeismic);
			var vc = 0.5 * phi * VcCapacity(section, fx, mu);
			// Between φVc/2 and φVc, shallow members are exempt: a rectangle up to height 10, or
			// another type up to min(24, max(2.5·slab, 0.5·bw)). Example: a tee with slab 6 and bw
			// 12 gives min(24, 15) = 15.
			if (Math.Abs(vu) > vc && Math.Abs(vu) <= 2 * vc)
			{
				if ((section.Type == ConcreteBeamType.Rectangle && section.Height <= 10) ||
				    (section.Type != ConcreteBeamType.Rectangle && section.Height <= Math.Min(24,Math.Max(2.5 * section.SlabThickness,0.5 * section.Width))))
					return false;
			}

			return Math.Abs(vu) > vc;
		}

		private static SpecCapacity MinAvOverS(Concrete concrete, double Fyt, double bw)
		{
            var (FytDesign, limit) = DesignFy(Fyt,60);
			// The larger of 0.75√f'c·bw/Fyt and 50·bw/(Fyt·1000). Example: bw = 12, fc = 4, Fyt =
			// 60 give 0.0095 and 0.01, so 0.01 governs.
			return new SpecCapacity(Math.Max(0.75 * ConcreteUtility.SqrtFcKSI(concrete.Fc) * bw / FytDesign, 50 * bw / (FytDesign * 1000)), ETUnit.LENGTH_SMALL_UNIT, "9.6.3.3")
				.WithDetail("bw", ETUnit.LENGTH_SMALL_UNIT, bw) // sqrt(f'c) - kips/in, Fyt & 50 - psi, need to convert using 1000
				.MapIf(limit, sc => sc.WithDetail("Fyt", ETUnit.STRESS_UNIT, FytDesign)); // factored stress - ksi
		}

		//vmax=8sqrt(fc)bwd
		public Tuple<double, string> MaxAvOverS(ConcreteBeamSection section)
		{
            var (Fyt, limit) = DesignFy(section.Stirrup.Fy, 60);
			// The maximum Av/s is 8√f'c·bw/Fyt with Fyt capped at 60. It is returned as a value
			// paired with its clause reference.
			return Fyt.Map(ftyD => Tuple.Create(8 * Math.Sqrt(section.Concrete.Fc * 1000) * section.Width / 1000 / ftyD, "22.5.1.2"));
		}

		public CheckUnity CheckTransverseSpacing(ConcreteBeamSection section, double vu, double mu, double fx, double tu, bool isHighSeismic)
        {
			// Shear spacing and torsion spacing are checked separately, and the tighter result
			// governs.
			return CheckUnityComparer.Worst(
				CheckTransverseShearSpacing(vu, mu, fx, section, isHighSeismic),
				CheckTransverseTorsionSpacing(tu, fx, section));
		}

		
		private CheckUnity CheckTransverseShearSpacing(double vu, double mu, double fx, ConcreteBeamSection section, bool isHighSeismic)
        {
			// Spacing is checked only where stirrups are required for shear.
			if (!AreStirrupsRequiredForShear(vu, mu, fx, section, isHighSeismic))
				return null;

			CheckUnity checkUnity;
			// this is not very elegant, but I want to pass this vsRequired into SmaxShear, so define in parent scope.
			var vsRequired = VsRequired(section, vu, mu, fx, isHighSeismic);
			// Required Vs decides which of the two SmaxShear limits applies.
			var sMaxShear = SmaxShear(section.Width, CalcD(section, mu), section.Concrete.Fc, vsRequired);

			// With no stirrups the result is a failure that still reports the limit s,max.
			if (!section.HasStirrups)
				checkUnity = new CheckUnity(sMaxShear, ETUnit.LENGTH_SMALL_UNIT, "9.7.6.2.2", 
					"Transverse reinforcement is required per ACI 9.7.6.2.2");
			else
				checkUnity = new CheckUnity(section.StirrupSpacing!.Value, sMaxShear, ETUnit.LENGTH_SMALL_UNIT, "9.7.6.2.2")
					.WithDetail("s,act", section.StirrupSpacing!.Value, ETUnit.LENGTH_SMALL_UNIT);

			return checkUnity
				.WithDetail("s,max", sMaxShear, ETUnit.LENGTH_SMALL_UNIT)
				.WithDetail("Vu", vu, ETUnit.FORCE_UNIT)
				.WithDetail("Mu", mu, ETUnit.MOMENT_UNIT)
				.WithDetail("Fx", fx, ETUnit.FORCE_UNIT)
				.WithDetail(new TextDetail($"Stirrups: {section.StirrupText}"));
        }

		// Refer to ACI 9.7.6.3.3
		private CheckUnity CheckTransverseTorsionSpacing(double tu, double fx, ConcreteBeamSection section)
		{
			if (!AboveTorsionThreshold(section, fx, tu))
				return null;

			CheckUnity checkUnity;
			// Torsion stirrup spacing is limited to min(Ph/8, 12). Example: Ph = 64 gives 8.
			var sMaxTorsion = Math.Min(ConcreteBeamFitGuide.Ph(section)/ 8, 12);
			if (!section.HasStirrups)
				checkUnity = new CheckUnity(sMaxTorsion, ETUnit.LENGTH_SMALL_UNIT, "9.7.6.3.3", 
					"Members subjected to torsion must have closed stirrups along their full length.");
			else
				checkUnity = new CheckUnity(section.StirrupSpacing.Value, sMaxTorsion, ETUnit.LENGTH_SMALL_UNIT, "9.7.6.3.3")
					.WithDetail("s,act", section.StirrupSpacing!.Value, ETUnit.LENGTH_SMALL_UNIT);

			return checkUnity
				.WithDetail("s,max", sMaxTorsion, ETUnit.LENGTH_SMALL_UNIT)
				.WithDetail("Tu", tu, ETUnit.FORCE_UNIT)
				.WithDetail("Fx", fx, ETUnit.FORCE_UNIT)
				.WithDetail(new TextDetail($"Stirrups: {section.StirrupText}"));
		}

		private static double SmaxShear(double bw, double d, double fc, double vsReqd)
        {
			// At or below 4√f'c·bw·d, spacing is min(d/2, 24); above it, min(d/4, 12). Example: d
			// = 20 gives 10 or 5, and the switch point for fc = 4, bw = 12 is about 60.7.
			var vsReqdMax = 4 * Math.Sqrt(fc * 1000) * bw * d / 1000;
			if (vsReqd <= vsReqdMax)
				return Math.Min(d / 2, 24);

			return Math.Min(d / 4, 12);
        }
		#endregion

		#region - Deflection -
		/// <summary>
		/// Effective width of beam without web reinforcement
		/// </summary>
	    public double CalcEffectiveSlabWidth(ConcreteBeamSection section, double L, double beamSpacing)
	    {
		    Debugging.AssertCondition(L > 0, "L <= 0 in effectiveSlabWidth");
		    // Half the clear distance between adjacent beams, which limits each flange overhang.
		    var definedOverhang = (beamSpacing - section.Width) / 2;
		    switch (section.Type)
		    {
			    case ConcreteBeamType.Spandrel:
				    // A spandrel adds one overhang, the least of 6·slab, the clear half-distance
				    // and L/12, and the total is capped at the flange width.
				    return Math.Min(DoubleUtility.Min(6* section.SlabThickness, definedOverhang, L/12) + section.Width, section.FlangeWidth);

			    case ConcreteBeamType.Tee:
				    // Example: slab 6, bw 12, spacing 120, L = 240 give min(48, 54, 30) = 30, so
				    // the width is 72 unless the flange width is smaller.
				    var halfEffectiveWidth = DoubleUtility.Min(8 * section.SlabThickness, definedOverhang, L/8);
				    return Math.Min(2 * halfEffectiveWidth + section.Width, section.FlangeWidth);

			    case ConcreteBeamType.Rectangle:
				    return section.Width;

			    default:
				    throw new IXRARIXException("add a new ConcreteBeamType in CalcEffectiveSlabWidth");
		    }
	    }

		public IEnumerable<string> DeepBeamWarning(ConcreteBeamSection section, double clearSpan)
		{
			// Being an iterator, nothing is computed until the sequence is enumerated. It yields
			// one warning when the clear span is under 4·height, otherwise nothing.
			if (clearSpan < 4 * section.Height)
				yield return "Member may be a deep beam per ACI 9.9.1.1.  Design checks do not consider deep beam behavior.";
		}
		#endregion

		#region Columns

		// 6.2.5.1, 10.10.1.2 - Sideway & no side sway
		public bool CheckForSlenderColumn(ConcreteColumnShape shape, double kl, double m1, double m2, double fx, bool isWeak, bool isSideSway)
		{
			// The chosen dimension is compared against kl/(c·k), with c = 0.3 for rectangles and
			// 0.25 otherwise.
			var r = isWeak ? shape.Width : shape.Depth;
			var c = shape.IsRectangleShape ? 0.3 : 0.25;
			// M2 = 0 makes the ratio huge, so non-sway k goes negative and the column is reported
			// slender. Because of the absolute value, k never exceeds 34 in the non-sway branch.
			var m = DoubleUtility.IsZero(m2) ? 1e30 : Math.Abs(m1/m2); // capped at 40
			var k = isSideSway ? 22 : Math.Min(34 - 12 * m, 40); // If ratio < 200, then m is negative (negative curvature in beam) which raises k above 34, alternately, M2,min will be applied for positive curvature beams.
			// Example, non-sway: m = 0.5 gives k = 28; with kl = 120 and c = 0.3, 120/8.4 ≈ 14.3,
			// which does not exceed r = 16. A sway column with k = 22 gives 18.2 > 16, so it is
			// slender.
			return k <= 0 || (kl)/(c * k) > r;
		}

		#region General Notes & Min/Max
		/// <summary>
		/// The maximum steel, minimum steel and bar-fit results are combined so the worst governs.
		/// </summary>
		public CheckUnity CheckColumnMaxMinSteel(ConcreteColumnShape shape, SpliceType spliceType)
		{
			return CheckUnityComparer.Worst(
				CheckMaxSteel(shape),
				CheckMinSteel(shape),
				CheckColumnReinfFit(shape, spliceType));
		}

		private static CheckUnity CheckMaxSteel(ConcreteColumnShape shape)
		{
			var ag = shape.Area;
			// The maximum is 8% of Ag and the minimum below is 1%. For Ag = 256 that is 20.48 and
			// 2.56.
			var asMax = 0.08 * ag;	
			var asAct = Rebar.RebarArea(shape.Reinforcement!.BarSize) * shape.Reinforcement.TotalBarCount;

			// 10 or 0 is used as a fail/pass flag rather than a ratio.
			return new CheckUnity(asAct > asMax ? 10 : 0, "10.6.1.1")
				.WithDetail("Ag", ag, ETUnit.AREA_SMALL_UNIT)
				.WithDetail("As,max", asMax, ETUnit.AREA_SMALL_UNIT)
				.WithDetail("As,act", asAct, ETUnit.AREA_SMALL_UNIT);
		}

		private static CheckUnity CheckMinSteel(ConcreteColumnShape shape)
		{
			var ag = shape.Area;
			var asMin = 0.01 * ag;
			var asAct = Rebar.RebarArea(shape.Reinforcement!.BarSize) * shape.Reinforcement.TotalBarCount;
			return new CheckUnity(asAct < asMin ? 10 : 0, "10.6.1.1")
				.WithDetail("Ag", ag, ETUnit.AREA_SMALL_UNIT)
				.WithDetail("As,min", asMin, ETUnit.AREA_SMALL_UNIT)
				.WithDetail("As,act", asAct, ETUnit.AREA_SMALL_UNIT);
		}

		private static CheckUnity CheckColumnReinfFit(ConcreteColumnShape shape, SpliceType spliceType)
		{
			// Clear spacing must be at least 1.5·db and never less than 1.5.
			var minReqdSpacing = Math.Max(1.5 * Diameter(shape.Reinforcement.BarSize), 1.5);
			return ConcreteColumnUtility.MinLongitudinalBarsSpacing(shape, spliceType, minReqdSpacing).WithReference("25.2.3");
		}
		#endregion

		// 10.3.6
		public SpecCapacity PhiPn(ConcreteColumnShape shape)
		{
			// φ comes from the confinement type. Both As and the As·Fy product use Fy capped at
			// 80.
			return PhiAxial(shape.Reinforcement.IsConfinementSpiral).Map(phi =>
			{
				var (Fy, limit) = DesignFy(shape.Fy, 80);
				return new SpecCapacity(phi *  Pn(shape.Reinforcement.IsConfinementSpiral, shape.Reinforcement.LongitudinalAs(), shape.Area, shape.Fc, shape.Reinforcement.LongitudinalAs() * Fy), 
					ETUnit.FORCE_UNIT, "22.4.2")
					.WithDetail("ϕ", ETUnit.UNITLESS_UNIT, phi)
					.MapIf(limit, sc => sc.WithDetail("Fy", ETUnit.STRESS_UNIT, Fy));
			});
		}

		// 10.3.6 + 10.14.4 - ϕPnmax
		public double PhiPn(double fpc, double aGross, double aSteel, double steelAsFy, ConfinementReinfType transverseType, double minDimension) // Min Dimension is full dimension of cross section
		{
			// Same Pn formula as the shape overload, with the caller supplying As·Fy directly.
			return (transverseType == ConfinementReinfType.Spiral).Map(isSpiral => PhiAxial(isSpiral) * Pn(isSpiral, aSteel, aGross, fpc, steelAsFy));
		}

		/// <summary>
		/// ACI 10.3.6, Eq 10-2
		/// </summary>
		/// <param name="aSteel">The area of longitudinal steel</param>
		/// <param name="aGross">The concrete area</param>
		/// <param name="fc">Concrete design compressive strength</param>
		/// <param name="aSteelFy">Product of Area of Steel and its design Fy</param>
		private static double Pn(bool isSpiral, double aSteel, double aGross, double fc, double aSteelFy)
		{
			// Pn = (0.85 spiral, 0.8 tied)·(0.85·f'c·(Ag − As) + As·Fy). Example, tied: Ag = 256,
			// As = 3.16, fc = 4, As·Fy = 189.6 give 0.8·(859.7 + 189.6) ≈ 839.4.
			return (isSpiral ? 0.85 : 0.8) * (0.85 * fc * (aGross-aSteel) + aSteelFy);
		}

		// Returns 2 side-by-side diagrams.
		// Diagram #1, Max Compression Limit
		//		This can be tension controlled, we draw the limit as starting on the pure compression Rn x-axis, but observe that the 10.3 limits in controlled by strain, this can shift the right (x)
		//		the tension controlled range has 0 added compression before over-tension is observed, so to show the shift ourselves, we add 0.001 inches of compression using approximately 0.001 effective strain (or whatever cross-section we calculate to.)
		// Diagram#2, Tension Limit
		//		We cannot actually have tension controlled because 10.3.x says (3) is the most corresponding to maximum concrete tension strain, and (2) is the most tension controlled we can be; so the only sections that let us be tension controlled are the max compression ones.
		//		We therefore use this graph to show the max expected capacity, which is the pure tension limit.
		public InteractionDiagramPair InteractionCapacity(ConcreteColumnShape shape)
		{
			// The compression end of the diagram sits at strain −εcu with the axial φ. The tension
			// end below uses strain MainFy/Es with φ = 0.9.
			var maxCompression = new InteractionPoint(
				PhiPn(shape).Capacity, 0,
				-ConcreteStrainLimit,
				PhiAxial(shape.Reinforcement.IsConfinementSpiral),
				PhiAxial(shape.Reinforcement.IsConfinementSpiral));

			var maxTension = new InteractionPoint(-PhiPnTension(shape).Capacity, 0,
				shape.Reinforcement.MainFy / Es,
				0.9,
				0.9);

			// Capped Fy, Es, εcu, β1 and the 0.85 block factor are passed with PhiFlexure supplied
			// for both φ slots.
			return ConcreteColumnInteraction.InteractionCapacity(shape, maxCompression, maxTension, 
				DesignFy(shape.Fy, 80).Fy, Es, ConcreteStrainLimit,Beta1(shape.Fc),
				0.85,PhiFlexure,PhiFlexure);
		}

		public SpecCapacity PhiPnTension(ConcreteColumnShape shape)
		{
			return PhiPnTension(shape.Reinforcement.LongitudinalAs(), shape.Fy, shape.Area);
		}

		public SpecCapacity PhiPnTension(double @as, double fy, double aGross)
		{
			// 0.9·As·fy using the fy given, without DesignFy.
			return new SpecCapacity(0.9 * @as * fy, ETUnit.FORCE_UNIT, "22.4.3")
				.WithDetail("As", ETUnit.AREA_SMALL_UNIT, @as)
				.WithDetail("Fy", ETUnit.STRESS_UNIT, fy)
				.WithDetail("ϕ", ETUnit.UNITLESS_UNIT, 0.9);
			// Concrete is excluded per ACI 22.4.3.2 since we aren't guaranteeing cmax?
		}
		#endregion
		#region ACI 11

		#region Torsion Checks

		// Transverse reinforcement
		public CheckUnity CheckTransverseMinSteel(ConcreteColumnShape section, ConcreteColumnCheckProcess.ShearForceSet shearSet, bool isHighSeismic)
		{
			// Nothing is checked when stirrups are not required for shear.
			if (!AreStirrupsRequiredForShear(section, shearSet, isHighSeismic)) 
				return null;

			var (bw,d) = ShearGeometry(section, shearSet.IsWeakShear);
			var avMinOverS = MinAvOverS(section.Concrete, section.Reinforcement.ConfinementFy, bw);
			// Multiplying minimum Av/s by the actual spacing gives the Av,min to compare with the
			// typical stirrup Av.
			var checkS = avMinOverS.Capacity * section.Reinforcement.ConfinementSpacing;
			var avactual = ColumnReinforcementExtensions.TypicalStirrup(section.Reinforcement)!.Av;
			return new CheckUnity(avactual < checkS ? 10 : 0, "10.6.2.2")
				.WithDetails(avMinOverS.Details)
				.WithDetail("s", section.Reinforcement.ConfinementSpacing, ETUnit.LENGTH_SMALL_UNIT)
				.WithDetail("Av", avactual, ETUnit.AREA_SMALL_UNIT)
				.WithDetail("Av,min", checkS, ETUnit.AREA_SMALL_UNIT);

		}

		public CheckUnity CheckTransverseSpacing(ConcreteColumnShape section, ConcreteColumnCheckProcess.ShearForceSet shearSet, bool isHighSeismic)
		{
			return CheckUnityComparer.Worst(
				CheckConfinementSpacing(section),
				CheckTransverseShearSpacing(section, shearSet, isHighSeismic));
		}
        #region Special Confining Reinf per 25.7.2 & 25.7.3
        private static CheckUnity CheckConfinementSpacing(ConcreteColumnShape shape)
		{
			// Ties and spirals take separate detailing paths.
			if (!shape.Reinforcement.IsConfinementSpiral) 
				return TieChecks(shape);
			return SpiralChecks(shape);
		}

		private static CheckUnity TieChecks(ConcreteColumnShape shape)
		{
			return CheckUnityComparer.Worst(TieSpacingCheck(shape), TieSizeCheck(shape.Reinforcement));
		}

		private static CheckUnity TieSpacingCheck(ConcreteColumnShape shape)
		{
			var result = shape.Reinforcement.ConfinementSpacing;
			// The maximum tie spacing is the least of 16·bar diameter, 48·tie diameter and the
			// width. Example: 1.0 bar and 0.375 tie with width 16 give min(16, 18, 16) = 16.
			var sMax = DoubleUtility.Min(16 * Rebar.RebarDiameter(shape.Reinforcement.BarSize),
				48 * Rebar.RebarDiameter(shape.Reinforcement.ConfinementSize), shape.Width);					
			return new CheckUnity(result > sMax ? 10 : 0, "25.7.2.1b")
				.WithDetail("s,actual", result, ETUnit.LENGTH_SMALL_UNIT)
				.WithDetail("s,max", sMax, ETUnit.LENGTH_SMALL_UNIT);
		}

		// Small bars are tied with smaller ties to assure uniform bar spacing in the "bundle"
		private static CheckUnity TieSizeCheck(IColumnReinforcement reinf)
		{
			// Bars up to REBAR_10 need ties of at least REBAR_3; larger bars need at least
			// REBAR_4. The result is null when met.
			if (Rebar.CompareBySize.Compare(reinf.BarSize, RebarSize.REBAR_10) <= 0)
			{
				return Rebar.CompareBySize.Compare(reinf.ConfinementSize, RebarSize.REBAR_3) < 0
					? new CheckUnity(10, "25.7.2.2a").WithWarning("Confinement ties do not meet minimum bar size limitations.")
					: null;
			}

			return Rebar.CompareBySize.Compare(reinf.ConfinementSize, RebarSize.REBAR_4) < 0 
				? new CheckUnity(10, "25.7.2.2b").WithWarning("Confinement ties do not meet minimum bar size limitations.")
				: null;
		}

		private static CheckUnity SpiralChecks(ConcreteColumnShape shape)
		{
			return CheckUnityComparer.Worst(SpiralMinCheck(shape.Reinforcement),
				SpiralMaxCheck(shape.Reinforcement),
				SpiralVolumeCheck(shape));
		}

		private static CheckUnity SpiralMinCheck(IColumnReinforcement reinf)
		{
			// Clear spacing is the pitch minus the spiral bar diameter, and must be at least 1.
			// The max check below allows up to 3.
			var clearSpacing = reinf.ConfinementSpacing - Rebar.RebarDiameter(reinf.ConfinementSize);
			var result = 1; // 25mm
			return new CheckUnity(clearSpacing < result ? 10 : 0, "25.7.3.1a")
				.WithDetail("s,clear actual", clearSpacing, ETUnit.LENGTH_SMALL_UNIT)
				.WithDetail("s,clear min", result, ETUnit.LENGTH_SMALL_UNIT);
		}

		private static CheckUnity SpiralMaxCheck(IColumnReinforcement reinf)
		{
			var clearSpacing = reinf.ConfinementSpacing - Rebar.RebarDiameter(reinf.ConfinementSize);
			var result = 3; // 75mm
			return new CheckUnity(clearSpacing > result ? 10 : 0, "25.7.3.1b")
				.WithDetail("s,clear actual", clearSpacing, ETUnit.LENGTH_SMALL_UNIT)
				.WithDetail("s,clear max", result, ETUnit.LENGTH_SMALL_UNIT);
		}

		private static CheckUnity SpiralVolumeCheck(ConcreteColumnShape shape)
		{
			// The spacing limit is the spiral volume per loop divided by Ach and by ρs, so a
			// larger required ratio tightens the pitch.
			var volumeOfSpiralPerLoop = ConcreteColumnUtility.VolumeOfSpiralPerLoop(shape); // per 10.9.3
			var ach = ConcreteColumnUtility.AchSpiral(shape.Depth, shape.Cover);
			// Spiral yield is capped at 100, unlike the 60 cap on ties and stirrups.
			var (Fyt, limit) = DesignFy(shape.Reinforcement.ConfinementFy, 100);
			var alphaS = Eqn25_7_3_3(shape, Fyt);
			var result = volumeOfSpiralPerLoop / ach / alphaS;
			var spiralsAct = shape.Reinforcement.ConfinementSpacing;

			return new CheckUnity(spiralsAct > result ? 10 : 0, "25.7.3.3").WithDetail("s,actual", spiralsAct, ETUnit.LENGTH_SMALL_UNIT)
					.WithDetail("s,max", result, ETUnit.LENGTH_SMALL_UNIT)
					.WithDetail("ρs", alphaS, ETUnit.UNITLESS_UNIT)
					.MapIf(limit, cu => cu.WithDetail("Fyt", Fyt, ETUnit.STRESS_UNIT));
		}

		private static double Eqn25_7_3_3(ConcreteColumnShape shape, double designFyt)
		{
			var ach = ConcreteColumnUtility.AchSpiral(shape.Depth, shape.Cover);
			// ρs = 0.45·(Ag/Ach − 1)·fc/Fyt. Example: Ag = 314, Ach = 201, fc = 4, Fyt = 60 give
			// 0.45·0.562·0.0667 ≈ 0.0169.
			return 0.45 * (shape.Area / ach - 1) * (shape.Fc / designFyt);
		}
		#endregion

		private CheckUnity CheckTransverseShearSpacing(ConcreteColumnShape section, ConcreteColumnCheckProcess.ShearForceSet shearSet, bool isHighSeismic)
		{
			if (!AreStirrupsRequiredForShear(section, shearSet, isHighSeismic))
				return null;

			var (bw, d) = ShearGeometry(section, shearSet.IsWeakShear);
			var vs = VsRequired(section, shearSet, bw, d, isHighSeismic);

			// Uses the same two-tier spacing limit as beams, based on the column's required Vs.
			var sReqd = SmaxShear(bw, d, section.Concrete.Fc, vs);
			var sAct = section.Reinforcement.ConfinementSpacing;
			return new CheckUnity(sAct > sReqd ? 10 : 0, "10.7.6.5.2")
				.WithDetail("s,act", sAct, ETUnit.LENGTH_SMALL_UNIT)
				.WithDetail("s,max", sReqd, ETUnit.LENGTH_SMALL_UNIT);
		}

		private bool AreStirrupsRequiredForShear(ConcreteColumnShape section, ConcreteColumnCheckProcess.ShearForceSet shearSet, bool isHighSeismic)
		{
			var vu = Math.Abs(shearSet.Vu);
			var (bw, d) = ShearGeometry(section, shearSet.IsWeakShear);
			// Threshold is half of φVc, using the column area as Ag.
			var vcCapacity = 0.5 * PhiShear(isHighSeismic) * Vc(bw, d, section.Area, section.Concrete, shearSet.Fx).Capacity;

			return vu > vcCapacity;
		}
		#endregion
		#region - Shear -
				
		public CheckUnity CheckShear(ConcreteColumnShape section, ConcreteColumnCheckProcess.ShearForceSet shearSet, bool highSeismic)
		{
			return new CheckUnity(shearSet.Vu, 1, PhiVn(section, shearSet, highSeismic));
		}

		public CheckUnity CheckBiaxialShear(ConcreteColumnShape section, bool highSeismic, ConcreteColumnCheckProcess.ShearForceSet strong, ConcreteColumnCheckProcess.ShearForceSet weak)
		{
			// Rectangular columns return null here; only round sections get the combined check.
			return section.IsRectangleShape ? null : CheckRoundBiaxialShear(section, highSeismic, strong, weak);
		}

		private CheckUnity CheckRoundBiaxialShear(ConcreteColumnShape section, bool highSeismic, ConcreteColumnCheckProcess.ShearForceSet strong, ConcreteColumnCheckProcess.ShearForceSet weak)
		{
			// Shear and moment are combined by square root of sum of squares: 30 and 40 give 50.
			// Axial force is taken from the strong set.
			var shearSet = new ConcreteColumnCheckProcess.ShearForceSet(Math.Sqrt(Math.Pow(strong.Vu, 2) + Math.Pow(weak.Vu, 2)), 
				Math.Sqrt(Math.Pow(strong.Mu, 2) + Math.Pow(weak.Mu, 2)), 
				strong.Fx, MemberForce.Vy);
			return CheckShear(section, shearSet, highSeismic);
		}

		private SpecCapacity PhiVn(ConcreteColumnShape section, ConcreteColumnCheckProcess.ShearForceSet shearSet, bool highSeismic)
		{
			var (bw, d) = ShearGeometry(section, shearSet.IsWeakShear);

			var vc = Vc(bw, d, section.Area, section.Concrete, shearSet.Fx);
			if (vc.Error != null) 
				return vc;

			// Confinement yield is capped at 60. The Vs call caps it again internally, and the
			// capped value is reported as a detail.
			var (Fyt, limit) = DesignFy(section.Reinforcement.ConfinementFy,60);
			var vs = Vs(section.Reinforcement.ConfinementSpacing, ColumnReinforcementExtensions.TypicalStirrup(section.Reinforcement), d, bw, section.Concrete);
			if (vs.Error != null) 
				return vs;

			var stirrupText = ConcreteBeamSection.GetStirrupText(section.Reinforcement.ConfinementSpacing, ColumnReinforcementExtensions.TypicalStirrup(section.Reinforcement)!);

			return PhiVn(d, bw, vc, vs, stirrupText, shearSet.Fx, highSeismic).MapIf(limit, sc => sc.WithDetail("Fyt", ETUnit.STRESS_UNIT, Fyt));
		}

		private double VsRequired(ConcreteColumnShape section, ConcreteColumnCheckProcess.ShearForceSet shearSet, double bw, double d, bool isHighSeismic)
        {
			return VsRequired(shearSet.Vu, () => Vc(bw, d, section.Area, section.Concrete, shearSet.Fx).Capacity, isHighSeismic);
		}

		private static (double bw, double d) ShearGeometry(ConcreteColumnShape section, bool isWeakShear)
		{
			// Rectangular columns take Depth as bw for weak-axis shear and Width for strong-axis
			// shear. Round columns always use Depth.
			return
				(bw: section.IsRectangleShape ? isWeakShear ? section.Depth : section.Width : section.Depth,
					d: CalcD(section, isWeakShear));
		}

		private static double VsRequired(double vu, Func<double> vc, bool isHighSeismic)
		{
			// |Vu|/φ − Vc with a floor of zero, so a demand below φVc needs no steel shear. The Vc
			// function is evaluated once.
			return Math.Max(Math.Abs(vu) / PhiShear(isHighSeismic) - vc(), 0);
		}
		#endregion
		#endregion

		/// <summary>
		/// "Defining fy in similar manner as used in 22.5 to limit strength computations...".
		/// </summary>
		/// <param name="fy">Steel design Fy</param>
		/// <param name="fyLimit">Max allowable Fy per ACI</param>
		public static (double Fy, bool limit) DesignFy(double fy, double fyLimit)
		{
			// Example: fy = 75 with a limit of 60 gives (60, true); fy = 60 gives (60, false), so
			// the flag is set only when the cap applies.
			return fy <= fyLimit ? (fy, false) : (fyLimit, true);
		}

		private static double Diameter(RebarSize barSize)
		{
			return Rebar.RebarDiameter(barSize);
		}
		#region Lightweight Concrete

		public static double Lambda(double concreteWeight)
		{
			// Lightweight concrete gets λ = 0.85; anything heavier than the threshold gets 1.
			return IsLightWeightConcrete(concreteWeight) ? 0.85 : 1;
		}

		public bool IsLightWeight(double concreteWeight)
		{
			return IsLightWeightConcrete(concreteWeight);
		}

		private static bool IsLightWeightConcrete(double concreteWeight)
		{
			return concreteWeight <= 6.9444e-05; // 120 pcf
		}
		#endregion
		#region Internal & Private functions

		private double SqrtFcWithLimit(double actualFc, double limit, bool isLimitMax)
		{
			// With isLimitMax, √(f'c·1000)/1000 is capped at the limit. The 0.1 limit used by the
			// torsion threshold is reached at fc = 10.
			return isLimitMax ? Math.Min(Math.Sqrt(actualFc * 1000) / 1000, limit) : Math.Max(Math.Sqrt(actualFc * 1000) / 1000, limit);
		}
		#endregion
	}
}
