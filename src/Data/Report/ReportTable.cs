using IXRARIX.Core.Units;
using IXRARIX.Core.Utility;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Collections.Immutable;
using IXRARIX.Data.Preferences;
using IXRARIX.Core.Interfaces;

namespace IXRARIX.Data.Report
{

    /// <summary>
    /// Abstract class whose purpose is to provide the infrastructure to:
    ///   - Collect the data about the available headers, descriptions of format output.
    ///   - Collect the initial data set, filter values that do not meet the filter criteria, and convert data type.
    /// This should be the basis for all table output in IXRARIX.
    /// </summary>
    public abstract class ReportTable : IReportTable
    {
        #region Private Member Variables

        public const int MaximumMemberResultLocations = 201;
        public const int MinimumMemberResultLocations = 2;

        private readonly TableGroup mGroup;
        private readonly List<TableColumn> mAvailableColumns;
        private string mTitle;
        private readonly string mDefaultTitle;

        private bool mShowColumnHeaders;
        private bool mWhiteColumnHeaders;
        private bool mDataAlignTop;

        private int mSortColumn;
        private ColumnSortOrder mSortOrder;
        private ExtremeFilter mExtremeFilter;

        protected TableWidthType mWidthType;

        private readonly List<TableColumn> mIncludedColumns;

        public static readonly IXRARIX.Data.Preferences.IntPreference DefaultMemberOffsetsCount = new IXRARIX.Data.Preferences.IntPreference("Member Result Offsets", 10, 2, MaximumMemberResultLocations);
        private int mMemberResultLocations;
        
        public static readonly BoolPreference DefaultEchoParameters = new BoolPreference("Include Parameters", true, BoolPreference.Display.YesNo, null);

        private bool mEchoInput;

        public static readonly OptionPreference DefaultConciseness = new OptionPreference("Conciseness", 1, Enum.GetNames(typeof(Conciseness)));
        private Conciseness mConcisenessLevel;

        public static readonly IXRARIX.Data.Preferences.IntPreference DefaultMaximumPageCount = new IXRARIX.Data.Preferences.IntPreference("Maximum Page Count", 1000, 1, 100000);

        public static readonly BoolPreference ShowReportSortArrow = new BoolPreference("Show Sort Arrow", true, BoolPreference.Display.YesNo, null);

        private PlaneFilter mPlane;

        private bool mPageBreakBefore;
        
        private bool mGenerationNeeded;
        private readonly List<TableRow> mGeneratedRows;
        private List<TableRow> mExtremeRows;

        private bool mUserChangedColumnWidths;

        protected readonly List<ReportTable> mSubTables;

        private int mGroupingID;

        #endregion

        #region Abstract Members
        /// <summary>
        /// What to do if we need to make a clone of this table.
        /// </summary>
        /// <returns></returns>
        public abstract ReportTable CloneDefault();

        /// <summary>
        /// Description of the data. This will be exposed to anyone that uses this table 
        /// </summary>
        public abstract string Description { get; }

        /// <summary>
        /// What type this represents
        /// </summary>
        public abstract Type DataType { get; }

        protected abstract bool GenerateTable(ITextReport report, bool testOnly);
        #endregion

        #region Constructor

        /// <summary>
        /// Default Constructor
        /// </summary>
        protected ReportTable(string title, TableGroup group, bool isPrimary = true)
        {
            // The start-up values come from the current preferences, so two tables created at
            // different times can start differently.
            mMemberResultLocations = DefaultMemberOffsetsCount.IntValue; 

            mTitle = title;
            mDefaultTitle = title;
            mGroup = group;
            mAvailableColumns = new List<TableColumn>();
            mIncludedColumns = new List<TableColumn>();
            mUserChangedColumnWidths = false;
            mWidthType = TableWidthType.Full;
            mExtremeFilter = IXRARIX.Data.Report.ExtremeFilter.MaxMinDefault;
            mShowColumnHeaders = true;
            mWhiteColumnHeaders = false;
            mDataAlignTop = false;

            mEchoInput = DefaultEchoParameters.BoolValue;
            
            mConcisenessLevel = (Conciseness)DefaultConciseness.CurrentOption;
            mPlane = PlaneFilter.MidPlane;
            mGeneratedRows = new List<TableRow>();
            mExtremeRows = new List<TableRow>();
            IsPrimary = isPrimary;
            mGenerationNeeded = true;
            mSubTables = new List<ReportTable>();
            mPageBreakBefore = false;
            mGroupingID = 0;
        }
        #endregion

        #region Public Functions

        /// <summary>
        /// Calls clone on this table.
        /// </summary>
        /// <param name="table"></param>
        /// <returns></returns>
        public static ReportTable Clone(ReportTable table)
        {
            // CloneDefault must return a table of the same concrete type, since Copy matches
            // columns by index in the available list.
            ReportTable clone = table.CloneDefault();

            Debugging.CheckCondition(clone.GetType() == table.GetType());
            clone.Copy(table);
            return clone;
        }

        /// <summary>
        /// Copy settings from table to this. They must be of the same type.
        /// </summary>
        /// <param name="table"></param>
        protected virtual void Copy(ReportTable table)
        {
            Debugging.AssertObject(table, "table must not be null");
            Debugging.AssertCondition(GetType().Equals(table.GetType()), "tables must be the same type!");

            mTitle = table.Title;

            // The sort column index is copied; it is clamped when read through SortColumn.
            mSortColumn = table.mSortColumn;
            mIncludedColumns.Clear();

            mShowColumnHeaders = table.mShowColumnHeaders;
            mWhiteColumnHeaders = table.mWhiteColumnHeaders;
            mDataAlignTop = table.mDataAlignTop;

            mSortOrder = table.mSortOrder;
            mExtremeFilter = table.mExtremeFilter;

            mWidthType = table.mWidthType;

            mGroupingID = table.mGroupingID;

            foreach (TableColumn column in table.IncludedColumns)
            {
                // Columns are matched by position in the available lists, so both tables must
                // define their columns in the same order.
                int index = table.mAvailableColumns.IndexOf(column);
                Debugging.CheckCondition(index >= 0);
                if (index >= 0)
                {
                    mIncludedColumns.Add(mAvailableColumns[index]);
                }
            }

            mUserChangedColumnWidths = table.mUserChangedColumnWidths;

            mMemberResultLocations = table.mMemberResultLocations;
            mEchoInput = table.mEchoInput;
            mConcisenessLevel = table.mConcisenessLevel;
            mPlane = table.mPlane;
            mPageBreakBefore = table.mPageBreakBefore;

            ClearRows();
        }

