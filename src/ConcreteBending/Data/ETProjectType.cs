namespace IXRARIX.ConcreteBending.Data
{
	/// <summary>
	/// Whether the slab carries its own weight (a slab) or not (a wall).
	/// </summary>
	public enum ETProjectType
	{
		UseSelfWeight,
		NoSelfWeight
	}
}
