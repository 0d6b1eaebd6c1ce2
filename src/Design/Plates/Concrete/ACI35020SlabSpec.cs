/*
 * Runs ACI 350-20 slab design checks through one shared instance. Base flexure, flexural shear,
 * required steel and unexposed minimum steel are handed to ACI2014SlabSpec, and the results are
 * re-tagged with ACI 350 references. Flexure scales the factored moment by a durability factor Sd,
 * which comes from a steel stress limit set by exposure. The scaled result is then paired with a
 * moment check at that stress limit, found by integrating a nonlinear concrete stress block.
 * Minimum steel, spacing and punching shear build CheckUnity or SpecCapacity results with display
 * details, and return the worst or controlling case. Exposure is read per face, so top and bottom
 * bars can get different limits.
 */
using System;
using System.Linq;
using IXRARIX.Core.Utility;
using IXRARIX.Design.Members.Concrete;
using IXRARIX.Design.Results;

namespace IXRARIX.Design.Plates.Concrete
{
	/// <summary>
	/// Concrete slab design based on ACI 350.
	/// </summary>
	public class ACI35020SlabSpec : IConcreteSlabSpec
	{
		/// <summary>
		/// The name of this specification.
		/// </summary>
		public const string SpecificationName = "ACI 350-20";

		/// <summary>
		/// Built on first access through Lazy, which is thread-safe by default, so every caller
		/// shares one stateless instance.
		/// </summary>
		private static readonly Lazy<ACI35020SlabSpec> mLazy = new Lazy<ACI35020SlabSpec>(() => new ACI35020SlabSpec());
		public static ACI35020SlabSpec Instance { get { return mLazy.Value; } }

		/// <summary>
		/// Reference shown on flexure results, including the delegated result and the gamma-error
		/// result, so users see the ACI 350 durability clause.
		/// </summary>
		public const string DurabilityFactorReference = "ACI350 9.2.6";

		/// <summary>
		/// Private so Instance stays the only way to get the spec.
		/// </summary>
		private ACI35020SlabSpec() { }



		/// <summary>
		/// Returns the flexure check together with its details. A gamma error stops the check at
		/// once. Otherwise the stress limit and Sd are computed, the moment Sd*mu is checked under
		/// ACI 318-14, and the worse of that result and the equivalent-area moment check is
		/// returned with Sd, gamma and fs,max added as details. The sign of mu picks the bar set,
		/// which the code passes as isTop = mu &gt; 0.
		/// </summary>
		public (CheckUnity, FlexureDetails) CheckFlexure(double mu, bool xDirection, double thickness, IXRARIX.Data.Materials.Concrete concrete, ConcreteSlabParameters parameters, bool containsSeismic, Func<Return<double>> getGamma)
		{
			// getGamma is called exactly once, and the lambda passed below hands the same result
			// back, so the delegated check never calls it again.
			var gamma = getGamma();
			// On error, the details still carry d and bar area, with a fixed phi of 0.9, so the
			// report can show the section without a capacity.
			if (gamma.Error != null)
				return (new CheckUnity(mu, Core.Units.ETUnit.LINEAR_MOMENT_UNIT, DurabilityFactorReference, gamma.Error), new FlexureDetails(mu>0, xDirection, 0.9, parameters.Reinforcement.GetD(mu, xDirection, thickness), null, parameters.Reinforcement.GetBars(mu, xDirection).AreaPerInch));

			double fsLimit = CalcFsLimit(mu > 0, xDirection, thickness, parameters);
			// Item1 is the yield stress used in design, and Item2 marks whether it differs from
			// the input, in which case an Fy detail is added later.
			var Fy = ACI2014Spec.DesignFy(parameters.Reinforcement.Fy, 80);
			var Sd = EnvironmentalDurabilityFactor(Fy.Item1, fsLimit, (double)gamma, containsSeismic);
			// The amplified moment is checked under the base spec, and its unity is re-referenced
			// to the durability clause.
			var equivSteel = ACI2014SlabSpec.Instance.CheckFlexure(Sd*mu, xDirection, thickness, concrete, parameters, containsSeismic, () => gamma)
							  .Map(c => (c.Item1.WithReference(DurabilityFactorReference), c.Item2));

			// we need to confirm now that the moment capacity for an equivalent area of steel (Sd * As) corresponds to a fs of no more than fsLimit
			var ft = equivSteel.Item1;
			// CheckEquivalentArea returns null for seismic cases, so Worst then has only the
			// delegated result to pick from.
			var reductionCheck = CheckUnityComparer.Worst(ft, CheckEquivalentArea());

			return (reductionCheck.WithDetail(parameters.Reinforcement.GetBars(mu, xDirection).Text(true))
				   .WithDetail("Sd", Sd, Core.Units.ETUnit.UNITLESS_UNIT)
				   .WithDetail("γ", (double)gamma, Core.Units.ETUnit.UNITLESS_UNIT)
				   .WithDetail("fs,max", fsLimit, Core.Units.ETUnit.STRESS_UNIT), equivSteel.Item2);

			// Per 9.2.6 there's a chance we are required to check that the moment capacity for the equivalent steel is indeed less than fsLimit (mu < As*fsLimit)
			CheckUnity CheckEquivalentArea()
			{
				// With seismic loads Sd is fixed at 1, so the stress-limit moment check is
				// skipped.
				if (containsSeismic)
					return null;
				// MuFsLimit is the moment the provided steel carries when it is stressed exactly
				// to fsLimit. The unity then compares mu against gamma times that moment.
				double MuFsLimit = MomentFromFsLimit(mu > 0, xDirection, thickness, concrete, parameters, fsLimit);
				return new CheckUnity(mu, (double)gamma * MuFsLimit, Core.Units.ETUnit.LINEAR_MOMENT_UNIT, "ACI350 10.6.4").MapIf(Fy.Item2, cu => cu.WithDetail("Fy", Fy.Item1, Core.Units.ETUnit.STRESS_UNIT));
			}
		}

