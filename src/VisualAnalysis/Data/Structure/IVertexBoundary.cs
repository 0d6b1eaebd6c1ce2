using System.Collections.Generic;
using System.Linq;
using IXRARIX.Data;
using IXRARIX.Data.Management;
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

    public static class VertexBoundaryExtensions
    {
        /// <summary>
        /// Puts the vertex into each boundary that has it on one of its edges, between that edge's ends.
        /// </summary>
        public static void InsertVertex(this IEnumerable<IVertexBoundary> boundaries, Vertex vertex, Change change)
        {
            foreach (var boundary in boundaries.ToList())
            {
                var verts = boundary.ToList();
                int edge = Enumerable.Range(0, verts.Count).FirstOrDefault(i => new Line3D(verts[i], verts[(i + 1) % verts.Count]).IsOnSegment(vertex, false), -1);
                if (verts.Contains(vertex) || edge < 0)
                    continue;
                verts.Insert(edge + 1, vertex);
                var data = (BaseData)boundary;
                data.PrivateProjectSuppressIDCheck(true);
                boundary.SetBoundary(verts);
                data.PrivateProjectSuppressIDCheck(false);
                change.Modify(data);
            }
        }
    }
}
