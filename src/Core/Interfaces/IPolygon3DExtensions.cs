using System.Collections.Generic;
using System.Linq;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Utility;

namespace IXRARIX.Core.Interfaces
{
	public static class IPolygon3DExtensions
	{
		/// <summary>
		/// The axis aligned box around the corners.
		/// </summary>
		public static IBox3D GetBounds(this IPoly polygon)
		{
			return polygon.CornerPoints.Bounds();
		}

		/// <summary>
		/// True when the polygons have the same corners in the same cyclic order.
		/// </summary>
		public static bool LocationEqual(this IPolygon3D a, IPolygon3D b)
		{
			return a.IsSameLocation(b);
		}

		/// <summary>
		/// A point well inside the polygon (not on its boundary), for marking a hole or region: the
		/// middle of the widest inside stretch of the horizontal lines (in the polygon's plane)
		/// halfway between successive corner heights.
		/// </summary>
		public static IPoint3D FindInteriorPoint(this IPolygon3D polygon)
		{
			var plane = polygon.Plane;
			if (plane == null)
				return polygon.Centroid;

			var local = polygon.CornerPoints.Select(plane.GlobalToLocal).ToList();
			var heights = local.Select(p => p.Y).Distinct().OrderBy(y => y).ToList();
			double bestWidth = -1.0, bestX = 0.0, bestY = 0.0;
			for (int h = 0; h + 1 < heights.Count; h++)
			{
				double y = (heights[h] + heights[h + 1]) / 2.0;
				var crossings = new List<double>();
				for (int i = 0; i < local.Count; i++)
				{
					var a = local[i];
					var b = local[(i + 1) % local.Count];
					if ((a.Y > y) != (b.Y > y))
						crossings.Add(a.X + (y - a.Y) * (b.X - a.X) / (b.Y - a.Y));
				}
				crossings.Sort();
				// inside between the first and second crossing, the third and fourth, ...
				for (int i = 0; i + 1 < crossings.Count; i += 2)
				{
					double width = crossings[i + 1] - crossings[i];
					if (width > bestWidth)
					{
						bestWidth = width;
						bestX = (crossings[i] + crossings[i + 1]) / 2.0;
						bestY = y;
					}
				}
			}
			if (bestWidth <= 0.0)
				return polygon.Centroid;
			return plane.LocalToGlobal(bestX, bestY);
		}

		/// <summary>
		/// The same outline without repeated corners and without corners that lie on the straight
		/// line between their neighbours.
		/// </summary>
		public static IPolygon3D Simplify(this IPolygon3D polygon)
		{
			var corners = polygon.CornerPoints.ToList();
			bool removed = true;
			while (removed && corners.Count > 3)
			{
				removed = false;
				for (int i = 0; i < corners.Count && corners.Count > 3; i++)
				{
					var prev = corners[(i + corners.Count - 1) % corners.Count];
					var next = corners[(i + 1) % corners.Count];
					var toCorner = new Vector3D(corners[i], prev);
					var toNext = new Vector3D(next, corners[i]);
					double lengths = toCorner.Length * toNext.Length;
					if (toCorner.IsZeroLength() || toNext.IsZeroLength() || toCorner.Cross(toNext).Length <= 1e-8 * lengths && toCorner.Dot(toNext) > 0)
					{
						corners.RemoveAt(i);
						removed = true;
						i--;
					}
				}
			}
			return new Polygon3D(corners);
		}

		/// <summary>
		/// The pieces of the line segment that lie inside the polygon or on its sides, from its
		/// start to its end.
		/// </summary>
		public static IEnumerable<ILine3D> Intersect(this IPolygon3D polygon, ILine3D line)
		{
			var ratios = polygon.GetAllBoundaryCrossings(line, true)
				.Where(r => r > DoubleUtility.Tolerance && r < 1 - DoubleUtility.Tolerance)
				.Prepend(0.0).Append(1.0).ToList();
			IPoint3D At(double r) => line.StartPoint.WithAdd(line.X * r, line.Y * r, line.Z * r);
			for (int i = 1; i < ratios.Count; i++)
			{
				if (polygon.IsPointContained(At((ratios[i - 1] + ratios[i]) / 2), true))
					yield return new Line3D(At(ratios[i - 1]), At(ratios[i]));
			}
		}

