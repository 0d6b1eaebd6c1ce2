/*
 * Relative width of a report table: full, half, third or two thirds.
 */
using System;

namespace IXRARIX.Data.Report
{
	public enum TableWidthType { Full, Half, Third, TwoThirds};
}
