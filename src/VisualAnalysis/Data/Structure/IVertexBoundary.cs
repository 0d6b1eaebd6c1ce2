using System.Collections.Generic;
using System.Xml.Serialization;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Interfaces;

namespace IXRARIX.VisualAnalysis.Data.Structure
{
    /// <summary>
    /// Encapsulates an enumerable interface to a collection of vertex objects.
    /// </summary>
    public interface IVertexBoundary : IID, IEnumerable<Vertex>
    {
        /// <summary>
        /// Determines if the boundary object can have sides associated with its edges.
        /// </summary>
        bool CanHaveSides { get; }

        /// <summary>
        /// Gets the 3d polygonal representation of the outside boundary of the vertex collection.
        /// </summary>
        IPolygon3D OutsideBoundary { get; }

        /// <summary>
        /// Resets the vertex boundary to the new collection of vertex objects.
        /// </summary>
        /// <param name="verts">The new collection of vertices forming the boundary.</param>
        void SetBoundary(IEnumerable<Vertex> verts);
    }
}