		/// <summary>
		/// Calculate the environmental durability factor Sd from equation 9.2.6.1 / 9.2.6.2
		/// </summary>
		static double EnvironmentalDurabilityFactor(double fy, double fs, double gamma, bool containsSeismic)
		{
			// Seismic combinations switch off the durability amplification.
			if(containsSeismic)
				return 1;
			// Sd is never below 1. Example: fy=60, fs=20, gamma=1.5 gives 54/30 = 1.8. With fs=36
			// and gamma=1.6 it gives about 0.94, which is raised to 1.
			return DoubleUtility.Max(0.9*fy/(gamma*fs), 1);
		}

		/// <summary>
		/// Finds the moment per unit width about the tension steel when that steel is stressed to
		/// fs. It first solves for the neutral axis depth where concrete compression equals As*fs,
		/// then integrates the lever arm (d - x) times the concrete stress over the depth.
		/// </summary>
		static double MomentFromFsLimit(bool isTop, bool xDirection, double thickness, IXRARIX.Data.Materials.Concrete concrete, ConcreteSlabParameters parameters, double fs)
		{
			// Steel modulus; fs/Es gives the steel strain that fixes the slope of the strain
			// profile.
			const double Es = 29000;
			var As = ConcreteSlabUtility.RebarArea(isTop, xDirection, parameters.Reinforcement);
			// DummyMoment only supplies a sign so that GetD picks the face matching isTop.
			var d = parameters.Reinforcement.GetD(ConcreteSlabUtility.DummyMoment(isTop), xDirection, thickness);
			var fpc = concrete.Fc;

			return C_c(NA());

			// moment of the concrete compression about the tension steel
			double C_c(double na)
			{
				double intFunc(double x)
				{
					return (d - x) * Stress(na, x);
				}
				// Integrating up to d is safe, because below the neutral axis the strain is
				// positive and fc returns 0 there.
				return IntegrateN(0, d, intFunc);
			}

			// neutral axis depth at which the concrete compression balances the steel tension
			double NA()
			{
				var T = fs * As;
				// Bisection on [0, d] to a tolerance of 0.001. Compression rises with na, so the
				// root is where compression equals the steel tension T.
				return DoubleUtility.IntervalHalving(0, d, na => R_na(na) - T, 0.001);
			}

			double R_na(double na)
			{
				// A zero-depth block carries no force; returning early avoids integrating over an
				// empty interval.
				if (DoubleUtility.IsZero(na))
					return 0;
				double intFunc(double x)
				{
					return Stress(na, x);
				}
				return IntegrateN(0, na, intFunc);
			}

			double Stress(double na, double x)
			{
				return fc(Ce(na, x));
			}

			double fc(double e)
			{
				// Strain is negative in compression. Tension, or crushing beyond -0.0038, gives
				// zero stress.
				if (e < -0.0038 || e > 0)
					return 0;
				// e_0 corresponds to the maximum concrete stress
				var e_0 = -2 * fpc / (57 * Math.Sqrt(fpc * 1000));
				// Between 0 and e_0 the stress follows a parabola that peaks at fpc. Beyond e_0 it
				// falls linearly to 0.85*fpc at -0.0038.
				if (e > e_0)
					return fpc * (2 * e / e_0 - Math.Pow(e / e_0, 2));
				return DoubleUtility.LinearInterpolateY3(e_0, fpc, -0.0038, 0.85 * fpc, e);
			}

			double Ce(double na, double x)
			{
				// The strain profile is linear: zero at x = na and fs/Es at the steel depth d.
				// Points above na therefore get negative, compressive strain.
				var c = fs / Es;
				var a = d - na;
				var m = c / a;
				var b = -m * na;
				return m * x + b;
			}

			double IntegrateN(double a, double b, Func<double, double> func)
			{
				// Every integral in this method goes through the same call, with 100 passed as the
				// last argument.
				return DoubleUtility.Integrate(a, b, func, 100);
			}
		}

