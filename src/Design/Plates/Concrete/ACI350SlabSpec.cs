/*
 * Implements the ACI 350-06 slab and punching-shear design checks by wrapping the ACI 318-14 slab
 * spec and adding durability rules. Flexure evaluates the gamma callback once and derives a steel
 * stress limit from bar spacing, bar diameter and face exposure. It scales the factored moment by
 * the durability factor Sd and runs the base flexure check on the scaled moment; outside seismic
 * cases it also compares the moment with the capacity at which the steel reaches that stress
 * limit. Minimum steel, spacing and punching checks dispatch on the slab parameters to small rule
 * tables and return CheckUnity or SpecCapacity results carrying detail values and reference text.
 * The class has no instance fields, so its single shared instance carries no state between calls.
 */
using System;
using System.Linq;

using IXRARIX.Core.Units;
using IXRARIX.Core.Utility;

using IXRARIX.Data.Materials;

using IXRARIX.Design.Members.Concrete;
using IXRARIX.Design.Results;

namespace IXRARIX.Design.Plates.Concrete {
	public class ACI350SlabSpec : IConcreteSlabSpec {
		public const string SpecificationName = "ACI 350-06";

		/// <summary>
		/// The instance is created on first access; Lazy&lt;T&gt; in its default mode makes that
		/// creation thread-safe, and the private constructor keeps it the only one.
		/// </summary>
		public static ACI350SlabSpec Instance => mLazy.Value;
		private static readonly Lazy<ACI350SlabSpec> mLazy = new Lazy<ACI350SlabSpec>(() => new ACI350SlabSpec());

		/// <summary>
		/// Reference text put on the flexure result in place of the base spec's reference,
		/// including when the gamma callback fails.
		/// </summary>
		public const string DurabilityFactorReference = "ACI 9.2.6";

		/// <summary>
		/// Enforce singleton pattern
		/// </summary>
		private ACI350SlabSpec() { }

		/// <summary>
		/// Checks the flexure on concrete and the steel stress limit, but does not do flexural shear
		/// </summary>
		public (CheckUnity, FlexureDetails) CheckFlexure(double mu, bool xDirection, double thickness, IXRARIX.Data.Materials.Concrete concrete, ConcreteSlabParameters parameters, bool containsSeismic, Func<Return<double>> getGamma) {
			Return<double> gamma;
			// getGamma is invoked exactly once; a failure short-circuits with an error unity on mu
			// and flexure details for the face chosen by the sign of mu, with phi 0.9 and no
			// further calculation.
			if(null != (gamma = getGamma()).Error) { return (new CheckUnity(mu, ETUnit.LINEAR_MOMENT_UNIT, DurabilityFactorReference, gamma.Error), new FlexureDetails(mu > 0.0, xDirection, 0.9, 
				parameters.Reinforcement.GetD(mu, xDirection, thickness), null, parameters.Reinforcement.GetBars(mu, xDirection).AreaPerInch)); }
			// Positive mu is treated as the top face, matching GetBars(1.0, ...), for both the bar
			// set and the exposure used in the limit.
			var fsLimit = CalcFsLimit(mu > 0.0, xDirection, thickness, parameters);
			// The second item of DesignFy only decides whether Fy is added as a detail on the
			// steel check.
			var Fy = ACI2014Spec.DesignFy(parameters.Reinforcement.Fy, 80.0);
			// Under seismic loads Sd is 1.0, so the base check sees the unscaled moment.
			var Sd = EnvironmentalDurabilityFactor(Fy.Item1, fsLimit, (double)gamma, containsSeismic);
			// The base spec receives the already-evaluated gamma through a lambda, so the caller's
			// callback is not run a second time; only the reference on its result is replaced.
			var cDetail = ACI2014SlabSpec.Instance.CheckFlexure(Sd*mu, xDirection, thickness, concrete, parameters, containsSeismic, () => gamma)
				.Map(c => {
					return (c.Item1.WithReference(DurabilityFactorReference), c.Item2);
				});
			// The steel check compares mu with gamma times the moment at which the tension steel
			// reaches fsLimit; it is null under seismic loads, leaving Worst only the concrete
			// result.
			var steelCheck = containsSeismic ? null 
				: new CheckUnity(mu, (double)gamma*MomentFromFsLimit(mu > 0.0, xDirection, thickness, concrete, parameters, fsLimit), ETUnit.LINEAR_MOMENT_UNIT, "ACI 10.6.4")
					.MapIf(Fy.Item2, cu => cu.WithDetail("Fy", Fy.Item1, ETUnit.STRESS_UNIT));
			// Bar text, Sd, gamma and fs,max are attached whichever of the two unities governs.
			return (CheckUnityComparer.Worst(cDetail.Item1, steelCheck).WithDetail(parameters.Reinforcement.GetBars(mu, xDirection).Text(true))
						.WithDetail("Sd", Sd, ETUnit.UNITLESS_UNIT)
						.WithDetail("γ", (double)gamma, ETUnit.UNITLESS_UNIT)
						.WithDetail("fs,max", fsLimit, ETUnit.STRESS_UNIT)
						, cDetail.Item2);
		}

