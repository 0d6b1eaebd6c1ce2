/*
 * Inspects one UI object and reports every modification to a caller-supplied callback before the
 * base handling runs. A request for the LatLongSearch property opens a latitude/longitude lookup
 * for SiteInfo builders and copies Ss, S1 and TL from the lookup result.
 */
using System;
using IXRARIX.Data.Load.ASCE7;
using IXRARIX.UI.Inspector;

namespace IXRARIX.UI.Dialogs.LoadHelper.Seismic
{
    public class ASCESeismicInspector<T> : SingleInspector<T> where T : Data.UIObject, new()
    {
        private readonly Action mOnChange;
        private readonly Func<Data.Load.RiskCategory> mRisk;

        public ASCESeismicInspector(T uiObject, Action change, Func<Data.Load.RiskCategory> risk) : base(uiObject)
        {
            mOnChange = change;
            mRisk = risk;
        }

        public override void ShowDialog(string propertyName)
        {
            if (propertyName == "LatLongSearch")
            {
                SearchLatLongDialog();
            }
            // The base ShowDialog still runs for LatLongSearch after the search dialog closes.
            base.ShowDialog(propertyName);
        }

        private void SearchLatLongDialog()
        {
            // The risk delegate is called when the dialog opens, so the risk category current at
            // that moment is used.
            Core.Utility.Debugging.AssertObject(mRisk, "Forgot to set RiskCategory delegate?");
            // Only a SiteInfo.Builder can be searched; any other object type does nothing here.
            var siteInfo = Single as SiteInfo.Builder;
            if (siteInfo != null)
            {
                var result = LatLongDialog.Display(mRisk(), siteInfo.ToImmutable());
                // A null result leaves the site values untouched and raises no modification.
                if (result != null)
                {
                    siteInfo.Ss = result.Ss;
                    siteInfo.S1 = result.S1;
                    siteInfo.TL = result.TL;
                    OnObjectsModified();
                }
            }
        }

        public override void OnObjectsModified()
        {
            // The callback runs before the base notification.
            mOnChange();
            base.OnObjectsModified();
        }
    }
}