		/// <summary>
		/// Case (d) in table 30.5.2.
		/// </summary>
		static double CalcFsLimit(bool isTop, bool xDirection, double thickness, ConcreteSlabParameters parameters)
		{
			// A moment of +1 or -1 only chooses the bar set for the face.
			var rebarset = parameters.Reinforcement.GetBars(isTop ? 1 : -1, xDirection);
			var s = rebarset.Spacing;
			var db = rebarset.Diameter;
			var exposure = GetExposure(parameters, isTop);
			var fy = parameters.Reinforcement.Fy;
			(double fs_first, double fs_second) fs;
			switch (exposure)
			{
				case EnvironmentalExposure.None:
					// With no exposure, fs_first is 0, so the spacing term is 0 and the result
					// reduces to min(0.6*fy, 36).
					fs = (0, DoubleUtility.Min(0.6 * fy, 36));
					break;
				case EnvironmentalExposure.Normal:
					fs = (320, 24);
					break;
				case EnvironmentalExposure.Severe:
					fs = (260, 20);
					break;
				default:
					throw new ArgumentOutOfRangeException(nameof(exposure), String.Format(Core.Properties.Resources.AddedANewEnumValue, nameof(EnvironmentalExposure)));

			}
			// Thinner sections use the larger divisor of 1.35, which lowers the spacing-based
			// stress.
			var thicknessFactor = thickness < 16 ? 1.35 : 1.2;
			// Example: Normal exposure, s=12, db=0.5, thickness 12. sqrt(144 + 4*2.25^2) is about
			// 12.82, and 320/(1.35*12.82) is about 18.5. That is raised to 24, and then capped by
			// 0.6*fy and 36, giving 24 for fy=60.
			return DoubleUtility.Min(DoubleUtility.Max(fs.fs_first / (thicknessFactor * Math.Sqrt(Math.Pow(s, 2) + 4 * Math.Pow(2 + db / 2, 2))), fs.fs_second), 0.6 * fy, 36);
		}

		public double? AsPerUnitLength_Required(double mu, double d, double fc, double fy)
		{
			return ACI2014SlabSpec.Instance.AsPerUnitLength_Required(mu, d, fc, fy);
		}

		public CheckUnity CheckFlexuralShear(double vu, double mu, bool isXDirection, double thickness, Data.Materials.Concrete concrete, ConcreteSlabParameters parameters)
		{
			// The value is computed by ACI 318-14; only the reference changes.
			return ACI2014SlabSpec.Instance.CheckFlexuralShear(vu, mu, isXDirection, thickness, concrete, parameters).WithReference("ACI350 11.11.1.1");
		}

		public CheckUnity CheckMinimumSteel(bool isTop, bool xDirection, double thickness, ConcreteSlabParameters parameters)
		{
			Debugging.AssertCondition(thickness > 0, "Thickness sent to CheckMinimumSteel must be positive");
			Debugging.AssertObject(parameters, "parameters sent to CheckMinimumSteel cannot be null");
			// For two mats, a minimum steel option with placement AllBottom, or placement left at
			// its default, fails with unity 1 because both faces need S/T steel.
			if (parameters.MinimumSteelOption != MinimumSteelOption.None // a user could define minimum steel on both sides or neither
				&& parameters.Reinforcement is TwoMatReinforcement) // single mat reinforcement doesn't really make sense
			{
				if (parameters.MinimumSteelPlacement == MinimumSteelPlacement.AllBottom || parameters.MinimumSteelPlacement == default(MinimumSteelPlacement))
					return new CheckUnity(1, Core.Units.ETUnit.LENGTH_SMALL_UNIT, "ACI350 12.13.2.6", "Must provide S/T reinforcement on both faces.");
			}
			// Any active option with bars below grade 60 fails before the ratio checks run.
			if(parameters.MinimumSteelOption != MinimumSteelOption.None && parameters.Reinforcement.Fy < 60)
				return new CheckUnity(1, Core.Units.ETUnit.LENGTH_SMALL_UNIT, "ACI350 R12.13.2", "Shrinkage & temperature reinforcement limits are not valid for bars less than Grade 60.");
			switch (parameters.MinimumSteelOption)
			{
				case MinimumSteelOption.SlabST:
					return CheckMinimumSteelSlab(isTop, xDirection, thickness, parameters);
				case MinimumSteelOption.Wall:
					return CheckMinimumSteelWall(isTop, xDirection, thickness, parameters);
				case MinimumSteelOption.UserSpecifiedRatio:
					return CheckMinimumSteelUser(isTop, xDirection, thickness, parameters);
				case MinimumSteelOption.None:
					// With no minimum, the required area is 0, so the unity only reports the
					// provided bars.
					return MinSteelUnity(0, 0, isTop, xDirection, parameters.Reinforcement, "Minimum Steel (none)");
				default:
					throw new Core.Utility.IXRARIXException("Unknown minimum steel option");
			}
		}

