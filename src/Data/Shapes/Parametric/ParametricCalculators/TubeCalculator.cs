/*
 * Computes a thin-walled closed-tube torsion constant, 4·Am²·t/s, with the mean corner radius
 * trimming both mid-line perimeter and enclosed area. Example: d=b=10, t=1, no radii gives s=36,
 * Am=81, J=729.
 */
using System;
using IXRARIX.Core.Utility;
using static System.Math;

namespace IXRARIX.Data.Shapes.Parametric.ParametricCalculators
{
	public static class TubeCalculator
	{
		public static double J(double d, double b, double t, double R1, double R2)
		{
			//From Roark's, 7th ed, table 10.2, case 1b (rounded corners)
			double rm = (R2 + R1) / 2.0;
			double s = 2.0 * (d - t + (b - t)) - 2.0 * rm * (4.0 - PI);
            double Am = (d - t) * (b - t) - System.Math.Pow(rm, 2) * (4.0 - PI);
			double J = 4.0 * System.Math.Pow(Am, 2) * t / s;
			return System.Math.Max(0, J);
		}
		/// <summary>
		/// Both ratios must reach 5, else one combined warning.
		/// </summary>
		public static string DimensionWarning(double d, double b, double t)
		{
			double width = b / t;
			double height = d / t;
			if (width < 5.0 || height < 5.0) return $@"J calculation assumes (depth / thickness) and (width / thickness) >= 5.0";
			return null;
		}
	}
}
