/*
 * A check location tied to the demand parent it came from.
 */
namespace IXRARIX.Design.Results
{
	public interface ICheckPoint
	{
		IXRARIX.Design.Model.DemandParent Parent { get; }
	}
}
