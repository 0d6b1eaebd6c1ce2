namespace IXRARIX.Core.Engineering
{
	/// <summary>
	/// The role a member plays in the structure's framing.
	/// </summary>
	public enum Framing
	{
		Beam,
		Column,
		Bracing
	}
}
