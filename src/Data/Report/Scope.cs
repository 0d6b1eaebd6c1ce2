/*
 * Whether a setting applies to the whole table or to each object.
 */
namespace IXRARIX.Data.Report
{
	public enum Scope  { TableWide, ByObject };
}
