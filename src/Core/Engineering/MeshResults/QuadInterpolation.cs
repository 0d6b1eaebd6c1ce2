/*
 * Estimates a scalar field at a point inside a four-node quadrilateral from its corner values,
 * where result[i] belongs to quad[i]. Interpolate tries three estimators in turn: inverse mapping
 * to natural coordinates, a bilinear fit in the point's X and Y, then inverse-distance weighting.
 * It keeps the first value that falls within the corner values' range widened by
 * DoubleUtility.Tolerance. If none does, it returns the integral from QuadIntegration divided by
 * Area. Split cuts the quad along one diagonal into two triangles, and both Area and IsContained
 * are built on that split.
 */
using System;
using System.Collections.Generic;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;
using System.Linq;

namespace IXRARIX.Core.Engineering.MeshResults;

public class QuadInterpolation
{
    /// <summary>
    /// Returns null when the point lies in neither triangle from Split, so the estimators run only
    /// for points that pass the containment test.
    /// </summary>
    public static double? TryInterpolate(
        IPoint3D pt,
        IReadOnlyList<IPoint3D> quad,
        IReadOnlyList<double> result)
    {
        return IsContained(pt, quad) ? Interpolate(pt, quad, result) : default(double?);
    }

    public static double Interpolate(
        IPoint3D pt,
        IReadOnlyList<IPoint3D> quad,
        IReadOnlyList<double> result)
    {
        // Acceptance band: with corner values 2, 5, 3, 4 a candidate must lie in [2 − Tolerance, 5
        // + Tolerance]. The widening lets a value equal to a corner value pass despite roundoff.
        // NaN and infinite candidates fail one of the comparisons, so a degenerate mapping falls
        // through to the next estimator.
        var max = result.Max() + DoubleUtility.Tolerance;
        var min = result.Min() - DoubleUtility.Tolerance;

        // Order sets preference: a later estimator's value is used only when every earlier one is
        // out of band.
        var interpolate = new Func<IPoint3D, IReadOnlyList<IPoint3D>, IReadOnlyList<double>, double>[]
        {
            NaturalCoordinates,
            DirectBilinear,
            WeightedDistance
        }
            .Select(func => func(pt, quad, result))
            .FirstOrNull(phi => min <= phi && phi <= max);

        // With no candidate in band, the element's mean value replaces a pointwise estimate.
        return interpolate ?? Average(quad, result);
    }

    public static double Area(IReadOnlyList<IPoint3D> quad) =>
        Split(quad) is var (T1, T2) ? TriangleInterpolation.Area(T1) + TriangleInterpolation.Area(T2) : 0;

    /// <summary>
    /// Each triangle is tested separately, so a point on the shared diagonal is accepted if either
    /// triangle test takes it.
    /// </summary>
    public static bool IsContained(IPoint3D pt, IReadOnlyList<IPoint3D> quad) =>
        Split(quad) is var (T1, T2) &&
        (TriangleInterpolation.IsContained(pt, T1) || TriangleInterpolation.IsContained(pt, T2));

    /// <summary>
    /// Both diagonal cuts are tried: A–C gives triangles ACB and ADC, and B–D gives BAD and BDC.
    /// The cut with the smaller summed area is returned. On an exactly equal sum the A–C cut is
    /// kept.
    /// </summary>
    public static (IPoint3D[] T1, IPoint3D[] T2) Split(IReadOnlyList<IPoint3D> quad)
    {
        var (A, B, C, D) = Points(quad);

        var S11 = new[] { A, C, B };
        var S12 = new[] { A, D, C };
        var area1 = TriangleInterpolation.Area(S11) + TriangleInterpolation.Area(S12);

        var S21 = new[] { B, A, D };
        var S22 = new[] { B, D, C };
        var area2 = TriangleInterpolation.Area(S21) + TriangleInterpolation.Area(S22);

        return area2 < area1 ? (S21, S22) : (S11, S12);
    }

    /// <summary>
    /// When to_xy yields NaN coordinates, F returns NaN and Interpolate rejects it in favour of the
    /// next estimator.
    /// </summary>
    public static double NaturalCoordinates(IPoint3D pt, IReadOnlyList<IPoint3D> quad, IReadOnlyList<double> result)
    {
        var (xi, eta) = to_xy(pt, quad);

        return F(xi, eta, result);
    }

    /// <summary>
    /// Standard four-node shape functions with result[0..3] at (−1,−1), (1,−1), (1,1), (−1,1). They
    /// sum to 1. At xi = eta = 0 each weight is 0.25, giving the plain average. At xi = 1, eta = −1
    /// only n2 is 1, giving result[1].
    /// </summary>
    public static double F(double xi, double eta, IReadOnlyList<double> result)
    {
        var n1 = 0.25 * (1 - xi) * (1 - eta);
        var n2 = 0.25 * (1 + xi) * (1 - eta);
        var n3 = 0.25 * (1 + xi) * (1 + eta);
        var n4 = 0.25 * (1 - xi) * (1 + eta);

        return Interpolate(n1, n2, n3, n4, result);
    }

