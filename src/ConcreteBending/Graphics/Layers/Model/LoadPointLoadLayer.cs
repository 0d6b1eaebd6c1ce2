/*
 * Holds the point loads of one load case; beyond LoadLayer, it only fixes the name to "Load Point
 * Load" and ties visibility to ShowLoadPointLoads.
 */
using System.Windows.Media.Media3D;
using IXRARIX.UI.Graphics;
using IXRARIX.ConcreteBending.Filters;
using IXRARIX.ConcreteBending.Data.Structure;
using IXRARIX.ConcreteBending.Data.Loads;
using IXRARIX.ConcreteBending.Management;

namespace IXRARIX.ConcreteBending.Graphics.Layers.Model
{
    public class LoadPointLoadLayer : LoadLayer
    {
        public LoadPointLoadLayer(LoadCase sc, GraphicObjectLayer parent)
            : base("Load Point Load", sc, parent, "ShowLoadPointLoads")
        {
        }
    }
}
