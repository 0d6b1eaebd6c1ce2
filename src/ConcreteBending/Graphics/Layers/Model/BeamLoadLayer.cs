/*
 * Holds the beam loads of one load case; beyond LoadLayer, it only fixes the name to "Beam Load"
 * and ties visibility to the ShowBeamLoads filter property.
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
    public class BeamLoadLayer : LoadLayer
    {
        public BeamLoadLayer(LoadCase sc, GraphicObjectLayer parent)
            : base("Beam Load", sc, parent, "ShowBeamLoads")
        {
        }
    }
}
