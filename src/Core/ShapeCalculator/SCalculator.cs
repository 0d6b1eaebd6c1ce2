using System;
using System.Collections.Generic;
using System.Linq;
using IXRARIX.Core.Engineering;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Mesher;
using IXRARIX.Core.Utility;

namespace IXRARIX.Core.ShapeCalculator
{
	/// <summary>
	/// Integrates over plane shapes (mesh areas with holes and embedded areas) in the XY plane.
	/// Each part counts with the weight E/baseE of its material (1 without a material), so the
	/// results are those of the section transformed to the base modulus. Integrals are taken in the
	/// current axes, set by setNewOrigin: the origin moved to (x0, y0) and the axes turned by an
	/// angle counterclockwise. Area integrals become boundary integrals (Green's theorem) done with
	/// Gauss-Legendre points, exact for polynomials up to degree 9.
	/// </summary>
	public class SCalculator
	{
		/// <summary>
		/// One closed outline with the weight its enclosed area adds (negative for a hole).
		/// </summary>
		private struct Loop
		{
			public readonly IReadOnlyList<IPoint3D> Points;
			public readonly double Weight;
			public readonly bool IsOutline;

			public Loop(IReadOnlyList<IPoint3D> points, double weight, bool isOutline)
			{
				Points = points;
				Weight = weight;
				IsOutline = isOutline;
			}
		}

		private static readonly double[] GaussPoints =
		{
			-0.9061798459386640, -0.5384693101056831, 0.0, 0.5384693101056831, 0.9061798459386640
		};
		private static readonly double[] GaussWeights =
		{
			0.2369268850561891, 0.4786286704993665, 0.5688888888888889, 0.4786286704993665, 0.2369268850561891
		};

		private readonly List<Loop> mLoops;
		private readonly double mBaseE;
		private readonly double mBaseFy;
		private double mAngle;
		private double mX0;
		private double mY0;

		public SCalculator(IMeshArea area, double baseE, double baseFy)
			: this(new[] { area }, baseE, baseFy)
		{
		}

		public SCalculator(IEnumerable<IMeshArea> areas, double baseE, double baseFy)
		{
			Debugging.AssertObject(areas, "areas sent to SCalculator");
			mBaseE = baseE;
			mBaseFy = baseFy;
			mLoops = new List<Loop>();
			foreach (var area in areas)
			{
				Debugging.AssertObject(area, "area sent to SCalculator");
				double host = Weight(area.Material);
				mLoops.Add(new Loop(area.Boundary.CornerPoints, host, true));
				foreach (var hole in area.Holes)
					mLoops.Add(new Loop(hole.CornerPoints, -host, false));
				foreach (var embed in area.EmbeddedAreas)
					mLoops.Add(new Loop(embed.Boundary.CornerPoints, Weight(embed.Material) - host, false));
			}
		}

		private double Weight(IMeshMaterial material)
		{
			if (material == null || DoubleUtility.IsZero(mBaseE))
				return 1.0;
			return material.E / mBaseE;
		}

		public double BaseE => mBaseE;
		public double BaseFy => mBaseFy;

		#region Axes

		/// <summary>
		/// Moves the origin to (x, y) and turns the axes by the angle (radians, counterclockwise).
		/// </summary>
		public void setNewOrigin(double angle, double x, double y)
		{
			mAngle = angle;
			mX0 = x;
			mY0 = y;
		}

		private void ToLocal(IPoint3D p, out double x, out double y)
		{
			double dx = p.X - mX0;
			double dy = p.Y - mY0;
			double c = Math.Cos(mAngle);
			double s = Math.Sin(mAngle);
			x = dx * c + dy * s;
			y = -dx * s + dy * c;
		}

		private T WithAxes<T>(double angle, double x, double y, Func<T> work)
		{
			double oldAngle = mAngle, oldX = mX0, oldY = mY0;
			setNewOrigin(angle, x, y);
			try
			{
				return work();
			}
			finally
			{
				setNewOrigin(oldAngle, oldX, oldY);
			}
		}

		#endregion

		#region Integration

