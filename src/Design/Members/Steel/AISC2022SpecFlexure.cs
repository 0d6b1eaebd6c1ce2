/*
 * Computes the nominal flexural strength for a shape, an axis and a moment sign. Mn dispatches on
 * shape type and axis and gathers candidate capacities: yielding, lateral-torsional buckling,
 * flange and web local buckling and, for I-shapes, compression- and tension-flange yielding. The
 * candidates are handed to SpecCapacityComparer.Controlling. A limit-state method returns null
 * instead of a capacity when its element is compact or Lb is at or below Lp. GetSlenderness with
 * B4LambdaP and B4LambdaR classifies elements for most paths. positiveM picks the compression side
 * through SzCompression or SzTension, or through the Plus and Minus moduli. Tees, double angles
 * and angles have their own method families. Everything is static and stateless.
 */
using System;
using IXRARIX.Core.Engineering;
using IXRARIX.Core.Properties;
using IXRARIX.Core.Units;
using IXRARIX.Core.Utility;
using IXRARIX.Data.Shapes;
using IXRARIX.Design.Results;
using static IXRARIX.Core.Utility.DoubleUtility;
using static IXRARIX.Core.Utility.Debugging;

namespace IXRARIX.Design.Members.Steel
{
	using Steel = IXRARIX.Data.Materials.Steel;

	public partial class AISC2022Spec
	{
		private static class FlexureEqns2022
		{
			/// <summary>
			/// lb is the unbraced length and cb the moment-gradient factor. positiveM follows the
			/// sign of the applied moment as passed in by CheckBending.
			/// </summary>
			public static SpecCapacity Mn(SteelShape shape, double lb, double cb, bool isWeak, bool positiveM)
			{
				switch (shape.Type)
				{
					case SteelShape.ShapeType.Channel:
						// compact is evaluated before the axis test but is only used on the strong
						// axis.
						bool compact = GetSlenderness(shape, Location.Web, shape.h_tw) == Slenderness.Compact
							&& GetSlenderness(shape, Location.Flange, shape.b_t) == Slenderness.Compact;
						if (isWeak)
							return SpecCapacityComparer.Controlling(MnYield(shape, true), MnFLB(shape, true, positiveM));
						if (compact)
							return SpecCapacityComparer.Controlling(MnYield(shape, false), ChannelLTB(shape, lb, cb));
						// A strong-axis channel with any noncompact or slender element gets an
						// error capacity rather than a reduced strength. The weak axis is still
						// computed.
						return new SpecCapacity("Channel is not compact", ETUnit.MOMENT_UNIT, "Table F1.1");
					case SteelShape.ShapeType.IShape:
						if (isWeak)
							return SpecCapacityComparer.Controlling(MnYield(shape, true), MnFLB(shape, true, positiveM));
						// The five I-shape candidates. MnYield, MnFLB, MnTFY and MnCFY return null
						// for the element classes they do not cover.
						return SpecCapacityComparer.Controlling(new[]
						{
							MnYield(shape, false),
							IShapeLTB(shape, lb, cb, positiveM),
							MnFLB(shape, false, positiveM),
							MnTFY(shape, positiveM),
							MnCFY(shape, positiveM)
						});
					case SteelShape.ShapeType.Angle:
						return isWeak
							? MnAngleWeak((IAngle)shape.Shape, shape.Material, positiveM)
							: MnAngleStrong((IAngle)shape.Shape, shape.Material, lb, cb, positiveM);
					case SteelShape.ShapeType.DoubleAngle:
						return isWeak ? MnDoubleAngleWeak(shape, positiveM) : MnDoubleAngleStrong(shape, lb, positiveM);
					case SteelShape.ShapeType.Tee:
						return isWeak ? MnTeeWeak(shape, positiveM) : MnTeeStrong(shape, lb, positiveM);
					case SteelShape.ShapeType.Pipe:
						return SpecCapacityComparer.Controlling(MnYield(shape, isWeak), MnLB(shape));
					case SteelShape.ShapeType.RectangularTube:
						return SpecCapacityComparer.Controlling(new[]
						{
							MnYield(shape, isWeak),
							MnFLB(shape, isWeak, positiveM),
							MnWLB(shape, isWeak),
							RectTubeLTB(shape, lb, cb, isWeak)
						});
					case SteelShape.ShapeType.Rectangle:
						SpecCapacity yield = MnYield(shape, isWeak);
						// Solid rectangles get no LTB candidate about the weak axis.
						SpecCapacity ltb = isWeak ? null : RectangleLTB(shape, lb, cb);
						return SpecCapacityComparer.Controlling(yield, ltb);
					case SteelShape.ShapeType.Circle:
						return MnYield(shape, isWeak);
					default:
						throw new ArgumentOutOfRangeException("Type", string.Format(Resources.AddedANewEnumValue, "ShapeType"));
				}
			}

			private static SpecCapacity MnYield(SteelShape shape, bool isWeak)
			{
				return isWeak ? MnYieldWeak(shape) : MnYieldStrong(shape);
			}

			/// <summary>
			/// I-shapes and channels give null unless both web and flange are compact. Rectangles
			/// are capped at 1.5·Fy·S and circles at 1.6·Fy·S. Angles, double angles and tees
			/// throw, because Mn routes them to their own methods.
			/// </summary>
			private static SpecCapacity MnYieldStrong(SteelShape shape)
			{
				switch (shape.Type)
				{
					case SteelShape.ShapeType.Channel:
					case SteelShape.ShapeType.IShape:
						Slenderness web = GetSlenderness(shape, Location.Web, shape.h_tw);
						Slenderness flange = GetSlenderness(shape, Location.Flange, shape.b_t);
						if (web != Slenderness.Compact || flange != Slenderness.Compact)
							return null;
						return BuildSpecCapacity(Mp(shape, false), "F2-1");
					case SteelShape.ShapeType.Pipe:
						return BuildSpecCapacity(Mp(shape, false), "F8-1");
					case SteelShape.ShapeType.RectangularTube:
						return BuildSpecCapacity(Mp(shape, false), "F7-1");
					case SteelShape.ShapeType.Rectangle:
						return SpecCapacityComparer.Controlling(BuildSpecCapacity(Mp(shape, false), "F11-1"),
							BuildSpecCapacity(1.5 * shape.Fy * shape.SzMinimum, "F11-1"));
					case SteelShape.ShapeType.Circle:
						return SpecCapacityComparer.Controlling(BuildSpecCapacity(Mp(shape, false), "F11-2"),
							BuildSpecCapacity(1.6 * shape.Fy * shape.SzMinimum, "F11-2"));
					case SteelShape.ShapeType.Angle:
					case SteelShape.ShapeType.DoubleAngle:
					case SteelShape.ShapeType.Tee:
						throw new IXRARIXException("Use the specific angle, tee or double angle functions");
					default:
						throw new ArgumentOutOfRangeException("Type", string.Format(Resources.AddedANewEnumValue, "ShapeType"));
				}
			}

