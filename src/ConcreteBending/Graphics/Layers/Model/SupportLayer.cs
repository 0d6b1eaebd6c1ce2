/*
 * Declares a support layer under the model filter, with the literal "true" as its visibility
 * property and no behaviour of its own.
 */
using IXRARIX.UI.Graphics;
using IXRARIX.ConcreteBending.Filters;
using IXRARIX.ConcreteBending.Data.Structure;

namespace IXRARIX.ConcreteBending.Graphics.Layers.Model
{
    public class SupportLayer : GraphicObjectLayer
    {
        public SupportLayer(GraphicObjectLayer parent, ModelFilter filter)
            : base("Support Layer", filter, "true", parent)
        {
        }
    }
}