		/// <summary>
		/// Calculates the environmental durability factor, Sd
		/// </summary>
		private static double EnvironmentalDurabilityFactor(double fy, double fs, double gamma, bool containsSeismic) {
			// Sd is 0.9·fy/(γ·fs) but never below 1.0; e.g. fy 60, fs 24, γ 1.3 gives 54/31.2 ≈
			// 1.73, while fs 36 with γ 1.5 gives exactly 1.0.
			return containsSeismic ? 1.0 : DoubleUtility.Max(0.9*fy/(gamma*fs), 1.0);
		}

		/// <summary>
		/// Computes the moment of the concrete compression block about the tension steel when that
		/// steel is stressed to fs, using a linear strain profile and a parabolic-then-linear
		/// concrete curve, all solved numerically.
		/// </summary>
		private static double MomentFromFsLimit(bool isTop, bool xDirection, double thickness, IXRARIX.Data.Materials.Concrete concrete, ConcreteSlabParameters parameters, double fs) {
			// As comes from the face's bars; the dummy moment passed to GetD only selects that
			// face by its sign.
			var As = ConcreteSlabUtility.RebarArea(isTop, xDirection, parameters.Reinforcement);
			var d = parameters.Reinforcement.GetD(ConcreteSlabUtility.DummyMoment(isTop), xDirection, thickness);
			var fpc = concrete.Fc;

			// The moment arm is d − x; Stress is zero wherever strain is tensile, so integrating
			// across the full depth picks up only the zone above the neutral axis.
			double C_c(double na) {
				double intFunc(double x) => (d - x) * Stress(na, x);
				return Integrate(0.0, d, intFunc);
			}

			// T = fs·As is fixed, so the neutral axis is the depth in [0, d] where compression
			// equals T; at depth 0 compression is zero and F is −T, and halving stops at a 0.001
			// tolerance.
			double FindNA() {
				var T = fs*As;
				double F(double x) => CompressionForce(x)-T;
				return DoubleUtility.IntervalHalving(0.0, d, F, 0.001);
			}

			double CompressionForce(double na) {
				double intFunc(double x) => Stress(na, x);
				// A zero depth returns zero directly instead of integrating over an empty range.
				return DoubleUtility.IsZero(na) ? 0.0 : Integrate(0.0, na, intFunc);
			}

			/// <summary>
			/// Concrete stress in compression region.  fpc is 'compressive strength of concrete'.
			/// </summary>
			double Stress(double na, double x) {
				double fc(double eps) {
					// Strains are negative in compression; tensile strain or strain beyond −0.0038
					// gives zero stress.
					if((eps < -0.0038) || (eps > 0.0)) { return 0.0; }
					// e is the negative strain at which the parabola peaks at exactly fpc: at eps
					// = e the expression is fpc·(2 − 1).
					double e = -2.0*fpc/(57.0*Math.Sqrt(fpc*1_000.0));
					if(eps > e) { return fpc*(2.0*eps/e - Math.Pow(eps/e,2.0)); }
					// Past the peak strain the stress falls linearly from fpc at e to 0.85·fpc at
					// −0.0038.
					return DoubleUtility.LinearInterpolateY3(e, fpc, -0.0038, 0.85*fpc, eps);
				}

				// Steel strain at depth d is fs divided by 29000, which the code treats as the
				// steel modulus.
				double esi = fs/29000.0;//modulus of elasticity
				double khi = d - na;
				// The strain line is zero at na and esi at d, so x = 0 gets −m·na; e.g. esi 0.001,
				// d 10, na 2 gives m 0.000125 and a top strain of −0.00025.
				double m = esi/khi;
				double b = -m*na;
				double epsi = m*x + b;
				return fc(epsi);
			}

			// Every integral here uses 100 subdivisions of its range.
			static double Integrate(double a, double b, Func<double, double> func) => DoubleUtility.Integrate(a, b, func, 100);

			// The neutral axis must be found first because the strain line and stress field both
			// depend on it.
			var c = FindNA();
			return C_c(c);
		}

