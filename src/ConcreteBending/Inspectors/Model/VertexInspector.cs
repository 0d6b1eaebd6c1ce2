/*
 * Builds the property inspector for vertices selected in the open project, with each vertex
 * wrapped in a UIVertex. Besides the base rows, it always shows a coordinate-system row. When
 * exactly two vertices are selected, it also shows a read-only distance between them. Edits are
 * collected as original/template pairs and applied through the controller, after which every
 * wrapper's templates are cleared.
 */
using System.Collections.Generic;
using System.Linq;
using static IXRARIX.ConcreteBending.Filters.ModelFilter;
using IXRARIX.ConcreteBending.Management;
using static IXRARIX.ConcreteBending.Management.CB;
using IXRARIX.ConcreteBending.Management.ViewModels.Model;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Units;
using IXRARIX.Data;
using IXRARIX.UI.Inspector;

namespace IXRARIX.ConcreteBending.Inspectors.Model
{
    public class VertexInspector : BaseInspector<UIVertex>
    {
        private readonly ReadOnlyPropertyInfo mVertexDistance;
        private readonly CoordinateProperty mSystem;
        public static VertexInspector TryConstruct()
        {
            var verts = GetUIVerts();
            if (verts.Any())
            {
                return new VertexInspector(verts);
            }

            return null;
        }

        private static IEnumerable<UIVertex> GetUIVerts()
        {
            // There is no service-case filter: any selected vertex in the project is included.
            if (CB.Controller.IsProjectOpen)
            {
                return CB.Controller.Project.Vertices.Where(d => d.IsSelected).Select(d => new UIVertex(d)).ToList();
            }

            return Enumerable.Empty<UIVertex>();
        }

        public VertexInspector(IEnumerable<UIVertex> uiVerts) : base(uiVerts)
        {
            mVertexDistance = new ReadOnlyPropertyInfo("VertexDistance", "Distance",
                "Distance between the selected vertices", "Location", "error");
            mSystem = new CoordinateProperty();
        }

        protected override IEnumerable<UIVertex> GetUIObjects()
        {
            return GetUIVerts();
        }

        public override void OnObjectsModified()
        {
            ModificationSet<Data.Structure.Vertex> modified =
                InspectorUtilites.CollectModifiedObjects<Data.Structure.Vertex, UIVertex>(mObjects, GetPair);
            if (modified.Count > 0)
            {
                CB.Controller.ModifyVertices(modified);
            }

            // Templates are cleared on every wrapper, even when nothing was modified, before the
            // base handler runs.
            mObjects.ForEach(o => o.ClearTemplates());

            base.OnObjectsModified();
        }

        private ModificationPair<Data.Structure.Vertex> GetPair(UIVertex vert)
        {
            // Pairs the live vertex with its edited template. A wrapper with no template yields
            // null.
            if (vert != null && vert.Template != null)
            {
                return new ModificationPair<Data.Structure.Vertex>(vert.WrappedVertex, vert.Template);
            }

            return null;
        }

        protected override List<IXRARIXPropertyInfo> InspectorItems()
        {
            List<IXRARIXPropertyInfo> items = base.InspectorItems();
            // CalcDistance both updates the value and reports whether the row applies, so the
            // distance row is added only for exactly two vertices.
            if (CalcDistance())
            {
                items.Add(mVertexDistance);
            }

            // The coordinate row goes second when other rows exist; otherwise it is the only row.
            if (items.Count > 0)
            {
                items.Insert(1, mSystem);
            }
            else
            {
                items.Add(mSystem);
            }

            return items;
        }

        protected override void RefreshInspectorLevelItems()
        {
            // The return value is not used here; only the value is refreshed, while InspectorItems
            // decides whether the row appears.
            CalcDistance();
            base.RefreshInspectorLevelItems();
        }

        private bool CalcDistance()
        {
            // Measures with the first wrapped vertex's DistanceTo and formats the result in large
            // length units with the unit shown.
            if (mObjects.Count == 2)
            {
                Data.Structure.Vertex first = mObjects[0].WrappedVertex;
                Data.Structure.Vertex second = mObjects[1].WrappedVertex;
                string v = Unit.show(ETUnit.LENGTH_LARGE_UNIT, first.DistanceTo(second), ETUnitFormat.NICE_UNIT, -1,
                    ETShowUnit.SHOW_UNIT);
                mVertexDistance.UpdateValue(v);

                return true;
            }

            return false;
        }
    }
}