			/// <summary>
			/// For I-shapes and channels the result is min(Fy·Zy, 1.6·Fy·Sy). With Fy = 50, Zy = 15
			/// and Sy = 9.5 this is min(750, 760) = 750.
			/// </summary>
			private static SpecCapacity MnYieldWeak(SteelShape shape)
			{
				switch (shape.Type)
				{
					case SteelShape.ShapeType.RectangularTube:
						return BuildSpecCapacity(Mp(shape, true), "F7-1");
					case SteelShape.ShapeType.Pipe:
						return BuildSpecCapacity(Mp(shape, true), "F8-1");
					case SteelShape.ShapeType.Channel:
					case SteelShape.ShapeType.IShape:
						return SpecCapacityComparer.Controlling(BuildSpecCapacity(Mp(shape, true), "F6-1"),
							BuildSpecCapacity(1.6 * shape.Fy * shape.SyMinimum, "F6-1"));
					case SteelShape.ShapeType.Rectangle:
						return SpecCapacityComparer.Controlling(BuildSpecCapacity(Mp(shape, true), "F11-1"),
							BuildSpecCapacity(1.5 * shape.Fy * shape.SyMinimum, "F11-1"));
					case SteelShape.ShapeType.Circle:
						return SpecCapacityComparer.Controlling(BuildSpecCapacity(Mp(shape, true), "F11-2"),
							BuildSpecCapacity(1.6 * shape.Fy * shape.SyMinimum, "F11-2"));
					case SteelShape.ShapeType.Angle:
					case SteelShape.ShapeType.DoubleAngle:
					case SteelShape.ShapeType.Tee:
						throw new IXRARIXException("Use the specific angle, tee or double angle functions");
					default:
						throw new ArgumentOutOfRangeException("Type", string.Format(Resources.AddedANewEnumValue, "ShapeType"));
				}
			}

			/// <summary>
			/// Applies only to noncompact or slender webs. A noncompact web gives Rpc·Myc (F4-1); a
			/// slender web gives Rpg·Fy·Sxc (F5-1).
			/// </summary>
			private static SpecCapacity MnCFY(SteelShape shape, bool positiveM)
			{
				AssertCondition(shape.Type == SteelShape.ShapeType.IShape, "Bad shape in MnCFY");
				Slenderness web = GetSlenderness(shape, Location.Web, shape.h_tw);
				if (web == Slenderness.Compact)
					return null;

				if (web == Slenderness.Noncompact)
				{
					double myc = shape.Fy * shape.SzCompression(positiveM);
					double mp = Mp(shape, false);
					return BuildSpecCapacity(GetRpc(shape, mp, myc) * myc, "F4-1");
				}

				return BuildSpecCapacity(GetRpg(shape, false) * shape.Fy * shape.SzCompression(positiveM), "F5-1");
			}

			private static SpecCapacity MnTFY(SteelShape shape, bool positiveM)
			{
				AssertCondition(shape.Type == SteelShape.ShapeType.IShape, "Bad shape in MnTFY");
				// hc is taken as Depth − 2k, or Depth − 2Tf when k is zero. The web is classified
				// on this ratio, not on h_tw.
				double hc_tw = (IsZero(shape.k) ? shape.Depth - 2 * shape.Tf : shape.Depth - 2 * shape.k) / shape.Tw;
				Slenderness web = GetSlenderness(shape, Location.Web, hc_tw);
				if (web == Slenderness.Compact)
					return null;

				double sxc = shape.SzCompression(positiveM);
				double sxt = shape.SzTension(positiveM);
				// Returns null when the tension-side modulus exceeds the compression-side modulus.
				if (sxt > sxc)
					return null;

				if (web == Slenderness.Noncompact)
				{
					double myt = shape.Fy * sxt;
					return BuildSpecCapacity(GetRpt(shape, Mp(shape, false), myt) * myt, "F4-15");
				}

				return BuildSpecCapacity(shape.Fy * sxt, "F5-10");
			}

			private static double Mp(SteelShape shape, bool isWeak)
			{
				return shape.Fy * (isWeak ? shape.ZSecY : shape.ZSecX);
			}

			private static SpecCapacity MnLB(SteelShape shape)
			{
				AssertCondition(shape.Type == SteelShape.ShapeType.Pipe, "Non pipe sent to MnLB");
				// h_tw holds the pipe's D/t here. At or above 0.45·E/Fy the result is an error
				// capacity. With E/Fy ≈ 690 the bounds are λp ≈ 48.3, λr ≈ 214 and the cutoff ≈
				// 311.
				if (shape.h_tw >= 0.45 * shape.E / shape.Fy)
					return new SpecCapacity("D/t ratio exceeded", ETUnit.MOMENT_UNIT, "F8");

				Slenderness wall = GetSlenderness(shape, Location.Web, shape.h_tw);
				if (wall == Slenderness.Compact)
					return null;

				if (wall == Slenderness.Noncompact)
					return BuildSpecCapacity((0.021 * shape.E / shape.h_tw + shape.Fy) * shape.SzMinimum, "F8-2");

				return BuildSpecCapacity(0.33 * shape.E / shape.h_tw * shape.SzMinimum, "F8-3");
			}

			private static SpecCapacity MnWLB(SteelShape shape, bool isWeak)
			{
				AssertCondition(shape.Type == SteelShape.ShapeType.RectangularTube, "Non tube sent to MnWLB");
				// For weak-axis bending the wall roles swap: b_t becomes the web ratio, h_tw the
				// flange ratio, and Sy replaces Sz.
				double webRatio = isWeak ? shape.b_t : shape.h_tw;
				double flangeRatio = isWeak ? shape.h_tw : shape.b_t;
				double s = isWeak ? shape.SyMinimum : shape.SzMinimum;
				Slenderness web = GetSlenderness(shape, Location.Web, webRatio);
				Slenderness flange = GetSlenderness(shape, Location.Flange, flangeRatio);
				if (web == Slenderness.Compact)
					return null;

				if (web == Slenderness.Noncompact)
				{
					double lp = B4LambdaP(shape, Location.Web);
					double lr = B4LambdaR(shape, Location.Web);
					double mp = Mp(shape, isWeak);
					// Linear interpolation from Mp at λp to Fy·S at λr. Comparing it with Mp keeps
					// the value at or below Mp.
					return SpecCapacityComparer.Controlling(BuildSpecCapacity(mp, "F7-6"),
						BuildSpecCapacity(mp - (mp - shape.Fy * s) * ((webRatio - lp) / (lr - lp)), "F7-6"));
				}

				if (web == Slenderness.Slender && flange != Slenderness.Slender)
				{
					double rpg = GetRpg(shape, isWeak);
					return BuildSpecCapacity(rpg * shape.Fy * s, "F7-7")
						.WithDetail("Rpg", ETUnit.UNITLESS_UNIT, rpg)
						.WithDetail("S", ETUnit.SECTION_MODULUS_UNIT, s);
				}

				// Reached when both web and flange are slender, or when the web is slender and the
				// flange is also classified slender.
				return new SpecCapacity("Box sections with slender webs and slender flanges are not addressed in this Specification", ETUnit.MOMENT_UNIT, "F7.3c");
			}

