/*
 * Computes the nominal compressive strength of a steel member for each supported shape type. Pn
 * dispatches on the shape type. Each path turns the two effective lengths into slenderness ratios
 * and takes an Euler stress from the larger one. Fcr_E3 turns that into a critical stress. For
 * I-shapes, channels, tees, double angles and angles, an E4_* method adds a torsional or
 * flexural-torsional elastic stress, which goes through Fcr_E3 the same way. Stresses become
 * forces over the gross area, and a local-buckling force comes from an effective area
 * (LocalBucklingArea) times Fcr (Pn_E7). The candidate forces are passed to
 * SpecCapacityComparer.Controlling. An error-carrying stress from any Fe step is returned early as
 * a force-unit error. Everything is static and keeps no state between calls.
 */
using System;
using IXRARIX.Core.Properties;
using IXRARIX.Core.Units;
using IXRARIX.Core.Utility;
using IXRARIX.Data.Shapes;
using IXRARIX.Design.Results;
using static IXRARIX.Core.Utility.DoubleUtility;
using static IXRARIX.Core.Utility.Debugging;

namespace IXRARIX.Design.Members.Steel
{
	public partial class AISC2022Spec
	{
		/// <summary>
		/// Reached through Pn, which CheckCompression calls. Every member is static and receives
		/// the shape on each call.
		/// </summary>
		private static class AxialEqns2022
		{
			/// <summary>
			/// Stands for an Fe with no buckling, returned when an effective length or slenderness
			/// is not positive. Fcr_E3 then yields Fy, because Fy/Infinity is 0.
			/// </summary>
			private const double Infinity = double.PositiveInfinity;

			/// <summary>
			/// KL1 is paired with R1 and KL2 with R2 of the section, except for tees and double
			/// angles, which reorder the pair by geometric inertia. Rectangle and Circle share the
			/// solid path, which has no local-buckling or torsional candidate. Any other type value
			/// throws ArgumentOutOfRangeException.
			/// </summary>
			public static SpecCapacity Pn(SteelShape shape, double KL1, double KL2, double KLtor, bool checkConstrainedFTB)
			{
				switch (shape.Type)
				{
					case SteelShape.ShapeType.IShape:
						return Pn_IShape(shape, KL1, KL2, KLtor, checkConstrainedFTB);
					case SteelShape.ShapeType.Channel:
						return Pn_Channel(shape, KL1, KL2, KLtor);
					case SteelShape.ShapeType.RectangularTube:
						return Pn_RectangularTube(shape, KL1, KL2);
					case SteelShape.ShapeType.Pipe:
						return Pn_Pipe(shape, KL1, KL2);
					case SteelShape.ShapeType.DoubleAngle:
					case SteelShape.ShapeType.Tee:
						return Pn_TeeOr2L(shape, KL1, KL2, KLtor);
					case SteelShape.ShapeType.Angle:
						return Pn_Angle(shape, KL1, KL2, KLtor);
					case SteelShape.ShapeType.Rectangle:
					case SteelShape.ShapeType.Circle:
						return Pn_SolidShape(shape, KL1, KL2);
					default:
						throw new ArgumentOutOfRangeException("Type", string.Format(Resources.AddedANewEnumValue, "ShapeType"));
				}
			}

			private static SpecCapacity Pn_IShape(SteelShape shape, double KL1, double KL2, double KLtor, bool checkConstrainedFTB)
			{
				// Only the larger ratio is carried into Fe_Euler, because it gives the smaller
				// Euler stress. For example, KL1/R1 = 60 and KL2/R2 = 90 gives Fe from 90.
				var (klr1, klr2) = GetSlenderness(shape, KL1, KL2);
				SpecCapacity fe = Fe_Euler(shape.E, Math.Max(klr1, klr2));
				// An error here is turned into a force-unit error, so Pn returns one kind of
				// result whichever step failed.
				if (fe.Error != null)
					return ForceCapacity(fe, shape);

				SpecCapacity fcrFlexural = Fcr_E3(shape, fe.Capacity).WithDetail(Fe(fe));
				SpecCapacity pnFlexural = ForceCapacity(fcrFlexural, shape);

				// checkConstrainedFTB selects the E4-10 expression (E4_FeCFTB). Otherwise the
				// E4_Fez value is used, relabelled E4-2.
				SpecCapacity feTorsional = checkConstrainedFTB ? E4_FeCFTB(shape, KLtor) : E4_FeDoublySymmetric(shape, KLtor);
				if (feTorsional.Error != null)
					return ForceCapacity(feTorsional, shape);

				SpecCapacity fcrTorsional = Fcr_E3(shape, feTorsional.Capacity).WithDetail(Fe(feTorsional));
				SpecCapacity pnTorsional = ForceCapacity(fcrTorsional, shape);

				// The governing critical stress, flexural or torsional, is the one used to size
				// the effective area and the local-buckling force. The flexural, torsional and
				// local forces are then compared together.
				SpecCapacity fcr = SpecCapacityComparer.Controlling(fcrFlexural, fcrTorsional);
				double ae = LocalBucklingArea(shape, fcr.Capacity);
				SpecCapacity pnLocal = Pn_E7(fcr, ae);
				return SpecCapacityComparer.Controlling(new[] { pnFlexural, pnTorsional, pnLocal });
			}

