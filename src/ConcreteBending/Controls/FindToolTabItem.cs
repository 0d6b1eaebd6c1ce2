using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

using IXRARIX.ConcreteBending.Data.Reporting;
using IXRARIX.ConcreteBending.Management;
using IXRARIX.Data.Report;
using IXRARIX.Data;

namespace IXRARIX.ConcreteBending.Controls
{
    /// <summary>
    /// Class for table report tab items of the Find Tool.
    /// </summary>
    class FindToolTabItem : TabItem
    {
        /// <summary>
        /// The source of data for the tab.
        /// </summary>
        private TextReport mFindToolReport;
        /// <summary>
        /// The table instance for data.
        /// </summary>
        private ReportTable mTable;
        /// <summary>
        /// The Data Grid instance for the tab.
        /// </summary>
        private readonly DataGrid mDataGrid;
        /// <summary>
        /// The .NET data table instance.
        /// </summary>
        private System.Data.DataTable mDataTable;
        /// <summary>
        /// Prevents handling external selection changes while the selection is changed from this tab.
        /// </summary>
        private bool mInternalSelectionChange;
        /// <summary>
        /// Whether the data grid is being manipulated.
        /// </summary>
        private bool mLoadingTable;
        /// <summary>
        /// If under test do not hook up the selection and double click handlers.
        /// </summary>
        private readonly bool mSuppressMessages;
        /// <summary>
        /// Number tabs made.
        /// </summary>
        private static int mTabCounter;

        /// <summary>
        /// Basic constructor.
        /// </summary>
        /// <param name="parent">The tab control parent.</param>
        /// <param name="table">The viewer table to use as a template for the viewer.</param>
        /// <param name="suppressMessages">If for test use, suppress the selection handlers.</param>
        internal FindToolTabItem(TabControl parent, IReportTable table, bool suppressMessages)
        {
            // The tab works on its own table obtained from CloneDefault, so the sorting, column
            // moves and generation below act on mTable and not on the template passed in.
            mTable = table.CloneDefault();
            // Results tables start with ExtremeFilter.ShowAllDefault instead of whatever filter
            // the template carries.
            if (table.Group == TableGroup.Results)
            {
                mTable.ExtremeFilter = ExtremeFilter.ShowAllDefault;
            }

            Header = table.Title;
            HeaderTemplate = parent.FindResource("TabHeader") as DataTemplate;

            // The TextBox is only placeholder content; SetupGrid replaces it with the grid. The
            // static counter gives each tab a distinct name, e.g. Tab0, Tab1, Tab2.
            TextBox t = new TextBox();
            t.Name = "Tab" + mTabCounter.ToString();
            ++mTabCounter;
            Content = t;

            mSuppressMessages = suppressMessages;
            mDataGrid = new DataGrid();
            SetupGrid();
        }

        /// <summary>
        /// Get the viewer table instance.
        /// </summary>
        public ReportTable Table
        {
            get { return mTable; }
        }

        /// <summary>
        /// Set the report instance for the tab.
        /// </summary>
        /// <param name="report">The report source.</param>
        public void SetReport(ITextReport report)
        {
            mFindToolReport = (TextReport)report;
        }

        /// <summary>
        /// Get the table's data grid.
        /// </summary>
        public DataGrid DataGrid
        {
            get { return mDataGrid; }
        }

        /// <summary>
        /// Setup the data grid for the tab.
        /// </summary>
        internal void SetupGrid()
        {
            mDataGrid.SelectionMode = DataGridSelectionMode.Extended;
            mDataGrid.SelectionUnit = DataGridSelectionUnit.FullRow;

            SolidColorBrush br = Application.Current.TryFindResource("ixrarixVeryLightBackground") as SolidColorBrush;
            // Falls back to light gray when the application resource is missing, so the grid lines
            // always get a brush.
            if (br == null)
            {
                br = Brushes.LightGray;
            }
            mDataGrid.HorizontalGridLinesBrush = br;
            mDataGrid.VerticalGridLinesBrush = br;

            // Under test only the selection and double-click handlers are skipped; sorting and
            // column reordering stay hooked.
            if (!mSuppressMessages)
            {
                mDataGrid.SelectionChanged += new SelectionChangedEventHandler(OnGridRowSelectionChange);
                mDataGrid.PreviewMouseDoubleClick += new MouseButtonEventHandler(OnGridRowDoubleClick);
            }
            
            mDataGrid.Sorting += new DataGridSortingEventHandler(OnGridColumnSort);
            mDataGrid.ColumnReordered += new EventHandler<DataGridColumnEventArgs>(OnGridColumnsArranged);

            mDataGrid.AutoGenerateColumns = true;
            mDataGrid.AutoGeneratingColumn += new EventHandler<DataGridAutoGeneratingColumnEventArgs>(GenerateGridColumns);
            mDataGrid.IsReadOnly = true;

            // Keeps selected rows in the highlight color when the grid loses focus, so a selection
            // made elsewhere stays visible here.
            mDataGrid.Resources.Add(SystemColors.InactiveSelectionHighlightBrushKey, SystemColors.HighlightBrush);
            mDataGrid.Resources.Add(SystemColors.InactiveSelectionHighlightTextBrushKey, Brushes.White);

            this.Content = mDataGrid;

            // Until ShowActive sets the table, GenerateGridColumns leaves headers unchanged.
            mDataTable = null;
        }

