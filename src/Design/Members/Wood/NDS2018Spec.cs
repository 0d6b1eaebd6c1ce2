/*
 * Computes wood member design checks (shear, tension, compression, strong and weak bending,
 * combined axial and bending, and bearing) and the adjusted allowable stresses behind them. Two
 * shared instances differ only in mASD, which turns the Kf and phi factors and the load-duration
 * source on or off. Each check reads a reference value from WoodShape, dispatches on
 * shape.MemberType to a member-family routine that multiplies that value by adjustment factors,
 * and returns a CheckUnity carrying a Detail per factor. Many factor methods return a value set in
 * the parameters before falling back to their own table or formula. Small state structs carry
 * shape and parameters into helpers by ref, and the combined checks reuse the bending tuples and
 * rerun the tension or compression check.
 */
using IXRARIX.Core.Properties;
using IXRARIX.Core.Units;
using IXRARIX.Core.Utility;
using IXRARIX.Design.Members.Model;
using IXRARIX.Design.Members.Results;
using IXRARIX.Design.Model;
using IXRARIX.Design.Results;
using System;
using System.Collections.Generic;
using System.Linq;

namespace IXRARIX.Design.Members.Wood
{
	public partial class NDS2018Spec : IWoodSpec
	{
		public partial class AdjustedStress
		{
			/// <summary>
			/// Adjusted stress. For notched members it holds the stress equivalent of the reduced
			/// shear strength rather than a plain product of factors.
			/// </summary>
			private readonly double mF;
			private readonly IReadOnlyList<Detail> mDetails;
			public double Stress => this.mF;
			public IReadOnlyList<Detail> Details => this.mDetails;
			public AdjustedStress(double fprime, IEnumerable<Detail> details)
			{
				this.mF = fprime;
				// ToArray copies the details, so later additions to the caller's list do not show
				// up here; a null sequence throws.
				this.mDetails = details.ToArray<Detail>();
			}
		}
		/// <summary>
		/// Selects which row of each factor table applies; MODULUS_OF_E and MIN_MODULUS_OF_E share
		/// most rows but differ in Kf and phi.
		/// </summary>
		private enum WoodCheck
		{
			BENDING,
			TENSION,
			SHEAR,
			BEARING,
			COMPRESSION,
			MODULUS_OF_E,
			MIN_MODULUS_OF_E
		}
		/// <summary>
		/// Produced by GetGrade from a grade name; UNDEFINED_GRADE is returned for unknown names,
		/// and for visual lumber that is not southern pine SizeFactor then falls through to 1.0.
		/// </summary>
		private enum VisualGrade
		{
			UNDEFINED_GRADE,
			SELECT_STRUCTURAL,
			NO_1,
			NO_2,
			NO_3,
			STUD,
			CONSTRUCTION,
			STANDARD,
			UTILITY,
			NO_1_AND_BETTER,
			CLEAR_STRUCTURAL,
			SELECT_STRUCTURAL_OPEN_GRAIN,
			NO_1_OPEN_GRAIN,
			NO_2_OPEN_GRAIN,
			NO_3_OPEN_GRAIN,
			DENSE_SELECT_STRUCTURAL,
			NON_DENSE_SELECT_STRUCTURAL,
			NO_1_DENSE,
			NO_1_NON_DENSE,
			NO_2_DENSE,
			NO_2_NON_DENSE,
			DENSE_STRUCTURAL_86,
			DENSE_STRUCTURAL_72,
			DENSE_STRUCTURAL_65,
			DENSE_NO_1,
			DENSE_NO_2
		}
		/// <summary>
		/// The struct is assigned field by field before being passed by ref, so every field must be
		/// set first or the call will not compile; the other state structs below follow the same
		/// rule.
		/// </summary>
		private struct CompressionState
		{
			public WoodShape shape;
			public WoodParameters woodParams;
		}
		/// <summary>
		/// d is the full diameter and dn the depth left after the notch (ActualD minus NotchDepth).
		/// </summary>
		private struct RoundNotchState
		{
			public double d;
			public double dn;
			public WoodShape shape;
		}
		/// <summary>
		/// Ctotal starts at 1.0; each BearingFactors_ routine multiplies its factors into it and
		/// appends their details, and the by-ref pass makes both changes visible to
		/// AllowableBearingStress.
		/// </summary>
		private struct BearingState
		{
			public WoodShape shape;
			public WoodParameters woodParams;
			public double Ctotal;
			public double CM;
			public double Ct;
			public double Cb;
			public List<Detail> details;
		}
		/// <summary>
		/// Only carries the shape into BucklingStiffnessKT.
		/// </summary>
		private struct BucklingState
		{
			public WoodShape shape;
		}
		/// <summary>
		/// fb true selects the bending table in the FlatUseFactor_ routines; false selects the
		/// stiffness values.
		/// </summary>
		private struct FlatUseState
		{
			public bool fb;
			public WoodShape shape;
		}
		/// <summary>
		/// Carries Fc* and both effective lengths so that EulerBucklingStress can call EprimeMin,
		/// which needs the lengths for the buckling stiffness factor.
		/// </summary>
		private struct ColumnState
		{
			public WoodShape shape;
			public WoodParameters woodParams;
			public double KLz;
			public double KLy;
			public double FcStar;
		}
		/// <summary>
		/// Both singletons are built in the static constructor; the private constructor keeps these
		/// two as the only instances.
		/// </summary>
		private static readonly NDS2018Spec mASDSpec;
		private static readonly NDS2018Spec mLRFDSpec;
		public static NDS2018Spec ASD
		{
			get
			{
				return NDS2018Spec.mASDSpec;
			}
		}
		public static NDS2018Spec LRFD
		{
			get
			{
				return NDS2018Spec.mLRFDSpec;
			}
		}
		/// <summary>
		/// True makes KfFactor and PhiFactor return 1.0, makes LRFDDetails add nothing, and makes
		/// LoadDurationFactor use Cd instead of Lambda.
		/// </summary>
		private readonly bool mASD;
		/// <summary>
		/// Maps grade names to VisualGrade; several spellings point to the same grade.
		/// </summary>
		private static readonly IReadOnlyDictionary<string, NDS2018Spec.VisualGrade> mVisualGradeMap;
		private NDS2018Spec(bool asd)
		{
			this.mASD = asd;
		}
		/// <summary>
		/// Compares the actual shear stress (1.5·V/A, or 4/3·V/A for posts) with the adjusted shear
		/// stress; for notched members the allowable is already converted from a reduced strength
		/// back to a stress.
		/// </summary>
		public CheckUnity CheckShear(WoodShape shape, WoodParameters woodParams, double V, bool bIsWeak, double CD)
		{
			double num = NDS2018Spec.ActualShearStress(V, shape.Area, shape.MemberType);
			double v = shape.Fv(bIsWeak);
			NDS2018Spec.AdjustedStress fprime = this.AllowableShearStress(shape, woodParams, v, CD);
			return new CheckUnity(num, fprime.Stress, ETUnit.STRESS_UNIT, "3.4-1").WithDetails(fprime.Details).WithDetail("V", V, ETUnit.FORCE_UNIT);
		}
		public CheckUnity CheckTension(WoodShape shape, WoodParameters woodParams, double Fx, double CD)
		{
			NDS2018Spec.AdjustedStress fprime = this.AllowableTensionStress(shape, woodParams, CD);
			// The axial stress uses the net area from CalculateAxialArea and keeps the sign of Fx.
			return new CheckUnity(Fx / this.CalculateAxialArea(shape, woodParams), fprime.Stress, ETUnit.STRESS_UNIT, "3.8.1").WithDetails(fprime.Details).WithDetail("Fx", Fx, ETUnit.FORCE_UNIT);
		}
		public CheckUnity CheckCompression(WoodShape shape, WoodParameters woodParams, double Fx, double CD, double KLz, double KLy)
		{
			NDS2018Spec.CompressionState state;
			state.shape = shape;
			state.woodParams = woodParams;
			// The family factors come first, then Kf and phi for the LRFD instance; the product
			// below multiplies all of them, Kf and phi included.
			WoodFactor[] array = NDS2018Spec.CompressionFactors(ref state).Concat(this.LRFDDetails(NDS2018Spec.WoodCheck.COMPRESSION)).ToArray<WoodFactor>();
			// Fc*, before column stability. Example: Fc() 1000, CD 1.15, every factor 1.0 gives
			// 1150.
			double a = state.shape.Fc() * CD * array.Product((WoodFactor f) => f.Value);
			// Returns CP together with the details of whichever axis gave the lower Euler stress.
			ValueTuple<double, List<Detail>> valueTuple = this.ColumnStabilityFactor(state.shape, state.woodParams, a, KLz, KLy);
			double item = valueTuple.Item1;
			List<Detail> item2 = valueTuple.Item2;
			// Fc' = Fc* · CP.
			double num = a * item;
			CheckUnity checkUnity = new CheckUnity(Fx / this.CalculateAxialArea(state.shape, state.woodParams), num, ETUnit.STRESS_UNIT, "3.6.3").WithDetails(array).WithDetail(new PhysicalDetail("Fc*", ETUnit.STRESS_UNIT, a)).WithDetail(new WoodFactor("CP", item)).WithDetails(item2).WithDetail("Fx", Fx, ETUnit.FORCE_UNIT);
			ValueTuple<double, double> valueTuple2 = NDS2018Spec.BucklingDimensions(state.shape);
			double item3 = valueTuple2.Item1;
			double item4 = valueTuple2.Item2;
			// Governing slenderness: KLz over the larger section dimension and KLy over the
			// smaller. Example: 1.5 by 5.5 with both lengths 96 gives 96/5.5 ≈ 17.5 and 96/1.5 =
			// 64, so 64 governs.
			double val = new double[]
			{
				KLz / item3,
				KLy / item4
			}.Enumerate<double>().Max();
			// The limit is 50, raised to 75 when the configuration flag is set.
			double num2 = state.woodParams.CData.SlendernessLimitIncrease ? 75.0 : 50.0;
			if (val > num2)
			{
				// Past the limit, the stress result is replaced by a ratio of at least 2.0 that
				// carries only the KL/d detail, so the factor details are dropped.
				return new CheckUnity(System.Math.Max(2.0, checkUnity.Ratio), System.String.Format("3.7.1.4 (KL/d > {0})", num2)).WithDetail("KL/d", val, ETUnit.UNITLESS_UNIT);
			}
			return checkUnity;
		}
		public CheckUnity CheckStrongBending(WoodShape shape, WoodParameters woodParams, double mz, BracingLengths lengths, double CD)
		{
			// The strong-axis check uses Lbz as the unbraced length and passes both effective
			// lengths on for E'min.
			double lb = lengths.Lbz;
			double memberLength = lengths.MemberLength;
			double kLz = lengths.KLz;
			double kLy = lengths.KLy;
			ValueTuple<double, double, double, List<Detail>> valueTuple = this.AllowableBendingStress_Strong(shape, woodParams, mz, CD, lb, memberLength, kLz, kLy);
			double item = valueTuple.Item1;
			List<Detail> item2 = valueTuple.Item4;
			// The bending stress mz/Sz keeps its sign here; the combined check takes absolute
			// values.
			return new CheckUnity(mz / shape.Sz, item, ETUnit.STRESS_UNIT, "3.3-1").WithDetails(item2).WithDetail("Mz", mz, ETUnit.MOMENT_UNIT);
		}
		public CheckUnity CheckWeakBending(WoodShape shape, WoodParameters woodParams, double my, double CD, double memberLength)
		{
			// The weak-axis routine uses memberLength for every length argument.
			ValueTuple<double, double, double, List<Detail>> valueTuple = this.AllowableBendingStress_Weak(shape, woodParams, my, CD, memberLength);
			double item = valueTuple.Item1;
			List<Detail> item2 = valueTuple.Item4;
			return new CheckUnity(my / shape.Sy, item, ETUnit.STRESS_UNIT, "3.3-1").WithDetails(item2).WithDetail("My", my, ETUnit.MOMENT_UNIT);
		}
		public CheckUnity CheckCombined(WoodShape shape, WoodParameters woodParams, double Fx, double Mz, double My, BracingLengths lengths, double CD)
		{
			double kLz = lengths.KLz;
			double kLy = lengths.KLy;
			double lbz = lengths.Lbz;
			double memberLength = lengths.MemberLength;
			// Absolute bending stresses, so the interaction terms do not depend on moment sign.
			double fbz = System.Math.Abs(Mz / shape.Sz);
			double fby = System.Math.Abs(My / shape.Sy);
			// Both bending results are computed before the branch, because the tension branch
			// needs Item2 and Item3 and the compression branch needs Item1.
			ValueTuple<double, double, double, List<Detail>> valueTuple = this.AllowableBendingStress_Strong(shape, woodParams, Mz, CD, lbz, memberLength, kLz, kLy);
			double item = valueTuple.Item1;
			double item2 = valueTuple.Item2;
			double item3 = valueTuple.Item3;
			List<Detail> item4 = valueTuple.Item4;
			ValueTuple<double, double, double, List<Detail>> valueTuple2 = this.AllowableBendingStress_Weak(shape, woodParams, My, CD, memberLength);
			double item5 = valueTuple2.Item1;
			double item6 = valueTuple2.Item2;
			double item7 = valueTuple2.Item3;
			List<Detail> item8 = valueTuple2.Item4;
			// Only positive Fx counts as tension; zero or negative Fx takes the compression path.
			if (Fx > 0.0)
			{
				return this.CombinedBendingAndTension(shape, woodParams, Fx, CD, fbz, fby, item2, item3, item6, item7).WithDetails(item4).WithDetails(item8).WithDetail("Fbz*", item2, ETUnit.STRESS_UNIT).WithDetail("Fbz**", item3, ETUnit.STRESS_UNIT).WithDetail("Fby*", item6, ETUnit.STRESS_UNIT).WithDetail("Fby**", item7, ETUnit.STRESS_UNIT).WithDetail("Fx", Fx, ETUnit.FORCE_UNIT).WithDetail("Mz", Mz, ETUnit.MOMENT_UNIT).WithDetail("My", My, ETUnit.MOMENT_UNIT);
			}
			return this.CombinedBendingAndCompression(shape, woodParams, Fx, CD, kLz, kLy, lbz, fbz, fby, item, item5).WithDetails(item4).WithDetails(item8).WithDetail("Fbz'", item, ETUnit.STRESS_UNIT).WithDetail("Fby'", item5, ETUnit.STRESS_UNIT).WithDetail("Fx", Fx, ETUnit.FORCE_UNIT).WithDetail("Mz", Mz, ETUnit.MOMENT_UNIT).WithDetail("My", My, ETUnit.MOMENT_UNIT);
		}
		public CheckUnity CheckBearing(WoodShape shape, WoodParameters woodParams, double V, bool atStart)
		{
			// Post members return a fixed ratio of 1.0 with a message instead of computing
			// bearing.
			if (shape.MemberType == WoodMemberType.Post)
			{
				return new CheckUnity(1.0, ETUnit.STRESS_UNIT, "3.10.2", "Bearing checks are not valid for round shapes.");
			}
			// The start or end bearing length is chosen by atStart. A zero length would also make
			// BearingAreaFactor return 0 and the bearing area zero.
			double num = atStart ? woodParams.BearingLengthStart : woodParams.BearingLengthEnd;
			Debugging.AssertCondition(num > 0.0, "Cannot have a zero bearing length when checking the Bearing Capacity.");
			// The bearing width is the weak depth when the force acts along Vy and the strong
			// depth otherwise.
			double num2 = woodParams.BearingForceIsVy ? shape.WeakDepth : shape.StrongDepth;
			double num3 = num * num2;
			NDS2018Spec.AdjustedStress fprime = this.AllowableBearingStress(shape, woodParams, num);
			// The absolute value of V is used, so reactions of either sign are checked alike.
			return new CheckUnity(System.Math.Abs(V) / num3, fprime.Stress, ETUnit.STRESS_UNIT, "3.10.2").WithDetail("Bearing Length", num, ETUnit.LENGTH_SMALL_UNIT).WithDetail("Bearing Width", num2, ETUnit.LENGTH_SMALL_UNIT).WithDetail("Bearing Area", num3, ETUnit.AREA_SMALL_UNIT).WithDetails(fprime.Details);
		}
		/// <summary>
		/// The ASD instance uses LoadDuration.Cd and the LRFD instance uses LoadDuration.Lambda.
		/// </summary>
		public double LoadDurationFactor(DemandParent parent)
		{
			if (!this.mASD)
			{
				return LoadDuration.Lambda(parent);
			}
			return LoadDuration.Cd(parent);
		}
		/// <summary>
		/// Returns E divided by E', which equals the reciprocal of the product of the E adjustment
		/// factors. Example: a single 0.9 factor gives 1/0.9 ≈ 1.11.
		/// </summary>
		public ValueTuple<double, IEnumerable<Detail>> ModulusOfElasticityFactor(WoodShape shape, WoodParameters wp, bool isWeak)
		{
			ValueTuple<double, IEnumerable<Detail>> valueTuple = NDS2018Spec.Eprime(shape, wp, isWeak);
			double item = valueTuple.Item1;
			IEnumerable<Detail> item2 = valueTuple.Item2;
			return new ValueTuple<double, IEnumerable<Detail>>(shape.E(isWeak) / item, item2);
		}
		public string SizeWarning(WoodShape shape)
		{
			// Nominal depth minus nominal width. Example: a 6x8 gives 2, which rules out
			// beam-and-stringer material but allows post-and-timber; a 6x10 gives 4, which does
			// the reverse.
			double num = shape.NominalD - shape.NominalB;
			if (shape.IsBeamAndStringerMaterial && (shape.NominalB < 5.0 || num <= 2.0))
			{
				return "A Beam and Stringer material cannot be used with a member this size (NDS 4.1.3.3).";
			}
			if (shape.IsPostAndTimberMaterial && (shape.NominalB < 5.0 || num > 2.0))
			{
				return "A Post & Timber material cannot be used with a member this size (NDS 4.1.3.4).";
			}
			// When neither material rule trips, the shape's own lumber size warning is returned.
			return shape.LumberSizeWarning();
		}
		private ValueTuple<double, double, double, List<Detail>> AllowableBendingStress_Strong(WoodShape shape, WoodParameters woodParams, double Mz, double CD, double Lb, double Length, double KLz, double KLy)
		{
			// shape.Fb is called with false and the moment Mz; the bracing length Lb goes to beam
			// stability.
			return this.AllowableBendingStress(shape, woodParams, CheckType.StrongFlexure, shape.Fb(false, Mz), CD, Lb, Length, KLz, KLy);
		}
		private ValueTuple<double, double, double, List<Detail>> AllowableBendingStress_Weak(WoodShape shape, WoodParameters woodParams, double My, double CD, double Length)
		{
			// Passes Length for Lb, Length, KLz and KLy alike.
			return this.AllowableBendingStress(shape, woodParams, CheckType.WeakFlexure, shape.Fb(true, My), CD, Length, Length, Length, Length);
		}
		/// <summary>
		/// Item1 is F'b, Item2 and Item3 are the two starred values used by the combined tension
		/// interaction, and Item4 holds the details; the combined compression check uses only
		/// Item1.
		/// </summary>
		private ValueTuple<double, double, double, List<Detail>> AllowableBendingStress(WoodShape shape, WoodParameters woodParams, CheckType checkType, double Fb, double CD, double Lb, double Length, double KLz, double KLy)
		{
			switch (shape.MemberType)
			{
			case WoodMemberType.VisualLumber:
			case WoodMemberType.MechanicalLumber:
			case WoodMemberType.Timber:
				return this.BendingStress_SawnLumber(shape, woodParams, checkType, Fb, CD, Lb, KLz, KLy);
			case WoodMemberType.Glulam:
				return this.BendingStress_Glulam(shape, woodParams, checkType, Fb, CD, Lb, Length, KLz, KLy);
			case WoodMemberType.Post:
				return this.BendingStress_Post(shape, woodParams, checkType, Fb, CD);
			case WoodMemberType.SCL:
				return this.BendingStress_SCL(shape, woodParams, checkType, Fb, CD, Lb, Length, KLz, KLy);
			default:
				throw new ArgumentOutOfRangeException("MemberType", System.String.Format(Resources.AddedANewEnumValue, "WoodMemberType"));
			}
		}
		private ValueTuple<double, double, double, List<Detail>> BendingStress_SawnLumber(WoodShape shape, WoodParameters woodParams, CheckType checkType, double Fb, double CD, double Lb, double KLz, double KLy)
		{
			double stress = NDS2018Spec.TemperatureFactor(NDS2018Spec.WoodCheck.BENDING, woodParams);
			double stress2 = NDS2018Spec.SizeFactor(NDS2018Spec.WoodCheck.BENDING, shape, woodParams, checkType);
			double stress3 = NDS2018Spec.WetServiceFactor(NDS2018Spec.WoodCheck.BENDING, shape, woodParams, Fb, stress2);
			double stress4 = NDS2018Spec.IncisingFactor(NDS2018Spec.WoodCheck.BENDING, shape, woodParams);
			double stress5 = NDS2018Spec.RepetitiveMemberFactor(shape, woodParams);
			double stress6 = NDS2018Spec.FlatUseFactor(shape, woodParams, checkType == CheckType.WeakFlexure, true);
			double stress7 = this.KfFactor(NDS2018Spec.WoodCheck.BENDING);
			double stress8 = this.PhiFactor(NDS2018Spec.WoodCheck.BENDING);
			ValueTuple<double, List<Detail>> valueTuple = this.EprimeMin(shape, woodParams, false, KLz, KLy);
			double item = valueTuple.Item1;
			List<Detail> item2 = valueTuple.Item2;
			// Fb* for beam stability: every factor except CL and Cfu.
			double num = Fb * CD * stress3 * stress * stress2 * stress4 * stress5 * stress7 * stress8;
			double stress9 = NDS2018Spec.BeamStabilityFactor(shape, woodParams, item, num, checkType, Lb);
			// F'b adds CL and Cfu to Fb*.
			double num2 = num * stress9 * stress6;
			// fbStar is F'b without CL (num·Cfu) and fbStarStar is the full F'b.
			double fbStar = num2 / stress9;
			double fbStarStar = num2;
			item2.Add(new PhysicalDetail("E'min", ETUnit.STRESS_UNIT, item));
			item2.Add(new WoodFactor("CM(Fb)", stress3));
			item2.Add(new WoodFactor("Ct", stress));
			item2.Add(new WoodFactor("CL", stress9));
			item2.Add(new WoodFactor("CF(Fb)", stress2));
			item2.Add(new WoodFactor("Cfu", stress6));
			item2.Add(new WoodFactor("Ci", stress4));
			item2.Add(new WoodFactor("Cr", stress5));
			// Kf and phi details are appended after the NDS-style factors, so they come last in
			// the report.
			this.LRFDDetails(item2, NDS2018Spec.WoodCheck.BENDING);
			return new ValueTuple<double, double, double, List<Detail>>(num2, fbStar, fbStarStar, item2);
		}
		private ValueTuple<double, double, double, List<Detail>> BendingStress_Glulam(WoodShape shape, WoodParameters woodParams, CheckType checkType, double Fb, double CD, double Lb, double Length, double KLz, double KLy)
		{
			// In this routine CF is computed only so it can be passed to WetServiceFactor, and it
			// is not multiplied into F'b.
			double stress = NDS2018Spec.SizeFactor(NDS2018Spec.WoodCheck.BENDING, shape, woodParams, checkType);
			double stress2 = NDS2018Spec.WetServiceFactor(NDS2018Spec.WoodCheck.BENDING, shape, woodParams, Fb, stress);
			double stress3 = NDS2018Spec.TemperatureFactor(NDS2018Spec.WoodCheck.BENDING, woodParams);
			double stress4 = NDS2018Spec.VolumeFactor(shape, woodParams, Length, checkType);
			double stress5 = NDS2018Spec.FlatUseFactor(shape, woodParams, checkType == CheckType.WeakFlexure, true);
			double stress6 = NDS2018Spec.CurvatureFactor(shape, woodParams);
			double stress7 = NDS2018Spec.StressInteractionFactor(woodParams);
			double stress8 = this.KfFactor(NDS2018Spec.WoodCheck.BENDING);
			double stress9 = this.PhiFactor(NDS2018Spec.WoodCheck.BENDING);
			List<Detail> list = new List<Detail>();
			// E'min is taken with isWeak true for either check type, but its details are reported
			// only for strong flexure.
			ValueTuple<double, List<Detail>> valueTuple = this.EprimeMin(shape, woodParams, true, KLz, KLy);
			double item = valueTuple.Item1;
			List<Detail> item2 = valueTuple.Item2;
			if (checkType == CheckType.StrongFlexure)
			{
				list.AddRange(item2);
				list.Add(new PhysicalDetail("E'min", ETUnit.STRESS_UNIT, item));
			}
			// Fb* for glulam excludes CV, CL and Cfu; CL is computed from this value.
			double num = Fb * CD * stress2 * stress3 * stress6 * stress7 * stress8 * stress9;
			double stress10 = NDS2018Spec.BeamStabilityFactor(shape, woodParams, item, num, checkType, Lb);
			list.Add(new WoodFactor("CM(Fb)", stress2));
			list.Add(new WoodFactor("Ct", stress3));
			list.Add(new WoodFactor("Cfu", stress5));
			// Cc is read again here; it is the same value as stress6.
			list.Add(new WoodFactor("Cc", NDS2018Spec.CurvatureFactor(shape, woodParams)));
			list.Add(new WoodFactor("CI", stress7));
			this.LRFDDetails(list, NDS2018Spec.WoodCheck.BENDING);
			double fbStar;
			double fbStarStar;
			// CL and CV are not combined; the smaller one is applied. Example: CL 0.95 and CV 0.98
			// take this branch with F'b = num·Cfu·0.95.
			if (stress10 < stress4)
			{
				list.Add(new WoodFactor("CL", stress10));
				double num2 = num * stress5 * stress10;
				// CL branch: fbStar = num·Cfu, fbStarStar = F'b.
				fbStar = num2 / stress10;
				fbStarStar = num2;
				return new ValueTuple<double, double, double, List<Detail>>(num2, fbStar, fbStarStar, list);
			}
			list.Add(new WoodFactor("CV", stress4));
			double num3 = num * stress5 * stress4;
			// CV branch: fbStar = F'b and fbStarStar = F'b / CV.
			fbStar = num3;
			fbStarStar = num3 / stress4;
			return new ValueTuple<double, double, double, List<Detail>>(num3, fbStar, fbStarStar, list);
		}
		/// <summary>
		/// Posts get no beam stability or volume factor, so all three returned stresses are equal.
		/// </summary>
		private ValueTuple<double, double, double, List<Detail>> BendingStress_Post(WoodShape shape, WoodParameters woodParams, CheckType checkType, double Fb, double CD)
		{
			double stress = NDS2018Spec.TemperatureFactor(NDS2018Spec.WoodCheck.BENDING, woodParams);
			double stress2 = NDS2018Spec.ConditionTreatmentFactor(woodParams);
			double stress3 = NDS2018Spec.SizeFactor(NDS2018Spec.WoodCheck.BENDING, shape, woodParams, checkType);
			double stress4 = NDS2018Spec.LoadSharingFactor(woodParams, true);
			double stress5 = this.KfFactor(NDS2018Spec.WoodCheck.BENDING);
			double stress6 = this.PhiFactor(NDS2018Spec.WoodCheck.BENDING);
			double num = Fb * CD * stress * stress2 * stress3 * stress4 * stress5 * stress6;
			List<Detail> list = new List<Detail>
			{
				new WoodFactor("Ct", stress),
				new WoodFactor("Cct", stress2),
				new WoodFactor("CF(Fb)", stress3),
				new WoodFactor("Cls", stress4)
			};
			this.LRFDDetails(list, NDS2018Spec.WoodCheck.BENDING);
			return new ValueTuple<double, double, double, List<Detail>>(num, num, num, list);
		}
		private ValueTuple<double, double, double, List<Detail>> BendingStress_SCL(WoodShape shape, WoodParameters woodParams, CheckType checkType, double Fb, double CD, double Lb, double Length, double KLz, double KLy)
		{
			double stress = NDS2018Spec.SizeFactor(NDS2018Spec.WoodCheck.BENDING, shape, woodParams, checkType);
			double stress2 = NDS2018Spec.WetServiceFactor(NDS2018Spec.WoodCheck.BENDING, shape, woodParams, Fb, stress);
			double stress3 = NDS2018Spec.TemperatureFactor(NDS2018Spec.WoodCheck.BENDING, woodParams);
			double stress4 = NDS2018Spec.RepetitiveMemberFactor(shape, woodParams);
			// The SCL path of VolumeFactor ignores the length, so 0 is passed.
			double stress5 = NDS2018Spec.VolumeFactor(shape, woodParams, 0.0, checkType);
			double stress6 = this.KfFactor(NDS2018Spec.WoodCheck.BENDING);
			double stress7 = this.PhiFactor(NDS2018Spec.WoodCheck.BENDING);
			ValueTuple<double, List<Detail>> valueTuple = this.EprimeMin(shape, woodParams, false, KLz, KLy);
			double item = valueTuple.Item1;
			List<Detail> item2 = valueTuple.Item2;
			// A CV above 1.0 is built into Fb* before CL is computed; otherwise CV is left out
			// here and compared with CL below.
			double num = Fb * CD * stress2 * stress3 * System.Math.Max(stress5, 1.0) * stress4 * stress6 * stress7;
			double stress8 = NDS2018Spec.BeamStabilityFactor(shape, woodParams, item, num, checkType, Lb);
			item2.Add(new PhysicalDetail("E'min", ETUnit.STRESS_UNIT, item));
			item2.Add(new WoodFactor("CM(Fb)", stress2));
			item2.Add(new WoodFactor("Ct", stress3));
			item2.Add(new WoodFactor("Cr", stress4));
			this.LRFDDetails(item2, NDS2018Spec.WoodCheck.BENDING);
			// Example: CV 0.6 (the SCL default) and CL 0.9 give F'b = num·0.6; with CV 1.1 and CL
			// 0.9, F'b = num·0.9 since CV is already inside num.
			double num2 = (stress5 > 1.0) ? (num * stress8) : (num * System.Math.Min(stress8, stress5));
			double fbStar;
			double fbStarStar;
			// Only the factor actually applied by the branch is reported, and the starred values
			// divide that factor back out.
			if (stress5 > 1.0)
			{
				item2.Add(new WoodFactor("CL", stress8));
				item2.Add(new WoodFactor("CV", stress5));
				fbStar = num2 / stress8;
				fbStarStar = num2 / stress5;
				return new ValueTuple<double, double, double, List<Detail>>(num2, fbStar, fbStarStar, item2);
			}
			if (stress8 < stress5)
			{
				item2.Add(new WoodFactor("CL", stress8));
				fbStar = num2 / stress8;
				fbStarStar = num2;
				return new ValueTuple<double, double, double, List<Detail>>(num2, fbStar, fbStarStar, item2);
			}
			item2.Add(new WoodFactor("CV", stress5));
			fbStar = num2;
			fbStarStar = num2 / stress5;
			return new ValueTuple<double, double, double, List<Detail>>(num2, fbStar, fbStarStar, item2);
		}
		/// <summary>
		/// Example: V 900 on an area of 8.25 gives 1.5·900/8.25 ≈ 163.6.
		/// AllowableShearStress_Notched also uses this to turn a reduced strength back into a
		/// stress.
		/// </summary>
		private static double ActualShearStress(double V, double area, WoodMemberType memberType)
		{
			double num = (memberType == WoodMemberType.Post) ? 1.3333333333333333 : 1.5;
			return num * V / area;
		}
		/// <summary>
		/// An unhandled member type throws ArgumentOutOfRangeException.
		/// </summary>
		public NDS2018Spec.AdjustedStress AllowableShearStress(WoodShape shape, IWoodParameters woodParams, double Fv, double CD)
		{
			switch (shape.MemberType)
			{
			case WoodMemberType.VisualLumber:
			case WoodMemberType.MechanicalLumber:
			case WoodMemberType.Timber:
				return this.AllowableShearStress_SawnLumber(shape, woodParams, Fv, CD);
			case WoodMemberType.Glulam:
			case WoodMemberType.SCL:
				return this.AllowableShearStress_GlulamSCL(shape, woodParams, Fv, CD);
			case WoodMemberType.Post:
				return this.AllowableShearStress_Post(shape, woodParams, Fv, CD);
			default:
				throw new ArgumentOutOfRangeException("MemberType", System.String.Format(Resources.AddedANewEnumValue, "WoodMemberType"));
			}
		}
		private NDS2018Spec.AdjustedStress AllowableShearStress_SawnLumber(WoodShape shape, IWoodParameters woodParams, double Fv, double CD)
		{
			// WetServiceFactor ignores the stress and CF arguments for SHEAR, so 0 and 1 are
			// placeholders.
			double stress = NDS2018Spec.WetServiceFactor(NDS2018Spec.WoodCheck.SHEAR, shape, woodParams, 0.0, 1.0);
			double stress2 = NDS2018Spec.TemperatureFactor(NDS2018Spec.WoodCheck.SHEAR, woodParams);
			double stress3 = NDS2018Spec.IncisingFactor(NDS2018Spec.WoodCheck.SHEAR, shape, woodParams);
			double stress4 = this.KfFactor(NDS2018Spec.WoodCheck.SHEAR);
			double stress5 = this.PhiFactor(NDS2018Spec.WoodCheck.SHEAR);
			List<Detail> list = new List<Detail>
			{
				new WoodFactor("CM", stress),
				new WoodFactor("Ct", stress2),
				new WoodFactor("Ci", stress3)
			};
			this.LRFDDetails(list, NDS2018Spec.WoodCheck.SHEAR);
			double num = Fv * CD * stress * stress2 * stress3 * stress4 * stress5;
			// A notched member returns the stress equivalent of the notched strength instead of
			// Fv'.
			if (woodParams.NotchType != NotchType.None)
			{
				return this.AllowableShearStress_Notched(shape, woodParams, num, list);
			}
			return new NDS2018Spec.AdjustedStress(num, list);
		}
		private NDS2018Spec.AdjustedStress AllowableShearStress_GlulamSCL(WoodShape shape, IWoodParameters woodParams, double Fv, double CD)
		{
			double stress = NDS2018Spec.WetServiceFactor(NDS2018Spec.WoodCheck.SHEAR, shape, woodParams, 0.0, 1.0);
			double stress2 = NDS2018Spec.TemperatureFactor(NDS2018Spec.WoodCheck.SHEAR, woodParams);
			// Cvr applies only to glulam, and a CD above 1.6 is treated as impact loading.
			// Example: CD 2.0 with no override gives 0.72.
			double stress3 = (shape.MemberType == WoodMemberType.Glulam) ? NDS2018Spec.ShearReductionFactor(woodParams, CD > 1.6) : 1.0;
			double stress4 = this.KfFactor(NDS2018Spec.WoodCheck.SHEAR);
			double stress5 = this.PhiFactor(NDS2018Spec.WoodCheck.SHEAR);
			List<Detail> list = new List<Detail>
			{
				new WoodFactor("CM", stress),
				new WoodFactor("Ct", stress2),
				new WoodFactor("Cvr", stress3)
			};
			this.LRFDDetails(list, NDS2018Spec.WoodCheck.SHEAR);
			double num = Fv * CD * stress * stress2 * stress3 * stress4 * stress5;
			if (woodParams.NotchType != NotchType.None)
			{
				return this.AllowableShearStress_Notched(shape, woodParams, num, list);
			}
			return new NDS2018Spec.AdjustedStress(num, list);
		}
		private NDS2018Spec.AdjustedStress AllowableShearStress_Post(WoodShape shape, IWoodParameters woodParams, double Fv, double CD)
		{
			double stress = NDS2018Spec.TemperatureFactor(NDS2018Spec.WoodCheck.SHEAR, woodParams);
			double stress2 = NDS2018Spec.ConditionTreatmentFactor(woodParams);
			double stress3 = this.KfFactor(NDS2018Spec.WoodCheck.SHEAR);
			double stress4 = this.PhiFactor(NDS2018Spec.WoodCheck.SHEAR);
			List<Detail> list = new List<Detail>
			{
				new WoodFactor("Ct", stress),
				new WoodFactor("Cct", stress2)
			};
			this.LRFDDetails(list, NDS2018Spec.WoodCheck.SHEAR);
			double num = Fv * CD * stress * stress2 * stress3 * stress4;
			if (woodParams.NotchType != NotchType.None)
			{
				return this.AllowableShearStress_Notched(shape, woodParams, num, list);
			}
			return new NDS2018Spec.AdjustedStress(num, list);
		}
		/// <summary>
		/// Turns Vr' back into a stress with the same 1.5/A or 4/3/A rule CheckShear uses, so the
		/// two sides stay comparable; Fv' and Vr' are added to the caller's list.
		/// </summary>
		private NDS2018Spec.AdjustedStress AllowableShearStress_Notched(WoodShape shape, IWoodParameters woodParams, double FvPrime, ICollection<Detail> details)
		{
			double num = this.NotchedShearStrength(shape, woodParams, FvPrime);
			double stress = NDS2018Spec.ActualShearStress(num, shape.Area, shape.MemberType);
			details.Add(new PhysicalDetail("Fv'", ETUnit.STRESS_UNIT, FvPrime));
			details.Add(new PhysicalDetail("Vr'", ETUnit.FORCE_UNIT, num));
			return new NDS2018Spec.AdjustedStress(stress, details);
		}
		private double NotchedShearStrength(WoodShape shape, IWoodParameters woodParams, double FvPrime)
		{
			if (shape.MemberType != WoodMemberType.Post)
			{
				// Every non-post member is treated as rectangular.
				return NDS2018Spec.NotchedShearStrength_Rectangle(shape, woodParams, FvPrime);
			}
			return this.NotchedShearStrength_Round(shape, woodParams, FvPrime);
		}
		private static double NotchedShearStrength_Rectangle(WoodShape shape, IWoodParameters woodParams, double FvPrime)
		{
			// A notch at or beyond the full depth leaves no section, and the strength is 0.
			double num = shape.ActualD - woodParams.NotchDepth;
			double actualD = shape.ActualD;
			double actualB = shape.ActualB;
			if (num <= 0.0)
			{
				return 0.0;
			}
			switch (woodParams.NotchType)
			{
			case NotchType.None:
				return FvPrime;
			case NotchType.TensionFace:
				// Example: Fv' 180, b 1.5, d 9.25 and notch 1.25 give dn = 8 and Vr' =
				// 2/3·180·1.5·8·(8/9.25)² ≈ 1077; with an area of 13.875 that converts to about
				// 116 as a stress.
				return 0.6666666666666666 * FvPrime * actualB * num * System.Math.Pow(num / actualD, 2.0);
			case NotchType.CompressionFace:
			{
				double notchOffset = woodParams.NotchOffset;
				// An offset beyond dn is treated as the plain remaining section.
				if (notchOffset > num)
				{
					return 0.6666666666666666 * FvPrime * actualB * num;
				}
				// Example: d 9.25, dn 8, offset 2 give 9.25 − (1.25/8)·2 = 8.9375 as the effective
				// depth.
				return 0.6666666666666666 * FvPrime * actualB * (actualD - (actualD - num) / num * notchOffset);
			}
			default:
				throw new ArgumentOutOfRangeException("NotchType", System.String.Format(Resources.AddedANewEnumValue, "NotchType"));
			}
		}
		private double NotchedShearStrength_Round(WoodShape shape, IWoodParameters woodParams, double FvPrime)
		{
			NDS2018Spec.RoundNotchState state;
			state.shape = shape;
			// Remaining depth below the notch; zero or less returns 0 strength.
			state.dn = state.shape.ActualD - woodParams.NotchDepth;
			state.d = state.shape.ActualD;
			if (state.dn <= 0.0)
			{
				return 0.0;
			}
			switch (woodParams.NotchType)
			{
			case NotchType.None:
				return FvPrime;
			case NotchType.TensionFace:
			{
				// The round case uses the remaining segment area in place of b·dn.
				double num = NDS2018Spec.NotchedRoundShearArea(ref state);
				return 0.6666666666666666 * FvPrime * num * System.Math.Pow(state.dn / state.d, 2.0);
			}
			case NotchType.CompressionFace:
				// A compression-face notch on a post yields zero strength, so its shear check
				// fails for any nonzero load.
				return 0.0;
			default:
				throw new ArgumentOutOfRangeException("NotchType", System.String.Format(Resources.AddedANewEnumValue, "NotchType"));
			}
		}
		public NDS2018Spec.AdjustedStress AllowableTensionStress(WoodShape shape, IWoodParameters woodParams, double CD)
		{
			double fT = shape.Ft();
			switch (shape.MemberType)
			{
			case WoodMemberType.VisualLumber:
			case WoodMemberType.MechanicalLumber:
			case WoodMemberType.Timber:
				return this.AllowableTensionStress_SawnLumber(shape, woodParams, fT, CD);
			case WoodMemberType.Glulam:
				return this.AllowableTensionStress_Glulam(shape, woodParams, fT, CD);
			case WoodMemberType.SCL:
				return this.AllowableTensionStress_SCL(shape, woodParams, fT, CD);
			case WoodMemberType.Post:
				// Posts return shape.Ft() as is, with no factors, no CD and no details.
				return new NDS2018Spec.AdjustedStress(fT, Enumerable.Empty<Detail>());
			default:
				throw new ArgumentOutOfRangeException("MemberType", System.String.Format(Resources.AddedANewEnumValue, "WoodMemberType"));
			}
		}
		private NDS2018Spec.AdjustedStress AllowableTensionStress_SawnLumber(WoodShape shape, IWoodParameters woodParams, double Ft, double CD)
		{
			double stress = NDS2018Spec.TemperatureFactor(NDS2018Spec.WoodCheck.TENSION, woodParams);
			double stress2 = NDS2018Spec.SizeFactor(NDS2018Spec.WoodCheck.TENSION, shape, woodParams, CheckType.Axial);
			// The tension row of WetServiceFactor does not read the stress or CF arguments.
			double stress3 = NDS2018Spec.WetServiceFactor(NDS2018Spec.WoodCheck.TENSION, shape, woodParams, 0.0, stress2);
			double stress4 = NDS2018Spec.IncisingFactor(NDS2018Spec.WoodCheck.TENSION, shape, woodParams);
			double stress5 = this.KfFactor(NDS2018Spec.WoodCheck.TENSION);
			double stress6 = this.PhiFactor(NDS2018Spec.WoodCheck.TENSION);
			List<Detail> list = new List<Detail>
			{
				new WoodFactor("CM(Ft)", stress3),
				new WoodFactor("Ct", stress),
				new WoodFactor("CF(Ft)", stress2),
				new WoodFactor("Ci", stress4)
			};
			this.LRFDDetails(list, NDS2018Spec.WoodCheck.TENSION);
			return new NDS2018Spec.AdjustedStress(Ft * CD * stress3 * stress * stress2 * stress4 * stress5 * stress6, list);
		}
		private NDS2018Spec.AdjustedStress AllowableTensionStress_Glulam(WoodShape shape, IWoodParameters woodParams, double Ft, double CD)
		{
			double stress = NDS2018Spec.TemperatureFactor(NDS2018Spec.WoodCheck.TENSION, woodParams);
			double stress2 = NDS2018Spec.WetServiceFactor(NDS2018Spec.WoodCheck.TENSION, shape, woodParams, 0.0, 1.0);
			double stress3 = this.KfFactor(NDS2018Spec.WoodCheck.TENSION);
			double stress4 = this.PhiFactor(NDS2018Spec.WoodCheck.TENSION);
			List<Detail> list = new List<Detail>
			{
				new WoodFactor("CM(Ft)", stress2),
				new WoodFactor("Ct", stress)
			};
			this.LRFDDetails(list, NDS2018Spec.WoodCheck.TENSION);
			return new NDS2018Spec.AdjustedStress(Ft * CD * stress2 * stress * stress3 * stress4, list);
		}
		private NDS2018Spec.AdjustedStress AllowableTensionStress_SCL(WoodShape shape, IWoodParameters woodParams, double Ft, double CD)
		{
			double stress = NDS2018Spec.TemperatureFactor(NDS2018Spec.WoodCheck.TENSION, woodParams);
			double stress2 = NDS2018Spec.WetServiceFactor(NDS2018Spec.WoodCheck.TENSION, shape, woodParams, 0.0, 1.0);
			// The SCL path of VolumeFactor returns shape.SCLCv, or 0.6 when that is null, unless
			// CVOverride is set.
			double stress3 = NDS2018Spec.VolumeFactor(shape, woodParams, 0.0, CheckType.Axial);
			double stress4 = this.KfFactor(NDS2018Spec.WoodCheck.TENSION);
			double stress5 = this.PhiFactor(NDS2018Spec.WoodCheck.TENSION);
			List<Detail> list = new List<Detail>
			{
				new WoodFactor("CM(Ft)", stress2),
				new WoodFactor("Ct", stress),
				new WoodFactor("CV", stress3)
			};
			this.LRFDDetails(list, NDS2018Spec.WoodCheck.TENSION);
			return new NDS2018Spec.AdjustedStress(Ft * CD * stress2 * stress * stress3 * stress4 * stress5, list);
		}
		private NDS2018Spec.AdjustedStress AllowableBearingStress(WoodShape shape, WoodParameters woodParams, double lb)
		{
			NDS2018Spec.BearingState state;
			state.shape = shape;
			state.woodParams = woodParams;
			// Ctotal must start at 1.0 because the family routines multiply into it.
			state.Ctotal = 1.0;
			state.Ct = NDS2018Spec.TemperatureFactor(NDS2018Spec.WoodCheck.BEARING, state.woodParams);
			state.CM = NDS2018Spec.WetServiceFactor(NDS2018Spec.WoodCheck.BEARING, state.shape, state.woodParams, 0.0, 1.0);
			state.Cb = NDS2018Spec.BearingAreaFactor(state.woodParams, lb);
			state.details = new List<Detail>();
			// The family routine decides which of CM, Ct, Cb and its own factors enter Ctotal; the
			// ref pass keeps its updates.
			switch (state.shape.MemberType)
			{
			case WoodMemberType.VisualLumber:
			case WoodMemberType.MechanicalLumber:
			case WoodMemberType.Timber:
				NDS2018Spec.BearingFactors_SawnLumber(ref state);
				break;
			case WoodMemberType.Glulam:
			case WoodMemberType.SCL:
				NDS2018Spec.BearingFactors_GlulamSCL(ref state);
				break;
			case WoodMemberType.Post:
				NDS2018Spec.BearingFactors_Post(ref state);
				break;
			default:
				throw new IXRARIXException("added a new WoodMemberType");
			}
			double stress = this.KfFactor(NDS2018Spec.WoodCheck.BEARING);
			double stress2 = this.PhiFactor(NDS2018Spec.WoodCheck.BEARING);
			this.LRFDDetails(state.details, NDS2018Spec.WoodCheck.BEARING);
			// No load duration factor enters bearing; the Fcp value depends on the bearing
			// direction and which side the tension flange is on.
			return new NDS2018Spec.AdjustedStress(state.shape.Fcp(state.woodParams.BearingForceIsVy, state.woodParams.TensionFlangeOnBottom) * state.Ctotal * stress * stress2, state.details);
		}
		/// <summary>
		/// E' has no Kf or phi; only E'min gets them.
		/// </summary>
		private static ValueTuple<double, IEnumerable<Detail>> Eprime(WoodShape shape, WoodParameters woodParams, bool isWeak)
		{
			double e = shape.E(isWeak);
			switch (shape.MemberType)
			{
			case WoodMemberType.VisualLumber:
			case WoodMemberType.MechanicalLumber:
			case WoodMemberType.Timber:
				return NDS2018Spec.Eprime_SawnLumber(shape, woodParams, e, isWeak);
			case WoodMemberType.Post:
				return NDS2018Spec.Eprime_Post(woodParams, e);
			case WoodMemberType.Glulam:
			case WoodMemberType.SCL:
				return NDS2018Spec.Eprime_GlulamSCL(shape, woodParams, e);
			default:
				throw new ArgumentOutOfRangeException("MemberType", System.String.Format(Resources.AddedANewEnumValue, "WoodMemberType"));
			}
		}
		private static ValueTuple<double, IEnumerable<Detail>> Eprime_SawnLumber(WoodShape shape, WoodParameters woodParams, double E, bool isWeak)
		{
			// The MODULUS_OF_E row of WetServiceFactor does not read the stress argument, so 2000
			// has no effect.
			double stress = NDS2018Spec.WetServiceFactor(NDS2018Spec.WoodCheck.MODULUS_OF_E, shape, woodParams, 2000.0, 1.0);
			double stress2 = NDS2018Spec.TemperatureFactor(NDS2018Spec.WoodCheck.MODULUS_OF_E, woodParams);
			double stress3 = NDS2018Spec.IncisingFactor(NDS2018Spec.WoodCheck.MODULUS_OF_E, shape, woodParams);
			// With fb false, flat use affects E only for beam-and-stringer timber of grade No.1
			// (0.9); lumber and glulam get 1.0.
			double stress4 = NDS2018Spec.FlatUseFactor(shape, woodParams, isWeak, false);
			double item = E * stress * stress2 * stress3 * stress4;
			List<Detail> item2 = new List<Detail>
			{
				new WoodFactor("CM(E)", stress),
				new WoodFactor("Ct", stress2),
				new WoodFactor("Ci", stress3),
				new WoodFactor("Cfu", stress4)
			};
			return new ValueTuple<double, IEnumerable<Detail>>(item, item2);
		}
		private static ValueTuple<double, IEnumerable<Detail>> Eprime_Post(WoodParameters woodParams, double E)
		{
			double stress = NDS2018Spec.TemperatureFactor(NDS2018Spec.WoodCheck.MODULUS_OF_E, woodParams);
			double item = E * stress;
			List<Detail> item2 = new List<Detail>
			{
				new WoodFactor("Ct", stress)
			};
			return new ValueTuple<double, IEnumerable<Detail>>(item, item2);
		}
		private static ValueTuple<double, IEnumerable<Detail>> Eprime_GlulamSCL(WoodShape shape, WoodParameters woodParams, double E)
		{
			double stress = NDS2018Spec.WetServiceFactor(NDS2018Spec.WoodCheck.MODULUS_OF_E, shape, woodParams, 2000.0, 1.0);
			double stress2 = NDS2018Spec.TemperatureFactor(NDS2018Spec.WoodCheck.MODULUS_OF_E, woodParams);
			double item = E * stress * stress2;
			List<Detail> item2 = new List<Detail>
			{
				new WoodFactor("CM(E)", stress),
				new WoodFactor("Ct", stress2)
			};
			return new ValueTuple<double, IEnumerable<Detail>>(item, item2);
		}
		/// <summary>
		/// Unlike Eprime, this includes Kf and phi for the LRFD instance; KLz and KLy matter only
		/// to the sawn-lumber branch through CT.
		/// </summary>
		private ValueTuple<double, List<Detail>> EprimeMin(WoodShape shape, WoodParameters woodParams, bool isWeak, double KLz, double KLy)
		{
			double emin = shape.Emin(isWeak);
			switch (shape.MemberType)
			{
			case WoodMemberType.VisualLumber:
			case WoodMemberType.MechanicalLumber:
			case WoodMemberType.Timber:
				return this.EminPrime_SawnLumber(shape, woodParams, emin, isWeak, KLz, KLy);
			case WoodMemberType.Post:
				return this.EminPrime_Post(woodParams, emin);
			case WoodMemberType.Glulam:
			case WoodMemberType.SCL:
				return this.EminPrime_GlulamSCL(shape, woodParams, emin);
			default:
				throw new ArgumentOutOfRangeException("MemberType", System.String.Format(Resources.AddedANewEnumValue, "WoodMemberType"));
			}
		}
		private ValueTuple<double, List<Detail>> EminPrime_SawnLumber(WoodShape shape, WoodParameters woodParams, double Emin, bool isWeak, double KLz, double KLy)
		{
			double stress = NDS2018Spec.WetServiceFactor(NDS2018Spec.WoodCheck.MIN_MODULUS_OF_E, shape, woodParams, 2000.0, 1.0);
			double stress2 = NDS2018Spec.TemperatureFactor(NDS2018Spec.WoodCheck.MIN_MODULUS_OF_E, woodParams);
			double stress3 = NDS2018Spec.IncisingFactor(NDS2018Spec.WoodCheck.MIN_MODULUS_OF_E, shape, woodParams);
			double stress4 = NDS2018Spec.BucklingStiffnessFactor(shape, woodParams, KLz, KLy);
			double stress5 = NDS2018Spec.FlatUseFactor(shape, woodParams, isWeak, false);
			double stress6 = this.KfFactor(NDS2018Spec.WoodCheck.MIN_MODULUS_OF_E);
			double stress7 = this.PhiFactor(NDS2018Spec.WoodCheck.MIN_MODULUS_OF_E);
			double item = Emin * stress * stress2 * stress3 * stress4 * stress5 * stress6 * stress7;
			List<Detail> list = new List<Detail>
			{
				new WoodFactor("CM(E)", stress),
				new WoodFactor("Ct", stress2),
				new WoodFactor("Ci", stress3),
				new WoodFactor("CT", stress4),
				new WoodFactor("Cfu", stress5)
			};
			this.LRFDDetails(list, NDS2018Spec.WoodCheck.MIN_MODULUS_OF_E);
			return new ValueTuple<double, List<Detail>>(item, list);
		}
		private ValueTuple<double, List<Detail>> EminPrime_Post(WoodParameters woodParams, double Emin)
		{
			double stress = NDS2018Spec.TemperatureFactor(NDS2018Spec.WoodCheck.MIN_MODULUS_OF_E, woodParams);
			double stress2 = this.KfFactor(NDS2018Spec.WoodCheck.MIN_MODULUS_OF_E);
			double stress3 = this.PhiFactor(NDS2018Spec.WoodCheck.MIN_MODULUS_OF_E);
			double item = Emin * stress * stress2 * stress3;
			List<Detail> list = new List<Detail>
			{
				new WoodFactor("Ct", stress)
			};
			this.LRFDDetails(list, NDS2018Spec.WoodCheck.MIN_MODULUS_OF_E);
			return new ValueTuple<double, List<Detail>>(item, list);
		}
		private ValueTuple<double, List<Detail>> EminPrime_GlulamSCL(WoodShape shape, WoodParameters woodParams, double Emin)
		{
			double stress = NDS2018Spec.WetServiceFactor(NDS2018Spec.WoodCheck.MIN_MODULUS_OF_E, shape, woodParams, 2000.0, 1.0);
			double stress2 = NDS2018Spec.TemperatureFactor(NDS2018Spec.WoodCheck.MIN_MODULUS_OF_E, woodParams);
			double stress3 = this.KfFactor(NDS2018Spec.WoodCheck.MIN_MODULUS_OF_E);
			double stress4 = this.PhiFactor(NDS2018Spec.WoodCheck.MIN_MODULUS_OF_E);
			double item = Emin * stress * stress2 * stress3 * stress4;
			List<Detail> list = new List<Detail>
			{
				new WoodFactor("CM(E)", stress),
				new WoodFactor("Ct", stress2)
			};
			this.LRFDDetails(list, NDS2018Spec.WoodCheck.MIN_MODULUS_OF_E);
			return new ValueTuple<double, List<Detail>>(item, list);
		}
		/// <summary>
		/// The net area removes NumBolts·BoltHoleDiameter·ActualB and is floored at 0. Example:
		/// 8.25 − 2·0.5625·1.5 = 6.5625. A floor of 0 makes the callers' divisions infinite, or NaN
		/// when Fx is 0.
		/// </summary>
		private double CalculateAxialArea(WoodShape shape, WoodParameters woodParams)
		{
			if (!woodParams.ConfigParams.UseBoltHoleReduction)
			{
				return shape.Area;
			}
			return System.Math.Max(shape.Area - woodParams.ConfigParams.NumBolts * woodParams.ConfigParams.BoltHoleDiameter * shape.ActualB, 0.0);
		}
		private CheckUnity CombinedBendingAndTension(WoodShape shape, WoodParameters woodParams, double Fx, double CD, double fbz, double fby, double Fbz1Star, double Fbz2Star, double Fby1Star, double Fby2Star)
		{
			// Runs the full tension check again to get its ratio and details.
			CheckUnity checkUnity = this.CheckTension(shape, woodParams, Fx, CD);
			double num = Fx / this.CalculateAxialArea(shape, woodParams);
			// The first interaction adds the tension ratio to fbz/Fbz* and fby/Fby*. Example: 0.3
			// + 800/1600 + 0 = 0.8.
			CheckUnity checkUnity2 = new CheckUnity(checkUnity.Ratio + fbz / Fbz1Star + fby / Fby1Star, "3.9-1").WithDetails(checkUnity.Details);
			// The second interaction on each axis: |(fb − ft)/Fb**|.
			CheckUnity checkUnity3 = new CheckUnity(System.Math.Abs((fbz - num) / Fbz2Star), "3.9-2 Strong");
			CheckUnity checkUnity4 = new CheckUnity(System.Math.Abs((fby - num) / Fby2Star), "3.9-2 Weak");
			// Returns whichever of the three results CheckUnityComparer ranks worst.
			return CheckUnityComparer.Worst(new CheckUnity[]
			{
				checkUnity2,
				checkUnity3,
				checkUnity4
			});
		}
		private CheckUnity CombinedBendingAndCompression(WoodShape shape, WoodParameters woodParams, double Fx, double CD, double KLz, double KLy, double Lbz, double fbz, double fby, double Fbz_prime, double Fby_prime)
		{
			// Uses the explicit conversion of the compression CheckUnity to double; that value is
			// squared below.
			double compressionRatio = (double)this.CheckCompression(shape, woodParams, Fx, CD, KLz, KLy);
			ValueTuple<double, List<Detail>> valueTuple = this.EprimeMin(shape, woodParams, true, KLz, KLy);
			double item = valueTuple.Item1;
			List<Detail> item2 = valueTuple.Item2;
			ValueTuple<double, List<Detail>> valueTuple2 = this.EprimeMin(shape, woodParams, false, KLz, KLy);
			double item3 = valueTuple2.Item1;
			// The lower E'min of the two axes is used for all three Euler stresses.
			double val = System.Math.Min(item, item3);
			ValueTuple<double, double> valueTuple3 = NDS2018Spec.BucklingDimensions(shape);
			double item4 = valueTuple3.Item1;
			double item5 = valueTuple3.Item2;
			// The 0.01 floor keeps a zero effective length from dividing by zero below.
			double val2 = System.Math.Max(KLz / item4, 0.01);
			double val3 = System.Math.Max(KLy / item5, 0.01);
			double val4 = System.Math.Abs(Fx / this.CalculateAxialArea(shape, woodParams));
			// FcE1 uses the larger section dimension and FcE2 the smaller.
			double num = 0.822 * val / System.Math.Pow(val2, 2.0);
			double num2 = 0.822 * val / System.Math.Pow(val3, 2.0);
			double slenderness = NDS2018Spec.BeamSlendernessRatio(shape, woodParams, Lbz);
			// FbE = 1.2·E'min / RB², with RB from the strong-axis unbraced length Lbz.
			double num3 = 1.2 * val / System.Math.Pow(slenderness, 2.0);
			string text = "3.9-3";
			double val5 = compressionRatio * compressionRatio;
			double val6 = val4 / num;
			// The fbz term is amplified by 1/(1 − fc/FcE1).
			double val7 = fbz / (Fbz_prime * (1.0 - val6));
			double val8 = val4 / num2 + System.Math.Pow(fbz / num3, 2.0);
			// The fby term is amplified by 1/(1 − (fc/FcE2 + (fbz/FbE)²)).
			double val9 = fby / (Fby_prime * (1.0 - val8));
			double num4 = val5 + val7 + val9;
			// Once either amplifier denominator reaches zero or below, the result is forced to 100
			// and a text detail records the offending ratio.
			if (val6 > 1.0)
			{
				num4 = 100.0;
				item2.Add(new TextDetail(System.String.Format("Member overloaded: fc/FcEz = {0:f2}, equation 3.9-3 is undefined.", val6)));
			}
			if (val8 > 1.0)
			{
				num4 = 100.0;
				item2.Add(new TextDetail(System.String.Format("Member overloaded: fc/FcEy + (fbz/FbE)^2 = {0:f2}, equation 3.9-3 is undefined.", val8)));
			}
			// The second equation is fc/FcE2 + (fbz/FbE)² and replaces the first only when larger.
			// Example: 0.3 + 0.5² = 0.55.
			double num5 = val4 / num2 + System.Math.Pow(fbz / num3, 2.0);
			if (num5 > num4)
			{
				text = "3.9-4";
				num4 = num5;
			}
			return new CheckUnity(num4, text).WithDetail("FcE1", num, ETUnit.STRESS_UNIT).WithDetail("FcE2", num2, ETUnit.STRESS_UNIT).WithDetail("FbE", num3, ETUnit.STRESS_UNIT).WithDetail("E'min", val, ETUnit.STRESS_UNIT).WithDetails(item2);
		}
		/// <summary>
		/// RB = √(le·d/b²) with d the larger and b the smaller section dimension; an le below 1.0
		/// gives 1.0. Example: le 200, d 9.25, b 1.5 gives √(1850/2.25) ≈ 28.7.
		/// </summary>
		private static double BeamSlendernessRatio(WoodShape shape, WoodParameters woodParams, double Lb)
		{
			ValueTuple<double, double> valueTuple = NDS2018Spec.BucklingDimensions(shape);
			double item = valueTuple.Item1;
			double item2 = valueTuple.Item2;
			double num = NDS2018Spec.BeamEffectiveLength(woodParams, item, Lb);
			if (num >= 1.0)
			{
				return System.Math.Sqrt(num * item / System.Math.Pow(item2, 2.0));
			}
			return 1.0;
		}
		/// <summary>
		/// Cantilevers and other beams use separate tables; several patterns switch formulas at
		/// lu/d = 7, and unlisted patterns fall back to DefaultBeamEffectiveLength.
		/// </summary>
		private static double BeamEffectiveLength(WoodParameters woodParams, double d, double lu)
		{
			if (woodParams.BeamType == WoodBeamType.Cantilever)
			{
				switch (woodParams.LoadingPattern)
				{
				case LoadingPattern.Uniform:
					if (lu / d < 7.0)
					{
						return 1.33 * lu;
					}
					return 0.9 * lu + 3.0 * d;
				case LoadingPattern.PointAtEnd:
					if (lu / d < 7.0)
					{
						return 1.87 * lu;
					}
					return 1.44 * lu + 3.0 * d;
				}
				return NDS2018Spec.DefaultBeamEffectiveLength(lu, d);
			}
			switch (woodParams.LoadingPattern)
			{
			case LoadingPattern.Uniform:
				if (lu / d < 7.0)
				{
					return 2.06 * lu;
				}
				// Example: lu 96 and d 9.25 give lu/d ≈ 10.4, so le = 1.63·96 + 3·9.25 ≈ 184.2.
				return 1.63 * lu + 3.0 * d;
			case LoadingPattern.PointAtCenterNoSupport:
				if (lu / d < 7.0)
				{
					return 1.8 * lu;
				}
				return 1.37 * lu + 3.0 * d;
			case LoadingPattern.PointAtCenterWithSupport:
				return 1.11 * lu;
			case LoadingPattern.TwoPointsWithSupport:
			case LoadingPattern.FourPointsWithSupport:
				return 1.68 * lu;
			case LoadingPattern.ThreePointsWithSupport:
				return 1.54 * lu;
			case LoadingPattern.FivePointsWithSupport:
				return 1.73 * lu;
			case LoadingPattern.SixPointsWithSupport:
				return 1.78 * lu;
			case LoadingPattern.SevenOrMorePointsWithSupport:
			case LoadingPattern.EqualEndMoments:
				return 1.84 * lu;
			}
			return NDS2018Spec.DefaultBeamEffectiveLength(lu, d);
		}
		/// <summary>
		/// Returns (larger, smaller) actual dimensions; a post uses the side of a square with the
		/// same area for both. Example: an area of 78.54 gives about 8.86.
		/// </summary>
		private static ValueTuple<double, double> BucklingDimensions(WoodShape shape)
		{
			if (shape.MemberType != WoodMemberType.Post)
			{
				return new ValueTuple<double, double>(System.Math.Max(shape.ActualD, shape.ActualB), System.Math.Min(shape.ActualD, shape.ActualB));
			}
			return new ValueTuple<double, double>(System.Math.Sqrt(shape.Area), System.Math.Sqrt(shape.Area));
		}
		/// <summary>
		/// Precedence is CMOverride, then 1.0 for dry members, then the table for the member family
		/// and check.
		/// </summary>
		private static double WetServiceFactor(NDS2018Spec.WoodCheck mode, WoodShape shape, IWoodParameters woodParams, double stress, double CF)
		{
			if (woodParams.CMOverride.HasValue)
			{
				return woodParams.CMOverride.Value;
			}
			if (woodParams.MoistureCondition == WoodMoisture.Dry)
			{
				return 1.0;
			}
			switch (shape.MemberType)
			{
			case WoodMemberType.VisualLumber:
			case WoodMemberType.MechanicalLumber:
				switch (mode)
				{
				case NDS2018Spec.WoodCheck.BENDING:
					// Bending compares the reference value times CF with 1.15. Example: 0.9·1.3 =
					// 1.17 gives 0.85.
					if (stress * CF <= 1.15)
					{
						return 1.0;
					}
					return 0.85;
				case NDS2018Spec.WoodCheck.TENSION:
					return 1.0;
				case NDS2018Spec.WoodCheck.SHEAR:
					return 0.97;
				case NDS2018Spec.WoodCheck.BEARING:
					return 0.67;
				case NDS2018Spec.WoodCheck.COMPRESSION:
					// The 0.75 threshold applies only to visual lumber; wet mechanical lumber
					// always gets 0.8 in compression.
					if (stress * CF <= 0.75 && shape.MemberType == WoodMemberType.VisualLumber)
					{
						return 1.0;
					}
					return 0.8;
				case NDS2018Spec.WoodCheck.MODULUS_OF_E:
				case NDS2018Spec.WoodCheck.MIN_MODULUS_OF_E:
					return 0.9;
				default:
					throw new ArgumentOutOfRangeException("mode", System.String.Format(Resources.AddedANewEnumValue, "WoodCheck"));
				}
			case WoodMemberType.Timber:
				// Wet southern-pine timber gets 1.0 for every check.
				if (shape.IsSouthernPine)
				{
					return 1.0;
				}
				switch (mode)
				{
				case NDS2018Spec.WoodCheck.BEARING:
					return 0.67;
				case NDS2018Spec.WoodCheck.COMPRESSION:
					return 0.91;
				default:
					return 1.0;
				}
			case WoodMemberType.Glulam:
				switch (mode)
				{
				case NDS2018Spec.WoodCheck.BENDING:
				case NDS2018Spec.WoodCheck.TENSION:
					return 0.8;
				case NDS2018Spec.WoodCheck.SHEAR:
					return 0.875;
				case NDS2018Spec.WoodCheck.BEARING:
					return 0.53;
				case NDS2018Spec.WoodCheck.COMPRESSION:
					return 0.73;
				case NDS2018Spec.WoodCheck.MODULUS_OF_E:
				case NDS2018Spec.WoodCheck.MIN_MODULUS_OF_E:
					return 0.833;
				default:
					throw new ArgumentOutOfRangeException("mode", System.String.Format(Resources.AddedANewEnumValue, "WoodCheck"));
				}
			// Wet posts and SCL get no reduction.
			case WoodMemberType.Post:
			case WoodMemberType.SCL:
				return 1.0;
			default:
				throw new ArgumentOutOfRangeException("MemberType", System.String.Format(Resources.AddedANewEnumValue, "WoodMemberType"));
			}
		}
		/// <summary>
		/// Precedence is CtempOverride, then Warm, then Hot; any other temperature gives 1.0.
		/// </summary>
		private static double TemperatureFactor(NDS2018Spec.WoodCheck mode, IWoodParameters woodParams)
		{
			if (woodParams.CtempOverride.HasValue)
			{
				return woodParams.CtempOverride.Value;
			}
			if (woodParams.Temperature == WoodTemp.Warm)
			{
				switch (mode)
				{
				case NDS2018Spec.WoodCheck.TENSION:
				case NDS2018Spec.WoodCheck.MODULUS_OF_E:
				case NDS2018Spec.WoodCheck.MIN_MODULUS_OF_E:
					// For tension, E and Emin the switch breaks out to the shared 0.9 below; other
					// checks depend on moisture.
					break;
				default:
					if (woodParams.MoistureCondition == WoodMoisture.Dry)
					{
						return 0.8;
					}
					return 0.7;
				}
				return 0.9;
			}
			if (woodParams.Temperature != WoodTemp.Hot)
			{
				return 1.0;
			}
			switch (mode)
			{
			case NDS2018Spec.WoodCheck.TENSION:
			case NDS2018Spec.WoodCheck.MODULUS_OF_E:
			case NDS2018Spec.WoodCheck.MIN_MODULUS_OF_E:
				break;
			default:
				if (woodParams.MoistureCondition == WoodMoisture.Dry)
				{
					return 0.7;
				}
				return 0.5;
			}
			return 0.9;
		}
		private static double BeamStabilityFactor(WoodShape shape, WoodParameters woodParams, double EminPrime, double FbStar, CheckType checkType, double Lb)
		{
			// A zero Fb* returns 1.0 before the ratio below would divide by it.
			if (DoubleUtility.IsZero(FbStar))
			{
				return 1.0;
			}
			if (woodParams.CData.Factors.IsFactorOverriden(CFactor.CL))
			{
				return woodParams.CData.Factors.Info(CFactor.CL).Value.GetValueOrDefault();
			}
			if (shape.MemberType == WoodMemberType.Post)
			{
				return 1.0;
			}
			// Posts and weak-axis bending get no lateral-torsional reduction.
			if (checkType == CheckType.WeakFlexure)
			{
				return 1.0;
			}
			double num = 1.2 * EminPrime;
			double num2 = System.Math.Pow(NDS2018Spec.BeamSlendernessRatio(shape, woodParams, Lb), 2.0);
			double num3 = num / num2 / FbStar;
			// CL from the ratio FbE/Fb*. Example: E'min 580000 and RB 28.67 give FbE ≈ 847; with
			// Fb* 1500 the ratio is about 0.565 and CL ≈ 0.534.
			return (1.0 + num3) / 1.9 - System.Math.Sqrt(System.Math.Pow((1.0 + num3) / 1.9, 2.0) - num3 / 0.95);
		}
		private static double BucklingStiffnessFactor(WoodShape shape, WoodParameters woodParams, double KLz, double KLy)
		{
			// The CT option stored in CData selects ignore, calculate or override; any other
			// option throws.
			switch (woodParams.CData.Factors.Info(CFactor.CT).UseOption)
			{
			case CFactorOption.Ignore:
				return 1.0;
			case CFactorOption.Calculate:
				return NDS2018Spec.CalculateBucklingStiffnessFactor(shape, woodParams, KLz, KLy);
			case CFactorOption.Override:
				return woodParams.CData.Factors.Info(CFactor.CT).Value.GetValueOrDefault();
			default:
				throw new IXRARIXException("Buckling Stiffness Factor not recognized");
			}
		}
		private static double CalculateBucklingStiffnessFactor(WoodShape shape, WoodParameters woodParams, double KLz, double KLy)
		{
			NDS2018Spec.BucklingState state;
			state.shape = shape;
			// Only members of at most 2 nominal width and 4 nominal depth get a calculated CT.
			if (state.shape.NominalB > 2.0 || state.shape.NominalD > 4.0)
			{
				return 1.0;
			}
			WoodMemberType memberType = state.shape.MemberType;
			if (memberType != WoodMemberType.VisualLumber && memberType != WoodMemberType.MechanicalLumber && memberType != WoodMemberType.Timber)
			{
				return 1.0;
			}
			// The shorter effective length is used, capped at 96.
			double value = System.Math.Min(System.Math.Min(KLz, KLy), 96.0);
			double num = (woodParams.CData.KM == WoodKM.TwentyThreeHundred) ? 2300.0 : 1200.0;
			double num2 = state.shape.E(false);
			double num3 = num * value;
			// For the sawn members that reach this point, KT is 0.75 for mechanical lumber and
			// 0.59 otherwise, multiplied by shape.E(false).
			double num4 = NDS2018Spec.BucklingStiffnessKT(ref state) * num2;
			if (num4 > 0.0)
			{
				// Example: lengths of 120 cap to 96, KM 1200 and E 1,400,000 with KT 0.59 give 1 +
				// 115200/826000 ≈ 1.139.
				return 1.0 + num3 / num4;
			}
			return 1.0;
		}
		private static double SizeFactor(NDS2018Spec.WoodCheck mode, WoodShape shape, IWoodParameters woodParams, CheckType checkType)
		{
			return NDS2018Spec.SizeFactor(mode, shape.MemberType, shape.NominalD, shape.NominalB, shape.ActualD, shape.IsSouthernPine, shape.VisualGradeName, woodParams, checkType);
		}
		private static double SizeFactor(NDS2018Spec.WoodCheck mode, WoodMemberType memberType, double nominalD, double nominalB, double actualD, bool isSouthernPine, string visualGradeName, IWoodParameters woodParams, CheckType checkType)
		{
			// CFOverride is honored only for visual lumber, timber and posts; other types ignore
			// it.
			if (woodParams.CFOverride.HasValue)
			{
				WoodMemberType woodMemberType = memberType;
				if (woodMemberType == WoodMemberType.VisualLumber || woodMemberType == WoodMemberType.Timber || woodMemberType == WoodMemberType.Post)
				{
					return woodParams.CFOverride.Value;
				}
			}
			double num = nominalD;
			double num2 = nominalB;
			// Posts use the actual diameter for both depth and width.
			if (memberType == WoodMemberType.Post)
			{
				num = actualD;
				num2 = num;
			}
			// The width is floored and clamped to 2..4 so it can act as a table key.
			num2 = System.Math.Floor(num2);
			if (num2 < 2.0)
			{
				num2 = 2.0;
			}
			else if (num2 > 4.0)
			{
				num2 = 4.0;
			}
			switch (memberType)
			{
			case WoodMemberType.VisualLumber:
				if (isSouthernPine)
				{
					// Southern-pine grades other than the three dense-structural ones take this
					// branch, which also covers undefined grade names.
					if (NDS2018Spec.GetGrade(visualGradeName) != NDS2018Spec.VisualGrade.DENSE_STRUCTURAL_86 && NDS2018Spec.GetGrade(visualGradeName) != NDS2018Spec.VisualGrade.DENSE_STRUCTURAL_72 && NDS2018Spec.GetGrade(visualGradeName) != NDS2018Spec.VisualGrade.DENSE_STRUCTURAL_65)
					{
						double factor = 1.0;
						if (DoubleUtility.Equals(num2, 4.0) && num >= 8.0 && mode == NDS2018Spec.WoodCheck.BENDING)
						{
							factor = 1.1;
						}
						// Example: a 4x10 in bending gets 1.1, a 2x14 in tension 0.9, and a 4x14
						// in bending 1.1·0.9 = 0.99.
						if (num > 12.0 && (mode == NDS2018Spec.WoodCheck.BENDING || mode == NDS2018Spec.WoodCheck.TENSION || mode == NDS2018Spec.WoodCheck.COMPRESSION))
						{
							factor *= 0.9;
						}
						return factor;
					}
					// The dense-structural grades get 1.0 up to 12 nominal depth and the depth
					// formula above that.
					if (num <= 12.0)
					{
						return 1.0;
					}
					return NDS2018Spec.DepthSizeFactor(actualD);
				}
				// The depth is rounded up, clamped to 2..14, and odd depths from 7 to 13 move to
				// the next even value so they hit a table key. Example: 7 becomes 8.
				num = System.Math.Ceiling(num);
				if (num < 2.0)
				{
					num = 2.0;
				}
				else if (num > 14.0)
				{
					num = 14.0;
				}
				else
				{
					if (DoubleUtility.Equals(num, 7.0))
					{
						num = 8.0;
					}
					else if (DoubleUtility.Equals(num, 9.0))
					{
						num = 10.0;
					}
					else if (DoubleUtility.Equals(num, 11.0))
					{
						num = 12.0;
					}
					else if (DoubleUtility.Equals(num, 13.0))
					{
						num = 14.0;
					}
				}
				NDS2018Spec.VisualGrade grade = NDS2018Spec.GetGrade(visualGradeName);
				switch (grade)
				{
				case NDS2018Spec.VisualGrade.SELECT_STRUCTURAL:
				case NDS2018Spec.VisualGrade.NO_1:
				case NDS2018Spec.VisualGrade.NO_2:
				case NDS2018Spec.VisualGrade.NO_3:
				case NDS2018Spec.VisualGrade.NO_1_AND_BETTER:
					switch (mode)
					{
					case NDS2018Spec.WoodCheck.BENDING:
						// Bending has separate rows for widths 2–3 and width 4. Example: a 2x10
						// gives 1.1 and a 4x10 gives 1.2.
						if (DoubleUtility.Equals(num2, 2.0) || DoubleUtility.Equals(num2, 3.0))
						{
							switch ((int)num)
							{
							case 2:
							case 3:
							case 4:
								return 1.5;
							case 5:
								return 1.4;
							case 6:
								return 1.3;
							case 8:
								return 1.2;
							case 10:
								return 1.1;
							case 12:
								return 1.0;
							default:
								return 0.9;
							}
						}
						switch ((int)num)
						{
						case 2:
						case 3:
						case 4:
							return 1.5;
						case 5:
							return 1.4;
						case 6:
							return 1.3;
						case 8:
							return 1.3;
						case 10:
							return 1.2;
						case 12:
							return 1.1;
						}
						return 1.0;
					case NDS2018Spec.WoodCheck.TENSION:
						switch ((int)num)
						{
						case 2:
						case 3:
						case 4:
							return 1.5;
						case 5:
							return 1.4;
						case 6:
							return 1.3;
						case 8:
							return 1.2;
						case 10:
							return 1.1;
						case 12:
							return 1.0;
						}
						return 0.9;
					case NDS2018Spec.WoodCheck.COMPRESSION:
						switch ((int)num)
						{
						case 2:
						case 3:
						case 4:
							return 1.15;
						case 5:
							return 1.1;
						case 6:
							return 1.1;
						case 8:
							return 1.05;
						case 10:
						case 12:
							return 1.0;
						}
						return 0.9;
					default:
						return 1.0;
					}
				// Stud grade has its own values only for depths 2–6 in bending, tension and
				// compression; deeper studs recurse with the No.3 grade name.
				case NDS2018Spec.VisualGrade.STUD:
					if (mode == NDS2018Spec.WoodCheck.BENDING || mode == NDS2018Spec.WoodCheck.TENSION)
					{
						if (DoubleUtility.Equals(num, 2.0) || DoubleUtility.Equals(num, 3.0) || DoubleUtility.Equals(num, 4.0))
						{
							return 1.1;
						}
						if (DoubleUtility.Equals(num, 5.0) || DoubleUtility.Equals(num, 6.0))
						{
							return 1.0;
						}
					}
					else if (mode == NDS2018Spec.WoodCheck.COMPRESSION)
					{
						if (DoubleUtility.Equals(num, 2.0) || DoubleUtility.Equals(num, 3.0) || DoubleUtility.Equals(num, 4.0))
						{
							return 1.05;
						}
						if (DoubleUtility.Equals(num, 5.0) || DoubleUtility.Equals(num, 6.0))
						{
							return 1.0;
						}
					}
					else
					{
						return 1.0;
					}
					return NDS2018Spec.SizeFactor(mode, memberType, nominalD, nominalB, actualD, isSouthernPine, "No.3", woodParams, checkType);
				// Utility grade gets 1.0 at depth 4, else 0.6 for compression and 0.4 for other
				// checks; grades not listed get 1.0.
				case NDS2018Spec.VisualGrade.UTILITY:
					if (DoubleUtility.Equals(num, 4.0))
					{
						return 1.0;
					}
					if (mode == NDS2018Spec.WoodCheck.COMPRESSION)
					{
						return 0.6;
					}
					return 0.4;
				}
				return 1.0;
			case WoodMemberType.Timber:
				// Timber gets the depth formula only when deeper than 12, for weak-axis checks or
				// strong bending. Example: an actual depth of 15.5 gives (12/15.5)^(1/9) ≈ 0.972.
				if (num > 12.0)
				{
					if (checkType == CheckType.WeakFlexure || checkType == CheckType.WeakDeflection)
					{
						return NDS2018Spec.DepthSizeFactor(actualD);
					}
				}
				if (checkType == CheckType.StrongFlexure && mode == NDS2018Spec.WoodCheck.BENDING && actualD > 12.0)
				{
					return NDS2018Spec.DepthSizeFactor(actualD);
				}
				return 1.0;
			case WoodMemberType.Post:
				if (actualD > 13.5)
				{
					// Diameters above 13.5 use the side of the equal-area square as depth.
					// Example: 16 gives √201.06 ≈ 14.18 and a factor of about 0.982.
					return NDS2018Spec.DepthSizeFactor(System.Math.Sqrt(System.Math.PI * actualD * actualD / 4.0));
				}
				return 1.0;
			default:
				return 1.0;
			}
		}
		/// <summary>
		/// Only glulam reads Cc from CData; a missing value reads as 0 through GetValueOrDefault.
		/// </summary>
		private static double CurvatureFactor(WoodShape shape, WoodParameters woodParams)
		{
			if (shape.MemberType != WoodMemberType.Glulam)
			{
				return 1.0;
			}
			return woodParams.CData.Factors.Info(CFactor.Cc).Value.GetValueOrDefault();
		}
		private static double VolumeFactor(WoodShape shape, IWoodParameters woodParams, double memberLength, CheckType checkType)
		{
			double? cVOverride = woodParams.CVOverride;
			if (cVOverride.HasValue)
			{
				return woodParams.CVOverride.Value;
			}
			if (shape.MemberType != WoodMemberType.SCL)
			{
				if (shape.MemberType != WoodMemberType.Glulam)
				{
					return 1.0;
				}
				if (checkType != CheckType.StrongFlexure)
				{
					return 1.0;
				}
				// The length comes from LengthBetweenInflections when that is set, else from
				// memberLength.
				cVOverride = woodParams.LengthBetweenInflections;
				double num = cVOverride.HasValue ? cVOverride.GetValueOrDefault() : memberLength;
				Debugging.AssertCondition(num > 0.0, "L <= 0 in volumeFactor");
				double a = System.Math.Min(shape.ActualB, 10.75);
				double depth = shape.ActualD;
				double num2 = shape.IsSouthernPine ? 0.05 : 0.1;
				// The width is capped at 10.75, the exponent is 0.05 for southern pine and 0.1
				// otherwise, and the result is capped at 1.0. Example: 240, depth 24, width 5.125
				// gives 1.05^0.1·0.5^0.1 ≈ 0.938.
				return System.Math.Min(System.Math.Pow(21.0 / (num / 12.0), num2) * System.Math.Pow(12.0 / depth, num2) * System.Math.Pow(5.125 / a, num2), 1.0);
			}
			cVOverride = shape.SCLCv;
			if (!cVOverride.HasValue)
			{
				// SCL uses shape.SCLCv, or 0.6 when that is null.
				return 0.6;
			}
			return cVOverride.GetValueOrDefault();
		}
		private static double FlatUseFactor(WoodShape shape, WoodParameters woodParams, bool isWeak, bool fb)
		{
			NDS2018Spec.FlatUseState state;
			state.fb = fb;
			state.shape = shape;
			// When shape.IsX(isWeak) is true the factor is 1.0, even ahead of an override.
			if (state.shape.IsX(isWeak))
			{
				return 1.0;
			}
			if (woodParams.CData.Factors.IsFactorOverriden(CFactor.Cfu))
			{
				return woodParams.CData.Factors.Info(CFactor.Cfu).Value.GetValueOrDefault();
			}
			switch (state.shape.MemberType)
			{
			case WoodMemberType.VisualLumber:
			case WoodMemberType.MechanicalLumber:
				return NDS2018Spec.FlatUseFactor_Lumber(ref state);
			case WoodMemberType.Timber:
				return NDS2018Spec.FlatUseFactor_Timber(ref state);
			case WoodMemberType.Glulam:
				return NDS2018Spec.FlatUseFactor_Glulam(ref state);
			}
			return 1.0;
		}
		/// <summary>
		/// Precedence is override, then ignore, then defaults: 1.15 for sawn members of nominal
		/// width 2 to 4, 1.04 for SCL and 1.0 otherwise.
		/// </summary>
		private static double RepetitiveMemberFactor(WoodShape shape, WoodParameters woodParams)
		{
			if (woodParams.CData.Factors.IsFactorOverriden(CFactor.Cr))
			{
				return woodParams.CData.Factors.Info(CFactor.Cr).Value.GetValueOrDefault();
			}
			if (woodParams.CData.Factors.IsFactorIgnore(CFactor.Cr))
			{
				return 1.0;
			}
			bool flag = shape.MemberType == WoodMemberType.VisualLumber || shape.MemberType == WoodMemberType.MechanicalLumber || shape.MemberType == WoodMemberType.Timber;
			if (shape.NominalB >= 2.0 && shape.NominalB <= 4.0 && flag)
			{
				return 1.15;
			}
			if (shape.MemberType != WoodMemberType.SCL)
			{
				return 1.0;
			}
			return 1.04;
		}
		/// <summary>
		/// Precedence is override, then a zero Fc*, then both lengths zero; each returns with no
		/// details. Otherwise the axis with the lower Euler stress governs CP.
		/// </summary>
		private ValueTuple<double, List<Detail>> ColumnStabilityFactor(WoodShape shape, WoodParameters woodParams, double FcStar, double KLz, double KLy)
		{
			NDS2018Spec.ColumnState state;
			state.shape = shape;
			state.woodParams = woodParams;
			state.KLz = KLz;
			state.KLy = KLy;
			state.FcStar = FcStar;
			if (state.woodParams.CData.Factors.IsFactorOverriden(CFactor.CP))
			{
				return new ValueTuple<double, List<Detail>>(state.woodParams.CData.Factors.Info(CFactor.CP).Value.GetValueOrDefault(), new List<Detail>());
			}
			if (DoubleUtility.IsZero(state.FcStar))
			{
				return new ValueTuple<double, List<Detail>>(1.0, new List<Detail>());
			}
			if (DoubleUtility.IsZero(state.KLz) && DoubleUtility.IsZero(state.KLy))
			{
				return new ValueTuple<double, List<Detail>>(1.0, new List<Detail>());
			}
			ValueTuple<double, double> valueTuple = NDS2018Spec.BucklingDimensions(state.shape);
			double item = valueTuple.Item1;
			double item2 = valueTuple.Item2;
			// The strong axis uses KLz over the larger dimension with isWeak false; the weak axis
			// uses KLy over the smaller with isWeak true.
			ValueTuple<double, List<Detail>> valueTuple2 = this.EulerBucklingStress(state.KLz / item, false, ref state);
			ValueTuple<double, List<Detail>> valueTuple3 = this.EulerBucklingStress(state.KLy / item2, true, ref state);
			if (valueTuple2.Item1 < valueTuple3.Item1)
			{
				return this.ColumnStabilityFromEuler(valueTuple2, ref state);
			}
			return this.ColumnStabilityFromEuler(valueTuple3, ref state);
		}
		/// <summary>
		/// CI is 1.0 unless overridden.
		/// </summary>
		private static double StressInteractionFactor(WoodParameters woodParams)
		{
			if (!woodParams.CData.Factors.IsFactorOverriden(CFactor.CI))
			{
				return 1.0;
			}
			return woodParams.CData.Factors.Info(CFactor.CI).Value.GetValueOrDefault();
		}
		private static double IncisingFactor(NDS2018Spec.WoodCheck mode, WoodShape shape, IWoodParameters woodParams)
		{
			double? cincisingOverride = woodParams.CincisingOverride;
			if (cincisingOverride.HasValue)
			{
				return cincisingOverride.GetValueOrDefault();
			}
			return NDS2018Spec.CalculateIncisingFactor(mode, shape);
		}
		/// <summary>
		/// Sawn members get the table value whenever CincisingOverride is null; other families get
		/// 1.0.
		/// </summary>
		private static double CalculateIncisingFactor(NDS2018Spec.WoodCheck mode, WoodShape shape)
		{
			if (shape.MemberType != WoodMemberType.VisualLumber && WoodMemberType.MechanicalLumber != shape.MemberType && WoodMemberType.Timber != shape.MemberType)
			{
				return 1.0;
			}
			switch (mode)
			{
			case NDS2018Spec.WoodCheck.BENDING:
			case NDS2018Spec.WoodCheck.TENSION:
			case NDS2018Spec.WoodCheck.SHEAR:
			case NDS2018Spec.WoodCheck.COMPRESSION:
				return 0.8;
			case NDS2018Spec.WoodCheck.BEARING:
				return 1.0;
			case NDS2018Spec.WoodCheck.MODULUS_OF_E:
			case NDS2018Spec.WoodCheck.MIN_MODULUS_OF_E:
				return 0.95;
			default:
				throw new IXRARIXException("ETMode not recognized in Incising Factor.");
			}
		}
		/// <summary>
		/// Precedence is CvrOverride, then 1.0 only when the member is unnotched and not under
		/// impact; otherwise 0.72.
		/// </summary>
		private static double ShearReductionFactor(IWoodParameters woodParams, bool _isImpactLoading)
		{
			if (woodParams.CvrOverride.HasValue)
			{
				return woodParams.CvrOverride.Value;
			}
			if (woodParams.NotchType == NotchType.None && !_isImpactLoading)
			{
				return 1.0;
			}
			return 0.72;
		}
		/// <summary>
		/// An unknown treatment asserts and falls back to 1.0.
		/// </summary>
		private static double ConditionTreatmentFactor(IWoodParameters woodParams)
		{
			if (woodParams.CctOverride.HasValue)
			{
				return woodParams.CctOverride.Value;
			}
			switch (woodParams.ConditionTreatment)
			{
			case ConditionTreatment.AirDried:
				return 1.0;
			case ConditionTreatment.KilnDried:
				return 0.9;
			case ConditionTreatment.BoultonDrying:
				return 0.95;
			case ConditionTreatment.SteamingNormal:
				return 0.8;
			case ConditionTreatment.SteamingMarine:
				return 0.74;
			default:
				Debugging.AssertCondition(false, "Bad condition treatment");
				return 1.0;
			}
		}
		/// <summary>
		/// The group count maps to 1.0 below 2, then separate values for 2, 3 and 4 or more;
		/// bending and compression use different rows.
		/// </summary>
		private static double LoadSharingFactor(WoodParameters woodParams, bool _forBendingFb)
		{
			if (woodParams.CData.Factors.IsFactorOverriden(CFactor.Cls))
			{
				return woodParams.CData.Factors.Info(CFactor.Cls).Value.GetValueOrDefault();
			}
			if (_forBendingFb)
			{
				if (woodParams.PolePileGroupCount < 2)
				{
					return 1.0;
				}
				if (woodParams.PolePileGroupCount == 2)
				{
					return 1.05;
				}
				if (woodParams.PolePileGroupCount == 3)
				{
					return 1.07;
				}
				return 1.08;
			}
			else
			{
				if (woodParams.PolePileGroupCount < 2)
				{
					return 1.0;
				}
				if (woodParams.PolePileGroupCount == 2)
				{
					return 1.06;
				}
				if (woodParams.PolePileGroupCount == 3)
				{
					return 1.09;
				}
				return 1.11;
			}
		}
		/// <summary>
		/// Ccs is 1.0 unless overridden.
		/// </summary>
		private static double CriticalSectionFactor(WoodParameters woodParams)
		{
			if (woodParams.CData.Factors.IsFactorOverriden(CFactor.Ccs))
			{
				return woodParams.CData.Factors.Info(CFactor.Ccs).Value.GetValueOrDefault();
			}
			return 1.0;
		}
		/// <summary>
		/// Precedence is override, then ignore, then the formula. A zero length returns 0 rather
		/// than dividing.
		/// </summary>
		private static double BearingAreaFactor(WoodParameters woodParams, double lb)
		{
			if (woodParams.CData.Factors.IsFactorOverriden(CFactor.Cb))
			{
				return woodParams.CData.Factors.Info(CFactor.Cb).Value.GetValueOrDefault();
			}
			if (woodParams.CData.Factors.IsFactorIgnore(CFactor.Cb))
			{
				return 1.0;
			}
			if (DoubleUtility.IsZero(lb))
			{
				return 0.0;
			}
			// Example: a length of 1.5 gives 1.875/1.5 = 1.25, and 6 gives about 1.0625.
			return (lb + 0.375) / lb;
		}
		/// <summary>
		/// The ASD instance returns 1.0 for every check; the LRFD instance returns a value per
		/// check.
		/// </summary>
		private double KfFactor(NDS2018Spec.WoodCheck mode)
		{
			if (this.mASD)
			{
				return 1.0;
			}
			switch (mode)
			{
			case NDS2018Spec.WoodCheck.BENDING:
				return 2.54;
			case NDS2018Spec.WoodCheck.TENSION:
				return 2.7;
			case NDS2018Spec.WoodCheck.SHEAR:
				return 2.88;
			case NDS2018Spec.WoodCheck.COMPRESSION:
				return 2.4;
			case NDS2018Spec.WoodCheck.BEARING:
				return 1.67;
			case NDS2018Spec.WoodCheck.MODULUS_OF_E:
				return 1.0;
			case NDS2018Spec.WoodCheck.MIN_MODULUS_OF_E:
				return 1.76;
			}
			throw new ArgumentOutOfRangeException("mode", System.String.Format(Resources.AddedANewEnumValue, "WoodCheck"));
		}
		/// <summary>
		/// As with KfFactor, ASD gives 1.0 and LRFD a per-check value.
		/// </summary>
		private double PhiFactor(NDS2018Spec.WoodCheck mode)
		{
			if (this.mASD)
			{
				return 1.0;
			}
			switch (mode)
			{
			case NDS2018Spec.WoodCheck.BENDING:
				return 0.85;
			case NDS2018Spec.WoodCheck.TENSION:
				return 0.8;
			case NDS2018Spec.WoodCheck.SHEAR:
				return 0.75;
			case NDS2018Spec.WoodCheck.BEARING:
			case NDS2018Spec.WoodCheck.COMPRESSION:
				return 0.9;
			case NDS2018Spec.WoodCheck.MODULUS_OF_E:
				return 1.0;
			case NDS2018Spec.WoodCheck.MIN_MODULUS_OF_E:
				return 0.85;
			}
			throw new ArgumentOutOfRangeException("mode", System.String.Format(Resources.AddedANewEnumValue, "WoodCheck"));
		}
		/// <summary>
		/// Appends the Kf and phi details to an existing list; under ASD nothing is added.
		/// </summary>
		private void LRFDDetails(List<Detail> details, NDS2018Spec.WoodCheck check)
		{
			details.AddRange(this.LRFDDetails(check));
		}
		private IEnumerable<WoodFactor> LRFDDetails(NDS2018Spec.WoodCheck check)
		{
			if (!this.mASD)
			{
				return new WoodFactor[]
				{
					this.Kf(check),
					this.Phi(check)
				}.Enumerate<WoodFactor>();
			}
			return System.Linq.Enumerable.Empty<WoodFactor>();
		}
		private WoodFactor Kf(NDS2018Spec.WoodCheck check)
		{
			// The Kf label includes the check name so that factors for different checks stay
			// distinct in the report.
			return new WoodFactor("Kf(" + NDS2018Spec.Name(check) + ")", this.KfFactor(check));
		}
		private WoodFactor Phi(NDS2018Spec.WoodCheck check)
		{
			return new WoodFactor("ϕ", this.PhiFactor(check));
		}
		private static string Name(NDS2018Spec.WoodCheck check)
		{
			switch (check)
			{
			case NDS2018Spec.WoodCheck.BENDING:
				return "Bending";
			case NDS2018Spec.WoodCheck.TENSION:
				return "Tension";
			case NDS2018Spec.WoodCheck.SHEAR:
				return "Shear";
			case NDS2018Spec.WoodCheck.BEARING:
				return "Bearing";
			case NDS2018Spec.WoodCheck.COMPRESSION:
				return "Compression";
			case NDS2018Spec.WoodCheck.MODULUS_OF_E:
				return "E";
			case NDS2018Spec.WoodCheck.MIN_MODULUS_OF_E:
				return "Emin";
			default:
				throw new IXRARIXException("Add a new WoodCheck?");
			}
		}
		/// <summary>
		/// The lookup is exact and case-sensitive with the default string comparer; a null name
		/// makes ContainsKey throw.
		/// </summary>
		private static NDS2018Spec.VisualGrade GetGrade(string visualGradeName)
		{
			if (!NDS2018Spec.mVisualGradeMap.ContainsKey(visualGradeName))
			{
				return NDS2018Spec.VisualGrade.UNDEFINED_GRADE;
			}
			return NDS2018Spec.mVisualGradeMap[visualGradeName];
		}
		/// <summary>
		/// The singletons are created before the map, which is safe because the constructor does
		/// not read the map.
		/// </summary>
		static NDS2018Spec()
		{
			NDS2018Spec.mASDSpec = new NDS2018Spec(true);
			NDS2018Spec.mLRFDSpec = new NDS2018Spec(false);
			NDS2018Spec.mVisualGradeMap = new Dictionary<string, NDS2018Spec.VisualGrade>
			{
				{
					"Select Structural",
					NDS2018Spec.VisualGrade.SELECT_STRUCTURAL
				},
				{
					"No.1",
					NDS2018Spec.VisualGrade.NO_1
				},
				{
					"No.2",
					NDS2018Spec.VisualGrade.NO_2
				},
				{
					"No.3",
					NDS2018Spec.VisualGrade.NO_3
				},
				{
					"Stud",
					NDS2018Spec.VisualGrade.STUD
				},
				{
					"Construction",
					NDS2018Spec.VisualGrade.CONSTRUCTION
				},
				{
					"Standard",
					NDS2018Spec.VisualGrade.STANDARD
				},
				{
					"Utility",
					NDS2018Spec.VisualGrade.UTILITY
				},
				{
					"No.1 & Btr",
					NDS2018Spec.VisualGrade.NO_1_AND_BETTER
				},
				{
					"Clear Structural",
					NDS2018Spec.VisualGrade.CLEAR_STRUCTURAL
				},
				{
					"Select Structural, open grain",
					NDS2018Spec.VisualGrade.SELECT_STRUCTURAL_OPEN_GRAIN
				},
				{
					"Select Structural OG",
					NDS2018Spec.VisualGrade.SELECT_STRUCTURAL_OPEN_GRAIN
				},
				{
					"No.1, open grain",
					NDS2018Spec.VisualGrade.NO_1_OPEN_GRAIN
				},
				{
					"No.1 OG",
					NDS2018Spec.VisualGrade.NO_1_OPEN_GRAIN
				},
				{
					"No.2, open grain",
					NDS2018Spec.VisualGrade.NO_2_OPEN_GRAIN
				},
				{
					"No.2 OG",
					NDS2018Spec.VisualGrade.NO_2_OPEN_GRAIN
				},
				{
					"No.3, open grain",
					NDS2018Spec.VisualGrade.NO_3_OPEN_GRAIN
				},
				{
					"Dense Select Structural",
					NDS2018Spec.VisualGrade.DENSE_SELECT_STRUCTURAL
				},
				{
					"Non-Dense Select Structural",
					NDS2018Spec.VisualGrade.NON_DENSE_SELECT_STRUCTURAL
				},
				{
					"No.1 Dense",
					NDS2018Spec.VisualGrade.NO_1_DENSE
				},
				{
					"No.1 Non-Dense",
					NDS2018Spec.VisualGrade.NO_1_NON_DENSE
				},
				{
					"No.2 Dense",
					NDS2018Spec.VisualGrade.NO_2_DENSE
				},
				{
					"No.2 Non-Dense",
					NDS2018Spec.VisualGrade.NO_2_NON_DENSE
				},
				{
					"Dense Select Structural 86",
					NDS2018Spec.VisualGrade.DENSE_STRUCTURAL_86
				},
				{
					"Dense Structural 86 Dry",
					NDS2018Spec.VisualGrade.DENSE_STRUCTURAL_86
				},
				{
					"Dense Select Structural 86 Dry",
					NDS2018Spec.VisualGrade.DENSE_STRUCTURAL_86
				},
				{
					"Dense Structural 86 Green",
					NDS2018Spec.VisualGrade.DENSE_STRUCTURAL_86
				},
				{
					"Dense Select Structural 86 Green",
					NDS2018Spec.VisualGrade.DENSE_STRUCTURAL_86
				},
				{
					"Dense Select Structural 72",
					NDS2018Spec.VisualGrade.DENSE_STRUCTURAL_72
				},
				{
					"Dense Structural 72 Dry",
					NDS2018Spec.VisualGrade.DENSE_STRUCTURAL_72
				},
				{
					"Dense Select Structural 72 Dry",
					NDS2018Spec.VisualGrade.DENSE_STRUCTURAL_72
				},
				{
					"Dense Structural 72 Green",
					NDS2018Spec.VisualGrade.DENSE_STRUCTURAL_72
				},
				{
					"Dense Select Structural 72 Green",
					NDS2018Spec.VisualGrade.DENSE_STRUCTURAL_72
				},
				{
					"Dense Select Structural 65",
					NDS2018Spec.VisualGrade.DENSE_STRUCTURAL_65
				},
				{
					"Dense Structural 65 Dry",
					NDS2018Spec.VisualGrade.DENSE_STRUCTURAL_65
				},
				{
					"Dense Select Structural 65 Dry",
					NDS2018Spec.VisualGrade.DENSE_STRUCTURAL_65
				},
				{
					"Dense Structural 65 Green",
					NDS2018Spec.VisualGrade.DENSE_STRUCTURAL_65
				},
				{
					"Dense Select Structural 65 Green",
					NDS2018Spec.VisualGrade.DENSE_STRUCTURAL_65
				},
				{
					"Dense No.1",
					NDS2018Spec.VisualGrade.DENSE_NO_1
				},
				{
					"Dense No.2",
					NDS2018Spec.VisualGrade.DENSE_NO_2
				}
			};
		}
		/// <summary>
		/// An unhandled member type throws the project exception.
		/// </summary>
		private static IEnumerable<WoodFactor> CompressionFactors(ref NDS2018Spec.CompressionState state)
		{
			switch (state.shape.MemberType)
			{
			case WoodMemberType.VisualLumber:
			case WoodMemberType.MechanicalLumber:
			case WoodMemberType.Timber:
				return NDS2018Spec.CompressionFactors_SawnLumber(ref state);
			case WoodMemberType.Glulam:
			case WoodMemberType.SCL:
				return NDS2018Spec.CompressionFactors_GlulamSCL(ref state);
			case WoodMemberType.Post:
				return NDS2018Spec.CompressionFactors_Post(ref state);
			default:
				throw new IXRARIXException("Add a new WoodMemberType?");
			}
		}
		private static IEnumerable<WoodFactor> CompressionFactors_SawnLumber(ref NDS2018Spec.CompressionState state)
		{
			// CF is computed once and reused both as a factor and as the CF argument to
			// WetServiceFactor.
			double num = NDS2018Spec.SizeFactor(NDS2018Spec.WoodCheck.COMPRESSION, state.shape, state.woodParams, CheckType.Axial);
			return new WoodFactor[]
			{
				new WoodFactor("CM(Fc)", NDS2018Spec.WetServiceFactor(NDS2018Spec.WoodCheck.COMPRESSION, state.shape, state.woodParams, state.shape.Fc(), num)),
				new WoodFactor("Ct", NDS2018Spec.TemperatureFactor(NDS2018Spec.WoodCheck.COMPRESSION, state.woodParams)),
				new WoodFactor("CF(Fc)", num),
				new WoodFactor("Ci", NDS2018Spec.IncisingFactor(NDS2018Spec.WoodCheck.COMPRESSION, state.shape, state.woodParams))
			}.Enumerate<WoodFactor>();
		}
		private static IEnumerable<WoodFactor> CompressionFactors_GlulamSCL(ref NDS2018Spec.CompressionState state)
		{
			return new WoodFactor[]
			{
				new WoodFactor("CM(Fc)", NDS2018Spec.WetServiceFactor(NDS2018Spec.WoodCheck.COMPRESSION, state.shape, state.woodParams, state.shape.Fc(), 1.0)),
				new WoodFactor("Ct", NDS2018Spec.TemperatureFactor(NDS2018Spec.WoodCheck.COMPRESSION, state.woodParams))
			}.Enumerate<WoodFactor>();
		}
		private static IEnumerable<WoodFactor> CompressionFactors_Post(ref NDS2018Spec.CompressionState state)
		{
			// Posts use condition treatment, critical section and load sharing (compression row)
			// in place of wet service, size and incising.
			return new WoodFactor[]
			{
				new WoodFactor("Ct", NDS2018Spec.TemperatureFactor(NDS2018Spec.WoodCheck.COMPRESSION, state.woodParams)),
				new WoodFactor("Cct", NDS2018Spec.ConditionTreatmentFactor(state.woodParams)),
				new WoodFactor("Ccs", NDS2018Spec.CriticalSectionFactor(state.woodParams)),
				new WoodFactor("Cls", NDS2018Spec.LoadSharingFactor(state.woodParams, false))
			}.Enumerate<WoodFactor>();
		}
		/// <summary>
		/// Returns the circle area on the remaining side of the notch line, with r = d/2 and y = dn
		/// − r measured from the centre.
		/// </summary>
		private static double NotchedRoundShearArea(ref NDS2018Spec.RoundNotchState state)
		{
			double num = state.d / 2.0;
			double y = state.dn - num;
			if (y > 0.0)
			{
				double angle = System.Math.Asin(y / num);
				double halfChord = num * System.Math.Cos(angle);
				// Sector of angle π + 2θ (the π factors cancel), plus two triangles of total area
				// halfChord·y. Example: d 10 and dn 8 give r 5, y 3, θ ≈ 0.6435, and an area ≈
				// 55.36 + 12 = 67.36.
				double num2 = System.Math.PI * num * num * (System.Math.PI + 2.0 * angle) / 2.0 / System.Math.PI;
				double num4 = halfChord * y;
				return System.Math.Max(num2 + num4, 0.0);
			}
			// When dn is below the centre, the remaining area is the shape area minus the larger
			// part on the notch side.
			if (System.Math.Abs(y) < num)
			{
				y = System.Math.Abs(y);
				double angle2 = System.Math.Asin(y / num);
				double halfChord2 = num * System.Math.Cos(angle2);
				double num3 = System.Math.PI * num * num * (System.Math.PI + 2.0 * angle2) / 2.0 / System.Math.PI;
				double num5 = halfChord2 * y;
				return System.Math.Max(state.shape.Area - num3 - num5, 0.0);
			}
			return 0.0;
		}
		private static void BearingFactors_SawnLumber(ref NDS2018Spec.BearingState state)
		{
			// The BEARING row of CalculateIncisingFactor is 1.0, so only an override changes Ci
			// here.
			double num = NDS2018Spec.IncisingFactor(NDS2018Spec.WoodCheck.BEARING, state.shape, state.woodParams);
			state.Ctotal *= state.CM * state.Ct * num * state.Cb;
			state.details.Add(new WoodFactor("CM", state.CM));
			state.details.Add(new WoodFactor("Ct", state.Ct));
			state.details.Add(new WoodFactor("Ci", num));
			state.details.Add(new WoodFactor("Cb", state.Cb));
		}
		private static void BearingFactors_GlulamSCL(ref NDS2018Spec.BearingState state)
		{
			state.Ctotal *= state.CM * state.Ct * state.Cb;
			state.details.Add(new WoodFactor("CM", state.CM));
			state.details.Add(new WoodFactor("Ct", state.Ct));
			state.details.Add(new WoodFactor("Cb", state.Cb));
		}
		private static void BearingFactors_Post(ref NDS2018Spec.BearingState state)
		{
			double num = NDS2018Spec.ConditionTreatmentFactor(state.woodParams);
			// Posts leave CM out of bearing and use the condition treatment factor instead.
			state.Ctotal *= state.Ct * num * state.Cb;
			state.details.Add(new WoodFactor("Ct", state.Ct));
			state.details.Add(new WoodFactor("Cct", num));
			state.details.Add(new WoodFactor("Cb", state.Cb));
		}
		/// <summary>
		/// Three ranges on lu/d: below 7, above 14.3, and the linear form between. Example: lu/d 20
		/// gives 1.84·lu.
		/// </summary>
		internal static double DefaultBeamEffectiveLength(double _lu, double _d)
		{
			if (_lu / _d < 7.0)
			{
				return 2.06 * _lu;
			}
			if (_lu / _d > 14.3)
			{
				return 1.84 * _lu;
			}
			return 1.63 * _lu + 3.0 * _d;
		}
		private static double BucklingStiffnessKT(ref NDS2018Spec.BucklingState state)
		{
			switch (state.shape.MemberType)
			{
			case WoodMemberType.Glulam:
			case WoodMemberType.SCL:
				return 0.82;
			case WoodMemberType.MechanicalLumber:
				return 0.75;
			default:
				return 0.59;
			}
		}
		/// <summary>
		/// (12/depth)^(1/9): a depth of 12 gives 1.0 and depths below 12 give values above 1.0.
		/// </summary>
		internal static double DepthSizeFactor(double depth)
		{
			return System.Math.Pow(12.0 / depth, 0.1111111111111111);
		}
		private static double FlatUseFactor_Lumber(ref NDS2018Spec.FlatUseState state)
		{
			if (!state.fb)
			{
				return 1.0;
			}
			// The width split is nominal width below 4 against 4 and over.
			bool flag = state.shape.NominalB < 4.0;
			// The nominal depth is truncated to an int. Example: flat 2x6 gives 1.15, 4x6 gives
			// 1.05, and 2x10 gives 1.2 from the fall-through.
			switch ((int)state.shape.NominalD)
			{
			case 0:
			case 1:
			case 2:
			case 3:
				return 1.0;
			case 4:
				if (!flag)
				{
					return 1.0;
				}
				return 1.1;
			case 5:
				if (!flag)
				{
					return 1.05;
				}
				return 1.1;
			case 6:
			case 7:
			case 8:
				if (!flag)
				{
					return 1.05;
				}
				return 1.15;
			}
			if (!flag)
			{
				return 1.1;
			}
			return 1.2;
		}
		private static double FlatUseFactor_Timber(ref NDS2018Spec.FlatUseState state)
		{
			// Only beam-and-stringer timber gets a flat-use value; bending uses grade-specific
			// values and E uses 0.9 for No.1.
			if (!state.shape.IsBeamAndStringerMaterial)
			{
				return 1.0;
			}
			NDS2018Spec.VisualGrade grade = NDS2018Spec.GetGrade(state.shape.VisualGradeName);
			if (state.fb)
			{
				switch (grade)
				{
				case NDS2018Spec.VisualGrade.SELECT_STRUCTURAL:
					return 0.86;
				case NDS2018Spec.VisualGrade.NO_1:
					return 0.74;
				}
				return 1.0;
			}
			if (grade != NDS2018Spec.VisualGrade.NO_1)
			{
				return 1.0;
			}
			return 0.9;
		}
		private static double FlatUseFactor_Glulam(ref NDS2018Spec.FlatUseState state)
		{
			double actualB = state.shape.ActualB;
			// Only bending with an actual width below 12 is adjusted. Example: a width of 5.125
			// gives (12/5.125)^(1/9) ≈ 1.099.
			if (!state.fb || !(actualB < 12.0))
			{
				return 1.0;
			}
			return System.Math.Pow(12.0 / actualB, 0.1111111111111111);
		}
		private ValueTuple<double, List<Detail>> EulerBucklingStress(double le_d, bool isWeak, ref NDS2018Spec.ColumnState state)
		{
			if (DoubleUtility.IsZero(le_d))
			{
				// A zero slenderness returns 1E+30 with no details, so that axis never governs
				// when the other is nonzero.
				return new ValueTuple<double, List<Detail>>(1E+30, new List<Detail>());
			}
			ValueTuple<double, List<Detail>> valueTuple = this.EprimeMin(state.shape, state.woodParams, isWeak, state.KLz, state.KLy);
			double item = valueTuple.Item1;
			List<Detail> item2 = valueTuple.Item2;
			// FcE = 0.822·E'min/(le/d)². Example: E'min 580000 and le/d 64 give 580000·0.822/4096
			// ≈ 116.4.
			double num = 0.822 * item / System.Math.Pow(le_d, 2.0);
			item2.Add(new PhysicalDetail("FcE", ETUnit.STRESS_UNIT, num));
			return new ValueTuple<double, List<Detail>>(num, item2);
		}
		private ValueTuple<double, List<Detail>> ColumnStabilityFromEuler(ValueTuple<double, List<Detail>> FcE, ref NDS2018Spec.ColumnState state)
		{
			// CP comes from the ratio FcE/Fc*, and the details of the governing axis are passed
			// through.
			return new ValueTuple<double, List<Detail>>(this.ColumnStabilityEquation(FcE.Item1 / state.FcStar, ref state), FcE.Item2);
		}
		private double ColumnStabilityEquation(double FcE_FcStar, ref NDS2018Spec.ColumnState state)
		{
			double num = NDS2018Spec.ColumnInteractionC(state.shape.MemberType);
			// Example: a ratio of 0.5 with c 0.8 gives 1.5/1.6 = 0.9375 and CP = 0.9375 − √(0.8789
			// − 0.625) ≈ 0.434.
			return (1.0 + FcE_FcStar) / (2.0 * num) - System.Math.Sqrt(System.Math.Pow((1.0 + FcE_FcStar) / (2.0 * num), 2.0) - FcE_FcStar / num);
		}
		internal static double ColumnInteractionC(WoodMemberType type)
		{
			// The c value is 0.8 for sawn members, 0.9 for glulam and SCL, and 0.85 for posts;
			// other types throw.
			switch (type)
			{
			case WoodMemberType.VisualLumber:
			case WoodMemberType.MechanicalLumber:
			case WoodMemberType.Timber:
				return 0.8;
			case WoodMemberType.Glulam:
			case WoodMemberType.SCL:
				return 0.9;
			case WoodMemberType.Post:
				return 0.85;
			}
			throw new ArgumentOutOfRangeException("type", System.String.Format(Resources.AddedANewEnumValue, "WoodMemberType"));
		}
	}
}
