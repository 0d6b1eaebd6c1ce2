/*
 * Provides the inspector for the selected point supports. Edits are committed only as
 * whole-support templates through ModifyPointSupports, and templates are then cleared. When an
 * external change leaves a support's stored mesh refinement out of step with its view model, the
 * wrapped objects are reset.
 */
using System.Collections.Generic;
using System.Linq;
using IXRARIX.ConcreteBending.Management;
using IXRARIX.ConcreteBending.Management.ViewModels.Model;
using IXRARIX.Data;
using IXRARIX.UI.Inspector;

namespace IXRARIX.ConcreteBending.Inspectors.Model
{
    public class PointSupportInspector : BaseInspector<UIPointSupport>
    {
        /// <summary>
        /// Returns null when no project is open or no support is selected.
        /// </summary>
        public static PointSupportInspector TryConstruct()
        {
            var uiPointSupports = GetUIPointSupports();
            if (uiPointSupports.Any())
                return new PointSupportInspector(uiPointSupports);
            else
                return null;
        }

        private static IEnumerable<UIPointSupport> GetUIPointSupports() 
        {
            if (CB.Controller.IsProjectOpen)
                return CB.Controller.Project.PointSupports.Where(s => s.IsSelected).Select(s => new UIPointSupport(s)).ToList();
            else
                return Enumerable.Empty<UIPointSupport>();
        }

        public PointSupportInspector(IEnumerable<UIPointSupport> uiPointSupports) : base(uiPointSupports)
        {
        }

        protected override IEnumerable<UIPointSupport> GetUIObjects()
        {
            return GetUIPointSupports();
        }

        public override void OnObjectsModified()
        {
            var modifications = InspectorUtilites.CollectModifiedObjects(mObjects, GetPair);

            // There is no per-property fallback here: with no templates, nothing is sent to the
            // controller.
            if (modifications.Count > 0)
                CB.Controller.ModifyPointSupports(modifications);

            mObjects.ForEach(o => o.ClearTemplates());

            base.OnObjectsModified();
        }

        private ModificationPair<Data.Structure.PointSupport> GetPair(UIPointSupport pointSupport)
        {
            if (pointSupport != null && pointSupport.Template != null)
                return new ModificationPair<Data.Structure.PointSupport>(pointSupport.WrappedSupport, pointSupport.Template);

            return null;
        }

        public override bool HandleChange(Data.Change change)
        {
            if (!base.HandleChange(change))
                return false;

            // Returns true directly when every support's stored Refinement equals its view model's
            // immutable MeshRefinement. If even one support differs, the result of ResetObjects is
            // returned instead.
            return !mObjects.Any(o => o.WrappedSupport.Refinement != o.MeshRefinement.ToImmutable()) || ResetObjects();
        }
    }
}
