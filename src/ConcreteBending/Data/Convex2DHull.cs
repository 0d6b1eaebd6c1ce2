using System.Collections.Generic;
using System.Linq;

namespace IXRARIX.ConcreteBending.Data
{
    /// <summary>
    /// The convex hull of points in the XY plane (monotone chain). TryGetHull gives null when the
    /// points span no area, that is when they are all coincident or collinear.
    /// </summary>
    public class Convex2DHull
    {
        private readonly double mTolerance;
        private readonly List<(double X, double Y)> mPoints = new List<(double X, double Y)>();

        /// <param name="tolerance">twice the smallest hull area that counts as an area</param>
        public Convex2DHull(double tolerance)
        {
            mTolerance = tolerance;
        }

        public void AddPoint(double x, double y)
        {
            mPoints.Add((x, y));
        }

        /// <summary>
        /// The hull corners counterclockwise, or null when the points span no area.
        /// </summary>
        public IReadOnlyList<(double X, double Y)> TryGetHull()
        {
            var pts = mPoints.Distinct().OrderBy(p => p.X).ThenBy(p => p.Y).ToList();
            if (pts.Count < 3)
                return null;

            var hull = new List<(double X, double Y)>();
            // Lower hull, then upper hull; each drops the points that make a clockwise turn.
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
            return hull.Count >= 3 && twiceArea > mTolerance ? hull : null;
        }

        private static double Cross((double X, double Y) o, (double X, double Y) a, (double X, double Y) b)
        {
            return (a.X - o.X) * (b.Y - o.Y) - (a.Y - o.Y) * (b.X - o.X);
        }
    }
}