        protected void SetupColumns()
        {
            Debugging.AssertObject(mAvailableColumns, "Table must have some columns defined");
            Debugging.CheckCondition(mAvailableColumns.Count > 0);

            ResetTableDefaults();
        }

        /// <summary>
        /// Add a column without units for this table.
        /// </summary>
        /// <param name="header"></param>
        /// <param name="isDefault"></param>
        /// <param name="isIntegerColumn"></param>
        protected void AddTableColumn(string header, bool isDefault = true, bool isIntegerColumn = false)
        {
            // Periods are removed from headers.
            header = header.Replace(".", "");

            mAvailableColumns.Add(new TableColumn(header, null, isDefault, isIntegerColumn));
        }
        
        protected void AddTableColumn(string header, ETUnit unitType, bool isDefault = true, bool extremeResults = false)
        {
            header = header.Replace(".", "");

            mAvailableColumns.Add(new TableColumn(header, unitType, isDefault, extremeResults, null));
        }

        /// <summary>
        /// When a column header changes, this allows rows to match the new column header.
        /// </summary>
        /// <param name="oldHeader"></param>
        /// <param name="newHeader"></param>
        protected void ModifyTableColumnHeader(string oldHeader, string newHeader)
        {
            TableColumn foundColumn = mAvailableColumns.FirstOrDefault(tc => tc.Header == oldHeader);
            if (foundColumn != null)
            {
                foundColumn.Header = newHeader;
            }            
        }

        #endregion

        #region Properties
        /// <summary>
        /// A user-configurable title.
        /// </summary>
        public string Title
        {
            get { return mTitle; }
            set
            {
                Debugging.AssertString(value, "title");
                mTitle = value;
            }
        }

        public string DefaultTitle
        {
            get { return mDefaultTitle; }
        }
        /// <summary>
        /// Note that will be displayed on the report text if the table is not empty.
        /// If null, nothing will be displayed. However, note that should be re-defined to be marked
        /// when there are no results.
        /// </summary>
        public virtual string Footnote
        {
            get { return null; }
        }

        /// <summary>
        /// The group this belongs to.
        /// </summary>
        public TableGroup Group
        {
            get { return mGroup; }
        }

        /// <summary>
        /// Some tables are unavailable at the Preliminary Product level. This takes that into account.
        /// </summary>
        public virtual bool IsAvailableForProductLevel
        {
            get { return true; }
        }

        /// <summary>
        /// Whether the table will echo parameters. Only applies to Summary and Results
        /// </summary>
        public bool EchoInput
        {
            get { return mEchoInput; }
            set { mEchoInput = value; }
        }

        /// <summary>
        /// The level of conciseness for Summary, Standard, Detailed.
        /// </summary>
        public Conciseness ConcisenessLevel
        {
            get { return mConcisenessLevel; }
            set { mConcisenessLevel = value; }
        }

        /// <summary>
        /// Whether we need a plane filter.
        /// </summary>
        public virtual bool NeedsPlaneFilter
        {
            get { return false; }
        }

        /// <summary>
        /// We allow sections cut to be only mid-plate, top only or bottom only.
        /// </summary>
        public PlaneFilter PlatePlaneFilter
        {
            get { return mPlane; }
            set { mPlane = value; }
        }

        /// <summary>
        /// List of the available columns to the user.
        /// </summary>
        public virtual IReadOnlyList<ITableColumn> AvailableColumns
        {
            get { return mAvailableColumns; }
        }

        /// <summary>
        /// Tells you if a given available column is included. If the column is not in the available columns list,
        /// it will return false.
        /// </summary>
        public virtual bool IsColumnIncluded(ITableColumn column)
        {
            return mIncludedColumns.Contains(column);
        }

        /// <summary>
        /// Tells you if the available column at the given index is included.
        /// </summary>
        public bool IsColumnIncluded(int availableIndex)
        {
            ITableColumn column = mAvailableColumns[availableIndex];
            return IsColumnIncluded(column);
        }

        /// <summary>
        /// List of columns the user wants to show. The list should not be empty.
        /// Only columns from AvailableColumns list can be used here!!
        /// </summary>
        public virtual IReadOnlyList<ITableColumn> IncludedColumns
        {
            get { return mIncludedColumns; }
            set
            {
                Debugging.AssertCondition(value != null, "included columns must be defined");
                Debugging.AssertCondition(value.Any(), "there must be at least one included column");

                mIncludedColumns.Clear();

                mUserChangedColumnWidths = false;

                foreach (TableColumn column in value)
                {
                    Debugging.AssertCondition(mAvailableColumns.Contains(column), "you must add columns from the available list!");
                    mIncludedColumns.Add(column);
                }

                // An out-of-range sort index is reset to the first column when the included list
                // gets shorter.
                if (mSortColumn >= mIncludedColumns.Count)
                {
                    mSortColumn = 0;
                }

                // Each sub-table rebuilds its included columns from this table's new choice.
                UpdateSubTables(t => t.UpdateColumns());
            }
        }

        // This is for multi-percentile tables that test if the generation would produce rows
        // because we need to know if we would have rows at one percentile or not to decide whether to include the table.
        /// <summary>
        /// Returns true if this table would generate rows with the given report.
        /// </summary>
        public virtual bool WouldGenerateRows(ITextReport report)
        {
            return GenerateTable(report, true);
        }