			private static SpecCapacity MnFLB(SteelShape shape, bool isWeak, bool positiveM)
			{
				return isWeak ? MnFLBWeak(shape) : MnFLBStrong(shape, positiveM);
			}

			/// <summary>
			/// Only I-shapes and tubes are handled. Mn never sends a channel here, because
			/// strong-axis channels skip flange local buckling.
			/// </summary>
			private static SpecCapacity MnFLBStrong(SteelShape shape, bool positiveM)
			{
				switch (shape.Type)
				{
					case SteelShape.ShapeType.IShape:
						return MnFLBStrongIShape(shape, positiveM);
					case SteelShape.ShapeType.RectangularTube:
						return MnFLBRectTube(shape, false);
					case SteelShape.ShapeType.DoubleAngle:
					case SteelShape.ShapeType.Tee:
						throw new IXRARIXException("Use specific tee and double angle function");
					default:
						throw new IXRARIXException("Bad shape type in MnFLBStrong");
				}
			}

			private static SpecCapacity MnFLBWeak(SteelShape shape)
			{
				switch (shape.Type)
				{
					case SteelShape.ShapeType.Channel:
					case SteelShape.ShapeType.IShape:
						return MnFLBWeakIorCShape(shape);
					case SteelShape.ShapeType.RectangularTube:
						return MnFLBRectTube(shape, true);
					case SteelShape.ShapeType.DoubleAngle:
					case SteelShape.ShapeType.Tee:
						throw new IXRARIXException("Use specific tee and double angle function");
					default:
						throw new IXRARIXException("Bad shape type in MnFLBWeak");
				}
			}

			private static SpecCapacity MnFLBStrongIShape(SteelShape shape, bool positiveM)
			{
				Slenderness web = GetSlenderness(shape, Location.Web, shape.h_tw);
				Slenderness flange = GetSlenderness(shape, Location.Flange, shape.b_t);
				if (flange == Slenderness.Compact)
					return null;

				double lpf = B4LambdaP(shape, Location.Flange);
				double lrf = B4LambdaR(shape, Location.Flange);
				// kc = 4/sqrt(h/tw), held between 0.35 and 0.76. For h/tw = 50, kc ≈ 0.566; for
				// h/tw = 16, 4/4 = 1.0 is held to 0.76.
				double kc = Math.Min(Math.Max(4 / Math.Sqrt(shape.h_tw), 0.35), 0.76);

				if (web == Slenderness.Compact)
				{
					if (flange == Slenderness.Noncompact)
					{
						double mp = Mp(shape, false);
						// Interpolates from Mp at λpf down to 0.7·Fy·Sx at λrf. Halfway between
						// the limits, Mn = (Mp + 0.7·Fy·Sx)/2.
						return BuildSpecCapacity(mp - (mp - 0.7 * shape.Fy * shape.SzMinimum) * (shape.b_t - lpf) / (lrf - lpf), "F3-1");
					}

					return BuildSpecCapacity(0.9 * shape.E * kc * shape.SzMinimum / Math.Pow(shape.b_t, 2), "F3-2");
				}

				if (web == Slenderness.Noncompact)
				{
					if (flange == Slenderness.Noncompact)
					{
						// A noncompact web uses the compression-side modulus and FL in place of
						// 0.7·Fy, interpolating from Rpc·Myc at λpf.
						double sxcNoncompact = shape.SzCompression(positiveM);
						double fl = GetFL(shape, positiveM);
						double myc = shape.Fy * sxcNoncompact;
						double mp = Mp(shape, false);
						double rpc = GetRpc(shape, mp, myc);
						return BuildSpecCapacity(rpc * myc - (rpc * myc - fl * sxcNoncompact) * (shape.b_t - lpf) / (lrf - lpf), "F4-13");
					}

					return BuildSpecCapacity(0.9 * shape.E * kc * shape.SzCompression(positiveM) / Math.Pow(shape.b_t, 2), "F4-14");
				}

				// A slender web reduces both flange branches by Rpg, using stress-based Fcr
				// expressions.
				double rpg = GetRpg(shape, false);
				double sxc = shape.SzCompression(positiveM);
				if (flange == Slenderness.Noncompact)
				{
					double fcrNoncompact = shape.Fy - 0.3 * shape.Fy * (shape.b_t - lpf) / (lrf - lpf);
					return BuildSpecCapacity(rpg * fcrNoncompact * sxc, "F5-7")
						.WithDetail("Rpg", ETUnit.UNITLESS_UNIT, rpg)
						.WithDetail("Fcr (F5-8)", ETUnit.STRESS_UNIT, fcrNoncompact);
				}

				double fcr = 0.9 * shape.E * kc / Math.Pow(shape.b_t, 2);
				return BuildSpecCapacity(rpg * fcr * sxc, "F5-7")
					.WithDetail("Rpg", ETUnit.UNITLESS_UNIT, rpg)
					.WithDetail("Fcr (F5-9)", ETUnit.STRESS_UNIT, fcr);
			}

			private static SpecCapacity MnFLBWeakIorCShape(SteelShape shape)
			{
				Slenderness flange = GetSlenderness(shape, Location.Flange, shape.b_t);
				if (flange == Slenderness.Compact)
					return null;

				if (flange == Slenderness.Noncompact)
				{
					double lp = B4LambdaP(shape, Location.Flange);
					double lr = B4LambdaR(shape, Location.Flange);
					double mp = Mp(shape, true);
					// Weak-axis counterpart of the strong-axis interpolation, from Mp to
					// 0.7·Fy·Sy.
					return BuildSpecCapacity(mp - (mp - 0.7 * shape.Fy * shape.SyMinimum) * (shape.b_t - lp) / (lr - lp), "F6-2");
				}

				double fcr = 0.7 * shape.E / Math.Pow(shape.b_t, 2);
				return BuildSpecCapacity(fcr * shape.SyMinimum, "F6-3").WithDetail("Fcr", ETUnit.STRESS_UNIT, fcr);
			}

			private static SpecCapacity MnFLBRectTube(SteelShape shape, bool isWeak)
			{
				// Weak-axis bending uses h_tw as the compression-flange ratio and Sy as the
				// modulus.
				double ratio = isWeak ? shape.h_tw : shape.b_t;
				double s = isWeak ? shape.SyMinimum : shape.SzMinimum;
				Slenderness flange = GetSlenderness(shape, Location.Flange, ratio);
				if (flange == Slenderness.Compact)
					return null;

				if (flange == Slenderness.Noncompact)
				{
					double lr = B4LambdaR(shape, Location.Flange);
					double lp = B4LambdaP(shape, Location.Flange);
					double mp = Mp(shape, isWeak);
					return BuildSpecCapacity(Math.Min(mp - (mp - shape.Fy * s) * ((ratio - lp) / (lr - lp)), mp), "F7-2");
				}

				// A slender tube flange replaces S with the reduced TubeSeff modulus, so Mn =
				// Fy·Se.
				double se = TubeSeff(shape, isWeak);
				return BuildSpecCapacity(shape.Fy * se, "F7-3").WithDetail("Se (F7-4)", ETUnit.SECTION_MODULUS_UNIT, se);
			}

