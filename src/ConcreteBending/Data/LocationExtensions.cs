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
        /// The members that the member meshing found meeting something at the point.
        /// </summary>
        public static IEnumerable<Member> MembersAt(this MemberMeshResult result, IPoint3D pt, IEnumerable<Member> members, double tolerance)
        {
            var ids = new HashSet<int>(result.Items.Where(i => i.Location.IsClose(pt, tolerance)).Select(i => i.MemberID));
            return members.Where(m => ids.Contains(m.ID));
        }
    }
}
