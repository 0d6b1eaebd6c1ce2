/*
 * Full polygon contract built on IPoly's corners. It covers shape measures (area, perimeter, side
 * lengths, extents in X, Y and Z, centroid), placement (plane, normal, corner ordering) and
 * per-index access to corners and sides. It also has queries that test points, polygons and lines
 * against the polygon. Most point tests take a nullable tolerance override beside the
 * CloseTolerance property.
 */
using System.Collections.Generic;
using IXRARIX.Core.Geometry;

namespace IXRARIX.Core.Interfaces
{
    public interface IPolygon3D : IPoly
    {
        bool IsWellDefined { get; }
        bool HasClockwiseOrdering { get; }
        int CornerCount { get; }
        int SideCount { get; }
        double Area { get; }
        double Perimeter { get; }
        double MaximumLengthX { get; }
        double MaximumLengthY { get; }
        double MaximumLengthZ { get; }
        Plane3D Plane { get; }
        double ShortestSide { get; }
        double LongestSide { get; }
        IPoint3D Centroid { get; }
        IVector3D Normal { get; }
        double CloseTolerance { get; }

        IPoint3D Corner(int index);
        ILine3D Side(int index);
        IEnumerable<ILine3D> Sides { get; }

        bool IsPointOnBoundary(IPoint3D point, double? toleranceOverride = null);
        bool IsPointContained(IPoint3D pt, bool includeSides, double? toleranceOverride = null);
        /// <summary>
        /// This overload also reports whether a side or a corner was hit and at which index. It
        /// takes a required tolerance instead of an optional override.
        /// </summary>
        bool IsPointContained(IPoint3D point, bool includeSides, out bool wasSideHit, out bool wasCornerHit, out int hitIndex, double lineHitTolerance);
        bool IsPolygonContained(IPolygon3D polygon, bool includeSides);
        /// <summary>
        /// Unlike InfiniteIntersection, this method also takes an includeCorners flag.
        /// </summary>
        Point3D SegmentIntersection(ILine3D line, bool includeSides, bool includeCorners);
        Point3D InfiniteIntersection(ILine3D line, bool includeSides);
        /// <summary>
        /// Returns crossings as plain doubles rather than points.
        /// </summary>
        List<double> GetAllBoundaryCrossings(ILine3D line, bool includeSides);
        bool IsSameLocation(IPolygon3D polygon);
        bool Overlaps(IPolygon3D polygon);
        IPoint3D OutwardRayCrossing(IPoint3D insidePoint, double angleWFromXCCWPositive);
        double S(IPoint3D pointOnBoundary);
        IPolygon3D Clone();
    }
}