			private static SpecCapacity Pn_Channel(SteelShape shape, double KL1, double KL2, double KLtor)
			{
				var (klr1, klr2) = GetSlenderness(shape, KL1, KL2);
				SpecCapacity fe = Fe_Euler(shape.E, Math.Max(klr1, klr2));
				if (fe.Error != null)
					return ForceCapacity(fe, shape);

				SpecCapacity fcrFlexural = Fcr_E3(shape, fe.Capacity).WithDetail(Fe(fe));
				SpecCapacity pnFlexural = ForceCapacity(fcrFlexural, shape);

				// E4_Fez reads Cw.Value for channels, so the missing value is reported here with a
				// clear message.
				if (!shape.Cw.HasValue)
					throw new IXRARIXException("The steel shape must have a positive value for Cw.");

				// For channels the first slenderness ratio (KL1/R1) is treated as the
				// symmetry-axis ratio. Tees and double angles pass klr2 instead.
				SpecCapacity feTorsional = E4_FeSinglySymmetric(shape, klr1, KLtor);
				if (feTorsional.Error != null)
					return ForceCapacity(feTorsional, shape);

				SpecCapacity fcrTorsional = Fcr_E3(shape, feTorsional.Capacity).WithDetail(Fe(feTorsional));
				SpecCapacity pnTorsional = ForceCapacity(fcrTorsional, shape);

				SpecCapacity fcr = SpecCapacityComparer.Controlling(fcrFlexural, fcrTorsional);
				double ae = LocalBucklingArea(shape, fcr.Capacity);
				SpecCapacity pnLocal = Pn_E7(fcr, ae);
				return SpecCapacityComparer.Controlling(new[] { pnFlexural, pnTorsional, pnLocal });
			}

			/// <summary>
			/// Tubes and pipes get no torsional candidate: only flexural buckling and local
			/// buckling are compared.
			/// </summary>
			private static SpecCapacity Pn_RectangularTube(SteelShape shape, double KL1, double KL2)
			{
				var (klr1, klr2) = GetSlenderness(shape, KL1, KL2);
				SpecCapacity fe = Fe_Euler(shape.E, Math.Max(klr1, klr2));
				if (fe.Error != null)
					return ForceCapacity(fe, shape);

				SpecCapacity fcr = Fcr_E3(shape, fe.Capacity).WithDetail(Fe(fe));
				SpecCapacity pnFlexural = ForceCapacity(fcr, shape);
				double ae = LocalBucklingArea(shape, fcr.Capacity);
				SpecCapacity pnLocal = Pn_E7(fcr, ae);
				return SpecCapacityComparer.Controlling(pnFlexural, pnLocal);
			}

			private static SpecCapacity Pn_Pipe(SteelShape shape, double KL1, double KL2)
			{
				var (klr1, klr2) = GetSlenderness(shape, KL1, KL2);
				SpecCapacity fe = Fe_Euler(shape.E, Math.Max(klr1, klr2));
				if (fe.Error != null)
					return ForceCapacity(fe, shape);

				SpecCapacity fcr = Fcr_E3(shape, fe.Capacity).WithDetail(Fe(fe));
				SpecCapacity pnFlexural = ForceCapacity(fcr, shape);
				double ae = LocalBucklingArea(shape, fcr.Capacity);
				SpecCapacity pnLocal = Pn_E7(fcr, ae);
				return SpecCapacityComparer.Controlling(pnFlexural, pnLocal);
			}