		/// <summary>
		/// The limit div/(γ·√(s² + 4(2 + db/2)²)) is raised to the exposure's second value and
		/// capped at 36; e.g. Normal exposure, s 12, db 0.625, thickness 10: 320/(1.35·12.86) ≈
		/// 18.4, raised to 24, final 24.
		/// </summary>
		private static double CalcFsLimit(bool isTop, bool xDirection, double thickness, ConcreteSlabParameters parameters) {
			var barSet = parameters.Reinforcement.GetBars(isTop ? 1.0 : -1.0, xDirection);
			var s = barSet.Spacing;
			var db = barSet.Diameter;
			var exposure = GetExposure(parameters, isTop);
			// This gamma is local and chosen only by thickness; it is separate from the durability
			// gamma passed to CheckFlexure.
			var gamma = thickness < 16.0 ? 1.35 : 1.20;
			var (div, max) = _exposure(exposure);
			return DoubleUtility.Min(DoubleUtility.Max(div / (gamma*Math.Sqrt(Math.Pow(s,2.0) + 4.0*Math.Pow(2.0 + db/2.0, 2.0))), max), 36.0);

			static (double d, double max) _exposure(EnvironmentalExposure _exposure) {
				switch(_exposure) {
				// No exposure gives div 0, so the quotient is 0 and the result is 36.
				case EnvironmentalExposure.None:   return (d: 0.0, max: 36.0);
				case EnvironmentalExposure.Normal: return (d: 320.0, max: 24.0);
				case EnvironmentalExposure.Severe: return (d: 260.0, max: 20.0);
				// An unlisted exposure throws instead of falling back to a limit.
				default: throw new ArgumentOutOfRangeException(nameof(_exposure), String.Format(IXRARIX.Core.Properties.Resources.AddedANewEnumValue, nameof(EnvironmentalExposure)));
				}
			}
		}

		/// <summary>
		/// Required steel per unit length comes straight from the ACI 318-14 spec with no ACI 350
		/// adjustment.
		/// </summary>
		public double? AsPerUnitLength_Required(double mu, double d, double fc, double fy) => ACI2014SlabSpec.Instance.AsPerUnitLength_Required(mu, d, fc, fy);

		/// <summary>
		/// The shear result is the ACI 318-14 one with only its reference replaced.
		/// </summary>
		public CheckUnity CheckFlexuralShear(double vu, double mu, bool isXDirection, double thickness, IXRARIX.Data.Materials.Concrete concrete, ConcreteSlabParameters parameters)
			=> ACI2014SlabSpec.Instance.CheckFlexuralShear(vu, mu, isXDirection, thickness, concrete, parameters).WithReference("ACI350 11.12.1.1");

		public CheckUnity CheckMinimumSteel(bool isTop, bool xDirection, double thickness, ConcreteSlabParameters parameters) {
			Debugging.AssertCondition(thickness > 0.0, "Thickness sent to CheckMinimumSteel must be positive");
			Debugging.AssertObject(parameters, "parameters sent to CheckMinimumSteel cannot be null");

			// A two-mat layout with all the minimum steel on the bottom face fails outright with a
			// unity of 1.0.
			if (parameters.MinimumSteelOption != MinimumSteelOption.None && parameters.Reinforcement is TwoMatReinforcement) {
				if (parameters.MinimumSteelPlacement == MinimumSteelPlacement.AllBottom) {
					return new CheckUnity(1.0, ETUnit.LENGTH_SMALL_UNIT, "ACI 7.12.2.2", "Must provide S/T reinforcement on both faces.");
				}
			}
			// The bar size rule applies to the face being checked; a bar thinner than No. 4 fails
			// before any ratio check unless no minimum steel option is set.
			if (parameters.MinimumSteelOption != MinimumSteelOption.None && parameters.Reinforcement.GetBars(isTop ? 1.0 : -1.0, xDirection).Diameter < Rebar.RebarDiameter(RebarSize.REBAR_4)) {
				return new CheckUnity(1.0, ETUnit.LENGTH_SMALL_UNIT, "ACI 7.12.2.2", "Minimum bar size shall be No. 4.");
			}
			switch (parameters.MinimumSteelOption) {
			case MinimumSteelOption.SlabST:
				return CheckMinimumSteelSlab(isTop, xDirection, thickness, parameters);
			case MinimumSteelOption.Wall:
				return CheckMinimumSteelWall(isTop, xDirection, thickness, parameters);
			case MinimumSteelOption.UserSpecifiedRatio:
				return CheckMinimumSteelUser(isTop, xDirection, thickness, parameters);
			case MinimumSteelOption.None:
				// None still reports a zero requirement against the provided area, so the result
				// shows the face's bars.
				return MinSteelUnity(0.0, 0.0, isTop, xDirection, parameters.Reinforcement, "Minimum Steel (none)");
			default:
				throw new IXRARIXException("Unknown minimum steel option");
			}
		}

