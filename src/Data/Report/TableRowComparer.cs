/*
 * Sorts table rows by one chosen column and breaks ties with the remaining columns from left to
 * right. Cells are looked up by position in each row's CellsInDefaultOrder, so each compared row
 * needs a cell at every index below the column count. Physical and integer cells compare
 * numerically. Text cells use String.Compare when fast is set and natural sort otherwise.
 */
using System.Collections.Generic;
using IXRARIX.Core.Utility;

namespace IXRARIX.Data.Report
{
    class TableRowComparer : IComparer<TableRow>
    {
        public TableRowComparer(int nColumns, int sortColumn, ColumnSortOrder order, bool fast)
        {
            mSortColumn = sortColumn;
            mOrder = order;
            mN = nColumns;
            mFast = fast;
        }

        public int Compare(TableRow r1, TableRow r2)
        {
            // With no columns, every pair of rows counts as equal.
            if (mN == 0) return 0;

            // A null row compares equal to anything rather than sorting to one end.
            if (r1 == null || r2 == null) return 0;

            TableCell c1 = GetCell(r1, mSortColumn);
            TableCell c2 = GetCell(r2, mSortColumn);

            int y = CellCompare(c1, c2);

            // Descending only flips a nonzero result from the sort column; tie-break results from
            // the other columns stay ascending.
            if (0 == y)
            {
                for (int i = 0; i < mN; i++)
                {
                    if (i != mSortColumn)
                    {
                        c1 = GetCell(r1, i);
                        c2 = GetCell(r2, i);

                        y = CellCompare(c1, c2);

                        if (0 != y) break;
                    }
                }
            }
            else if (ColumnSortOrder.Descending == mOrder)
            {
                y *= -1;
            }

            return y;
        }

        private TableCell GetCell(TableRow row, int column)
        {
            return row.CellsInDefaultOrder[column];
        }

        private int CellCompare(TableCell c1, TableCell c2)
        {
            // The comparison kind is taken from the first cell's column, so both cells are
            // expected to belong to the same column.
            switch (c1.OwnerColumn.ColumnType)
            {
                case ColumnType.Physical:
                    return c1.Physical.CompareTo(c2.Physical);
                case ColumnType.Integer:
                    return c1.Integer.CompareTo(c2.Integer);
                case ColumnType.Text:
                default:
                    if (mFast)
                    {
                        return string.Compare(c1.Text, c2.Text);
                    }
                    return StringHelpers.NaturalSort(c1.Text, c2.Text);
            }
        }

        private readonly int mSortColumn;

        private readonly ColumnSortOrder mOrder;

        private readonly int mN;

        private readonly bool mFast;
    }
}