			private static SpecCapacity Pn_TeeOr2L(SteelShape shape, double KL1, double KL2, double KLtor)
			{
				// GetSlenderness_Tand2L uses Rz and Ry rather than R1 and R2, and swaps the pair
				// when IyGeo exceeds IxGeo.
				var (klr1, klr2) = GetSlenderness_Tand2L(shape, KL1, KL2);
				SpecCapacity fe = Fe_Euler(shape.E, Math.Max(klr1, klr2));
				if (fe.Error != null)
					return ForceCapacity(fe, shape);

				SpecCapacity fcrFlexural = Fcr_E3(shape, fe.Capacity).WithDetail(Fe(fe));
				SpecCapacity pnFlexural = ForceCapacity(fcrFlexural, shape);

				if (!shape.Cw.HasValue)
					throw new IXRARIXException("The steel shape must have a positive value for Cw.");

				SpecCapacity feTorsional = E4_FeSinglySymmetric(shape, klr2, KLtor);
				if (feTorsional.Error != null)
					return ForceCapacity(feTorsional, shape);

				SpecCapacity fcrTorsional = Fcr_E3(shape, feTorsional.Capacity).WithDetail(Fe(feTorsional));
				SpecCapacity pnTorsional = ForceCapacity(fcrTorsional, shape);

				SpecCapacity fcr = SpecCapacityComparer.Controlling(fcrFlexural, fcrTorsional);
				double ae = LocalBucklingArea(shape, fcr.Capacity);
				SpecCapacity pnLocal = Pn_E7(fcr, ae);
				return SpecCapacityComparer.Controlling(new[] { pnFlexural, pnTorsional, pnLocal });
			}

			private static SpecCapacity Pn_Angle(SteelShape shape, double KL1, double KL2, double KLtor)
			{
				// Single angles use the principal radii R1 and R2 directly, without a helper.
				double klr1 = KL1 / shape.Shape.R1;
				double klr2 = KL2 / shape.Shape.R2;
				SpecCapacity fe = Fe_Euler(shape.E, Math.Max(klr1, klr2));
				if (fe.Error != null)
					return ForceCapacity(fe, shape);

				SpecCapacity fcrFlexural = Fcr_E3(shape, fe.Capacity).WithDetail(Fe(fe));
				SpecCapacity pnFlexural = ForceCapacity(fcrFlexural, shape);

				double maxRatio = Math.Max(shape.b_t, shape.h_tw);
				// This error check runs before the b/t test below. An error from the cubic solver
				// therefore ends the method even for an angle whose legs would not bring in the
				// torsional candidate.
				SpecCapacity feTorsional = E4_FeUnsymmetric(shape, klr1, klr2, KLtor);
				if (feTorsional.Error != null)
					return ForceCapacity(feTorsional, shape);

				// The torsional candidate exists only when the larger leg ratio exceeds
				// 0.71·sqrt(E/Fy); otherwise a null entry is passed on. With E = 29000 and Fy =
				// 36, sqrt(E/Fy) ≈ 28.4 and the limit ≈ 20.2, so a leg ratio of 16 adds no
				// torsional candidate.
				SpecCapacity pnTorsional = maxRatio > 0.71 * shape.Sqrt_E_Fy
					? ForceCapacity(Fcr_E3(shape, feTorsional.Capacity).WithDetail(Fe(feTorsional)), shape)
					: null;

				// For angles the effective area always uses the flexural Fcr, even when a
				// torsional candidate exists.
				double ae = LocalBucklingArea(shape, fcrFlexural.Capacity);
				SpecCapacity pnLocal = Pn_E7(fcrFlexural, ae);
				return SpecCapacityComparer.Controlling(new[] { pnFlexural, pnTorsional, pnLocal });
			}

			private static SpecCapacity Pn_SolidShape(SteelShape shape, double KL1, double KL2)
			{
				var (klr1, klr2) = GetSlenderness(shape, KL1, KL2);
				SpecCapacity fe = Fe_Euler(shape.E, Math.Max(klr1, klr2));
				if (fe.Error != null)
					return ForceCapacity(fe, shape);

				// Solid shapes return the flexural force alone, with the Fe detail attached after
				// conversion to force.
				return ForceCapacity(Fcr_E3(shape, fe.Capacity), shape).WithDetail(Fe(fe));
			}

			/// <summary>
			/// Uses the E3-2 expression when Fy/Fe ≤ 2.25 and E3-3 otherwise. With Fy = 50 and Fe =
			/// 40, the ratio is 1.25 and Fcr = 0.658^1.25·50 ≈ 29.6. With Fe = 20, the ratio is 2.5
			/// and Fcr = 0.877·20 = 17.54.
			/// </summary>
			private static SpecCapacity Fcr_E3(SteelShape shape, double Fe)
			{
				if (shape.Fy / Fe <= 2.25)
					return StressCapacity(InelasticBuckling(shape.Fy, Fe), "E3-2");

				return StressCapacity(ElasticBuckling(Fe), "E3-3");
			}