		/// <summary>
		/// Checks minimum steel policy for normal concrete
		/// </summary>
		private static CheckUnity CheckMinimumSteelSlab(bool isTop, bool xDirection, double thickness, ConcreteSlabParameters parameters) {
			// Faces with no exposure use the ACI 318-14 minimum with " (318-14)" appended to its
			// reference; exposed faces use the joint-spacing table.
			if (GetExposure(parameters, isTop) == EnvironmentalExposure.None) {
				return ACI2014SlabSpec.Instance.CheckMinimumSteel(isTop, xDirection, thickness, parameters).Map(cu => cu.WithReference(cu.SpecReference + " (318-14)"));
			}
			return MinimumSTSteel(isTop, xDirection, thickness, parameters);
		}

		private static CheckUnity MinimumSTSteel(bool isTop, bool xDirection, double thickness, ConcreteSlabParameters parameters) {
			// Thickness is capped at 24, so a 30-thick slab with ρ 0.005 needs 0.12 in total
			// before SplitMinSteel divides it between faces.
			var t = DoubleUtility.Min(thickness, 24.0);
			var s = JointSpacing(parameters);
			return SlabRho(parameters.Reinforcement.Fy, s)
				.Map(rho => MinSteelUnity(rho, ConcreteSlabUtility.SplitMinSteel(isTop, rho, parameters)*t, isTop, xDirection, parameters.Reinforcement, "ACI 7.12.2.1"));
		}

		/// <summary>
		/// Checks minimum steel for concrete surfaces that act as a wall.
		/// In the vertical direction the minimum steel ratio is 0.0030 (ACI 14.3.2); the other direction
		/// uses the shrinkage and temperature steel.
		/// </summary>
		private static CheckUnity CheckMinimumSteelWall(bool isTop, bool xDirection, double thickness, ConcreteSlabParameters parameters) {
			// The vertical direction is the one whose x-flag matches IsXVerticalDirection; there ρ
			// 0.0030 applies to the full, uncapped thickness.
			if(parameters.IsXVerticalDirection == xDirection) {
				return MinSteelUnity(0.0030, ConcreteSlabUtility.SplitMinSteel(isTop, 0.0030, parameters)*thickness, isTop, xDirection, parameters.Reinforcement, "ACI 14.3.2")
					.MapIf(thickness > 10.0, u => u.WithWarning("ACI 14.3.4 must be checked by the user."));
			} else {
				return MinimumSTSteel(isTop, xDirection, thickness, parameters)
					.MapIf(thickness > 10.0, u => u.WithWarning("ACI 14.3.4 must be checked by the user."));
			}
		}

		/// <summary>
		/// Checks minimum steel with a user specified ratio.
		/// </summary>
		private static CheckUnity CheckMinimumSteelUser(bool isTop, bool xDirection, double thickness, ConcreteSlabParameters parameters) {
			// The user ratio is picked by direction, applied to the full thickness and split by
			// face like the other options.
			return (xDirection ? parameters.XDirectionRhoMin : parameters.YDirectionRhoMin)
				.Map(rho => MinSteelUnity(rho, ConcreteSlabUtility.SplitMinSteel(isTop, rho, parameters)*thickness, isTop, xDirection, parameters.Reinforcement, "Custom Minimum Steel"));
		}

