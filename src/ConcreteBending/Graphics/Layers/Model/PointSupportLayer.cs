using IXRARIX.UI.Graphics;
using IXRARIX.ConcreteBending.Filters;
using IXRARIX.ConcreteBending.Data.Structure;

namespace IXRARIX.ConcreteBending.Graphics.Layers.Model
{
    /// <summary>
    /// Layer for point supports; filter changes cause no refresh here.
    /// </summary>
    public class PointSupportLayer : GraphicObjectLayer
    {
        private void Filter_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {

        }
    }
}
