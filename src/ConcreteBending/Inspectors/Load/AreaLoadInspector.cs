/*
 * Builds the property inspector for area loads selected in the visible service load case, with
 * each load wrapped in a UIAreaLoad. TryConstruct and GetUIObjects both gather the selection
 * through GetUIAreaLoads, so TryConstruct creates an inspector only when at least one load is
 * selected. When the wrapped loads differ in Type, only the Type row is shown. Edits are collected
 * as original/template pairs and sent to the controller, and then the templates are reset.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IXRARIX.ConcreteBending.Data.Loads;
using static IXRARIX.ConcreteBending.Filters.ModelFilter;
using IXRARIX.ConcreteBending.Management;
using static IXRARIX.ConcreteBending.Management.CB;
using IXRARIX.ConcreteBending.Management.ViewModels.Loads;
using IXRARIX.Data;
using IXRARIX.UI.Inspector;

namespace IXRARIX.ConcreteBending.Inspectors.Load
{
    public class AreaLoadInspector : BaseInspector<UIAreaLoad>
    {
        public static AreaLoadInspector TryConstruct()
        {
            var loads = GetUIAreaLoads();

            if (loads.Any())
            {
                return new AreaLoadInspector(loads, false);
            }

            return null;
        }

        private static IEnumerable<UIAreaLoad> GetUIAreaLoads()
        {
            // Returns an empty sequence when no project is open or no service case is visible. The
            // ToList call materialises the result, so the Any check and the base constructor see
            // the same set of wrappers.
            LoadCase serviceCase = Filters.ModelFilter.Filter.VisibleServiceCase;

            if (CB.Controller.IsProjectOpen && serviceCase != null)
            {
                return serviceCase.AreaLoads.Where(d => d.IsSelected).Select(d => new UIAreaLoad(d)).ToList();
            }

            return Enumerable.Empty<UIAreaLoad>();
        }

        /// <summary>
        /// justBuild is accepted but neither stored nor used in this class.
        /// </summary>
        public AreaLoadInspector(IEnumerable<UIAreaLoad> uiAreaLoads, bool justBuild) : base(uiAreaLoads)
        {

        }

        protected override IEnumerable<UIAreaLoad> GetUIObjects()
        {
            return GetUIAreaLoads();
        }

        protected override List<IXRARIXPropertyInfo> InspectorItems()
        {
            List<IXRARIXPropertyInfo> items = base.InspectorItems();
            // With mixed types the list is cut down to the single row whose ID is "Type".
            if (!AllSameType())
            {
                return items.Where(p => p.ID == "Type").ToList();
            }

            return items;
        }

        private bool AllSameType()
        {
            if (mObjects.Any())
            {
                var first = mObjects[0];
                // This passes only when Type matches the first load. Mixed pressure types are
                // handled by each row's own visibility.
                return mObjects.All(o => o.Type == first.Type);
            }

            // An empty selection counts as all the same type, so the full list is kept.
            return true;
        }

        private IXRARIXPropertyInfoCollection InspectorProp(IXRARIXPropertyInfo prop)
        {
            // Wraps a single property in its own collection, bound to ShowDialog and
            // OnObjectsModified.
            return new IXRARIXPropertyInfoCollection(ShowDialog, OnObjectsModified, new IXRARIXPropertyInfo[] { prop });
        }

        public override void OnObjectsModified()
        {
            var modified =
                InspectorUtilites.CollectModifiedObjects<AreaLoad, UIAreaLoad>(mObjects, GetPair);

            if (modified.Count > 0)
            {
                // ResetTemplate runs only after ModifyLoads has received the pairs. When nothing
                // was modified, the templates are left untouched.
                CB.Controller.ModifyLoads(modified);
                foreach (var ui in mObjects)
                {
                    ui.ResetTemplate();
                }
            }

            base.OnObjectsModified();
        }

        private ModificationPair<AreaLoad> GetPair(UIAreaLoad uiLoad)
        {
            // Pairs the live load with its edited template. A wrapper with no template yields
            // null.
            if (uiLoad != null && uiLoad.Template != null)
            {
                return new ModificationPair<AreaLoad>(uiLoad.WrappedLoad, uiLoad.Template);
            }

            return null;
        }
    }
}
