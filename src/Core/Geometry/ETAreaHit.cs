/*
 * Coarse hit result: no hit, or a hit on the area, a hole or a corridor.
 */
namespace IXRARIX.Core.Geometry
{
    public enum ETAreaHit { NO_HIT, AREA_HIT, HOLE_HIT, CORRIDOR_HIT }
}
