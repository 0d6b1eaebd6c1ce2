using IXRARIX.Data.Report;

namespace IXRARIX.ConcreteBending.Controls
{
    /// <summary>
    /// Column item for the table report wizard.
    /// </summary>
    public class UITableColumn
    {
        /// <summary>
        /// The column info we contain.
        /// </summary>
        private ITableColumn mColumn;
        /// <summary>
        /// Whether this column should be included in the table.
        /// </summary>
        private bool mIsIncluded;

        /// <summary>
        /// Basic constructor.
        /// </summary>
        /// <param name="column">The column info.</param>
        /// <param name="isIncluded">Whether to include the column (used for sorting).</param>
        public UITableColumn(ITableColumn column, bool isIncluded)
        {
            mColumn = column;
            // The value passed in is stored as given and can be changed later through the setter.
            IsIncluded = isIncluded;
        }

        /// <summary>
        /// Get the column header.
        /// </summary>
        public string Header
        {
            // Line breaks become spaces so a multi-line header fits one line in the wizard, e.g.
            // "Moment\nCapacity" shows as "Moment Capacity". The column's own header is not
            // changed.
            get { return mColumn.Header.Replace('\n', ' '); }
        }

        /// <summary>
        /// Get whether the column is included in the table.
        /// </summary>
        public bool IsIncluded
        {
            get { return mIsIncluded; }
            set { mIsIncluded = value; }
        }

        public ITableColumn Column
        {
            get { return mColumn; }
        }
    }
}
