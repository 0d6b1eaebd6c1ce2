/*
 * Three detail levels for report output, from summary through verbose.
 */
namespace IXRARIX.Data.Report
{
	public enum Conciseness  { Summary, Typical, Verbose };
}
