/*
 * Runs CSA A23.3-14 design checks for reinforced concrete beams and columns: flexure, minimum
 * steel, crack control, shear, torsion, column axial capacity, column reinforcement limits and
 * slenderness. Values are held in kips, inches and ksi. Metric-based code equations convert to MPa
 * and mm through MetricUtility and convert back afterwards. The class is one stateless singleton.
 * Public checks build on shared private helpers in a chain: effective depth feeds shear depth,
 * shear depth and forces feed mid-depth strain, and that strain sets both β and θ for concrete
 * shear, stirrup shear, torsion and longitudinal-steel demand. Rectangular-pattern columns are
 * turned into equivalent beam sections so that they reuse the beam shear path.
 */
using IXRARIX.Core.Utility;
using System;
using IXRARIX.Data.Shapes;
using IXRARIX.Data.Shapes.Parametric;
using IXRARIX.Core.Engineering.Results;
using IXRARIX.Core.Units;
using System.Collections.Generic;
using IXRARIX.Design.Members.Concrete;
using IXRARIX.Design.Members.Concrete.Column;
using System.Linq;
using IXRARIX.Design.Results;
using IXRARIX.Core.Properties;
using IXRARIX.Core.Units.Support;
using static System.Math;

namespace IXRARIX.Design.Members.Concrete {
	/// <summary>
	/// Implements the majority of the Code checks for concrete members.
	/// An effort has been made to align this document with the CSA A23.3-14 Code sections.
	/// </summary>
	public sealed class CSA2014Spec : IConcreteSpec {
		/// <summary>
		/// Lazy&lt;T&gt; in its default thread-safe mode builds the single instance on first access
		/// of Instance, so the private constructor runs at most once.
		/// </summary>
		private static readonly Lazy<CSA2014Spec> lazy = new Lazy<CSA2014Spec>(() => new CSA2014Spec());
		public const string SpecificationName = "CSA A23.3-14";

		/// <summary>
		/// 5.2
		/// The maximum usable compression strain at the extreme concrete fiber. 
		/// </summary>
		public double ConcreteStrainLimit => concreteStrainLimit;
		/// <summary>
		/// Assigned only in the constructor. It is the extreme-fibre compression strain used in
		/// every strain-compatibility step: flexural neutral axis depth, the c/d limit and the
		/// compression anchor of the interaction diagram.
		/// </summary>
		private readonly double concreteStrainLimit;

		/// <summary>
		/// 8.4.2 phi_c Concrete
		/// </summary>
		public const double PhiConcrete = 0.65;
		
		/// <summary>
		/// 8.4.3 phi_s Reinforcing bars
		/// </summary>
		public const double PhiReinforcement = 0.85;

		/// <summary>
		/// Section 5.1.2 specifies the modulus of elasticity for reinforcing bars to be 200,000 MPa.  200,000 MPa = 29,007.54756 ksi
		/// </summary>
		public const double Es = 29007.54756;

		/// <summary>
		/// The constructor is private, so Instance is the only way to reach the class. All other
		/// state is constant, so calls on the shared instance do not interfere with each other.
		/// </summary>
		private CSA2014Spec() {
			concreteStrainLimit = 0.0035;
		}

		public static CSA2014Spec Instance => lazy.Value;

		/// <summary>
		/// 10.5  Nominal flexural strength
		/// </summary>
		public SpecCapacity PhiMn(ConcreteBeamSection section, bool isPositive) {
			// The order of checks matters. Zero steel on the tension face gives an error result
			// before the fit check runs, and bars that do not fit give an error result before any
			// strain is computed.
			Debugging.AssertObject(section, "section sent to PhiMn");

			// A positive moment puts tension at the bottom, so the bottom bars resist it. A
			// negative moment uses the top bars.
			var areaOfSteel = isPositive ? section.BottomBarArea : section.TopBarArea;
			if(DoubleUtility.IsZero(areaOfSteel)) return new SpecCapacity("Section is missing required bending reinforcement.", ETUnit.MOMENT_UNIT, "Clause 10");

			if(!ConcreteBeamFitGuide.RebarFitsInBeam(section, isPositive, MinimumParallelBarSpacing, MinimumLayerSpacing, 2)) return new SpecCapacity("Reinforcement doesn't fit in cross-section", ETUnit.MOMENT_UNIT, "Clause 7");

			return PhiMn(section, areaOfSteel, isPositive);
		}

		/// <summary>
		/// AsRequired and AsMax also call this overload with trial steel areas, so it must not
		/// depend on the bars actually placed. It finds the steel strain at failure, places the
		/// neutral axis by similar strain triangles, takes the stress-block depth a = β1·c, and
		/// multiplies the steel tension by the lever arm.
		/// </summary>
		private SpecCapacity PhiMn(ConcreteBeamSection section, double areaOfSteel, bool isPositive) {
			var Fy = DesignFy(section.Fy);
			var flexuralSteelStrain = FlexuralSteelStrain(section, areaOfSteel, isPositive);
			// A null strain means no equilibrium state passed the c/d ductility test. The result
			// then carries an error instead of a capacity.
			if(flexuralSteelStrain == null) return new SpecCapacity("Reinforcement strain is less than yield.", ETUnit.MOMENT_UNIT, "10.5.2");

			var d = CalcD(section, isPositive);
			// Strain compatibility: c = d·εcu/(εs + εcu). For example, with d = 500 mm, εs = 0.01
			// and εcu = 0.0035, c = 500·0.0035/0.0135 ≈ 129.6 mm.
			var c = d * ConcreteStrainLimit / (flexuralSteelStrain.Value + ConcreteStrainLimit);
			var a = Beta1(section.Concrete.Fc) * c;
			// The second tuple value from the compression-area helper is subtracted from d to give
			// the lever arm. The steel tension φs·As·Fy times that arm is the factored moment.
			var area = ConcreteUtility.CompressionArea(section, a, isPositive);
			// MapIf adds the Fy detail only when DesignFy capped the yield strength, so the report
			// shows that the reduced value was used.
			return new SpecCapacity(PhiReinforcement * areaOfSteel * Fy.Item1 * (d - area.Item2), ETUnit.MOMENT_UNIT, "10.1", MoreLinq.Enumerate<Detail>(
				new PhysicalDetail("ϕs", ETUnit.UNITLESS_UNIT, PhiReinforcement),
				new PhysicalDetail("d", ETUnit.LENGTH_SMALL_UNIT, d),
				new PhysicalDetail("beff", ETUnit.LENGTH_SMALL_UNIT, section.EffectiveWidth),
				new TextDetail("Tension at: " + (isPositive ? "Bottom" : "Top")),
				new TextDetail("Bar Set: " + (isPositive ? section.BottomBarText : section.TopBarText)),
				new PhysicalDetail("As Prov.", ETUnit.AREA_SMALL_UNIT, areaOfSteel))).MapIf(Fy.Item2, v => v.WithDetail("Fy", ETUnit.STRESS_UNIT, Fy.Item1));
		}

		/// <summary>
		/// 10.1.7.2
		/// </summary>
		public static double Alpha1(double fc) {
			// The factor falls linearly with f'c in MPa and has a floor of 0.67. At 30 MPa it is
			// 0.85 − 0.045 = 0.805. The floor is reached at 120 MPa.
			return Max(0.85 - 0.0015 * MetricUtility.ToMPa(fc), 0.67);
		}

		/// <summary>
		/// 10.1.7.3
		/// </summary>
		public static double Beta1(double fc) {
			// The factor falls linearly with f'c in MPa and has a floor of 0.67. At 30 MPa it is
			// 0.97 − 0.075 = 0.895. The floor is reached at 120 MPa, the same point where Alpha1
			// reaches its floor.
			return Max(0.97 - 0.0025 * MetricUtility.ToMPa(fc), 0.67);
		}

		/// <summary>
		/// The solver receives the steel tension force φs·As·Fy, β1, εcu, the concrete stress-block
		/// factor α1·φc, and a predicate that accepts a trial strain. A null result means no strain
		/// was accepted. PhiMn reports that as strain below yield, and AsMax turns it into −1.
		/// </summary>
		private double? FlexuralSteelStrain(ConcreteBeamSection section, double aSteel, bool isPositive) {
			var Fy = DesignFy(section.Fy);
			return ConcreteUtility.FlexuralSteelStrain(section, isPositive, CalcD(section, isPositive), aSteel, PhiReinforcement * aSteel * Fy.Item1, Beta1(section.Concrete.Fc), ConcreteStrainLimit, Alpha1(section.Concrete.Fc) * PhiConcrete, es => {
				var ratio = CDRatio(es, Fy.Item1);
				var steelCompressionStrainMagnitude = ratio.Item1;
				var strainLimit = ratio.Item2;
				// The predicate accepts a strain when the neutral axis ratio c/d does not exceed
				// 700/(700 + fy). The 1.0001 factor allows a 0.01% tolerance so that a ratio
				// sitting exactly on the limit is not rejected by rounding.
				return steelCompressionStrainMagnitude <= strainLimit * 1.0001;
			});
		}

		/// <summary>
		/// Returns the pair (c/d for the given steel strain, the c/d limit). For example, εs =
		/// 0.005 gives 0.0035/0.0085 ≈ 0.412, and fy = 400 MPa gives 700/1100 ≈ 0.636, so this
		/// strain passes the predicate.
		/// </summary>
		public (double, double) CDRatio(double steelStrain, double steelFy) {
			return (ConcreteStrainLimit / (steelStrain + ConcreteStrainLimit), 700.0 / (700.0 + MetricUtility.ToMPa(steelFy)));
		}

		public double? AsRequired(ConcreteBeamSection section, double mu) {
			// The sign of mu picks the tension face (zero counts as positive). The search is
			// bounded above by AsMax for that face and tests trial areas through the private
			// PhiMn. It returns null when no area inside that bound is found.
			return ConcreteUtility.AsRequired(steel => PhiMn(section, steel, mu >= 0).Capacity, AsMax(section, mu >= 0), mu, false);
		}

		/// <summary>
		/// The callback returns the margin of steel strain over the yield strain Fy/Es, so a
		/// positive value means the steel yields. It returns −1 when no strain was found, which
		/// makes that trial area count as over-reinforced. The second callback gives the flexural
		/// capacity for each trial area.
		/// </summary>
		public double AsMax(ConcreteBeamSection section, bool isPositive) {
			var Fy = DesignFy(section.Fy);
			return ConcreteUtility.CalcAsMax(steel => {
				var fs = FlexuralSteelStrain(section, steel, isPositive);
				var esy = Fy.Item1 / Es;
				return fs == null ? -1 : fs.Value - esy;
			}, areaOfSteel => PhiMn(section, areaOfSteel, isPositive).Capacity);
		}

		/// <summary>
		/// 10.5.1
		/// </summary>
		public CheckUnity CheckAsMin(ConcreteBeamSection section, double mu) {
			// The crack-control and skin-reinforcement checks return null when they do not apply.
			// The worst result of the three checks is reported.
			return CheckUnityComparer.Worst(CheckAsMinArea(section, mu), CheckCrackControl(section, mu), CheckSkinReinforcement(section, mu));
		}

