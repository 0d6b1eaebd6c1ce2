/*
 * Orders for listing shapes: database order either way, or by area.
 */
namespace IXRARIX.Data.UI
{
	public enum ShapeDialogSortType
	{
		DatabaseOrder, DatabaseOrderReversed, AreaAscending, AreaDescending
	}
}