			private static SpecCapacity IShapeLTB(SteelShape shape, double lb, double cb, bool positiveM)
			{
				double mp = Mp(shape, false);
				Slenderness web = GetSlenderness(shape, Location.Web, shape.h_tw);
				// A compact web uses the same F2 expressions as channels.
				if (web == Slenderness.Compact)
					return LTB_F2(shape, lb, cb);

				if (web == Slenderness.Noncompact)
				{
					double rt = CalculateRt(shape);
					// Lp is based on rt from CalculateRt, not ry. An Lb at or below Lp returns
					// null.
					double lp = 1.1 * rt * shape.Sqrt_E_Fy;
					if (lb <= lp)
						return null;

					double sxc = shape.SzCompression(positiveM);
					double fl = GetFL(shape, positiveM);
					double ho = shape.Depth - shape.Tf;
					AssertCondition(!IsZero(fl) && !IsZero(sxc * ho) && !IsZero(shape.J), "Zero FL sxcho or J MnLTB");
					double lrFactor = 1.95 * rt * shape.E / fl;
					double jTerm = shape.J / (sxc * ho);
					double flTerm = 6.76 * Math.Pow(fl / shape.E, 2);
					// Lr = 1.95·rt·E/FL·sqrt(J/(Sxc·ho) + sqrt((J/(Sxc·ho))² + 6.76·(FL/E)²)).
					double lr = lrFactor * Math.Sqrt(jTerm + Math.Sqrt(Math.Pow(jTerm, 2) + flTerm));
					double myc = shape.Fy * sxc;
					double rpc = GetRpc(shape, mp, myc);

					if (lb <= lr)
					{
						AssertCondition(!IsZero(lr - lp), "Zero Lr-Lp in MnLTB");
						// Cb scales the interpolated value, but the result is capped at Rpc·Myc,
						// so Cb cannot lift it past that plateau.
						return MnLTB(Math.Min(cb * (rpc * myc - (rpc * myc - fl * sxc) * ((lb - lp) / (lr - lp))), rpc * myc), mp, "F4-2", lp, lr);
					}

					AssertCondition(!IsZero(rt), "Zero rt in MnLTB");
					double lbRt2 = Math.Pow(lb / rt, 2);
					// J is taken as zero when Iyc/Iy ≤ 0.23, which drops the square-root term to
					// 1.
					double j = GetIyc(shape) / shape.Iy <= 0.23 ? 0 : shape.J;
					AssertCondition(!IsZero(lbRt2) && !IsZero(sxc * ho), "Zero Lb2rt2 or sxcho MnLTB");
					double fcr = cb * Math.Pow(Math.PI, 2) * shape.E / lbRt2 * Math.Sqrt(1 + 0.078 * j * lbRt2 / (sxc * ho));
					return MnLTB(Math.Min(fcr * sxc, rpc * myc), mp, "F4-3", lp, lr).WithDetail("Fcr", ETUnit.STRESS_UNIT, fcr);
				}

				double rtSlender = CalculateRt(shape);
				double lpSlender = 1.1 * rtSlender * shape.Sqrt_E_Fy;
				if (lb <= lpSlender)
					return null;

				double lrSlender = Math.PI * rtSlender * Math.Sqrt(shape.E / (0.7 * shape.Fy));
				double rpg = GetRpg(shape, false);
				// Takes the smaller of the F5-3 or F5-4 stress and Fy, and keeps the reference
				// string of whichever governs. A Cb above 1 therefore cannot push Fcr past Fy.
				var (fcrSlender, fcrReference) = MoreLinq.MinBy(
					MoreLinq.Enumerate<(double, string)>(
						lb <= lrSlender
							? (cb * (shape.Fy - 0.3 * shape.Fy * ((lb - lpSlender) / (lrSlender - lpSlender))), "F5-3")
							: (cb * Math.Pow(Math.PI, 2) * shape.E / Math.Pow(lb / rtSlender, 2), "F5-4"),
						(shape.Fy, "Yield")),
					candidate => candidate.Item1);

				return MnLTB(rpg * fcrSlender * shape.SzCompression(positiveM), mp, "F5-2", lpSlender, lrSlender)
					.WithDetail("Fcr (" + fcrReference + ")", ETUnit.STRESS_UNIT, fcrSlender)
					.WithDetail("Rpg", ETUnit.UNITLESS_UNIT, rpg);
			}

			private static SpecCapacity ChannelLTB(SteelShape shape, double lb, double cb)
			{
				return LTB_F2(shape, lb, cb);
			}

			/// <summary>
			/// ry comes from sqrt(Iy/Area). With ry = 2 and sqrt(E/Fy) ≈ 24.08 (E = 29000, Fy =
			/// 50), Lp ≈ 84.8 in the same length unit.
			/// </summary>
			private static SpecCapacity LTB_F2(SteelShape shape, double lb, double cb)
			{
				double mp = Mp(shape, false);
				double ry = Math.Sqrt(shape.Iy / shape.Area);
				double lp = 1.76 * ry * shape.Sqrt_E_Fy;
				if (lb <= lp)
					return null;

				if (!shape.Cw.HasValue)
					throw new IXRARIXException("The steel shape must have a positive, non-zero value for Cw.");

				double sx = shape.SzMinimum;
				// Holds rts² rather than rts: sqrt(Iy·Cw)/Sx. The Lr factor takes its square root,
				// and the elastic branch divides Lb² by it.
				double rts2 = Math.Sqrt(shape.Iy * shape.Cw.Value) / sx;
				double ho = shape.Depth - shape.Tf;
				double c = ho / 2 * Math.Sqrt(shape.Iy / shape.Cw.Value);
				AssertCondition(!IsZero(ho) && !IsZero(shape.J) && !IsZero(c), "Zero J, c, ho in MnLTB");
				double lrFactor = 1.95 * Math.Sqrt(rts2) * shape.E / (0.7 * shape.Fy);
				double jTerm = shape.J * c / (sx * ho);
				double fyTerm = 6.76 * Math.Pow(0.7 * shape.Fy / shape.E, 2);
				double lr = lrFactor * Math.Sqrt(jTerm + Math.Sqrt(Math.Pow(jTerm, 2) + fyTerm));

				if (lb <= lr)
				{
					AssertCondition(!IsZero(lr - lp), "Zero Lr-Lp MnLTB");
					// Cb multiplies the linear interpolation from Mp at Lp to 0.7·Fy·Sx at Lr.
					// MnLTB then caps the result at Mp.
					return MnLTB(cb * (mp - (mp - 0.7 * shape.Fy * sx) * ((lb - lp) / (lr - lp))), mp, "F2-2", lp, lr);
				}

				double lbRts2 = Math.Pow(lb, 2) / rts2;
				AssertCondition(!IsZero(lbRts2) && !IsZero(sx) && !IsZero(ho), "Zero Lp32_rts SZ1 or ho MnLTB");
				// Elastic range beyond Lr: Fcr = Cb·π²E/(Lb²/rts²)·sqrt(1 +
				// 0.078·(J·c/(Sx·ho))·Lb²/rts²).
				double fcr = cb * Math.Pow(Math.PI, 2) * shape.E / lbRts2 * Math.Sqrt(1 + 0.078 * jTerm * lbRts2);
				return MnLTB(fcr * sx, mp, "F2-3", lp, lr).WithDetail("Fcr", ETUnit.STRESS_UNIT, fcr);
			}