			private static double InelasticBuckling(double fy, double fe)
			{
				// An infinite Fe returns Fy directly. This gives the same value as the power form,
				// since 0.658^0 is 1.
				return IsInfinity(fe) ? fy : Math.Pow(0.658, fy / fe) * fy;
			}

			private static double ElasticBuckling(double fe)
			{
				return 0.877 * fe;
			}

			private static SpecCapacity Fe_Euler(double E, double KL_r)
			{
				return StressCapacity(EulerBuckling(E, KL_r), "E3-4");
			}

			/// <summary>
			/// π²E/(KL/r)². For E = 29000 and KL/r = 100 this is about 28.6. A zero or negative
			/// ratio gives Infinity rather than dividing by zero.
			/// </summary>
			private static double EulerBuckling(double E, double KL_r)
			{
				return KL_r > 0 ? Math.Pow(Math.PI, 2) * E / Math.Pow(KL_r, 2) : Infinity;
			}

			/// <summary>
			/// Requires Cw before E4_Fez reads it. The result is E4_Fez's stress under the E4-2
			/// reference.
			/// </summary>
			private static SpecCapacity E4_FeDoublySymmetric(SteelShape shape, double KLtor)
			{
				if (!shape.Cw.HasValue)
					throw new IXRARIXException("The steel shape must have a positive, non-zero value for Cw.");

				return E4_Fez(shape, KLtor).WithReference("E4-2");
			}

			/// <summary>
			/// Combines the Euler stress about the symmetry axis with the torsional stress from
			/// E4_Fez. An error from either is returned unchanged, still in stress units, and the
			/// caller converts it to force.
			/// </summary>
			private static SpecCapacity E4_FeSinglySymmetric(SteelShape shape, double KL_rSymmetry, double KLtor)
			{
				SpecCapacity fey = Fe_Euler(shape.E, KL_rSymmetry);
				if (fey.Error != null)
					return fey;

				SpecCapacity fez = E4_Fez(shape, KLtor);
				if (fez.Error != null)
					return fez;

				return StressCapacity(FlexuralTorsional(fey.Capacity, fez.Capacity), "E4-3")
					.WithDetail(Fe(fey, "y"))
					.WithDetail(Fe(fez, "z"));

				// The smaller root of the two-term interaction. An infinite term gives the other
				// term as the limit so that inf/inf does not produce NaN.
				double FlexuralTorsional(double y, double z)
				{
					if (IsInfinity(y))
						return z;
					if (IsInfinity(z))
						return y;

					double H = shape.Shape.H.Value;
					// With Fey = 30, Fez = 50 and H = 0.8: the sum is 80, 4·30·50·0.8/6400 = 0.75,
					// the square root of (1 − 0.75) is 0.5, and 80/1.6·0.5 = 25. The result is
					// below both inputs.
					return (y + z) / (2 * H) * (1 - Math.Sqrt(1 - 4 * y * z * H / Math.Pow(y + z, 2)));
				}
			}

