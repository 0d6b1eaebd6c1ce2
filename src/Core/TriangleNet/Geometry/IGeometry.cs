/*
 * Read-only views of mesh segments and triangles. Both give vertex indices through P0 and P1 (and
 * P2 for triangles) and return vertices by position. Triangles also give neighbor indices N0 to N2
 * with a SupportsNeighbors flag, and their segments and region.
 */
using IXRARIX.Core.TriangleNet.Data;

namespace IXRARIX.Core.TriangleNet.Geometry
{
    /// <summary>
    /// Interface for segment geometry.
    /// </summary>
    public interface ISegment
    {
        int P0 { get; }
        int P1 { get; }
        int Boundary { get; }
        Vertex GetVertex(int index);
        ITriangle GetTriangle(int index);
    }

    /// <summary>
    /// Triangle interface.
    /// </summary>
    public interface ITriangle
    {
        int ID { get; }
        int P0 { get; }
        int P1 { get; }
        int P2 { get; }
        Vertex GetVertex(int index);
        bool SupportsNeighbors { get; }
        int N0 { get; }
        int N1 { get; }
        int N2 { get; }
        ITriangle GetNeighbor(int index);
        ISegment GetSegment(int index);
        /// <summary>
        /// Area is the only settable member in either interface.
        /// </summary>
        double Area { get; set; }
        int Region { get; }
    }
}
