using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using IXRARIX.ConcreteBending.Data;
using System.ComponentModel;
using IXRARIX.Data.Report;
using IXRARIX.UI.Inspector;
using System;
using IXRARIX.ConcreteBending.Data.Reporting;
using IXRARIX.Data;
using IXRARIX.Data.UI;
using IXRARIX.ConcreteBending.Management;
using IXRARIX.Data.Management;
using Change = IXRARIX.ConcreteBending.Data.Change;

namespace IXRARIX.ConcreteBending.Controls
{
	/// <summary>
	/// Interaction logic for AvailableTablesControl.xaml
	/// </summary>
	public partial class AvailableTablesControl : UserControl
	{
		private class TableListFilter : UIObject
		{
			static private TableListFilter mInstance = new TableListFilter();

			public enum ShowSelection
			{
				All,
				WithData,
			}
			#region Static Properties

			/// <summary>
			/// The keys are the labels shown in the inspector's drop-down for ShowType.
			/// </summary>
			private static readonly IReadOnlyDictionary<string, Enum> ShowMap =
				new Dictionary<string, Enum>() {
					{"All", ShowSelection.All},
					{"Tables With Data", ShowSelection.WithData},
				};

			#endregion

			#region Class Instance

			/// <summary>
			/// List of controlling preferences.
			/// </summary>
			[Browsable(false)]
			public static TableListFilter Instance
			{
				get { return mInstance; }
			}
			private TableListFilter()
			{
				// The list starts out showing only tables with data.
				ShowType = ShowSelection.WithData;
			}

			#endregion

			#region Properties

			[Browsable(false)]
			public bool ShowAll
			{
				get { return ShowType == ShowSelection.All; }
			}

			private ShowSelection mShowType;

			[Browsable(false)]
			public ShowSelection ShowType
			{
				get
				{
					return mShowType;
				}
				set
				{
					mShowType = value;
				}
			}

			#endregion

			#region Methods

			public override IReadOnlyDictionary<string, Enum> EnumConverter(string propertyName)
			{
				switch (propertyName)
				{
					case "ShowType":
						return ShowMap;
				}
				return base.EnumConverter(propertyName);
			}

			#endregion
		}

		#region Static Members

		static private UIReportGroup mProjectGroup = new UIReportGroup("Project Tables", TableGroup.Project, true);
		static private UIReportGroup mModelGroup = new UIReportGroup("Structure Tables", TableGroup.Model);
		static private UIReportGroup mLoadGroup = new UIReportGroup("Load Tables", TableGroup.Loads);
		static private UIReportGroup mResultGroup = new UIReportGroup("Result Tables", TableGroup.Results);
		static private UIReportGroup mDesignGroup = new UIReportGroup("Design Tables", TableGroup.Design);
		static private UIReportGroup mGraphicsGroup = new UIReportGroup("Graphics", TableGroup.Graphic);

		#endregion

		#region Members

		UIReportTableItem mSelectedAvailableItem = null;
		UIReportTableItem mDraggedItem = null;

		ScrollViewer m_scrollViewer = null;

		private Point mLastMouseDown;

		#endregion

		#region Construction

		/// <summary>
		/// Available Tables List
		/// </summary>
		public AvailableTablesControl()
		{
			InitializeComponent();

			mTreeView.SelectedItemChanged += OnAvailableTableSelectedItemChanged;
			mTreeView.MouseDoubleClick += OnAvailableTableDoubleClick;
			SetTableListInspector();
		}

		private void SetTableListInspector()
		{
			// ResetLists is passed as the callback so that changing the filter in the inspector
			// rebuilds the lists.
			mTableListInspector.Inspector = new NotifyInspector(TableListFilter.Instance, ResetLists);
			mTableListInspector.NameWidth *= 2.5;
		}

		#endregion

		#region ButtonClicks

