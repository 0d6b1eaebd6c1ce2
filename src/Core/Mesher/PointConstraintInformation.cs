/*
 * Pairs a mesh area with where a point hit that area.
 */
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Geometry;

namespace IXRARIX.Core.Mesher
{
    public struct PointConstraintInformation
    {
        public MeshArea pArea;
        public ETAdvancedAreaHit hit;
    }
}