			private static SpecCapacity RectangleLTB(SteelShape shape, double lb, double cb)
			{
				double mp = Mp(shape, false);
				double width2 = shape.Width * shape.Width;
				// factor = (E/Fy)·Width²/Depth. With E/Fy = 580, Width = 1 and Depth = 8, factor =
				// 72.5, Lp = 5.8 and Lr = 137.75.
				double factor = shape.E_Fy * width2 / shape.Depth;
				double lp = 0.08 * factor;
				double lr = 1.9 * factor;
				if (lb <= lp)
					return null;

				double lbd_t2 = lb * shape.Depth / width2;
				if (lb <= lr)
				{
					double my = shape.Fy * shape.SzMinimum;
					// Between Lp and Lr: Cb·(1.52 − 0.274·(Lb·d/t²)·Fy/E)·My, capped at Mp by
					// MnLTB.
					return MnLTB(cb * (1.52 - 0.274 * lbd_t2 * shape.Fy / shape.E) * my, mp, "F11-3", lp, lr);
				}

				double fcr = 1.9 * shape.E * cb / lbd_t2;
				return MnLTB(fcr * shape.SzMinimum, mp, "F11-4", lp, lr).WithDetail("Fcr", ETUnit.STRESS_UNIT, fcr);
			}

			private static SpecCapacity RectTubeLTB(SteelShape shape, double lb, double cb, bool isWeak)
			{
				// Square tubes and weak-axis bending have no LTB candidate.
				if (DoubleUtility.Equals(shape.Depth, shape.Width) || isWeak)
					return null;

				double mp = Mp(shape, false);
				// Both limits share E·ry·sqrt(J·A): Lp divides it by Mp (times 0.13), and Lr by
				// 0.7·Fy·Sx (times 2).
				double factor = shape.E * shape.Ry * Math.Sqrt(shape.J * shape.Area);
				double lp = 0.13 * factor / mp;
				double lr = 2 * factor / (0.7 * shape.Fy * shape.SzMinimum);
				if (lb <= lp)
					return null;

				double mn;
				string reference;
				if (lb <= lr)
				{
					mn = cb * (mp - (mp - 0.7 * shape.Fy * shape.SzMinimum) * ((lb - lp) / (lr - lp)));
					reference = "F7-10";
				}
				else
				{
					mn = 2 * shape.E * cb * Math.Sqrt(shape.J * shape.Area) / (lb / shape.Ry);
					reference = "F7-11";
				}

				return MnLTB(mn, mp, reference, lp, lr);
			}

			/// <summary>
			/// Every LTB path ends here. The value is capped at Mp, asserted non-negative, and
			/// given Lp and, when supplied, Lr as length details.
			/// </summary>
			private static SpecCapacity MnLTB(double mnLTB, double mp, string provision, double lp, double? lr)
			{
				double mn = Math.Min(mnLTB, mp);
				AssertCondition(mn >= 0, "mn < 0 in MnLTB");
				return FunctionalExtensions.MapIf(BuildSpecCapacity(mn, provision).WithDetail(LengthDetail("Lp", lp)),
					lr.HasValue, c => c.WithDetail(LengthDetail("Lr", lr.Value)));
			}

			private static Detail LengthDetail(string name, double l)
			{
				return new PhysicalDetail(name, ETUnit.LENGTH_LARGE_UNIT, l);
			}

			private static SpecCapacity F6_Yield(SteelShape shape)
			{
				// Uses the smaller of the two weak-axis moduli, so Mn = min(Fy·Zy, 1.6·Fy·Symin).
				return BuildSpecCapacity(Math.Min(shape.Fy * shape.ZSecY, 1.6 * shape.Fy * Math.Min(shape.Shape.SyMinus, shape.Shape.SyPlus)), "F6-1");
			}

			/// <summary>
			/// The limits come from the material's E and Fy rather than the shape's: λp =
			/// 0.38·sqrt(E/Fy) and λr = sqrt(E/Fy). Between them, Mn interpolates from Fy·Zy to
			/// 0.7·Fy·S.
			/// </summary>
			private static SpecCapacity F6_FLB(ICrossSectionProperties shape, double b_t, Steel mat)
			{
				double lp = 0.38 * Math.Sqrt(mat.E / mat.Fy);
				double lr = Math.Sqrt(mat.E / mat.Fy);
				double s = Math.Min(shape.SyPlus, shape.SyMinus);
				if (b_t <= lp)
					return null;

				if (b_t <= lr)
				{
					double mp = mat.Fy * shape.Zy;
					return BuildSpecCapacity(mp - (mp - 0.7 * mat.Fy * s) * ((b_t - lp) / (lr - lp)), "F6-2");
				}

				double fcr = 0.7 * mat.E / (b_t * b_t);
				return BuildSpecCapacity(fcr * s, "F6-3").WithDetail("Fcr", ETUnit.STRESS_UNIT, fcr);
			}

			private static SpecCapacity MnDoubleAngleStrong(SteelShape shape, double lb, bool positiveM)
			{
				// When Ix < Iy the roles swap: strong-axis bending takes the lateral (F6-style)
				// set and weak-axis bending takes the in-plane F9 set.
				return IsWonkyShape(shape)
					? DoubleAngleLateral(shape, lb)
					: DoubleAngleInPlane(shape, lb, false, positiveM);
			}

			private static SpecCapacity MnDoubleAngleWeak(SteelShape shape, bool positiveM)
			{
				return IsWonkyShape(shape)
					? DoubleAngleInPlane(shape, null, true, positiveM)
					: DoubleAngleLateral(shape, null);
			}

			private static SpecCapacity DoubleAngleInPlane(SteelShape shape, double? lb, bool isWeak, bool positiveM)
			{
				return SpecCapacityComparer.Controlling(new[]
				{
					F9_Yield(shape, isWeak, positiveM),
					lb.HasValue ? F9_LTB(shape, lb.Value) : null,
					DoubleAngleLB(shape, isWeak, positiveM)
				});
			}

			private static SpecCapacity DoubleAngleLateral(SteelShape shape, double? lb)
			{
				return SpecCapacityComparer.Controlling(new[]
				{
					F6_Yield(shape),
					F6_FLB(shape.Shape, shape.b_t, shape.Material),
					lb.HasValue ? F9_LateralLTB(shape, lb.Value) : null
				});
			}

