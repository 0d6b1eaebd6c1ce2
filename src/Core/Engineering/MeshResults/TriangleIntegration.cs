/*
 * Integrates a field that varies linearly over a triangle, and its first and second moments in x
 * or y, with a three-point rule: the field and the coordinates are each sampled at three interior
 * points, and the samples are summed with equal weight Jacobian/6, one third of the area.
 * Phi0..Phi2 and xAt/yAt use the same weight rows, so the i-th sampled value always pairs with the
 * i-th sampled coordinate. Overloads taking the vertex list compute the Jacobian unless one is
 * passed, then delegate to overloads that take a precomputed j/6.
 */
using System.Collections.Generic;
using IXRARIX.Core.Interfaces;

namespace IXRARIX.Core.Engineering.MeshResults
{
    public class TriangleIntegration
    {

        // Integrate p * dA = Phi * j / 6
        public static double Integrate_Phi(
            IReadOnlyList<double> values, IReadOnlyList<IPoint3D> element, double? j = null)
        {
            return Integrate_Phi(
                values[0], values[1], values[2], element, j);
        }

        public static double Integrate_Phi(
            double r0, double r1, double r2, // values.. ie strain or stress
            IReadOnlyList<IPoint3D> element,
            double? j = null
        )
        {
            // j is the full Jacobian, twice the signed area; it is divided by 6 here, whereas the
            // j_6 overloads expect the value already divided.
            var j_6 = (j ?? Jacobian(element)) / 6;

            return Integrate_Phi(r0, r1, r2, j_6);
        }

        public static double Integrate_Phi(
            double r0, double r1, double r2, // values.. ie strain or stress
            double j_6)
        {
            // The three Phi values sum to r0 + r1 + r2, so this equals area times the vertex mean;
            // for triangle (0,0),(1,0),(0,1), J = 1, j_6 = 1/6, and values 1, 1, 1 give 0.5, the
            // area.
            return Integrate(Phi0(r0, r1, r2), Phi1(r0, r1, r2), Phi2(r0, r1, r2), j_6);
        }

        public static double Integrate(
            double phi0, double phi1, double phi2,
            double j_6)
        {
            return j_6 * (
                phi0 +
                phi1 +
                phi2
            );
        }

        // Integrate p * x * dA = (x0 * Phi0 + x1 * Phi1 + x2 * Phi2) * j / 6
        public static double Integrate_XPhi(
            IReadOnlyList<double> values, IReadOnlyList<IPoint3D> element, double? j = null)
        {
            return Integrate_XPhi(
                values[0], values[1], values[2], element, j);
        }

        public static double Integrate_XPhi(
            double r0, double r1, double r2, 
            IReadOnlyList<IPoint3D> element,
            double? j = null,
            double cx = 0)
        {
            var j_6 = (j ?? Jacobian(element)) / 6;

            // Subtracting cx measures the moment about the line x = cx instead of the origin; the
            // list overload above always uses cx = 0.
            var x0 = element[0].X - cx;
            var x1 = element[1].X - cx;
            var x2 = element[2].X - cx;
            var xAts = xAt(x0, x1, x2);

            // For the same unit triangle with values 1, 1, 1, vertex x = 0, 1, 0 gives sampled x
            // of 2/3, 1/6, 1/6, and the result is 1/6 times 1, which is the integral of x over
            // that triangle.
            return Integrate_XPhi(r0, r1, r2, xAts[0], xAts[1], xAts[2], j_6);
        }

        public static double Integrate_XPhi(
            double r0, double r1, double r2, // values.. ie strain or stress
            double xAt0, double xAt1, double xAt2,
            double j_6)
        {
            return Integrate(Phi0(r0, r1, r2), Phi1(r0, r1, r2), Phi2(r0, r1, r2), xAt0, xAt1, xAt2, j_6);
        }

        // Integrate p * y * dA = (y0 * Phi0 + y1 * Phi1 + y2 * Phi2) * j / 6
        public static double Integrate_YPhi(
            IReadOnlyList<double> values, IReadOnlyList<IPoint3D> element, double? j = null)
        {
            return Integrate_YPhi(
                values[0], values[1], values[2], element, j);
        }

        public static double Integrate_YPhi(
            double r0, double r1, double r2, 
            IReadOnlyList<IPoint3D> element,
            double? j = null,
            double cy = 0)
        {
            var j_6 = (j ?? Jacobian(element)) / 6;

            var y0 = element[0].Y - cy;
            var y1 = element[1].Y - cy;
            var y2 = element[2].Y - cy;
            var yAts = yAt(y0, y1, y2);

            return Integrate_YPhi(r0, r1, r2, yAts[0], yAts[1], yAts[2], j_6);
        }

        public static double Integrate_YPhi(
            double r0, double r1, double r2, // values.. ie strain or stress
            double yAt0, double yAt1, double yAt2,
            double j_6)
        {
            return Integrate(Phi0(r0, r1, r2), Phi1(r0, r1, r2), Phi2(r0, r1, r2), yAt0, yAt1, yAt2, j_6);
        }

