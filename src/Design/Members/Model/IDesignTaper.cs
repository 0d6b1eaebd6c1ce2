/*
 * Gives a tapered member's section at an offset, and clones itself.
 */
using IXRARIX.Data.Shapes;

namespace IXRARIX.Design.Members.Model
{
	public interface IDesignTaper
	{
		IDesignTaper Clone();

		ISection TaperedShape(double offset);
	}
}