		/// <summary>
		/// Produces unity result based on minimum steel reference and required steel
		/// </summary>
		/// <param name="rho">The rho value to output on the unity</param>
		private static CheckUnity MinSteelUnity(double rho, double asReqd, bool isTop, bool xDirection, ISlabReinforcement reinforcement, string reference) {
			// Demand is the required area and capacity is the face's provided area; DesignFy with
			// 80 decides whether Fy is reported.
			return new CheckUnity(asReqd, ConcreteSlabUtility.RebarArea(isTop, xDirection, reinforcement), ETUnit.LENGTH_SMALL_UNIT, reference)
				.WithDetail(reinforcement.GetBars(isTop ? 1.0 : -1.0, xDirection).Text(true))
				.WithDetail("ρ", rho, ETUnit.UNITLESS_UNIT)
				.Map(c => {
					var Fy = ACI2014Spec.DesignFy(reinforcement.Fy, 80.0);
					return c.MapIf(Fy.Item2, cu => cu.WithDetail("Fy", Fy.Item1, ETUnit.STRESS_UNIT));
				});
		}

		/// <summary>
		/// A missing joint spacing defaults to 480, which lands in the last row of either ratio
		/// table.
		/// </summary>
		private static double JointSpacing(ConcreteSlabParameters parameters) => parameters.EnviroParameters.JointSpacing ?? 480.0;

		private static double SlabRho(double fy, double jointSpacing) {
			var Fy = ACI2014Spec.DesignFy(fy, 60.0);
			// Design Fy below 60 uses the first table; bounds are strict, so exactly 240 already
			// takes 0.004, and spacing 300 gives 0.004 with low Fy and 0.003 otherwise.
			return (Fy.Item1 < 60.0) ? ACI350Rho1(jointSpacing) : ACI350Rho2(jointSpacing);

			static double ACI350Rho1(double jointS) {
				if(jointS < 240.0) { return 0.003; }
				if(jointS < 360.0) { return 0.004; }
				if(jointS < 480.0) { return 0.005; }
				return 0.006;
			}

			static double ACI350Rho2(double jointS) {
				if(jointS < 360.0) { return 0.003; }
				if(jointS < 480.0) { return 0.004; }
				return 0.005;
			}
		}

		/// <summary>
		/// Gets a string that references the minimum steel.  E.g.: "ACI 7.12.2.1".  This is used in the Flexure check for code reference.
		/// </summary>
		public string FlexuralAsMinSpecRef => "ACI 13.3.1";

		public CheckUnity CheckFlexuralMinimumSteel(bool isTop, bool xDirection, double thickness, ConcreteSlabParameters parameters) {
			var t = DoubleUtility.Min(thickness, 24.0);
			var s = JointSpacing(parameters);
			// Unlike the ST check, the full ρ·t is required with no split between faces; e.g. ρ
			// 0.005 and thickness 12 require 0.06.
			return SlabRho(parameters.Reinforcement.Fy, s).Map(rho => MinSteelUnity(rho, rho * t, isTop, xDirection, parameters.Reinforcement, FlexuralAsMinSpecRef));
		}

		public CheckUnity CheckSpacingLimits(bool isTop, bool xDirection, double thickness, ConcreteSlabParameters parameters) {
			Debugging.AssertCondition(thickness > 0.0, "Thickness sent to CheckSpacingLimits must be positive");
			Debugging.AssertObject(parameters, "parameters sent to CheckSpacingLimits cannot be null");
			Debugging.AssertObject(parameters.Reinforcement, "ConcreteSlabParameters Reinforcement sent to CheckSpacingLimits cannot be null");

			// MaxSpacingLimit returns null for NONE, leaving only the minimum check; a cover above
			// 3 on either face adds a warning.
			return CheckUnityComparer.Worst(MinSpacingLimit(parameters.Reinforcement.GetBars(isTop ? 1.0 : -1.0, xDirection)),
					MaxSpacingLimit(thickness, parameters.Reinforcement.GetBars(isTop ? 1.0 : -1.0, xDirection).Spacing, parameters.SpacingCheckOption))
				.MapIf(NeedAppearanceWarning(thickness, parameters), c => c.WithWarning("ACI 10.6.5 must be checked by the user."));
		}

