/*
 * Lists where beam bars sit, the span regions, and the beam cross-section types.
 */
namespace IXRARIX.Design.Members.Concrete
{
	public enum BeamBarLocation
	{
		TopContinuous,
		TopLeft,
		TopRight,
		BottomContinuous,
		BottomCenter,
		Side
	}

	public enum BeamRegion { Left, Center, Right }

	public enum ConcreteBeamType { Tee, Spandrel, Rectangle }
}
