/*
 * Where a point lies against an area: off its plane, outside it, at a corner, inside it or on its
 * boundary. Each case except the first two is split by boundary, hole or corridor.
 */
namespace IXRARIX.Core.Geometry
{
    public enum ETAdvancedAreaHit
    {
        NOT_ON_PLANE,
        OUTSIDE_AREA,
        BOUNDARY_CORNER_HIT,
        HOLE_CORNER_HIT,
        CORRIDOR_CORNER_HIT,
        INSIDE_BOUNDARY_HIT,
        INSIDE_HOLE_HIT,
        INSIDE_CORRIDOR_HIT,
        ON_BOUNDARY_HIT,
        ON_HOLE_BOUNDARY_HIT,
        ON_CORRIDOR_BOUNDARY_HIT,
    }
}
