/*
 * Names where a section's definition comes from.
 */
namespace IXRARIX.Data.Shapes
{
	public enum ShapeSource
	{
		StandardParametric,
		DatabaseShape,
		RigidLink,
		CustomBlob
	}
}
