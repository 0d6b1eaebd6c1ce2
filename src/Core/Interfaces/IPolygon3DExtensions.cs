using System.Collections.Generic;
using System.Linq;
using IXRARIX.Core.Geometry;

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
	}
}