        public void GenerateSubTable(ITextReport report)
        {
            GenerateTable(report, false);
        }

        /// <summary>
        /// Whether this is a primary table or a secondary table.
        /// </summary>
        public bool IsPrimary { get; }

        /// <summary>
        /// Whether this is a sub-table of another table.
        /// </summary>
        public bool IsSubTable => (ParentTable != null);

        /// <summary>
        /// Which table is overriding this one.
        /// </summary>
        public IReportTable ParentTable { get; protected set; }

        /// <summary>
        /// Do we have sub-tables?
        /// </summary>
        public bool HasSubTables => mSubTables.Any();

        /// <summary>
        /// List of sub-tables.
        /// </summary>
        public IEnumerable<IReportTable> SubTables => mSubTables;

        /// <summary>
        /// Change the order of the columns to the order in the list.
        /// Headers that can't be found are skipped; the number of headers must match the included columns.
        /// </summary>
        /// <param name="columnHeaders"></param>
        public virtual void MoveColumns(IEnumerable<string> columnHeaders)
        {
            Debugging.AssertObject(columnHeaders, "columnHeaders must be defined");
            // The header list must have the same length as the included columns; headers that
            // match no column are skipped, so the result may end up shorter.
            Debugging.AssertCondition(columnHeaders.Count() == IncludedColumns.Count, "this method is only for re-ordering columns");

            List<ITableColumn> newColumns = new List<ITableColumn>();
            // The sort column is tracked by object so its new position can be restored after the
            // reorder.
            ITableColumn sortCol = mIncludedColumns[SortColumn];
            int newSortLoc = 0;
            foreach (string s in columnHeaders)
            {
                TableColumn tableColumn = mAvailableColumns.FirstOrDefault(c => (c.Header == s));
                if (tableColumn == null)
                {
                    foreach (TableColumn availTableColumn in mAvailableColumns)
                    {
                        // A header that matches no column directly is tried again as "Header
                        // (SubHeader)", the same caption form used by AsDataTable.
                        if (availTableColumn.Header + (availTableColumn.SubHeader.Length > 0 ? " (" + availTableColumn.SubHeader + ")" : "") == s)
                        {
                            tableColumn = availTableColumn;
                            break;
                        }
                    }
                }
                if (tableColumn != null)
                {
                    newColumns.Add(tableColumn);
                    if (tableColumn == sortCol)
                    {
                        mSortColumn = newSortLoc;
                    }
                    ++newSortLoc;
                }
                
            }
            // Setting IncludedColumns resets user column widths, clamps the sort index and pushes
            // the column set to sub-tables.
            IncludedColumns = newColumns;

            mGenerationNeeded = true;
        }

        /// <summary>
        /// Move a single column.
        /// </summary>
        /// <param name="oldIndex"></param>
        /// <param name="newIndex"></param>
        public virtual void MoveColumn(int oldIndex, int newIndex)
        {
            Debugging.AssertRangeCondition(oldIndex >= 0, oldIndex < IncludedColumns.Count, "old column index out of range");
            Debugging.AssertRangeCondition(newIndex >= 0, newIndex < IncludedColumns.Count, "new column index out of range");
            

            TableColumn toMove = mIncludedColumns[oldIndex];
            mIncludedColumns.RemoveAt(oldIndex);
            mIncludedColumns.Insert(newIndex, toMove);

            // The stored index follows the sort column, whether it moves itself or another
            // column moves across it.
            if (mSortColumn == oldIndex)
            {
                mSortColumn = newIndex;
            }
            else if (oldIndex < mSortColumn && newIndex >= mSortColumn)
            {
                --mSortColumn;
            }
            else if (oldIndex > mSortColumn && newIndex <= mSortColumn)
            {
                ++mSortColumn;
            }

            mGenerationNeeded = true;
        }

        /// <summary>
        /// If the sort order is unknown, or a NaN, we use the 0th column. When set
        /// colunmIndex - which is considered to be the index of the included columns list
        /// as opposed to the index of the available column list.
        /// If a higher column index is used than exists, then we use the 0th column.
        /// </summary>
        public virtual int SortColumn
        {
            get
            {
                if ((mSortColumn < 0) || (mSortColumn >= IncludedColumns.Count))
                {
                    return 0;
                }
                return mSortColumn;
            }

            set
            {
                // Out-of-range values are ignored, but regeneration is still flagged and
                // sub-tables still re-sync.
                if ((value >= 0) && (value < IncludedColumns.Count))
                {
                    mSortColumn = value;
                }

                mGenerationNeeded = true;

                UpdateSubTables(t => t.UpdateSortColumn());
            }
        }

        /// <summary>
        /// Sort ascending/descending.
        /// </summary>
        public ColumnSortOrder SortOrder
        {
            get { return mSortOrder; }

            set
            {
                mSortOrder = value;

                mGenerationNeeded = true;

                UpdateSubTables(t => t.SortOrder = value);
            }
        }

        /// <summary>
        /// Align data at the top, instead of centered.
        /// </summary>
        public bool DataAlignTop
        {
             get { return mDataAlignTop; }
             set 
             {
                 mDataAlignTop = value;

                 mGenerationNeeded = true; 
             }
        }

        /// <summary>
        /// Whether the column headers are shown.
        /// </summary>
        public bool ShowColumnHeaders
        {
            get { return mShowColumnHeaders; }
            set 
            {
                mShowColumnHeaders = value;

                mGenerationNeeded = true; 
            }
        }

        /// <summary>
        /// White Column Headers
        /// </summary>
        public bool WhiteColumnHeaders
        {
            get { return mWhiteColumnHeaders; }
            set 
            {
                mWhiteColumnHeaders = value;
            }
        }

