/*
 * Shows the selected report table's columns as a checkable, reorderable list and sends the chosen
 * set back to the controller. OnChange rebuilds the Columns collection through ResetList on
 * project, window, model and report table changes. ResetList puts the included columns first, in
 * the table's order, followed by the remaining available columns unchecked. Checking a box or
 * dropping a dragged row calls ChangeIncludedColumns, which passes the checked columns in their
 * current list order to ActiveReportColumnsChanged, so the list sets both which columns the report
 * includes and their order.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using IXRARIX.Data.Report;
using IXRARIX.ConcreteBending.Management;
using System.Windows;
using IXRARIX.ConcreteBending.Properties;
using System.Linq;
using IXRARIX.ConcreteBending.Data;
using IXRARIX.ConcreteBending.Data.Reporting;
using IXRARIX.UI.Controls;
using IXRARIX.Data.Management;
using Change = IXRARIX.ConcreteBending.Data.Change;

namespace IXRARIX.ConcreteBending.Controls
{
    public partial class ReportTableColumns : UserControl
    {
        /// <summary>
        /// Makes rows of mTableColumnsList draggable to new positions; OnListViewDrop reads its
        /// IsDragInProgress to tell a reorder within this list from other drops.
        /// </summary>
        private ListViewDragDropManager<UITableColumn> mIncludedDragDropManager;

        public ReportTableColumns()
        {
            InitializeComponent();
            // Bindings in the list resolve against this control, where the Columns collection
            // lives.
            mTableColumnsList.DataContext = this;
            Columns = new ObservableCollection<UITableColumn>();

            mIncludedDragDropManager = new ListViewDragDropManager<UITableColumn>(mTableColumnsList);

            // Drag enter and leave set the drop effect that OnListViewDrop checks before acting.
            mTableColumnsList.DragEnter += OnListViewDragEnter;
            mTableColumnsList.DragLeave += OnListViewDragLeave;
            mTableColumnsList.Drop += OnListViewDrop;
        }


        /// <summary>
        /// Project, window, model and report table changes rebuild the list from the selected
        /// table. With no open project or no active text report, the list stays as it was.
        /// </summary>
        public void OnChange(Change change)
        {
            if (CB.Controller.IsProjectOpen)
            {
                IProgramTextReport report = CB.Controller.ActiveTextReport;

                if (report == null)
                {
                    return;
                }

                IReportTable selTable = report.SelectedTable;

                switch (change.Type)
                {
                    case ChangeType.Project:
                    case ChangeType.Window:
                    case ChangeType.ReportTableSelect:
                    case ChangeType.ReportCreated:
                    case ChangeType.ReportTables:
                    case ChangeType.ModelNew:
                    case ChangeType.ModelGet:
                    {
                        ResetList(selTable);
                        break;
                    }
                }
            }
        }


        public ObservableCollection<UITableColumn> Columns { get; set; }


        private void ResetList(IReportTable table)
        {
            Columns.Clear();

            if (table != null)
            {
                mTableTitle.Content = "Columns to Display:";

                //Add included columns.
                foreach (ITableColumn column in table.IncludedColumns)
                {
                    UITableColumn col = new UITableColumn(column, true);
                    Columns.Add(col);
                }

                //Add other available columns.
                foreach (ITableColumn column in table.AvailableColumns)
                {
                    // Skipping included columns lists each column once; for example, included B, A
                    // and available A, B, C give B and A checked, then C unchecked.
                    if (!table.IsColumnIncluded(column))
                    {
                        UITableColumn col = new UITableColumn(column, false);
                        Columns.Add(col);
                    }
                }
            }
            else
            {
                mTableTitle.Content = "None";
            }
        }


        private void OnColumnCheck(object sender, RoutedEventArgs e)
        {
            CheckBox check = sender as CheckBox;

            // Unchecking the last checked column makes ChangeIncludedColumns send nothing, and the
            // box is checked again, so at least one column stays included.
            if ((check != null) && (!ChangeIncludedColumns()))
            {
                check.IsChecked = true;
            }
        }


        /// <summary>
        /// Reads the list in display order, so a drag reorder also changes the report's column
        /// order; returns false without touching the report when nothing is checked.
        /// </summary>
        private bool ChangeIncludedColumns()
        {
            List<ITableColumn> included = new List<ITableColumn>();

            foreach (UITableColumn col in Columns)
            {
                if (col.IsIncluded)
                {
                    included.Add(col.Column);
                }
            }

            if (included.Any())
            {
                CB.Controller.ActiveReportColumnsChanged(included);
                return true;
            }

            return false;
        }


        private void OnListViewDragEnter(object sender, DragEventArgs e)
        {
            e.Effects = DragDropEffects.Move;
        }


        private void OnListViewDragLeave(object sender, DragEventArgs e)
        {
            e.Effects = DragDropEffects.None;
        }


        private void OnListViewDrop(object sender, DragEventArgs e)
        {
            if (e.Effects == DragDropEffects.None)
            {
                return;
            }

            // A drop is reported only while this list's own drag is in progress; the result is
            // ignored here.
            if ((sender == mTableColumnsList) && mIncludedDragDropManager.IsDragInProgress)
            {
                ChangeIncludedColumns();
            }
        }
    }
}