    /// <summary>
    /// Each weight below is a combination of 1, y, x and xy divided by den, so the estimate is
    /// bilinear in the point's X and Y. Z coordinates are never read.
    /// </summary>
    public static double DirectBilinear(IPoint3D pt, IReadOnlyList<IPoint3D> quad, IReadOnlyList<double> result)
    {
        var x = pt.X;
        var y = pt.Y;

        var (A, B, C, D) = Points(quad);

        var x0 = A.X;
        var y0 = A.Y;
        var x1 = B.X;
        var y1 = B.Y;
        var x2 = C.X;
        var y2 = C.Y;
        var x3 = D.X;
        var y3 = D.Y;

        // den depends only on the corners. If it is zero, the divisions yield infinite or NaN
        // weights, and the non-finite result fails the band check in Interpolate.
        var den =
            x0 * x1 * y0 * y2 - x0 * x2 * y0 * y1 - x0 * x1 * y0 * y3 - x0 * x1 * y1 * y2 + x0 * x3 * y0 * y1 +
            x1 * x2 * y0 * y1 + x0 * x1 * y1 * y3 + x0 * x2 * y0 * y3 + x0 * x2 * y1 * y2 - x0 * x3 * y0 * y2 -
            x1 * x2 * y0 * y2 - x1 * x3 * y0 * y1 - x0 * x2 * y2 * y3 - x0 * x3 * y1 * y3 - x1 * x2 * y1 * y3 +
            x1 * x3 * y0 * y3 + x1 * x3 * y1 * y2 + x2 * x3 * y0 * y2 + x0 * x3 * y2 * y3 + x1 * x2 * y2 * y3 -
            x2 * x3 * y0 * y3 - x2 * x3 * y1 * y2 - x1 * x3 * y2 * y3 + x2 * x3 * y1 * y3;

        // na, nb, nc and nd weight result[0] through result[3] in corner order A, B, C, D.
        var na =
            -(x1 * x2 * y1 * y3 - x1 * x3 * y1 * y2 - x1 * x2 * y2 * y3 + x2 * x3 * y1 * y2 + x1 * x3 * y2 * y3 - x2 * x3 * y1 * y3) / den
            + y * (x1 * x2 * y1 - x1 * x2 * y2 - x1 * x3 * y1 + x1 * x3 * y3 + x2 * x3 * y2 - x2 * x3 * y3) / den
            - x * (x1 * y1 * y2 - x1 * y1 * y3 - x2 * y1 * y2 + x2 * y2 * y3 + x3 * y1 * y3 - x3 * y2 * y3) / den
            + x * y * (x1 * y2 - x2 * y1 - x1 * y3 + x3 * y1 + x2 * y3 - x3 * y2) / den;

        var nb =
            (x0 * x2 * y0 * y3 - x0 * x3 * y0 * y2 - x0 * x2 * y2 * y3 + x2 * x3 * y0 * y2 + x0 * x3 * y2 * y3 - x2 * x3 * y0 * y3) / den
            - y * (x0 * x2 * y0 - x0 * x3 * y0 - x0 * x2 * y2 + x0 * x3 * y3 + x2 * x3 * y2 - x2 * x3 * y3) / den
            + x * (x0 * y0 * y2 - x0 * y0 * y3 - x2 * y0 * y2 + x3 * y0 * y3 + x2 * y2 * y3 - x3 * y2 * y3) / den
            - x * y * (x0 * y2 - x2 * y0 - x0 * y3 + x3 * y0 + x2 * y3 - x3 * y2) / den;

        var nc =
            -(x0 * x1 * y0 * y3 - x0 * x3 * y0 * y1 - x0 * x1 * y1 * y3 + x1 * x3 * y0 * y1 + x0 * x3 * y1 * y3 - x1 * x3 * y0 * y3) / den
            + y * (x0 * x1 * y0 - x0 * x1 * y1 - x0 * x3 * y0 + x1 * x3 * y1 + x0 * x3 * y3 - x1 * x3 * y3) / den
            - x * (x0 * y0 * y1 - x1 * y0 * y1 - x0 * y0 * y3 + x1 * y1 * y3 + x3 * y0 * y3 - x3 * y1 * y3) / den
            + x * y * (x0 * y1 - x1 * y0 - x0 * y3 + x3 * y0 + x1 * y3 - x3 * y1) / den;

        var nd =
            (x0 * x1 * y0 * y2 - x0 * x2 * y0 * y1 - x0 * x1 * y1 * y2 + x1 * x2 * y0 * y1 + x0 * x2 * y1 * y2 - x1 * x2 * y0 * y2) / den
            - y * (x0 * x1 * y0 - x0 * x1 * y1 - x0 * x2 * y0 + x0 * x2 * y2 + x1 * x2 * y1 - x1 * x2 * y2) / den
            + x * (x0 * y0 * y1 - x0 * y0 * y2 - x1 * y0 * y1 + x1 * y1 * y2 + x2 * y0 * y2 - x2 * y1 * y2) / den
            - x * y * (x0 * y1 - x1 * y0 - x0 * y2 + x2 * y0 + x1 * y2 - x2 * y1) / den;

        return Interpolate(na, nb, nc, nd, result);
    }

