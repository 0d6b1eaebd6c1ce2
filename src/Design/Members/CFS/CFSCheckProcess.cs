/*
 * Runs cold-formed steel checks on one design member. The constructor rejects members whose
 * material is not steel or whose section is not an IColdFormedShape. Check builds forces and
 * design parameters for every check point and sends them all in one batch to LoadCFS.Check, then
 * pairs each returned unity set with its point. It turns each set into four interaction results
 * and adds deflection and size checks, which DesignUtilities.Check rates against the check level
 * and unity success limit. Cb and Cm use the user's values when set; otherwise they come from the
 * moment diagram and the bracing.
 */
using IXRARIX.Core.Engineering.Results;
using IXRARIX.Core.Units;
using IXRARIX.Core.Utility;
using IXRARIX.Data.Materials;
using IXRARIX.Data.Shapes;
using IXRARIX.Data.Shapes.Database;
using IXRARIX.Design.Members.Model;
using IXRARIX.Design.Members.Results;
using IXRARIX.Design.Results;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using CFSDesignParameters = IXRARIX.Data.Shapes.Database.CFSParameters;

namespace IXRARIX.Design.Members.CFS
{
	using Steel = IXRARIX.Data.Materials.Steel;
	public class CFSCheckProcess : CheckProcess<CFSParameters>
	{
		#region Class

		/// <summary>
		/// Holds a check point together with the parameters sent to the solver for it and the unity
		/// values returned, so the result builders read all three from one object.
		/// </summary>
		private class CFSPoint
		{
			public CheckPoint Point { get; }
			public CFSDesignParameters Parameters { get; }
			public CFSMemberUnity Unity { get; }

			public CFSPoint(CheckPoint point, CFSDesignParameters parameters, CFSMemberUnity unity)
			{
				Point = point;
				Parameters = parameters;
				Unity = unity;
			}
		}
		#endregion



		#region Fields

		private readonly IColdFormedShape mShape;
		private readonly Steel mSteel;

		#endregion



		#region Methods

		/// <summary>
		/// Turns validation failures (IXRARIXException) into an error string and a null process;
		/// other exception types still propagate.
		/// </summary>
		public static CFSCheckProcess TryConstruct(DesignMember member, CFSParameters parameters, CancellationToken cancel, out string error)
		{
			try
			{
				error = null;
				return new CFSCheckProcess(member, parameters, cancel);
			}
			catch (IXRARIXException e)
			{
				error = e.Message;
				return null;
			}
		}

		private CFSCheckProcess(DesignMember member, CFSParameters parameters, CancellationToken cancel) : base(member, parameters, cancel)
		{
			mSteel = Material as Steel;
			if (mSteel == null) throw new IXRARIXException("Member's material is not steel.");

			mShape = Section as IColdFormedShape;
			if (mShape == null) throw new IXRARIXException("Member's section does not support cold formed steel design.");

			// `??` reports the steel's error first, and the shape is validated only when the steel
			// returns no error.
			var error = mSteel.IsValid() ?? mShape.IsValid();
			if (error != null) throw new IXRARIXException(error);
		}

		protected override double? ConstrainedDepth => mShape.Depth;

		protected override double? ConstrainedWidth => mShape.Width;

		protected override MemberCheck Check()
		{
			try
			{
				// Points is materialized before the results are built, so a solver error for any
				// point is thrown here and caught below, making the whole member check a single
				// error message.
				var points = Points();

				return new MemberCheck(
					Member.ID,
					DesignUtilities.Check(
						MoreLinq.Enumerate(
							CheckDeflection(),
							CheckSize(),
							Check(points, PMxMy1),
							Check(points, PMxMy2),
							Check(points, MxVy),
							Check(points, MyVx)),
						Parameters.CheckLevel,
						Parameters.UnitySuccessLimit,
						Cancel));
			}
			catch (IXRARIXException e)
			{
				return new MemberCheck(Member.ID, e.Message);
			}
		}

		private IEnumerable<CheckResult> Check(IEnumerable<CFSPoint> points, Func<CFSPoint, CheckResult> ls)
		{
			// Limit-state builders return null for negligible ratios, and those entries are
			// dropped here.
			return points.Select(p => ls(p)).Where(r => r != null);
		}

