/*
 * Computes nominal shear strength, and the φ and Ω factors used by the spec class. Vn dispatches
 * on shape type, and Vn_Angle is a separate entry for single angles. Each path multiplies a
 * stress, 0.6·Fy or the pipe Fcr, by a shear area. Flat-element paths also multiply by a web
 * coefficient Cv from Cv1Eqn or Cv2Eqn, which compare a slenderness with limits that scale with
 * sqrt(kv·E/Fy). OmegaShear and PhiShear return 1.50 and 1.0 only for strong-axis shear in a
 * qualified rolled I-shape; otherwise they return 1.67 and 0.9.
 */
using System;
using IXRARIX.Core.Units;
using IXRARIX.Core.Utility;
using IXRARIX.Data.Shapes;
using IXRARIX.Design.Results;
using static IXRARIX.Core.Utility.DoubleUtility;
using static IXRARIX.Core.Utility.Debugging;
using static IXRARIX.Core.Utility.FunctionalExtensions;
using static IXRARIX.Core.Utility.MoreLinq;
using static System.Double;

namespace IXRARIX.Design.Members.Steel
{
	using Steel = IXRARIX.Data.Materials.Steel;

	public partial class AISC2022Spec
	{
		public static class ShearEqns2022
		{
			public static double OmegaShear(SteelShape shape, bool isWeak)
			{
				return isWeak || !IsQualifiedIShape(shape) ? 1.67 : 1.50;
			}

			public static double PhiShear(SteelShape shape, bool isWeak)
			{
				return isWeak || !IsQualifiedIShape(shape) ? 0.9 : 1.0;
			}

			//Pick the appropriate Shear Eqn 
			public static SpecCapacity Vn(SteelShape shape, bool isWeak)
			{
				switch (shape.Type)
				{
					case SteelShape.ShapeType.Channel:
						return Vn_Channel(shape, isWeak);
					case SteelShape.ShapeType.IShape:
						return Vn_IShape(shape, isWeak);
					case SteelShape.ShapeType.DoubleAngle:
					case SteelShape.ShapeType.Tee:
						return Vn_Tee(shape, isWeak);
					case SteelShape.ShapeType.Pipe:
						return Vn_Pipe(shape);
					case SteelShape.ShapeType.RectangularTube:
						return Vn_Tube(shape, isWeak);
					case SteelShape.ShapeType.Rectangle:
						return Vn_Rectangle(shape);
					case SteelShape.ShapeType.Circle:
						return Vn_Circle(shape);
					default:
						throw new IXRARIXException("Bad shape type in Vn calculation");
				}
			}
			
			//Section G2.1
			private static SpecCapacity Vn_IShape(SteelShape shape, bool isWeak)
			{
				// Weak-axis shear uses two flanges of bf·tf (0.25·A for virtual joist girders) and
				// Cv2 with kv = 1.2 on b/t.
				if (isWeak)
					return ForceCapacity(0.6 * shape.Fy, shape.IsVirtualJoistGirder ? 0.25 * shape.Area : 2 * shape.Width * shape.Tf, Cv2Eqn(shape.b_t, 1.2, shape.Material), "G6-1");

				// A qualified rolled I-shape takes Cv = 1.0 without a slenderness check.
				var Cv = (IsQualifiedIShape(shape) ? 1.0 : Cv1Eqn(shape.h_tw, 5.34, shape.Material));
				var area = shape.IsVirtualJoistGirder ? 0.25 * shape.Area : shape.Depth * shape.Tw;

				return ForceCapacity(0.6 * shape.Fy, area, Cv, "G2-1")
				.WithDetail("h/tw", ETUnit.UNITLESS_UNIT, shape.h_tw);
			}

			private static SpecCapacity Vn_Channel(SteelShape shape, bool isWeak)
			{
				return isWeak
					? ForceCapacity(0.6 * shape.Fy, 2 * shape.Width * shape.Tf, Cv2Eqn(shape.b_t, 1.2, shape.Material), "G6-1")
					: ForceCapacity(0.6 * shape.Fy, shape.Depth * shape.Tw, Cv1Eqn(shape.h_tw, 5.34, shape.Material), "G2-1");
			}

			private static SpecCapacity Vn_Tee(SteelShape shape, bool isWeak)
			{
				bool isStem = ShearInTeeStem(shape, isWeak);
				double w = isStem ? shape.Depth * shape.Tw : shape.Width * shape.Tf;
				return ForceCapacity(0.6 * shape.Fy, w, Cv2Eqn(isStem ? shape.h_tw : shape.b_t, kv: 1.2, shape.Material), isStem ? "G3-1" : "G6-1");
			}

			private static SpecCapacity Vn_Tube(SteelShape shape, bool isWeak)
			{
				// Wall height is the depth (or width for the weak axis) minus 3·t, and two walls
				// carry shear. Depth = 8 and t = 0.25 give h = 7.25, h/t = 29 and an area of
				// 3.625.
				double h0 = (isWeak ? shape.Width : shape.Depth) - 3 * shape.Tw;
				double Cv = Cv2Eqn(h0 / shape.Tw, 5.0, shape.Material);
				return ForceCapacity(0.6 * shape.Fy, 2 * h0 * shape.Tw, Cv, "G4-1");
			}