			/// <summary>
			/// Finds the smallest positive root of the cubic in E4_6_CubicEqn. If either principal
			/// slenderness is zero, it returns Infinity at once, before the Cw check.
			/// </summary>
			private static SpecCapacity E4_FeUnsymmetric(SteelShape s, double KL_rx, double KL_ry, double KLtor)
			{
				if (IsZero(KL_rx) || IsZero(KL_ry))
					return StressCapacity(Infinity, "E4-4");

				if (!s.Cw.HasValue)
					throw new IXRARIXException("The steel shape must have a positive, non-zero value for Cw.");

				// Fex and Fey are read straight from Fe_Euler without an error check; only their
				// capacities feed the cubic.
				double fex = Fe_Euler(s.E, KL_rx).Capacity;
				double fey = Fe_Euler(s.E, KL_ry).Capacity;
				SpecCapacity fez = E4_Fez(s, KLtor);
				// Squared ratios of the principal shear-center coordinates to ro, used as the x_r
				// and y_r coefficients of the cubic.
				double xr = Math.Pow(s.PrincipalShearCenter.X / s.ro, 2);
				double yr = Math.Pow(s.PrincipalShearCenter.Y / s.ro, 2);

				// At zero stress the cubic equals −Fex·Fey·Fez. The first sign change found while
				// scanning upward therefore brackets the smallest positive root.
				double valueAtZero = E4_6_CubicEqn(0, fex, fey, fez.Capacity, xr, yr);
				double valueAtLow = 0;
				double low = 0;
				double high = 0;
				double guess = 100001;

				// Coarse scan over whole stress units from 1 to 99999. It stops at the first
				// integer whose value has the opposite sign to the value at zero, and keeps the
				// previous integer as the lower bracket.
				for (int i = 1; i < 100000; i++)
				{
					guess = i;
					double value = E4_6_CubicEqn(guess, fex, fey, fez.Capacity, xr, yr);
					if (value * valueAtZero < 0)
					{
						low = guess - 1;
						valueAtLow = E4_6_CubicEqn(low, fex, fey, fez.Capacity, xr, yr);
						high = guess;
						break;
					}

					// An integer that hits the root exactly is returned without bisection.
					if (IsZero(value))
						return StressCapacity(guess, "E4-4");
				}

				// high is still 0 only when the scan found no sign change. That case becomes an
				// error capacity instead of a stress.
				if (high <= 0)
					return new SpecCapacity("Cannot solve the cubic equation E4-6", ETUnit.STRESS_UNIT, "E4-4");

				// Bisection keeps the lower bound's function value, so each half step needs one
				// new evaluation. A one-unit bracket from the scan narrows below 0.001 in ten
				// halvings (1/1024).
				while (high - low > 0.001)
				{
					guess = (low + high) / 2;
					double value = E4_6_CubicEqn(guess, fex, fey, fez.Capacity, xr, yr);
					if (value * valueAtLow < 0)
					{
						high = guess;
					}
					else
					{
						if (IsZero(value))
							return StressCapacity(guess, "E4-4");

						low = guess;
						valueAtLow = value;
					}
				}

				return StressCapacity((high + low) / 2, "E4-4");
			}

			/// <summary>
			/// Computes (π²·E·Cw/KLtor² + G·J)/(A·ro²). Tees and double angles use Cw = 0, which
			/// leaves only the G·J term, and their Cw is never read. Ro is read through .Value, so
			/// a missing Ro throws. A non-positive KLtor gives Infinity.
			/// </summary>
			private static SpecCapacity E4_Fez(SteelShape shape, double KLtor)
			{
				double area = shape.Area;
				double e = shape.E;
				double g = shape.G;
				double j = shape.J;
				double ro = shape.Shape.Ro.Value;
				double cw = shape.IsTee || shape.IsDoubleAngle ? 0 : shape.Cw.Value;
				return StressCapacity(KLtor > 0
					? (Math.Pow(Math.PI, 2) * e * cw / Math.Pow(KLtor, 2) + g * j) / (area * Math.Pow(ro, 2))
					: Infinity, "E4-7");
			}

			/// <summary>
			/// Only for I-shapes. yo is half the depth. The warping term adds Iy·yo², and the
			/// denominator is Ix + Iy + yo²·A.
			/// </summary>
			private static SpecCapacity E4_FeCFTB(SteelShape shape, double KLtor)
			{
				AssertCondition(shape.IsIShape, "ConstrainedAxisFTB only applies to IShapes.");
				if (!shape.Cw.HasValue)
					throw new IXRARIXException("The steel shape must have a positive, non-zero value for Cw.");

				double area = shape.Area;
				double ix = shape.Iz;
				double iy = shape.Iy;
				double yo = shape.Depth / 2;
				double e = shape.E;
				double g = shape.G;
				double j = shape.J;
				double cw = shape.Cw.Value;
				return StressCapacity(KLtor > 0
					? (Math.Pow(Math.PI, 2) * e * (cw + iy * Math.Pow(yo, 2)) / Math.Pow(KLtor, 2) + g * j) / (ix + iy + Math.Pow(yo, 2) * area)
					: Infinity, "E4-10");
			}

			/// <summary>
			/// Multiplies the chosen Fcr by the effective area and records Fn, with its own
			/// reference, and Ae as details. An error stress passes through as a force-unit error
			/// under the stress's reference.
			/// </summary>
			private static SpecCapacity Pn_E7(SpecCapacity stress, double Ae)
			{
				AssertObject(stress, "Fn sent for ForceCapacity is null");
				if (stress.Error != null)
					return new SpecCapacity(stress.Error, ETUnit.FORCE_UNIT, stress.Reference);

				return new SpecCapacity(stress.Capacity * Ae, ETUnit.FORCE_UNIT, "E7-1")
					.WithDetail("Fn (" + stress.Reference + ")", stress)
					.WithDetail("Ae", ETUnit.AREA_SMALL_UNIT, Ae);
			}

