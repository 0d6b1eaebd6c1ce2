/*
 * Integrates a field given at the four corners of a quadrilateral over its area with 2×2 Gauss
 * quadrature. Each public method builds an integrand from the interpolated field, optionally times
 * the interpolated X or Y coordinate, and the private Integrate sums it at four points scaled by
 * the Jacobian determinant J. J is built from the shape-function derivatives dN_dxi and dN_deta,
 * so corner order must match theirs.
 */
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;
using System;
using System.Collections.Generic;
using System.Linq;

namespace IXRARIX.Core.Engineering.MeshResults
{ 
    public class QuadIntegration
    {
        public static double Integrate(IReadOnlyList<double> result, IReadOnlyList<IPoint3D> element) => Integrate((xi, eta) => F(xi, eta, result), element);
        /// <summary>
        /// Weights the field by interpolated x, giving its first moment about the y axis;
        /// IntegrateY does the same with y.
        /// </summary>
        public static double IntegrateX(IReadOnlyList<double> result, IReadOnlyList<IPoint3D> element)
        {
            var x = element.Select(p => p.X).ToList();
            return Integrate((xi, eta) => F(xi, eta, x) * F(xi, eta, result), element);
        }
        public static double IntegrateY(IReadOnlyList<double> result, IReadOnlyList<IPoint3D> element)
        {
            var y = element.Select(p => p.Y).ToList();
            return Integrate((xi, eta) => F(xi, eta, y) * F(xi, eta, result), element);
        }

        private static double Integrate(Func<double, double, double> phi, IReadOnlyList<IPoint3D> element)
        {
            var quadInts = new[]
                {
                    new { Pt = 0.5773502692, Wt = 1d },
                    new { Pt = -0.5773502692, Wt = 1d }
                };

            // Pairing the two points with themselves gives four (xi, eta) samples; every weight is
            // 1, so the sum is just phi times J over them.
            return MoreLinq.CartesianProduct(new[] { quadInts, quadInts })
                .Select(pair => new
                {
                    xi = pair.ElementAt(0),
                    eta = pair.ElementAt(1)
                })
                .Sum(pt => pt.xi.Wt * pt.eta.Wt * phi(pt.xi.Pt, pt.eta.Pt) * J(element, pt.xi.Pt, pt.eta.Pt));
        }

        // Interpolation for Rectangular Gauss Quadrature
        private static double F(double xi, double eta, IReadOnlyList<double> result) => QuadInterpolation.F(xi, eta, result);

        /// <summary>
        /// Uses only X and Y, so Z is ignored. For the unit square (0,0),(1,0),(1,1),(0,1) both
        /// diagonal derivatives are 0.5 and the cross terms 0, so J is 0.25 and four samples sum to
        /// area 1. Reversing the corner order flips the sign.
        /// </summary>
        private static double J(IReadOnlyList<IPoint3D> element, double xi, double eta)
        {
            double Derivative(Func<int, Func<double, double, double>> N_prime, Cartesian c) =>
                Enumerable.Range(0, 4).Sum(i => N_prime(i)(xi, eta) * element[i].XYZ(c));

            var dx_dxi = Derivative(dN_dxi, Cartesian.X);
            var dy_dxi = Derivative(dN_dxi, Cartesian.Y);
            var dx_deta = Derivative(dN_deta, Cartesian.X);
            var dy_deta = Derivative(dN_deta, Cartesian.Y);

            return dx_dxi * dy_deta - dx_deta * dy_dxi;
        }

        /// <summary>
        /// Corner i sits at (-1,-1), (1,-1), (1,1), (-1,1) for i = 0 to 3 in the reference square;
        /// any other index throws.
        /// </summary>
        internal static Func<double, double, double> dN_dxi(int i)
        {
            switch (i)
            {
                case 0: return (x, e) => -0.25 * (1 - e);
                case 1: return (x, e) => 0.25 * (1 - e);
                case 2: return (x, e) => 0.25 * (1 + e);
                case 3: return (x, e) => -0.25 * (1 + e);
                default: throw new IndexOutOfRangeException();
            }
        }

        internal static Func<double, double, double> dN_deta(int i)
        {
            switch (i)
            {
                case 0: return (x, e) => -0.25 * (1 - x);
                case 1: return (x, e) => -0.25 * (1 + x);
                case 2: return (x, e) => 0.25 * (1 + x);
                case 3: return (x, e) => 0.25 * (1 - x);
                default: throw new IndexOutOfRangeException();
            }
        }
    }
}