    /// <summary>
    /// Inverse-distance weights: distances 1, 2, 2, 2 give reciprocals 1, 0.5, 0.5, 0.5, which sum
    /// to 2.5 and yield weights 0.4, 0.2, 0.2, 0.2.
    /// </summary>
    public static double WeightedDistance(IPoint3D pt, IReadOnlyList<IPoint3D> quad, IReadOnlyList<double> result)
    {
        var d = new double[4];

        for (int i = 0; i < 4; ++i)
        {
            var v = pt.DistanceTo(quad[i]);

            // A zero distance would make 1/v infinite, so a point on a corner returns that
            // corner's value directly, checking corners in index order.
            if (DoubleUtility.IsZero(v))
            {
                return result[i]; // point is on pt quad[i], result is good
            }

            d[i] = 1 / v;
        }

        var D = d.Sum();
        var w0 = d[0] / D;
        var w1 = d[1] / D;
        var w2 = d[2] / D;
        var w3 = d[3] / D;

        return Interpolate(w0, w1, w2, w3, result);
    }

    /// <summary>
    /// Mean value over the element: the integrated corner field divided by the two-triangle area.
    /// </summary>
    public static double Average(IReadOnlyList<IPoint3D> quad, IReadOnlyList<double> result)
    {
        return QuadIntegration.Integrate(result, quad) / Area(quad);
    }

    /// <summary>
    /// No normalisation happens here. F and WeightedDistance already produce weights that sum to 1.
    /// </summary>
    static double Interpolate(double na, double nb, double nc, double nd, IReadOnlyList<double> result)
    {
        return na * result[0] + nb * result[1] + nc * result[2] + nd * result[3];
    }

    /// <summary>
    /// Asserts four corners; this order is the order every estimator assumes for result.
    /// </summary>
    static (IPoint3D A, IPoint3D B, IPoint3D C, IPoint3D D) Points(IReadOnlyList<IPoint3D> q)
    {
        Debugging.AssertCondition(q.Count == 4, "bad quad in QuadInterpolation");
        return (q[0], q[1], q[2], q[3]);
    }

