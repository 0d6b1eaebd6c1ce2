namespace IXRARIX.ConcreteBending.Data.Design
{
	/// <summary>
	/// Whether the design picks the bars (Optimize) or checks the bars the user gave (Specify).
	/// </summary>
	public enum DesignApproach
	{
		Optimize,
		Specify
	}

	/// <summary>
	/// The width that slab steel areas and forces are given per.
	/// </summary>
	public enum SlabUnitWidth
	{
		PerFoot,
		PerMeter
	}

	/// <summary>
	/// Where a column sits relative to the slab boundary, for punching shear.
	/// </summary>
	public enum ETVertexLocation
	{
		Interior,
		Edge,
		Corner,
		Outside_Boundary
	}
}