        public void ToggleSortOrder()
        {
            if (SortOrder == ColumnSortOrder.Ascending)
            {
                SortOrder = ColumnSortOrder.Descending;
            }
            else
            {
                SortOrder = ColumnSortOrder.Ascending;
            }

            mGenerationNeeded = true;
        }

        /// <summary>
        /// Sets the justification of the available column with the same header, here and in the sub-tables.
        /// </summary>
        /// <param name="c"></param>
        /// <param name="j"></param>
        public void SetJustification(ITableColumn c, Justification j)
        {
            TableColumn myColumn = mAvailableColumns.FirstOrDefault(i => i.Header == c.Header);
            if (myColumn != null)
            {
                myColumn.Justification = j;
            }
            
            mGenerationNeeded = true;
            
            UpdateSubTables(t => t.SetJustification(c, j));
        }

        public bool IsCompressedHorizontally => mWidthType != TableWidthType.Full;

        /// <summary>
        /// The compression type.
        /// </summary>
        public TableWidthType WidthType
        {
            get { return mWidthType; }
            set
            {
                mWidthType = value;

                mGenerationNeeded = true;
            }
        }

        public int GroupingID
        {
            get { return mGroupingID; }
            set { mGroupingID = value; mGenerationNeeded = true; }
        }

        /// <summary>
        /// This allows tests that check for groups where this doesn't make sense.
        /// </summary>
        public virtual bool CouldShowExtremesOnly => mIncludedColumns.Any(c => c.AllowsExtremes);

        /// <summary>
        /// The filter that decides which extreme values are shown.
        /// </summary>
        public ExtremeFilter ExtremeFilter
        {
            get { return mExtremeFilter; }
            set 
            {
                mExtremeFilter = value;

                mGenerationNeeded = true;
                
                UpdateSubTables(t => t.ExtremeFilter = value);
            }
        }

        /// <summary>
        /// A simple flag if the user wants a page break before the table. The user may want
        /// to use this to force a page break if needed.
        /// </summary>
        public bool PageBreakBefore 
        { 
            get { return mPageBreakBefore; } 
            set 
            { 
                mPageBreakBefore = value;

                mGenerationNeeded = true; 
            } 
        }

        public int GeneratedRowCount => HaveGeneratedRows ? mGeneratedRows.Count : 0;

        private bool mHaveGeneratedRows;
        public bool HaveGeneratedRows { get => mHaveGeneratedRows; private set => mHaveGeneratedRows = value; }

        #endregion //PROPERTIES

        #region Generation

        public bool Generate(ITextReport report)
        {
            // Tables with sub-tables, or whose parent still needs generation, always regenerate,
            // since their rows depend on the other table's state.
            if (mGenerationNeeded || HasSubTables || (ParentTable as ReportTable)?.mGenerationNeeded == true)
            {
                ClearRows();
                
                HaveGeneratedRows = GenerateTable(report, false);
                if (HaveGeneratedRows)
                {
                    // Rows are sorted before widths are measured, so the width sample takes the
                    // first rows in sort order.
                    SortRows(mGeneratedRows);

                    if (!mUserChangedColumnWidths)
                    {
                        SetColumnWidths();
                    }

                    mExtremeRows = ExtremeRows();
                }

                // A run that yields no rows leaves generation pending, so the next call tries
                // again.
                mGenerationNeeded = !HaveGeneratedRows;
            }

            return HaveGeneratedRows;
        }
        #endregion

        #region Access

        public IReadOnlyList<TableRow> GeneratedRows
        {
            get
            {
                Debugging.AssertCondition(HaveGeneratedRows, "don't use this if there are no rows!");
                // Extremes-only falls back to all rows when no row was marked extreme, so the view
                // is never left empty by the filter.
                if (mExtremeFilter.ExtremesOnly && mExtremeRows.Any())
                {
                    return mExtremeRows;
                }
                else
                {
                    return mGeneratedRows;
                }
            }
        }

        public TableCell GeneratedCell(int row, int col)
        {
            Debugging.CheckCondition(HaveGeneratedRows);
            Debugging.AssertRangeCondition(row >= 0, row < GeneratedRows.Count, "row");
            Debugging.AssertRangeCondition(col >= 0, col < IncludedColumns.Count, "col");
            return GeneratedRows[row].FindCell(IncludedColumns[col]);
        }

        public System.Data.DataTable AsDataTable(bool forReportViewer = false, int maximumRowCount = int.MaxValue)
        {
            Debugging.CheckCondition(!mGenerationNeeded);

            DataTable dt = new DataTable();
            
            foreach (ITableColumn col in mIncludedColumns)
            {
                // For the report viewer every column is typed float; otherwise every column is a
                // string.
                var colType = forReportViewer ? typeof(float) : typeof(string);

                string colName = StringHelpers.BindingName(col.Header);
                
                DataColumn md = dt.Columns.Add(colName, colType);
                string colCaption = col.Header + (col.SubHeader.Length > 0 ? " (" + col.SubHeader + ")" : "");
                md.Caption = colCaption;
            }

            if (HaveGeneratedRows)
            {
                List<TableRow> rows = mGeneratedRows;
                // Unlike GeneratedRows, this picks the extreme list whenever an included column
                // allows extremes, even if that list is empty.
                if (mExtremeFilter.ExtremesOnly && CouldShowExtremesOnly)
                {
                    Debugging.CheckCondition(mExtremeRows != null);
                    rows = mExtremeRows;
                }

                int rowCount = 0;
                foreach (TableRow r in rows)
                {
                    // The count is incremented before the test, so exactly maximumRowCount rows
                    // are added.
                    if (++rowCount > maximumRowCount)
                    {
                        break; // so we don't run out of memory in a report viewer
                    }

                    TableCell[] cells = GetIncludedCells(r);
                    
                    dt.Rows.Add(cells);
                }
            }
            
            return dt;
        }

