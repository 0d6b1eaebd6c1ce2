/*
 * Builds the area part of the model view as two child groups: one for vertices, under
 * ShowAreaVertices, and one for areas. The constructor points the Vertex and Area graphics
 * factories at this instance, so vertex and area visuals created afterwards are parented into
 * these groups. A filter subscription rebuilds area snap points when AreaSnapPoints changes.
 */
using System.Drawing;
using System.Windows.Media.Media3D;
using IXRARIX.UI.Graphics;
using IXRARIX.ConcreteBending.Data.Structure;
using IXRARIX.ConcreteBending.Data.Loads;
using IXRARIX.ConcreteBending.Filters;

namespace IXRARIX.ConcreteBending.Graphics.Layers.Model
{
    public class AreaLayer : GraphicObjectLayer
    {
        public readonly GraphicObjectLayer VertexGroup;
        public readonly GraphicObjectLayer AreasGroup;

        public AreaLayer(GraphicObjectLayer parent, ModelFilter filter)
            : base("Area Layer", filter, "ShowAreas", parent)
        {
            VertexGroup = new GraphicObjectLayer("Vertices", filter, "ShowAreaVertices", this);
            // The areas group passes the literal "true" where the vertex group passes a filter
            // property name.
            AreasGroup = new GraphicObjectLayer("Areas", filter, "true", this);
            // These factories are assigned here, so any vertex or area whose visual is built later
            // goes into this layer's groups.
            Vertex.GraphicsFactory = AssignVertexVisual;
            Area.GraphicsFactory = AssignAreaVisual;
            filter.PropertyChanged += Filter_PropertyChanged;
        }

        private void Filter_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "AreaSnapPoints":
                    // Only AreasGroup is scanned, because area visuals are created inside that
                    // group and not as direct children of this layer.
                    foreach (Visual3D visual in AreasGroup.Children)
                    {
                        if (visual is AreaVisual)
                            ((AreaVisual)visual).UpdateSnapPoints();
                    }

                    break;
            }
        }

        private void AssignVertexVisual(Vertex v)
        {
            v.SetVisual(new VertexVisual(v, VertexGroup));
        }

        private void AssignAreaVisual(Area a)
        {
            a.SetVisual(new AreaVisual(a, AreasGroup));
        }
    }
}
