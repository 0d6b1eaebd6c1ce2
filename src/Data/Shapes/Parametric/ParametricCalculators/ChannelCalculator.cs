/*
 * Static closed-form formulas for channel sections: a torsion constant J with tapered flanges and
 * a fillet radius, a ratio warning, the X position of the shear centre and the warping constant
 * Cw. ShearCenterX and Cw compute the same eccentricity e0 from d, b, tf and tw.
 */
using System;

namespace IXRARIX.Data.Shapes.Parametric.ParametricCalculators
{
    public static class ChannelCalculator
    {
        #region TAM Calcs

        public static double J(double d, double b, double tf1, double tf2, double tw, double R)
        {
            // C is the flange taper. With equal flange thicknesses C is 0 and x reduces to xe; a
            // negative fitted result is clamped to zero at the end.
            var C = (tf1 - tf2) / (b - tw);
            var xf = -0.133 + 0.3020 * (tw / tf1) + 0.1400 * (R / tf1)
              - 0.1070 * (tw * R / Math.Pow(tf1, 2.0)) -
              0.0956 * (Math.Pow(tw, 2.0) / Math.Pow(tf1, 2.0));
            var xe = -0.0908 + 0.2620 * (tw / tf1) + 0.1230 * (R / tf1)
              - 0.0752 * (tw * R / Math.Pow(tf1, 2.0)) -
              0.0945 * (Math.Pow(tw, 2.0) / Math.Pow(tf1, 2.0));
            var x = xe + C * ((xf - xe) / (0.1667));
            var tf00 = tf1 - R * (C + 1 - Math.Sqrt(1 + C));
            var y = 0.1050 + 0.1000 * C + 0.0848 * Math.Pow(C, 2.0) + 0.0675 * Math.Pow(C, 3.0) + 0.0515 * Math.Pow(C, 4.0);
            var b00 = 2.0 * (3.0 * R + tw + tf00 - Math.Sqrt(2.0 * (2.0 * R + tw) * (2.0 * R + tf00)));

            var test = (b - tw) * (tf2 + tf1) * (Math.Pow(tf2, 2.0) + Math.Pow(tf1, 2.0)) / 6
              + 2.0 * tw * Math.Pow(tf1, 3.0) / 3.0
              + (d - 2.0 * tf1) * Math.Pow(tw, 3.0) / 3.0
              + 2.0 * x * Math.Pow(b00, 4.0)
              - 2.0 * y * Math.Pow(tf2, 4.0) - 0.21 * Math.Pow(tf1, 4.0);


            return Math.Max(0.0, test);
        }

        public static string DimensionWarning(double d, double b, double tf, double tw)
        {
            // Validity (from AISC 15.1b)
            double a = b / tf;
            double a1 = d / tw;
            // The width ratio is checked before the depth ratio, so only the first failing message
            // is returned.
            if (a < 5.35)
                return "Property calculations (J, Cw, and Shear Center) assume (width / flange thickness) >= 5.35";
            if (a1 < 8.43)
                return "Property calculations (J, Cw, and Shear Center) assume (depth / web thickness) >= 8.43";

            return null;
        }

        public static double ShearCenterX(double d, double b, double tf, double tw, double xcg)
        {
            var h = d - tf;
            var c = b - tw / 2;
            // Example with d 10, b 3, tf 0.5 and tw 0.3: h = 9.5, c = 2.85 and e0 = 4.06125/3.8 ≈
            // 1.069, so the result is −(1.069 − 0.15 + xcg).
            return -(tf * Math.Pow(c, 2.0) / (2 * c * tf + h * tw / 3) - tw / 2 + xcg);
        }

        public static double Cw(double d, double b, double tf, double tw, double ix)
        {
            // Eqn F2-1 from AISC360-05
            var h = d - tf;
            var c = b - tw / 2;
            var e00 = tf * Math.Pow(c, 2.0) / (2 * c * tf + h * tw / 3);
            // This e0 uses the same expression as ShearCenterX, so a change to one belongs in
            // both.
            return Math.Pow(h, 2.0) * Math.Pow(c, 2.0) * tf * (c - 3 * e00) / 6 + Math.Pow(e00, 2.0) * ix;
        }

        #endregion

    }
}