        /// <summary>
        /// Send this output to a delimited text file - Generate should be called first!
        /// </summary>
        /// <param name="report">Report used if the rows need to be generated</param>
        /// <param name="delimter">Delimiter for values</param>
        /// <returns></returns>
        public string AsDelimitedText(ITextReport report, char delimter)
        {
            Debugging.CheckCondition(HaveGeneratedRows);
            
            var sb = new System.Text.StringBuilder();
            sb.AppendLine(Title);

            // Header lines are written only when there are two or more columns; a single-column
            // export holds the title and then the values.
            if (IncludedColumns.Count > 1)
            {
                foreach (ITableColumn col in IncludedColumns)
                {
                    if (col != IncludedColumns.Last())
                    {
                        sb.Append(col.Header + delimter);
                    }
                    else
                    {
                        sb.Append(col.Header);
                    }
                }

                sb.AppendLine();

                if (IncludedColumns.Any(x => x.SubHeader.Length > 0))
                {
                    foreach (ITableColumn col in IncludedColumns)
                    {
                        if (col != IncludedColumns.Last())
                        {
                            sb.Append(col.SubHeader + delimter);
                        }
                        else
                        {
                            sb.Append(col.SubHeader);
                        }
                    }
                }
                // This blank line follows the headers even when no sub-header line was written.
                sb.AppendLine();
            }

            if (HaveGeneratedRows)
            {
                if (GeneratedRows == null || GeneratedRows.Count() == 0)
                {
                    Generate(report);
                }

                foreach (TableRow r in GeneratedRows)
                {
                    TableCell[] cells = GetIncludedCells(r);
                    foreach (TableCell c in cells)
                    {
                        if (c != cells.Last())
                        {
                            sb.Append(c.Text + delimter);
                        }
                        else
                        {
                            sb.Append(c.Text);
                        }
                    }

                    sb.AppendLine();
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Whether the generated rows contain this object.
        /// </summary>
        public bool RowsContain(IBaseData dataObject)
        {
            Debugging.AssertCondition(HaveGeneratedRows, "Rows need generated before we use this!");

            if (dataObject == null)
            {
                return false;
            }

            foreach (var row in GeneratedRows)
            {
                if (row.DataObject == dataObject)
                {
                    return true;
                }
            }

            return false;
        }

        public bool TableContains(Type T, bool allowIsDerivedFrom)
        {
            if (!allowIsDerivedFrom)
            {
                return T == DataType;
            }
            return 
                (T == DataType) || 
                (DataType.IsSubclassOf(T))
                ;
        }
        #endregion

        #region Helper Functions

        /// <summary>
        /// Clear all the rows - call this to clear cache if you modify settings.
        /// </summary>
        public virtual void ClearRows()
        {
            mGeneratedRows.Clear();
            mExtremeRows.Clear();
            mGenerationNeeded = true;
        }

        /// <summary>
        /// Resets the table to its default state.
        /// </summary>
        public void ResetTableDefaults()
        {
            mIncludedColumns.Clear();
            foreach (TableColumn column in mAvailableColumns)
            {
                if (column.IsDefaultColumn)
                {
                    mIncludedColumns.Add(column);
                }
            }

            mSortColumn = 0;
            mSortOrder = ColumnSortOrder.Ascending;
            mUserChangedColumnWidths = false;
            mWidthType = TableWidthType.Full;
        }

        /// <summary>
        /// Returns a new table row for this table, and adds it to the collection of table rows.
        /// </summary>
        /// <returns></returns>
        protected TableRow AddRow(IBaseData obj = null)
        {
            TableRow row = new TableRow(this, obj);
            mGeneratedRows.Add(row);
            return row;
        }

        /// <summary>
        /// Change the column widths to be the fractions of the total table width.
        /// </summary>
        public void ChangeColumnWidths(double[] fractions)
        {
            Debugging.AssertObject(fractions, "fractions must be defined");
            Debugging.AssertCondition(fractions.Length == mIncludedColumns.Count, "fractions size is wrong");

            for (int index = 0; index < mIncludedColumns.Count; index++)
            {
                TableColumn col = mIncludedColumns[index];
                double previous = 0;
                if (index > 0)
                {
                    previous = fractions[index - 1];
                }

                // The input holds cumulative boundaries, and each column takes the gap from the
                // previous one: {0.25, 0.6, 1.0} gives widths 0.25, 0.35 and 0.4.
                col.TableFractionWidth = fractions[index] - previous;
            }

            mUserChangedColumnWidths = true;
        }

        #endregion

        #region Extreme Members

        public int MemberResultLocations
        {
            get { return mMemberResultLocations; }
            set
            {
                // Values outside 2 to 201 are ignored and the current count is kept.
                if (value >= MinimumMemberResultLocations && value <= MaximumMemberResultLocations)
                {
                    mMemberResultLocations = value;
                }
            }
        }

        #endregion
        #region Read/Write for legacy GIDEONs

        public virtual void Write(BinaryWriter stream)
        {
            // The same version marker is written at the start and end; Read checks both, so fields
            // written here must stay in the same order as Read consumes them.
            stream.Write(20190702);

            stream.Write(mTitle);
            stream.Write(mSortColumn);
            stream.Write((int)mSortOrder);
            mExtremeFilter.ToBuilder().Write(stream);

            stream.Write(mAvailableColumns.Count);
            foreach (TableColumn c in mAvailableColumns)
            {
                c.Write(stream);
            }

            stream.Write(mIncludedColumns.Count);
            foreach (TableColumn col in mIncludedColumns)
            {
                // Included columns are saved as indices into the available list, so the available
                // list must be built in the same order before Read is called.
                stream.Write(mAvailableColumns.IndexOf(col));
            }

            stream.Write(mMemberResultLocations);

            stream.Write((int)mWidthType);

            stream.Write(mEchoInput);
            stream.Write((int)mConcisenessLevel);

            stream.Write((int)mPlane);

            stream.Write(mPageBreakBefore);

            stream.Write(mGroupingID);

            stream.Write(20190702);
        }

        public virtual void Read(BinaryReader stream)
        {
            ClearRows();

            // The version number gates every optional field below; fields added after a given
            // version are read only when the file is at least that new, otherwise a fixed default
            // is used.
            int fileVersion = ReadFile.CheckVersion(stream, GetType().ToString(), 20190702);

            mTitle = stream.ReadString();
            mSortColumn = stream.ReadInt32();
            mSortOrder = (ColumnSortOrder)stream.ReadInt32();
            // Files before 20190702 stored only the extremes-only flag; the other filter settings
            // keep their defaults from MaxMinDefault.
            ExtremeFilterBuilder b = IXRARIX.Data.Report.ExtremeFilter.MaxMinDefault.ToBuilder();
            if (fileVersion < 20190702)
            {
                b.ExtremesOnly = stream.ReadBoolean();
            }
            else
            {
                b.Read(stream);
            }

            mExtremeFilter = b.ToImmutable();
            
            {
                // Each saved column descriptor is read in order; when the file holds more columns
                // than this table defines, the extras are read into a throwaway column so the
                // stream stays aligned for the fields that follow.
                int columnCount = stream.ReadInt32();
                for (int i = 0; i < columnCount; ++i)
                {
                    // Careful. Sequence of reading is important.
                    TableColumn c = i < mAvailableColumns.Count ? mAvailableColumns[i] : new TableColumn("fake", null, true, false);
                    c.Read(stream);
                }
            }

            mUserChangedColumnWidths = false;
            mIncludedColumns.Clear();
            {
                int includedColumnCount = stream.ReadInt32();
                for (int i = 0; i < includedColumnCount; ++i)
                {
                    int index = stream.ReadInt32();
                    
                    // Indices outside the current available list are dropped, so a file saved with
                    // more or different columns can load with fewer included columns.
                    if (index >= 0 && index < mAvailableColumns.Count)
                    {
                        TableColumn c = mAvailableColumns[index];
                        mIncludedColumns.Add(c);
                    }
                }
            }

            mMemberResultLocations = stream.ReadInt32();

            mWidthType = (TableWidthType)stream.ReadInt32();

            mEchoInput = fileVersion >= 20160913 ? stream.ReadBoolean() : false;

            mConcisenessLevel = fileVersion >= 20160920 ? (Conciseness)stream.ReadInt32() : Conciseness.Typical;

            // Files older than 20160913 hold an int and a bool here (and a further bool from
            // 20160829) that are read and discarded only to keep the stream position in step.
            if (fileVersion < 20160913)
            {
                //junking 4 byte Conciseness enum we are replacing with bool for Historical Units Table
                stream.ReadInt32();
                //junking the old version of the bool
                stream.ReadBoolean();

                if (fileVersion >= 20160829)
                {
                    //junking the bool for daylight savings times because this is now captured in a preference
                    stream.ReadBoolean(); 
                }
            }

            mPlane = (PlaneFilter)(fileVersion >= 20170201 ? stream.ReadInt32() : 0);

            mPageBreakBefore = fileVersion >= 20170915 ? stream.ReadBoolean() : false;

            mGroupingID = fileVersion >= 20171214 ? stream.ReadInt32() : 0;

            ReadFile.DoubleCheckVersion(stream, fileVersion);
        }

        #endregion

        #region Read/Write for XML
        
        public XElement Write(XElement xTable)
        {
            xTable.Add(new XElement("CurrentVersion", 20190702));
            // DefaultTitle finds the factory template again in ReadStyle; Read uses only Title.
            xTable.Add(new XElement("DefaultTitle", mDefaultTitle));
            xTable.Add(new XElement("Title", mTitle));
            xTable.Add(new XElement("SortColumn", mSortColumn));
            xTable.WriteEnum("SortOrder", mSortOrder);

            mExtremeFilter.ToBuilder().Write(xTable);

            if (mIncludedColumns.Count > 0)
            {
                foreach (TableColumn column in mIncludedColumns)
                {
                    var xCol = new XElement("IncludedColumn");
                    column.Write(xCol);
                    xCol.Add(new XElement("AvailableIndex", mAvailableColumns.IndexOf(column)));
                    xTable.Add(xCol);
                }
            }

            xTable.Add(new XElement("MemberResultLocations", mMemberResultLocations));

            xTable.WriteEnum("WidthType", mWidthType);

            xTable.Add(new XElement("EchoInput", mEchoInput));
            xTable.WriteEnum("Conciseness", mConcisenessLevel);

            xTable.Add(new XElement("PageBreakBefore", mPageBreakBefore));

            return xTable;
        }
        public void Read(XElement xTable)
        {
            // Missing elements fall back to defaults, so older or partial XML still loads; the
            // conciseness default here is Summary, not Standard as in the binary path.
            int fileVersion = xTable.CheckVersion(20190702);

            mTitle = xTable.ParseString("Title", false);
            mSortColumn = xTable.ParseNullInt("SortColumn") ?? 0;
            mSortOrder = xTable.ParseEnum<ColumnSortOrder>("SortOrder", ColumnSortOrder.Ascending);

            ExtremeFilterBuilder b = IXRARIX.Data.Report.ExtremeFilter.MaxMinDefault.ToBuilder();
            if (fileVersion < 20190702)
            {
                b.ExtremesOnly = xTable.ParseNullBool("ShowExtremesOnly", true);
            }
            else
            {
                b.Read(xTable);
            }
            mExtremeFilter = b.ToImmutable();
            
            mUserChangedColumnWidths = false;
            mIncludedColumns.Clear();
            foreach (XElement xCol in xTable.Descendants("IncludedColumn"))
            {
                // Each included column is matched by its saved available index, and its own
                // settings are read only when that index is valid.
                int availIndex = xCol.ParseInt("AvailableIndex");
                if (availIndex >= 0 && availIndex < mAvailableColumns.Count)
                {
                    TableColumn c = mAvailableColumns[availIndex];
                    mIncludedColumns.Add(c);
                    c.Read(xCol);
                }
            }

            mMemberResultLocations = xTable.ParseNullInt("MemberResultLocations") ?? ReportTable.DefaultMemberOffsetsCount.IntValue;

            mWidthType = xTable.ParseEnum<TableWidthType>("WidthType", TableWidthType.Full);
            mEchoInput = xTable.ParseNullBool("EchoInput", false);
            mConcisenessLevel = xTable.ParseEnum<Conciseness>("Conciseness", Conciseness.Summary);

            mPageBreakBefore = xTable.ParseNullBool("PageBreakBefore", false);
        }
        #endregion

        #region Helper functions

        private void SortRows(List<TableRow> rows)
        {
            Debugging.CheckCondition(rows != null);
            if (rows.Count > 1)
            {
                // Large tables (over 5000 rows) use the comparer's fast mode.
                IComparer<TableRow> compare = RowComparer(rows.Count > 5000);
                rows.Sort(compare);
            }
        }

        private IComparer<TableRow> RowComparer(bool fast)
        {
            int defaultSortColumnIndex = GetDefaultSortColumnIndex();
            IComparer<TableRow> compare = new TableRowComparer(IncludedColumns.Count, defaultSortColumnIndex, SortOrder, fast);
            return compare;
        }

        private TableCell[] GetIncludedCells(TableRow row)
        {
            TableCell[] cells = new TableCell[IncludedColumns.Count];
            for (int i = 0; i < IncludedColumns.Count; ++i)
            {
                ITableColumn column = IncludedColumns[i];
                TableCell cell = row.FindCell(column);
                Debugging.CheckCondition(cell != null);
                cells[i] = cell;
            }
            return cells;
        }

        /// <summary>
        /// Returns the sort column's position among included columns counted in available-list
        /// order, not in display order; the row comparer uses this because cells are kept in
        /// default order.
        /// </summary>
        private int GetDefaultSortColumnIndex()
        {
            if (!mIncludedColumns.Any())
            {
                return 0;
            }

            int sortCol = SortColumn;

            ITableColumn sortColumn = mIncludedColumns[sortCol];
            int defaultSortColumnIndex = 0;
            foreach (TableColumn tableColumn in mAvailableColumns)
            {
                if (mIncludedColumns.IndexOf(tableColumn) >= 0)
                {
                    if (tableColumn == sortColumn)
                    {
                        break;
                    }
                    ++defaultSortColumnIndex;
                }
            }
            return defaultSortColumnIndex;
        }

        /// <summary>
        /// Set the column width in such a way that the numbers won't truncate.
        /// We assume that we can go up to 100 rows. (This assumption is unanchored in using a top 100 filter)
        /// </summary>
        private void SetColumnWidths()
        {
            var i = mIncludedColumns.Count();
            var z = GeneratedRowCount;
            if (i > 0 && z > 0)
            {
                int[] colWidths = new int[i];

                int cl = 0;
                // Start from the header width, weighted by the number of rows considered.
                int how_many_rows = Math.Min(z, 100);
                foreach (var c in IncludedColumns)
                {
                    colWidths[cl++] = how_many_rows * c.Header.Length;
                }

                // Add the width of the content.
                int processed = 0;
                foreach (var r in GeneratedRows)
                {
                    int l = 0;
                    foreach (var c in GetIncludedCells(r))
                    {
                        // Multi-line cells count only their longest line, since that line sets the
                        // width.
                        if (c.Text.Contains('\n'))
                        {
                            string[] lines = c.Text.Split('\n');
                            colWidths[l++] += lines.Max(line => line.Length);
                        }
                        else
                        {
                            colWidths[l++] += c.Text.Length;
                        }
                    }

                    // The counter is tested after the increment, so up to how_many_rows + 2 rows
                    // add content width while the header was weighted by how_many_rows; with 10
                    // rows all of them count.
                    if (processed++ > how_many_rows) break;
                }

                double totalWidth = colWidths.Sum();

                var cl2 = 0;
                foreach (var c in mIncludedColumns)
                {
                    // Each column gets its share of the summed widths: widths 300 and 100 give
                    // fractions 0.75 and 0.25.
                    c.TableFractionWidth = colWidths[cl2++] / totalWidth;
                }
            }
        }

        private List<TableRow> ExtremeRows()
        {
            // When extremes are off, every extreme flag is reset so earlier markings do not
            // remain, and an empty list is returned, which makes GeneratedRows fall back to all
            // rows.
            if (!mExtremeFilter.ExtremesOnly)
            {
                // Use MoreLinq.Execute extension instead of foreach loop.
                mGeneratedRows.SelectMany(r => r.CellsInDefaultOrder).TeeSequence(cell => cell.IsExtremeHigh = cell.IsExtremeLow = false).Execute();
                // Extremes not used, Show All.
                return new List<TableRow>();
            }

            foreach (var tc in mIncludedColumns.Where(col => col.AllowsExtremes))
            {
                // Extremes are found per group key; with Table scope every row maps to key 0, so a
                // single pair covers the whole table.
                Dictionary<int, ExtremePair> extremaMap = new Dictionary<int, ExtremePair>();
                foreach (var gr in mGeneratedRows)
                {
                    var pair = extremaMap.GetOrAdd(GetRowIdentifier(gr), _ => new ExtremePair(null, null));
                    var mtc = gr.FindCell(tc);
                    // The pair is replaced rather than updated in place, so Consider returns a new
                    // pair for each value.
                    extremaMap[GetRowIdentifier(gr)] = mExtremeFilter.Consider(pair, mtc.Physical);
                }

                // Without ShowAllExtremes only the first row reaching the high (or low) in each
                // group is marked; these maps record whether that mark has been made.
                var found_high = extremaMap.ToDictionary(x => x.Key, x => false);
                var found_low = extremaMap.ToDictionary(x => x.Key, x => false);

                foreach (var gr in mGeneratedRows)
                {
                    var gr_id = GetRowIdentifier(gr);
                    var minmax = extremaMap[gr_id];

                    var mtc = gr.FindCell(tc);
                    mtc.IsExtremeHigh = IsExtremeHigh(gr_id, minmax, mtc.Physical, found_high);
                    mtc.IsExtremeLow = IsExtremeLow(gr_id, minmax, mtc.Physical, found_low);
                }
            }

            // Rows with any extreme cell are kept once each and sorted with the same comparer used
            // for the full rows.
            return mGeneratedRows.Where(row => row.CellsInDefaultOrder.Any(c=>c.IsExtreme))
                        .Distinct().OrderBy(row => row, RowComparer(false)).ToList();
        }

        private bool IsExtremeHigh(int id, ExtremePair pair, double value, Dictionary<int, bool> found)
        {
            return IsExtreme(id, pair, value, mExtremeFilter.IsHigh, found);
        }

        private bool IsExtremeLow(int id, ExtremePair pair, double value, Dictionary<int, bool> found)
        {
            return IsExtreme(id, pair, value, mExtremeFilter.IsLow, found);
        }

        private bool IsExtreme(int id, ExtremePair pair, double value, Func<ExtremePair, double, bool> consider, Dictionary<int, bool> found)
        {
            if (!AlreadyFound(found[id]) && consider(pair, value))
            {
                found[id] = true;
                return true;
            }
            return false;
        }

        private bool AlreadyFound(bool found)
        {
            return !mExtremeFilter.ShowAllExtremes && found;
        }

        private int GetRowIdentifier(TableRow row)
        {
            if (mExtremeFilter.ScopeType != Scope.TableWide)
            {
                // Rows without a data object all share key 0 and fall into one group.
                return row.DataObject?.ID ?? 0;
            }
            return 0;
        }

        /// <summary>
        /// Existing sub-tables matched by equ are regenerated and new ones are added; tables no
        /// longer present are removed, and the rest are ordered by their position in newTables,
        /// matched by title. Test-only runs change nothing.
        /// </summary>
        protected bool UpdateSubTables(ITextReport report, bool testOnly, IEnumerable<ReportTable> newTables, Func<ReportTable, ReportTable, bool> equ)
        {
            if (!testOnly)
            {
                var tables = newTables.ToList();
                foreach (var nt in tables)
                {
                    var t = mSubTables.FirstOrDefault(tb => equ(tb, nt));
                    if (t != null)
                    {
                        t.Generate(report);
                    }
                    else
                    {
                        mSubTables.Add(nt);
                    }
                }
                mSubTables.RemoveAll(tb => !tables.Any(nt => equ(nt, tb)));
                mSubTables.Sort(new Sorter(tables));
            }
            // The result depends only on whether any new tables were offered, not on whether any
            // were added.
            return newTables.Any();
        }

        protected void MatchParent()
        {
            UpdateColumns();
            UpdateSortColumn();
            // Setting these through the properties also pushes them on to this table's own
            // sub-tables.
            SortOrder = ParentTable.SortOrder;
            ExtremeFilter = ParentTable.ExtremeFilter;
        }

        private void UpdateSubTables(Action<ReportTable> action)
        {
            mSubTables.ForEach(t => action(t));
        }

        protected void UpdateColumns()
        {
            // A column stays included when it has no counterpart in the parent or when that
            // counterpart is included in the parent.
            IncludedColumns = AvailableColumns.Where(c =>
            {
                var pc = MapColumn(c);
                return pc == null || ParentTable.IsColumnIncluded(pc);
            }).ToList();
        }

        protected void UpdateSortColumn()
        {
            // The sort column is followed only when the parent's sort column maps to one of this
            // table's available columns.
            if (ParentTable.IncludedColumns.IndexOrNull(ParentTable.SortColumn) is ITableColumn parentColumn)
            {
                if (AvailableColumns.FirstOrDefault(c => parentColumn == MapColumn(c)) is ITableColumn col)
                {
                    SortColumn = IncludedColumnIndex(col);
                }
            }
        }

        protected virtual ITableColumn MapColumn(ITableColumn myColumn)
        {
            return null;
        }

        /// <summary>
        /// The map gives, for each available index here, the matching available index in the
        /// parent; indices outside the map have no counterpart.
        /// </summary>
        protected ITableColumn MapColumn(ITableColumn myColumn, int[] map)
        {
            int i = AvailableColumnIndex(myColumn);
            if (i < 0 || i >= map.Length)
            {
                return null;
            }
            return ParentTable.AvailableColumns.IndexOrNull(map[i]);
        }

        protected int AvailableColumnIndex(ITableColumn column)
        {
            return mAvailableColumns.IndexOf(column as TableColumn);
        }

        private int IncludedColumnIndex(ITableColumn column)
        {
            return mIncludedColumns.IndexOf(column as TableColumn);
        }

        private class Sorter : IComparer<ReportTable>
        {
            private readonly ImmutableDictionary<string, int> mOrder;

            public Sorter(IReadOnlyList<ReportTable> sorted)
            {
                // Titles key the order; with a duplicated title the later index wins, and tables
                // with unknown titles sort as position 0.
                mOrder = Enumerable.Range(0, sorted.Count).Aggregate(ImmutableDictionary<string, int>.Empty,
                    (a, b) => a.SetItem(sorted[b].Title, b));
            }

            public int Compare(ReportTable x, ReportTable y)
            {
                int order1 = GetOrder(x);
                int order2 = GetOrder(y);
                return order1.CompareTo(order2);
            }

            private int GetOrder(ReportTable t)
            {
                if (mOrder.TryGetValue(t.Title, out int order))
                {
                    return order;
                }
                return 0;
            }
        }
        #endregion
    }
}
