/*
 * Holds the area loads of one load case; beyond LoadLayer, it only fixes the layer name to "Area
 * Load" and ties visibility to the ShowAreaLoads filter property.
 */
using System.Windows.Media.Media3D;
using IXRARIX.UI.Graphics;
using IXRARIX.ConcreteBending.Filters;
using IXRARIX.ConcreteBending.Data.Structure;
using IXRARIX.ConcreteBending.Data;
using IXRARIX.ConcreteBending.Data.Loads;
using IXRARIX.ConcreteBending.Management;

namespace IXRARIX.ConcreteBending.Graphics.Layers.Model
{
    public class AreaLoadLayer : LoadLayer
    {
        public AreaLoadLayer(LoadCase sc, GraphicObjectLayer parent)
            : base("Area Load", sc, parent, "ShowAreaLoads")
        {
        }
    }
}