		private IReadOnlyList<CFSPoint> Points()
		{
			// Points and inputs are arrays so that results[i] lines up with points[i] and input[i]
			// by index.
			var points = CheckPoints.ToArray();
			var input = points.Select(p => (GetForces(p), GetParameters(p))).ToArray();
			var results = LoadCFS.Check(mShape.CFSPath, mSteel.Fy, mSteel.Fu, Parameters.AllowColdWorkIncrease, input, Cancel);

			return Enumerable.Range(0, points.Length).Select(i =>
			{
				var result = results[i];
				// One failing point aborts the member rather than being skipped.
				if (result.Error != null) throw new IXRARIXException(result.Error);
				return new CFSPoint(points[i], input[i].Item2, result.Item);
			}).ToArray();
		}

		private CheckResult PMxMy1(CFSPoint p)
		{
			return Combined(p.Unity.PMxMy1, "Axial + Flexure 1", p.Parameters, p.Point);
		}

		private CheckResult PMxMy2(CFSPoint p)
		{
			return Combined(p.Unity.PMxMy2, "Axial + Flexure 2", p.Parameters, p.Point);
		}

		private CheckResult MxVy(CFSPoint p)
		{
			return Result(
				"Strong Flexure + Shear",
				new CheckUnity(
					p.Unity.MxVy,
					FlexureAndShearReference),
				p.Point,
				CbzDetail(p.Parameters),
				CmzDetail(p.Parameters),
				KlzDetail(p.Parameters),
				KltDetail(p.Parameters));
		}

		private CheckResult MyVx(CFSPoint p)
		{
			return Result(
				"Weak Flexure + Shear",
				new CheckUnity(
					p.Unity.MyVx,
					FlexureAndShearReference),
				p.Point,
				CbyDetail(p.Parameters),
				CmyDetail(p.Parameters),
				KlyDetail(p.Parameters),
				KltDetail(p.Parameters));
		}

		private CheckResult Combined(double u, string caption, CFSDesignParameters parameters, CheckPoint point)
		{
			return Result(
				caption,
				new CheckUnity(u, AxialAndFlexureReference(point)),
				point,
				CbzDetail(parameters),
				CbyDetail(parameters),
				CmzDetail(parameters),
				CmyDetail(parameters),
				KlzDetail(parameters),
				KlyDetail(parameters),
				KltDetail(parameters));
		}

		private static CheckResult Result(string title, CheckUnity unity, CheckPoint point, params Detail[] details)
		{
			// Written as `!(Ratio > 0.005)` so a NaN ratio is also dropped; a ratio of 0.004 gives
			// null and 0.3 gives a titled Combined result.
			return !(unity.Ratio > 0.005) ? null :
				new CheckResult(CheckType.Combined, point, unity.WithDetails(details)).WithTitle(title);
		}

		/// <summary>
		/// The clause depends on the spec generation, the spec level and the sign of Fx: positive
		/// Fx picks H1.1, C5.1.2 or C5.1.1, and zero or negative Fx picks the matching second
		/// clause.
		/// </summary>
		private string AxialAndFlexureReference(CheckPoint point)
		{
			return NewSpecReference
				? Force(point, MemberForce.Fx) > 0.0
					? "H1.1"
					: "H1.2"
				: StrengthChecks
					? Force(point, MemberForce.Fx) > 0.0
						? "C5.1.2"
						: "C5.2.2"
					: Force(point, MemberForce.Fx) > 0.0
						? "C5.1.1"
						: "C5.2.1";
		}

		private string FlexureAndShearReference
		{
			get
			{
				return NewSpecReference
					? "H2"
					: StrengthChecks
						? "C3.3.2"
						: "C3.3.1";
			}
		}

		/// <summary>
		/// The z-labelled details read the solver's x fields (Cbx, Cmx, Kx, Lx), so strong-axis
		/// values are reported under z.
		/// </summary>
		private static Detail CbzDetail(CFSDesignParameters parameters) => new PhysicalDetail("Cbz", ETUnit.UNITLESS_UNIT, parameters.Cbx);

		private static Detail CbyDetail(CFSDesignParameters parameters) => new PhysicalDetail("Cby", ETUnit.UNITLESS_UNIT, parameters.Cby);

		private static Detail CmzDetail(CFSDesignParameters parameters) => new PhysicalDetail("Cmz", ETUnit.UNITLESS_UNIT, parameters.Cmx);

		private static Detail CmyDetail(CFSDesignParameters parameters) => new PhysicalDetail("Cmy", ETUnit.UNITLESS_UNIT, parameters.Cmy);

		private static Detail KlzDetail(CFSDesignParameters parameters) => new PhysicalDetail("KLz", ETUnit.LENGTH_LARGE_UNIT, parameters.Kx * parameters.Lx);

		private static Detail KlyDetail(CFSDesignParameters parameters) => new PhysicalDetail("KLy", ETUnit.LENGTH_LARGE_UNIT, parameters.Ky * parameters.Ly);