		/// <summary>
		/// The tension width is the web width for rectangles and for positive moment. For negative
		/// moment on a flanged section, the flange is in tension, so the width grows to 2.5·bw for
		/// tees or 1.5·bw for spandrels, capped at the effective slab width.
		/// </summary>
		private CheckUnity CheckAsMinArea(ConcreteBeamSection section, double mu) {
			double bTension;
			if(section.Type == ConcreteBeamType.Rectangle || mu >= 0) bTension = section.Width;
			else bTension = Min(section.Type == ConcreteBeamType.Tee ? 2.5 * section.Width : 1.5 * section.Width, section.EffectiveWidth);

			var Fy = DesignFy(section.Fy);
			// The f'c and Fy terms form a unitless ratio in MPa, multiplied by bt·h in square
			// inches. For example, f'c = 30 MPa and Fy = 400 MPa give 0.2·5.477/400 ≈ 0.00274 of
			// bt·h.
			var sPaperCap = 0.2 * Sqrt(FcMPa(section.Concrete)) / MetricUtility.ToMPa(Fy.Item1) * bTension * section.Height;
			var paperCapReference = "10.5.1.2";
			CheckUnity addDetails(CheckUnity cu) => cu.WithDetail("Fy", Fy.Item1, ETUnit.STRESS_UNIT);

			// 10.5.1.3: the minimum need not exceed one third more than the area required by analysis.
			var mReq = DoubleUtility.IsZero(mu) ? null : AsRequired(section, mu);
			// The reduced minimum is only considered when a required area exists, which means a
			// nonzero moment and a successful search. The minimum drops to 4/3 of that area only
			// when this is smaller. For example, a paper minimum of 3.0 in² with 1.5 in² required
			// becomes 2.0 in².
			if(mReq != null && mReq.Value < sPaperCap && sPaperCap > 4.0 / 3.0 * mReq.Value) {
				sPaperCap = 4.0 / 3.0 * mReq.Value;
				paperCapReference = "10.5.1.3";
			}

			// 10.5.3.1  Flanges in tension
			var shortflangeS = 0.004 * (section.EffectiveWidth - section.Width) * section.SlabThickness;

			if(section.Type != ConcreteBeamType.Rectangle) {
				// Flange tension only happens under negative moment on a flanged section. In that
				// case the overhang requirement replaces the minimum, and the reference changes,
				// only when it is larger.
				if(mu < 0 && sPaperCap < shortflangeS) {
					sPaperCap = shortflangeS;
					paperCapReference = "10.5.3.1";
				}
			}


			// The required area comes first and the provided area second. The provided bars are
			// taken from the face that TensionOnBottom picks for this moment.
			return new CheckUnity(sPaperCap, ConcreteBeamFitGuide.TensionOnBottom(section, mu) ? section.BottomBarArea : section.TopBarArea, ETUnit.AREA_SMALL_UNIT, paperCapReference)
				.WithDetail("Mf", mu, ETUnit.MOMENT_UNIT)
				.WithDetail("d", CalcD(section, mu), ETUnit.LENGTH_SMALL_UNIT)
				.WithDetail("bt", bTension, ETUnit.LENGTH_SMALL_UNIT)
				.WithDetail(new TextDetail("Tension at: " + (mu >= 0 ? "Bottom" : "Top")))
				.WithDetail(new TextDetail("Bar Set: " + (mu >= 0 ? section.BottomBarText : section.TopBarText)))
				.MapIf(Fy.Item2, addDetails);
		}

		/// <summary>
		/// Returns null when the z crack-control factor is within its limit, so the check only
		/// shows up when the limit is exceeded or z cannot be computed. The steel stress is taken
		/// as 0.6·Fy, and dc is measured to the centre of the largest tension bar. The cover used
		/// in dc is capped at 50 mm.
		/// </summary>
		private static CheckUnity CheckCrackControl(ConcreteBeamSection section, double mu) {
			var bottom = ConcreteBeamFitGuide.TensionOnBottom(section, mu);
			var largestTensionBar = bottom ? section.MaxBottomBar : section.MaxTopBar;

			var cover = Math.Min(MetricUtility.ToInches(50), bottom ? section.Cover.Bottom : section.Cover.Top);
			var stirrup = section.HasStirrupsAnywhere ? section.Stirrup.Diameter : 0;
			var Fy = DesignFy(section.Fy);

			//10.6.1
			var fs = 0.6 * Fy.Item1;
			// For example, 40 mm cover, a 10 mm stirrup and a 25 mm bar give dc = 40 + 10 + 12.5 =
			// 62.5 mm. A 60 mm cover would still count only as 50 mm.
			var dc = cover + stirrup + 0.5 * Rebar.RebarDiameter(largestTensionBar);
			double? A = null;
			var rows = ConcreteBeamFitGuide.RowsRequiredForBars(section, bottom, MinimumParallelBarSpacing, out _);
			// When the bars cannot be arranged in rows, A stays null, z stays null, and execution
			// falls through to the failing result, because the early return needs a non-null z.
			if(rows != null) {
				var abar = Rebar.RebarArea(largestTensionBar);
				var areaOfSteel = ConcreteBeamFitGuide.BarArea(section, mu, true);
				var flangeInTension = !bottom && section.Type != ConcreteBeamType.Rectangle;
				var B_area = flangeInTension ? section.EffectiveWidth : section.Width;
				var edgeOfMember = flangeInTension ? 0.5 * section.SlabThickness : cover + stirrup + 0.5 * ConcreteBeamFitGuide.BarSpace(section, bottom, MinimumLayerSpacing, rows.Value);
				// The effective tension area is the concrete depth of 2·(centroid distance) times
				// the width, shared among the tension bars. The bar count is approximated as total
				// area divided by the largest bar's area. When the flange is in tension, the
				// centroid distance is taken as half the slab thickness across the effective
				// width.
				A = 2 * edgeOfMember * B_area / (areaOfSteel / abar);
			}
			// z = fs·∛(dc·A). It is compared with 30000 N/mm converted to kip/in.
			var z = A == null ? (double?)null : fs * Math.Pow(dc * A.Value, 1 / 3.0);

			// Return unity for lengths only when crack control applies.  I.E. limits exceeded by Section 10.6.1
			if(z != null && z <= MetricUtility.ToKipPerInch(30000)) return null;

			Func<CheckUnity, CheckUnity> addDetails = (ck) => ck.WithDetail("Fy", Fy.Item1, ETUnit.STRESS_UNIT);
			Func<CheckUnity, CheckUnity> addZ = (ck) => ck.WithDetail("z", z.Value, ETUnit.LINEAR_FORCE_UNIT);
			Func<CheckUnity, CheckUnity> addA = (ck) => ck.WithDetail("A", A.Value, ETUnit.AREA_SMALL_UNIT);
			return new CheckUnity(1, ETUnit.AREA_SMALL_UNIT, "10.6.1", "Crack control limits have been exceeded")
				.WithDetail("fs", fs, ETUnit.STRESS_UNIT)
				.WithDetail("dc", dc, ETUnit.LENGTH_SMALL_UNIT)
				.MapIf(Fy.Item2, addDetails)
				.MapIf(z != null, addZ).MapIf(A != null, addA);
		}

		/// <summary>
		/// Applies only to members deeper than 750 mm. It returns a failing unity when there are no
		/// side bars or when their area is below 0.008·Acs, and returns null otherwise.
		/// </summary>
		private CheckUnity CheckSkinReinforcement(ConcreteBeamSection section, double mu) {
			// 10.6.2
			if(section.Height <= MetricUtility.ToInches(750.0)) return null;
			// The skin zone is half the height minus twice the cover-to-centroid distance h − d.
			// For example, h = 900 mm and d = 830 mm give 450 − 140 = 310 mm.
			var hskin = 0.5 * section.Height - (2 * (section.Height - CalcD(section, mu)));
			// The skin width is twice the distance to the side bars, limited to half the web
			// width.
			var bslab = Math.Min(2 * ConcreteBeamFitGuide.DistanceToSideBars(section), section.Width / 2);
			var Acs = hskin * bslab;
			var required = 0.008 * Acs;
			if(section.SideBars.Count <= 0 || section.SideBars.Area < required) return new CheckUnity(required, ETUnit.AREA_SMALL_UNIT, "10.6.2", "Skin reinforcement must be provided for members with an overall depth exceeding " + Unit.ShowWithUnit(MetricUtility.ToInches(750.0), ETUnit.LENGTH_SMALL_UNIT))
					.WithDetail("ρsk", 0.008, ETUnit.UNITLESS_UNIT)
					.WithDetail("Acs", Acs * 2, ETUnit.AREA_SMALL_UNIT);
			return null;
		}

