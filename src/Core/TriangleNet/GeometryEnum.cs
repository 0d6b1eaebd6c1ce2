using IXRARIX.Core.TriangleNet.Geometry;

namespace IXRARIX.Core.TriangleNet
{
    /// <summary>
    /// Only Successful and Encroaching mean the vertex is in the mesh.
    /// </summary>
    internal enum InsertVertexResult
    {
        /// <summary>
        /// The vertex has successfully been inserted.
        /// </summary>
        Successful,
        /// <summary>
        /// The vertex has successfully been inserted and has encroached upon
        ///     one or several segments.
        /// </summary>
        Encroaching,
        /// <summary>
        /// All triangles containing the segment have been killed.
        /// </summary>
        Violating,
        /// <summary>
        /// Vertex could not be inserted because it lies too close to another vertex.
        /// </summary>
        Duplicate
    }

    /// <summary>
    /// Outside means no triangle holds the point, so insertion there fails.
    /// </summary>
    internal enum LocateResult
    {
        /// <summary>
        /// The search point lies in the interior of a triangle.
        /// </summary>
        InTriangle,
        /// <summary>
        /// The search point lies on a triangle edge.
        /// </summary>
        OnEdge,
        /// <summary>
        /// The search point is equal to one of the triangle vertices.
        /// </summary>
        OnVertex,
        /// <summary>
        /// The search point lies outside the mesh.
        /// </summary>
        Outside
    }
}
