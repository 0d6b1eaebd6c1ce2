using System;
using System.Collections.Generic;
using System.Linq;
using IXRARIX.Core.Interfaces;

namespace IXRARIX.Core.Geometry
{
	/// <summary>
	/// The convex hull of points added one by one in the XY plane. The hull is computed when it is
	/// read (Hull or TryGetHull), which also fills HPtArray with its corners.
	/// </summary>
	public class Convex2DHull
	{
		public class HullPoint
		{
			public HullPoint(double x, double y)
			{
				X = x;
				Y = y;
			}

			public double X { get; }
			public double Y { get; }
		}

		readonly double mTolerance;
		readonly List<HullPoint> mPoints = new List<HullPoint>();
		List<HullPoint> mHull = new List<HullPoint>();

		/// <summary>
		/// tolerance: a point within this distance of the line through its neighbours is no corner.
		/// </summary>
		public Convex2DHull(double tolerance)
		{
			mTolerance = tolerance;
		}

		public void AddPoint(double x, double y)
		{
			mPoints.Add(new HullPoint(x, y));
		}

		/// <summary>
		/// The hull corners counterclockwise, each once, as last computed.
		/// </summary>
		public List<HullPoint> HPtArray
		{
			get { return mHull; }
		}

		/// <summary>
		/// The hull as a polygon at z = 0; null when the points span no area.
		/// </summary>
		public Polygon3D Hull
		{
			get { return TryGetHull(); }
		}

		public Polygon3D TryGetHull()
		{
			mHull = Compute();
			if (mHull.Count < 3)
				return null;
			return Polygon3D.TryConstructPolygon3D(mHull.Select(p => (IPoint3D)new Point3D(p.X, p.Y, 0)).ToList());
		}

		// Andrew's monotone chain: the lower hull left to right, then the upper hull right to left.
		List<HullPoint> Compute()
		{
			var sorted = mPoints.OrderBy(p => p.X).ThenBy(p => p.Y).ToList();
			if (sorted.Count < 3)
				return sorted;
			var hull = new List<HullPoint>();
			for (int pass = 0; pass < 2; pass++)
			{
				int start = hull.Count;
				foreach (var p in sorted)
				{
					while (hull.Count >= start + 2 && !IsLeftTurn(hull[hull.Count - 2], hull[hull.Count - 1], p))
						hull.RemoveAt(hull.Count - 1);
					hull.Add(p);
				}
				// the last point of each chain is the first of the other
				hull.RemoveAt(hull.Count - 1);
				sorted.Reverse();
			}
			return hull;
		}

		// True when c lies left of the line a-b by more than the tolerance.
		bool IsLeftTurn(HullPoint a, HullPoint b, HullPoint c)
		{
			double cross = (b.X - a.X) * (c.Y - a.Y) - (b.Y - a.Y) * (c.X - a.X);
			double length = Math.Sqrt((c.X - a.X) * (c.X - a.X) + (c.Y - a.Y) * (c.Y - a.Y));
			return cross > Math.Max(mTolerance * length, 1e-12 * length * length);
		}
	}
}
