/*
 * Shows the report tables the factory offers, grouped in a tree, beside a list of the tables
 * included in the active text report. User actions go to CB.Controller rather than editing either
 * list: double-click, drag from the tree, the Delete key, the remove button, drag reordering and
 * Remove All. ResetLists rebuilds both views from the controller's state. OnChange calls it for
 * project, window and report-table changes, and the filter inspector also calls it. The six group
 * objects are static, so every instance of the control shares them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using IXRARIX.ConcreteBending.Data;
using IXRARIX.ConcreteBending.Data.Reporting;
using static IXRARIX.ConcreteBending.Management.CB;
using IXRARIX.ConcreteBending.Management;
using IXRARIX.UI.Inspector;
using IXRARIX.Data;
using IXRARIX.Data.Report;
using System.Windows.Input;
using System.Windows.Media;
using IXRARIX.UI.Controls;
using ClipboardGraphics = IXRARIX.ConcreteBending.Data.Reporting.ClipboardGraphics;
using IXRARIX.Data.Management;
using Change = IXRARIX.ConcreteBending.Data.Change;

namespace IXRARIX.ConcreteBending.Controls
{
	public partial class ReportListControl : UserControl
	{
		/// <summary>
		/// Static and shared by all instances; ResetLists adds them to the tree once and then only
		/// resets and refills them.
		/// </summary>
		private static UIReportGroup mProjectGroup = new UIReportGroup("Project Tables", TableGroup.Project, true);
		private static UIReportGroup mModelGroup = new UIReportGroup("Structure Tables", TableGroup.Model);
		private static UIReportGroup mLoadGroup = new UIReportGroup("Load Tables", TableGroup.Loads);
		private static UIReportGroup mResultGroup = new UIReportGroup("Result Tables", TableGroup.Results);
		private static UIReportGroup mDesignGroup = new UIReportGroup("Design Tables", TableGroup.Design);
		private static UIReportGroup mGraphicsGroup = new UIReportGroup("Graphics", TableGroup.Graphic);

		/// <summary>
		/// Set by tree selection changes; it is the source for both double-click adds and drags.
		/// </summary>
		private UIReportTableItem mSelectedAvailableItem = null;
		/// <summary>
		/// Non-null only after the left button has moved more than 10 units from the press point;
		/// mouse-up consumes it.
		/// </summary>
		private UIReportTableItem mDraggedItem = null;
		private ListViewDragDropManager<DisplayTable> mIncludedDragDropManager;
		/// <summary>
		/// Cached lazily by TreeViewScrollViewer.
		/// </summary>
		private ScrollViewer m_scrollViewer = null;

		/// <summary>
		/// Wraps an included table for the list; Title appends " (Empty)" when no project is open
		/// or the active report would produce no rows for it.
		/// </summary>
		private class DisplayTable
		{
			private readonly IReportTable m_table;

			public IReportTable Table { get { return m_table; } }

			public DisplayTable(IReportTable table)
			{
				m_table = table;
			}

			public string Title { get { return this.Table.Title + (this.HasRows ? String.Empty : " (Empty)"); } }
			private bool HasRows { get { return CB.Controller.IsProjectOpen && this.Table.WouldGenerateRows(CB.Controller.ActiveTextReport); } }
		}

		public ReportListControl()
		{
			this.InitializeComponent();
			this.Loaded += OnWindowLoaded;
			mTreeView.SelectedItemChanged += OnAvailableTableSelectedItemChanged;
			mTreeView.MouseDoubleClick += OnAvailableTableDoubleClick;

			// Dropping after a reorder raises OnListViewDrop, which pushes the new order to the
			// controller.
			mIncludedDragDropManager = new ListViewDragDropManager<DisplayTable>(mIncludedTablesList, false, false);
			mIncludedTablesList.Drop += OnListViewDrop;

			this.SetTableListInspector();
		}

		private void SetTableListInspector()
		{
			// ResetLists is given as the inspector's callback, so the tree can be rebuilt from the
			// filter.
			mTableListInspector.Inspector = new NotifyInspector(TableListFilter.Instance, ResetLists);
			// Widens the name column to 2.5 times its default.
			mTableListInspector.NameWidth *= 2.5;
		}

		private void ResetLists()
		{
			// The included list is cleared first, so with no project or no active report it stays
			// empty while the tree keeps its previous contents.
			mIncludedTablesList.ItemsSource = new ObservableCollection<DisplayTable>();

			if (CB.Controller.IsProjectOpen)
			{
				IProgramTextReport tr = CB.Controller.ActiveTextReport;
				if (tr == null)
					return; // can't do anything without a report

				// The groups are added only on the first successful reset, because the tree items
				// persist between resets.
				if (mTreeView.Items.Count == 0)
				{
					mTreeView.Items.Add(mProjectGroup);
					mTreeView.Items.Add(mModelGroup);
					mTreeView.Items.Add(mLoadGroup);
					mTreeView.Items.Add(mResultGroup);
					mTreeView.Items.Add(mDesignGroup);
					mTreeView.Items.Add(mGraphicsGroup);
				}

				// Clear the lists
				mProjectGroup.Reset();
				mModelGroup.Reset();
				mLoadGroup.Reset();
				mResultGroup.Reset();
				mDesignGroup.Reset();
				mGraphicsGroup.Reset();

				// Create a dummy text report
				TextReport reportForTest = new TextReport(CB.Controller.Project, ReportStatus.SystemReport);

				// Check each factory table, to see whether it could generate rows
				IReadOnlyList<IReportTable> factoryTables = TableFactory.Instance.Tables;
				bool hasFilters = tr.HasFilters;

				foreach (IReportTable factoryTable in factoryTables)
				{
					// A table that is neither a ReportTable nor a GraphicTable stays false here
					// unless ShowAll forces it in.
					bool couldGenerateRows = false;
					if (factoryTable is ReportTable)
					{
						couldGenerateRows = (factoryTable as ReportTable).WouldGenerateRows(reportForTest);
					}
					else if (factoryTable is GraphicTable)
						couldGenerateRows = factoryTable.WouldGenerateRows(tr);
					// With the "All" filter, every factory table is listed regardless of the test
					// above.
					if (TableListFilter.Instance.ShowAll)
						couldGenerateRows = true; // Filter off

					if (couldGenerateRows)
					{
						// The second flag, based on the active report, goes to the group
						// separately from whether the table is listed at all.
						bool currentlyGeneratesRows = factoryTable.WouldGenerateRows(tr);

						switch (factoryTable.Group)
						{
							case TableGroup.Project:
								mProjectGroup.Add(factoryTable, currentlyGeneratesRows);
								break;

							case TableGroup.Model:
								mModelGroup.Add(factoryTable, currentlyGeneratesRows);
								break;

							case TableGroup.Loads:
								mLoadGroup.Add(factoryTable, currentlyGeneratesRows);
								break;

							case TableGroup.Results:
								mResultGroup.Add(factoryTable, currentlyGeneratesRows);
								break;

							case TableGroup.Design:
								mDesignGroup.Add(factoryTable, currentlyGeneratesRows);
								break;

							case TableGroup.Graphic:
								// A ClipboardGraphics factory entry is replaced by a new instance
								// holding the image on the clipboard at the moment of the reset.
								if (factoryTable is ClipboardGraphics)
									mGraphicsGroup.Add(new ClipboardGraphics(TabbedWindowFrame.ClippedImageName + "(clipboard)", Clipboard.GetImage()),
										currentlyGeneratesRows);
								else
									mGraphicsGroup.Add(factoryTable, currentlyGeneratesRows);
								break;
						}
					}
				}

				// Restore the expanded state of each group
				mProjectGroup.RestoreExpandedState(this.ShouldExpand(tr, TableGroup.Project));
				// Each group's expansion is decided by ShouldExpand against the active report.
				mModelGroup.RestoreExpandedState(this.ShouldExpand(tr, TableGroup.Model));
				mLoadGroup.RestoreExpandedState(this.ShouldExpand(tr, TableGroup.Loads));
				mResultGroup.RestoreExpandedState(this.ShouldExpand(tr, TableGroup.Results));
				mDesignGroup.RestoreExpandedState(this.ShouldExpand(tr, TableGroup.Design));
				mGraphicsGroup.RestoreExpandedState(this.ShouldExpand(tr, TableGroup.Graphic));

				mIncludedTablesList.ItemsSource = new ObservableCollection<DisplayTable>(tr.IncludedTables.Select(t => new DisplayTable(t)));
			}
		}

		/// <summary>
		/// Always true under the "Tables With Data" filter. Under "All", true only if some factory
		/// table in the group would produce rows for the active report. For example, if no Design
		/// table would, the Design group gets false.
		/// </summary>
		private bool ShouldExpand(IProgramTextReport tr, TableGroup groupType) =>
			!TableListFilter.Instance.ShowAll ||
			TableFactory.Instance.Tables.Where(t => t.Group == groupType).Any(t => t.WouldGenerateRows(tr));

		/// <summary>
		/// Does nothing without an open project and active report; change types not listed below
		/// are ignored.
		/// </summary>
		public void OnChange(Change change)
		{
			if (CB.Controller.IsProjectOpen)
			{
				if (CB.Controller.ActiveTextReport == null)
					return; // can't do anything without a report

				switch (change.Type)
				{
					case ChangeType.Project:
					case ChangeType.Window:
					case ChangeType.ReportTables:
					case ChangeType.ReportTableAdded:
					case ChangeType.ReportTableRemoved:
					case ChangeType.ReportTablesRearranged:
					case ChangeType.ReportTableChanged:
					case ChangeType.ReportCreated:
						this.ResetLists();
						break;
				}
			}
		}

		/// <summary>
		/// Only asks the controller to remove the table; the list itself is rebuilt later when
		/// OnChange sees the report-table change.
		/// </summary>
		private void RemoveReport(DisplayTable table)
		{
			if (table?.Table != null)
				CB.Controller.ActiveReportRemoveTable(table.Table);
		}

		private void OnWindowLoaded(object sender, RoutedEventArgs e)
		{
			// Dropping onto the tree removes the selected included table, so dragging a table back
			// from the list acts as removal.
			mTreeView.Drop += new DragEventHandler(mTreeView_Drop);
			mTreeView.AllowDrop = true;
			this.KeyUp += ReportListControl_KeyUp;

		}

		// Remove report tables by pressing the Delete key.
		private void ReportListControl_KeyUp(object sender, KeyEventArgs e)
		{
			if (mIncludedTablesList.SelectedItem != null && e.Key == Key.Delete) 
				this.RemoveReport(mIncludedTablesList.SelectedItem as DisplayTable);
		}


		private void mTreeView_Drop(object sender, DragEventArgs e)
		{
			// Handled the case where the item is dropped on the tree.
			if (mIncludedTablesList.SelectedItem != null)
				this.RemoveReport(mIncludedTablesList.SelectedItem as DisplayTable);
			// Marked handled so the drop is not processed further.
			e.Handled = true;
		}


		/// <summary>
		/// Looks for the ScrollViewer as the first child of the tree's first visual child; the
		/// lookup is retried on each access until it finds one.
		/// </summary>
		private ScrollViewer TreeViewScrollViewer
		{
			get
			{
				if (m_scrollViewer == null)
				{
					DependencyObject border = VisualTreeHelper.GetChild(mTreeView, 0);
					if (border != null)
						m_scrollViewer = VisualTreeHelper.GetChild(border, 0) as ScrollViewer;
				}

				return m_scrollViewer;
			}
		}

		private void OnAvailableTableMouseMove(object sender, MouseEventArgs e)
		{
			if (e.LeftButton == MouseButtonState.Pressed)
			{
				Point mousePosition = e.GetPosition(this);

				// Position is relative to this control; a press to the right of the viewport
				// width, on the vertical scroll bar, does not start a drag.
				if (TreeViewScrollViewer.VerticalScrollBarVisibility == ScrollBarVisibility.Hidden || mousePosition.X < TreeViewScrollViewer.ViewportWidth) // Don't special-case when mouse over scroll bar
				{
					// The drag threshold is 10 units on either axis. A press at (100,50) moved to
					// (105,62) starts a drag, because the Y difference is 12.
					if ((Math.Abs(mousePosition.X - mLastMouseDown.X) > 10.0d || Math.Abs(mousePosition.Y - mLastMouseDown.Y) > 10.0d)
						&& mSelectedAvailableItem != null)
					{
						mDraggedItem = mSelectedAvailableItem;
						this.Cursor = mDraggedItem.Cursor;
						// Capturing the mouse lets the tree receive the mouse-up even when it is
						// released over the report view.
						mTreeView.CaptureMouse();
					}
				}
			}
			else
			{
				mDraggedItem = null;
			}
		}

		/// <summary>
		/// Updated only by left-button presses.
		/// </summary>
		Point mLastMouseDown;

		private void OnAvailableTableMouseDown(object sender, MouseButtonEventArgs e)
		{
			if (e.ChangedButton == MouseButton.Left)
			{
				mLastMouseDown = e.GetPosition(this);
			}
		}

		private void OnAvailableTableMouseUp(object sender, MouseButtonEventArgs e)
		{
			if (mDraggedItem != null)
			{
				mTreeView.ReleaseMouseCapture();
				this.Cursor = Cursors.Arrow;

				if (mDraggedItem != null)
				{
					IReportTable table = mDraggedItem.Table;
					// The insert position comes from the active ReportView's TableAtMousePosition;
					// -1 is used when the active view is not a ReportView.
					ReportView rt = (Application.Current.MainWindow as MainWindow).TabbedWindowFrame.ActiveView as ReportView;
					int targetTable = -1;
					if (rt != null)
						targetTable = rt.TableAtMousePosition;
					CB.Controller.ActiveReportAddTable(table, targetTable);
				}
			}

			// Cleared in every case, so a plain click without dragging leaves no pending drag.
			mDraggedItem = null;
		}

		private void OnAvailableTableDoubleClick(object sender, MouseButtonEventArgs e)
		{
			if (mSelectedAvailableItem != null)
			{
				// Passes -1 as the index, as a drop outside a report view does.
				CB.Controller.ActiveReportAddTable(mSelectedAvailableItem.Table, -1);
				e.Handled = true;
			}
		}

		private void OnAvailableTableSelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
		{
			// Selecting a group node, or anything other than a table item, leaves
			// mSelectedAvailableItem null.
			e.Handled = true;
			mSelectedAvailableItem = null;

			UIReportTableItem item = mTreeView.SelectedItem as UIReportTableItem;
			if (item != null)
			{
				mSelectedAvailableItem = item;
			}
		}

		private void OnIncludedTableSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// Makes the report's active table follow the list selection, identified by title.
			if (mIncludedTablesList.SelectedItem is DisplayTable table)
				CB.Controller.SetActiveReportTable(table.Table.Title);
		}

		private void OnRemoveTable(object sender, RoutedEventArgs e)
		{
			if (sender is Button)
			{
				object dc = (sender as FrameworkElement).DataContext;
				// The button's DataContext is its row item; the index lookup confirms the item
				// belongs to this list.
				int index = mIncludedTablesList.Items.IndexOf(dc);
				if (index >= 0)
				{
					DisplayTable table = mIncludedTablesList.Items[index] as DisplayTable;
					if (table != null)
						this.RemoveReport(table);
				}
			}
		}

		// Perform the rearrange on drop
		private void OnListViewDrop(object sender, DragEventArgs e)
		{
			// bail if no effect (not really needed in WPF, as the event is only triggered if AllowedEffects is set)
			if (e.Effects == DragDropEffects.None)
				return;
			else if (sender == mIncludedTablesList) // Drag-drop rearraging included tables
			{
				// Only drops from a reorder drag count; the bound collection's current order is
				// sent to the controller as the new table order.
				if (mIncludedDragDropManager.IsDragInProgress)
				{
					if (mIncludedTablesList.ItemsSource is ObservableCollection<DisplayTable> list)
						CB.Controller.ActiveReportRearrangeTables(list.Select(t => t.Table).ToList());
				}
			}
		}

		private void OnIncludedTablesContextMenuOpening(object sender, ContextMenuEventArgs e)
		{
			// Create the context menu when it is opened.
			this.ContextMenu = new ContextMenu();
			ContextMenu menu = this.ContextMenu;
			menu.Items.Clear();

			MenuItem menuItemRemoveAll = new MenuItem() { Header = "Remove All Tables" };
			menuItemRemoveAll.Click += OnRemoveAllTables;
			menu.Items.Add(menuItemRemoveAll);
			this.ContextMenu.IsOpen = true;
			this.ContextMenu.StaysOpen = true;
		}

		private void OnRemoveAllTables(object sender, RoutedEventArgs e)
		{
			// Rearranging to an empty list is how all tables are removed.
			CB.Controller.ActiveReportRearrangeTables(new List<IReportTable>());
		}

		/// <summary>
		/// Keeps the bound item's IsExpanded in step with a collapse done in the tree.
		/// </summary>
		private void OnCollapsed(object sender, RoutedEventArgs e)
		{
			// Uncheck property value of collapsed tree view item
			if (e.OriginalSource is TreeViewItem)
				if ((e.OriginalSource as TreeViewItem).DataContext is TreeViewItemBase item)
					item.IsExpanded = false;
		}

		/// <summary>
		/// Singleton settings object shown by the inspector; it starts on WithData, so by default
		/// only tables passing the availability test are listed.
		/// </summary>
		private class TableListFilter : UIObject
		{
			static readonly TableListFilter msInstance = new TableListFilter();
			/// <summary>
			/// Display labels the inspector shows for the ShowType values.
			/// </summary>
			static readonly IReadOnlyDictionary<string, Enum> ShowMap = new Dictionary<string, Enum>()
			{
				{ "All", ShowSelection.All },
				{ "Tables With Data", ShowSelection.WithData },
			};
			public enum ShowSelection
			{
				All,
				WithData,
			}

			[Browsable(false)]
			public static TableListFilter Instance { get { return msInstance; } }

			private TableListFilter()
			{
				m_ShowType = ShowSelection.WithData;
			}

			[Browsable(false)]
			public bool ShowAll { get { return this.ShowType == ShowSelection.All; } }

			private ShowSelection m_ShowType;
			[Browsable(false)]
			public ShowSelection ShowType { get { return m_ShowType; } set { m_ShowType = value; } }

			public override IReadOnlyDictionary<string, Enum> EnumConverter(string propertyName)
			{
				// Only ShowType gets the custom labels; other properties use the base mapping.
				if (propertyName == nameof(ShowType))
					return ShowMap;
				else
					return base.EnumConverter(propertyName);
			}
		}

		/// <summary>
		/// Auto-scrolls while dragging. Within 10 units of the top or bottom edge, each DragOver
		/// event moves the list by 3 units.
		/// </summary>
		private void mIncludedTablesList_DragOver(object sender, System.Windows.DragEventArgs e)
		{
			ListView listView = sender as ListView;
			ScrollViewer _sv = FindVisualChild<ScrollViewer>(mIncludedTablesList);
			double tolerance = 10;
			double verticalPos = e.GetPosition(listView).Y;
			double offset = 3;

			if (verticalPos < tolerance) // Top of visible list?
			{
				_sv.ScrollToVerticalOffset(_sv.VerticalOffset - offset); //Scroll up.
			}
			else if (verticalPos > listView.ActualHeight - tolerance) //Bottom of visible list?
			{
				_sv.ScrollToVerticalOffset(_sv.VerticalOffset + offset); //Scroll down.	
			}
		}

		/// <summary>
		/// Depth-first search that descends into each child before trying its siblings. It returns
		/// the first match, or null when none exists.
		/// </summary>
		public static childItem FindVisualChild<childItem>(DependencyObject obj)
			where childItem : DependencyObject
		{
			for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
			{
				DependencyObject child = VisualTreeHelper.GetChild(obj, i);
				if (child != null && child is childItem)

					return (childItem)child;
				else
				{
					childItem childOfChild = FindVisualChild<childItem>(child);
					if (childOfChild != null)
						return childOfChild;
				}
			}
			return default(childItem);
		}
	}
}
