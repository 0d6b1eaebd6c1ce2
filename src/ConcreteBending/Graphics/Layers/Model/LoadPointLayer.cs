/*
 * Declares the load point layer of the model view, visible through ShowLoadPoints. Its filter
 * handler is subscribed but has an empty body, so filter changes trigger nothing in this class.
 */
using System.Windows.Media.Media3D;
using IXRARIX.UI.Graphics;
using IXRARIX.ConcreteBending.Filters;
using IXRARIX.ConcreteBending.Data.Structure;

namespace IXRARIX.ConcreteBending.Graphics.Layers.Model
{
    public class LoadPointLayer : GraphicObjectLayer
    {
        public LoadPointLayer(GraphicObjectLayer parent, ModelFilter filter)
            : base("Load Point Layer", filter, "ShowLoadPoints", parent)
        {
            filter.PropertyChanged += Filter_PropertyChanged;
        }

        private void Filter_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {

        }
    }
}
