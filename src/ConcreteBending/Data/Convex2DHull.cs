using System.Collections.Generic;
using System.Linq;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Interfaces;

namespace IXRARIX.ConcreteBending.Data
{
    /// <summary>
    /// The convex hull of points in the XY plane (monotone chain). The hull is null when the
    /// points span no area, that is when they are all coincident or collinear.
    /// </summary>
    public class Convex2DHull
    {
        private readonly double mTolerance;
        private readonly List<(double X, double Y)> mPoints = new List<(double X, double Y)>();

        /// <param name="tolerance">twice the largest hull area that still counts as no area</param>
        public Convex2DHull(double tolerance)
        {
            mTolerance = tolerance;
        }

        public void AddPoint(double x, double y)
        {
            mPoints.Add((x, y));
        }

        /// <summary>
        /// The hull corners counterclockwise, empty when the points span no area.
        /// </summary>
        public IReadOnlyList<Point3D> HPtArray
        {
            get
            {
                var pts = mPoints.Distinct().OrderBy(p => p.X).ThenBy(p => p.Y).ToList();
                if (pts.Count < 3)
                    return new List<Point3D>();

                var hull = new List<(double X, double Y)>();
                // Lower hull, then upper hull; each drops the points that make no left turn.
                foreach (var pass in new[] { pts, Enumerable.Reverse(pts).ToList() })
                {
                    int start = hull.Count;
                    foreach (var p in pass)
                    {
                        while (hull.Count >= start + 2 && Cross(hull[hull.Count - 2], hull[hull.Count - 1], p) <= 0)
                            hull.RemoveAt(hull.Count - 1);
                        hull.Add(p);
                    }
                    hull.RemoveAt(hull.Count - 1);
                }

                double twiceArea = 0;
                for (int i = 0; i < hull.Count; i++)
                {
                    var a = hull[i];
                    var b = hull[(i + 1) % hull.Count];
                    twiceArea += a.X * b.Y - b.X * a.Y;
                }
                return hull.Count >= 3 && twiceArea > mTolerance
                    ? hull.Select(p => new Point3D(p.X, p.Y, 0)).ToList()
                    : new List<Point3D>();
            }
        }

        /// <summary>
        /// The hull as a polygon at Z = 0, or null when the points span no area.
        /// </summary>
        public Polygon3D Hull
        {
            get
            {
                var corners = HPtArray;
                return corners.Count >= 3 ? new Polygon3D(corners.Cast<IPoint3D>()) : null;
            }
        }

        public Polygon3D TryGetHull() => Hull;

        private static double Cross((double X, double Y) o, (double X, double Y) a, (double X, double Y) b)
        {
            return (a.X - o.X) * (b.Y - o.Y) - (a.Y - o.Y) * (b.X - o.X);
        }
    }
}