		/// <summary>
		/// Check that spacing of bars is not less than min spacing
		/// </summary>
		private static CheckUnity MinSpacingLimit(SlabRebarSet barSet) {
			// Minimum centre-to-centre spacing is the 318-14 minimum parallel-bar spacing plus one
			// bar diameter; e.g. 1.0 plus 0.75 gives 1.75, so a 1.5 spacing fails.
			var s = ACI2014Spec.MinimumParallelBarSpacing(barSet.Size) + barSet.Diameter;
			// A passing spacing yields a zero unity rather than a ratio.
			return (barSet.Spacing < s) ? new CheckUnity(s, barSet.Spacing, ETUnit.UNITLESS_UNIT, "ACI 7.6.1").WithDetail("s", barSet.Spacing, ETUnit.LENGTH_SMALL_UNIT)
					.WithDetail("s,min", s, ETUnit.LENGTH_SMALL_UNIT) : new CheckUnity(0.0, "ACI 7.6.1");
		}

		/// <summary>
		/// Check that spacing of bars does not exceed max spacing;
		/// </summary>
		private static CheckUnity MaxSpacingLimit(double thickness, double spacing, SpacingCheckOption spacingCheck) {
			// NONE must return here, before the lookup, because the lookup throws for it.
			if(SpacingCheckOption.NONE == spacingCheck) { return null; }
			var (s, str) = _maxXSpacing(spacingCheck);
			return (spacing > s) 
				? new CheckUnity(spacing, s, ETUnit.UNITLESS_UNIT, str).WithDetail("s", spacing, ETUnit.LENGTH_SMALL_UNIT).WithDetail("s,max", s, ETUnit.LENGTH_SMALL_UNIT) 
				: new CheckUnity(0.0, str);

			(double s, string str) _maxXSpacing(SpacingCheckOption _spacingCheck) {
				switch(_spacingCheck) {
				// Slab limits are twice the thickness but at most 12; thickness 5 gives 10,
				// thickness 8 gives 12.
				case SpacingCheckOption.ONEWAYSLAB: return (s: DoubleUtility.Min(2.0*thickness, 12.0), str: "ACI 7.6.5");
				case SpacingCheckOption.WALL:       return (s: 12.0, str: "ACI 14.3.5");
				case SpacingCheckOption.TWOWAYSLAB: return (s: DoubleUtility.Min(2.0*thickness, 12.0), str: "ACI 13.3.2");
				case SpacingCheckOption.NONE:
				default:     throw new IXRARIXException("Unrecognized SpacingCheckOption in MaxSpacingLimit, did you add a new spacing option?");
				}
			}
		}

		/// <summary>
		/// Compares the larger of the two covers with 3.
		/// </summary>
		private static bool NeedAppearanceWarning(double thickness, ConcreteSlabParameters parameters) => MoreLinq.Enumerate(
			parameters.Reinforcement.GetTopCover(thickness),
			parameters.Reinforcement.GetBottomCover(thickness)).Max() > 3.0;

		public SpecCapacity PhiVnPunchingInner(TwoWayShearInput input, TwoWayShearSlab slab, bool isHighSeismic, bool neglectSizeEffect, double Vu) {
			var phiPunch = ACI2014Spec.PhiShear(isHighSeismic);
			if(input.Reinforcement == null) {
				// Without shear reinforcement the capacity is the concrete term alone, with the
				// nominal value shown as the factored capacity divided by phi.
				return PhiVcPunching(phiPunch, slab.Concrete, input.InnerClassification, slab.d, input.bo, input.beta).Map(vc => vc.WithDetail("bo", ETUnit.LENGTH_SMALL_UNIT, input.bo).WithDetail("Vc (" + vc.Reference + ")", ETUnit.FORCE_UNIT, vc.Capacity/phiPunch));
			}
			// Detailing rules run before any strength math; the first broken rule comes back as an
			// error capacity.
			var vsDetailing = VsDetailing(input, slab, phiPunch, Vu);
			if(vsDetailing != null) {
				return vsDetailing;
			}
			// The concrete term is whichever of the Eqn (11-32) result and the 2·λ·√fc term
			// Controlling selects.
			var vcStim = SpecCapacityComparer.Controlling(
					PhiVcPunching(phiPunch, slab.Concrete, input.InnerClassification, slab.d, input.bo, input.beta),
					PhiVcMax(slab, phiPunch, input.bo)
				).WithDetail("boInner", ETUnit.LENGTH_SMALL_UNIT, input.bo);
			var vsStim = PhiVsPunching(phiPunch, slab.Concrete, input.Reinforcement, input.bo, slab.d);
			// Concrete errors are reported ahead of steel errors.
			if(vcStim.Error != null){ return vcStim; }
			if (vsStim.Error != null) { return vsStim; }
			// Vn sums the factored concrete and steel parts; the details report each divided by
			// phi as nominal values.
			var PhiVn = new SpecCapacity(vcStim.Capacity + vsStim.Capacity, ETUnit.FORCE_UNIT, "11.12.2")
				.WithDetail("Vs (" + vsStim.Reference + ")", ETUnit.FORCE_UNIT, vsStim.Capacity/phiPunch).WithDetails(vsStim.Details)
				.WithDetail("VcInner (" + vcStim.Reference + ")", ETUnit.FORCE_UNIT, vcStim.Capacity/phiPunch).WithDetails(vcStim.Details);
			// The 6·√fc·bo·d upper bound copies the Vn details, so they appear whichever capacity
			// governs.
			var vcMaxSts = new SpecCapacity(phiPunch*6.0*ConcreteUtility.SqrtFcKSI(slab.Concrete.Fc)*input.bo*slab.d, ETUnit.FORCE_UNIT, "11.12.3.2")
				.Map(sc => sc.WithDetails(PhiVn.Details).WithDetail("Vn Upper Bound (" + sc.Reference + ")", ETUnit.FORCE_UNIT, sc.Capacity/phiPunch));
			return SpecCapacityComparer.Controlling(PhiVn, vcMaxSts);
		}