		/// <summary>
		/// Reset table lists
		/// </summary>
		private void ResetLists()
		{
			if (CB.Controller.IsProjectOpen)
			{
				IProgramTextReport tr = CB.Controller.ActiveTextReport;
				if (tr == null) return;

				// The groups are static and shared, so they are added to the tree only once; later
				// resets just refill their items.
				if (mTreeView.Items.Count == 0)
				{
					mTreeView.Items.Add(mProjectGroup);
					mTreeView.Items.Add(mModelGroup);
					mTreeView.Items.Add(mLoadGroup);
					mTreeView.Items.Add(mResultGroup);
					mTreeView.Items.Add(mDesignGroup);
					mTreeView.Items.Add(mGraphicsGroup);
				}

				// Clearing each group first keeps repeated resets from duplicating entries.
				mProjectGroup.Reset();
                mModelGroup.Reset();
				mLoadGroup.Reset();
				mResultGroup.Reset();
				mDesignGroup.Reset();
				mGraphicsGroup.Reset();

				TextReport globalTextReport = new TextReport(CB.Controller.Project, ReportStatus.SystemReport);

				IReadOnlyList<IReportTable> tables = TableFactory.Instance.Tables;

				bool filterByName = tr.HasFilters;

				foreach (IReportTable t in tables)
				{
					bool hasData = false;

					// Ordinary tables are tested against a system report built over the whole
					// project, so their presence in the list ignores the active report's filters;
					// graphic tables are tested against the active report itself.
					if (t is ReportTable)
					{
						hasData = (t as ReportTable).WouldGenerateRows(globalTextReport);
					}
					else if (t is GraphicTable)
					{
						hasData = t.WouldGenerateRows(tr);
					}

					// IF we are showing all the tables then set hasData to true.  Other wise
					// leave it as it is.
					if (TableListFilter.Instance.ShowAll)
						hasData = true;

					if (hasData)
					{
						// We look into displaying this table, check and see if there is any data.
						bool active = t.WouldGenerateRows(tr);

						switch (t.Group)
						{
							case TableGroup.Project:
								mProjectGroup.Add(t, active);
								break;
							case TableGroup.Model:
								mModelGroup.Add(t, active);
								break;
							case TableGroup.Loads:
								mLoadGroup.Add(t, active);
								break;
							case TableGroup.Results:
								mResultGroup.Add(t, active);
								break;
							case TableGroup.Design:
								mDesignGroup.Add(t, active);
								break;
							case TableGroup.Graphic:
								{
									// If it's the clipboard graphic, put the current clipboard image in for
									// the display.  
									if (t is ClipboardGraphics)
									{
										// A fresh ClipboardGraphics carrying the current clipboard
										// image replaces the factory instance in the list, so the
										// preview reflects the clipboard at the moment of this
										// reset. Clipboard.GetImage returns null when the
										// clipboard holds no image.
										ClipboardGraphics cg = new ClipboardGraphics(TabbedWindowFrame.ClippedImageName + "(clipboard)", Clipboard.GetImage());

										mGraphicsGroup.Add(cg, active);
									}
									else
									{
										mGraphicsGroup.Add(t, active);
									}
								}
								break;
						}
					}
				}

				// Expansion is restored after the groups are refilled so that the new items are
				// visible under expanded groups.
				mProjectGroup.RestoreExpandedState(ShouldExpand(tr, TableGroup.Project));
				mModelGroup.RestoreExpandedState(ShouldExpand(tr, TableGroup.Model));
				mLoadGroup.RestoreExpandedState(ShouldExpand(tr, TableGroup.Loads));
				mResultGroup.RestoreExpandedState(ShouldExpand(tr, TableGroup.Results));
				mDesignGroup.RestoreExpandedState(ShouldExpand(tr, TableGroup.Design));
				mGraphicsGroup.RestoreExpandedState(ShouldExpand(tr, TableGroup.Graphic));
			}
		}

		/// <summary>
		/// When only tables with data are shown, every group expands; when all tables are shown, a
		/// group expands only if at least one of its tables would generate rows for the active
		/// report.
		/// </summary>
		static bool ShouldExpand(IProgramTextReport tr, TableGroup groupType)
		{
			return
			   !TableListFilter.Instance.ShowAll ||
			   TableFactory.Instance.Tables.Where(t => t.Group == groupType).Any(t => t.WouldGenerateRows(tr));
		}
		#endregion

		#region Change

