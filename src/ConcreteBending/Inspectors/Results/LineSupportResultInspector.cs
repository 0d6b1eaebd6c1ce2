/*
 * Shows read-only results for the selected line supports in the result case currently visible in
 * the result filter. Objects are gathered only while a project is open and a visible case exists,
 * and any data change rebuilds them through ResetObjects. InspectorItems merges the selection into
 * one set of properties. For a multi-selection it also adds a row listing the selected names.
 */
using System.Collections.Generic;
using System.Linq;
using IXRARIX.ConcreteBending.Data.Results;
using IXRARIX.ConcreteBending.Filters;
using static IXRARIX.ConcreteBending.Management.CB;
using IXRARIX.ConcreteBending.Management;
using IXRARIX.ConcreteBending.Management.ViewModels.Results;
using IXRARIX.Core.Utility;
using IXRARIX.Data;
using IXRARIX.UI.Inspector;

namespace IXRARIX.ConcreteBending.Inspectors.Results
{
    /// <summary>
    /// Inspector for viewing line support results.
    /// </summary>
    public class LineSupportResultInspector : BaseInspector<UILineSupportResult>
    {
        public static LineSupportResultInspector TryConstruct()
        {
            IEnumerable<UILineSupportResult> results = GetUINodeResults();
            // No inspector is made for an empty selection, so callers get null.
            if (results.Any())
            {
                return new LineSupportResultInspector(results);
            }
            return null;
        }
        private static IEnumerable<UILineSupportResult> GetUINodeResults()
        {
            ResultCase curr = ResultFilter.Filter.VisibleResultCase;
            if (CB.Controller.IsProjectOpen && curr != null)
            {
                var ui = curr.LineSupportResults.Where(d => d.IsSelected)
                    .Select(d => new UILineSupportResult(d)).ToList();
                return ui;
            }
            return Enumerable.Empty<UILineSupportResult>();
        }
        public LineSupportResultInspector(IEnumerable<UILineSupportResult> uiNodeResults) : base(uiNodeResults)
        {
        }
        protected override IEnumerable<UILineSupportResult> GetUIObjects()
        {
            return GetUINodeResults();
        }
        public override bool HandleChange(ConcreteBending.Data.Change changeInfo)
        {
            // Every change, whatever its kind, refreshes the objects from the current selection
            // and the visible case.
            return ResetObjects();
        }
        protected override List<IXRARIXPropertyInfo> InspectorItems()
        {
            List<IXRARIXPropertyInfo> items = new List<IXRARIXPropertyInfo>();
            ResultCase c = ResultFilter.Filter.VisibleResultCase;
            // Returns an empty list when nothing is selected or no result case is visible.
            if (mObjects.Count > 0 && c != null)
            {
                //Change the class that the property called (causes it not to refresh.)
                foreach (UILineSupportResult o in mObjects)
                {
                    o.CategoriesInvalid = OnCategoriesInvalid;
                }
                //Concat the properties
                foreach (IXRARIXPropertyInfo prop in new UILineSupportResult(mObjects, false).BrowsableProperties())
                {
                    if (prop.ID != nameof(UILineSupportResult.Name) || mObjects.Count == 1)
                    {
                        items.Add(prop);
                    }
                }

                //Show the line supports being edited.
                if (mObjects.Count > 1)
                {
                    // Names are joined with ", ", so a selection of A, B and C gives "A, B, C".
                    // This row is inserted first in the list.
                    string s = "";
                    for (int i = 0; i < mObjects.Count; i++)
                    {
                        s += mObjects[i].Name;
                        if (i < mObjects.Count - 1)
                        {
                            s += ", ";
                        }
                    }
                    ReadOnlyPropertyInfo selected = new ReadOnlyPropertyInfo("LineSupports", "Line Supports",
                        "The currently selected results", "Selected", s);
                    items.Insert(0, selected);
                }
            }
            return items;
        }
    }
}
