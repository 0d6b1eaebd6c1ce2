using IXRARIX.ConcreteBending.Data;
using IXRARIX.ConcreteBending.Filters;
using IXRARIX.ConcreteBending.Management;
using IXRARIX.UI.Inspector;
using System.Windows.Controls;


namespace IXRARIX.ConcreteBending.Controls
{
    public partial class ReportFilterInspector : UserControl
    {
        private readonly UIReportFilter mFilter;
        private readonly ReportFilter mTableFilter;


        public ReportFilterInspector()
        {
            InitializeComponent();

            mFilter = new UIReportFilter();
            mReportFilterInspector.Inspector = new SingleInspector(mFilter);
            mTableFilter = new ReportFilter();
            mTableFilterInspector.Inspector = new SingleInspector(mTableFilter);
        }


        /// <summary>
        /// Nothing happens while no project is open. The filter is updated before the inspector
        /// redraws, then the change is passed on to the included tables.
        /// </summary>
        public void OnChange(Change change)
        {
            if (CB.Controller.IsProjectOpen)
            {
                mFilter.OnChange();

                mReportFilterInspector.Inspector.Refresh();
                mTableFilter.OnChange(change);
                mTableFilterInspector.Inspector.Refresh();
                mIncludedTablesControl.OnChange(change);
            }
        }
    }
}
