using System.Collections.Generic;
using System.Linq;
using IXRARIX.Core.Interfaces;

namespace IXRARIX.ConcreteBending.Data
{
    /// <summary>
    /// Points of a collection by location, within a tolerance.
    /// </summary>
    public static class LocationExtensions
    {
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
    }
}
