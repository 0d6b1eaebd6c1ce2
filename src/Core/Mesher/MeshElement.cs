using System;
using System.Collections.Generic;
using System.Linq;
using IXRARIX.Core.Geometry;

namespace IXRARIX.Core.Mesher
{
    /// <summary>
    /// A triangle or quad of a Mesh, by the indices of its corner nodes in that mesh. OwnerID is
    /// the area it was meshed for and Mark the region of that area it lies in.
    /// </summary>
    public class MeshElement
    {
        private readonly IReadOnlyList<MeshNode> mNodes;
        private readonly int[] mCorners;

        internal MeshElement(IReadOnlyList<MeshNode> nodes, int ownerID, int mark, params int[] corners)
        {
            mNodes = nodes;
            mCorners = corners;
            OwnerID = ownerID;
            Mark = mark;
        }

        public int OwnerID { get; }

        public int Mark { get; }

        public int NodeCount
        {
            get { return mCorners.Length; }
        }

        public MeshNode Node(int index)
        {
            return mNodes[mCorners[index]];
        }

        public IEnumerable<MeshNode> CornerPoints
        {
            get { return mCorners.Select(c => mNodes[c]); }
        }

        /// <summary>
        /// Area in 3D; a quad counts as the triangles 0-1-2 and 0-2-3.
        /// </summary>
        public double Area
        {
            get
            {
                var area = TriangleArea(Node(0), Node(1), Node(2));
                if (NodeCount > 3)
                {
                    area += TriangleArea(Node(0), Node(2), Node(3));
                }
                return area;
            }
        }

        /// <summary>
        /// Unit normal by the right-hand rule over the first three corners.
        /// </summary>
        public Vector3D Normal()
        {
            var n = Cross(Node(0), Node(1), Node(2));
            return new Vector3D(n[0], n[1], n[2], true);
        }

        private static double TriangleArea(MeshNode a, MeshNode b, MeshNode c)
        {
            var n = Cross(a, b, c);
            return 0.5 * Math.Sqrt(n[0] * n[0] + n[1] * n[1] + n[2] * n[2]);
        }

        private static double[] Cross(MeshNode a, MeshNode b, MeshNode c)
        {
            double ux = b.X - a.X, uy = b.Y - a.Y, uz = b.Z - a.Z;
            double vx = c.X - a.X, vy = c.Y - a.Y, vz = c.Z - a.Z;
            return new[] { uy * vz - uz * vy, uz * vx - ux * vz, ux * vy - uy * vx };
        }
    }
}
