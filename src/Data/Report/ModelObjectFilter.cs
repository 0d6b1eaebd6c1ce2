/*
 * Which model objects a report shows: all, selected, or name matches.
 */
namespace IXRARIX.Data.Report
{
	public enum ModelObjectFilter { ShowAll, ShowSelected, ShowNameMatch };
}