		/// <summary>
		/// Concrete and stirrup shear are computed separately, and an error from either one is
		/// returned at once. The longitudinal-steel limits for both faces are computed with zero
		/// torsion. They are then combined with the lesser of the stirrup-based and crushing-based
		/// capacities, and the controlling value is chosen.
		/// </summary>
		public SpecCapacity PhiVn(ConcreteBeamSection section, double vu, double mu, double fx, double tu, bool highSeismic) {
			var bw = EffectiveWebWidth(section, mu);

			var dv = ShearD(section, ConcreteBeamFitGuide.TensionOnBottom(section, mu)); // effective shear depth
			var Vc = this.Vc(section, vu, mu, fx, tu);
			if(Vc.Error != null) return Vc;
			var Vs = this.Vs(section, vu, mu, fx, tu);
			if(Vs.Error != null) return Vs;

			// longitudinalLimits
			var Vlongitudinals = from tensionSide in new[] { true, false } select LongitudinalReinfLimit(section, vu, mu, fx, 0, tensionSide, ETUnit.FORCE_UNIT);
			return ShearCapacity(section.Concrete, fx, Vc, Vs, Vlongitudinals, bw, dv, section.StirrupText);
		}
		/// <summary>
		/// Both beams and round columns pass through here, so the combination rule is shared. The
		/// smaller of the stirrup-based and crushing-based capacities is appended to the
		/// longitudinal limits, and SpecCapacityComparer picks the controlling entry.
		/// </summary>
		private static SpecCapacity ShearCapacity(IXRARIX.Data.Materials.Concrete concrete, double Fx, SpecCapacity Vc, SpecCapacity Vs, IEnumerable<SpecCapacity> longitudinalLimits, double bw, double dv, string transverseText) {
			var Vn1 = ShearCapacity(Fx, Vc, Vs, bw, dv, transverseText);
			var Vn2 = ShearCapacityLimit(concrete, bw, dv);
			return SpecCapacityComparer.Controlling(
				longitudinalLimits.Append(MoreLinq.MinBy(new[] { Vn1, Vn2 }, v => v.Capacity)).ToArray());
		}
		private static SpecCapacity ShearCapacity(double Fx, SpecCapacity Vc, SpecCapacity Vs, double bw, double dv, string transverseText) {
			// Vc and Vs are unfactored, as the detail labels Vc/ϕc and Vs/ϕs show, so each gets
			// its own resistance factor here.
			var vX = new SpecCapacity(PhiConcrete * Vc.Capacity + PhiReinforcement * Vs.Capacity, ETUnit.FORCE_UNIT, "11.3.3 (11.4)")
				.WithDetail("ϕc", ETUnit.UNITLESS_UNIT, PhiConcrete)
				.WithDetail("ϕs", ETUnit.UNITLESS_UNIT, PhiReinforcement)
				.WithDetail("Vc/ϕc (" + Vc.Reference + ")", Vc)
				.WithDetail("Vs/ϕs (" + Vs.Reference + ")", Vs)
				.WithDetail("Fx", ETUnit.FORCE_UNIT, Fx)
				.WithDetail("bw", ETUnit.LENGTH_SMALL_UNIT, bw)
				.WithDetail("dv", ETUnit.LENGTH_SMALL_UNIT, dv)
				.WithDetail(new TextDetail("Stirrups: " + transverseText));
			return vX;
		}
		private static SpecCapacity ShearCapacityLimit(IXRARIX.Data.Materials.Concrete concrete, double bw, double dv) {
			// Capacity is limited per Eqn 11.5
			return new SpecCapacity(Eqn11_5(concrete, bw, dv), ETUnit.FORCE_UNIT, "11.3.3 (11.5)")
				.WithDetail("ϕc", ETUnit.UNITLESS_UNIT, PhiConcrete)
				.WithDetail("bw", ETUnit.LENGTH_SMALL_UNIT, bw)
				.WithDetail("dv", ETUnit.LENGTH_SMALL_UNIT, dv);
		}
		/// <summary>
		/// The effective shear depth and web width are converted to mm so that λ·β·√f'c·bw·dv comes
		/// out in newtons, which ToKips then converts. The mid-depth strain drives β, and the crack
		/// spacing depends on whether stirrups are present.
		/// </summary>
		private SpecCapacity Vc(ConcreteBeamSection section, double vu, double mu, double fx, double tu) {
			var lambda = Lambda(section.Concrete);

			var dvMM = MetricUtility.ToMM(ShearD(section, ConcreteBeamFitGuide.TensionOnBottom(section, mu)));
			var bwMM = MetricUtility.ToMM(EffectiveWebWidth(section, mu));

			var ex = StrainAtMidDepth(section, vu, mu, fx, tu);
			var sze = Sze(dvMM, section.HasStirrups);
			// β has a floor of 0.05. For example, εx = 0.001 with sze = 300 gives
			// 0.40/2.5·1300/1300 = 0.16.
			var beta = Max(BetaShear_Eqn11_11(ex, sze), 0.05);
			// √f'c is capped at 8 MPa, so concrete stronger than 64 MPa adds no concrete shear
			// strength.
			var sqfc = Min(Sqrt(FcMPa(section.Concrete)), 8);
			var Vc = new SpecCapacity(MetricUtility.ToKips(lambda * beta * sqfc * bwMM * dvMM), ETUnit.FORCE_UNIT, "11.3.4").WithDetail("β", ETUnit.UNITLESS_UNIT, beta);
			return Vc;
		}
		private SpecCapacity Vs(ConcreteBeamSection section, double vu, double mu, double fx, double tu) {
			// Without stirrups the stirrup contribution is zero and no error is raised. Because
			// StirrupSpacing is nullable, the formula below relies on HasStirrups meaning the
			// spacing has a value.
			if(!section.HasStirrups) return new SpecCapacity(0, ETUnit.FORCE_UNIT, "11.3.5");

			var Fyt = DesignFy(section.Stirrup.Fy);
			var dv = ShearD(section, ConcreteBeamFitGuide.TensionOnBottom(section, mu));
			var ex = StrainAtMidDepth(section, vu, mu, fx, tu);
			var theta = ThetaShear_Eqn11_12(ex);
			// Vs = Av·Fyt·dv·cotθ/s. θ comes from the same mid-depth strain used for Vc, so both
			// terms agree on the strain state.
			var vs = new SpecCapacity(section.Stirrup.Av * Fyt.Item1 * dv / (section.StirrupSpacing.Value * Math.Tan(theta)), ETUnit.FORCE_UNIT, "11.3.5.1")
				.WithDetail("Av", ETUnit.AREA_SMALL_UNIT, section.Stirrup.Av)
				.WithDetail("s", ETUnit.LENGTH_SMALL_UNIT, section.StirrupSpacing.Value)
				.WithDetail("θ", ETUnit.ANGLE_UNIT, theta);
			return vs.MapIf(Fyt.Item2, v => v.WithDetail("Fyt", ETUnit.STRESS_UNIT, Fyt.Item1));
		}
		/// <summary>
		/// Gathers the steel on the chosen face, including the counted side bars, and the force
		/// that face must carry. The static overload then compares the two.
		/// </summary>
		private SpecCapacity LongitudinalReinfLimit(ConcreteBeamSection section, double vu, double mu, double fx, double tu, bool tensionSide, ETUnit specCapacityUnit) {
			var aSteel = LongitudinalAsTorC(section, mu, tensionSide);
			var Vlongitudinals = LongitudinalReinforcementLimit(section, vu, mu, fx, tu, tensionSide);
			return LongitudinalReinfLimit(aSteel, section.Fy, Vlongitudinals, tensionSide, specCapacityUnit);
		}
		/// <summary>
		/// A column has no distinct faces, so half of the total longitudinal steel is assigned to
		/// each side, and the shear depth comes from 0.8 of the diameter. Torsion is treated as
		/// zero, and the stirrup capacity passed in enters the shear term.
		/// </summary>
		private static SpecCapacity LongitudinalReinfLimit(ConcreteColumnShape section, ConcreteColumnCheckProcess.ShearForceSet shearSet, SpecCapacity transverseCapacity, bool tensionSide, ETUnit specCapacityUnit) {
			var aSteel = 0.5 * section.Reinforcement.LongitudinalAs();
			var dv = RoundShearDepth(section.Depth);
			var compressionCracks = AxialTensionCracksCompressionFace(section.Concrete, section.Depth, shearSet.Mu, shearSet.Fx);
			var ex = StrainAtMidDepth_Eqn11_13(dv, shearSet.Mu, shearSet.Vu, shearSet.Fx, aSteel, compressionCracks);
			var theta = ThetaShear_Eqn11_12(ex);
			var longitudinalReinforcementLimit = Eqn11_14_15(dv, shearSet.Mu, shearSet.Vu, shearSet.Fx, 0, transverseCapacity, 0, theta, tensionSide);
			return LongitudinalReinfLimit(aSteel, section.Fy, longitudinalReinforcementLimit, tensionSide, specCapacityUnit);
		}
		/// <summary>
		/// Compares the required longitudinal force Fl with φs·As·Fy for the face. If the steel
		/// suffices, the result is null. Otherwise it is a zero-capacity result carrying both
		/// forces and Fl's details, so the comparer treats it as controlling.
		/// </summary>
		private static SpecCapacity LongitudinalReinfLimit(double aSteel, double fy, SpecCapacity Fl, bool tensionSide, ETUnit specCapacityUnit) {
			var Fy = DesignFy(fy);
			var Fl_Aslongitudinalprov = PhiReinforcement * aSteel * Fy.Item1;
			var sidePostFix = tensionSide ? "t" : "c";
			if(Fl.Capacity > Fl_Aslongitudinalprov) return new SpecCapacity(0, specCapacityUnit, Fl.Reference).WithDetail("Fl" + sidePostFix, ETUnit.FORCE_UNIT, Fl.Capacity)
				.WithDetail("Fl" + sidePostFix + ":actual", ETUnit.FORCE_UNIT, Fl_Aslongitudinalprov)
				.WithDetails(Fl.Details).MapIf(Fy.Item2, v => v.WithDetail("Fy", ETUnit.STRESS_UNIT, Fy.Item1));
			return null;
		}
		/// <summary>
		/// Torsion is folded into an equivalent shear as √(Vf² + (0.9·ph·Tf/(1.7·Aoh))²) before the
		/// strain equation is applied. The tension-side steel and the axial-cracking flag complete
		/// the inputs.
		/// </summary>
		private double StrainAtMidDepth(ConcreteBeamSection section, double vu, double mu, double fx, double tu) {
			// the longitudinal steel per unit length of beam due to torsional shear flow.
			// Eqn 11-16
			var dv = ShearD(section, ConcreteBeamFitGuide.TensionOnBottom(section, mu));
			var aSteel = LongitudinalAsTorC(section, mu, true);
			var Vu2 = Sqrt(Pow(vu, 2) + Pow(0.9 * ConcreteBeamFitGuide.Ph(section) * tu / (1.7 * ConcreteBeamFitGuide.Aoh(section)), 2));
			var axialTensionCracksCompressionFace = AxialTensionCracksCompressionFace(section, mu, fx);
			var ex = StrainAtMidDepth_Eqn11_13(dv, mu, Vu2, fx, aSteel, axialTensionCracksCompressionFace);
			return ex;
		}
		/// <summary>
		/// The steel on the chosen face is the flexural bar area there plus side bars. An odd
		/// side-bar count drops one bar, so 3 side bars count as 2 bars' area and 4 count as 4.
		/// </summary>
		private static double LongitudinalAsTorC(ConcreteBeamSection section, double mu, bool tensionSide) {
			// 11.3.9 
			// 11.2.7

			var SCa = ConcreteBeamFitGuide.BarArea(section, mu, tensionSide);

			double SPx;
			var areaPerSidebar = Rebar.RebarArea(section.SideBar);
			if(section.SideBars.Count % 2 > 0) SPx = (section.SideBars.Count - 1) * areaPerSidebar;
			else SPx = section.SideBars.Count * areaPerSidebar;
			var aSteel = SCa + SPx;
			return aSteel;
		}

		private static double Eqn11_5(IXRARIX.Data.Materials.Concrete concrete, double bw, double dv) {
			// Eqn 11.5
			var fc = FcMPa(concrete);
			var bwMM = MetricUtility.ToMM(bw);
			var dvMM = MetricUtility.ToMM(dv);
			// This is the crushing limit 0.25·φc·f'c·bw·dv, in N from MPa and mm, converted to
			// kips. It already includes φc, so ShearCapacity does not factor it again.
			return MetricUtility.ToKips(0.25 * PhiConcrete * fc * bwMM * dvMM);
		}

		/// <summary>
		/// The crack spacing is in mm. With stirrups it is fixed at 300. Without stirrups it scales
		/// with dv: for example, dv = 600 mm gives 35·600/15 = 1400.
		/// </summary>
		private static double Sze(double dvSI, bool hasTransverseReinf) {
			if(!hasTransverseReinf) return 35 * dvSI / 15;
			else return 300;
		}
		/// <summary>
		/// β falls as the strain and the crack spacing grow. With 300 mm spacing, the size term
		/// 1300/(1000 + 300) equals 1.
		/// </summary>
		private static double BetaShear_Eqn11_11(double ex, double szeSI) {
			return 0.40 / (1 + 1500 * ex) * (1300.0) / (1000.0 + szeSI);
		}
		private static double ThetaShear_Eqn11_12(double ex) {
			// θ in degrees grows with strain, then is converted to radians for Math.Tan. For
			// example, εx = 0.001 gives 36°, and the clamped maximum εx = 0.003 gives 50°.
			return DoubleUtility.ToRadians(29 + 7000 * ex);
		}
		private static double StrainAtMidDepth_Eqn11_13(double dv, double mu, double vu, double fx, double aSteel, bool axialTensionCracksCompressionFace) {
			var absVu = Abs(vu);

			// The moment term is at least |Vf|·dv, so for small moments the moment contribution
			// never falls below the shear. Positive fx adds strain, which matches the convention
			// elsewhere that positive axial force is tension.
			var recursiveEq = (Max(Abs(mu), absVu * dv) / dv + absVu + 0.5 * fx) / (2 * Es * aSteel);
			// Cracking of the compression face under axial tension doubles the strain. The result
			// is then clamped to the range 0 to 0.003, so compressive axial loads cannot drive it
			// negative.
			var final = Max(Min((axialTensionCracksCompressionFace ? 2 : 1) * recursiveEq, 0.003), 0);
			return final;
		}
		/// <summary>
		/// The tension face must carry Mf/dv + 0.5·Nf + the shear term. The compression face
		/// carries the shear and axial terms minus Mf/dv, floored at 0. The stirrup relief is half
		/// of min(φs·Vs, Vf). For example, Vf = 100 and φs·Vs = 60 give a term of 70 before
		/// combining with torsion and dividing by tanθ.
		/// </summary>
		private static SpecCapacity Eqn11_14_15(double dv, double mu, double vu, double fx, double tu, SpecCapacity Vs, double torsionTerm, double theta, bool tensionSide) {
			var Mf = Abs(mu);
			var flexureTerm = Mf / dv;
			var fxTerm = 0.5 * fx;
			var Vf = Abs(vu);
			var Vf_over2_mincapacity = Min(PhiReinforcement * Vs.Capacity, Vf);
			var shearTerm = Sqrt(Pow(Vf - 0.5 * Vf_over2_mincapacity, 2) + Pow(torsionTerm, 2)) / Math.Tan(theta);
			var W = tensionSide ? new SpecCapacity(flexureTerm + fxTerm + shearTerm, ETUnit.FORCE_UNIT, "11.3.9.2") : new SpecCapacity(Max(fxTerm + shearTerm - flexureTerm, 0), ETUnit.FORCE_UNIT, "11.3.9.3");

			return W.Map(v => v.WithDetail("Mf", ETUnit.MOMENT_UNIT, Mf).WithDetail("Vf", ETUnit.FORCE_UNIT, Vf).WithDetail("Nf", ETUnit.FORCE_UNIT, fx).WithDetail("θ", ETUnit.ANGLE_UNIT, theta))
				.MapIf(DoubleUtility.NotZero(tu), v => v.WithDetail("Tf", ETUnit.MOMENT_UNIT, tu));
		}
		/// <summary>
		/// Finds the gross area and the section modulus of the face in compression, chosen by
		/// moment sign for tee and spandrel shapes. Rectangles use b·h²/6 for both faces. An
		/// unknown beam type throws.
		/// </summary>
		private bool AxialTensionCracksCompressionFace(ConcreteBeamSection section, double mu, double fx) {
			var aGross = ConcreteBeamFitGuide.Agross(section, true);
			double sCompression;
			switch(section.Type) {
			default: throw new ArgumentOutOfRangeException("Type", string.Format(Resources.AddedANewEnumValue, "ConcreteBeamType"));
			case ConcreteBeamType.Tee:
				var t = new TeeShape(section.Height, section.EffectiveWidth, section.SlabThickness, section.Width);
				sCompression = ConcreteBeamFitGuide.TensionOnBottom(section, mu) ? t.SxPlus : t.SxMinus;
				break;
			case ConcreteBeamType.Spandrel:
				var s = new SpandrelShape(section.Height, section.EffectiveWidth, section.Width, section.SlabThickness);
				sCompression = ConcreteBeamFitGuide.TensionOnBottom(section, mu) ? s.SxPlus : s.SxMinus;
				break;
			case ConcreteBeamType.Rectangle: sCompression = section.Width * Pow(section.Height, 2) / 6; break;
			}
			return AxialTensionCracksCompressionFace(section.Concrete, mu, fx, aGross, sCompression);
		}
		/// <summary>
		/// For a round section of the given diameter, A = πD²/4 and S = πD³/32.
		/// </summary>
		private static bool AxialTensionCracksCompressionFace(IXRARIX.Data.Materials.Concrete concrete, double diameter, double mu, double fx) {
			var aGross = Pow(diameter, 2) * PI / 4;
			var sCompression = Pow(diameter, 3) * PI / 32;
			return AxialTensionCracksCompressionFace(concrete, mu, fx, aGross, sCompression);
		}
		/// <summary>
		/// Returns false for any non-positive axial force. Otherwise the stress at the compression
		/// face is fx/A − |M/S|. The result is true when this still exceeds the cracking stress
		/// 0.6·λ·√f'c, converted to ksi.
		/// </summary>
		private static bool AxialTensionCracksCompressionFace(IXRARIX.Data.Materials.Concrete concrete, double mu, double fx, double aGross, double sCompression) {
			if(fx <= 0) return false;
			var fc = FcMPa(concrete);
			var fcr = MetricUtility.ToKSI(0.6 * Lambda(concrete) * Sqrt(fc));

			var absMuOverSComp = Abs(mu / sCompression);
			var sigmaBot = fx / aGross - absMuOverSComp;
			return sigmaBot > fcr;
		}

