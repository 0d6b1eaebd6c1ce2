namespace IXRARIX.ConcreteBending.Data
{
	/// <summary>
	/// The mesh density the user picks; UserDefined keeps the element count as set.
	/// </summary>
	public enum MeshDensityType
	{
		Coarse,
		Normal,
		Fine,
		UserDefined
	}
}