        /// <summary>
        /// At0..At2 must be sampled at the same points as phi0..phi2 and in the same order; mixing
        /// the orders pairs values with the wrong coordinates.
        /// </summary>
        public static double Integrate(
            double phi0, double phi1, double phi2,
            double At0, double At1, double At2, // r0, r1, r2
            double j_6)
        {
            return j_6 * (
                At0 * phi0 +
                At1 * phi1 +
                At2 * phi2
            );
        }

        // Integrate p * x^2 * dA = (x0^2 * Phi0 + x1^2 * Phi1 + x2^2 * Phi2) * j / 6
        public static double Integrate_X2Phi(
            double r0, double r1, double r2, // values.. ie strain or stress
            IReadOnlyList<IPoint3D> element,
            double? j = null,
            double cx = 0)
        {
            var j_6 = (j ?? Jacobian(element)) / 6;

            var x0 = element[0].X - cx;
            var x1 = element[1].X - cx;
            var x2 = element[2].X - cx;
            var xAts = xAt(x0, x1, x2);

            // Squares the coordinate sampled at each point rather than sampling squared vertex
            // coordinates.
            return j_6 * (
                xAts[0] * xAts[0] * Phi0(r0, r1, r2) +
                xAts[1] * xAts[1] * Phi1(r0, r1, r2) +
                xAts[2] * xAts[2] * Phi2(r0, r1, r2)
            );
        }

        // Integrate p * y^2 * dA = (y0^2 * Phi0 + y1^2 * Phi1 + y2^2 * Phi2) * j / 6
        public static double Integrate_Y2Phi(
            double r0, double r1, double r2, // values.. ie strain or stress
            IReadOnlyList<IPoint3D> element,
            double? j = null,
            double cy = 0)
        {
            var j_6 = (j ?? Jacobian(element)) / 6;

            var y0 = element[0].Y - cy;
            var y1 = element[1].Y - cy;
            var y2 = element[2].Y - cy;
            var yAts = yAt(y0, y1, y2);

            return j_6 * (
                yAts[0] * yAts[0] * Phi0(r0, r1, r2) +
                yAts[1] * yAts[1] * Phi1(r0, r1, r2) +
                yAts[2] * yAts[2] * Phi2(r0, r1, r2)
            );
        }

        /// <summary>
        /// Cross product of edges 0-1 and 0-2: twice the signed area, positive when the vertices
        /// run counter-clockwise and negative when clockwise, which flips the sign of every
        /// integral that computes it here. Only X and Y are read.
        /// </summary>
        public static double Jacobian(IReadOnlyList<IPoint3D> element)
        {
            return
                (element[1].X - element[0].X) * (element[2].Y - element[0].Y) -
                (element[2].X - element[0].X) * (element[1].Y - element[0].Y);
        }

        /// <summary>
        /// Row i uses the same barycentric weights as Phi i: row 0 weights the vertices 1/6, 2/3,
        /// 1/6, row 1 2/3, 1/6, 1/6, and row 2 1/6, 1/6, 2/3; each row sums to one, so every sample
        /// point lies inside the triangle.
        /// </summary>
        public static double[] xAt(double x0, double x1, double x2)
        {
            return new[]
            {
                (1 - 2.0 / 3 - 1.0 / 6) * x0 + 2.0 / 3 * x1 + 1.0 / 6 * x2,
                (1 - 1.0 / 6 - 1.0 / 6) * x0 + 1.0 / 6 * x1 + 1.0 / 6 * x2,
                (1 - 1.0 / 6 - 2.0 / 3) * x0 + 1.0 / 6 * x1 + 2.0 / 3 * x2,
            };
        }

        public static double[] yAt(double y0, double y1, double y2)
        {
            return new[]
            {
                (1 - 2.0 / 3 - 1.0 / 6) * y0 + 2.0 / 3 * y1 + 1.0 / 6 * y2,
                (1 - 1.0 / 6 - 1.0 / 6) * y0 + 1.0 / 6 * y1 + 1.0 / 6 * y2,
                (1 - 1.0 / 6 - 2.0 / 3) * y0 + 1.0 / 6 * y1 + 2.0 / 3 * y2,
            };
        }

        /// <summary>
        /// Field value at the first sample point, 1/6 r0 + 2/3 r1 + 1/6 r2; the leading factor
        /// reduces to 1/6.
        /// </summary>
        public static double Phi0(double r0, double r1, double r2)
        {
            return (1 - 2.0 / 3 - 1.0 / 6) * r0 + 2.0 / 3 * r1 + 1.0 / 6 * r2;
        }
        public static double Phi1(double r0, double r1, double r2)
        {
            return (1 - 1.0 / 6 - 1.0 / 6) * r0 + 1.0 / 6 * r1 + 1.0 / 6 * r2;
        }
        public static double Phi2(double r0, double r1, double r2)
        {
            return (1 - 1.0 / 6 - 2.0 / 3) * r0 + 1.0 / 6 * r1 + 2.0 / 3 * r2;
        }

    }
}
