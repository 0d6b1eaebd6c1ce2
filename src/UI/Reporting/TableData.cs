/*
 * Stores a table of strings with a fixed size: a two-row heading array (primary and sub-heading)
 * and a flat data array laid out row by row. The setters fill these slots in order, and counters
 * track how far each has reached. The getters return copies, and only when every heading,
 * sub-heading and data cell has been set; otherwise they return correctly sized arrays of nulls.
 * The copy constructor duplicates the arrays, and ClearTable resets them for refilling at the same
 * size.
 */
namespace IXRARIX.UI.Reporting
{
    //System
    using System.Linq;
    //IXRARIX
    using IXRARIX.Core.Utility;

    //
    // This class aims to provide a container for the raw output of data tables.
    // The purpose of this container is to allow us to decouple the presentation from the data acquisition.
    //

    public class TableData
    {
        // Members

        public readonly string Title;       // Name of Table
        /// <summary>
        /// ColumnCount and DataRowCount are fixed at construction and set the size of every
        /// internal array, including after ClearTable.
        /// </summary>
        public readonly int ColumnCount;    // Number of columns

        public readonly int DataRowCount;   // Number of rows of data (not including the header)

        // The heading objects contains both a primary heading and a secondary sub-heading
        private string[,] mHeadingObjects;    // [0] - primary, [1] - sub-heading

        public string Footnote { get; set; }

        // All the data from all the data objects concatenated together
        private string[] mData;
        /// <summary>
        /// Equal to ColumnCount times DataRowCount; for example, 3 columns and 4 rows give 12
        /// cells.
        /// </summary>
        private readonly int mDataCount;

        // Tracking which values have been set or not
        int headingCounter, subHeadingCounter, dataCounter;


        // Initialization
        public TableData(string tableTitle, int columnCount, int dataRowCount, string footnote = null)
        {
            Debugging.CheckCondition(!string.IsNullOrEmpty(tableTitle));
            Debugging.AssertCondition(columnCount > 0, "column count must be positive");
            Debugging.AssertCondition(dataRowCount >= 0, "data row count cannot be negative");

            Title = tableTitle;

            ColumnCount = columnCount;

            mHeadingObjects = new string[2, ColumnCount];

            DataRowCount = dataRowCount;

            Footnote = footnote;

            // With zero rows this is an empty array, so the table counts as filled once all
            // headings and sub-headings are set.
            mDataCount = ColumnCount * DataRowCount;
            mData = new string[mDataCount];

            headingCounter = 0;
            subHeadingCounter = 0;
            dataCounter = 0;
        }

        // Copy initialization
        public TableData(TableData data)
        {
            Debugging.AssertObject(data, "TableData can't be copied if it is null");

            Title = data.Title;
            ColumnCount = data.ColumnCount;

            // New arrays are created so that changes to the copy or to the source never affect the
            // other. Copying the counters keeps the copy filled exactly when the source is.
            mHeadingObjects = new string[2, ColumnCount];
            for (int i = 0; i < ColumnCount; ++i)
            {
                mHeadingObjects[0, i] = data.mHeadingObjects[0, i];
                mHeadingObjects[1, i] = data.mHeadingObjects[1, i];
            }

            DataRowCount = data.DataRowCount;

            Footnote = data.Footnote;

            mDataCount = data.mDataCount;
            mData = new string[mDataCount];
            for (int i = 0; i < mDataCount; ++i)
                mData[i] = data.mData[i];

            headingCounter = data.headingCounter;
            subHeadingCounter = data.subHeadingCounter;
            dataCounter = data.dataCounter;
        }

        // Setters
        public void SetHeading(string s)
        {
            // Headings fill from left to right; once every column is set, further calls write
            // nothing, and no method targets a specific column.
            Debugging.CheckCondition(headingCounter < ColumnCount);
            if (headingCounter < ColumnCount)
            {
                mHeadingObjects[0, headingCounter] = s;
                headingCounter++;
            }
        }

        public void SetSubHeading(string s)
        {
            Debugging.CheckCondition(subHeadingCounter < ColumnCount);
            if (subHeadingCounter < ColumnCount)
            {
                mHeadingObjects[1, subHeadingCounter] = s;
                subHeadingCounter++;
            }
        }

        public void SetData(string s)
        {
            Debugging.CheckCondition(dataCounter < mDataCount);
            if (dataCounter < mDataCount)
            {
                // Call number k, counting from zero, lands in row k / ColumnCount at column k %
                // ColumnCount; for example, with 3 columns the fifth call (k = 4) fills row 1,
                // column 1.
                mData[dataCounter] = s;
                dataCounter++;
            }
        }

        public void ClearTable()
        {
            // The title, footnote and dimensions stay the same; only the contents and counters are
            // reset, so the setters must be run again before the getters return data.
            mHeadingObjects = new string[2, ColumnCount];
            mData = new string[mDataCount];
            headingCounter = 0;
            subHeadingCounter = 0;
            dataCounter = 0;
        }

        // Getters
        public string[,] GetHeadingObjects()
        {
            // A copy is returned so callers cannot change the internal state; if the table is
            // incomplete, the result is all nulls but keeps the right shape.
            var headingObjects = new string[2, ColumnCount];

            if (IsFilled())
            {
                for (int j = 0; j <= 1; ++j)
                    for (int i = 0; i < ColumnCount; ++i)
                        headingObjects[j, i] = mHeadingObjects[j, i];
            }

            return headingObjects;
        }

        public string[] GetHeadingTitles()
        {
            var headingTitles = new string[ColumnCount];

            if (IsFilled())
            {
                for (int i = 0; i < ColumnCount; ++i)
                    headingTitles[i] = mHeadingObjects[0, i];
            }

            return headingTitles;
        }

        public string[] GetSubHeadings()
        {
            var subHeadings = new string[ColumnCount];

            if (IsFilled())
            {
                for (int i = 0; i < ColumnCount; ++i)
                    subHeadings[i] = mHeadingObjects[1, i];
            }

            return subHeadings;
        }

        public string[] GetDataRow(int zeroBasedRow)
        {
            var dataRow = new string[ColumnCount];

            Debugging.CheckCondition(zeroBasedRow < DataRowCount);
            if ((zeroBasedRow < DataRowCount) && IsFilled())
            {
                // Row r occupies indices r*ColumnCount up to but not including (r+1)*ColumnCount;
                // for example, row 2 with 3 columns reads indices 6, 7 and 8.
                int firstIndex = zeroBasedRow * ColumnCount;
                int lastIndex = firstIndex + ColumnCount;
                Debugging.CheckCondition(firstIndex >= 0 && lastIndex <= mDataCount);
                // The earlier test only caps rows from above, so this check is what turns a
                // negative row into a row of nulls instead of an out-of-range read.
                if (firstIndex >= 0 && lastIndex <= mDataCount)
                {
                    int j = 0;
                    for (int i = firstIndex; i < lastIndex; ++i)
                    {
                        dataRow[j] = mData[i];
                        j++;
                    }
                }
            }

            return dataRow;
        }

        private bool IsFilled()
        {
            // The counters never exceed their limits, so these equalities mean every heading and
            // sub-heading slot has been written, and the next test does the same for every data
            // cell.
            bool isFilled = (headingCounter == subHeadingCounter) && (headingCounter == ColumnCount);
            if (isFilled)
                isFilled = dataCounter == mDataCount;

            Debugging.CheckCondition(isFilled);

            return isFilled;
        }
    }
}
