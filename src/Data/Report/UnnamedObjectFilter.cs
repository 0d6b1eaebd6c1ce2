/*
 * Filter for unnamed objects: show all of them, or only the selected ones.
 */
namespace IXRARIX.Data.Report
{
	public enum UnnamedObjectFilter { ShowAll, ShowSelected };
}