		private static Detail KltDetail(CFSDesignParameters parameters) => new PhysicalDetail("KLt", ETUnit.LENGTH_LARGE_UNIT, parameters.Kt * parameters.Lt);

		private bool StrengthChecks => Parameters.SpecLevel == SpecificationLevel.Strength;

		/// <summary>
		/// Specification values above 9 switch every reference to the chapter H clauses.
		/// </summary>
		private bool NewSpecReference => (int)Parameters.Specification > 9;

		#endregion



		#region Calculations

		private CFSForces GetForces(CheckPoint point)
		{
			// Axial force is sent with its sign reversed, and the first two components are always
			// zero.
			return new CFSForces(0, 0, GeometricMx(point), GeometricMy(point), -Force(point, MemberForce.Fx), GeometricVx(point), GeometricVy(point)); // 1.0 * Vxapp = Vx; 1.0 * Vyapp = Vy;
		}

		private CFSDesignParameters GetParameters(CheckPoint point)
		{
			// The Ly slot receives Lbz from the unbraced lengths, not a weak-axis length.
			var unbraced = UnbracedLengths(point.Location.Offset, Force(point, MemberForce.Mz));
			var KLy = unbraced.Lbz; // KL for torsional

			return new CFSDesignParameters(
				GetCb(false, point), //Cbx // Coefficient
				GetCb(true, point), //Cby // Coefficient
				GetCm(false, point), //Cmx // Coefficient
				GetCm(true, point), //Cmy // Coefficient
				1000.0, //phi_c
				1000.0, //phi_b
				0, //phi_t
				0, //phi_v
				Parameters.Kf, //Kf
				unbraced.Kz, //Kx
				unbraced.Ky, //Ky
				unbraced.Ktorsion, //Kt
				unbraced.Lz, //Lx (Strong axis - KLx)
				KLy, //Ly (Weak axis - KLy)
				unbraced.Ltor, //Lt
				point.Result.MemberLength, //Lm
				0.0, // (L1)
				0.0, // (L2)
				(int)Parameters.BracedFlange, //Fc_c
				Parameters.R, //Kc
				(int)Parameters.Specification, //AISI_SPEC
				Parameters.ElasticBuckling, //PMyBF //Elastic for BF I section
				point.Result.HasGeoK); //AnalysisType
		}

		/// <summary>
		/// The order is: a user-set Cb wins, envelope results get 1.0, a continuously braced flange
		/// gets 1.0, and otherwise CalcCb is applied to the segment's moment diagram. The weak axis
		/// always uses the Strong brace location; the strong axis picks the flange from the moment
		/// sign.
		/// </summary>
		private double GetCb(bool bIsWeak, CheckPoint point)
		{
			MemberForce MForce = (bIsWeak) ? MemberForce.My : MemberForce.Mz;

			bool bIsPosMoment = Force(point, MForce) > 0.0;

			// Use user-defined Cb if it is set.
			if ((bIsWeak && Parameters.Cby != null) || (!bIsWeak && Parameters.Cbz != null))
			{
				return bIsWeak ? Parameters.Cby.Value : Parameters.Cbz.Value;
			}

			if (point.Result.IsEnvelope)
			{
				return 1.0;
			}

			BraceLocation bracePos = bIsWeak ? BraceLocation.Strong : BraceEnums.BendingLocation(bIsPosMoment);
			if (Bracing.IsContinuous(bracePos))
			{
				// If segment is continuous, then consider unbraced length: Cb = 1.0
				return 1.0;
			}

			return Cb(
				moments => CalcCb(moments.Extreme, moments.Quarter, moments.Half, moments.ThreeQuarter),
				point.Result,
				bracePos,
				point.Location.Offset,
				MForce);
		}

		/// <summary>
		/// Computes Cb = 12.5|Mmax| / (2.5Mmax + 3|Ma| + 4|Mb| + 3|Mc|), capped at 3.0, with 1.0
		/// when the result is at most 0.001 or the denominator is not positive. For uniform moment
		/// 10 it gives 125/125 = 1.0; for max 10, quarter points 2.5, 5 and 7.5 it gives 125/75 ≈
		/// 1.67.
		/// </summary>
		private static double CalcCb(double max, double ma, double mb, double mc)
		{
			var cb = 1.0;
			var denominators = 2.5 * max + 3.0 * Math.Abs(ma) + 4.0 * Math.Abs(mb) + 3.0 * Math.Abs(mc);
			if (denominators > 0.0)
			{
				cb = 12.5 * Math.Abs(max) / denominators;
				if (cb > 3.0) cb = 3.0;
				if (cb <= 0.001) cb = 1.0;
			}

			return cb;
		}