    /// <summary>
    /// Solves in closed form for the natural coordinates of pt from the corners' X and Y. The two
    /// candidate pairs differ only in the sign taken for root.
    /// </summary>
    static (double X, double Y) to_xy(IPoint3D pt, IReadOnlyList<IPoint3D> quad)
    {
        var x = pt.X;
        var y = pt.Y;

        var (A, B, C, D) = Points(quad);

        double x0 = A.X;
        double y0 = A.Y;

        double x1 = B.X;
        double y1 = B.Y;

        double x2 = C.X;
        double y2 = C.Y;

        double x3 = D.X;
        double y3 = D.Y;

        // A negative discriminant makes Math.Sqrt return NaN, so every candidate becomes NaN and
        // the NaN branch below is reached.
        var root = Math.Sqrt(
            x * x * (y0 * y0) + x0 * x0 * (y * y) + x * x * (y1 * y1) + x1 * x1 * (y * y) +
            x * x * (y2 * y2) + x2 * x2 * (y * y) + x * x * (y3 * y3) + x0 * x0 * (y2 * y2) +
            x2 * x2 * (y0 * y0) + x3 * x3 * (y * y) + x1 * x1 * (y3 * y3) + x3 * x3 * (y1 * y1) -
            x0 * x1 * (y * y) * 2 - x * x0 * (y2 * y2) * 2 - x * x2 * (y0 * y0) * 2 + x0 * x2 * (y * y) * 2 -
            x0 * x3 * (y * y) * 2 - x1 * x2 * (y * y) * 2 - x * x1 * (y3 * y3) * 2 - x * x3 * (y1 * y1) * 2 +
            x1 * x3 * (y * y) * 2 - x2 * x3 * (y * y) * 2 - x * x * y0 * y1 * 2 + x * x * y0 * y2 * 2 -
            x0 * x0 * y * y2 * 2 - x2 * x2 * y * y0 * 2 - x * x * y0 * y3 * 2 - x * x * y1 * y2 * 2 +
            x * x * y1 * y3 * 2 - x1 * x1 * y * y3 * 2 - x3 * x3 * y * y1 * 2 - x * x * y2 * y3 * 2 -
            x * x0 * y * y0 * 2 + x * x0 * y * y1 * 2 + x * x1 * y * y0 * 2 - x * x0 * y * y2 * 2 -
            x * x1 * y * y1 * 2 - x * x2 * y * y0 * 2 + x * x0 * y * y3 * 2 + x * x0 * y0 * y2 * 2 +
            x * x1 * y * y2 * 2 + x * x2 * y * y1 * 2 + x * x3 * y * y0 * 2 + x0 * x2 * y * y0 * 2 +
            x * x0 * y1 * y2 * 2 - x * x1 * y * y3 * 2 - x * x1 * y0 * y2 * 4 - x * x2 * y * y2 * 2 +
            x * x2 * y0 * y1 * 2 - x * x3 * y * y1 * 2 + x0 * x1 * y * y2 * 2 - x0 * x2 * y * y1 * 4 +
            x1 * x2 * y * y0 * 2 - x * x0 * y1 * y3 * 4 + x * x1 * y0 * y3 * 2 + x * x2 * y * y3 * 2 +
            x * x2 * y0 * y2 * 2 + x * x3 * y * y2 * 2 + x * x3 * y0 * y1 * 2 + x0 * x1 * y * y3 * 2 +
            x0 * x2 * y * y2 * 2 + x0 * x3 * y * y1 * 2 - x1 * x3 * y * y0 * 4 + x * x0 * y2 * y3 * 2 +
            x * x1 * y1 * y3 * 2 + x * x2 * y0 * y3 * 2 - x * x3 * y * y3 * 2 - x * x3 * y0 * y2 * 4 -
            x0 * x2 * y * y3 * 4 - x0 * x2 * y0 * y2 * 2 + x0 * x3 * y * y2 * 2 + x1 * x3 * y * y1 * 2 +
            x2 * x3 * y * y0 * 2 + x * x1 * y2 * y3 * 2 - x * x2 * y1 * y3 * 4 + x * x3 * y1 * y2 * 2 +
            x1 * x2 * y * y3 * 2 - x1 * x3 * y * y2 * 4 + x2 * x3 * y * y1 * 2 + x * x3 * y1 * y3 * 2 -
            x0 * x1 * y2 * y3 * 2 + x0 * x2 * y1 * y3 * 4 - x0 * x3 * y1 * y2 * 2 - x1 * x2 * y0 * y3 * 2 +
            x1 * x3 * y * y3 * 2 + x1 * x3 * y0 * y2 * 4 - x2 * x3 * y0 * y1 * 2 - x1 * x3 * y1 * y3 * 2);

        var lin = x * y0 - x0 * y - x * y1 + x1 * y + x * y2 + x0 * y1 - x1 * y0 - x2 * y - x * y3 + x3 * y +
                  x2 * y3 - x3 * y2;

        var num = x * y0 * 2 - x0 * y * 2 - x * y1 * 2 + x1 * y * 2 + x * y2 * 2 + x0 * y1 - x1 * y0 - x2 * y * 2 -
                  x * y3 * 2 + x3 * y * 2 + x0 * y3 - x1 * y2 + x2 * y1 - x3 * y0 + x2 * y3 - x3 * y2;

        // den and den2 depend only on the corners. A zero value gives infinite or NaN candidates,
        // which xy_is_OK rejects.
        var den = x0 * y2 - x2 * y0 - x0 * y3 - x1 * y2 + x2 * y1 + x3 * y0 + x1 * y3 - x3 * y1;

        var den2 = x0 * y1 - x1 * y0 - x0 * y2 + x2 * y0 + x1 * y3 - x3 * y1 - x2 * y3 + x3 * y2;

        var xx1 = -num / den + (lin + root) / den;
        var xx2 = -num / den - (-lin + root) / den;
        var yy1 = (lin + root) / den2;
        var yy2 = -(-lin + root) / den2;

        // Exactly one candidate pair must lie in the square [−1,1]². If both do, as when root is 0
        // and the pairs coincide, or if neither does, the result is (NaN, NaN).
        if (xy_is_OK(xx1, yy1) && !xy_is_OK(xx2, yy2))
        {
            return (xx1, yy1);
        }
        else if (!xy_is_OK(xx1, yy1) && xy_is_OK(xx2, yy2))
        {
            return (xx2, yy2);
        }
        else
        {
            return (double.NaN, double.NaN);
        }
    }

    internal static bool xy_is_OK(double a, double b)
    {
        return xy_is_OK(a) && xy_is_OK(b);
    }

    /// <summary>
    /// Closed interval with no tolerance: a computed 1.0000000001 for a point on an edge fails,
    /// which sends that point to the next estimator.
    /// </summary>
    internal static bool xy_is_OK(double xx)
    {
        return -1 <= xx && xx <= 1;
    }
}