			/// <summary>
			/// Solid rectangles and circles never reach this method, because Pn_SolidShape has no
			/// local-buckling step. Pipes ignore Fcr and use only the D/t rule in AePipe.
			/// </summary>
			private static double LocalBucklingArea(SteelShape shape, double fcr)
			{
				switch (shape.Type)
				{
					case SteelShape.ShapeType.Channel:
						return AeChannel(shape, fcr);
					case SteelShape.ShapeType.IShape:
						return AeIShape(shape, fcr);
					case SteelShape.ShapeType.Angle:
						return AeAngle(shape, fcr);
					case SteelShape.ShapeType.DoubleAngle:
						return AeDoubleAngle(shape, fcr);
					case SteelShape.ShapeType.Tee:
						return AeTee(shape, fcr);
					case SteelShape.ShapeType.Pipe:
						return AePipe(shape.Area, shape.b_t, shape.E_Fy);
					case SteelShape.ShapeType.RectangularTube:
						return AeRectTube(shape, fcr);
					default:
						throw new IXRARIXException("bad shape type in LocalBucklingArea");
				}
			}

			/// <summary>
			/// Returns the gross area when both ratios are under their B41LambdaR limits. Otherwise
			/// each element loses (1 − factor)·b_t·t², which is its width b_t·t times t. The flange
			/// term is counted four times and the web once. For example, b_t = 10, Tf = 0.5 and a
			/// flange factor of 0.9 remove 4·0.1·10·0.25 = 1.0.
			/// </summary>
			private static double AeIShape(SteelShape shape, double Fcr)
			{
				double flangeLimit = B41LambdaR(shape, true);
				double webLimit = B41LambdaR(shape, false);
				if (shape.b_t < flangeLimit && shape.h_tw < webLimit)
					return shape.Area;

				// Flanges use the unstiffened imperfection constants and the web uses the
				// stiffened ones.
				var flangeAdj = ImperfectionAdj(false, false);
				var webAdj = ImperfectionAdj(true, false);
				double flangeFactor = EffectiveWidthFactor(shape.b_t, flangeLimit, shape.Fy, Fcr, flangeAdj);
				double webFactor = EffectiveWidthFactor(shape.h_tw, webLimit, shape.Fy, Fcr, webAdj);
				double flangeLoss = 4 * (1 - flangeFactor) * shape.b_t * Math.Pow(shape.Tf, 2);
				double webLoss = (1 - webFactor) * shape.h_tw * Math.Pow(shape.Tw, 2);
				return shape.Area - flangeLoss - webLoss;
			}

			private static double AeChannel(SteelShape shape, double Fcr)
			{
				double flangeLimit = B41LambdaR(shape, true);
				double webLimit = B41LambdaR(shape, false);
				if (shape.b_t < flangeLimit && shape.h_tw < webLimit)
					return shape.Area;

				var flangeAdj = ImperfectionAdj(false, false);
				var webAdj = ImperfectionAdj(true, false);
				double flangeFactor = EffectiveWidthFactor(shape.b_t, flangeLimit, shape.Fy, Fcr, flangeAdj);
				double webFactor = EffectiveWidthFactor(shape.h_tw, webLimit, shape.Fy, Fcr, webAdj);
				// Same scheme as the I-shape, but the flange loss is counted twice instead of four
				// times.
				double flangeLoss = 2 * (1 - flangeFactor) * shape.b_t * Math.Pow(shape.Tf, 2);
				double webLoss = (1 - webFactor) * shape.h_tw * Math.Pow(shape.Tw, 2);
				return shape.Area - flangeLoss - webLoss;
			}

			private static double AeTee(SteelShape shape, double Fcr)
			{
				double flangeLimit = B41LambdaR(shape, true);
				double stemLimit = B41LambdaR(shape, false);
				if (shape.b_t < flangeLimit && shape.h_tw < stemLimit)
					return shape.Area;

				// The stem uses the same unstiffened constants as the flange.
				var adj = ImperfectionAdj(false, false);
				double flangeFactor = EffectiveWidthFactor(shape.b_t, flangeLimit, shape.Fy, Fcr, adj);
				double stemFactor = EffectiveWidthFactor(shape.h_tw, stemLimit, shape.Fy, Fcr, adj);
				double flangeLoss = 2 * (1 - flangeFactor) * shape.b_t * Math.Pow(shape.Tf, 2);
				double stemLoss = (1 - stemFactor) * shape.h_tw * Math.Pow(shape.Tw, 2);
				return shape.Area - flangeLoss - stemLoss;
			}

