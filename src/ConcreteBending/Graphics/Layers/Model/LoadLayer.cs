/*
 * Base for the per-load-case load layers. It always binds to the shared ModelFilter.Filter, takes
 * its visibility property name from the subclass, and records the load case name.
 */
using System.Drawing;
using System.Windows.Media.Media3D;
using IXRARIX.UI.Graphics;
using IXRARIX.ConcreteBending.Data.Structure;
using IXRARIX.ConcreteBending.Data.Loads;
using IXRARIX.ConcreteBending.Filters;
using IXRARIX.ConcreteBending.Management;

namespace IXRARIX.ConcreteBending.Graphics.Layers.Model
{
    public class LoadLayer : GraphicObjectLayer
    {
        private string serviceCase;
        public string ServiceCase { get { return serviceCase; } }

        public LoadLayer(string name, LoadCase sc, GraphicObjectLayer parent, string visibilityProperty)
            : base(name, ModelFilter.Filter, visibilityProperty, parent)
        {
            // Only the name is kept, not the LoadCase object; sc must be non-null or construction
            // throws.
            serviceCase = sc.Name;
        }
    }
}
