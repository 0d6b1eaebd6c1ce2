using IXRARIX.Core.Interfaces;

namespace IXRARIX.Core.Mesher
{
	/// <summary>
	/// Where a point met a mesh area: which hole (or -1 for the outer boundary), which side or
	/// corner index, and whether it hit a side or a corner rather than the inside.
	/// </summary>
	public class HitDetails
	{
		public int ItemIndex { get; internal set; } = -1;

		public int SideIndex { get; internal set; } = -1;

		public bool HitBoundary { get; internal set; }

		public bool HitCorner { get; internal set; }
	}

	public static class MeshAreaHits
	{
		/// <summary>
		/// The embedded area at an index, or null past the end.
		/// </summary>
		public static SubMeshArea Embed(this MeshArea area, int index)
		{
			var embeds = area.EmbeddedAreas;
			return index >= 0 && index < embeds.Count ? embeds[index] as SubMeshArea : null;
		}

		/// <summary>
		/// True when the point is inside (or, with includeSides, on the edge of) one of the holes;
		/// details name the first such hole.
		/// </summary>
		public static bool IsPointInHole(this MeshArea area, IPoint3D point, bool includeSides, double tolerance, out HitDetails details)
		{
			details = new HitDetails();
			for (int i = 0; i < area.Holes.Count; i++)
			{
				if (Hit(area.Holes[i], point, includeSides, tolerance, details))
				{
					details.ItemIndex = i;
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// True when the point is inside (or, with includeSides, on the edge of) the outer
		/// boundary.
		/// </summary>
		public static bool IsPointInArea(this MeshArea area, IPoint3D point, bool includeSides, double tolerance, out HitDetails details)
		{
			details = new HitDetails();
			return Hit(area.Boundary, point, includeSides, tolerance, details);
		}

		private static bool Hit(IPolygon3D polygon, IPoint3D point, bool includeSides, double tolerance, HitDetails details)
		{
			bool inside = polygon.IsPointContained(point, includeSides, out bool side, out bool corner, out int index, tolerance);
			if (inside)
			{
				details.HitBoundary = side || corner;
				details.HitCorner = corner;
				details.SideIndex = index;
			}
			return inside;
		}
	}
}