			private static double AeRectTube(SteelShape shape, double Fcr)
			{
				// One limit serves both wall ratios. The HSS constants apply to both, and each
				// wall loss is counted twice for the two opposite walls.
				double limit = B41LambdaR(shape, true);
				if (shape.b_t < limit && shape.h_tw < limit)
					return shape.Area;

				var adj = ImperfectionAdj(true, true);
				double flangeFactor = EffectiveWidthFactor(shape.b_t, limit, shape.Fy, Fcr, adj);
				double webFactor = EffectiveWidthFactor(shape.h_tw, limit, shape.Fy, Fcr, adj);
				double flangeLoss = (1 - flangeFactor) * shape.b_t * Math.Pow(shape.Tf, 2);
				double webLoss = (1 - webFactor) * shape.h_tw * Math.Pow(shape.Tw, 2);
				return shape.Area - 2 * (flangeLoss + webLoss);
			}

			private static double AeDoubleAngle(SteelShape shape, double Fcr)
			{
				// Both leg losses use Tf as the thickness, and the sum is doubled for the two
				// angles.
				double limit = B41LambdaR(shape, true);
				if (shape.b_t < limit && shape.h_tw < limit)
					return shape.Area;

				var adj = ImperfectionAdj(false, false);
				double legFactor1 = EffectiveWidthFactor(shape.b_t, limit, shape.Fy, Fcr, adj);
				double legFactor2 = EffectiveWidthFactor(shape.h_tw, limit, shape.Fy, Fcr, adj);
				double legLoss1 = (1 - legFactor1) * shape.b_t * Math.Pow(shape.Tf, 2);
				double legLoss2 = (1 - legFactor2) * shape.h_tw * Math.Pow(shape.Tf, 2);
				return shape.Area - 2 * (legLoss1 + legLoss2);
			}

			private static double AeAngle(SteelShape shape, double Fcr)
			{
				double limit = B41LambdaR(shape, true);
				if (shape.b_t < limit && shape.h_tw < limit)
					return shape.Area;

				var adj = ImperfectionAdj(false, false);
				double legFactor1 = EffectiveWidthFactor(shape.b_t, limit, shape.Fy, Fcr, adj);
				double legFactor2 = EffectiveWidthFactor(shape.h_tw, limit, shape.Fy, Fcr, adj);
				double legLoss1 = (1 - legFactor1) * shape.b_t * Math.Pow(shape.Tf, 2);
				double legLoss2 = (1 - legFactor2) * shape.h_tw * Math.Pow(shape.Tw, 2);
				return shape.Area - legLoss1 - legLoss2;
			}

			/// <summary>
			/// Full area when D/t ≤ 0.11·E/Fy and zero when D/t ≥ 0.45·E/Fy. In between, the area
			/// is scaled by 0.038·(E/Fy)/(D/t) + 2/3. With E/Fy ≈ 690 and D/t = 100, the scale is ≈
			/// 0.929. Just above the lower bound the formula gives about 1.01, so Math.Min caps the
			/// result at the gross area.
			/// </summary>
			private static double AePipe(double area, double D_t, double E_Fy)
			{
				return Math.Min((D_t <= 0.11 * E_Fy ? 1 : D_t >= 0.45 * E_Fy ? 0 : 0.038 * E_Fy / D_t + 2.0 / 3.0) * area, area);
			}

			/// <summary>
			/// The factor is 1 while λ ≤ λr·sqrt(Fy/Fcr); a lower Fcr raises this threshold. Take λ
			/// = 20, λr = 15, Fy = Fcr = 50 and the unstiffened constants (0.22, 1.49). Then Fel =
			/// (1.49·15/20)²·50 ≈ 62.4, sqrt(Fel/Fcr) ≈ 1.1175, and the factor is (1 −
			/// 0.22·1.1175)·1.1175 ≈ 0.843.
			/// </summary>
			private static double EffectiveWidthFactor(double lambda, double lambdaR, double Fy, double Fcr, (double c1, double c2) imperfection)
			{
				double fel = Math.Pow(imperfection.c2 * lambdaR / lambda, 2) * Fy;
				if (lambda <= lambdaR * Math.Sqrt(Fy / Fcr))
					return 1;

				return (1 - imperfection.c1 * Math.Sqrt(fel / Fcr)) * Math.Sqrt(fel / Fcr);
			}

			/// <summary>
			/// The hss flag takes precedence, so stiffened is ignored when hss is true.
			/// </summary>
			private static (double c1, double c2) ImperfectionAdj(bool stiffened, bool hss)
			{
				if (hss)
					return (0.2, 1.38);

				return stiffened ? (0.18, 1.31) : (0.22, 1.49);
			}

