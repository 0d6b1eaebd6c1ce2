using System;
using static System.Math;
using IXRARIX.Core.Utility;

namespace IXRARIX.Data.Shapes.Parametric.ParametricCalculators
{

	public static class ZeeCalculator
	{
		//Formulae obtained from here: http://www.dg-ingenieure.de/StatikSoft/Kommentare/DuennbReader2/Komm_dd_TorsionIt.html

		#region J

		public static double J(double d, double b, double tf, double tw, double R)
		{
			// Null here means the ratio is out of range or the corrected value is not positive,
			// and the plain rectangle sum is used instead.
			double? result = DG_Commentary_J(d, b, tf, tw, R);

			//fallback in case tw/tf is not in the range 0.5-1.0
			result = result ?? Simple_J(d, b, tf, tw);

			return Max(0, result.Value);
		}

		private static double? DG_Commentary_J(double d, double b, double tf, double tw, double R)
		{
			double? result = null;

			//formulae are only valid if 0.5 <= tw/tf <= 1.0
			double ratio = tw / tf;
			// Inclusive at both ends; a zero tf gives an infinite or NaN ratio, which fails the
			// test.
			bool rangeOk = 0.5 <= ratio && ratio <= 1.0;
			if (rangeOk)
			{
				//radii are not taken into account in the webs calc
				//automatically accounts for bf = flange + web thickness
				double bf = Bf(b, tw);

				//the web depth is the web to web
				//automatically gets rid of the web thickness offset
				double wd = WebDepth(d, tf);

				//a straight up calcualtion
				double simpleJ = Simple_J(d, b, tf, tw);

				//c1 = D3, as defined in the dg-ingenieure video (not what they use in their calcs)
				double a3 = alpha3(R, tw, tf);
				double d3 = D3(R, tw, tf);
				// Fillet addition for the two flange-web junctions, one term per corner.
				double mod = 2 * a3 * Pow(d3, 4);

				// Deduction for the free flange ends, 0.21*tf^4 for each of the two flanges.
				double redu = 0.42 * Pow(tf, 4);

				result = simpleJ + mod - redu;
				// A non-positive result is discarded so the caller falls back to Simple_J.
				result = result > 0 ? result : null;
			}

			return result;
		}

		private static double Bf(double totalWidth, double tw)
		{
			// Flange length measured to the web centreline, e.g. b=100, tw=4 gives 52.
			return 0.5 * (totalWidth + tw);
		}

		private static double WebDepth(double d, double tf)
		{
			// Clear web depth between the flanges, e.g. d=200, tf=5 gives 190.
			return d - 2 * tf;
		}

		private static double D3(double R, double tw, double tf)
		{
			double a = 3 * R + tw + tf;
			double b = 2 * (2 * R + tw) * (2 * R + tf);
			return 2 * (a - Sqrt(b));
		}

		private static double alpha3(double R, double tw, double tf)
		{
			double tf2 = tf * tf;
			double tw2 = tw * tw;
			return -0.0908 + 0.262 * tw / tf + 0.123 * R / tf - 0.0752 * tw * R / tf2 - 0.0945 * tw2 / tf2;
		}

		private static double Simple_J(double d, double b, double tf, double tw)
		{
			double bf = Bf(b, tw);

			//inner dimensions between radii!
			double wd = WebDepth(d, tf);

			//a straight up calcualtion
			double f = Rectangle_J(bf, tf);
			double w = Rectangle_J(wd, tw);
			return 2 * f + w;
		}

		private static double Rectangle_J(double b, double t)
		{
			// Thin rectangle b*t^3/3, with no end correction.
			return (b) * t * t * t / 3;
		}

		#endregion J

		public static double Cw(double d, double b, double tf, double tw)
		{
			var bf = (b + tw) / 2.0;
			var hf = d - tf;
			var e = bf - tw / 2.0;
			// hf is the distance between flange centrelines and e is the flange length from the
			// web centreline.
			return tf * System.Math.Pow(hf, 2) * System.Math.Pow(e, 3) / 12.0 * ((e * tf + 2.0 * hf * tw) / (hf * tw + 2.0 * e * tf));
		}
	}
}
