/*
 * Mutable record for one point: a ratio, the point, its hit status and a hole index.
 */
namespace IXRARIX.Core.Geometry
{
    public struct PointInformation
    {
        public double ratio;
        public Point3D point;
        public ETAdvancedAreaHit status;
        public int holeIndex;
    }
}