			/// <summary>
			/// Evaluated by E4_FeUnsymmetric at trial stresses, and only the sign of the result is
			/// used.
			/// </summary>
			private static double E4_6_CubicEqn(double FeGuess, double Fex, double Fey, double Fez, double x_r, double y_r)
			{
				return (FeGuess - Fex) * (FeGuess - Fey) * (FeGuess - Fez)
					- Math.Pow(FeGuess, 2) * (FeGuess - Fey) * x_r
					- Math.Pow(FeGuess, 2) * (FeGuess - Fex) * y_r;
			}

			private static (double, double) GetSlenderness(SteelShape shape, double KL1, double KL2)
			{
				return (KL1 / shape.Shape.R1, KL2 / shape.Shape.R2);
			}

			/// <summary>
			/// When IxGeo ≥ IyGeo the pair is (KL1/Rz, KL2/Ry); otherwise it is swapped.
			/// Pn_TeeOr2L's klr2 is therefore KL2/Ry in one orientation and KL1/Rz in the other.
			/// </summary>
			private static (double, double) GetSlenderness_Tand2L(SteelShape shape, double KL1, double KL2)
			{
				return shape.IxGeo >= shape.IyGeo
					? (KL1 / shape.Rz, KL2 / shape.Ry)
					: (KL2 / shape.Ry, KL1 / shape.Rz);
			}

			private static SpecCapacity StressCapacity(double capacity, string reference)
			{
				return new SpecCapacity(capacity, ETUnit.STRESS_UNIT, reference);
			}

			/// <summary>
			/// Converts a stress to a force over the gross area, keeping the stress's reference and
			/// attaching the stress as the Fn detail. Errors carry over in force units.
			/// </summary>
			private static SpecCapacity ForceCapacity(SpecCapacity stress, SteelShape shape)
			{
				AssertObject(stress, "Fn sent for ForceCapacity is null");
				if (stress.Error != null)
					return new SpecCapacity(stress.Error, ETUnit.FORCE_UNIT, stress.Reference);

				return new SpecCapacity(stress.Capacity * shape.Area, ETUnit.FORCE_UNIT, stress.Reference).WithDetail("Fn", stress);
			}

			private static bool IsInfinity(double d)
			{
				return double.IsInfinity(d);
			}

			private static Detail Fe(SpecCapacity fe)
			{
				return Fe(fe, "");
			}

			/// <summary>
			/// An infinite Fe becomes a text detail such as "Fey (E3-4) = Infinity" instead of a
			/// numeric detail. The dir suffix is empty for the single-Fe overload.
			/// </summary>
			private static Detail Fe(SpecCapacity fe, string dir)
			{
				return IsInfinity(fe.Capacity)
					? InfiniteFe(fe, dir)
					: new PhysicalDetail(FeName(fe, dir), ETUnit.STRESS_UNIT, fe.Capacity);
			}

			private static Detail InfiniteFe(SpecCapacity fe, string dir)
			{
				return new TextDetail(FeName(fe, dir) + " = Infinity");
			}

			private static string FeName(SpecCapacity fe, string dir)
			{
				return "Fe" + dir + " (" + fe.Reference + ")";
			}

			/// <summary>
			/// Slenderness limits for the effective-area calculation. isFlange matters only for
			/// channels, I-shapes and tees. Double angles use 0.56 when Spacing is zero and 0.45
			/// otherwise. Pipes scale E/Fy rather than its square root. Any other shape type
			/// throws.
			/// </summary>
			private static double B41LambdaR(SteelShape shape, bool isFlange)
			{
				switch (shape.Type)
				{
					case SteelShape.ShapeType.Channel:
					case SteelShape.ShapeType.IShape:
						return isFlange ? 0.56 * shape.Sqrt_E_Fy : 1.49 * shape.Sqrt_E_Fy;
					case SteelShape.ShapeType.Angle:
						return 0.45 * shape.Sqrt_E_Fy;
					case SteelShape.ShapeType.DoubleAngle:
						return shape.Spacing.IsZero() ? 0.56 * shape.Sqrt_E_Fy : 0.45 * shape.Sqrt_E_Fy;
					case SteelShape.ShapeType.Tee:
						return isFlange ? 0.56 * shape.Sqrt_E_Fy : 0.75 * shape.Sqrt_E_Fy;
					case SteelShape.ShapeType.Pipe:
						return 0.11 * shape.E_Fy;
					case SteelShape.ShapeType.RectangularTube:
						return 1.4 * shape.Sqrt_E_Fy;
					default:
						throw new IXRARIXException("bad shape type in B41LambdaR");
				}
			}
		}
	}
}