		static CheckUnity CheckMinimumSteelSlab(bool isTop, bool xDirection, double thickness, ConcreteSlabParameters parameters)
		{
			var exposure = GetExposure(parameters, isTop);
			// Unexposed faces fall back to the ACI 318-14 slab minimum, with " (318-14)" appended
			// to its reference.
			if (exposure == EnvironmentalExposure.None)
				return ACI2014SlabSpec.Instance.CheckMinimumSteel(isTop, xDirection, thickness, parameters).Map(cu => cu.WithReference(cu.SpecReference + " (318-14)"));
			return MinimumSTSteel(isTop, xDirection, thickness, parameters);
		}

		static CheckUnity MinimumSTSteel(bool isTop, bool xDirection, double thickness, ConcreteSlabParameters parameters)
		{
			// SplitMinSteel divides the ratio between faces, and the result is multiplied by a
			// thickness capped at 24.
			return MinSteelUnity(isTop, xDirection, parameters, rho => ConcreteSlabUtility.SplitMinSteel(isTop, rho, parameters) * DesignThickness(thickness), codeRef: "ACI350 12.13.2.1");
		}

		static CheckUnity CheckMinimumSteelWall(bool isTop, bool xDirection, double thickness, ConcreteSlabParameters parameters)
		{
			// The reference depends on whether the checked direction is the vertical one. Sections
			// thicker than 10 also carry a warning about 15.4.4.
			return MinSteelUnity(isTop, xDirection, parameters, rho => ConcreteSlabUtility.SplitMinSteel(isTop, rho, parameters) * DesignThickness(thickness), xDirection == parameters.IsXVerticalDirection ? "ACI350 15.4.2" : "ACI350 15.4.3")
				.MapIf(thickness > 10, u => u.WithWarning("ACI350 15.4.4 must be checked by the user."));
		}

		static CheckUnity CheckMinimumSteelUser(bool isTop, bool xDirection, double thickness, ConcreteSlabParameters parameters)
		{
			// Uses the user's ratio for the direction and the full thickness, not the 24 cap that
			// the other options apply.
			return (xDirection ? parameters.XDirectionRhoMin : parameters.YDirectionRhoMin).Map(rho =>
				MinSteelUnity(rho, ConcreteSlabUtility.SplitMinSteel(isTop, rho, parameters) * thickness, isTop, xDirection, parameters.Reinforcement, "Custom Minimum Steel")
			);
		}

		static CheckUnity MinSteelUnity(bool isTop, bool xDirection, ConcreteSlabParameters parameters, Func<double, double> asReqd, string codeRef)
		{
			// A missing section length is taken as 360, which gives the top of the Normal range,
			// 0.005.
			var h = xDirection ? (parameters.EnviroParameters.SectionLengthX ?? 360d) : (parameters.EnviroParameters.SectionLengthY ?? 360d);
			var restraint = xDirection ? parameters.EnviroParameters.RestraintX : parameters.EnviroParameters.RestraintY;
			var rho = MinShrinkAndTempRho(h, restraint);
			return MinSteelUnity(rho, asReqd(rho), isTop, xDirection, parameters.Reinforcement, codeRef);
		}

		static CheckUnity MinSteelUnity(double rho, double asReqd, bool isTop, bool xDirection, ISlabReinforcement reinforcement, string reference)
		{
			// The demand is the required area and the capacity is the area provided on that face.
			// The Fy detail is added only when the design Fy differs from the input.
			return new CheckUnity(asReqd, ConcreteSlabUtility.RebarArea(isTop, xDirection, reinforcement), Core.Units.ETUnit.LENGTH_SMALL_UNIT, reference)
				.WithDetail(reinforcement.GetBars(isTop ? 1 : -1, xDirection).Text(true))
				.WithDetail("ρ", rho, Core.Units.ETUnit.UNITLESS_UNIT)
				.Map(c =>
				{
					var Fy = ACI2014Spec.DesignFy(reinforcement.Fy, 80);
					return c.MapIf(Fy.Item2, cu => cu.WithDetail("Fy", Fy.Item1, Core.Units.ETUnit.STRESS_UNIT));
				});
		}

