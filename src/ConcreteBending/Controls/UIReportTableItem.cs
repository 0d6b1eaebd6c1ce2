using System.IO;
using System.Windows.Media;

using IXRARIX.Data;
using IXRARIX.Data.Report;
using IXRARIX.Data.UI;
using IXRARIX.ConcreteBending.Management;
using System.Windows.Input;

namespace IXRARIX.ConcreteBending.Controls
{
    /// <summary>
    /// Special tree node for the table report wizard.
    /// </summary>
    public class UIReportTableItem : TreeViewItemBase
    {
        /// <summary>
        /// The table contained.
        /// </summary>
        private readonly IReportTable mTable;
        /// <summary>
        /// Whether setting has rows.
        /// </summary>
        private readonly bool mHasRows;
        /// <summary>
        /// Black text brush.
        /// </summary>
        private static readonly SolidColorBrush mBlackBrush;
        /// <summary>
        /// Gray text brush.
        /// </summary>
        private static readonly SolidColorBrush mGrayBrush;
        /// <summary>
        /// Cursor used when dragging the table.
        /// </summary>
        private static Cursor mCursor;

        /// <summary>
        /// Basic constructor.
        /// </summary>
        /// <param name="table">The table to wrap.</param>
        /// <param name="hasData">Whether the table has rows.</param>
        public UIReportTableItem(IReportTable table, bool hasData)
        {
            mTable = table;
            mHasRows = hasData;

            // All items share one cursor, built from resource bytes by the first instance.
            SetupCursor();
        }

        /// <summary>
        /// Static color initializer.
        /// </summary>
        static UIReportTableItem()
        {
            // One pair of brushes is shared by every item.
            mBlackBrush = new SolidColorBrush(Colors.Black);
            mGrayBrush = new SolidColorBrush(Colors.Gray);
        }

        /// <summary>
        /// Setup the cursor for dragging rows in the viewer.
        /// </summary>
        private void SetupCursor()
        {
            if (mCursor == null)
            {
                mCursor = new System.Windows.Input.Cursor(new System.IO.MemoryStream(IXRARIX.ConcreteBending.Properties.Resources.GenMesh));
            }
        }

        /// <summary>
        /// Get the table reference.
        /// </summary>
        public IReportTable Table
        {
            get { return mTable; }
        }

        /// <summary>
        /// Get the title for display.
        /// </summary>
        public string Title
        {
            get
            {
                // A table without rows gets a suffix pointing to the filters, together with the
                // gray brush and gray icon below.
                if (!mHasRows)
                {
                    return Table.Title + " (Empty, Check Filters)";
                }
                return Table.Title;
            }
        }

        /// <summary>
        /// Get the description for display.
        /// </summary>
        public string Description
        {
            get { return Table.Description; }
        }

        /// <summary>
        /// Get the text brush color.
        /// </summary>
        public SolidColorBrush TextBrush
        {
            get 
            {
                if (!mHasRows)
                {
                    return mGrayBrush;
                }
                return mBlackBrush; 
            }
        }

        /// <summary>
        /// Get the image source for the table.
        /// </summary>
        public string Image
        {
            get 
            {
                if (!mHasRows)
                {
                    // Pack URIs resolve to images compiled into the ConcreteBending assembly.
                    return "pack://application:,,,/ConcreteBending;component/Resources/Reports/reporttable_gray.png";
                }
                return "pack://application:,,,/ConcreteBending;component/Resources/Reports/reporttable.png"; 
            }
        }

        /// <summary>
        /// Get the cursor to use when dragging the table (row) onto the viewer.
        /// </summary>
        public Cursor Cursor
        {
            get { return mCursor; }
        }
    }
}
