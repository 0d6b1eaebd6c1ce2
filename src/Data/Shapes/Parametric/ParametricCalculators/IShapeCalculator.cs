/*
 * Static formulas for I-shaped sections: a torsion constant J that handles tapered flanges and a
 * fillet radius, a ratio warning and a warping constant Cw. J chooses between two fitted
 * expressions based on the taper xm and the radius R, and clamps a negative result to zero.
 */
using System;
using IXRARIX.Core.Utility;

namespace IXRARIX.Data.Shapes.Parametric.ParametricCalculators
{
    public static class IShapeCalculator
    {
        #region TAM Calcs
        public static double J(double d, double b, double tf1, double tf2, double tw, double R)
        {
            double test;

            var tf = (tf1 + tf2) / 2.0;
            // xm is the flange slope across the outstand b/2 − tw/2 − R; equal flange thicknesses
            // give 0.
            var xm = (tf1 - tf2) / (b / 2.0 - tw / 2.0 - R);

            var xf = -0.042 + 0.22 * (tw / tf) + 0.136 * (R / tf)
              - 0.0865 * (tw * R / Math.Pow(tf, 2.0)) - 0.0725 * (Math.Pow(tw, 2.0) / Math.Pow(tf, 2.0));
            var xe = -0.0836 + 0.254 * (tw / tf1) + 0.127 * (R / tf1)
              - 0.0806 * (tw * R / Math.Pow(tf1, 2.0)) - 0.0858 * (Math.Pow(tw, 2.0) / Math.Pow(tf1, 2.0));
            var x = xe - (0.16666666666666666 - xm) * (xe - xf) / 0.16666666666666666;

            var tf0 = tf1 + xm * (tw / 2.0);
            var C1 = 2.0 * (tf0 - tf2) / b;
            var D1 =
              0.105 + 0.1000 * C1 + 0.0848 * Math.Pow(C1, 2.0) + 0.0675 * Math.Pow(C1, 3.0) + 0.0515 * Math.Pow(C1, 4.0);
            var c = (Math.Pow(tf + R, 2.0) + (tw) * (R + tw / 4.0)) / (2.0 * R + tf);

            // if xm=0 or R=0, we have a non-tapered beam
            if (DoubleUtility.Equals(xm, 0.0) || DoubleUtility.IsZero(R))
            {
                // With xm = 0, x = xe − (xe − xf) = xf. If R is also 0, then c = tf + tw²/(4·tf),
                // so the constant comes from the flange and web rectangles plus the junction term
                // 2·x·c⁴.
                test = 2 * b * Math.Pow(tf, 3.0) / 3.0
                  + Math.Pow(tw, 3.0) * (d - 2 * tf) / 3
                  + 2 * x * Math.Pow(c, 4.0)
                  - 0.42 * Math.Pow(tf, 4.0);
            }
            else
            {
                var b0 = R * C1 * (Math.Sqrt(1.0 / Math.Pow(C1, 2.0) + 1.0) - 1.0 - tw / (2.0 * R));
                var c0 = (Math.Pow(b0 + tf0, 2.0) + (tw) * (R + tw / 4.0)) / (b0 + R + tf0);
                test = (b - tw) * (tf1 + tf2) * (Math.Pow(tf1, 2.0) + Math.Pow(tf2, 2.0)) / 6.0
                  + 2.0 * (tw) * Math.Pow(tf1, 3.0) / 3.0
                  + (d - 2.0 * tf1) * Math.Pow(tw, 3.0) / 3.0
                  + 2.0 * x * Math.Pow(c0, 4.0)
                  - 4.0 * D1 * Math.Pow(tf2, 4.0);
            }

            return Math.Max(0.0, test);
        }

        public static string DimensionWarning(double d, double b, double tf, double tw)
        {
            // Validity (from AISC 15.1b)
            double a = b / tf;
            double a1 = d / tw;
            // b/tf < 5.0 is checked before d/tw < 8.0, and the first failing message is returned.
            if (a < 5.0)
                return "Property calculations (J and Cw) assume (width / flange thickness) >= 4.0";
            if (a1 < 8.0)
                return "Property calculations (J and Cw) assume (depth / web thickness) >= 7.5";

            return null;
        }

        public static double Cw(double d, double tf, double iy)
        {
            // Eqn F2-1 from AISC360-05
            // Warping constant for doubly symmetric I-Shaped member (beam only)
            var h = d - tf;
            // Example: d 10 and tf 0.5 give h²/4 = 22.5625, so Cw = 22.5625·Iy.
            return iy * Math.Pow(h, 2.0) / 4.0;
        }

        #endregion

    }
}