			private static SpecCapacity Vn_Rectangle(SteelShape shape)
			{
				double Cv = Cv2Eqn(Math.Max(shape.b_t, shape.h_tw), kv : 5, material: shape.Material);
				return ForceCapacity(0.6 * shape.Fy, shape.Area, Cv, "G4-1");
			}

			private static SpecCapacity Vn_Circle(SteelShape shape)
			{
				return ForceCapacity(0.6 * shape.Fy, shape.Area, "G4-1");
			}

			private static SpecCapacity Vn_Pipe(SteelShape shape)
			{
				// b_t holds D/t here. With E = 29000 and D/t = 40, 0.78·E/40^1.5 ≈ 89.4, so 0.6·Fy
				// governs. Half the gross area carries shear.
				double Fcr = Math.Min(0.78 * shape.E / Math.Pow(shape.b_t, 3.0 / 2.0), 0.6 * shape.Fy);
				return ForceCapacity(Fcr, shape.Area / 2.0, "G5-1").WithDetail("Fcr", ETUnit.STRESS_UNIT, Fcr);
			}

			/// <summary>
			/// Section G2.1 (b)
			/// </summary>
			/// <param name="shape"></param>
			/// <returns></returns>
			private static bool IsQualifiedIShape(SteelShape shape)
			{
				return shape.IsRolledIShape && shape.h_tw < 2.24 * shape.Sqrt_E_Fy; //G2.1 (b)
			}

			/// <param name="h_t">h/tw</param>
			/// <param name="kv">5.34 default</param>
			/// <param name="material"></param>
			/// <returns></returns>
			private static double Cv1Eqn(double h_t, double kv, Steel material)
			{
				// Cv = 1 up to 1.1·sqrt(kv·E/Fy), then that limit divided by h/t. With kv = 5.34
				// and E/Fy = 580 the limit is ≈ 61.2, so h/tw = 70 gives Cv ≈ 0.875.
				return h_t > YieldingLimit(kv, material)
					? InelasticCv(h_t, kv, material)
					: 1.0;
			}


			/// <param name="h_t"></param>
			/// <param name="kv"></param>
			/// <param name="material"></param>
			/// <returns></returns>
			private static double Cv2Eqn(double h_t, double kv, Steel material)
			{
				// Three ranges, with the inelastic range ending at 1.37·sqrt(kv·E/Fy). With kv =
				// 1.2 and E/Fy = 580 the limits are ≈ 29.0 and 36.1, and h/t = 40 gives the
				// elastic value 1.51·1.2·580/1600 ≈ 0.657.
				return Math.Min(1, h_t <= YieldingLimit(kv, material)
					? 1.0
					: h_t <= InelasticLimit(kv, material)
						? InelasticCv(h_t, kv, material)
						: ElasticCv(h_t, kv, material));
			}


			private static double InelasticCv(double h_t, double kv, Steel material)
			{
				return YieldingLimit(kv, material) / h_t;
			}

			private static double ElasticCv(double h_t, double kv, Steel material)
			{
				return 1.51 * material.E * kv / (Math.Pow(h_t, 2) * material.Fy);
			}

			private static double YieldingLimit(double kv, Steel material)
			{
				return 1.1 * Math.Sqrt(kv * material.E / material.Fy);
			}

			private static double InelasticLimit(double kv, Steel material)
			{
				return 1.37 * Math.Sqrt(kv * material.E / material.Fy);
			}

			private static SpecCapacity ForceCapacity(double stress, double area, string reference)
			{
				return new SpecCapacity(stress * area, ETUnit.FORCE_UNIT, reference).WithDetail("Shear Area", ETUnit.AREA_SMALL_UNIT, area);
			}

			private static SpecCapacity ForceCapacity(double stress, double area, double Cv, string reference)
			{
				return ForceCapacity(stress * Cv, area, reference).WithDetail("Cv", ETUnit.UNITLESS_UNIT, Cv);
			}

			private static bool ShearInTeeStem(SteelShape shape, bool isWeak)
			{
				// The stem carries the shear when isWeak matches IsWonkyShape: strong-axis shear
				// when IxGeo ≥ IyGeo, weak-axis shear when IxGeo < IyGeo.
				return isWeak == IsWonkyShape(shape);
			}

			private static bool IsWonkyShape(SteelShape shape)
			{
				return shape.IxGeo < shape.IyGeo;
			}

			/// <summary>
			/// G3.1 for single angles
			/// </summary>
			/// <param name="shape"></param>
			/// <param name="isGeoYDirection"></param>
			/// <returns></returns>
			public static SpecCapacity Vn_Angle(SteelShape shape, bool isGeoYDirection)
			{
				// The Y direction uses the leg length Depth and the other direction uses Width.
				// Area and slenderness both use Tw, with kv = 1.2.
				var h = isGeoYDirection ? shape.Depth : shape.Width;
				var area = h * shape.Tw;// h*t

				var Cv = Cv2Eqn(h / shape.Tw, 1.2, shape.Material);

				return ForceCapacity(0.6 * shape.Fy, area, Cv, "G3-1");
			}
		}
	}
}
