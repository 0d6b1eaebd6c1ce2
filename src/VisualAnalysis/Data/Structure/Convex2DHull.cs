using System.Collections.Generic;
using System.Linq;

namespace IXRARIX.VisualAnalysis.Data.Structure
{
    /// <summary>
    /// The convex hull of points in a plane. Points are added one by one; reading Hull computes the
    /// hull, which then stays in HPtArray, counter-clockwise and without a repeated closing point.
    /// </summary>
    public class Convex2DHull
    {
        public struct HullPoint
        {
            public double X;
            public double Y;

            public HullPoint(double x, double y)
            {
                X = x;
                Y = y;
            }
        }

        private readonly double mTolerance;
        private readonly List<HullPoint> mPoints = new List<HullPoint>();

        /// <param name="tolerance">points this close count as one, and a corner that bends by no more
        /// than this is dropped as lying on the side</param>
        public Convex2DHull(double tolerance)
        {
            mTolerance = tolerance;
            HPtArray = new HullPoint[0];
        }

        public void AddPoint(double x, double y)
        {
            mPoints.Add(new HullPoint(x, y));
        }

        /// <summary>
        /// The hull points after the last read of Hull.
        /// </summary>
        public HullPoint[] HPtArray { get; private set; }

        /// <summary>
        /// Computes the hull of the points added so far (Andrew's monotone chain).
        /// </summary>
        public HullPoint[] Hull
        {
            get
            {
                var sorted = mPoints.OrderBy(p => p.X).ThenBy(p => p.Y).ToList();
                var unique = new List<HullPoint>();
                foreach (var p in sorted)
                {
                    if (unique.Count == 0 || Distance(unique[unique.Count - 1], p) > mTolerance)
                        unique.Add(p);
                }
                if (unique.Count < 3)
                {
                    HPtArray = unique.ToArray();
                    return HPtArray;
                }

                var hull = new List<HullPoint>();
                // lower chain, then upper chain; each drops the points that don't turn left
                for (int pass = 0; pass < 2; pass++)
                {
                    int start = hull.Count;
                    for (int i = 0; i < unique.Count; i++)
                    {
                        var p = pass == 0 ? unique[i] : unique[unique.Count - 1 - i];
                        while (hull.Count >= start + 2 && Cross(hull[hull.Count - 2], hull[hull.Count - 1], p) <= mTolerance * Distance(hull[hull.Count - 2], p))
                            hull.RemoveAt(hull.Count - 1);
                        hull.Add(p);
                    }
                    // the last point of each chain is the first of the other
                    hull.RemoveAt(hull.Count - 1);
                }
                HPtArray = hull.ToArray();
                return HPtArray;
            }
        }

        private static double Cross(HullPoint o, HullPoint a, HullPoint b)
        {
            return (a.X - o.X) * (b.Y - o.Y) - (a.Y - o.Y) * (b.X - o.X);
        }

        private static double Distance(HullPoint a, HullPoint b)
        {
            double dx = b.X - a.X, dy = b.Y - a.Y;
            return System.Math.Sqrt(dx * dx + dy * dy);
        }
    }
}
