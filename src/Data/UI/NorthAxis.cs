/*
 * Selects which signed global axis is treated as north.
 */
namespace IXRARIX.Data.UI
{
	public enum NorthAxis
	{
		PlusX, MinusX, PlusY, MinusY, PlusZ, MinusZ
	}
}