		/// <summary>
		/// The weighted integral of f(x, y) over the shapes in the current axes; with positiveOnly,
		/// over the part above the x axis (y &gt; 0) only.
		/// </summary>
		public double CustomFunction(Func<double, double, double> f, bool positiveOnly = false)
		{
			Debugging.AssertObject(f, "function sent to SCalculator.CustomFunction");
			double sum = 0.0;
			foreach (var loop in mLoops)
			{
				var pts = loop.Points.Select(p =>
				{
					double x, y;
					ToLocal(p, out x, out y);
					return new[] { x, y };
				}).ToList();
				if (positiveOnly)
					pts = ClipAboveXAxis(pts);
				if (pts.Count < 3)
					continue;
				sum += loop.Weight * LoopIntegral(pts, f) * Orientation(pts);
			}
			return sum;
		}

		/// <summary>
		/// ∮ F dy with F(x, y) = ∫₀ˣ f(t, y) dt, which by Green's theorem is the integral of f
		/// over the enclosed area for a counterclockwise loop.
		/// </summary>
		private static double LoopIntegral(List<double[]> pts, Func<double, double, double> f)
		{
			double sum = 0.0;
			for (int i = 0; i < pts.Count; i++)
			{
				var a = pts[i];
				var b = pts[(i + 1) % pts.Count];
				double dy = b[1] - a[1];
				if (dy == 0.0)
					continue;
				double edge = 0.0;
				for (int g = 0; g < GaussPoints.Length; g++)
				{
					double u = 0.5 * (GaussPoints[g] + 1.0);
					double x = a[0] + u * (b[0] - a[0]);
					double y = a[1] + u * (b[1] - a[1]);
					edge += 0.5 * GaussWeights[g] * Antiderivative(f, x, y);
				}
				sum += edge * dy;
			}
			return sum;
		}

		private static double Antiderivative(Func<double, double, double> f, double x, double y)
		{
			double sum = 0.0;
			for (int g = 0; g < GaussPoints.Length; g++)
			{
				double t = 0.5 * x * (GaussPoints[g] + 1.0);
				sum += GaussWeights[g] * f(t, y);
			}
			return 0.5 * x * sum;
		}

		/// <summary>
		/// +1 for a counterclockwise loop, -1 for a clockwise one, so every loop adds its enclosed
		/// area with the sign of its weight.
		/// </summary>
		private static double Orientation(List<double[]> pts)
		{
			double twice = 0.0;
			for (int i = 0; i < pts.Count; i++)
			{
				var a = pts[i];
				var b = pts[(i + 1) % pts.Count];
				twice += a[0] * b[1] - b[0] * a[1];
			}
			return twice < 0 ? -1.0 : 1.0;
		}

		/// <summary>
		/// The loop cut to y ≥ 0 (Sutherland-Hodgman). For a concave loop the result may run back
		/// and forth along the x axis; those edges add nothing to the integrals.
		/// </summary>
		private static List<double[]> ClipAboveXAxis(List<double[]> pts)
		{
			var result = new List<double[]>();
			for (int i = 0; i < pts.Count; i++)
			{
				var a = pts[i];
				var b = pts[(i + 1) % pts.Count];
				bool aIn = a[1] >= 0.0;
				bool bIn = b[1] >= 0.0;
				if (aIn)
					result.Add(a);
				if (aIn != bIn)
				{
					double u = a[1] / (a[1] - b[1]);
					result.Add(new[] { a[0] + u * (b[0] - a[0]), 0.0 });
				}
			}
			return result;
		}

		#endregion

		#region Properties

		/// <summary>
		/// The weighted area; with forceUsePositive only the part above the x axis of the axes
		/// turned by the angle (negated with multiplyInputAngleByNeg1) through the current origin.
		/// </summary>
		public double area(bool forceUsePositive = false, bool multiplyInputAngleByNeg1 = false)
		{
			double angle = multiplyInputAngleByNeg1 ? -mAngle : mAngle;
			return WithAxes(angle, mX0, mY0, () => CustomFunction((x, y) => 1.0, forceUsePositive));
		}

		/// <summary>
		/// First moment ∫x dA in the current axes.
		/// </summary>
		public double area_x()
		{
			return CustomFunction((x, y) => x);
		}

		/// <summary>
		/// First moment ∫y dA in the current axes.
		/// </summary>
		public double area_y()
		{
			return CustomFunction((x, y) => y);
		}

