using System.Collections.Generic;
using System.Linq;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Interfaces;

namespace IXRARIX.Core.Mesher
{
    /// <summary>
    /// A frozen triangle mesh as the drawing code extrudes it: the nodes, and three node indices
    /// per triangle in one list.
    /// </summary>
    public class BasicMesh
    {
        private BasicMesh(IReadOnlyList<MeshNode> nodes, IList<int> elements, IPolygon3D firstElementBoundary)
        {
            Nodes = nodes;
            Elements = elements;
            FirstElementBoundary = firstElementBoundary;
        }

        public IReadOnlyList<MeshNode> Nodes { get; }

        public IList<int> Elements { get; }

        /// <summary>
        /// The outline of the first triangle; its winding tells which way the triangles face.
        /// </summary>
        public IPolygon3D FirstElementBoundary { get; }

        /// <summary>
        /// Null unless the mesh is frozen, has elements, holds only triangles and its first
        /// triangle makes a polygon.
        /// </summary>
        public static BasicMesh TryConstruct(Mesh mesh)
        {
            if (mesh == null || !mesh.IsFrozen || mesh.ElementCount == 0 || mesh.Elements.Any(e => e.NodeCount != 3))
            {
                return null;
            }
            var boundary = Polygon3D.TryConstructPolygon3D(mesh.Element(0).CornerPoints);
            if (boundary == null)
            {
                return null;
            }
            var indices = mesh.Elements.SelectMany(e => e.CornerPoints.Select(n => n.Index)).ToList();
            return new BasicMesh(mesh.Nodes, indices, boundary);
        }
    }
}
