/*
 * Kinds of structure an analysis model can represent.
 */
namespace IXRARIX.FEA.Model
{
	public enum StructureType
	{
		PlaneTruss,
		PlaneFrame,
		SpaceTruss,
		SpaceFrame,
		PlaneGrid,
		TorsionShape,
		SectionCapacity
	}
}
