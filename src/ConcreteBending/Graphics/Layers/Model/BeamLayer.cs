/*
 * Builds the beam layer of the model view, with a child group that holds beam direction markers
 * under their own filter switch. A filter subscription keeps two things current. On BeamSnapPoints
 * it refreshes snap points on the beam visuals held directly in this layer. On ShowBeamDirection
 * it rebuilds the direction group from MemberDirectionVisuals.
 */
using System.Drawing;
using System.Windows.Media.Media3D;
using IXRARIX.UI.Graphics;
using IXRARIX.ConcreteBending.Data.Structure;
using IXRARIX.ConcreteBending.Filters;
using IXRARIX.ConcreteBending.Management;

namespace IXRARIX.ConcreteBending.Graphics.Layers.Model
{
    public class BeamLayer : GraphicObjectLayer
    {
        public readonly GraphicObjectLayer MeshedMembersGroup;

        public BeamLayer(GraphicObjectLayer parent, ModelFilter filter)
            : base("Beam Layer", filter, "ShowBeams", parent)
        {
            // The direction markers sit in their own group, shown with "ShowBeamDirection".
            MeshedMembersGroup = new GraphicObjectLayer("Beam Directions", filter, "ShowBeamDirection", this);
            filter.PropertyChanged += Filter_PropertyChanged;
        }


        private void Filter_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "BeamSnapPoints":
                    // Beam visuals are looked for among this layer's direct children, unlike
                    // areas, which sit in a subgroup.
                    foreach (Visual3D visual in Children)
                    {
                        if (visual is BeamVisual)
                            ((BeamVisual)visual).UpdateSnapPoints();
                    }

                    break;

                case "ShowBeamDirection":
                    DrawMemberDirection();
                    break;

            }
        }

        public void DrawMemberDirection()
        {
            // Clearing first stops repeated toggles from stacking direction models; after this
            // call the group holds only the one model added below.
            MeshedMembersGroup.Children.Clear();
            ModelVisual3D visual = MemberDirectionVisuals.DrawMeshedMembers();
            MeshedMembersGroup.Children.Add(visual);
        }
    }
}