		/// <summary>
		/// Assumes uniform solid slab.
		/// </summary>
		static double MinShrinkAndTempRho(double sectionLength, EnvironmentalRestraint restraint)
		{
			switch (restraint)
			{
				// Reduced restraint uses the flat base ratio at any length.
				case EnvironmentalRestraint.Reduced:
					return 0.0025;
				case EnvironmentalRestraint.Normal:
					if (sectionLength <= 240)
						return 0.0025;
					// linear interpolation between 0.0025 at 240 and 0.005 at 360
					if (sectionLength < 15 * 24)
						return (0.0025 * (360 - sectionLength) + 0.005 * (sectionLength - 240)) / (15 - 10) / 24;
					return 0.005;
				case EnvironmentalRestraint.Maximum:
					// Maximum restraint doubles the Normal value, so it ranges from 0.005 to 0.01.
					return 2 * MinShrinkAndTempRho(sectionLength, EnvironmentalRestraint.Normal); // twice the normal
				default:
					throw new Core.Utility.IXRARIXException("Unrecognized EnvironmentalRestraint in MinShrinkAndTempRho, did you add a new restraint option?");
			}
		}

		public string FlexuralAsMinSpecRef => "ACI350 14.3.1";

		public CheckUnity CheckFlexuralMinimumSteel(bool isTop, bool xDirection, double thickness, ConcreteSlabParameters parameters)
		{
			// Unlike the S/T checks, the full ratio times the capped thickness is required on the
			// checked face, without a split. Example: thickness 30 at ratio 0.00375 needs 0.09 per
			// unit width.
			return MinSteelUnity(isTop, xDirection, parameters, rho => (rho * (DesignThickness(thickness))), FlexuralAsMinSpecRef);
		}

		static double DesignThickness(double thickness)
		{
			// Example: 30 becomes 24, while 18 stays 18.
			return DoubleUtility.Min(thickness, 24);
		}

		public CheckUnity CheckSpacingLimits(bool isTop, bool xDirection, double thickness, ConcreteSlabParameters parameters)
		{
			Debugging.AssertCondition(thickness > 0, "Thickness sent to CheckSpacingLimits must be positive");
			Debugging.AssertObject(parameters, "parameters sent to CheckSpacingLimits cannot be null");
			Debugging.AssertObject(parameters.Reinforcement, "ConcreteSlabParameters Reinforcement sent to CheckSpacingLimits cannot be null");
			// The worse of the minimum and maximum spacing results is returned. MaxSpacingLimit
			// gives null when spacing checks are off. A warning is added when either cover exceeds
			// 3.
			return CheckUnityComparer.Worst(MinSpacingLimit(parameters.Reinforcement.GetBars(isTop ? 1 : -1, xDirection)), MaxSpacingLimit(thickness, parameters.Reinforcement.GetBars(isTop ? 1 : -1, xDirection).Spacing, parameters.SpacingCheckOption))
					.MapIf(NeedAppearanceWarning(thickness, parameters), c => c.WithWarning("ACI350 10.6.5 must be checked by the user."));

		}

		static CheckUnity MinSpacingLimit(SlabRebarSet barSet)
		{
			// Clear bar spacing plus one bar diameter gives the smallest allowed center-to-center
			// spacing.
			var min = ACI2014Spec.MinimumParallelBarSpacing(barSet.Size) + barSet.Diameter;
			// A passing check is reported as unity 0. A failing one reports min/spacing, which is
			// above 1.
			if (barSet.Spacing >= min)
				return new CheckUnity(0, "ACI350 12.6.1");
			return new CheckUnity(min, barSet.Spacing, Core.Units.ETUnit.UNITLESS_UNIT, "ACI350 12.6.1").WithDetail("s", barSet.Spacing, Core.Units.ETUnit.LENGTH_SMALL_UNIT).WithDetail("s,min", min, Core.Units.ETUnit.LENGTH_SMALL_UNIT);
		}

		static CheckUnity MaxSpacingLimit(double thickness, double spacing, SpacingCheckOption spacingCheck)
		{
			// Null keeps the result off the report, and Worst then uses the minimum spacing alone.
			if (spacingCheck == SpacingCheckOption.NONE) // don't show to user
				return null;
			(double max, string reference) = ChooseMax();
			if (spacing > max)
				return new CheckUnity(spacing, max, Core.Units.ETUnit.UNITLESS_UNIT, reference).WithDetail("s", spacing, Core.Units.ETUnit.LENGTH_SMALL_UNIT).WithDetail("s,max", max, Core.Units.ETUnit.LENGTH_SMALL_UNIT);
			return new CheckUnity(0, reference);

			(double max, string reference) ChooseMax()
			{
				switch (spacingCheck)
				{
					case SpacingCheckOption.ONEWAYSLAB:
						// Example: thickness 5 gives min(10, 12) = 10.
						return (Math.Min(2 * thickness, 12), "ACI350 12.6.5");
					case SpacingCheckOption.WALL:
						return (12, "ACI350 15.4.5");
					case SpacingCheckOption.TWOWAYSLAB:
						return (Math.Min(2 * thickness, 12), "ACI350 14.3.2");
					// NONE returns early above, so reaching this case means the value is not
					// handled.
					case SpacingCheckOption.NONE:
					default:
						throw new Core.Utility.IXRARIXException("Unrecognized SpacingCheckOption in MaxSpacingLimit, did you add a new spacing option?");
				}
			}
		}