        /// <summary>
        /// Callback to change a column header for a better display name.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void GenerateGridColumns(object sender, DataGridAutoGeneratingColumnEventArgs e)
        {
            if (mDataTable != null && mDataTable.Columns.Count > 0)
            {
                string name = e.Column.Header.ToString();

                if (mDataTable.Columns.Contains(name))
                {
                    System.Data.DataColumn dataColumn = mDataTable.Columns[name];
                    if (dataColumn != null)
                    {
                        e.Column.Header = dataColumn.Caption;
                    }
                }
            }
        }

        /// <summary>
        /// Display the data for the active table.
        /// </summary>
        /// <returns>True if the show is successful.</returns>
        internal bool ShowActive()
        {
            // Prevent calling our data row selection handler while
            // changing the grid rows.
            if (mLoadingTable)
            {
                // Re-entry during a load returns true without reloading.
                return true;
            }

            // While set, OnGridRowSelectionChange ignores the selection changes caused by
            // rebinding and reselecting rows.
            mLoadingTable = true;

            // Is there data to grid?
            if (mTable.HaveGeneratedRows)
            {
                mDataTable = mTable.AsDataTable(false, Int32.MaxValue);

                // mDataTable must be assigned before ItemsSource, because binding triggers
                // GenerateGridColumns, which reads it.
                mDataGrid.ItemsSource = mDataTable.DefaultView;

                System.Data.DataRowView fsv = null;
                // Grid rows are expected in GeneratedRows order, since DataItem maps a row to its
                // object by index. The last selected row is the one scrolled to.
                foreach (System.Data.DataRowView drv in mDataGrid.ItemsSource)
                {
                    if (DataItem(drv) != null && DataItem(drv).IsSelected)
                    {
                        mDataGrid.SelectedItems.Add(drv);
                        fsv = drv;
                    }
                }
                if (fsv != null)
                {
                    ScrollIntoView(fsv);
                }
            }

            mLoadingTable = false;

            // Returns false when nothing is generated; the grid keeps whatever it was bound to
            // before.
            return mTable.HaveGeneratedRows;
        }

        /// <summary>
        /// Update the selected rows in the grid if the selection has changed.
        /// </summary>
        internal void ExternalSelectionChange()
        {
            // Selection changes that this tab pushed to the controller come back here and are
            // ignored.
            if (mInternalSelectionChange) { return; }
            if (!mTable.HaveGeneratedRows) { return; }

            mLoadingTable = true;

            // Grid item k is matched to generated row k; rows beyond the grid's item count are
            // skipped. Only the first selected row is scrolled to.
            mDataGrid.UnselectAll();
            int itemIdx = -1;
            bool first = true;
            foreach (TableRow rw in mTable.GeneratedRows)
            {
                ++itemIdx;
                if (itemIdx >= mDataGrid.Items.Count)
                {
                    break;
                }
                if (rw.IsSelected)
                {
                    object item = mDataGrid.Items[itemIdx];
                    if (item != null)
                    {
                        mDataGrid.SelectedItems.Add(item);

                        if (first)
                        {
                            ScrollIntoView(item as System.Data.DataRowView);
                            first = false;
                        }
                    }
                }
            }
            mLoadingTable = false;
        }

        /// <summary>
        /// Callback for when columns are rearranged and need to notify table so it remembers.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        internal void OnGridColumnsArranged(object sender, DataGridColumnEventArgs e)
        {
            // The list is filled with one entry per column first, so it can be written by
            // DisplayIndex in any order.
            List<string> orderList = new List<string>(mDataGrid.Columns.Count);
            foreach (DataGridColumn gc in mDataGrid.Columns)
            {
                orderList.Add(""); // just to get the array sized
            }
            for (int i = 0; i < mDataGrid.Columns.Count; ++i)
            {
                DataGridColumn column = mDataGrid.Columns[i];
                // Entry k gets the header shown at position k. For columns A, B, C with C dragged
                // to the front, the DisplayIndex values are C=0, A=1, B=2, giving [C, A, B].
                // Headers here are captions.
                orderList[column.DisplayIndex] = column.Header.ToString();
            }
            mTable.MoveColumns(orderList);
            ShowActive();
        }