		public double Ix()
		{
			return CustomFunction((x, y) => y * y);
		}

		public double Iy()
		{
			return CustomFunction((x, y) => x * x);
		}

		public double Ixy()
		{
			return CustomFunction((x, y) => x * y);
		}

		/// <summary>
		/// The length of every outline and hole.
		/// </summary>
		public double perimeter(bool forceUsePositive = false)
		{
			double sum = 0.0;
			foreach (var loop in mLoops.Where(l => l.IsOutline || l.Weight < 0))
			{
				var pts = loop.Points;
				for (int i = 0; i < pts.Count; i++)
					sum += pts[i].DistanceTo2D(pts[(i + 1) % pts.Count]);
			}
			return sum;
		}

		/// <summary>
		/// The farthest any corner lies from (xcg, ycg) in the direction of the y axis turned by
		/// the angle: angle 0 gives the top fibre, π the bottom one.
		/// </summary>
		public double locateMaxDistance(double angle, double xcg, double ycg)
		{
			return WithAxes(angle, xcg, ycg, () =>
			{
				double max = 0.0;
				foreach (var loop in mLoops.Where(l => l.IsOutline))
				{
					foreach (var p in loop.Points)
					{
						double x, y;
						ToLocal(p, out x, out y);
						max = Math.Max(max, y);
					}
				}
				return max;
			});
		}

		/// <summary>
		/// The x of the vertical line that halves the weighted area (plastic neutral axis).
		/// </summary>
		public double locateXofPNA(double xcg, double ycg)
		{
			// the part right of x = c, as the part above the axis turned by -π/2 through (c, ycg)
			return Bisect(mLoops.SelectMany(l => l.Points).Select(p => p.X), c => WithAxes(-Math.PI / 2, c, ycg, () => CustomFunction((x, y) => 1.0, true)));
		}

		/// <summary>
		/// The y of the horizontal line that halves the weighted area (plastic neutral axis).
		/// </summary>
		public double locateYofPNA(double xcg, double ycg)
		{
			return Bisect(mLoops.SelectMany(l => l.Points).Select(p => p.Y), c => WithAxes(0.0, xcg, c, () => CustomFunction((x, y) => 1.0, true)));
		}

		private double Bisect(IEnumerable<double> coordinates, Func<double, double> areaBeyond)
		{
			var list = coordinates.ToList();
			double lo = list.Min();
			double hi = list.Max();
			double half = WithAxes(0.0, 0.0, 0.0, () => CustomFunction((x, y) => 1.0)) / 2.0;
			for (int i = 0; i < 100 && hi - lo > 1e-12 * Math.Max(1.0, Math.Abs(hi) + Math.Abs(lo)); i++)
			{
				double mid = (lo + hi) / 2.0;
				if (areaBeyond(mid) > half)
					lo = mid;
				else
					hi = mid;
			}
			return (lo + hi) / 2.0;
		}

		/// <summary>
		/// The first moment of the part above the axis through (x0, y0), turned by the angle
		/// (negated with multiplyInputAngleByNeg1), about that axis, divided by the whole weighted
		/// area. Only the part above the axis is ever taken; positiveOnly is kept for the callers.
		/// </summary>
		public double calculateYbar(double angle, double x0, double y0, bool positiveOnly = true, bool multiplyInputAngleByNeg1 = false)
		{
			double a = multiplyInputAngleByNeg1 ? -angle : angle;
			double total = WithAxes(0.0, 0.0, 0.0, () => CustomFunction((x, y) => 1.0));
			if (DoubleUtility.IsZero(total))
				return 0.0;
			return WithAxes(a, x0, y0, () => CustomFunction((x, y) => y, true)) / total;
		}

		/// <summary>
		/// As calculateYbar, for the axis turned a further quarter turn, so that angle -π/2 takes
		/// the part left of a vertical axis.
		/// </summary>
		public double calculateXbar(double angle, double x0, double y0, bool positiveOnly = true, bool multiplyInputAngleByNeg1 = false)
		{
			return calculateYbar(angle, x0, y0, positiveOnly, multiplyInputAngleByNeg1);
		}

		#endregion
	}
}