			private static SpecCapacity DoubleAngleLB(SteelShape shape, bool isWeak, bool positiveM)
			{
				// The stem-in-compression case uses 0.8·SxMinus with the h_tw ratio; the other
				// case uses 0.8·SxPlus with b_t.
				return StemInCompression(shape, isWeak, positiveM)
					? F10_LLB(0.8 * shape.Shape.SxMinus, shape.h_tw, shape.Material)
					: F10_LLB(0.8 * shape.Shape.SxPlus, shape.b_t, shape.Material);
			}

			private static SpecCapacity MnTeeStrong(SteelShape shape, double lb, bool positiveM)
			{
				// Same axis swap as for double angles, chosen by IsWonkyShape.
				return IsWonkyShape(shape)
					? TeeLateral(shape, lb)
					: TeeInPlane(shape, lb, false, positiveM);
			}

			private static SpecCapacity MnTeeWeak(SteelShape shape, bool positiveM)
			{
				return IsWonkyShape(shape)
					? TeeInPlane(shape, null, true, positiveM)
					: TeeLateral(shape, null);
			}

			private static SpecCapacity TeeInPlane(SteelShape shape, double? lb, bool isWeak, bool positiveM)
			{
				return SpecCapacityComparer.Controlling(new[]
				{
					F9_Yield(shape, isWeak, positiveM),
					lb.HasValue ? F9_LTB(shape, lb.Value) : null,
					StemInCompression(shape, isWeak, positiveM) ? TeeSLB(shape) : TeeFLB(shape)
				});
			}

			private static SpecCapacity TeeLateral(SteelShape shape, double? lb)
			{
				return SpecCapacityComparer.Controlling(new[]
				{
					F6_Yield(shape),
					F6_FLB(shape.Shape, shape.b_t, shape.Material),
					lb.HasValue ? F9_LateralLTB(shape, lb.Value) : null
				});
			}

			private static SpecCapacity TeeFLB(SteelShape shape)
			{
				ICrossSectionProperties properties = shape.Shape;
				double b_t = shape.b_t;
				double lp = B4LambdaP(shape, Location.Flange);
				double lr = B4LambdaR(shape, Location.Flange);
				Slenderness flange = GetSlenderness(shape, Location.Flange, b_t);
				if (flange == Slenderness.Compact)
					return null;

				if (flange == Slenderness.Noncompact)
				{
					double mp = shape.Fy * shape.ZSecX;
					// The noncompact interpolation uses SxPlus and is capped at 1.6·Fy times the
					// smaller Sx. A slender flange uses 0.7·E·SxPlus/(b/t)².
					return BuildSpecCapacity(Math.Min(mp - (mp - 0.7 * shape.Fy * properties.SxPlus) * ((b_t - lp) / (lr - lp)),
						1.6 * shape.Fy * Math.Min(properties.SxPlus, properties.SxMinus)), "F9-14");
				}

				return BuildSpecCapacity(0.7 * shape.E * properties.SxPlus / Math.Pow(b_t, 2), "F9-15");
			}

			private static SpecCapacity TeeSLB(SteelShape shape)
			{
				Slenderness stem = GetSlenderness(shape, Location.Web, shape.h_tw);
				double fcr;
				string reference;
				switch (stem)
				{
					case Slenderness.Compact:
						fcr = shape.Fy;
						reference = "F9-17";
						break;
					case Slenderness.Noncompact:
						// Stress drops linearly with h/tw. For example, h/tw = 1.0·sqrt(E/Fy)
						// gives (1.43 − 0.515)·Fy = 0.915·Fy.
						fcr = (1.43 - 0.515 * shape.h_tw / shape.Sqrt_E_Fy) * shape.Fy;
						reference = "F9-18";
						break;
					default:
						fcr = 1.52 * shape.E / Math.Pow(shape.h_tw, 2);
						reference = "F9-19";
						break;
				}

				return BuildSpecCapacity(fcr * shape.Shape.SxMinus, reference).WithDetail("Fcr", ETUnit.STRESS_UNIT, fcr);
			}

			private static SpecCapacity F9_LateralLTB(SteelShape shape, double lb)
			{
				// My uses the smaller Sy. Mcr = (π/Lb)·sqrt(E·IxGeo·G·J), with G taken from the
				// material. Both go to F10_LTB.
				return F10_LTB(shape.Fy * Math.Min(shape.Shape.SyPlus, shape.Shape.SyMinus),
					Math.PI / lb * Math.Sqrt(shape.E * shape.IxGeo * MeshMaterialExtensions.G(shape.Material) * shape.J), "C-F9-3");
			}

			private static SpecCapacity F9_Yield(SteelShape shape, bool isWeak, bool positiveM)
			{
				// With the stem not in compression, Mn = min(Fy·Zx, 1.6·My). With the stem in
				// compression, a tee gets My and a double angle 1.5·My.
				double my = shape.Fy * Math.Min(shape.Shape.SxMinus, shape.Shape.SxPlus);
				if (!StemInCompression(shape, isWeak, positiveM))
					return BuildSpecCapacity(Math.Min(shape.Fy * shape.ZSecX, 1.6 * my), "F9-2");

				return shape.IsTee ? BuildSpecCapacity(my, "F9-4") : BuildSpecCapacity(1.5 * my, "F9-5");
			}

			private static SpecCapacity F9_LTB(SteelShape shape, double lb)
			{
				// A zero Lb returns null, so the formulas below never divide by zero.
				if (IsZero(lb))
					return null;

				// B = −2.3·(d/Lb)·sqrt(Iy/J), and Mcr = 1.95·(E/Lb)·sqrt(Iy·J)·(B + sqrt(1 + B²)).
				// Tees are capped at My (F9-13); double angles go through F10_LTB.
				var b = new PhysicalDetail("B (F9-12)", ETUnit.UNITLESS_UNIT, -2.3 * shape.Depth / lb * Math.Sqrt(shape.Shape.Iy / shape.J));
				var mcr = new PhysicalDetail("Mcr (F9-10)", ETUnit.MOMENT_UNIT,
					1.95 * shape.E / lb * Math.Sqrt(shape.Shape.Iy * shape.J) * (b.Value + Math.Sqrt(1 + Math.Pow(b.Value, 2))));
				double my = shape.Fy * Math.Min(shape.Shape.SxMinus, shape.Shape.SxPlus);
				return (shape.IsTee
					? BuildSpecCapacity(Math.Min(mcr.Value, my), "F9-13").WithDetail(mcr)
					: F10_LTB(my, mcr.Value, "F9-10")).WithDetail(b);
			}

			private static bool IsWonkyShape(SteelShape shape)
			{
				return shape.Shape.Ix < shape.Shape.Iy;
			}

