/*
 * Shows read-only displacement and force results for the selected members in the result case
 * visible in the result filter. Each selected result is wrapped in a UIMemberResult.
 * InspectorItems then condenses all of them into one displacement summary and one force summary,
 * and displays the properties of a UIMemberResult built from those summaries. Any data change
 * reloads the selection through ResetObjects.
 */
using System.Collections.Generic;
using System.Linq;
using IXRARIX.ConcreteBending.Data.Results;
using IXRARIX.ConcreteBending.Filters;
using static IXRARIX.ConcreteBending.Management.CB;
using IXRARIX.ConcreteBending.Management;
using IXRARIX.ConcreteBending.Management.ViewModels.Results;
using IXRARIX.Core.Engineering.Results;
using IXRARIX.Core.Utility;
using IXRARIX.Data;
using IXRARIX.UI.Dialogs;
using IXRARIX.UI.Inspector;

namespace IXRARIX.ConcreteBending.Inspectors.Results
{
    /// <summary>
    /// Inspector for viewing member results.
    /// </summary>
    public class MemberResultInspector : BaseInspector<UIMemberResult>
    {
        public static MemberResultInspector TryConstruct()
        {
            IEnumerable<UIMemberResult> results = GetUIMemberResults();
            // Returns null instead of an empty inspector when nothing is selected or no case is
            // visible.
            if (results.Any())
            {
                return new MemberResultInspector(results);
            }
            return null;
        }
        private static IEnumerable<UIMemberResult> GetUIMemberResults()
        {
            ResultCase curr = ResultFilter.Filter.VisibleResultCase;
            if (CB.Controller.IsProjectOpen && curr != null)
            {
                var ui = curr.MemberResults.Where(d => d.IsSelected)
                    .Select(d => new UIMemberResult(d)).ToList();
                return ui;
            }
            return Enumerable.Empty<UIMemberResult>();
        }
        public MemberResultInspector(UIMemberResult uiMemberResult)
            : base(uiMemberResult)
        {
        }
        public MemberResultInspector(IEnumerable<UIMemberResult> uiMemberResults)
            : base(uiMemberResults)
        {
        }
        protected override IEnumerable<UIMemberResult> GetUIObjects()
        {
            return GetUIMemberResults();
        }
        public override bool HandleChange(ConcreteBending.Data.Change changeInfo)
        {
            // Reloads the selection on every change, so the list follows the current selection and
            // the visible case.
            return ResetObjects();
        }
        protected override List<IXRARIXPropertyInfo> InspectorItems()
        {
            List<IXRARIXPropertyInfo> items = new List<IXRARIXPropertyInfo>();
            if (mObjects.Count > 0)
            {
                // A single member shows its own name. A multi-selection is labelled "envelope"
                // because the summaries cover every selected member.
                string name = mObjects.Count == 1 ? mObjects[0].MemberName : "envelope";
                // Each summary receives one result set per selected member, so with three members
                // selected both summaries are built from three sets.
                MemberDisplacementSummary displacements = new MemberDisplacementSummary(mObjects.Select(o => o.Displacement.DisplacementResults));
                MemberForceSummary forces = new MemberForceSummary(mObjects.Select(o => o.Force.Results));
                //Change the class that the member result property called (causes it not to refresh.)
                foreach (UIMemberResult o in mObjects)
                {
                    // Each object's CategoriesInvalid callback is pointed at this inspector's
                    // OnCategoriesInvalid before the properties are gathered.
                    o.CategoriesInvalid = OnCategoriesInvalid;
                }
                //Concat the properties
                foreach (IXRARIXPropertyInfo prop in new UIMemberResult(displacements, forces, name).BrowsableProperties())
                {
                    // MemberName is dropped for a multi-selection, and the joined list below takes
                    // its place.
                    if (prop.ID != nameof(UIMemberResult.MemberName) || mObjects.Count == 1)
                    {
                        items.Add(prop);
                    }
                }

                //Show the member being edited.
                if (mObjects.Count > 1)
                {
                    // Member names are joined with ", " into a read-only row placed at the top, so
                    // members M1 and M2 give "M1, M2".
                    string s = "";
                    for (int i = 0; i < mObjects.Count; i++)
                    {
                        s += mObjects[i].MemberName;
                        if (i < mObjects.Count - 1)
                        {
                            s += ", ";
                        }
                    }
                    ReadOnlyPropertyInfo selected = new ReadOnlyPropertyInfo("Members", "Members",
                        "The currently selected results", "Selected", s);
                    items.Insert(0, selected);
                }
            }
            return items;
        }
    }
}
