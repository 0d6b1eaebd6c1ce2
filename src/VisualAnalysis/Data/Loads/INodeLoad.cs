namespace IXRARIX.VisualAnalysis.Data.Loads
{
    /// <summary>
    /// A load applied at a node. The magnitude has no meaning on its own; Type gives its direction
    /// and kind, such as force, moment, settlement or rotation.
    /// </summary>
    public interface INodeLoad
    {
        /// <summary>
        /// The magnitude is in the units of the type.  Forces and movements are in the same unit
        /// scale at the model.
        /// </summary>
        double Magnitude { get; }
        /// <summary>
        /// The type lets you know in what direction and reference frame the load resides.
        /// </summary>
        NodeLoadType Type { get; }
    }
}
