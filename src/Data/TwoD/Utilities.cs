using System;
using System.Collections.Generic;
using System.Linq;
using IXRARIX.Data.Management;
using IXRARIX.Core.Interfaces;

namespace IXRARIX.Data.TwoD;

public static class Utilities
{
    // A vertex is clean if it is not reachable any more by live areas after the plan changes.
    public static void CleanUpVerts(ITrackingChange change, IEnumerable<IArea> areas, IEnumerable<IVertex> verts)
    {
        // The areas that will exist once the change is applied are the current ones minus the
        // removed ones plus the added ones.
        var finalAreas = areas
            .Except(change.Removed.OfType<IArea>())
            .Concat(change.Added.OfType<IArea>())
            .Distinct()
            .ToList();
        // This is evaluated lazily, against the snapshot of areas taken above.
        var deadVerts = verts.Where(v => !finalAreas.Any(a => a.UsesVertex(v)));
        change.RemoveRange(deadVerts.Cast<BaseData>());
    }

    // Returns true if boundary punches punchingPerimeter.  Conceptually this is a 2D concept, but we do not police the
    // planarity of the input.
    public static bool Punches(IPolygon3D boundary, IPolygon3D punchingPerimeter)
    {
        if (boundary        is null) return false;
        if (punchingPerimeter is null) return false;
        // A single side does not count; at least two sides of the simplified perimeter must lie
        // at least partly inside the boundary.
        return punchingPerimeter.Simplify().Sides.Count(side => boundary.Intersect(side).Any()) > 1;
    }
}
