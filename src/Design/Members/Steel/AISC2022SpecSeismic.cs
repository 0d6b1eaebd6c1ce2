/*
 * Checks flange and web width-to-thickness ratios against the limits set for seismic ductility.
 * CheckSeismicCompact returns null when ductility is Not or the shape is a circle. Otherwise it
 * picks the highly or moderately ductile limits through GetLambda. It builds one unity for the
 * flange and one for the web, and returns the worse of the two with Ry attached. Each limit scales
 * sqrt(E/(Ry·Fy)), so a larger Ry tightens it.
 */
using System;
using IXRARIX.Core.Engineering;
using IXRARIX.Core.Properties;
using IXRARIX.Core.Units;
using IXRARIX.Core.Utility;
using IXRARIX.Data.Shapes;
using IXRARIX.Design.Results;
using static IXRARIX.Core.Utility.DoubleUtility;

namespace IXRARIX.Design.Members.Steel
{
	public partial class AISC2022Spec
	{
		private static class SeismicEqns2022
		{
			public static CheckUnity CheckSeismicCompact(SteelShape shape, SteelParameters sp, Framing framing, double phi, double Pu)
			{
				if (sp.SeismicDuctility == SeismicDuctility2010.Not || shape.Type == SteelShape.ShapeType.Circle)
					return null;

				double flangeLimit = GetLambda(shape, sp, framing, phi, Pu, true);
				double webLimit = GetLambda(shape, sp, framing, phi, Pu, false);
				double flangeRatio = shape.b_t;
				// A double angle with zero spacing uses Depth/Tw as its web ratio instead of h_tw.
				double webRatio = shape.Shape is IDoubleAngle doubleAngle && IsZero(doubleAngle.Spacing)
					? shape.Depth / shape.Tw
					: shape.h_tw;

				return CheckUnityComparer.Worst(Build(flangeRatio, flangeLimit), Build(webRatio, webLimit))
					.WithDetail("Ry", sp.MaterialRy, ETUnit.UNITLESS_UNIT);
			}

			private static double GetLambda(SteelShape shape, SteelParameters sp, Framing framing, double phi, double Pu, bool wantFlange)
			{
				return sp.SeismicDuctility == SeismicDuctility2010.Highly
					? LambdaHD(shape, framing, sp.MaterialRy, phi, Pu, wantFlange)
					: LambdaMD(shape, framing, sp.MaterialRy, phi, Pu, wantFlange);
			}

			private static double LambdaHD(SteelShape shape, Framing framing, double Ry, double phi, double Pu, bool wantFlange)
			{
				double factor = Math.Sqrt(shape.E / (Ry * shape.Fy));
				switch (shape.Type)
				{
					case SteelShape.ShapeType.Channel:
					case SteelShape.ShapeType.IShape:
						// Returns 1e30 for HP shapes, flange and web alike, so their ratios never
						// approach the limit.
						if (shape.IsHP)
							return 1e30;
						if (wantFlange)
							return 0.32 * factor;
						if (framing == Framing.Bracing)
							return 1.57 * factor;

						double py = Ry * shape.Fy * shape.Area;
						// Ca = |Pu|/(φ·Ry·Fy·A). Ca = 0.05 gives 2.57·(1 − 0.052) ≈ 2.44·factor.
						// Ca = 0.3 gives 0.88·2.38 ≈ 2.09·factor, which is above the 1.57 floor.
						double ca = Math.Abs(Pu) / (phi * py);
						if (ca <= 0.114)
							return 2.57 * factor * (1 - 1.04 * ca);
						return Math.Max(0.88 * factor * (2.68 - ca), 1.57 * factor);
					case SteelShape.ShapeType.RectangularTube:
						return 0.65 * factor;
					case SteelShape.ShapeType.Pipe:
						return 0.053 * shape.E / (Ry * shape.Fy);
					case SteelShape.ShapeType.Angle:
					case SteelShape.ShapeType.DoubleAngle:
					case SteelShape.ShapeType.Tee:
					case SteelShape.ShapeType.Rectangle:
						return 0.32 * factor;
					case SteelShape.ShapeType.Circle:
						throw new IXRARIXException("circle in LambdaHD");
					default:
						throw new ArgumentOutOfRangeException("Type", Resources.AddedANewEnumValue, "ShapeType");
				}
			}

			private static double LambdaMD(SteelShape shape, Framing framing, double Ry, double phi, double Pu, bool wantFlange)
			{
				double factor = Math.Sqrt(shape.E / (Ry * shape.Fy));
				switch (shape.Type)
				{
					case SteelShape.ShapeType.Channel:
					case SteelShape.ShapeType.IShape:
						if (shape.IsHP)
							return wantFlange ? 0.48 * factor : 1.57 * factor;
						if (wantFlange)
							return 0.4 * factor;
						if (framing == Framing.Bracing)
							return 1.57 * factor;

						double py = Ry * shape.Fy * shape.Area;
						// Same Ca as the highly ductile case. Ca = 0.05 gives 3.96·(1 − 0.152) ≈
						// 3.36·factor, and larger Ca is floored at 1.57·factor.
						double ca = Math.Abs(Pu) / (phi * py);
						if (ca <= 0.114)
							return 3.96 * factor * (1 - 3.04 * ca);
						return Math.Max(1.29 * factor * (2.12 - ca), 1.57 * factor);
					case SteelShape.ShapeType.RectangularTube:
						// Tubes in bracing get 0.76·factor and in other framing 1.18·factor.
						return framing == Framing.Bracing ? 0.76 * factor : 1.18 * factor;
					case SteelShape.ShapeType.Pipe:
						return 0.062 * shape.E / (Ry * shape.Fy);
					case SteelShape.ShapeType.Angle:
					case SteelShape.ShapeType.DoubleAngle:
					case SteelShape.ShapeType.Tee:
					case SteelShape.ShapeType.Rectangle:
						return 0.4 * factor;
					case SteelShape.ShapeType.Circle:
						throw new IXRARIXException("circle in LambdaHD");
					default:
						throw new ArgumentOutOfRangeException("Type", Resources.AddedANewEnumValue, "ShapeType");
				}
			}

			/// <summary>
			/// Pairs the measured ratio with its limit under the seismic table reference.
			/// </summary>
			private static CheckUnity Build(double lambda, double limit)
			{
				return new CheckUnity(lambda, limit, ETUnit.UNITLESS_UNIT, "Table D1.1 Seismic");
			}
		}
	}
}
