/*
 * Shows line supports in the model view under the ShowLineSupports filter property. When the
 * filter raises LineSupportSnapPoints, it refreshes snap points on its line support visuals.
 */
using System.Windows.Media.Media3D;
using IXRARIX.UI.Graphics;
using IXRARIX.ConcreteBending.Filters;

namespace IXRARIX.ConcreteBending.Graphics.Layers.Model
{
    public class LineSupportLayer : GraphicObjectLayer
    {
        public readonly GraphicObjectLayer MeshedMembersGroup;

        public LineSupportLayer(GraphicObjectLayer parent, ModelFilter filter)
            : base("Line Support Layer", filter, "ShowLineSupports", parent)
        {
            filter.PropertyChanged += Filter_PropertyChanged;
        }

        #region Event Handlers

        private void Filter_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "LineSupportSnapPoints":
                    // Only direct children are checked, and the type test skips any visual that is
                    // not a LineSupportVisual.
                    foreach (Visual3D visual in Children)
                    {
                        if (visual is LineSupportVisual)
                            ((LineSupportVisual)visual).UpdateSnapPoints();
                    }

                    break;
            }
        }

        #endregion
    }
}