		/// <summary>
		/// The outer perimeter uses only the 2·λ·√fc term evaluated at b0.
		/// </summary>
		public SpecCapacity PhiVnPunchingOuter(PunchingReinforcement reinf, TwoWayShearSlab slab, double b0, bool isHighSeismic, bool neglectSizeEffect, double Vu)
			=> PhiVcMax(slab, ACI2014Spec.PhiShear(isHighSeismic), b0).Map(sc => sc.WithDetail("boOuter", ETUnit.LENGTH_SMALL_UNIT, b0).WithDetail("VcOuter (" + sc.Reference + ")", ETUnit.FORCE_UNIT, sc.Capacity/ACI2014Spec.PhiShear(isHighSeismic)));

		/// <summary> Eqn (11-32) </summary>
		private SpecCapacity PhiVcPunching(double phiPunch, IXRARIX.Data.Materials.Concrete concrete, PunchingLocation location, double d, double bo, double beta) {
			double sqrtFcKSI = ConcreteUtility.SqrtFcKSI(concrete.Fc);
			// √fc is capped at 0.1 for all three equations, and a note is added when the cap
			// applies.
			double sqrtFcKSILimited = Math.Min(sqrtFcKSI, 0.1);
			double lam = ACI2014Spec.Lambda(concrete.Gamma);
			double v = lam * sqrtFcKSILimited * bo * d;
			double alphaS = _alphaS(location);
			// With beta 2, equation a equals c; an interior column with d 8 and bo 80 gives 2 +
			// 40·8/80 = 6 for equation b.
			return SpecCapacityComparer.Controlling(
				new SpecCapacity(phiPunch * (2.0 + 4.0 / beta) * v, ETUnit.FORCE_UNIT, "11.12.2.1a"),
				new SpecCapacity(phiPunch * (2.0 + alphaS * d / bo) * v, ETUnit.FORCE_UNIT, "11.12.2.1b"),
				new SpecCapacity(phiPunch * 4.0 * v, ETUnit.FORCE_UNIT, "11.12.2.1c"))
				.WithDetail("ϕ", ETUnit.UNITLESS_UNIT, phiPunch)
				.WithDetail("d", ETUnit.LENGTH_SMALL_UNIT, d)
				.WithDetail("β", ETUnit.UNITLESS_UNIT, beta)
				.WithDetail("αs (" + location.GetNiceName() + ")", ETUnit.UNITLESS_UNIT, alphaS)
				.MapIf(!DoubleUtility.Equals(lam, 1.0), c => c.WithDetail("λ", ETUnit.UNITLESS_UNIT, lam))
				.MapIf(sqrtFcKSI > 0.1, sc => sc.WithDetail(new TextDetail("Concrete compressive stress limited by section 11.1.2")));

			static double _alphaS(PunchingLocation location) {
				switch(location) {
				case PunchingLocation.Interior: return 40.0;
				case PunchingLocation.Edge: return 30.0;
				case PunchingLocation.Corner: return 20.0;
				// An unknown location throws rather than choosing an αs.
				default: throw new IXRARIXException("Added a new PunchingLocation in AlphaS?");
				}
			}
		}