		/// <summary>
		/// Seismic status is not used here, and torsion is passed as zero.
		/// </summary>
		public SpecCapacity StrengthAvOverS(ConcreteBeamSection section, double vu, double mu, double fx, bool highSeismic) {
			return StrengthAvOverS_Torsion(section, vu, mu, fx, 0);
		}
		/// <summary>
		/// Required Av/s = (Vf − φc·Vc)·tanθ/(φs·Fyt·dv), and it is zero when factored concrete
		/// shear alone covers Vf. Because tanθ, not cotθ, appears here, this is the inverse of the
		/// Vs formula. The result is in length units, area per unit spacing.
		/// </summary>
		private SpecCapacity StrengthAvOverS_Torsion(ConcreteBeamSection section, double vu, double mu, double fx, double tu) {
			//11.3.5.1
			var Vc = PhiConcrete * VcCapacity(section, vu, mu, fx, tu);
			var Vf = Abs(vu);
			var theta = ThetaShear_Eqn11_12(StrainAtMidDepth(section, vu, mu, fx, tu));
			var dv = ShearD(section, ConcreteBeamFitGuide.TensionOnBottom(section, mu));
			var Fyt = DesignFy(section.Stirrup.Fy);
			return new SpecCapacity(Vf > Vc ? (Vf - Vc) * Math.Tan(theta) / (PhiReinforcement * Fyt.Item1 * dv) : 0, ETUnit.LENGTH_SMALL_UNIT, "11.3.5.1 (11.7)")
				.WithDetail("dv", ETUnit.LENGTH_SMALL_UNIT, dv)
				.WithDetail("θ", ETUnit.ANGLE_UNIT, theta)
				.MapIf(Fyt.Item2, v=>v.WithDetail("Fyt", ETUnit.STRESS_UNIT, Fyt.Item1));
		}

		private double VcCapacity(ConcreteBeamSection section, double vu, double mu, double fx, double tu) {
			return Vc(section, vu, mu, fx, tu).Capacity;
		}

		/// <summary>
		/// The prerequisite checks run in a fixed order, and the first one that fails returns a
		/// result carrying tu and a message. Only after the stirrup, bar and cross-section checks
		/// pass are the transverse and longitudinal torsion capacities computed. The threshold
		/// assertion expects callers to have already confirmed that torsion matters.
		/// </summary>
		public CheckUnity PhiTn(ConcreteBeamSection section, double vu, double mu, double fx, double tu, bool highSeismic) {
			Debugging.AssertObject(section, "Concrete Beam Section sent to CheckTorsion cannot be null");
			Debugging.AssertCondition(AboveTorsionThreshold(section, fx, tu), "Do not check torsion if below the threshold limit.");
			if(!section.HasStirrups) return new CheckUnity(tu, ETUnit.MOMENT_UNIT, "11.2.6", "Members subjected to torsion must have closed stirrups along their full length.");
			if(!section.Stirrup.AreClosed) return new CheckUnity(tu, ETUnit.MOMENT_UNIT, "11.2.6", "Members subjected to torsion must have closed stirrups.");
			if(!section.TopBars.Any(bars => bars.Count > 0)) return new CheckUnity(tu, ETUnit.MOMENT_UNIT, "11.2.6", "Members subjected to torsion must have top bars.");
			if(!section.BottomBars.Any(bars => bars.Count > 0)) return new CheckUnity(tu, ETUnit.MOMENT_UNIT, "11.2.6", "Members subjected to torsion must have bottom bars.");
			if(section.SideBars.Count == 0) return new CheckUnity(tu, ETUnit.MOMENT_UNIT, "11.2.6", "Members subjected to torsion must have side bars.");

			// 11.3.10.4 {cross-section limits}
			if(!TorsionCrossSectionOkay(section, vu, mu, tu)) return new CheckUnity(tu, ETUnit.MOMENT_UNIT, "11.3.10.4", "Cross-section dimensions do not meet code limits for torsion.");


			return CheckUnityComparer.Worst(
				PhiTn_Transverse(section, vu, mu, fx, tu),
				PhiTn_Longitudinal(section, vu, mu, fx, tu)
			);
		}

		private bool TorsionCrossSectionOkay(ConcreteBeamSection section, double vu, double mu, double tu) {
			var bw = EffectiveWebWidth(section, mu);
			// Combines shear stress V/(bw·dv) and torsional stress T·ph/(1.7·Aoh²) by square root
			// of the sum of squares. The limit 0.1625·f'c is numerically 0.25·φc·f'c and is taken
			// in the section's own stress units.
			var v2 = Sqrt(Pow(vu / (bw * ShearD(section, ConcreteBeamFitGuide.TensionOnBottom(section, mu))), 2) + Pow((tu * ConcreteBeamFitGuide.Ph(section)) / (1.7 * Pow(ConcreteBeamFitGuide.Aoh(section), 2)), 2));
			var rhsV = 0.1625 * section.Concrete.Fc;
			return v2 <= rhsV;
		}

		/// <summary>
		/// Tr = 1.7·Aoh·φs·(At/s)·Fyt/tanθ. At/s is whatever stirrup steel remains once the shear
		/// demand from StrengthAvOverS_Torsion has been taken out.
		/// </summary>
		private CheckUnity PhiTn_Transverse(ConcreteBeamSection section, double vu, double mu, double fx, double tu) {
			// 11.3.10.3 {at/s}
			var nstirrupsSpacingReqd = TransverseSteelAvailableForTorsion(section, vu, mu, fx, tu);
			var thetac = ThetaShear_Eqn11_12(StrainAtMidDepth(section, vu, mu, fx, tu));
			var Aoh = ConcreteBeamFitGuide.Aoh(section);
			var Fyt = DesignFy(section.Stirrup.Fy);
			return new CheckUnity(tu, 1.7 * Aoh * PhiReinforcement * nstirrupsSpacingReqd * Fyt.Item1 / Math.Tan(thetac), ETUnit.MOMENT_UNIT, "11.3.10.3")
				.WithDetail("ϕs", PhiReinforcement, ETUnit.UNITLESS_UNIT)
				.WithDetail("Vu", vu, ETUnit.FORCE_UNIT)
				.WithDetail("Mu", mu, ETUnit.MOMENT_UNIT)
				.WithDetail("Fx", fx, ETUnit.FORCE_UNIT)
				.WithDetail("Aoh", Aoh, ETUnit.AREA_SMALL_UNIT)
				.WithDetail("Ph", ConcreteBeamFitGuide.Ph(section), ETUnit.LENGTH_SMALL_UNIT)
				.WithDetail("At/s, available", nstirrupsSpacingReqd, ETUnit.LENGTH_SMALL_UNIT)
				.WithDetail("θ", thetac, ETUnit.ANGLE_UNIT)
				.MapIf(Fyt.Item2, cu => cu.WithDetail("Fyt", Fyt.Item1, ETUnit.STRESS_UNIT));
		}

		/// <summary>
		/// Reports the worst of: the longitudinal force limits on both faces including torsion, the
		/// bar layout and spacing rules, and the total longitudinal area rule.
		/// </summary>
		private CheckUnity PhiTn_Longitudinal(ConcreteBeamSection section, double vu, double mu, double fx, double tu) {
			return CheckUnityComparer.Worst(
				// Eqn 11-14, 11-15
				new[] { true, false }.Select(tensionSide => TorsionLongitReinfLimit(section, vu, mu, fx, tu, tensionSide)).Append(
					// Check Spacing Limits per Clause 11.2.7 and Clause 11.3.9
					LongitudinalSpacingLimits(section, tu)).Append(
						// 11-17
						TorsionTotalLongitReinfLimit(section, vu, mu, fx, tu)
				).ToArray());
		}

		private CheckUnity TorsionLongitReinfLimit(ConcreteBeamSection section, double vu, double mu, double fx, double tu, bool tensionSide) {
			// A null limit, meaning the steel suffices, stays null. A failing limit becomes a
			// unity result against tu.
			return LongitudinalReinfLimit(section, vu, mu, fx, tu, tensionSide, ETUnit.MOMENT_UNIT).Map(
				sc => sc != null ? new CheckUnity(tu, 1, sc) : null);
		}

		/// <summary>
		/// The spacing calculation result passes through Map, and the corner, maximum-spacing and
		/// minimum-spacing checks are combined into their worst result.
		/// </summary>
		private static CheckUnity LongitudinalSpacingLimits(ConcreteBeamSection section, double tu) {
			// 11.2.7
			return ConcreteBeamFitGuide.CalculateBarSpacing(section, MinimumParallelBarSpacing, MinimumLayerSpacing).Map(
				spacingOfBars => CheckUnityComparer.Worst(
						CheckOneBarPerCorner(section, tu), CheckMaxSpacingLimit(spacingOfBars, tu), CheckMinSpacingLimit(section, spacingOfBars, tu)));
		}
		private static CheckUnity CheckOneBarPerCorner(ConcreteBeamSection section, double tu) {
			// must be at least one bar in each corner at either the top or bottom.
			if(section.TopBars.Sum(set => set.Count) >= 2 && section.BottomBars.Sum(set => set.Count) >= 2) return null;
			return new CheckUnity(tu, 0, ETUnit.MOMENT_UNIT, "11.2.7").WithDetail("Must have at least one bar in each corner.");
		}
		private static CheckUnity CheckMaxSpacingLimit(IReadOnlyCollection<double?> spacingOfBars, double tu) {
			// Fails when no spacings exist, when any spacing could not be computed (null), or when
			// any spacing exceeds 300 mm.
			if(spacingOfBars.Count != 0 && !spacingOfBars.Any(s => s == null || s > MetricUtility.ToInches(300))) return null;
			return new CheckUnity(tu, 0, ETUnit.MOMENT_UNIT, "11.3.9").WithDetail("Spacing of bars exceeds max spacing requirement");
		}
		private static CheckUnity CheckMinSpacingLimit(ConcreteBeamSection section, IReadOnlyCollection<double?> spacingOfBars, double tu) {
			var maxBarSize = ConcreteBeamFitGuide.GetMaxBarSize(section);
			// The minimum is max(1.4·db, 30 mm) for the largest bar in the section. An empty or
			// null spacing also fails.
			if(spacingOfBars.Count != 0 && !spacingOfBars.Any(s => s == null || s < MinimumParallelBarSpacing(maxBarSize))) return null;
			return new CheckUnity(tu, 0, ETUnit.MOMENT_UNIT, "Annex A Clause 6.6.5.2").WithDetail("Spacing of bars is less than Code minimum.");
		}