			/// <summary>
			/// True in exactly two cases: Ix ≥ Iy with strong-axis positive moment, and Ix &lt; Iy
			/// with weak-axis negative moment. Every other combination reports the flange or legs
			/// as compressed.
			/// </summary>
			private static bool StemInCompression(SteelShape shape, bool isWeak, bool positiveM)
			{
				AssertCondition(shape.IsTee || shape.IsDoubleAngle, "bad shape type in StemInCompression");
				bool wonky = IsWonkyShape(shape);
				if (!wonky && !isWeak && positiveM)
					return true;
				if (wonky && isWeak && !positiveM)
					return true;
				return false;
			}

			private static SpecCapacity MnAngleStrong(IAngle angle, Steel mat, double lb, double cb, bool positiveM)
			{
				// Yield is 1.5·My from the smaller S1. LTB is only considered for Lb > 0. Leg
				// buckling uses S1Minus and Width/Thickness for positive moment, and S1Plus and
				// Depth/Thickness otherwise.
				return SpecCapacityComparer.Controlling(new[]
				{
					BuildSpecCapacity(1.5 * AngleYield(angle, mat, false), "F10-1"),
					lb > 0 ? F10_LTB(AngleYield(angle, mat, false), AngleMcr(angle, mat, lb, cb), "F10-4") : null,
					F10_LLB(positiveM ? angle.S1Minus : angle.S1Plus, (positiveM ? angle.Width : angle.Depth) / angle.Thickness, mat)
				});
			}

			private static SpecCapacity MnAngleWeak(IAngle angle, Steel mat, bool positiveM)
			{
				// For negative weak-axis moment only yielding is compared. Positive moment adds
				// leg buckling for both legs.
				return SpecCapacityComparer.Controlling(new[]
				{
					BuildSpecCapacity(1.5 * AngleYield(angle, mat, true), "F10-1"),
					positiveM ? F10_LLB(angle.S1Plus, angle.Depth / angle.Thickness, mat) : null,
					positiveM ? F10_LLB(angle.S1Minus, angle.Width / angle.Thickness, mat) : null
				});
			}

			private static double AngleYield(IAngle angle, Steel mat, bool isWeak)
			{
				return FunctionalExtensions.Map(
					isWeak ? Math.Min(angle.S2Minus, angle.S2Plus) : Math.Min(angle.S1Minus, angle.S1Plus),
					smin => mat.Fy * smin);
			}

			private static double AngleMcr(IAngle angle, Steel mat, double lb, double cb)
			{
				// Cb is capped at 1.5. The β term uses the negated Beta1, so its sign follows the
				// section property.
				double factor = 9 * mat.E * angle.Area * angle.R2 * angle.Thickness * Math.Min(cb, 1.5) / (8 * lb);
				double beta = 4.4 * -angle.Beta1 * angle.R2 / (lb * angle.Thickness);
				return factor * (Math.Sqrt(1 + Math.Pow(beta, 2)) + beta);
			}

			/// <summary>
			/// With E/Fy = 805.6, sqrt ≈ 28.38, λp ≈ 15.3 and λr ≈ 25.8. For b/t = 20, Mn =
			/// Fy·Sc·(2.43 − 1.72·20/28.38) ≈ 1.218·Fy·Sc.
			/// </summary>
			private static SpecCapacity F10_LLB(double sc, double b_t, Steel mat)
			{
				double lp = 0.54 * Math.Sqrt(mat.E / mat.Fy);
				double lr = 0.91 * Math.Sqrt(mat.E / mat.Fy);
				if (b_t <= lp)
					return null;

				if (b_t <= lr)
					return BuildSpecCapacity(mat.Fy * sc * (2.43 - 1.72 * b_t * Math.Sqrt(mat.Fy / mat.E)), "F10-6")
						.WithDetail("Sc", ETUnit.SECTION_MODULUS_UNIT, sc);

				double fcr = 0.71 * mat.E / Math.Pow(b_t, 2);
				return BuildSpecCapacity(fcr * sc, "F10-7")
					.WithDetail("Fcr", ETUnit.STRESS_UNIT, fcr)
					.WithDetail("Sc", ETUnit.SECTION_MODULUS_UNIT, sc);
			}

			private static SpecCapacity F10_LTB(double my, double mcr, string mcrRef)
			{
				// When My ≤ Mcr, Mn = (1.92 − 1.17·sqrt(My/Mcr))·My, capped at 1.5·My; My = 100
				// and Mcr = 400 give 133.5. Otherwise Mn = (0.92 − 0.17·Mcr/My)·Mcr; My = 100 and
				// Mcr = 50 give 41.75.
				return FunctionalExtensions.Map(
					my / mcr <= 1
						? BuildSpecCapacity(Math.Min((1.92 - 1.17 * Math.Sqrt(my / mcr)) * my, 1.5 * my), "F10-2")
						: BuildSpecCapacity((0.92 - 0.17 * mcr / my) * mcr, "F10-3"),
					sc => sc.WithDetail("Mcr (" + mcrRef + ")", ETUnit.MOMENT_UNIT, mcr));
			}

			private static Slenderness GetSlenderness(SteelShape shape, Location location, double lambda)
			{
				// λ ≤ λp is compact and λ > λr is slender, so λ exactly at λr counts as
				// noncompact.
				if (lambda <= B4LambdaP(shape, location))
					return Slenderness.Compact;

				return lambda > B4LambdaR(shape, location) ? Slenderness.Slender : Slenderness.Noncompact;
			}

			/// <summary>
			/// Angles, double angles, rectangles and circles throw here. Their flexure paths use
			/// their own limits and do not call this method.
			/// </summary>
			private static double B4LambdaP(SteelShape shape, Location location)
			{
				switch (shape.Type)
				{
					case SteelShape.ShapeType.Channel:
					case SteelShape.ShapeType.IShape:
						return location == Location.Flange ? 0.38 * shape.Sqrt_E_Fy : 3.76 * shape.Sqrt_E_Fy;
					case SteelShape.ShapeType.RectangularTube:
						return location == Location.Flange ? 1.12 * shape.Sqrt_E_Fy : 2.42 * shape.Sqrt_E_Fy;
					case SteelShape.ShapeType.Pipe:
						return 0.07 * shape.E / shape.Fy;
					case SteelShape.ShapeType.Tee:
						return location == Location.Flange ? 0.38 * shape.Sqrt_E_Fy : 0.84 * shape.Sqrt_E_Fy;
					default:
						throw new IXRARIXException("Bad shape type in B4LambdaP");
				}
			}

			private static double B4LambdaR(SteelShape shape, Location location)
			{
				switch (shape.Type)
				{
					case SteelShape.ShapeType.Channel:
					case SteelShape.ShapeType.IShape:
						return location == Location.Flange ? 1.0 * shape.Sqrt_E_Fy : 5.7 * shape.Sqrt_E_Fy;
					case SteelShape.ShapeType.RectangularTube:
						return location == Location.Flange ? 1.4 * shape.Sqrt_E_Fy : 5.7 * shape.Sqrt_E_Fy;
					case SteelShape.ShapeType.Pipe:
						return 0.31 * shape.E / shape.Fy;
					case SteelShape.ShapeType.Tee:
						return location == Location.Flange ? 1.0 * shape.Sqrt_E_Fy : 1.52 * shape.Sqrt_E_Fy;
					default:
						throw new IXRARIXException("Bad shape type in B4LambdaR");
				}
			}