		/// <summary>
		/// The order is: a user-set Cm wins, sidesway gives 0.85, a bay whose start is not before
		/// its end gives 1, and otherwise the end-moment formula applies when the shear along the
		/// member is constant. An end offset of zero is read as the member length.
		/// </summary>
		private double GetCm(bool bIsWeak, CheckPoint _cp)
		{
			bool moment = (bIsWeak ? GeometricMy(_cp) : GeometricMx(_cp)) > 0.0;

			// Use user-defined Cm if it is set.
			if ((bIsWeak && Parameters.Cmy != null) || (!bIsWeak && Parameters.Cmz != null))
			{
				return bIsWeak ? Parameters.Cmy.Value : Parameters.Cmz.Value;
			}

			//Cmx
			if (IsSideSway(bIsWeak))
			{
				return 0.85;
			}

			BraceLocation pos = bIsWeak ? BraceLocation.Strong : BraceEnums.BendingLocation(moment);
			var bay = Bracing.Bay(pos, _cp.Location.Offset);
			var startPoint = bay.StartOffset;
			var endPoint = bay.EndOffset;
			if (endPoint.IsZero()) endPoint = Member.Length;

			// Single brace.
			if (startPoint >= endPoint) return 1;

			MemberDemands r = _cp.Result;
			MemberForce MFormer = (bIsWeak) ? MemberForce.My : MemberForce.Mz;

			//   --M1--------------------------M2--    // Bended segment of member
			//   --^--Start Point---------Endpoint--    // Full Unbraced segment

			double Cmx = 1.0;

			// For the weak axis this is always true; for the strong axis it is true only when Vy
			// is constant along the member.
			bool bNoTransversal = !IsLoadedTransversely(r, !bIsWeak) || bIsWeak;
			// True only for the weak axis when Vz varies, which keeps Cm at 1.0.
			bool bNo2Transversal = IsLoadedTransversely(r, bIsWeak) && bIsWeak;

			if (bNoTransversal && !bNo2Transversal)
			{
				double M1 = Force(r, startPoint, MFormer);
				double M2 = Force(r, endPoint, MFormer);

				if (M1.IsZero() && M2.IsZero())
				{//Tension only
					return 1.0;
				}

				//Compute the smaller-moment-to-larger-moment ratio (M1/M2)
				double m1m2 = 0.0;
				// m1m2 becomes smaller over larger magnitude, in [0, 1]; equal magnitudes fall to
				// the else branch and give 1.
				if ((Math.Abs(M1) < Math.Abs(M2)) && !(M2).IsZero())
				{
					m1m2 = Math.Abs(M1) / Math.Abs(M2);
				}
				else if (!(M1).IsZero())
				{
					m1m2 = Math.Abs(M2) / Math.Abs(M1);
				}

				//M1/M2 is positive if the segment is bent in reverse curvature and M1/M2 is negative if the segment is bent in single curvature.
				int sign1 = Math.Sign(M1);
				int sign2 = Math.Sign(M2);
				// Example: M1 = 5 and M2 = 10 with the same sign give m1m2 = -0.5 and Cm = 0.8;
				// with opposite signs m1m2 = 0.5 and Cm = 0.4. If one end moment is zero, the
				// signs differ, the ratio is 0 and Cm = 0.6.
				if (sign1 == sign2)
				{
					//Same sign implies reverse curvature.
					m1m2 *= -1;
				}

				//It is minimum equal to -1
				Cmx = 0.6 - 0.4 * m1m2;
				if (Cmx > 1.0) Cmx = 1.0;
				// The result is held between 0.001 and 1.0.
				if (Cmx < 0.001) Cmx = 0.001;
			}

			return Cmx;
		}

		// This method is used in GetCm() to see if transversal loads are placed within the member
		private static bool IsLoadedTransversely(MemberDemands r, bool bStrongAxis)
		{
			// Checks Vy for the strong axis and Vz for the weak axis, and returns true as soon as
			// any location's shear differs from the first. A demand with zero or one location
			// returns false.
			MemberForce temp = !bStrongAxis ? MemberForce.Vz : MemberForce.Vy;
			double first, current;
			first = Force(r, 0, temp);
			for (int i = 1; i < r.Locations; ++i)
			{
				current = Force(r, i, temp);
				if (!DoubleUtility.Equals(first, current))
					return true;
			}
			return false;
		}
		#endregion
	}
}