        /// <summary>
        /// Sort the columns.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        internal void OnGridColumnSort(object sender, DataGridSortingEventArgs e)
        {
            // Sorting uses the on-screen position of the clicked column.
            mTable.SortColumn = e.Column.DisplayIndex;
            mTable.ToggleSortOrder();
            // Rows are regenerated and rebound in the table's own order.
            mTable.Generate(mFindToolReport);
            ShowActive();
            // Marking the event handled stops the grid's own sort, which would break the index
            // match between grid rows and GeneratedRows.
            e.Handled = true;
        }

        /// <summary>
        /// Get the Select object for a grid data row.
        /// </summary>
        /// <param name="rv">The grid row.</param>
        /// <returns>The object for that grid row.</returns>
        private IXRARIX.Data.BaseData DataItem(System.Data.DataRowView rv)
        {
            // Relies on grid item index equal to generated row index; returns null outside that
            // range.
            int rIndex = mDataGrid.Items.IndexOf(rv);
            if (rIndex >= 0 && rIndex < mTable.GeneratedRowCount)
            {
                return mTable.GeneratedRows.ElementAt(rIndex).DataObject as IXRARIX.Data.BaseData;
            }
            return null;
        }

        /// <summary>
        /// Update the selected object from a grid row.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        internal void OnGridRowSelectionChange(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // SelectionChanged bubbles; handling it keeps the parent TabControl from taking it as
            // a tab selection change.
            e.Handled = true;
            if (mLoadingTable) { return; }
            List<IXRARIX.Data.BaseData> changes = new List<IXRARIX.Data.BaseData>();
            // With Ctrl held only the rows toggled by this click are sent; otherwise the whole
            // grid selection is sent.
            if (System.Windows.Input.Keyboard.IsKeyDown(Key.LeftCtrl) || System.Windows.Input.Keyboard.IsKeyDown(Key.RightCtrl))
            {
                foreach (System.Data.DataRowView svsAdded in e.AddedItems)
                {
                    IXRARIX.Data.BaseData b = DataItem(svsAdded);
                    if (b != null)
                    {
                        changes.Add(b);
                    }
                }
                foreach (System.Data.DataRowView svsRemoved in e.RemovedItems)
                {
                    IXRARIX.Data.BaseData b = DataItem(svsRemoved);
                    if (b != null)
                    {
                        changes.Add(b);
                    }
                }
            }
            else
            {
                foreach (System.Data.DataRowView svsSelected in mDataGrid.SelectedItems)
                {
                    IXRARIX.Data.BaseData b = DataItem(svsSelected);
                    if (b != null)
                    {
                        changes.Add(b);
                    }
                }
            }
            // Nothing is sent when no row maps to an object, so clearing the grid selection
            // without Ctrl leaves the model selection as is.
            if (changes.Any())
            {
                // The flag makes ExternalSelectionChange ignore the echo of this change.
                mInternalSelectionChange = true;
                IXRARIX.ConcreteBending.Management.CB.Controller.ChangeSelection(changes);
                mInternalSelectionChange = false;
            }
        }

        /// <summary>
        /// Event handler for double clicking a grid row to do a zoom to.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        internal void OnGridRowDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed && e.ClickCount == 1)
            {
                // With several rows selected, SelectedIndex is the first of them, so that row's
                // object is the one zoomed to.
                int rIdx = mDataGrid.SelectedIndex;
                if (rIdx >= 0 && rIdx < mTable.GeneratedRowCount)
                {
                    IXRARIX.Data.BaseData b = mTable.GeneratedRows.ElementAt(rIdx).DataObject as IXRARIX.Data.BaseData;
                    if (b != null)
                    {
                        IXRARIX.ConcreteBending.MainWindow mainWindow = Application.Current.MainWindow as IXRARIX.ConcreteBending.MainWindow;
                        if (mainWindow != null)
                        {
                            mainWindow.ZoomToObject(b);
                        }
                    }
                }
                // Only a left-button press is handled; other clicks pass on to the grid.
                e.Handled = true;
            }
        }

        /// <summary>
        /// Scroll so the row is properly visible.
        /// </summary>
        /// <param name="drv">The row.</param>
        private void ScrollIntoView(System.Data.DataRowView drv)
        {
            mDataGrid.ScrollIntoView(drv);
        }
    }
}
