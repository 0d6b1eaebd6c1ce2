using IXRARIX.Core.TriangleNet.Geometry;

namespace IXRARIX.Core.TriangleNet.Algorithm
{
    /// <summary>
    /// Defines a triangulation algorithm that operates on an existing (possibly prefilled) Mesh.
    /// </summary>
    public interface ITriangulator
    {
        /// <summary>
        /// Triangulate the input geometry of the specified mesh.
        /// </summary>
        /// <param name="mesh">The mesh to triangulate.</param>
        /// <returns>Final triangle count.</returns>
        int Triangulate(Mesh mesh);
    }
}
