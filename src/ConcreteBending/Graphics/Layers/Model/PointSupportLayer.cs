/*
 * Declares the point support layer under ShowPointSupports, with a filter handler that is
 * subscribed but does nothing.
 */
using IXRARIX.UI.Graphics;
using IXRARIX.ConcreteBending.Filters;
using IXRARIX.ConcreteBending.Data.Structure;

namespace IXRARIX.ConcreteBending.Graphics.Layers.Model
{
    public class PointSupportLayer : GraphicObjectLayer
    {
        public PointSupportLayer(GraphicObjectLayer parent, ModelFilter filter)
            : base("Point Support Layer", filter, "ShowPointSupports", parent)
        {
            filter.PropertyChanged += Filter_PropertyChanged;
        }

        private void Filter_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {

        }
    }
}
