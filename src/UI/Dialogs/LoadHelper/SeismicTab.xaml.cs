/*
 * Hosts the seismic input inspectors and calculated results for one tab, in one of two modes.
 * InitializeFromVA builds inputs from given criteria; InitializeFromLH takes caller-supplied
 * factories. Both modes end up filling the mGetInput and mGetCalc delegates. OnChange is the
 * single refresh path: it optionally rebuilds the input inspectors, then refreshes them,
 * recalculates, and raises change notifications. Results come from CurrentCriteria, which reads
 * the edited builders back out of the input inspectors. GetCriteria returns those criteria to the
 * caller, carrying the calculated SDS and SDC when a successful calculation exists.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using IXRARIX.UI.Dialogs.LoadHelper.Seismic;
using IXRARIX.UI.Graphics.Plotting;
using IXRARIX.Data.Load;
using IXRARIX.Data.Load.ASCE7;
using IXRARIX.UI.Inspector;
using IXRARIX.Core.Licensing;
using IXRARIX.Core.Utility;

namespace IXRARIX.UI.Dialogs.LoadHelper
{
    public partial class SeismicTab : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Start from the defaults and are replaced only by InitializeFromVA. CurrentCriteria
        /// passes them unchanged into every criteria it builds; only GetCriteria swaps in
        /// calculated values.
        /// </summary>
        private double mSDS = SeismicCriteria.Default.SDS;
        private SeismicDesignCategory mSDC = SeismicCriteria.Default.SeismicDesignCategory;
        /// <summary>
        /// Both factories return null until one of the Initialize methods replaces them.
        /// RefreshCalcs treats a null calculation the same as a failed one.
        /// </summary>
        private Func<SeismicTabInput> mGetInput = () => null;
        private Func<SeismicCalculation> mGetCalc = () => null;
        /// <summary>
        /// Latest result of RefreshCalcs; null means nothing has been calculated yet.
        /// </summary>
        private SeismicCalculation mSeismicCalculation = null;



        #region Constructor

        public SeismicTab()
        {
            // Set before InitializeComponent so the XAML bindings resolve against this control's
            // own properties as they load.
            DataContext = this;
            this.InitializeComponent();
        }

        #endregion



        #region Properties

        public Boolean IsStandAlone => !LaunchedFromVA;
        public Boolean LaunchedFromVA { get; private set; } = false;

        /// <summary>
        /// With no calculation, HaveResults and HaveErrors are both false, and Error reports the
        /// not-yet-calculated message.
        /// </summary>
        public Boolean HaveResults => mSeismicCalculation != null && !mSeismicCalculation.HasError;
        public Boolean HaveErrors => mSeismicCalculation?.HasError ?? false;
        public String Error => mSeismicCalculation?.Error ?? "Seismic calculations have not been performed.";

        public String TabItemToolTip => tabToolTip;
        private readonly String tabToolTip = "Additional Seismic Design Criteria and Design Requirement calculations are available in the stand-alone LoadHelper utility. \nTo download, visit www.vendor.example/downloads.";

        #endregion



        #region Public methods

        /// <summary>
        /// Stores SDS and SDC from the criteria and wires the input and calculation factories. It
        /// then calls OnChange(true) so the inspectors are built and a first calculation runs at
        /// once.
        /// </summary>
        public void InitializeFromVA(SeismicCriteria criteria, RiskCategory risk)
        {
            LaunchedFromVA = true;
            mSDS = criteria.SDS;
            mSDC = criteria.SeismicDesignCategory;
            mGetInput = () => InputFromVA(criteria, risk);
            mGetCalc = () => CalcFromVA();

            OnChange(true);
        }
        /// <summary>
        /// Validates the criteria currently in the inspectors. An invalid set becomes a
        /// SeismicCalculation carrying only the error, so RefreshCalcs shows it instead of results.
        /// </summary>
        private SeismicCalculation CalcFromVA()
        {
            var risk = GetRisk();
            var result = CurrentCriteria();
            return result.Error == null 
                ? ASCE716Spec.Instance.SeismicCalculations(risk, result) 
                : new SeismicCalculation(result.Error);
        }
        /// <summary>
        /// Each inspector edits its own builder copied from the criteria. Every edit calls
        /// OnChange(false), which recalculates but keeps these inspectors and their builders.
        /// GetRisk is passed so they can read the risk currently chosen.
        /// </summary>
        private SeismicTabInput InputFromVA(SeismicCriteria criteria, RiskCategory risk)
        {
            var riskInput = new ASCESeismicInspector<RiskUI>(new RiskUI(risk), () => OnChange(false), GetRisk);
            var siteInput = new ASCESeismicInspector<SiteInfo.Builder>(criteria.Site.ToBuilder(), () => OnChange(false), GetRisk);
            var sfrsInput = new ASCESeismicInspector<SFRSInfo.Builder>(criteria.SeismicForceSystem.ToBuilder(), () => OnChange(false), GetRisk);
            var building = new ASCESeismicInspector<BuildingInfo.Builder>(criteria.BuildingInfo.ToBuilder(), () => OnChange(false), GetRisk);
            var period = new ASCESeismicInspector<PeriodInfo.Builder>(criteria.Period.ToBuilder(), () => OnChange(false), GetRisk);
            return new SeismicTabInput(riskInput, siteInput, sfrsInput, building, period);
        }

        /// <summary>
        /// Only stores the delegates and does not call OnChange, so nothing is shown until
        /// OnChange(true) is called.
        /// </summary>
        public void InitializeFromLH(Func<SeismicTabInput> getInput, Func<SeismicCalculation> calc)
        {
            mGetInput = getInput;
            mGetCalc = calc;
        }

        /// <summary>
        /// Falls back to RiskCategory.II when the risk inspector is unset or holds some other
        /// inspector type.
        /// </summary>
        public RiskCategory GetRisk() => (mRiskInspector.Inspector as SingleInspector<RiskUI>)?.Single.Risk ?? RiskCategory.II;
        /// <summary>
        /// An invalid set shows a warning and returns null. Without a successful calculation, the
        /// criteria keep the stored SDS and SDC; otherwise both are replaced by the calculated
        /// design category values.
        /// </summary>
        public SeismicCriteria GetCriteria()
        {
            var current = CurrentCriteria();
            if (current.Error != null)
            {
                MessageBoxLink.ShowWarning(current.Error, Product.Information.Name);
                return null;
            }
            return mSeismicCalculation?.HasError ?? true
                ? (SeismicCriteria)current 
                : current.Item.WithSDS(mSeismicCalculation.SDC.SDS).WithSDC(mSeismicCalculation.SDC.SDC);
        }

        /// <summary>
        /// Order matters: the inspectors must exist before CurrentCriteria reads them during the
        /// recalculation. Bindings are raised last so the derived properties see the new result.
        /// </summary>
        public void OnChange(Boolean isProject)
        {
            if (isProject) { BuildInspectors(); }
            RefreshInput();
            RefreshCalcs();
            UpdateBindings();
        }

        #endregion
       
       
       
        #region Private methods

        /// <summary>
        /// Replaces all five input inspectors with new ones from mGetInput. With the VA factory,
        /// these hold fresh builders copied from the original criteria.
        /// </summary>
        private void BuildInspectors()
        {
            var input = mGetInput();
            mRiskInspector.Inspector = input.RiskInsp;
            mSiteInfoInspector.Inspector = input.SiteInsp;
            mSFRSInspector.Inspector = input.SFRSInsp;
            mBuildingInfo.Inspector = input.BuildingInsp;
            mPeriodInfoInspector.Inspector = input.PeriodInsp;
            SetInputInspectorNameWidths();
        }
        private void SetInputInspectorNameWidths()
        {
            mRiskInspector.NameWidth = 200;
            mSiteInfoInspector.NameWidth = 200;
            mSFRSInspector.NameWidth = 200;
            mBuildingInfo.NameWidth = 200;
            mPeriodInfoInspector.NameWidth = 200;
        }
        private void RefreshInput()
        {
            mRiskInspector.Inspector?.Refresh();
            mSiteInfoInspector.Inspector?.Refresh();
            mSFRSInspector.Inspector?.Refresh();
            mBuildingInfo.Inspector?.Refresh();
            mPeriodInfoInspector.Inspector?.Refresh();
        }

        /// <summary>
        /// A null result or one with HasError clears every result view. Otherwise the inspectors,
        /// forces grid and spectrum graph are filled from the new result.
        /// </summary>
        private void RefreshCalcs()
        {
            mSeismicCalculation = mGetCalc();
            if (mSeismicCalculation?.HasError ?? true)
            {
                ClearResultsAndSetError();
                return;
            }
            UpdateResults();
        }
        /// <summary>
        /// The bound properties are computed getters that raise nothing themselves, so each one is
        /// announced here after every change.
        /// </summary>
        private void UpdateBindings()
        {
            OnPropertyChanged(nameof(IsStandAlone));
            OnPropertyChanged(nameof(LaunchedFromVA));
            OnPropertyChanged(nameof(HaveResults));
            OnPropertyChanged(nameof(HaveErrors));
            OnPropertyChanged(nameof(Error));
            OnPropertyChanged(nameof(TabItemToolTip));
            mForcesDG.UpdateBindings();
        }

        /// <summary>
        /// Empties all result inspectors and the forces grid, then switches to result tab index 6.
        /// </summary>
        private void ClearResultsAndSetError()
        {
            mDesignCategoryInspector.Inspector = null;
            mResponseCoeffInspector.Inspector = null;
            mBaseShearInspector.Inspector = null;
            mForceInspector.Inspector = null;
            mPeriodInspector.Inspector = null;
            mSpectrumInspector.Inspector = null;
            mForcesDG.ClearResults();
            mResultTabs.SelectedIndex = 6;
        }

        private void UpdateResults()
        {
            SetResultInspectors();
            mForcesDG.UpdateResults(mSeismicCalculation.Fx.Forces);
            SetResponseSpectrum();
            // Moves off tab index 6 to tab 0 only when that tab is showing, so any other tab the
            // user picked stays selected.
            if (mResultTabs.SelectedIndex == 6) { mResultTabs.SelectedIndex = 0; }
        }
        private void SetResultInspectors()
        {
            mDesignCategoryInspector.Inspector = new SingleInspector(mSeismicCalculation.SDC);
            mDesignCategoryInspector.NameWidth = 200;

            mResponseCoeffInspector.Inspector = new SingleInspector(mSeismicCalculation.Cs);
            mResponseCoeffInspector.NameWidth = 200;

            mBaseShearInspector.Inspector = new SingleInspector(mSeismicCalculation.V);
            mBaseShearInspector.NameWidth = 200;

            mForceInspector.Inspector = new SingleInspector(mSeismicCalculation.Fx);
            mForceInspector.NameWidth = 200;

            mPeriodInspector.Inspector = new SingleInspector(mSeismicCalculation.T);
            mPeriodInspector.NameWidth = 200;

            mSpectrumInspector.Inspector = new SingleInspector(mSeismicCalculation.Spectrum);
            mSpectrumInspector.NameWidth = 200;

        }
        private void SetResponseSpectrum()
        {
            mSeismicCalculation.Spectrum.GetPoints(out var x, out var y);
            // Spectrum points are drawn with period on the x axis and response acceleration on the
            // y axis, with an empty title.
            mGraph.UpdateGraph(x, y, "", "Period, T (s)", "Response Acceleration, Sa (g)", true);
        }

        /// <summary>
        /// An inspector that is missing or of another type contributes null for its part, leaving
        /// SeismicCriteria.IsValid to report it. A validation error is returned in place of the
        /// criteria.
        /// </summary>
        private Return<SeismicCriteria> CurrentCriteria()
        {
            var siteInfo = (mSiteInfoInspector.Inspector as SingleInspector<SiteInfo.Builder>)?.Single.ToImmutable();
            var sfrs = (mSFRSInspector.Inspector as SingleInspector<SFRSInfo.Builder>)?.Single.ToImmutable();
            var building = (mBuildingInfo.Inspector as SingleInspector<BuildingInfo.Builder>)?.Single.ToImmutable();
            var period = (mPeriodInfoInspector.Inspector as SingleInspector<PeriodInfo.Builder>)?.Single.ToImmutable();

            var result = new SeismicCriteria(mSDS, mSDC, siteInfo, sfrs, building, period);

            var error = result.IsValid();

            return error != null ? (Return<SeismicCriteria>)error : result;
        }

        #endregion



        #region Event Handlers

        private async void ResponseSpectrumTab_Selected(Object sender, RoutedEventArgs e)
        {
            // We have to wait for the UI to be selected to ensure the graph width is set
            await Dispatcher.BeginInvoke(new Action(() => { }), System.Windows.Threading.DispatcherPriority.ContextIdle);
            SetResponseSpectrum();
        }

        #endregion

        #region INotifyPropertyChanged Implementation

        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(String propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        #endregion

        #region Custom Property Editors

        /// <summary>
        /// Property editor hook: acts only for the LatLongSearch property on a SiteInfo.Builder. It
        /// copies Ss, S1 and TL from the dialog result into the builder; a null result, as from a
        /// cancelled dialog, leaves it unchanged.
        /// </summary>
        public static void SearchLatLongDialog(Data.UIObject uiObj, String propertyName, RiskCategory risk)
        {
            if (propertyName == "LatLongSearch" && uiObj is SiteInfo.Builder siteInfo)
            {
                var result = LatLongDialog.Display(risk, siteInfo.ToImmutable());
                if (result != null)
                {
                    siteInfo.Ss = result.Ss;
                    siteInfo.S1 = result.S1;
                    siteInfo.TL = result.TL;
                }
            }
        }

        #endregion
    }
}
