using IXRARIX.Core.Units;
using IXRARIX.Data.Load.ASCE7;
using IXRARIX.UI.Inspector;

namespace IXRARIX.UI.Dialogs.LoadHelper.Seismic
{
    /// <summary>
    /// This class is used to collect all the input parameters for the Seismic Tab of the Load Helper dialog.
    /// </summary>
    public class SeismicTabInput
    {
        /// <summary>
        /// This groups the five Seismic tab inspectors so they can be passed as one argument. Each
        /// property keeps the inspector given here and cannot be reassigned.
        /// </summary>
        public SeismicTabInput(SingleInspector<RiskUI> r, SingleInspector<SiteInfo.Builder> s, SingleInspector<SFRSInfo.Builder> sf, SingleInspector<BuildingInfo.Builder> b, SingleInspector<PeriodInfo.Builder> p)
        {
            RiskInsp = r;
            SiteInsp = s;
            SFRSInsp = sf;
            BuildingInsp = b;
            PeriodInsp = p;
        }

        public SingleInspector<RiskUI> RiskInsp { get; }

        public SingleInspector<SiteInfo.Builder> SiteInsp { get; }

        public SingleInspector<SFRSInfo.Builder> SFRSInsp { get; }

        public SingleInspector<BuildingInfo.Builder> BuildingInsp { get; }

        public SingleInspector<PeriodInfo.Builder> PeriodInsp { get; }
    }
}