		/// <summary>
		/// Receives a Change.
		/// </summary>
		/// <param name="change">Change received.</param>
		public void OnChange(Change change)
		{
			// Changes are ignored when no project is open or no report is active, since ResetLists
			// needs an active report.
			if (CB.Controller.IsProjectOpen)
			{
				if (CB.Controller.ActiveTextReport == null)
				{
					return;
				}

				switch (change.Type)
				{
					case ChangeType.Project:
					case ChangeType.Window:
					case ChangeType.ProjectOpened:
					case ChangeType.ReportActivated:
					case ChangeType.ReportClosed:
					case ChangeType.ReportCreated:
						{
							ResetLists();
						}
						break;
				}
			}
		}

		#endregion


		#region Available Tables (create drag effect)

		private ScrollViewer TreeViewScrollViewer
		{
			get
			{
				if (m_scrollViewer == null)
				{
					// The ScrollViewer is looked up two levels down the TreeView's template on
					// first use and cached. This assumes the template has been applied; before
					// that, GetChild throws on a visual with no children.
					DependencyObject treeViewChild = System.Windows.Media.VisualTreeHelper.GetChild(mTreeView, 0);
					if (treeViewChild != null)
						m_scrollViewer = System.Windows.Media.VisualTreeHelper.GetChild(treeViewChild, 0) as ScrollViewer;
				}
				
				return m_scrollViewer;
			}
		}

		/// <summary>
		/// Mouse movement over an available item
		/// </summary>
		/// <param name="sender">Event source.</param>
		/// <param name="e">Mouse Event Arguments.</param>
		private void OnAvailableTableMouseMove(object sender, MouseEventArgs e)
		{
			if (e.LeftButton == MouseButtonState.Pressed)
			{
				Point pnt = e.GetPosition(this);
				// Do not do any drag effects if the mouse is on the scrollbar
				if (TreeViewScrollViewer.VerticalScrollBarVisibility == ScrollBarVisibility.Hidden || pnt.X < TreeViewScrollViewer.ViewportWidth)
				{
					// A drag starts only after the mouse moves more than 10 device-independent
					// units on either axis from the press point, e.g. from (5,5) to (16,5).
					if (Math.Abs(pnt.X - mLastMouseDown.X) > 10.0
						|| Math.Abs(pnt.Y - mLastMouseDown.Y) > 10.0)
					{

						if (mSelectedAvailableItem != null)
						{
							mDraggedItem = mSelectedAvailableItem;
							this.Cursor = mDraggedItem.Cursor;
							// Capturing the mouse lets the mouse-up reach this tree even when the
							// button is released over the report view.
							mTreeView.CaptureMouse();
						}
					}
				}
			}
			else
			{
				// Moving without the left button held cancels any pending drag, for example when
				// the release happened outside while capture was lost.
				mDraggedItem = null;
			}
		}

		/// <summary>
		/// Left mouse button is pressed down on an available item
		/// </summary>
		/// <param name="sender">Event source.</param>
		/// <param name="e">Mouse Event Arguments.</param>
		private void OnAvailableTableMouseDown(object sender, MouseButtonEventArgs e)
		{
			if (e.ChangedButton == MouseButton.Left)
				mLastMouseDown = e.GetPosition(this);
		}

		/// <summary>
		/// Left mouse button is released over an available item
		/// </summary>
		/// <param name="sender">Event source.</param>
		/// <param name="e">Mouse Event Arguments.</param>
		private void OnAvailableTableMouseUp(object sender, MouseButtonEventArgs e)
		{
			if (mDraggedItem != null)
			{
				mTreeView.ReleaseMouseCapture();
				this.Cursor = Cursors.Arrow;
				Point pnt = e.GetPosition(this);
				// The first alternative is subsumed by the trailing mDraggedItem != null, so any
				// release after a drag started adds the table, wherever the mouse is.
				if ((mDraggedItem != null && pnt.X > this.ActualWidth && pnt.Y >= 0.0 && pnt.Y <= this.ActualHeight) ||
					mDraggedItem != null)
				{
					IReportTable selected = mDraggedItem.Table;
					ReportView activeView = (System.Windows.Application.Current.MainWindow as MainWindow).TabbedWindowFrame.ActiveView as ReportView;
					// -1 is passed when no report view is active; the same value is used by
					// double-click.
					int dropIndex = -1;
					if (activeView != null)
						dropIndex = activeView.TableAtMousePosition;
					CB.Controller.ActiveReportAddTable(selected, dropIndex);
				}
			}

			mDraggedItem = null;
		}

