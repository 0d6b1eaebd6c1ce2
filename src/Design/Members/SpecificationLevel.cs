/*
 * Chooses between the allowable and strength design levels.
 */
namespace IXRARIX.Design.Members
{
	public enum SpecificationLevel
	{
		Allowable,
		Strength
	}
}