			private static double GetFL(SteelShape shape, bool isPositive)
			{
				if (GetSlenderness(shape, Location.Web, shape.h_tw) == Slenderness.Slender)
					return 0.7 * shape.Fy;

				// A slender web gives 0.7·Fy. Otherwise FL is Fy times Sxt/Sxc held to [0.5, 0.7]:
				// a ratio of 0.6 gives 0.6·Fy, and a ratio of 1.2 gives 0.7·Fy.
				return Bound(shape.SzTension(isPositive) / shape.SzCompression(isPositive), 0.5, 0.7) * shape.Fy;
			}

			private static double GetRpc(SteelShape shape, double mp, double myc)
			{
				// Returns 1 when Iyc/Iy ≤ 0.23, the same threshold that zeroes J in the
				// noncompact-web LTB.
				return GetIyc(shape) / shape.Iy <= 0.23 ? 1 : CalcRp(shape, mp, myc);
			}

			private static double GetRpt(SteelShape shape, double mp, double myt)
			{
				return CalcRp(shape, mp, myt);
			}

			/// <summary>
			/// Returns Mp/My for a compact hc/tw. Otherwise it interpolates from Mp/My at λp toward
			/// 1 at λr, capped at Mp/My. For Mp/My = 1.12 with hc/tw halfway, the result is 1.06.
			/// </summary>
			private static double CalcRp(SteelShape shape, double mp, double my)
			{
				AssertCondition(!IsZero(my), "Zero myt in CalcRp");
				double hc_tw = (IsZero(shape.k) ? shape.Depth - 2 * shape.Tf : shape.Depth - 2 * shape.k) / shape.Tw;
				double lp = B4LambdaP(shape, Location.Web);
				double lr = B4LambdaR(shape, Location.Web);
				if (GetSlenderness(shape, Location.Web, hc_tw) != Slenderness.Compact)
					return Math.Min(mp / my - (mp / my - 1) * ((hc_tw - lp) / (lr - lp)), mp / my);

				return mp / my;
			}

			private static double GetRpg(SteelShape shape, bool isWeak = false)
			{
				var (aw, hc) = AwEqn(shape, isWeak);
				AssertCondition(!IsZero(1200 + 300 * aw) && !IsZero(shape.Tw), "zero in getRpg");
				// Capped at 1. With aw = 2, hc/tw = 150 and 5.7·sqrt(E/Fy) ≈ 137.3: 1 −
				// (2/1800)·12.7 ≈ 0.986.
				return Math.Min(1 - aw / (1200 + 300 * aw) * (hc / shape.Tw - 5.7 * shape.Sqrt_E_Fy), 1);
			}

			private static (double, double) AwEqn(SteelShape shape, bool isWeak)
			{
				switch (shape.Type)
				{
					case SteelShape.ShapeType.IShape:
						double hc = IsZero(shape.k) ? shape.Depth - 2 * shape.Tf : shape.Depth - 2 * shape.k;
						// aw is capped at 10 by taking the smaller first item. hc is returned
						// unchanged with it.
						return MoreLinq.MinBy(
							MoreLinq.Enumerate<(double, double)>((hc * shape.Tw / (shape.Width * shape.Tf), hc), (10.0, hc)),
							candidate => candidate.Item1);
					case SteelShape.ShapeType.RectangularTube:
						// Wall depth and width are rebuilt from the ratio times the thickness, and
						// swapped for weak-axis bending.
						double h = isWeak ? shape.b_t * shape.Tf : shape.h_tw * shape.Tw;
						double b = isWeak ? shape.h_tw * shape.Tw : shape.b_t * shape.Tf;
						return MoreLinq.MinBy(
							MoreLinq.Enumerate<(double, double)>((2 * h / b, h), (10.0, h)),
							candidate => candidate.Item1);
					default:
						throw new IXRARIXException("bad shape type in awEqn");
				}
			}

			private static double GetIyc(SteelShape shape)
			{
				switch (shape.Type)
				{
					case SteelShape.ShapeType.Channel:
					case SteelShape.ShapeType.IShape:
					case SteelShape.ShapeType.Angle:
					case SteelShape.ShapeType.Tee:
					case SteelShape.ShapeType.RectangularTube:
						// Tf·Width³/12 for flanged shapes and tubes. Pipes and solid shapes give
						// 0, which makes Iyc/Iy ≤ 0.23 in GetRpc.
						return shape.Tf * Math.Pow(shape.Width, 3) / 12;
					case SteelShape.ShapeType.Pipe:
					case SteelShape.ShapeType.Rectangle:
					case SteelShape.ShapeType.Circle:
						return 0;
					default:
						throw new IXRARIXException("Bad shape in getYc");
				}
			}

			private static double TubeSeff(SteelShape shape, bool isWeak)
			{
				AssertCondition(shape.Type == SteelShape.ShapeType.RectangularTube, "should be tube in AiscEffectiveS");
				if (!isWeak)
					return EffectiveS(shape.b_t, shape.SzMinimum, shape.Depth);

				return EffectiveS(shape.h_tw, shape.SyMinimum, shape.Width);

				double EffectiveS(double b_t, double s, double d)
				{
					AssertCondition(NotZero(b_t), "Zero b/t in TubeSeff");
					// be is capped at the full flat width b. When nothing is ineffective, the
					// gross modulus is returned unchanged; otherwise ineffective·(d³ −
					// dInner³)/(6d) is subtracted.
					double be = 1.92 * shape.Tf * shape.Sqrt_E_Fy * (1 - 0.38 * shape.Sqrt_E_Fy / b_t);
					double b = b_t * shape.Tf;
					be = Math.Min(be, b);
					double ineffective = b - be;
					if (IsZero(ineffective))
						return s;

					double dInner = d - 2 * shape.Tf;
					double reduction = ineffective * (Math.Pow(d, 3) - Math.Pow(dInner, 3)) / (6 * d);
					return s - reduction;
				}
			}

			private static double CalculateRt(SteelShape shape)
			{
				// aw = (d − 2tf)·tw/(bf·tf) and rt = bf/sqrt(12·(1 + aw/6)). With bf = 8 and aw =
				// 1.2, rt = 8/sqrt(14.4) ≈ 2.108.
				double aw = (shape.Depth - 2 * shape.Tf) * shape.Tw / (shape.Width * shape.Tf);
				return shape.Width / Math.Sqrt(12 * (1 + aw / 6));
			}

			private static SpecCapacity BuildSpecCapacity(double capacity, string reference)
			{
				return new SpecCapacity(capacity, ETUnit.MOMENT_UNIT, reference);
			}

			private enum Location
			{
				Flange = 0,
				Web = 1,
			}

			private enum Slenderness
			{
				Compact = 0,
				Noncompact = 1,
				Slender = 2,
			}
		}
	}
}