		private CheckUnity TorsionTotalLongitReinfLimit(ConcreteBeamSection section, double vu, double mu, double fx, double tu) {
			// Counts top and bottom bar areas and doubles the side-bar area. The requirement is
			// At/s·ph/tan²θ, and the check returns a zero-capacity failure when the provided area
			// is smaller.
			var areaOfSteel = section.TopBarArea + section.BottomBarArea + 2 * section.SideBars.Area;
			var transverseAv = TransverseSteelAvailableForTorsion(section, vu, mu, fx, tu);
			var Ph = ConcreteBeamFitGuide.Ph(section);
			var theta = ThetaShear_Eqn11_12(StrainAtMidDepth(section, vu, mu, fx, tu));
			var LongitudinalLimit = transverseAv * Ph / Pow(Math.Tan(theta), 2);
			if(areaOfSteel >= LongitudinalLimit) return null;
			return new CheckUnity(tu, 0, ETUnit.MOMENT_UNIT, "11.3.9");
		}

		private SpecCapacity LongitudinalReinforcementLimit(ConcreteBeamSection section, double vu, double mu, double fx, double tu, bool tensionSide) {
			var dv = ShearD(section, ConcreteBeamFitGuide.TensionOnBottom(section, mu));
			// The torsion term 0.45·ph·Tf/(1.7·Aoh) enters the shear term of the longitudinal
			// equation by square root of the sum of squares. Vs is computed from the same strain
			// state.
			var nu = 0.45 * ConcreteBeamFitGuide.Ph(section) * tu / (1.7 * ConcreteBeamFitGuide.Aoh(section));
			var ex = StrainAtMidDepth(section, vu, mu, fx, tu);
			var theta = ThetaShear_Eqn11_12(ex);
			var Vs = this.Vs(section, vu, mu, fx, tu);
			return Eqn11_14_15(dv, mu, vu, fx, tu, Vs, nu, theta, tensionSide);
		}

		public bool AboveTorsionThreshold(ConcreteBeamSection section, double fx, double tu) {
			// first find out how big the torsion can be before we need to consider it.
			var acp = MetricUtility.ToMM2(Acp(section));
			var pcp = MetricUtility.ToMM(Pcp(section));
			var lambda = Lambda(section.Concrete);
			var fc = FcMPa(section.Concrete);
			// The cracking torque, from Acp²/pcp·0.38·λ·φc·√f'c in N·mm, is converted to kip-in.
			// Torsion is considered only when |Tf| exceeds a quarter of it.
			var threshold = MetricUtility.ToKipInches((Pow(acp, 2) / pcp) * (0.38 * lambda * PhiConcrete * Sqrt(fc)));
			return Abs(tu) > 0.25 * threshold;
		}

		private static double Acp(ConcreteBeamSection section) {
			// Adds the slab overhang area to the web rectangle. For a rectangle the width equals
			// bw, so the overhang term is zero.
			return section.Height * section.Width + section.SlabThickness * (CalcAcpAndPcpWidth(section) - section.Width);
		}

		private static double Pcp(ConcreteBeamSection section) {
			return 2 * (section.Height + CalcAcpAndPcpWidth(section));
		}

		/// <summary>
		/// Tee flanges extend each side by up to the web stem depth (h − hf) or 4·hf. Spandrels
		/// extend one side only. Both are capped at the actual flange width. For example, bw = 300,
		/// h = 600 and hf = 150 mm give min(1200, 1500, flange width) for a tee.
		/// </summary>
		private static double CalcAcpAndPcpWidth(ConcreteBeamSection section) {
			var sH = section.Height - section.SlabThickness;
			switch(section.Type) {
			case ConcreteBeamType.Tee: return DoubleUtility.Min(section.Width + 2 * sH, section.Width + 8 * section.SlabThickness, section.FlangeWidth);
			case ConcreteBeamType.Spandrel: return DoubleUtility.Min(section.Width + sH, section.Width + 4 * section.SlabThickness, section.FlangeWidth);
			case ConcreteBeamType.Rectangle: return section.Width;
			default: throw new ArgumentOutOfRangeException("Type", string.Format(Resources.AddedANewEnumValue, "ConcreteBeamType"));
			}
		}

		/// <summary>
		/// Passes the shear-only Av/s demand, computed with the same forces, to the shared utility,
		/// which derives the At/s left for torsion.
		/// </summary>
		private double TransverseSteelAvailableForTorsion(ConcreteBeamSection section, double vu, double mu, double fx, double tu) {
			var VfOverPhiVc = StrengthAvOverS_Torsion(section, vu, mu, fx, tu).Capacity;
			return ConcreteUtility.TransverseSteelAvailableForTorsion(section, VfOverPhiVc);
		}

		public CheckUnity CheckTransverseMinSteel(ConcreteBeamSection section, double vu, double mu, double fx, double tu, bool isHighSeismic) {
			Debugging.AssertObject(section, "Concrete Beam Section sent to CheckTransverseMinSteel cannot be null.");

			var bw = section.Width;
			var Fyt = DesignFy(section.Stirrup.Fy);

			// Returns null when neither shear (including the rule for members over 750 mm) nor
			// torsion calls for stirrups.
			if(!AreStirrupsRequiredForShear(section, vu, mu, fx) && !AboveTorsionThreshold(section, fx, tu)) return null;

			var AvMin = AvOverSMin(section);
			var Av = section.Stirrup.Av;
			var s = section.StirrupSpacing;
			// When the stirrup spacing is null, Av/s is null and the provided value becomes 0, so
			// the check fails against the minimum.
			return new CheckUnity(AvMin, Av / s ?? 0, ETUnit.LENGTH_SMALL_UNIT, "11.2.8.2")
				.WithDetail("bw", bw, ETUnit.LENGTH_SMALL_UNIT)
				.WithDetail("Vf", vu, ETUnit.FORCE_UNIT)
				.WithDetail("Mf", mu, ETUnit.MOMENT_UNIT)
				.WithDetail("Tf", tu, ETUnit.MOMENT_UNIT)
				.WithDetail("Fx", fx, ETUnit.FORCE_UNIT)
				.MapIf(Fyt.Item2, cu => cu.WithDetail("Fyt", Fyt.Item1, ETUnit.STRESS_UNIT));
		}

		private static double AvOverSMin(ConcreteBeamSection section) {
			var bw = section.Width;
			var Fyt = DesignFy(section.Stirrup.Fy);
			// Evaluating Eqn 11.1 with s = 1 mm gives mm² per mm, which is a length in mm.
			// Converting that with ToInches yields in²/in, the same units as Av/s.
			var s = MetricUtility.ToInches(1.0); // minimum area per unit length of 1 mm, because we don't know how any one installer will place stirrups.
			return Eqn11_1(section.Concrete, bw, s, Fyt.Item1, MetricUtility.ToInches);
		}
		private static double Eqn11_1(IXRARIX.Data.Materials.Concrete concrete, double bw, double s, double fy, Func<double, double> convert) {
			// The minimum is 0.06·√f'c·bw·s/fyt in mm², using MPa and mm. The caller supplies the
			// conversion: ToInches for a per-unit-length ratio, ToInches2 for an area at the
			// actual spacing.
			var x = (0.06 * Sqrt(FcMPa(concrete)) * MetricUtility.ToMM(bw) * MetricUtility.ToMM(s) / MetricUtility.ToMPa(fy));
			return convert(x);
		}
		private bool AreStirrupsRequiredForShear(ConcreteBeamSection section, double vu, double mu, double fx) {
			// Torsion is zeroed for the Vc used here. Members deeper than 750 mm always require
			// stirrups.
			return Abs(vu) > PhiConcrete * VcCapacity(section, vu, mu, fx, 0) || section.Height > MetricUtility.ToInches(750);
		}
		private bool AreStirrupsRequiredForShear(ConcreteColumnShape section, ConcreteColumnCheckProcess.ShearForceSet shearSet) {
			return Abs(shearSet.Vu) > PhiConcrete * VcCapacity(section, shearSet);
		}

		public CheckUnity CheckTransverseSpacing(ConcreteBeamSection section, double vu, double mu, double fx, double tu, bool isHighSeismic) {
			if(!AreStirrupsRequiredForShear(section, vu, mu, fx) && !AboveTorsionThreshold(section, fx, tu)) return null;
			var bw = EffectiveWebWidth(section, mu);
			var dv = ShearD(section, ConcreteBeamFitGuide.TensionOnBottom(section, mu));
			// Halves the maximum spacing when |Vf| exceeds 0.125·λ·φc·f'c·bw·dv or when torsion is
			// significant. For example, dv = 700 mm gives min(490, 600) = 490 mm, halved to 245
			// mm.
			var doubleSpacingCoefficient = Abs(vu) > TransverseShearLimit(section.Concrete, bw, dv) || AboveTorsionThreshold(section, fx, tu) ? 0.5 : 1;
			var maxSpacing = Math.Min(0.7 * dv, MetricUtility.ToInches(600.0)) * doubleSpacingCoefficient;
			// Without stirrups the result carries only the allowed spacing and a message. With
			// stirrups it compares the actual spacing against the maximum.
			return (!section.HasStirrups
				? new CheckUnity(maxSpacing, ETUnit.LENGTH_SMALL_UNIT, "11.3.8", "Transverse reinforcement is required per CSA 11.3")
				: new CheckUnity(section.StirrupSpacing.Value, maxSpacing, ETUnit.LENGTH_SMALL_UNIT, "11.3.8").WithDetail("s,act", section.StirrupSpacing.Value, ETUnit.LENGTH_SMALL_UNIT)
				).WithDetail("s,max", maxSpacing, ETUnit.LENGTH_SMALL_UNIT)
				.WithDetail(new TextDetail("Stirrups: " + section.StirrupText));
		}
		private static double TransverseShearLimit(IXRARIX.Data.Materials.Concrete concrete, double bw, double dv) {
			var fc = FcMPa(concrete);
			var bwMM = MetricUtility.ToMM(bw);
			var dvMM = MetricUtility.ToMM(dv);
			var vCL = 0.125 * Lambda(concrete) * PhiConcrete * fc * bwMM * dvMM;
			return MetricUtility.ToKips(vCL);
		}

		/// <summary>
		/// Tee overhangs on each side are the least of L/10, 12·hf and half the clear beam spacing.
		/// Spandrels take one overhang of the least of L/12, 6·hf and the same clear half-spacing.
		/// Both are capped at FlangeWidth. For example, L = 6000, hf = 150, spacing 3000 and bw =
		/// 300 mm give 600 per side, so 1500 mm for a tee.
		/// </summary>
		public double CalcEffectiveSlabWidth(ConcreteBeamSection section, double L, double beamSpacing) {
			Debugging.AssertCondition(L > 0, "L <= 0 in effectiveSlabWidth");
			var lostSpacePerSide = (beamSpacing - section.Width) / 2;
			var type = section.Type;
			switch(type) {
			default: throw new ArgumentOutOfRangeException("Type", string.Format(Resources.AddedANewEnumValue, "ConcreteBeamType"));
			case ConcreteBeamType.Tee: // The notional rectangle must not be wider than the actual inner web width (hence the lostSpacePerSide).
				var x = DoubleUtility.Min(L / 10, 12 * section.SlabThickness, lostSpacePerSide);
				return Min(2 * x + section.Width, section.FlangeWidth);
			case ConcreteBeamType.Spandrel:
				var y = Min(DoubleUtility.Min(L / 12, 6 * section.SlabThickness, lostSpacePerSide) + section.Width, section.FlangeWidth);
				return y;
			case ConcreteBeamType.Rectangle: return section.Width;
			}
		}
		public IEnumerable<string> DeepBeamWarning(ConcreteBeamSection section, double clearSpan) {
			// Yields one warning when the clear span is under twice the depth, and yields nothing
			// otherwise.
			if(clearSpan < 2 * section.Height) yield return "Member may be a deep beam per CSA 10.7.1.  Design checks do not consider deep beam behavior.";
		}

