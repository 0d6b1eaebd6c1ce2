/*
 * Builds a property inspector over the slab areas selected in the open project, wraps each one in
 * a UIArea, and sends edits back through the controller. When edits arrive, whole-area templates
 * are committed together in one batch. Only when there are none does it fall back to per-area
 * center moves, mesh settings or reinforcement changes, and each of these kinds goes through its
 * own controller call. Templates are cleared after each commit. When more than one area is
 * selected, a read-only total-area row is shown and kept up to date. A rebar-pattern dialog
 * applies one set of optimization patterns to all selected areas and then commits the change.
 */
using System.Collections.Generic;
using System.Linq;
using IXRARIX.ConcreteBending.Data.Structure;
using IXRARIX.ConcreteBending.Management;
using IXRARIX.ConcreteBending.Management.ViewModels.Model;
using IXRARIX.Core.Units;
using IXRARIX.Data;
using IXRARIX.UI.Inspector;
using IXRARIX.UI.Dialogs.Design;
using IXRARIX.Design.Plates.Concrete;
namespace IXRARIX.ConcreteBending.Inspectors.Model
{
    public class AreaInspector : BaseInspector<UIArea>
    {
        readonly ReadOnlyPropertyInfo mTotalArea;
        /// <summary>
        /// Returns null instead of an empty inspector when no project is open or no area is
        /// selected, so callers must check the result.
        /// </summary>
        public static AreaInspector TryConstruct()
        {
            var uiAreas = GetUIAreas();
            if (uiAreas.Any())
                return new AreaInspector(uiAreas);
            else
                return null;
        }

        private static IEnumerable<UIArea> GetUIAreas() 
        {
            // ToList materializes the selection once, so the Any check in TryConstruct and the
            // base constructor both see the same UIArea instances.
            if (CB.Controller.IsProjectOpen)
                return CB.Controller.Project.Areas.Where(d => d.IsSelected).Select(d => new UIArea(d)).ToList();
            else
                return Enumerable.Empty<UIArea>();
        }

        public AreaInspector(IEnumerable<UIArea> uiAreas) : 
            base(uiAreas)
        {
            // Created once here but only listed by InspectorItems for a multi-selection;
            // SetTotalArea fills in its text.
            mTotalArea = new ReadOnlyPropertyInfo("TotalArea", "Total Area", "Cumulative area of all the selected slabs (does not consider overlaps or holes)", 
                "Boundary Size & Shape", "error");
        }

        protected override IEnumerable<UIArea> GetUIObjects()
        {
            return GetUIAreas();
        }

        public override void OnObjectsModified()
        {
            // If any area carries a whole-area Template, those pairs go through ModifyAreas and
            // the per-property branch below is skipped for this pass.
            ModificationSet<Area> modifications = InspectorUtilites.CollectModifiedObjects(mObjects, GetPair);

            if (modifications.Count > 0)
            {
                CB.Controller.ModifyAreas(modifications);
            }
            else
            {
                ModificationSet<Vertex> centerMods = new ModificationSet<Vertex>();
                ModificationSet<Area> meshMods = new ModificationSet<Area>();
                ModificationSet<Area> reinfMods = new ModificationSet<Area>();
                foreach (UIArea area in mObjects)
                {

                    // Each area contributes at most one kind of edit, in priority order: center,
                    // then mesh, then reinforcement. For example, an area with both a new center
                    // and new mesh settings only adds its center move.
                    if (area.TemplateCenter != null)
                        centerMods.Add(ModificationPair.Create(area.Original.Center, area.TemplateCenter));

                    else if (area.MeshSettings.Template != null)
                    {
                        MeshSettings settings = area.MeshSettings.Template;
                        Area oldArea = area.Original;
                        Area newArea = new Area(oldArea) { Mesh = settings };
                        meshMods.Add(ModificationPair.Create(oldArea, newArea));
                    }
                    else
                    {
                        // Reinforcement is rebuilt from the specified parameters and compared with
                        // the stored value, so an area whose reinforcement is unchanged adds no
                        // pair.
                        SlabReinforcement reinforcing = area.SlabReinforcement.ParametersFromSpecified();
                        if (reinforcing != area.Original.SlabReinforcement)
                        {
                            Area oldArea = area.Original;
                            Area newArea = new Area(oldArea) { SlabReinforcement = reinforcing };
                            reinfMods.Add(oldArea, newArea);
                        }
                    }
                }

                // Empty batches are skipped, so the controller only receives calls for kinds of
                // edit that actually occurred.
                if (centerMods.Any())
                    CB.Controller.ModifyVertices(centerMods);

                if (meshMods.Any())
                    CB.Controller.ModifyAreas(meshMods);

                if (reinfMods.Any())
                    CB.Controller.ModifyReinforcingParameters(reinfMods);
            }


            // Runs after either branch, so pending edits are not sent again on the next
            // modification.
            mObjects.ForEach(o => o.ClearTemplates());

            base.OnObjectsModified();
        }

        private ModificationPair<Area> GetPair(UIArea area)
        {
            if (area != null && area.Template != null)
                return new ModificationPair<Area>(area.Original, area.Template);

            return null;
        }

        protected override List<IXRARIXPropertyInfo> InspectorItems()
        {
            List<IXRARIXPropertyInfo> items = base.InspectorItems();
            // With a single area the total row is left out; with two or more it is recomputed
            // before being added.
            if (mObjects.Count > 1)
            {
                SetTotalArea();
                items.Add(mTotalArea);
            }
                
            return items;
        }

        protected override void RefreshInspectorLevelItems()
        {
            SetTotalArea();
            base.RefreshInspectorLevelItems();
        }

        private void SetTotalArea()
        {
            // Gross areas are summed directly, so overlapping slabs are counted twice, as the
            // row's description says.
            double totalArea = mObjects.Sum(area => area.Original.GrossArea);
            string totalAreaAsString = Unit.show(ETUnit.AREA_SMALL_UNIT, totalArea, ETUnitFormat.NICE_UNIT, -1, ETShowUnit.SHOW_UNIT);
            mTotalArea.UpdateValue(totalAreaAsString);
        }

        public override void ShowDialog(string propertyName)
        {
            // Only this property name opens the pattern dialog, but base.ShowDialog still runs for
            // every name, including this one.
            if (propertyName == "RebarPatternDialog")
                SlabRebarPatternDialog();

            base.ShowDialog(propertyName);
        }

        private void SlabRebarPatternDialog()
        {
            // Patterns from all selected areas are merged into one sequence, and each area is
            // flattened according to its own UseOneLayer flag.
            IEnumerable<SlabRebarSet> allSets = mObjects
                .Select(a => a.SlabReinforcement)
                .SelectMany(r => r.OptimizationPatterns.Flat(r.UseOneLayer));
            if (allSets != null)
            {
                OptimizationSets sets = AddRemoveRebarPatterns.Show(allSets, CB.Controller.Project.Criteria.ConcreteCriteria.ShowQuanityPerUnitWidth);
                // A null result from the dialog leaves every area unchanged.
                if (sets == null)
                    return;

                // Every selected area gets the same sets. OnObjectsModified then commits them
                // through the reinforcement branch, unless a template is pending that takes
                // priority.
                foreach (UIArea area in mObjects)
                    area.SlabReinforcement.SetOptimization(sets);

                OnObjectsModified();
            }
        }
    }
}
