/*
 * Describes a report table column's headers, data kind and unit, default inclusion, extremes
 * support, fractional width, justification, and text formatting for physical values.
 */
using IXRARIX.Core.Units;

namespace IXRARIX.Data.Report
{
	public interface ITableColumn
	{
		string Header { get; }
		string TipText { get; }
		string SubHeader { get; }
		ColumnType ColumnType { get; }
		ETUnit UnitType { get; }
		bool IsDefaultColumn { get; }
		bool AllowsExtremes { get; }

		string PhysicalText(double value);
		double TableFractionWidth { get; }
		Justification Justification { get; }
	}
}
