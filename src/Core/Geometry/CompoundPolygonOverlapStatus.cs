/*
 * Outcomes of comparing a polygon with an existing one, from no overlap to partial overlap.
 */
using IXRARIX.Core.Interfaces;

namespace IXRARIX.Core.Geometry
{
    public enum CompoundPolygonOverlapStatus
    {
        NoOverlap,
        EntirelyInsideExistingPolygon,
        InsideExistingButTouchingSide,
        ContainsExistingPolygon,
        OverlapsExistingPolygon
    }
}
