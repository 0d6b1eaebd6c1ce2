/*
 * Declares the column line layer for the design view, shown through the ShowColumnLines property
 * of the given design filter.
 */
using System.Windows;
using System.Drawing;
using IXRARIX.UI.Graphics;
using IXRARIX.ConcreteBending.Data.Structure;
using IXRARIX.ConcreteBending.Data.Loads;
using IXRARIX.ConcreteBending.Filters;
using IXRARIX.ConcreteBending.Management;
using PointF = System.Windows.Point;
using RectangleF = System.Windows.Rect;
using SizeF = System.Windows.Size;
using System.Windows.Media.Media3D;

namespace IXRARIX.ConcreteBending.Graphics.Layers.Model
{
    public class ColumnLineLayer : GraphicObjectLayer
    {
        public ColumnLineLayer(GraphicObjectLayer parent, DesignFilter filter)
            : base("Column Line Layer", filter, "ShowColumnLines", parent)
        {
            // The subscription is made on the static DesignFilter.Filter instance, and the handler
            // below has an empty body, so no property change alters this layer.
            DesignFilter.Filter.PropertyChanged += Filter_PropertyChanged;
        }

        private void Filter_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {

        }
    }
}