		public CheckUnity CheckColumnMaxMinSteel(ConcreteColumnShape shape, SpliceType spliceType) {
			return CheckUnityComparer.Worst(
				CheckMaxSteel(shape), CheckMinSteel(shape), CheckBarCount(shape), CheckColumnReinfFit(shape, spliceType));
		}

		/// <summary>
		/// Fails with unity 10 above 8% steel. Between 4% and 8% it passes with a placement
		/// warning. The bar area assumes all bars share Reinforcement.BarSize.
		/// </summary>
		private static CheckUnity CheckMaxSteel(ConcreteColumnShape shape) {
			// 10.9.2 max 
			var minLimit = 0.04 * shape.Area;
			var maxLimit = 0.08 * shape.Area;
			var barArea = Rebar.RebarArea(shape.Reinforcement.BarSize) * shape.Reinforcement.TotalBarCount;
			return new CheckUnity(barArea > maxLimit ? 10 : 0, "10.9.2") // 10.9.2 Max 8%
					.WithDetail("As,max", maxLimit, ETUnit.AREA_SMALL_UNIT)
					.WithDetail("As,act", barArea, ETUnit.AREA_SMALL_UNIT)
					.MapIf(barArea > minLimit && barArea <= maxLimit, u => u.WithWarning("The use of more than 4% reinforcement can make placement difficult."));
		}

		private static CheckUnity CheckMinSteel(ConcreteColumnShape shape) {
			// 10.9.1 min 
			var reqForTable = 0.01;
			var referenceForTable = "10.9.1";
			var ratioArea = shape.Reinforcement.LongitudinalAs();
			var barRatio = ratioArea / shape.Area;
			// A ratio between 0.5% and 1% is judged against 0.5%, so only ratios below 0.5% fail.
			// For example, ρ = 0.007 passes under 10.10.5, while ρ = 0.004 is judged against 1%
			// under 10.9.1 and fails.
			if(barRatio < 0.01 && barRatio >= 0.005) {
				reqForTable = 0.005;
				referenceForTable = "10.10.5";
			}
			return new CheckUnity(barRatio < reqForTable ? 10 : 0, referenceForTable)
				.WithDetail("ρ,min", reqForTable, ETUnit.UNITLESS_UNIT)
				.WithDetail("As,min", reqForTable * shape.Area, ETUnit.AREA_SMALL_UNIT)
				.WithDetail("As,act", ratioArea, ETUnit.AREA_SMALL_UNIT);
		}

		private static CheckUnity CheckBarCount(ConcreteColumnShape shape) {
			// 10.9.3  reinforced columns must have at least 4 bars (6 for spiral)
			var barsFromLimits = shape.Reinforcement.TotalBarCount;
			// Spiral confinement needs six bars, and other confinement needs four. A shortfall
			// gives unity 10.
			int barsCountLimit = shape.Reinforcement.IsConfinementSpiral ? 6 : 4;
			return new CheckUnity(barsFromLimits < barsCountLimit ? 10 : 0, "10.9.3").WithDetail("Min. Bar Count", barsCountLimit, ETUnit.UNITLESS_UNIT).WithDetail("Bar Count", barsFromLimits, ETUnit.UNITLESS_UNIT);
		}

		private static CheckUnity CheckColumnReinfFit(ConcreteColumnShape shape, SpliceType spliceType) {
			// The maximum spacing uses a 500 mm limit. The minimum uses the flexural parallel-bar
			// rule for the column bar size.
			var maxDistToRebarCL = MetricUtility.ToInches(500); // 500mm
			var minus1DEdge = MinimumParallelBarSpacing(shape.Reinforcement.BarSize);
			return CheckUnityComparer.Worst(
				ConcreteColumnUtility.MaxLongitudinalBarsSpacing(shape, maxDistToRebarCL).WithReference("7.4.1.3"),
				ConcreteColumnUtility.MinLongitudinalBarsSpacing(shape, spliceType, minus1DEdge).WithReference("Annex A Clause 6.6.5.2"));

		}

		public CheckUnity CheckTransverseSpacing(ConcreteColumnShape section, ConcreteColumnCheckProcess.ShearForceSet shearSet, bool isHighSeismic) {
			return CheckUnityComparer.Worst(
				CheckConfinementSpacing(section),
				CheckTransverseShearSpacing(section, shearSet));
		}

		private static CheckUnity CheckConfinementSpacing(ConcreteColumnShape shape) {
			return (shape.Reinforcement.IsConfinementSpiral ? SpiralChecks(shape) : TieChecks(shape));
		}

		private static CheckUnity TieChecks(ConcreteColumnShape shape) {
			//7.6.5
			var spacingChecks = TieSpacingCheck(shape);
			var sizeChecks = TieSizeCheck(shape.Reinforcement);
			return CheckUnityComparer.Worst(spacingChecks, sizeChecks);
		}

		private static CheckUnity TieSpacingCheck(ConcreteColumnShape shape) {
			//7.6.5.2
			var spacing = shape.Reinforcement.ConfinementSpacing;
			// Columns with f'c above 50 MPa get a 0.75 factor on the tie spacing limit, and the
			// factor is reported only when applied. For example, a 25 mm bar, a 10 mm tie and a
			// 400 mm width give min(400, 480, 400) = 400 mm, or 300 mm with the factor.
			var fromTable = (shape.Fc > MetricUtility.ToKSI(50) ? 0.75 : 1);
			double maxSpacing = fromTable * DoubleUtility.Min(16 * Rebar.RebarDiameter(shape.Reinforcement.BarSize), 48 * Rebar.RebarDiameter(shape.Reinforcement.ConfinementSize), shape.Width);
			var spacingPaperCap = new CheckUnity(spacing > maxSpacing ? 10 : 0, "7.6.5.2")
				.WithDetail("s,actual", spacing, ETUnit.LENGTH_SMALL_UNIT)
				.WithDetail("s,max", maxSpacing, ETUnit.LENGTH_SMALL_UNIT);
			return spacingPaperCap.MapIf(fromTable.Equals(0.75), v => v.WithDetail("f'c factor", fromTable, ETUnit.UNITLESS_UNIT));
		}

		private static CheckUnity TieSizeCheck(IColumnReinforcement reinf) {
			//7.6.5.1
			var isLoadedBarSizeOverLimit = Rebar.CompareBySize.Compare(reinf.BarSize, RebarSize.REBAR_30M) <= 0;
			if(isLoadedBarSizeOverLimit) {// bar size 30M or smaller
				var sizelimit = 0.3 * Rebar.RebarDiameter(reinf.BarSize);
				var isConfinementTieOverSizeLimit = !(Rebar.RebarDiameter(reinf.ConfinementSize) < sizelimit);
				return isConfinementTieOverSizeLimit ? null : MinReinfBarSizeCheck();
			} else { // bar size larger than 30M
				var confinementBarMinSize = RebarSize.REBAR_10M;
				var isConfinementTieUnderSizeLimit = Rebar.CompareBySize.Compare(reinf.ConfinementSize, confinementBarMinSize) < 0;
				return isConfinementTieUnderSizeLimit ? MinReinfBarSizeCheck() : null;
			}
		}

		/// <summary>
		/// Shared failure result for tie size, carrying unity 10 and a warning.
		/// </summary>
		internal static CheckUnity MinReinfBarSizeCheck() {
			return new CheckUnity(10.0, "7.6.5.1").WithWarning("Confinement ties do not meet minimum bar size limitations.");
		}

		/// <summary>
		/// Reports the worst of the spiral bar size, the minimum and maximum clear pitch, and the
		/// volumetric ratio.
		/// </summary>
		private static CheckUnity SpiralChecks(ConcreteColumnShape shape) {
			//7.6.4 Confinement spiral
			return CheckUnityComparer.Worst(SpiralSizeCheck(shape.Reinforcement), SpiralMinSpacingCheck(shape.Reinforcement), SpiralMaxSpacingCheck(shape.Reinforcement), SpiralVolumeCheck(shape));
		}
		private static CheckUnity SpiralMinSpacingCheck(IColumnReinforcement reinf) {
			//7.6.4.3 Clear spacing between spirals
			var spacingParallelToAxisClearBetweenTurns = reinf.ConfinementSpacing - Rebar.RebarDiameter(reinf.ConfinementSize);
			var minSpacingLimit = MetricUtility.ToInches(25);
			return new CheckUnity(spacingParallelToAxisClearBetweenTurns < minSpacingLimit ? 10 : 0, "7.6.4.3")
				.WithDetail("s,clear actual", spacingParallelToAxisClearBetweenTurns, ETUnit.LENGTH_SMALL_UNIT)
				.WithDetail("s,clear min", minSpacingLimit, ETUnit.LENGTH_SMALL_UNIT);
		}
		private static CheckUnity SpiralMaxSpacingCheck(IColumnReinforcement reinf) {
			//7.6.4.3 Clear spacing between spirals
			var spacingParallelToAxisClearBetweenTurns = reinf.ConfinementSpacing - Rebar.RebarDiameter(reinf.ConfinementSize);
			var maxSpacingLimit = MetricUtility.ToInches(75);
			return new CheckUnity(spacingParallelToAxisClearBetweenTurns > maxSpacingLimit ? 10 : 0, "7.6.4.3")
				.WithDetail("s,clear actual", spacingParallelToAxisClearBetweenTurns, ETUnit.LENGTH_SMALL_UNIT)
				.WithDetail("s,clear max", maxSpacingLimit, ETUnit.LENGTH_SMALL_UNIT);
		}

		private static CheckUnity SpiralSizeCheck(IColumnReinforcement reinf) {
			//7.6.4.2 Spiral size
			const RebarSize sizeLimit = RebarSize.REBAR_10M;
			var isTieOverSizeLimit = Rebar.CompareBySize.Compare(reinf.ConfinementSize, sizeLimit) >= 0;
			return isTieOverSizeLimit ? null : new CheckUnity(10.0, "7.6.4.2").WithWarning("Confinement ties do not meet minimum bar size limitations.");
		}
		private static CheckUnity SpiralVolumeCheck(ConcreteColumnShape shape) {
			//10.9.4
			var vol1Spiral = ConcreteColumnUtility.VolumeOfSpiralPerLoop(shape);
			var Ach = ConcreteColumnUtility.AchSpiral(shape.Depth, shape.Cover);
			var Fyt = DesignFy(shape.Reinforcement.ConfinementFy);
			// The required ratio is ρs = 0.5·(Ag/Ach − 1)^1.4·f'c/fyt. The allowed pitch is the
			// volume of one spiral loop divided by Ach·ρs, the pitch at which the spiral volume
			// per unit height exactly meets ρs.
			var confinementReq = 0.5 * Pow((shape.Area / Ach) - 1.0, 1.4) * (shape.Fc / Fyt.Item1);
			var maxSpacing = vol1Spiral / Ach / confinementReq;
			var spacing = shape.Reinforcement.ConfinementSpacing;
			return new CheckUnity(spacing > maxSpacing ? 10 : 0, "10.9.4")
				.WithDetail("s,actual", spacing, ETUnit.LENGTH_SMALL_UNIT)
				.WithDetail("s,max", maxSpacing, ETUnit.LENGTH_SMALL_UNIT)
				.WithDetail("ρs", confinementReq, ETUnit.UNITLESS_UNIT)
				.MapIf(Fyt.Item2, v => v.WithDetail("Fyt", Fyt.Item1, ETUnit.STRESS_UNIT));
		}

