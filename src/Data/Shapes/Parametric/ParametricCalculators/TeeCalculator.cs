/*
 * Approximates the torsion and warping constants of a tee with possibly tapered flange and web and
 * a root fillet of radius R, using fitted coefficients. It also gives the shear centre height and
 * a warning when the proportions fall outside the range those fits assume. The methods are
 * stateless and independent, so DimensionWarning is meant to be checked alongside the property
 * calls.
 */
using System;
using static System.Math;
using IXRARIX.Core.Utility;

namespace IXRARIX.Data.Shapes.Parametric.ParametricCalculators
{
	public static class TeeCalculator
	{
		//Formulae obtained from here: http://www.dg-ingenieure.de/StatikSoft/Kommentare/Unterzuege/ComDownProp.html

		public static double J(double d, double b, double tf1, double tf2, double tw1, double tw2, double R)
		{
			//Formulae obtained from here: http://www.dg-ingenieure.de/StatikSoft/Kommentare/Unterzuege/ComDownProp.html
			double c = (tf1 - tf2) / (b / 2.0 - tw1 / 2.0 - R);
			var htf = (tw1 - tw2) / 2.0 / (d - tf1 - R);

			// Average thicknesses feed the untapered coefficient Aw; tf1 and tw1 alone feed the
			// tapered coefficient Aw1.
			double tf = (tf1 + tf2) / 2.0;
			double tw = (tw1 + tw2) / 2.0;
			double Aw = -0.042 + 0.2204 * (tw / tf) + 0.1355 * (R / tf) - 0.0865 * (tw * R / System.Math.Pow(tf,2)) - 0.0725 * (System.Math.Pow(tw,2) / System.Math.Pow(tf,2));
			double Aw1 = -0.0836 + 0.2536 * (tw1 / tf1) + 0.1268 * (R / tf1) - 0.0806 * (tw1 * R / System.Math.Pow(tf1,2)) - 0.0858 * (System.Math.Pow(tw1,2) / System.Math.Pow(tf1,2));
			// Linear blend in the flange slope c: at c = 0 it gives Aw, at c = 1/6 it gives Aw1.
			double AwT = Aw1 - ((1.0 / 6.0) - c) * (Aw1 - Aw) / (1.0 / 6.0);
			double tkp1 = tf1 + c * (tw1 / 2.0);
			double delta = 2.0 * (tkp1 - tf2) / b;
			double Aw21 = (System.Math.Pow((tf + R),2) + tw * (R + tw / 4.0)) / (2.0 * R + tf);
			double A2 = 0.105 + 0.1 * delta + 0.0848 * System.Math.Pow(delta,2) + 0.0675 * System.Math.Pow(delta,3) + 0.0515 * System.Math.Pow(delta,4);
			double It;
			// A zero slope takes the constant-thickness formula; any taper takes the second
			// branch, which sums separate flange, web and fillet terms.
			if (DoubleUtility.Equals(c, 0))
			{
				//no taper
				It = 1.0 / 3.0 * b * System.Math.Pow(tf,3) + (d - tf) / 12.0 * (tw1 + tw2) * (System.Math.Pow(tw1,2) + System.Math.Pow(tw2,2)) + Aw * System.Math.Pow(Aw21,4) - 0.21 * System.Math.Pow(tf,4) - 0.105 * System.Math.Pow(tw,4);
			}
			else
			{
				//tapered flanges
				double AklR = R * delta * (System.Math.Sqrt(1.0 / System.Math.Pow(delta,2) + 1) - 1 - (tw1 / (2.0 * R)));
				double AkL1 = (System.Math.Pow((AklR + tkp1),2) + tw1 * (R + tw1 / 4.0)) / (AklR + R + tkp1);
				It = (b - tw1) / 12.0 * (tf1 + tf2) * (System.Math.Pow(tf1,2) + System.Math.Pow(tf2,2)) + 1.0 / 3.0 * tw1 * System.Math.Pow(tf1,3) + (d - tf1) / 12.0 * (tw1 + tw2) * (System.Math.Pow(tw1,2) + System.Math.Pow(tw2,2)) + AwT * System.Math.Pow(AkL1,4) - 2 * A2 * System.Math.Pow(tf2,4) - 0.105 * System.Math.Pow(tw,4);
			}
			// The fitted terms can push the sum below zero for odd proportions, so it is clamped
			// at 0.
			return System.Math.Max(0, It);
		}

		/// <summary>
		/// Example: d=10, b=6, tf=1, tw2=0.5 gives s=9.5, then 216/144 = 1.5 plus 0.125*857.375/36
		/// ≈ 2.977, so Cw ≈ 4.477.
		/// </summary>
		public static double Cw(double d, double b, double tf, double tw2)
		{
			//Formulae obtained from here: http://www.dg-ingenieure.de/StatikSoft/Kommentare/Unterzuege/ComDownProp.html
			var s = d - tf / 2.0;
			return System.Math.Pow(tf,3) * System.Math.Pow(b,3) / 144.0 + System.Math.Pow(tw2,3) * System.Math.Pow(s,3) / 36.0;

		}

		public static double ShearCenterY(double d, double tf1, double ycg)
		{
			// Places the shear centre at the flange mid-thickness; d=10, ycg=7, tf1=1 gives 2.5.
			return d - ycg - tf1 / 2.0;
		}
		
		public static string DimensionWarning(double d, double b, double tf, double tw)
		{
			// Returns only the first failing check, flange before web; b=4, tf=1.2 gives 3.33 and
			// the flange message.
			double flangeAspectRatio = b / tf;
			double webAspectRatio = d / tw;

			if (flangeAspectRatio < 3.65) return $"Property calculations (J, Cw, and Shear Center) assume (width / flange thickness) >= 3.65";
			if (webAspectRatio < 3.65) return $"Property calculations (J, Cw, and Shear Center) assume (depth / web thickness) >= 3.65";
			return null;
		}
	}
}
