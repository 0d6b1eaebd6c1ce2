using IXRARIX.ConcreteBending.Data;
using IXRARIX.ConcreteBending.Filters;
using IXRARIX.ConcreteBending.Management;
using IXRARIX.UI.Inspector;
using System.Windows.Controls;


namespace IXRARIX.ConcreteBending.Controls
{
    public partial class ReportFilterInspector : UserControl
    {
        private readonly ReportFilter mFilter;


        public ReportFilterInspector()
        {
            InitializeComponent();

            mFilter = new ReportFilter();
            mReportFilterInspector.Inspector = new NotifyInspector(mFilter, OnFilterEdited);
        }


        /// <summary>
        /// Nothing happens while no project is open. The filter is updated before the inspector
        /// redraws, then the change is passed on to the included tables.
        /// </summary>
        public void OnChange(Change change)
        {
            if (CB.Controller.IsProjectOpen)
            {
                mFilter.OnChange(change);

                mReportFilterInspector.Inspector.Refresh();
                mIncludedTablesControl.OnChange(change);
            }
        }

        /// <summary>
        /// The selected table's extremes are edited in the filter's builder; an edit that differs
        /// from the table's own filter goes to the report.
        /// </summary>
        private void OnFilterEdited()
        {
            var extremes = mFilter.Extremes?.ToImmutable();
            if (extremes != null && extremes != CB.Controller.ActiveTextReport.SelectedTable?.ExtremeFilter)
                CB.Controller.ActiveReportShowExtremes(extremes);
        }
    }
}
