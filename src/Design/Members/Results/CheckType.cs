/*
 * Tags each kind of limit state a member check can report, from deflection and flexure to torsion,
 * minimum steel and size limits.
 */
namespace IXRARIX.Design.Members.Results
{
	public enum CheckType
	{
		StrongDeflection,
		WeakDeflection,
		Combined,
		Axial,
		StrongFlexure,
		WeakFlexure,
		StrongShear,
		WeakShear,
		CompositeBeam,
		Torsion,
		CombinedTorsion,
		SeismicCompact,

		TorsionShear,
		TorsionNormal,

		ShearAngleY,
		ShearAngleX,

		MinLongSteel,
		MinTransArea,
		MinTransSpacing,

		MaxSizeConstraint,
		MinSizeConstraint,
		WoodBearing,
		BiaxialShear,
	}
}
