using IXRARIX.ConcreteBending.Data.Reporting;
using static IXRARIX.ConcreteBending.Management.CB;
using IXRARIX.ConcreteBending.Management;
using IXRARIX.Core.Utility;
using IXRARIX.Data.Report;
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace IXRARIX.ConcreteBending.Dialogs
{
    /// <summary>
    /// This class manages a dialog for selecting rows from a table.
    /// </summary>
    public partial class MultipleSelectionTableDialog : Window
    {
        /// <summary>
        /// The text-based report for holding our table.
        /// </summary>
        BaseTextReport mReport;

        /// <summary>
        /// The table we are working with
        /// </summary>
        ReportTable mTable;

        /// <summary>
        /// The original selection list.
        /// </summary>
        List<string> mOriginalSelection;

        /// <summary>
        /// Construct the dialog.
        /// </summary>
        /// <param name="title">The title of the dialog.</param>
        /// <param name="instructions">The instructions to be displayed to the user.</param>
        /// <param name="table">The table for selection.</param>
        /// <param name="originalSelection">The original objects that were selected in our selection list. Must use a
        /// BaseData object and its name! Value is not changed in this routine</param>
        public MultipleSelectionTableDialog(string title, string instructions, ReportTable table, List<string> originalSelection)
        {
            // Check our inputs.
            Debugging.AssertString(title, "title must be provided");
            Debugging.AssertString(instructions, "instructions must be provided");
            Debugging.AssertObject(table, "table must be provided");
            Debugging.AssertObject(originalSelection, "original selection list must be provided");
            // The report below is built on the current project, so one must be open.
            Debugging.AssertCondition(CB.Controller.IsProjectOpen, "Project must be open");

            InitializeComponent();

            // Create our "report".
            Owner = Application.Current.MainWindow;
            Title = title;
            mInstructions.Content = instructions;
            mReport = new TextReport(CB.Controller.Project, ReportStatus.SystemReport);
            mTable = table;
            mReport.SetSingleTable(table, true);
            // The grid is bound to the table's rows next, so they must already exist once the
            // table is attached to the report.
            Debugging.CheckCondition(mTable.HaveGeneratedRows);

            mOriginalSelection = originalSelection;

            // Allow whole-row extended selection and make it read only and use our "Highlight" brush for both selected and non-winfocus selection.
            mDataGrid.SelectionMode = DataGridSelectionMode.Extended;
            mDataGrid.SelectionUnit = DataGridSelectionUnit.FullRow;
            mDataGrid.IsReadOnly = true;
            // Without this brush, selected rows lose their highlight when the grid loses keyboard
            // focus.
            mDataGrid.Resources.Add(SystemColors.InactiveSelectionHighlightBrushKey, Brushes.LightGreen);

            // Use the data-binding to show our table.
            mDataGrid.ItemsSource = mTable.AsDataTable(false, int.MaxValue).DefaultView;

            // Select the rows in the original selection.
            foreach(DataRowView obj in mDataGrid.ItemsSource)
                if(obj != null)
                {
                    // Rows are matched to the selection by their first column, which must hold the
                    // BaseData name. A row whose first cell is null, empty or not a string is
                    // never preselected.
                    string name = obj.Row.ItemArray[0] as string;
                    if (!string.IsNullOrEmpty(name) && mOriginalSelection.Contains(name))
                        mDataGrid.SelectedItems.Add(obj);
                }
        }

        /// <summary>
        /// When we click on the OK button.
        /// </summary>
        void OKClick(object sender, RoutedEventArgs e)
        {
            // The caller's list is replaced in place only here, so Cancel leaves it untouched.
            // Rows without a string in the first column are left out of the result.
            mOriginalSelection.Clear();
            foreach(DataRowView obj in mDataGrid.SelectedItems)
                if(obj != null)
                {
                    var name = obj.Row.ItemArray[0] as string;
                    if(name != null)
                        mOriginalSelection.Add(name);
                }
            DialogResult = true;
            Close();
        }

        /// <summary>
        /// When we Cancel from our dialog
        /// </summary>
        void CancelClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }
}