		private CheckUnity CheckTransverseShearSpacing(ConcreteColumnShape section, ConcreteColumnCheckProcess.ShearForceSet shearSet) {
			// Returns null when the factored concrete shear alone is enough. Rectangular-pattern
			// columns take dv from their equivalent beam. Other columns use the round dv, which
			// works out to 0.72·D.
			if(!AreStirrupsRequiredForShear(section, shearSet)) return null;
			//11.3.8
			var depth = section.Reinforcement.IsRectanglePattern() ? ShearD(BeamFromColumn(section, shearSet.IsWeakShear), shearSet.Mu) : RoundShearDepth(section.Depth);
			var effWebWidth = EffectiveWebWidth(section, shearSet);
			// Unlike the beam rule, torsion is not considered, so only high shear halves the
			// spacing.
			var doubleSpacingCoefficient = Abs(shearSet.Vu) > TransverseShearLimit(section.Concrete, effWebWidth, depth) ? 0.5 : 1;
			var spacing = section.Reinforcement.ConfinementSpacing;
			var maxSpacing = Math.Min(0.7 * depth, MetricUtility.ToInches(600.0)) * doubleSpacingCoefficient;
			return new CheckUnity(spacing > maxSpacing ? 10 : 0, "11.3.8").WithDetail("s,act", spacing, ETUnit.LENGTH_SMALL_UNIT).WithDetail("s,max", maxSpacing, ETUnit.LENGTH_SMALL_UNIT);
		}

		public CheckUnity CheckTransverseMinSteel(ConcreteColumnShape section, ConcreteColumnCheckProcess.ShearForceSet shearSet, bool isHighSeismic) {
			// transverse steel
			if(!AreStirrupsRequiredForShear(section, shearSet)) return null; //11.2.8.2 Clause does not apply, because shear does not reach threshold
			// The provided area is two legs of the confinement bar. The minimum uses the actual
			// confinement spacing, so both values are areas.
			var Av = new Stirrup(section.Reinforcement.ConfinementSize, 2, section.Reinforcement.ConfinementFy, true).Av;
			var AvMin = AvMinCol(section, shearSet);
			var bw = section.Width;
			var Fyt = DesignFy(section.Reinforcement.ConfinementFy);
			return new CheckUnity(Av < AvMin ? 10 : 0, "11.2.8.2")
				.WithDetail("Av", Av, ETUnit.AREA_SMALL_UNIT)
				.WithDetail("Av,min", AvMin, ETUnit.AREA_SMALL_UNIT)
				.WithDetail("bw", bw, ETUnit.LENGTH_SMALL_UNIT)
				.WithDetail("s", section.Reinforcement.ConfinementSpacing, ETUnit.LENGTH_SMALL_UNIT)
				.MapIf(Fyt.Item2, v => v.WithDetail("Fyt", Fyt.Item1, ETUnit.STRESS_UNIT));


		}
		private static double AvMinCol(ConcreteColumnShape section, ConcreteColumnCheckProcess.ShearForceSet shearSet) {
			// Weak-axis shear takes the web width from Depth, and strong-axis shear takes it from
			// Width.
			var bw = (shearSet.IsWeakShear ? section.Depth : section.Width);
			var Fyt = DesignFy(section.Reinforcement.ConfinementFy);
			return Eqn11_1(section.Concrete, bw, section.Reinforcement.ConfinementSpacing, Fyt.Item1, MetricUtility.ToInches2);
		}

		public bool CheckForSlenderColumn(ConcreteColumnShape shape, double kl, double m1, double m2, double fx, bool isWeak, bool isSideSway) {
			//10.15.3.1
			if(isSideSway) return true; // can't have short columns if they were governed by sway frames (10.15.3.2)
			if(fx >= 0) return false;

			// When m2 is zero the ratio is set huge, so 25 − 10·ratio is negative, req ≤ 0, and
			// the column counts as slender.
			var ratio = DoubleUtility.IsZero(m2) ? 1e30 : Abs(m1 / m2);
			var lt = isWeak ? shape.Width : shape.Depth;
			var pf = shape.IsRectangleShape ? 0.3 : 0.25;
			// The limit is (25 − 10·M1/M2)/√(Pf/(f'c·Ag)). Slenderness is compared as kl/(pf·req)
			// > lt, which means kl/(pf·lt) > req. For example, a ratio of 0.5 and Pf/(f'c·Ag) =
			// 0.25 give req = 40, and a rectangle with lt = 400 mm is slender when kl > 4800 mm.
			var req = (25 - 10 * ratio) / Sqrt(-fx / (shape.Fc * shape.Area));
			return req <= 0 || kl / (pf * req) > lt;
		}

		public SpecCapacity PhiPn(ConcreteColumnShape shape) {
			//10.10.4.1
			var Fy = DesignFy(shape.Fy);
			return new SpecCapacity(PhiPn(shape.Fc, shape.Area, shape.Reinforcement.LongitudinalAs(), shape.Reinforcement.LongitudinalAs() * Fy.Item1, shape.Reinforcement.IsConfinementSpiral ? ConfinementReinfType.Spiral : ConfinementReinfType.Ties, shape.Width), ETUnit.FORCE_UNIT, "10.10.4")
				.WithDetail("ϕs", ETUnit.UNITLESS_UNIT, PhiReinforcement)
				.WithDetail("ϕc", ETUnit.UNITLESS_UNIT, PhiConcrete).MapIf(Fy.Item2, v => v.WithDetail("Fy", ETUnit.STRESS_UNIT, Fy.Item1));
		}

		public double PhiAxial(bool isSpiral) {
			return PhiReinforcement;
		}

		/// <summary>
		/// The factored compression is α1·φc·f'c·(Ag − As) + φs·As·Fy, scaled by the low-steel
		/// factor. The final cap depends on the confinement type. Ties allow min(0.2 + 0.002·hmm,
		/// 0.8), for example 0.7 at 250 mm and 0.8 from 300 mm. Spirals allow 0.9. Other
		/// confinement allows min(0.15 + 0.002·hmm, 0.75).
		/// </summary>
		public double PhiPn(double fpc, double aGross, double aSteel, double steelAsFy, ConfinementReinfType transverseType, double minDimension) {
			var compression = Alpha1(fpc) * PhiConcrete * fpc * (aGross - aSteel) + PhiReinforcement * steelAsFy;
			var reductionFactor = compression * RhoReductionFactor(aSteel, aGross);

			var minDimMM = MetricUtility.ToMM(minDimension);
			switch(transverseType) {
			case ConfinementReinfType.Ties:
				return Math.Min((0.2 + 0.002 * minDimMM) * reductionFactor, 0.8 * reductionFactor);
			case ConfinementReinfType.Spiral:
				return 0.9 * reductionFactor;
			case ConfinementReinfType.Other:
				return Math.Min((0.15 + 0.002 * minDimMM) * reductionFactor, 0.75 * reductionFactor);
			default:
				throw new IXRARIXException("Added a new ConfinementReinfType?");
			}
		}

		public InteractionDiagramPair InteractionCapacity(ConcreteColumnShape shape) {
			var rhoMinFactor = RhoReductionFactor(shape.Reinforcement.LongitudinalAs(), shape.Area);
			// The diagram is anchored at the capped axial compression (at −εcu) and at the negated
			// axial tension capacity (at strain MainFy/Es). Both resistance factors are scaled by
			// the same low-steel factor at every point.
			return ConcreteColumnInteraction.InteractionCapacity(shape, new InteractionPoint(PhiPn(shape).Capacity, 0, -ConcreteStrainLimit, PhiReinforcement, PhiConcrete),
				new InteractionPoint(-PhiPnTension(shape).Capacity, 0, shape.Reinforcement.MainFy / Es, PhiReinforcement, PhiReinforcement),
				DesignFy(shape.Fy).Item1, Es, ConcreteStrainLimit, Beta1(shape.Fc), Alpha1(shape.Fc),
				//10.10.4.2,3 (varying rho)
				(isCompression, a, b) => PhiReinforcement * rhoMinFactor, (isCompression, a, b) => PhiConcrete * rhoMinFactor);
		}

		public SpecCapacity PhiPnTension(ConcreteColumnShape shape) {
			// 10.10.4.2
			return PhiPnTension(shape.Reinforcement.LongitudinalAs(), DesignFy(shape.Fy).Item1, shape.Area);
		}

		/// <summary>
		/// Tension capacity is φs times the low-steel factor times As·Fy.
		/// </summary>
		public SpecCapacity PhiPnTension(double @as, double fy, double aGross) {
			return new SpecCapacity(PhiReinforcement * RhoReductionFactor(@as, aGross) * @as * fy, ETUnit.FORCE_UNIT, "10.10.4")
				.WithDetail("As", ETUnit.AREA_SMALL_UNIT, @as).WithDetail("Fy", ETUnit.STRESS_UNIT, fy).WithDetail("ϕs", ETUnit.UNITLESS_UNIT, PhiReinforcement);
		}

		/// <summary>
		/// For steel ratios from 0.5% up to but not including 1%, capacity is scaled by 0.5·(1 +
		/// ρ/0.01). For example, ρ = 0.0075 gives 0.875. Ratios outside that band give 1.
		/// </summary>
		private static double RhoReductionFactor(double aSteel, double aGross) {
			//10.10.4.2
			var rhoG = aSteel / aGross;
			const double rhoT1 = 1.0 / 100, rhoT2 = 0.5 / 100;
			if(rhoG >= rhoT2 && rhoG < rhoT1) return 0.5 * (1 + rhoG / rhoT1);
			else return 1;
		}

		public CheckUnity CheckShear(ConcreteColumnShape section, ConcreteColumnCheckProcess.ShearForceSet shearSet, bool highSeismic) {
			// The unity result compares Vu with the column shear capacity chosen by reinforcement
			// pattern.
			return new CheckUnity(shearSet.Vu, 1, PhiVn(section, shearSet, highSeismic));
		}

		public CheckUnity CheckBiaxialShear(ConcreteColumnShape section, bool highSeismic, ConcreteColumnCheckProcess.ShearForceSet strong, ConcreteColumnCheckProcess.ShearForceSet weak) {
			if(section.IsRectangleShape) return null; // there's no interaction limit for rectangular-shaped columns, only round ones.
			return CheckRoundBiaxialShear(section, highSeismic, strong, weak);
		}

		private CheckUnity CheckRoundBiaxialShear(ConcreteColumnShape section, bool highSeismic, ConcreteColumnCheckProcess.ShearForceSet strong, ConcreteColumnCheckProcess.ShearForceSet weak) {
			// Round columns combine both axes by square root of the sum of squares of shears and
			// moments. The strong-axis axial force is used, and the force is labelled Vy.
			var biaxialCapacity = new ConcreteColumnCheckProcess.ShearForceSet(Sqrt(Pow(strong.Vu, 2) + Pow(weak.Vu, 2)), Sqrt(Pow(strong.Mu, 2) + Pow(weak.Mu, 2)), strong.Fx, MemberForce.Vy);
			return CheckShear(section, biaxialCapacity, highSeismic);
		}

		private SpecCapacity PhiVn(ConcreteColumnShape section, ConcreteColumnCheckProcess.ShearForceSet shearSet, bool highSeismic) {
			// Round-pattern columns use the round shear path. Rectangular patterns are converted
			// to an equivalent beam.
			if(!section.Reinforcement.IsRectanglePattern()) return PhiVnRoundPatternColumn(section, shearSet);
			return PhiVnRectanglePatternColumn(section, shearSet, highSeismic);
		}

		/// <summary>
		/// Gives the unfactored concrete shear for the stirrup-need test, with the same pattern
		/// split as PhiVn so that both use consistent Vc.
		/// </summary>
		private double VcCapacity(ConcreteColumnShape section, ConcreteColumnCheckProcess.ShearForceSet shearSet) {
			if(section.Reinforcement.IsRectanglePattern()) {
				var b = BeamFromColumn(section, shearSet.IsWeakShear);
				return VcCapacity(b, shearSet.Vu, shearSet.Mu, shearSet.Fx, 0);
			} else return VcRound(section, shearSet, RoundShearDepth(section.Depth), EffectiveWebWidth(section, shearSet)).Capacity;
		}

