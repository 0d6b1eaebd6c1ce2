using System.Collections.Generic;
using System.Linq;
using IXRARIX.ConcreteBending.Data.Structure;
using IXRARIX.Core.Engineering.MemberMesh;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;

namespace IXRARIX.ConcreteBending.Data
{
    /// <summary>
    /// Finding points of a collection by location, within a tolerance.
    /// </summary>
    public static class LocationExtensions
    {
        /// <summary>
        /// The first item within the tolerance of the point, or null when there is none.
        /// </summary>
        public static T FirstAt<T>(this IEnumerable<T> items, IPoint3D pt, double tolerance) where T : class, IPoint3D
        {
            return items.FirstOrDefault(item => item.IsClose(pt, tolerance));
        }

        /// <summary>
        /// True when a point of the list lies at the point, within the default tolerance.
        /// </summary>
        public static bool AnyAt(this IEnumerable<IPoint3D> points, IPoint3D pt)
        {
            return points.Any(p => p.IsClose(pt, DoubleUtility.Tolerance));
        }

        /// <summary>
        /// The points without repeats: a point within the tolerance of an earlier one is left out.
        /// </summary>
        public static IEnumerable<T> DistinctByLocation<T>(this IEnumerable<T> points, double tolerance) where T : IPoint3D
        {
            var kept = new List<T>();
            foreach (var p in points)
            {
                if (!kept.Any(k => k.IsClose(p, tolerance)))
                {
                    kept.Add(p);
                    yield return p;
                }
            }
        }

        /// <summary>
        /// The length of the line segment that lies inside the polygon or on its sides.
        /// </summary>
        public static double LengthInside(this IPolygon3D polygon, ILine3D line)
        {
            var stations = new List<IPoint3D> { line.StartPoint };
            stations.AddRange(polygon.Intersect(line));
            stations.Add(line.EndPoint);
            var ordered = stations.OrderBy(p => p.DistanceSquaredTo(line.StartPoint)).ToList();
            double length = 0;
            for (int i = 1; i < ordered.Count; i++)
            {
                var a = ordered[i - 1];
                var b = ordered[i];
                var mid = new Point3D((a.X + b.X) / 2, (a.Y + b.Y) / 2, (a.Z + b.Z) / 2);
                if (polygon.IsPointContained(mid, true))
                    length += System.Math.Sqrt(a.DistanceSquaredTo(b));
            }
            return length;
        }

        /// <summary>
        /// The members that the member meshing found meeting something at the point.
        /// </summary>
        public static IEnumerable<Member> MembersAt(this MemberMeshResult result, IPoint3D pt, IEnumerable<Member> members, double tolerance)
        {
            var ids = new HashSet<int>(result.Items.Where(i => i.Location.IsClose(pt, tolerance)).Select(i => i.MemberID));
            return members.Where(m => ids.Contains(m.ID));
        }
    }
}
