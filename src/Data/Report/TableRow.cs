using System;
using System.Collections.Generic;
using System.Linq;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;

namespace IXRARIX.Data.Report
{
    /// <remarks>
    /// For convenience, a table row has a reference to a base data object.
    /// </remarks>
    public class TableRow
    {
        private readonly List<TableCell> mCells;

        private readonly IReportTable mTable;

        private readonly IBaseData mDataObject;
        /// <summary>
        /// Initializes a new instance of the TableRow class.
        /// </summary>
        public TableRow(IReportTable table, IBaseData obj)
        {
            Debugging.AssertObject(table, "table must be defined");
            mTable = table;
            mDataObject = obj;
            mCells = new List<TableCell>();
        }

        /// <summary>
        /// Cells are stored in the order they were added. TableRowComparer indexes them by
        /// position, so every row must add its cells in the same column order.
        /// </summary>
        public IReadOnlyList<TableCell> CellsInDefaultOrder
        {
            get { return mCells; }
        }

        public TableCell FindCell(ITableColumn column)
        {
            Debugging.AssertObject(column, "owner must be defined");
            // Matches by reference, and returns null if the column was excluded when the row was
            // filled.
            return mCells.FirstOrDefault(c => c.OwnerColumn == column);
        }

        public IBaseData DataObject
        {
            get { return mDataObject; }
        }

        /// <summary>
        /// Returns if the row is selected.
        /// </summary>
        public bool IsSelected
        {
            // Rows with no data object are never selected.
            get { return DataObject?.IsSelected ?? false; }
        }

        /// <summary>
        /// Appends the given <paramref name="cell"/> to the row.
        /// </summary>
        public void AddCell(TableCell cell)
        {
            // Adds the cell without checking whether its column is included.
            mCells.Add(cell);
        }

        /// <summary>
        /// Creates and appends a text cell to this table row.
        /// </summary>
        public void AddCell(int i, string text, string footnote = "")
        {
            // The index refers to AvailableColumns. Excluded columns are skipped, so a cell's
            // position in the row may differ from that index.
            ITableColumn column = mTable.AvailableColumns[i];
            if (mTable.IsColumnIncluded(column))
            {
                // The overload is chosen by the value's type, and it must match the column's type
                // or the TableCell check fails.
                mCells.Add(new TableCell(column, text, footnote));
            }
        }

        /// <summary>
        /// Creates and appends an Integer cell to this table row.
        /// </summary>
        public void AddCell(Int32 i, Int32 integer, string footnote = "")
        {
            ITableColumn column = mTable.AvailableColumns[i];
            if (mTable.IsColumnIncluded(column))
            {
                mCells.Add(new TableCell(column, integer, footnote));
            }
        }

        /// <summary>
        /// Creates and appends a Physical cell to this table row.
        /// </summary>
        public void AddCell(Int32 i, Double physical, string footnote = "")
        {
            ITableColumn column = mTable.AvailableColumns[i];
            if (mTable.IsColumnIncluded(column))
            {
                mCells.Add(new TableCell(column, physical, footnote));
            }
        }
    }
}
