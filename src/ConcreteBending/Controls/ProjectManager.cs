using System;
using System.Windows.Controls;
using IXRARIX.ConcreteBending.Filters;
using IXRARIX.ConcreteBending.Graphics.Views;
using IXRARIX.ConcreteBending.Inspectors;
using IXRARIX.ConcreteBending.Inspectors.Design;
using IXRARIX.ConcreteBending.Inspectors.Results;
using IXRARIX.Data.Management;
using IXRARIX.UI.Graphics;
using IXRARIX.UI.Graphics.Grids;
using IXRARIX.UI.Inspector;
using Change = IXRARIX.ConcreteBending.Data.Change;

namespace IXRARIX.ConcreteBending.Controls
{
    /// <summary>
    /// The project manager panel: the filter of the view that is shown (the report's tables and
    /// filter for the report), the modify inspector of the selection, the grids, and the columns of
    /// the report table. The filters and controls it holds get each change from here.
    /// </summary>
    public class ProjectManager : UserControl
    {
        /// <summary>
        /// The inspector of the selected objects; popups of its inspectors anchor to it.
        /// </summary>
        public readonly ModifyInspector mModifyControl;
        private readonly ResultInspector mResultControl;
        private readonly DesignInspector mDesignControl;
        private readonly TabItem mModifyTab;

        private readonly ScrollingInspector mFilterInspector;
        private readonly ReportFilterInspector mReportFilter;
        private readonly ReportTableColumns mReportColumns;
        private readonly ScrollingInspector mGridControl;
        private readonly TabItem mViewTab;

        public ProjectManager(MemberView memberGraphView, Action<Change> changeDelegate)
        {
            new MemberGraphFilter(memberGraphView);

            mModifyControl = new ModifyInspector();
            mResultControl = new ResultInspector();
            mDesignControl = new DesignInspector();
            mFilterInspector = new ScrollingInspector();
            mReportFilter = new ReportFilterInspector();
            mReportColumns = new ReportTableColumns();
            GridInspector = new GridInspector(() => changeDelegate(new Change(ChangeType.Window)), true);
            mGridControl = new ScrollingInspector { Inspector = GridInspector };

            mViewTab = new TabItem { Header = "View" };
            var tabs = new TabControl();
            tabs.Items.Add(mViewTab);
            mModifyTab = new TabItem { Header = "Modify", Content = mModifyControl };
            tabs.Items.Add(mModifyTab);
            tabs.Items.Add(new TabItem { Header = "Grids", Content = mGridControl });
            tabs.Items.Add(new TabItem { Header = "Report Columns", Content = mReportColumns });
            Content = tabs;

            ShowFilterOf(BaseGraphics.ActiveViewType);
        }

        public GridInspector GridInspector { get; }

        public void OnChange(Change change)
        {
            ModelFilter.Filter.OnChange(change);
            ResultFilter.Filter.OnChange(change);
            DesignFilter.Filter.OnChange(change);
            MemberGraphFilter.Filter.OnChange(change);

            mModifyControl.OnChange(change);
            mResultControl.OnChange(change);
            mDesignControl.OnChange(change);
            mReportFilter.OnChange(change);
            mReportColumns.OnChange(change);
            GridInspector.OnChange(change.Type == ChangeType.Project);

            if (change is ViewTypeChange viewChange)
                ShowFilterOf(viewChange.Mode);
            mFilterInspector.Inspector?.Refresh();
        }

        /// <summary>
        /// The view tab shows the filter of the given view type, or the report's tables and filter.
        /// </summary>
        private void ShowFilterOf(GraphicMode mode)
        {
            mModifyTab.Content = mode == GraphicMode.Results ? mResultControl : mode == GraphicMode.Design ? (SelectionInspector)mDesignControl : mModifyControl;
            switch (mode)
            {
                case GraphicMode.ReportView:
                    mViewTab.Content = mReportFilter;
                    return;
                case GraphicMode.Results:
                    mFilterInspector.Inspector = new SingleInspector(ResultFilter.Filter);
                    break;
                case GraphicMode.Design:
                    mFilterInspector.Inspector = new SingleInspector(DesignFilter.Filter);
                    break;
                case GraphicMode.MemberGraph:
                    mFilterInspector.Inspector = new SingleInspector(MemberGraphFilter.Filter);
                    break;
                default:
                    mFilterInspector.Inspector = new SingleInspector(ModelFilter.Filter);
                    break;
            }
            mViewTab.Content = mFilterInspector;
        }
    }
}
