/*
 * Produces extra mesh points around each IRefine point that carries a MeshRefinement. Both Work
 * and Work2 yield the input point first and add nothing more when Refinement is null. Work walks
 * offset outlines from 0 up to Offset, and Work2 draws concentric polygons centred on the point.
 */
#nullable enable
using System.Collections.Generic;
using System.Linq;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;

namespace IXRARIX.Data.TwoD;

public static class Refine
{
    /// <summary>
    /// Offset outlines are generated for every point in the sequence, because Work yields each
    /// input point before its outline points.
    /// </summary>
    public static IEnumerable<IPoint3D> Work(IEnumerable<IRefine> points) => points.SelectMany(Work);

    // Two-point linear interpolation between the element lengths over the offset distance.
    internal static double LinearInterpolate(double x, MeshRefinement refinement)
        => IXRARIX.Core.Utility.DoubleUtility.LinearInterpolateY3(0, refinement.ElementLength1, refinement.Offset, refinement.ElementLength2, x);

    /// <summary>
    /// The step grows with distance. With the default 8, 0.25, 3, the first step is 0.25, and at
    /// offset 4 it is 0.25 + (3 − 0.25) × 4/8 = 1.625.
    /// </summary>
    internal static IEnumerable<IPoint3D> Work(IRefine pt)
    {
        yield return pt;
        if (pt.Refinement is {})
            for (double offset = 0; offset < pt.Refinement!.Offset; offset += LinearInterpolate(offset, pt.Refinement))
            {
                var poly = pt.OutlineWithOffset(offset);
                foreach (var side in poly.Sides)
                {
                    yield return side.StartPoint;
                    // The side is split into pieces of about the local element length. A side of
                    // length 1 with a length of 0.3 gives cnt 3; a side shorter than one element
                    // gives 0, and only its start point is yielded.
                    var cnt = (int)(side.Length / LinearInterpolate(offset, pt.Refinement!));
                    if (cnt > 0)
                        foreach (var segments in side.DivisionPoints(cnt, false))
                        {
                            yield return segments;
                        }
                }
            }
    }

    public static IEnumerable<IPoint3D> Work2(IEnumerable<IRefine> points) => points.SelectMany(Work2);

    private static double ConcentricInterpolation(double x, MeshRefinement refinement, ref (double rc, double ro) a)
        => x < a.rc ? refinement.ElementLength1 : IXRARIX.Core.Utility.DoubleUtility.LinearInterpolateY3(a.rc, refinement.ElementLength1, a.ro, refinement.ElementLength2, x);

    internal static IEnumerable<IPoint3D> Work2(IRefine pt)
    {
        yield return pt;
        if (pt.Refinement is {})
        {
            var poly = pt.OutlineWithOffset(0);
            (double rc, double ro) a ;
            // Distance to the farthest corner of the unoffset outline, which is the radius of the
            // circle that circumscribes the object.
            a.rc = System.Math.Sqrt(poly.CornerPoints.Max(x => x.DistanceSquaredTo(pt)));
            a.ro = a.rc + pt.Refinement!.Offset;
            var step = pt.Refinement!.ElementLength1;
            for (var r = step; r < a.ro; r += step)
            {
                // The count is roughly the circumference divided by the step, with at least 4. For
                // example, r = 1 and step 0.25 give 2π/0.25 ≈ 25.1, so 25 corners.
                var n = (int)System.Math.Max(4, 2 * System.Math.PI * r / step);
                foreach (var p in new Polygon3D(r, n, pt).CornerPoints)
                    yield return p;
                // Inside rc the step stays at ElementLength1. Between rc and ro it moves linearly
                // toward ElementLength2.
                step = ConcentricInterpolation(r, pt.Refinement!, ref a);
            }
        }
    }
}
