using System;
using System.Collections.Generic;
using System.Data;


using IXRARIX.Core.Utility;
using IXRARIX.Core.Units;
using System.ComponentModel;

namespace IXRARIX.Data.Report
{
	/// <summary>
	/// A report table: its metadata, its column choice, sorting and filtering, and the rows it
	/// produces.
	/// </summary>
	public interface IReportTable
	{
		#region Properties

		// Basic Lightweight Properties
		string Title { get; }
		string DefaultTitle { get; }
		string Footnote { get; }
		/// <summary>
		/// Returns a new table in its default setup, which leaves the current column and filter
		/// choices untouched.
		/// </summary>
		ReportTable CloneDefault();
		string Description { get; }
		Type DataType { get; }
		/// <summary>
		/// With allowIsDerivedFrom set, subclasses of T also match.
		/// </summary>
		bool TableContains(Type T, bool allowIsDerivedFrom);
		TableGroup Group { get; }
		bool IsPrimary{ get; }
		bool IsAvailableForProductLevel { get; }
		bool EchoInput { get; }
		Conciseness ConcisenessLevel { get; }
		/// <summary>
		/// Only meaningful when NeedsPlaneFilter is true.
		/// </summary>
		PlaneFilter PlatePlaneFilter { get; }
		bool NeedsPlaneFilter { get; }
		bool PageBreakBefore { get; }
		/// <summary>
		/// Afterwards HaveGeneratedRows is expected to report false until Generate runs again.
		/// </summary>
		void ClearRows();

		// Table Rendering and Column Properties

		bool Generate(ITextReport report);
		bool DataAlignTop { get; }
		bool ShowColumnHeaders { get; }
		bool WhiteColumnHeaders { get; }

		IReadOnlyList<ITableColumn> AvailableColumns { get; }
		bool IsColumnIncluded(ITableColumn column);
		/// <summary>
		/// Takes an index into AvailableColumns, not into IncludedColumns.
		/// </summary>
		bool IsColumnIncluded(int availbleIndex);
		IReadOnlyList<ITableColumn> IncludedColumns { get; }


		/// <summary>
		/// SortColumn is an index, and SortOrder gives the direction used with it.
		/// </summary>
		int SortColumn { get; }
		ColumnSortOrder SortOrder { get; }
		void ToggleSortOrder();
		/// <summary>
		/// Extremes filtering only applies when some column allows extremes.
		/// </summary>
		bool CouldShowExtremesOnly { get; }
		ExtremeFilter ExtremeFilter { get; }
		int MemberResultLocations { get; }

		// Generated Rows and Output Manifestations

		bool WouldGenerateRows(ITextReport report);
		bool HaveGeneratedRows { get; }
		int GeneratedRowCount { get; }
		IReadOnlyList<TableRow> GeneratedRows { get; }
		/// <summary>
		/// row and col are indexes into GeneratedRows and that row's cells.
		/// </summary>
		TableCell GeneratedCell(int row, int col);

		/// <summary>
		/// maximumRowCount caps the rows copied, so very large results stay bounded.
		/// </summary>
		DataTable AsDataTable(bool forReportViewer, int maximumRowCount);
		string AsDelimitedText(ITextReport report, char delim);

		#endregion

		#region Public Methods

		bool RowsContain(IBaseData obj);

		#endregion

		#region Multi-Part/Multi-Table Support

		// If this table is a sub-table of some larger table, it will be a partial sub-table
		bool IsSubTable { get; }

		// If this single-part table is the sizing table for a multi-part table
		// it may be compressed horizontally.
		bool IsCompressedHorizontally { get; }
		/// <summary>
		/// A share of the page width, used when tables sit side by side.
		/// </summary>
		TableWidthType WidthType { get; }

		// If this table is part of a related group, it will have a non-zero GroupingID
		int GroupingID { get; }

		// This primary table may have several sub-tables
		bool HasSubTables { get; }
		/// <summary>
		/// ParentTable is set for sub-tables; SubTables is filled when HasSubTables is true.
		/// </summary>
		IReportTable ParentTable { get; }
		IEnumerable<IReportTable> SubTables { get; }

		#endregion
	}
}
