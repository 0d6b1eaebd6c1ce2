/*
 * Static formulas for angle sections: a beta coefficient integrated over the meshed outline, a
 * shear-centre point, a closed-form torsion constant J, a leg-ratio warning and the warping
 * constant Cw. CalcBeta1 works on an outline polygon and calls ShearCenter for its offset, while
 * the other members take plain dimensions.
 */
using System;
using System.Linq;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Geometry;

namespace IXRARIX.Data.Shapes.Parametric.ParametricCalculators
{
    public static class AngleCalculator
    {
        #region AISC Calculations

        public static double CalcBeta1(IPolygon3D angleOutline, double t, double principalAngle, double I1)
        {
            // See AISC Manual, Part 15, Eqn 15.3-9
            var xIntegrator = new Core.ShapeCalculator.SCalculator(new Core.Mesher.MeshArea(angleOutline), 1.0, 0.0);
            xIntegrator.setNewOrigin(principalAngle, 0.0, 0.0);
            // After the origin is rotated by the principal angle, the integral of y·(x² + y²) over
            // the area, divided by I1, gives the first term.
            var I1B1 = xIntegrator.CustomFunction((x, y) => y * (x * x + y * y)) / I1;

            // The negated minimum X and Y of the corners become the xcg and ycg passed to
            // ShearCenter. The resulting point is rotated by −principalAngle, and twice its Y is
            // subtracted.
            var topMost = -angleOutline.CornerPoints.Min(p => p.X);
            var leftMost = -angleOutline.CornerPoints.Min(p => p.Y);
            var scOrigin = ShearCenter(topMost, leftMost, t);

            scOrigin.RotateAbout(null, -principalAngle, Vector3D.GlobalZ);  // The shear coordinates are to global, so they should always be written to global.

            var yshearOffset = scOrigin.Y;

            return I1B1 - 2.0 * yshearOffset;
        }

        /// <summary>
        /// Each coordinate is half the thickness minus its offset; for example, t = 0.5 and xcg =
        /// 1.2 give X = −0.95.
        /// </summary>
        public static Point3D ShearCenter(double xcg, double ycg, double t)
        {
            // SteelShapes.pdf, slide 108;  CLASS 2 Design of Steel Structures
            var shearCenter = new Point3D
            {
                X = t / 2.0 - xcg,
                Y = t / 2.0 - ycg,
            };
            return shearCenter;
        }

        public static double J(double d, double b, double t, double R)
        {
            var a = 0.0728 + 0.0571 * (R / t) - 0.0049 * Math.Pow(R / t, 2.0);
            var c = 2.0 * (3.0 * R + t + t - Math.Sqrt(2.0 * (2.0 * R + t) * (2.0 * R + t)));

            var test = (b * Math.Pow(t, 3.0) / 3) + ((d - t) * Math.Pow(t, 3.0) / 3) + a * Math.Pow(c, 4.0)
              - 0.21 * Math.Pow(t, 4.0) - 0.105 * Math.Pow(t, 4.0);

            return Math.Max(0.0, test);
        }

        public static string DimensionWarning(double d, double b, double t)
        {
            // Validity (from AISC 15.1b)
            double a = b / t;
            double a1 = d / t;
            // The message is returned if either ratio is under 5.0; a leg of 3 with thickness 0.75
            // gives a ratio of 4, which triggers the warning.
            if (a < 5.0 || a1 < 5.0)
                return "Property calculations (J, Cw, and Shear Center) assume (leg length / thickness) >= 5.0";

            return null;
        }

        public static double Cw(double d, double b, double t)
        {
            // Eqn 15.3-2
            var dbar = d - 0.5 * t;
            var bbar = b - 0.5 * t;

            // Example: d = b = 4 and t = 0.5 give dbar = bbar = 3.75, so Cw = 0.125·(52.73 +
            // 52.73)/36 ≈ 0.366.
            return cubed(t) * (cubed(dbar) + cubed(bbar)) / 36.0;
        }

        private static double cubed(this double d)
        {
            return d * d * d;
        }
        #endregion

    }
}