		/// <summary>
		/// True for a point strictly inside the polygon, not on its sides.
		/// </summary>
		public static bool IsPointContained(this IPolygon3D polygon, IPoint3D pt)
		{
			return polygon.IsPointContained(pt, false);
		}

		/// <summary>
		/// A copy with every corner moved toward the centroid by the factor of its distance, so
		/// 0.15 takes 15% off each size.
		/// </summary>
		public static Polygon3D Shrink(this IPolygon3D polygon, double factor)
		{
			var c = polygon.Centroid;
			return new Polygon3D(polygon.CornerPoints.Select(p => (IPoint3D)new Point3D(p.X + factor * (c.X - p.X), p.Y + factor * (c.Y - p.Y), p.Z + factor * (c.Z - p.Z))));
		}

		/// <summary>
		/// The unit vector in the polygon's plane, square to the side, that points into the polygon.
		/// </summary>
		public static IVector3D SideInwardNormalDirection(this IPolygon3D polygon, IVector3D side)
		{
			return polygon.Normal.Cross(side).Normalized();
		}

		/// <summary>
		/// The polygon's plane with its normal turned the standard way (+Z, else +X, else +Y) and
		/// its x axis along the global X (or Y) axis; null when the polygon has no plane.
		/// </summary>
		public static Plane3D GetNicePlane(this IPolygon3D polygon)
		{
			return Polygon3DClipper.Canonical(polygon.Plane);
		}

		/// <summary>
		/// The polygon in the plane's local coordinates, flattened onto it (local Z is zero).
		/// </summary>
		public static Polygon3D SquashOnPlane(this IPolygon3D polygon, Plane3D plane)
		{
			return new Polygon3D(polygon.CornerPoints.Select(p =>
			{
				var local = plane.GlobalToLocal(p);
				return (IPoint3D)new Point3D(local.X, local.Y, 0.0);
			}));
		}

		/// <summary>
		/// The polygon, given in the plane's local coordinates, in global coordinates.
		/// </summary>
		public static Polygon3D ToGlobal(this IPolygon3D polygon, Plane3D plane)
		{
			return new Polygon3D(polygon.CornerPoints.Select(p => (IPoint3D)plane.LocalToGlobal(p)));
		}

		/// <summary>
		/// The parts of the polygon whose global coordinate along the axis lies between start and
		/// end (either order); none when it lies wholly outside.
		/// </summary>
		public static IEnumerable<Polygon3D> GlobalClip(this IPolygon3D polygon, Cartesian axis, double start, double end)
		{
			var values = polygon.CornerPoints.Select(p => p.XYZ(axis)).ToList();
			double lo = System.Math.Max(System.Math.Min(start, end), values.Min());
			double hi = System.Math.Min(System.Math.Max(start, end), values.Max());
			if (lo > hi || DoubleUtility.IsZero(hi - lo) && !DoubleUtility.IsZero(values.Max() - values.Min()))
				return new List<Polygon3D>();
			if (DoubleUtility.IsZero(lo - values.Min()) && DoubleUtility.IsZero(hi - values.Max()))
				return new List<Polygon3D> { new Polygon3D(polygon) };

			// the band is a rectangle in the polygon's plane, long across the direction in which the
			// coordinate grows
			var n = new Vector3D(polygon.Normal, true);
			var unit = Vector3D.GlobalVector(axis);
			var grow = new Vector3D(unit) - n.Dot(unit) * n;
			double rate = grow.Length;
			grow.Normalize();
			var across = n.Cross(grow).Normalized();
			var box = polygon.GetBounds();
			double reach = 2.0 * box.MinimumPoint.DistanceTo(box.MaximumPoint) + 1.0;
			var c = polygon.Centroid;
			double cValue = c.XYZ(axis);
			IPoint3D At(double value, double side)
			{
				double along = (value - cValue) / rate;
				return new Point3D(c.X + along * grow.X + side * across.X, c.Y + along * grow.Y + side * across.Y, c.Z + along * grow.Z + side * across.Z);
			}
			var band = new Polygon3D(At(lo, -reach), At(hi, -reach), At(hi, reach), At(lo, reach));

			return Polygon3DClipper.Default.Intersect(polygon, band, out List<Polygon3D> parts) ? parts : new List<Polygon3D>();
		}
}
}
