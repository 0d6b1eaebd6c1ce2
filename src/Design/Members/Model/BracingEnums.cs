/*
 * Enums for brace location, the way brace points are set along a member, and the way an extreme
 * value is picked.
 */
namespace IXRARIX.Design.Members.Model
{
	public enum BraceLocation { TopLateral, BottomLateral, Strong }

	public enum BraceType
	{
		Unbraced,
		Specified,
		Fraction,
		Continuous,
		MidPoint,
		ThirdPoint,
		QuarterPoint,
		InteriorNode
	}

	public enum ExtremeMethod { Minimum, Maximum, Absolute, Negative, Positive }
}
