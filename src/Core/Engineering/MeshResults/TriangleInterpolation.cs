/*
 * Interpolates a field over a flat triangle in the XY plane from its three vertex values using
 * area-ratio weights, and tests whether a point lies inside. Each weight is the area of the
 * sub-triangle made by the point and one edge, divided by the whole area; TryInterpolate returns
 * null for points that fail the containment test, while Interpolate applies the weights wherever
 * the point is.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;
using static IXRARIX.Core.Utility.Debugging;

namespace IXRARIX.Core.Engineering.MeshResults
{
    public class TriangleInterpolation
    {
        public static double? TryInterpolate(IPoint3D pt, IReadOnlyList<IPoint3D> triangle, IReadOnlyList<double> result)
        {
            var (na, nb, nc) = Weights(pt, triangle);
            if (!IsContained(na, nb, nc))
            {
                return null;
            }

            return Interpolate(na, nb, nc, result);
        }

        public static double Interpolate(IPoint3D pt, IReadOnlyList<IPoint3D> triangle, IReadOnlyList<double> result)
        {
            var (na, nb, nc) = Weights(pt, triangle);
            return Interpolate(na, nb, nc, result);
        }

        private static double Interpolate(double na, double nb, double nc, IReadOnlyList<double> result)
        {
            // result[i] must belong to triangle[i]; weights 0.5, 0.25, 0.25 with values 4, 8, 0
            // give 4.
            return na * result[0] + nb * result[1] + nc * result[2];
        }

        private static (double Area, double nbArea, double ncArea) Weights(IPoint3D pt, IReadOnlyList<IPoint3D> triangle)
        {
            var na = NA(pt, triangle);
            var nb = NB(pt, triangle);
            var nc = NC(pt, triangle);
            return (na, nb, nc);
        }

        public static double Area(IReadOnlyList<IPoint3D> triangle)
        {
            var (a, b, c) = Points(triangle);

            return 0.5 * Math.Abs(
                (b.X - a.X) * (c.Y - a.Y) -
                (c.X - a.X) * (b.Y - a.Y)
            );
        }

        public static bool IsContained(IPoint3D pt, IReadOnlyList<IPoint3D> triangle)
        {
            var (na, nb, nc) = Weights(pt, triangle);
            return IsContained(na, nb, nc);
        }

        private static bool IsContained(double na, double nb, double nc)
        {
            // Area is absolute, so the raw ratios are never negative; for a point outside, the raw
            // sub-areas add up to more than the whole, so the sum check against 1 is what rejects
            // it.
            return IsContained(na) && IsContained(nb) && IsContained(nc) &&
                   DoubleUtility.Equals((na + nb + nc), 1.0);
        }

        internal static bool IsContained(double x) => 0 <= x && x <= 1;

        /// <summary>
        /// NA pairs edge 1-2 with vertex 0, NB pairs edge 2-0 with vertex 1, and NC pairs edge 0-1
        /// with vertex 2; for triangle (0,0),(1,0),(0,1) and point (0.25,0.25) the ratios are 0.5,
        /// 0.25, 0.25.
        /// </summary>
        private static double NA(IPoint3D pt, IReadOnlyList<IPoint3D> t) => N(1, 2, pt, t);
        private static double NB(IPoint3D pt, IReadOnlyList<IPoint3D> t) => N(2, 0, pt, t);
        private static double NC(IPoint3D pt, IReadOnlyList<IPoint3D> t) => N(0, 1, pt, t);

        private static double N(int a, int b, IPoint3D pt, IReadOnlyList<IPoint3D> t)
        {
            return DoubleUtility.CorrectForRange2(Area(new[] { t[a], t[b], pt }) / Area(t), 0, 1, 1e-15);
        }

        private static (IPoint3D p0, IPoint3D p1, IPoint3D p2) Points(IReadOnlyList<IPoint3D> triangle)
        {
            AssertObject(triangle, "triangle sent to TriangleInterpolation");
            AssertCondition(triangle.Count == 3, "bad triangle in TriangleInterpolation");
            // Every vertex must lie in the XY plane because Area and the weights read only X and
            // Y.
            AssertCondition(triangle.All(pt => pt.Z.IsZero()), "z not equal zero in Triangle");

            return (triangle[0], triangle[1], triangle[2]);
        }
    }
}
