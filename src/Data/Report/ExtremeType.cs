/*
 * Marks a value as a low extreme, a high extreme, or neither.
 */
namespace IXRARIX.Data.Report
{
	public enum ExtremeType  { Low, High, None };
}
