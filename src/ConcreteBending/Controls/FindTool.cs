using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using IXRARIX.ConcreteBending.Data.Reporting;
using IXRARIX.ConcreteBending.Management;
using IXRARIX.Data;
using IXRARIX.Data.Management;
using IXRARIX.Data.Report;
using Change = IXRARIX.ConcreteBending.Data.Change;

namespace IXRARIX.ConcreteBending.Controls
{
    /// <summary>
    /// The find tool: a tab per model and load table of the project, each a grid of the table's
    /// rows; selecting rows selects their objects. Only the shown tab is kept up to date, and only
    /// while the tool is visible.
    /// </summary>
    public class FindTool : UserControl
    {
        private readonly TabControl mTabs;
        private TextReport mReport;
        private bool mNeedsGeneration;

        public FindTool()
        {
            mTabs = new TabControl();
            var header = new FrameworkElementFactory(typeof(TextBlock));
            header.SetBinding(TextBlock.TextProperty, new Binding());
            mTabs.Resources.Add("TabHeader", new DataTemplate { VisualTree = header });
            mTabs.SelectionChanged += (sender, e) =>
            {
                if (e.OriginalSource == mTabs)
                    ShowActive();
            };
            Content = mTabs;
            mNeedsGeneration = true;
        }

        private FindToolTabItem ActiveTab => mTabs.SelectedItem as FindToolTabItem;

        public void OnChange(Change change, bool isVisible)
        {
            if (change.Type == ChangeType.Project || mReport == null)
                CreateTabs();

            if (change.Type == ChangeType.Selection)
                ActiveTab?.ExternalSelectionChange();
            else if (change.Type != ChangeType.Window)
                mNeedsGeneration = true;

            if (isVisible && mNeedsGeneration)
                ShowActive();
        }

        /// <summary>
        /// Whether the object is a row of the table shown.
        /// </summary>
        public bool IsObjectVisible(BaseData dataItem)
        {
            var table = ActiveTab?.Table;
            return table != null && table.HaveGeneratedRows && table.GeneratedRows.Any(r => r.DataObject == dataItem);
        }

        private void CreateTabs()
        {
            mTabs.Items.Clear();
            mReport = new TextReport(CB.Controller.Project);
            foreach (var table in TableFactory.Instance.Tables.OfType<BaseReportTable>()
                         .Where(t => (t.Group == TableGroup.Model || t.Group == TableGroup.Loads) && t.IsAvailableForProject(CB.Controller.Project)))
            {
                var tab = new FindToolTabItem(mTabs, table, false);
                tab.SetReport(mReport);
                mTabs.Items.Add(tab);
            }
            mTabs.SelectedIndex = mTabs.Items.Count > 0 ? 0 : -1;
            mNeedsGeneration = true;
        }

        private void ShowActive()
        {
            var tab = ActiveTab;
            if (tab == null)
                return;
            tab.Table.Generate(mReport);
            tab.ShowActive();
            mNeedsGeneration = false;
        }
    }
}