		static bool NeedAppearanceWarning(double thickness, ConcreteSlabParameters parameters)
		{
			// Cracking due to drying shrinkage on surface must be checked when the concrete cover is more than 76mm (3inch).
			// gather covers
			var covers = MoreLinq.Enumerate(parameters.Reinforcement.GetTopCover(thickness), parameters.Reinforcement.GetBottomCover(thickness));
			// if max cover > 76mm warn user
			return covers.Max() > 3;
		}

		public SpecCapacity PhiVnPunchingInner(TwoWayShearInput input, TwoWayShearSlab slab, bool isHighSeismic, bool neglectSizeEffect, double Vu)
		{
			// The same phi is used for every term, and each reported nominal value is the capacity
			// divided by phi.
			var phiPunch = ACI2014Spec.PhiShear(isHighSeismic);
			// Without reinforcement the capacity is the plain concrete punching value, with bo and
			// Vc added as details.
			if (input.Reinforcement == null) // unreinforced
			{
				return PhiVcPunching(phiPunch, slab.Concrete, input.InnerClassification, slab.d, input.bo, input.beta)
					.Map(vc => 
						vc.WithDetail("bo", Core.Units.ETUnit.LENGTH_SMALL_UNIT, input.bo)
						.WithDetail("Vc (" + vc.Reference + ")", Core.Units.ETUnit.FORCE_UNIT, vc.Capacity / phiPunch)
					);
			}

			// Detailing failures return at once, before any capacity is summed.
			SpecCapacity detailingError = VsDetailing(input, slab, phiPunch, Vu);
			if(detailingError != null)
				return detailingError;
			// capacity from sections 11.11.3 / 11.11.5
			var VcInner = SpecCapacityComparer.Controlling(
				PhiVcPunching(phiPunch, slab.Concrete, input.InnerClassification, slab.d, input.bo, input.beta),
				PhiVcMax(slab, input.Reinforcement.AreHeadedStuds, phiPunch, input.bo, true)
				)
				.WithDetail("boInner", Core.Units.ETUnit.LENGTH_SMALL_UNIT, input.bo);

			// capacity of shear reinforcement
			var Vs = PhiVsPunching(phiPunch, slab.Concrete, input.Reinforcement, input.bo, slab.d);

			// Both capacities are computed before either error is checked; concrete errors take
			// precedence.
			if (VcInner.Error != null)
				return VcInner;
			if (Vs.Error != null)
				return Vs;

			var PhiVn = new SpecCapacity(VcInner.Capacity + Vs.Capacity, Core.Units.ETUnit.FORCE_UNIT, "11.11.2")
				.WithDetail("Vs (" + Vs.Reference + ")", Core.Units.ETUnit.FORCE_UNIT, Vs.Capacity / phiPunch)
				.WithDetails(Vs.Details)
				.WithDetail("VcInner (" + VcInner.Reference + ")", Core.Units.ETUnit.FORCE_UNIT, VcInner.Capacity / phiPunch)
				.WithDetails(VcInner.Details);
			(double limit, string reference) = (!input.Reinforcement.AreHeadedStuds) switch { true => (6d, "11.11.3.2"), _ => (8d, "11.11.5.1") };

			var UpperBound = new SpecCapacity(phiPunch * limit * ConcreteUtility.SqrtFcKSI(slab.Concrete.Fc) * input.bo * slab.d, Core.Units.ETUnit.FORCE_UNIT, reference)
								.Map(sc => sc.WithDetails(PhiVn.Details).WithDetail("Vn Upper Bound (" + sc.Reference + ")", Core.Units.ETUnit.FORCE_UNIT, sc.Capacity / phiPunch));
			return SpecCapacityComparer.Controlling(PhiVn, UpperBound);
		}

		public SpecCapacity PhiVnPunchingOuter(PunchingReinforcement reinf, TwoWayShearSlab slab, double b0, bool isHighSeismic, bool neglectSizeEffect, double Vu)
		{
			var phiPunch = ACI2014Spec.PhiShear(isHighSeismic);
			// The outer section always takes the factor 2 path, because inner is false.
			var VcOuter = PhiVcMax(slab, reinf.AreHeadedStuds, phiPunch, b0, false);
			return VcOuter
				.Map(sc => sc.WithDetail("boOuter", Core.Units.ETUnit.LENGTH_SMALL_UNIT, b0)
				.WithDetail("VcOuter (" + sc.Reference + ")", Core.Units.ETUnit.FORCE_UNIT, sc.Capacity / ACI2014Spec.PhiShear(isHighSeismic)));
		}

