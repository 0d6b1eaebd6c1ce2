using IXRARIX.Core.Interfaces;

namespace IXRARIX.VisualAnalysis.Data.Structure
{
    /// <summary>
    /// A point of the model that the user picks by its name: a node or a vertex.
    /// </summary>
    public interface INamedPoint : IPoint3D
    {
        string Name { get; }
    }
}
