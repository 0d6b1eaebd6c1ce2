using IXRARIX.Core.TriangleNet.Geometry;

namespace IXRARIX.Core.TriangleNet
{
    /// <summary>
    /// Defines the different types of vertices (nodes).
    /// </summary>
    public enum VertexType
    {
        /// <summary>
        /// Vertex was defined by the user.
        /// </summary>
        InputVertex,
        /// <summary>
        /// Vertex was created by the mesher (e.g. a Steiner point).
        /// </summary>
        SegmentVertex,
        /// <summary>
        /// Free, dead and undead vertices are internal mesher states not tied to user input.
        /// </summary>
        FreeVertex,
        DeadVertex,
        UndeadVertex,
    }
}
