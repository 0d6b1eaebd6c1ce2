/*
 * Horizontal alignment of text within a report table column.
 */
namespace IXRARIX.Data.Report
{
	public enum Justification { Left, Center, Right };
}