		// Calculating Shear Strength for Column (Rect + Round patterns)
		private SpecCapacity PhiVnRectanglePatternColumn(ConcreteColumnShape section, ConcreteColumnCheckProcess.ShearForceSet shearSet, bool highSeismic) {
			var sectionForMat = BeamFromColumn(section, shearSet.IsWeakShear);
			// Torsion is passed as zero, so columns get only the beam shear and longitudinal
			// checks.
			return PhiVn(sectionForMat, shearSet.Vu, shearSet.Mu, shearSet.Fx, 0, highSeismic);
		}
		private static SpecCapacity PhiVnRoundPatternColumn(ConcreteColumnShape section, ConcreteColumnCheckProcess.ShearForceSet shearSet) {
			Debugging.AssertCondition(section.Reinforcement.IsRoundPattern(), "Expecting round pattern in PhiVnRoundPatternColumn");
			// RoundShearDepth gives max(0.9·0.8·D, 0.72·D), and both terms equal 0.72·D.
			var dv = RoundShearDepth(section.Depth);
			var bw = EffectiveWebWidth(section, shearSet);

			var Vc = VcRound(section, shearSet, dv, bw);
			if(Vc.Error != null) return Vc;

			var Vs = VsRound(section, shearSet, dv);
			if(Vs.Error != null) return Vs;

			var stirrupText = ConcreteBeamSection.GetStirrupText(section.Reinforcement.ConfinementSpacing, new Stirrup(section.Reinforcement.ConfinementSize, 2, section.Reinforcement.ConfinementFy, true));

			// longitudinalLimits
			var Vlongitudinals = from tensionSide in new[] { true, false } select LongitudinalReinfLimit(section, shearSet, Vs, tensionSide, ETUnit.FORCE_UNIT);
			return ShearCapacity(section.Concrete, shearSet.Fx, Vc, Vs, Vlongitudinals, bw, dv, stirrupText);
		}
		private static SpecCapacity VcRound(ConcreteColumnShape section, ConcreteColumnCheckProcess.ShearForceSet shearSet, double dv, double bw) {
			var lambda = Lambda(section.Concrete);
			// Round columns are always treated as having transverse reinforcement, so the crack
			// spacing is fixed at 300 mm.
			const bool hasTransverseReinf = true;
			var sze = Sze(MetricUtility.ToMM(dv), hasTransverseReinf);
			var compressionCracks = AxialTensionCracksCompressionFace(section.Concrete, section.Depth, shearSet.Mu, shearSet.Fx);
			var ex = StrainAtMidDepth_Eqn11_13(dv, shearSet.Mu, shearSet.Vu, shearSet.Fx, 0.5 * section.Reinforcement.LongitudinalAs(), compressionCracks);
			var beta = Max(BetaShear_Eqn11_11(ex, sze), 0.05);
			var sqfc = Min(Sqrt(FcMPa(section.Concrete)), 8);
			return new SpecCapacity(MetricUtility.ToKips(lambda * beta * sqfc * MetricUtility.ToMM(bw) * MetricUtility.ToMM(dv)), ETUnit.FORCE_UNIT, "11.3.4").WithDetail("β", ETUnit.UNITLESS_UNIT, beta);
		}
		private static SpecCapacity VsRound(ConcreteColumnShape section, ConcreteColumnCheckProcess.ShearForceSet shearSet, double dv) {
			var Fyt = DesignFy(section.Reinforcement.ConfinementFy);
			// A round column counts two legs of the confinement bar per spacing.
			var Av = Rebar.RebarArea(section.Reinforcement.ConfinementSize) * 2.0;
			var s = section.Reinforcement.ConfinementSpacing;
			var compressionCracks = AxialTensionCracksCompressionFace(section.Concrete, section.Depth, shearSet.Mu, shearSet.Fx);
			var ex = StrainAtMidDepth_Eqn11_13(dv, shearSet.Mu, shearSet.Vu, shearSet.Fx, 0.5 * section.Reinforcement.LongitudinalAs(), compressionCracks);
			var theta = ThetaShear_Eqn11_12(ex);
			return new SpecCapacity(Av * Fyt.Item1 * dv / (s * Math.Tan(theta)), ETUnit.FORCE_UNIT, "11.3.5.1")
				.WithDetail("Av", ETUnit.AREA_SMALL_UNIT, Av)
				.WithDetail("s", ETUnit.LENGTH_SMALL_UNIT, s)
				.WithDetail("θ", ETUnit.ANGLE_UNIT, theta).MapIf(Fyt.Item2, sc => sc.WithDetail("Fyt", ETUnit.STRESS_UNIT, Fyt.Item1));
		}
		/// <summary>
		/// Builds an equivalent beam for shear. The shape's dimension order follows weakShear. Each
		/// of the top and bottom layers gets two corner bars plus the intermediate bars along that
		/// face. The side bars take the other direction's intermediate count. Cover is uniform,
		/// with closed two-leg stirrups at the confinement spacing.
		/// </summary>
		private static ConcreteBeamSection BeamFromColumn(ConcreteColumnShape section, bool weakShear) {
			// Currently only implemented for Rectangular-patterned concrete columns
			Debugging.AssertCondition(section.Reinforcement.IsRectanglePattern(), "cannot create ConcreteBeamSection from shape with round reinforcement");
			var rect = section.Reinforcement as RectangularPattern;
			var width = section.Depth;
			var height = section.Width;
			return new ConcreteBeamSection(weakShear ? new RectangleShape(height, width) : new RectangleShape(width, height), section.Concrete,
				MoreLinq.SequenceOne(BarSet(false)), MoreLinq.SequenceOne(BarSet(false)), BarSet(true),
				section.Fy, ConcreteBeamCover.Default.WithTop(section.Cover).WithBottom(section.Cover).WithSide(section.Cover),
				new Stirrup(rect.ConfinementSize, 2, rect.ConfinementFy, true), rect.ConfinementSpacing, true);
			RebarSet BarSet(bool wantSide) {
				if(wantSide) return new RebarSet(weakShear ? rect.YIntermediateCount : rect.ZIntermediateCount, rect.BarSize);
				return new RebarSet(weakShear ? 2 + rect.ZIntermediateCount : 2 + rect.YIntermediateCount, rect.BarSize);
			}
		}
		public static double MinimumParallelBarSpacing(RebarSize barSize) {
			// The minimum is the larger of 1.4·db and 30 mm. For example, a 25 mm bar gives 35 mm,
			// while a 15 mm bar gives 21 mm and so uses 30 mm.
			return Max(1.4 * Rebar.RebarDiameter(barSize), MetricUtility.ToInches(30.0)); // minimum spacing of bars in flexural members
		}
		private static double MinimumLayerSpacing(RebarSize barSize) {
			return MinimumParallelBarSpacing(barSize);
		}

		public bool IsLightWeight(double concreteWeight) {
			return IsLightWeightConcrete(concreteWeight);
		}
		private static bool IsLightWeightConcrete(double concreteWeight) {
			return concreteWeight <= 7.76737e-05;
		}
		private static bool IsLowDensity(double concreteWeight) {
			return concreteWeight <= 6.68355e-05;
		}
		public static double Lambda(IXRARIX.Data.Materials.Concrete concrete) {
			// The smaller low-density threshold is tested first. Any weight below it is also below
			// the lightweight threshold, so reversing the order would never return 0.75.
			if(IsLowDensity(concrete.Gamma)) return 0.75;
			if(IsLightWeightConcrete(concrete.Gamma)) return 0.85;
			return 1.0;
		}

		public static (double fy, bool capped) DesignFy(double fy) {
			// see 8.4.1 which governs the bar steel Fy value used for design.
			return fy > MetricUtility.ToKSI(500) ? (MetricUtility.ToKSI(500), true) : (fy, false);
		}

		private static double FcMPa(IXRARIX.Data.Materials.Concrete concrete) {
			return MetricUtility.ToMPa(concrete.Fc);
		}

		/// <summary>
		/// Effective Depth of Member.
		/// </summary>
		public double CalcD(ConcreteBeamSection section, bool bottom) {
			return ConcreteBeamFitGuide.CalcD(section, bottom, MinimumParallelBarSpacing, MinimumLayerSpacing);
		}
		private double CalcD(ConcreteBeamSection section, double mu) {
			return CalcD(section, ConcreteBeamFitGuide.TensionOnBottom(section, mu));
		}

		/// <summary>
		/// Effective shear depth (dv) for the tension side given by the sign of the moment.
		/// </summary>
		private double ShearD(ConcreteBeamSection section, double mu) {
			return ShearD(section, ConcreteBeamFitGuide.TensionOnBottom(section, mu));
		}

		/// <summary>
		/// Effective shear depth (dv).  Side bars lying in the tension half of the section are included in the internal force arm.
		/// </summary>
		public double ShearD(ConcreteBeamSection section, bool bottom) {
			var d = CalcD(section, bottom);

			double d2;
			// Without side bars, the shear arm uses the effective depth of the main tension steel.
			if(section.SideBars.Count == 0) d2 = d; // normal case
			else {
				// bottom: is tension steel at bottom?  if so, the side bars are measured from the top face.
				var coverAtOpposite = bottom ? section.Cover.Top : section.Cover.Bottom;
				// Side-bar layers are positioned downward from the opposite face, past its cover,
				// stirrup and bar rows. The spacing used is the last value from the bar spacing
				// layout.
				var oppositeRows = ConcreteBeamFitGuide.RowsRequiredForBars(section, !bottom, MinimumParallelBarSpacing, out _).TeeAssertObject("bars do not fit when calculating d");
				var lostAtOpposite = coverAtOpposite + ConcreteBeamFitGuide.StirrupSpace(section) + ConcreteBeamFitGuide.BarSpace(section, !bottom, MinimumLayerSpacing, oppositeRows.Value);
				var sideSpacing = ConcreteBeamFitGuide.CalculateBarSpacing(section, MinimumParallelBarSpacing, MinimumLayerSpacing)
					.TeeAssertCondition(spacings => spacings.Any() && spacings.All(i => i != null), "spacing layout failed when calculating d")
					.Last();
				var sideLayers = MoreLinq.InclusiveRange_Step(1, section.SideBars.Count, 1).Select(i => {
					var depth = lostAtOpposite + i * sideSpacing.Value + (i - 0.5) * section.SideDiameter;
					// Only layers whose depth exceeds h/2 plus one side-bar diameter lie in the
					// tension half and count. Each counted layer contributes two bars.
					var area = depth > 0.5 * section.Height + section.SideDiameter ? 2 * Rebar.RebarArea(section.SideBar) : 0;
					return new { Depth = depth, Area = area };
				}).ToList();
				var mainArea = bottom ? section.BottomBarArea : section.TopBarArea;
				// The arm is the area-weighted mean depth of the main steel and the counted side
				// layers. For example, 3 in² at 20 in and 0.4 in² at 16 in give 19.53 in.
				d2 = (d * mainArea + sideLayers.Sum(i => i.Depth * i.Area)) / (mainArea + sideLayers.Sum(i => i.Area)); // move arm to account for tension side bars
			}

			var dv = EffectiveShearDepth(section.Height, d2);
			return dv;
		}
		
		private static double RoundShearDepth(double dia) {
			return EffectiveShearDepth(dia, 0.8 * dia);
		}
		/// <summary>
		/// dv = max(0.9·d, 0.72·h). For example, h = 600 mm and d = 540 mm give max(486, 432) = 486
		/// mm.
		/// </summary>
		public static double EffectiveShearDepth(double h, double d) {
			// 11.3.2
			return Max(0.9 * d, 0.72 * h);
		}
		private static double EffectiveWebWidth(ConcreteBeamSection section, double mu) {
			var av = section.Stirrup.Av;
			var s = section.StirrupSpacing;
			// When the stirrup spacing is null, the nullable comparison is false, so the full web
			// width is used. The spalled width applies only when Av/s exceeds 11 times the
			// minimum.
			bool needToConsiderReducedWebWidth = av / s > 11 * AvOverSMin(section);
			return needToConsiderReducedWebWidth ? ConcreteBeamFitGuide.SpalledWebWidth(section, mu) : section.Width;
		}
		private static double EffectiveWebWidth(ConcreteColumnShape section, ConcreteColumnCheckProcess.ShearForceSet shearSet) {
			var Av = new Stirrup(section.Reinforcement.ConfinementSize, 2, section.Reinforcement.ConfinementFy, true).Av;
			var needToConsiderReducedWebWidth = Av > 11 * AvMinCol(section, shearSet);

			// The width normal to the shear is reduced by both covers and one tie diameter, but
			// only when Av exceeds 11 times the column minimum.
			return (shearSet.IsWeakShear ? section.Depth : section.Width).Map(width => needToConsiderReducedWebWidth ? width - 2 * section.Cover - Rebar.RebarDiameter(section.Reinforcement.ConfinementSize) : width);
		}
	}
}