		/// <summary>
		/// Unreinforced punching shear capacity per 11.11.2.1.
		/// </summary>
		SpecCapacity PhiVcPunching(double phiPunch, IXRARIX.Data.Materials.Concrete concrete, PunchingLocation location, double d, double bo, double beta)
		{
			var q = ConcreteUtility.SqrtFcKSI(concrete.Fc);
			// The square-root term is capped at 0.1, and a text detail is added when the cap
			// applies.
			var maxSqrtFcKSI = Math.Min(q, 0.1);
			var lam = ACI2014Spec.Lambda(concrete.Gamma);
			var _211b = lam * maxSqrtFcKSI * bo * d;
			var alF = alphaS();
			// Three formulas, with controlling chosen by SpecCapacityComparer. Example: beta=2
			// gives 2+4/2 = 4, the same as (c). With alphaS 40, d=8 and bo=100, (b) gives 2+3.2 =
			// 5.2.
			return SpecCapacityComparer.Controlling(new SpecCapacity[] {
				new SpecCapacity(phiPunch * (2 + 4 / beta) * _211b, Core.Units.ETUnit.FORCE_UNIT, "11.11.2.1a"),
				new SpecCapacity(phiPunch * (2 + alF * d / bo) * _211b, Core.Units.ETUnit.FORCE_UNIT, "11.11.2.1b"),
				new SpecCapacity(phiPunch * 4 * _211b, Core.Units.ETUnit.FORCE_UNIT, "11.11.2.1c") })
			.WithDetail("ϕ", Core.Units.ETUnit.UNITLESS_UNIT, phiPunch)
			.WithDetail("d", Core.Units.ETUnit.LENGTH_SMALL_UNIT, d)
			.WithDetail("β", Core.Units.ETUnit.UNITLESS_UNIT, beta)
			.WithDetail("αs (" + EnumHelpers.GetNiceName(location) + ")", Core.Units.ETUnit.UNITLESS_UNIT, alF)
			.MapIf(!DoubleUtility.Equals(lam, 1), sc => sc
			.WithDetail("λ", Core.Units.ETUnit.UNITLESS_UNIT, lam))
			.MapIf(q > 0.1, sc => sc.WithDetail(new TextDetail("Concrete compressive stress limited by section 11.1.2")));


			double alphaS()
			{
				switch (location)
				{
					case PunchingLocation.Interior:
						return 40;
					case PunchingLocation.Edge:
						return 30;
					case PunchingLocation.Corner:
						return 20;
					default:
						throw new Core.Utility.IXRARIXException("Added a new PunchingLocation in AlphaS?");
				}

			}
		}

		/// <summary>
		/// Computes Vc max for inner or outer Vc calculations.
		/// </summary>
		SpecCapacity PhiVcMax(TwoWayShearSlab slab, bool headedStud, double phiPunch, double bo, bool inner)
		{
			var lam = ACI2014Spec.Lambda(slab.Concrete.Gamma);
			// The factor 3 applies only to headed studs on the inner section; every other case
			// uses 2 and 11.11.3.1.
			return new SpecCapacity(phiPunch * (headedStud && inner ? 3 : 2) * lam * ConcreteUtility.SqrtFcKSI(slab.Concrete.Fc) * bo * slab.d, Core.Units.ETUnit.FORCE_UNIT, (headedStud && inner ? "11.11.5.1" : "11.11.3.1"))
			.WithDetail("ϕ", Core.Units.ETUnit.UNITLESS_UNIT, phiPunch)
			.WithDetail("d", Core.Units.ETUnit.LENGTH_SMALL_UNIT, slab.d)
			.MapIf(!DoubleUtility.Equals(lam, 1), sc => sc.WithDetail("λ", Core.Units.ETUnit.UNITLESS_UNIT, lam));
		}

		/// <summary>
		/// Computes Vs per 11.11.3.1 / 11.11.5.1
		/// </summary>
		SpecCapacity PhiVsPunching(double phiPunch, IXRARIX.Data.Materials.Concrete conc, PunchingReinforcement reinf, double bo, double d)
		{
			// Av/s for the punching reinforcement, which scales the steel shear strength.
			var ratioAvS = reinf.Av / reinf.Spacing;
			if (reinf.AreHeadedStuds)
			{
				// The stud lower bound converts fc and Fyt to psi before forming the ratio. Av/s
				// below this bound returns an error capacity.
				var lowerBound = 2 * Math.Sqrt(conc.Fc * 1000) * bo / (reinf.Fyt * 1000);
				if (ratioAvS < lowerBound)
					return new SpecCapacity("The ratio of shear reinforcement area to spacing exceeds code limits.", Core.Units.ETUnit.FORCE_UNIT, "11.11.5.1")
					.WithDetail("Av/s (actual)", Core.Units.ETUnit.LENGTH_SMALL_UNIT, ratioAvS)
					.WithDetail("Av/s (limit)", Core.Units.ETUnit.LENGTH_SMALL_UNIT, lowerBound);
			}
			return new SpecCapacity(phiPunch * ratioAvS * reinf.Fyt * d, Core.Units.ETUnit.FORCE_UNIT, reinf.AreHeadedStuds ? "11.11.5.1" : "11.11.3.1")
			.WithDetail("ϕ", Core.Units.ETUnit.UNITLESS_UNIT, phiPunch)
			.WithDetail("Av/s", Core.Units.ETUnit.LENGTH_SMALL_UNIT, ratioAvS)
			.WithDetail("d", Core.Units.ETUnit.LENGTH_SMALL_UNIT, d);
		}

