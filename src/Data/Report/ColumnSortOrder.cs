/*
 * Direction in which a report table column is sorted: ascending or descending.
 */
namespace IXRARIX.Data.Report
{
	public enum ColumnSortOrder { Ascending, Descending };
}
