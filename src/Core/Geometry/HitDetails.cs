namespace IXRARIX.Core.Geometry
{
	/// <summary>
	/// Where a point hit a polygon's boundary: the side (a corner's side is the one that starts at
	/// it; -1 when no side was hit) and, for a compound polygon's holes, the hole's index.
	/// </summary>
	public class HitDetails
	{
		public int ItemIndex { get; set; } = -1;
		public int SideIndex { get; set; } = -1;
		public bool HitCorner { get; set; }
		public bool HitBoundary { get; set; }
	}
}