		/// <summary>
		/// Checks 11.11.3.3 and 11.11.5.2 detailing requirements.
		/// </summary>
		SpecCapacity VsDetailing(TwoWayShearInput input, TwoWayShearSlab slab, double phiPunch, double Vu)
		{
			// As written, any Fyt above 60 returns this error. Only the reference text depends on
			// whether studs are used.
			if ((input.Reinforcement.Fyt > 72 && input.Reinforcement.AreHeadedStuds) || input.Reinforcement.Fyt > 60)
				return new SpecCapacity("The specified yield stress of the shear reinforcement exceeds the allowable limit.", Core.Units.ETUnit.FORCE_UNIT, input.Reinforcement.AreHeadedStuds ? "ACI 421.1R-99 Section 5.5" : "11.4.2");
			if (!input.Reinforcement.AreHeadedStuds)
				return VsDetailingStirrups(input, slab);
			return VsDetailingShearStuds(input, slab, phiPunch, Vu);
		}

		static SpecCapacity VsDetailingStirrups(TwoWayShearInput input, TwoWayShearSlab slab)
		{
			// The checks run in order: d below 6, spacing over 12, then spacing over d/2. The
			// first failure is returned, and null means all passed.
			if (slab.d < 6)
				return new SpecCapacity($"Stirrup reinforcement is not permitted when d < {Core.Units.Unit.show(Core.Units.ETUnit.LENGTH_SMALL_UNIT, 6)}.", Core.Units.ETUnit.FORCE_UNIT, "11.11.3");
			if (input.Reinforcement.Spacing > 12)
				return new SpecCapacity($"The spacing between stirrups ({Core.Units.Unit.ShowWithUnit(input.Reinforcement.Spacing, Core.Units.ETUnit.LENGTH_SMALL_UNIT)}) exceeds the max allowed distance of {Core.Units.Unit.show(Core.Units.ETUnit.LENGTH_SMALL_UNIT, 12)}", Core.Units.ETUnit.FORCE_UNIT, "11.11.3.3");
			if (input.Reinforcement.Spacing > 0.5 * slab.d)
				return new SpecCapacity($"The spacing between stirrups ({Core.Units.Unit.ShowWithUnit(input.Reinforcement.Spacing, Core.Units.ETUnit.LENGTH_SMALL_UNIT)}) exceeds the max allowed distance of d/2 = {Core.Units.Unit.ShowWithUnit(0.5 * slab.d, Core.Units.ETUnit.LENGTH_SMALL_UNIT)}", Core.Units.ETUnit.FORCE_UNIT, "11.11.3.3");
			return null;
		}

		SpecCapacity VsDetailingShearStuds(TwoWayShearInput input, TwoWayShearSlab slab, double phiPunch, double Vu)
		{
			// Comparing Vu against phi*6*sqrt(fc)*bo*d chooses the stud spacing limit. Example:
			// d=8 gives 4 above it and 6 otherwise.
			var vc = phiPunch * 6 * ConcreteUtility.SqrtFcKSI(slab.Concrete.Fc) * input.bo * slab.d;
			var (max, text) = Vu > vc ? (0.5 * slab.d, "d/2") : (0.75 * slab.d, "3d/4");
			if (input.Reinforcement.Spacing > max)
				return new SpecCapacity($"The spacing between studs ({Core.Units.Unit.ShowWithUnit(input.Reinforcement.Spacing, Core.Units.ETUnit.LENGTH_SMALL_UNIT)}) exceeds the max allowed distance of {text} = {Core.Units.Unit.ShowWithUnit(max, Core.Units.ETUnit.LENGTH_SMALL_UNIT)}", Core.Units.ETUnit.FORCE_UNIT, "11.11.5.2");
			return null;
		}

		static EnvironmentalExposure GetExposure(ConcreteSlabParameters parameters, bool isTop)
		{
			// Top and bottom faces have separate exposures, so each face gets its own stress limit
			// and minimum steel path.
			if (isTop)
				return parameters.EnviroParameters.TopExposure;
			return parameters.EnviroParameters.BottomExposure;
		}
	}
}
