/*
 * Contract for a named text report: its save status and customer style flag, per-type object and
 * name filters, service and result case name filters, the available, included and selected tables,
 * and delimited text output. Show takes any BaseData-derived object and returns a bool.
 */
using System;
using System.Collections.Generic;


using IXRARIX.Core.Utility;

namespace IXRARIX.Data.Report
{
	public interface ITextReport
	{
		string Name { get; }
		ReportStatus Status { get; }
		bool IsCustomerStyle { get; }
		#region Filter Creation

		ModelObjectFilter Filter<T>();
		string NameFilterString<T>();
		UnnamedObjectFilter UnnamedFilter<T>();

		IReadOnlyList<string> ServiceCaseNameFilter { get; }
		IReadOnlyList<string> ResultCaseNameFilter { get; }

		#endregion

		#region Table Access

		IReadOnlyList<IReportTable> AvailableTables { get; }
		IReadOnlyList<IReportTable> IncludedTables { get; }
		bool NeedsGeneration { get; }

		IReportTable SelectedTable { get; }

		#endregion

		#region Public Methods

		bool ContainsFilterableType(Type t);

		bool HasSideBySideTables { get; }
		string AsDelimitedText(char delim);
		bool Show<T>(T obj)
			where T : BaseData;

		#endregion
	}
}
