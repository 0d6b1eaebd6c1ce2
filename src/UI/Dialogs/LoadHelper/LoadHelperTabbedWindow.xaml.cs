/*
 * Runs a modal load-helper dialog with dead/live load tabs and a seismic tab, opened through two
 * static entry points. RunDeadAndLive shows it with default seismic criteria and ignores the
 * result. RunSeismic opens it on the seismic tab and, after OK, returns the risk and criteria read
 * from that tab. The seismic tab is loaded from the criteria passed in only when it is selected,
 * and GetResult returns null if that never happened. Unit-style and precision changes are pushed
 * to every registered UnitTextBox, then to each ILoadPage tab, then to the seismic tab.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using IXRARIX.Core.Units;
using IXRARIX.Core.Units.Support;
using IXRARIX.Data.Load;
using IXRARIX.Data.Load.ASCE7;
using IXRARIX.UI.Controls;
using IXRARIX.UI.Utilities;

namespace IXRARIX.UI.Dialogs.LoadHelper
{
    public partial class LoadHelperTabbedWindow
    {
        private bool mSeismicInitialized;
        private SeismicCriteria mSeismicCriteria;
        private RiskCategory mRisk;
        /// <summary>
        /// Drives both the opening tab and the mutually exclusive DeadAndLiveVisible and
        /// SeismicVisible flags.
        /// </summary>
        private readonly bool _seismicOnly;

        public static void RunDeadAndLive(Window parent)
        {
            new LoadHelperTabbedWindow(parent, SeismicCriteria.Default, RiskCategory.I, false).ShowDialog();
        }

        public static SeismicResult RunSeismic(Window parent, SeismicCriteria seismicCriteria, RiskCategory risk)
        {
            var dialog = new LoadHelperTabbedWindow(parent, seismicCriteria, risk, true);
            // Any DialogResult other than true, such as closing the window, yields null. Only
            // OK_Click sets it to true.
            return dialog.ShowDialog() != true ? null : dialog.GetResult();
        }

        public class SeismicResult
        {
            public SeismicResult(RiskCategory risk, SeismicCriteria seismicCriteria)
            {
                Risk = risk;
                SeismicCriteria = seismicCriteria;
            }

            public RiskCategory Risk { get; }
            public SeismicCriteria SeismicCriteria { get; }
        }

        private LoadHelperTabbedWindow(Window parent, SeismicCriteria seismicCriteria, RiskCategory risk, bool seismicOnly)
        {
            DataContext = this;
            Owner = parent;
            _seismicOnly = seismicOnly;
            InitializeComponent();

            mUnitsCombo.ItemsSource = UnitStyles;
            mUnitsCombo.SelectedItem = SelectedUnitStyle;

            // Registers every UnitTextBox in this window's logical tree in the shared static list.
            // The Closed handler removes exactly these boxes, so a closed dialog's controls do not
            // stay in that list.
            var unitBoxes = new List<UnitTextBox>(GetLogicalChildCollectionList<UnitTextBox>(this));
            UnitsControls.AddRange(unitBoxes);
            Closed += (s, e) => UnitsControls.RemoveAll(unitBoxes.Contains);
            mSeismicInitialized = false;
            mSeismicCriteria = seismicCriteria;
            mRisk = risk;

            if (seismicOnly)
            {
                // Opens on the tab at index 4 when only seismic input is wanted.
                mTabs.SelectedIndex = 4;
            }
        }

        /// <summary>
        /// Returns null if the seismic tab was never selected, or if the tab gives no criteria. The
        /// risk is read before that check but is discarded when the criteria are null.
        /// </summary>
        public SeismicResult GetResult()
        {
            if (!mSeismicInitialized)
            {
                return null;
            }

            var criteria = mSeismicTab.GetCriteria();
            var risk = mSeismicTab.GetRisk();
            if (criteria == null)
            {
                return null;
            }

            return new SeismicResult(risk, criteria);
        }

        public bool DeadAndLiveVisible
        {
            get { return !SeismicVisible; }
        }
        public bool SeismicVisible
        {
            get { return _seismicOnly; }
        }

        /// <summary>
        /// Built fresh on each read; tabs whose content is not an ILoadPage are skipped.
        /// </summary>
        List<ILoadPage> LoadPages
        {
            get
            {
                var pages = new List<ILoadPage>();
                foreach (TabItem item in mTabs.Items)
                {
                    if (item.Content is ILoadPage)
                    {
                        ILoadPage page = (ILoadPage) item.Content;
                        if (page != null)
                        {
                            pages.Add(page);
                        }
                    }
                }
                return pages;
            }
        }

        #region Units
        public string SelectedUnitStyle => Unit.UnitStyle;

        public string PrecisionToolTip => DisplayPrecision.PrecisionTooltip;

        public IEnumerable<string> UnitStyles => Unit.UnitStyleNames;

        private void mUnitsCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Changes the unit style through the static Unit.UnitStyle and then refreshes every
            // unit-aware control in this dialog.
            Unit.UnitStyle = mUnitsCombo.SelectedItem.ToString();
            UpdateUnitControls();
        }

        private void AdjustPrecisionClick(object sender, RoutedEventArgs e)
        {
            UIUtilities.IncrementDecimals();
            UpdateUnitControls();
        }

        /// <summary>
        /// Refresh order is the registered unit text boxes, then each load page, then the seismic
        /// tab with OnChange(false).
        /// </summary>
        private void UpdateUnitControls()
        {
            foreach (var unitsControl in UnitsControls)
            {
                unitsControl.OnUnitsChanged();
            }
            foreach (var loadPage in LoadPages)
            {
                loadPage.UnitChange();
            }
            mSeismicTab.OnChange(false);
        }
        #endregion

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void HelpButton_Click(object sender, RoutedEventArgs e)
        {
            var psi = new System.Diagnostics.ProcessStartInfo("Explorer.exe", "https://help.example/lh/2/index.html#Integration.html");
            var process = new System.Diagnostics.Process {StartInfo = psi};
            process.Start();
            // Marking the event handled stops the click from routing further up the tree.
            e.Handled = true;
        }

        /// <summary>
        /// Static, so the list is shared by every open instance of this dialog. Each instance adds
        /// its own boxes in the constructor and removes them when it closes.
        /// </summary>
        public static List<UnitTextBox> UnitsControls = new List<UnitTextBox>();

        /// <summary>
        /// Walks the logical tree depth-first and yields each matching node before that node's own
        /// descendants. Children that are not DependencyObjects, such as plain strings, are
        /// skipped.
        /// </summary>
        static IEnumerable<T> GetLogicalChildCollectionList<T>(DependencyObject parent) where T : DependencyObject
        {
            foreach (var child in LogicalTreeHelper.GetChildren(parent))
            {
                if (child is DependencyObject)
                {
                    if (child is T)
                    {
                        yield return child as T;
                    }

                    foreach (T t in GetLogicalChildCollectionList<T>(child as DependencyObject))
                    {
                        yield return t;
                    }
                }
            }
        }

        /// <summary>
        /// Runs each time the tab is selected and passes the constructor's criteria and risk every
        /// time. It also marks the tab as initialized, so GetResult will read from it.
        /// </summary>
        private void SeismicTab_Selected(object sender, RoutedEventArgs e)
        {
            mSeismicInitialized = true;
            mSeismicTab.InitializeFromVA(mSeismicCriteria, mRisk);
        }
    }
}