		/// <summary>
		/// add table when double click table in available table list
		/// </summary>
		/// <param name="sender">Event source.</param>
		/// <param name="e">Mouse Event Arguments.</param>
		private void OnAvailableTableDoubleClick(object sender, MouseButtonEventArgs e)
		{
			if (mSelectedAvailableItem != null)
			{
				CB.Controller.ActiveReportAddTable(mSelectedAvailableItem.Table, -1);
				e.Handled = true;
			}
		}
		/// <summary>
		/// select table item for further operation
		/// </summary>
		/// <param name="sender">Event source.</param>
		/// <param name="e">Mouse Event Arguments.</param>
		private void OnAvailableTableSelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
		{
			// prevent tree view selections from bubbling up - this saves each of the controls on the Modeling page from having to
			// handle and decline TreeViewSelectionChanged events.
			e.Handled = true;

			// Clearing first means selecting a group header leaves no table selected, so
			// double-click or drag on a header does nothing.
			mSelectedAvailableItem = null;
			UIReportTableItem item = mTreeView.SelectedItem as UIReportTableItem;

			// selection is no longer an table (must have clicked a group header)
			if (item == null)
				return;
			mSelectedAvailableItem = item;
		}

		/// <summary>
		/// Set the IsExpanded state of the tree item to false
		/// without this fix the TreeViewItem IsExpanded state
		/// does not get set back to false when the tree item is
		/// filtered out. 
		/// </summary>
		/// <param name="sender">Event source.</param>
		/// <param name="e">Routed Event Arguments.</param>
		private void OnCollapsed(object sender, RoutedEventArgs e)
		{
			var treeViewItem = e.OriginalSource as TreeViewItem;
			if (treeViewItem == null)
				return;
			var treeViewItemBase = treeViewItem.DataContext as TreeViewItemBase;
			if (treeViewItemBase == null)
				return;

			// This will keep track of the tree state if the tree view 
			// is not filtered.
			treeViewItemBase.IsExpanded = false;
		}

		#endregion
	}

	/// <summary>
	/// Tree node for one table category; its items are cleared and rebuilt on every reset of the
	/// list.
	/// </summary>
	public class UIReportGroup : TreeViewItemBase
	{
		private string mName;
        ObservableCollection<UIReportTableItem> mItems = new ObservableCollection<UIReportTableItem>();
		private TableGroup mGroup;

		/// <summary>
		/// Only the Project group is constructed expanded.
		/// </summary>
		public UIReportGroup(string name, TableGroup group, bool expand = false)
		{
			mName = name;
			mGroup = group;
			IsExpanded = expand; 
		}

		public void Reset()
        {
			mItems.Clear();
        }

		/// <summary>
		/// Reportable group name
		/// </summary>
		public string Name
		{
			get
			{
				return mName;
			}
		}

		/// <summary>
		/// Group image
		/// </summary>
		public string Image
		{
			get
			{
				switch (mGroup)
				{
					case TableGroup.Project:
						return "/ConcreteBending;component/Resources/project-group.png";
					case TableGroup.Model:
						return "/ConcreteBending;component/Resources/modelview.png";
					case TableGroup.Loads:
						return "/ConcreteBending;component/Resources/loadgroup.png";
					case TableGroup.Results:
						return "/ConcreteBending;component/Resources/resultview.png";
					case TableGroup.Design:
						return "/ConcreteBending;component/Resources/designview.png";
					case TableGroup.Graphic:
						return "/ConcreteBending;component/Resources/membergraph.png";
					default:
						// Unknown groups fall back to the model image.
						return "/ConcreteBending;component/Resources/modelview.png";
				}
			}
		}

		/// <summary>
		/// Reportable group type
		/// </summary>
		public TableGroup Group
		{
			get
			{
				return mGroup;
			}
		}

		/// <summary>
		/// Reportable group child items
		/// </summary>
		public ObservableCollection<UIReportTableItem> ReportItems
		{
			get
			{
				return mItems;
			}
		}

		/// <summary>
		/// Add reportable item to the group
		/// </summary>
		/// <param name="table">reportable item</param>
		/// <param name="hasData">whether the table generates rows for the active report</param>
		public void Add(IReportTable table, bool hasData)
		{
			UIReportTableItem item = new UIReportTableItem(table, hasData);

			mItems.Add(item);
		}
	}
}