		private SpecCapacity PhiVcMax(TwoWayShearSlab slab, double phiPunch, double bo) {
			var lam = ACI2014Spec.Lambda(slab.Concrete.Gamma);
			// This term uses the uncapped √fc, unlike PhiVcPunching.
			return new SpecCapacity(phiPunch*2.0*lam*ConcreteUtility.SqrtFcKSI(slab.Concrete.Fc)*bo*slab.d, ETUnit.FORCE_UNIT, "11.12.3.1")
				.WithDetail("ϕ", ETUnit.UNITLESS_UNIT, phiPunch)
				.WithDetail("d", ETUnit.LENGTH_SMALL_UNIT, slab.d)
				.MapIf(!DoubleUtility.Equals(lam, 1.0), c => c.WithDetail("λ", ETUnit.UNITLESS_UNIT, lam));
		}
		
		private SpecCapacity PhiVsPunching(double phiPunch, IXRARIX.Data.Materials.Concrete conc, PunchingReinforcement reinf, double bo, double d) {
			// Headed studs return an error capacity instead of a strength.
			if (reinf.AreHeadedStuds) { return new SpecCapacity("The use of headed shear studs is not covered under the ACI 350-06 specification.", ETUnit.FORCE_UNIT, "11.12.2"); }
			var AvPerS = reinf.Av/reinf.Spacing;
			return new SpecCapacity(phiPunch*AvPerS*reinf.Fyt*d, ETUnit.FORCE_UNIT, "11.12.3.1")
				.WithDetail("ϕ", ETUnit.UNITLESS_UNIT, phiPunch)
				.WithDetail("Av/s", ETUnit.LENGTH_SMALL_UNIT, AvPerS)
				.WithDetail("d", ETUnit.LENGTH_SMALL_UNIT, d);
		}

		private SpecCapacity VsDetailing(TwoWayShearInput input, TwoWayShearSlab slab, double phiPunch, double Vu) {
			// Rules are checked in order and the first failure wins; e.g. d 8 with spacing 5
			// passes the 12 limit but fails d/2 = 4.
			if(input.Reinforcement.Fyt > 60.0) { return new SpecCapacity("The specified yield stress of the shear reinforcement exceeds the allowable limit.", ETUnit.FORCE_UNIT, "11.5.2"); }
			if( slab.d < 6.0 ) { return new SpecCapacity($"Stirrup reinforcement is not permitted when d < {Unit.show(ETUnit.LENGTH_SMALL_UNIT, 6.0, ETUnitFormat.NICE_UNIT, -1, ETShowUnit.SHOW_UNIT)}.", ETUnit.FORCE_UNIT, "11.12.3"); }
			if( input.Reinforcement.Spacing > 12.0 ) { return new SpecCapacity($"The spacing between stirrups ({Unit.ShowWithUnit(input.Reinforcement.Spacing, ETUnit.LENGTH_SMALL_UNIT)}) exceeds the max allowed distance of {Unit.show(ETUnit.LENGTH_SMALL_UNIT, 12.0, ETUnitFormat.NICE_UNIT, -1, ETShowUnit.SHOW_UNIT)}", ETUnit.FORCE_UNIT, "11.12.3.3"); }
			if( input.Reinforcement.Spacing > 0.5*slab.d ) {
				return new SpecCapacity($"The spacing between stirrups ({Unit.ShowWithUnit(input.Reinforcement.Spacing, ETUnit.LENGTH_SMALL_UNIT)}) exceeds the max allowed distance of d/2 = " +
					Unit.ShowWithUnit(0.5*slab.d, ETUnit.LENGTH_SMALL_UNIT), ETUnit.FORCE_UNIT, "11.12.3.3");
			}
			// Null tells the caller every detailing rule passed.
			return null;
		}

		/// <summary>
		/// Get the environmental exposure account for slab working face
		/// </summary>
		private static EnvironmentalExposure GetExposure(ConcreteSlabParameters parameters, bool isTop) => isTop ? parameters.EnviroParameters.TopExposure : parameters.EnviroParameters.BottomExposure;
	}
}
