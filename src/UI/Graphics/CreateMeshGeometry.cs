/*
 * Turns each area into a flat-shaded solid. MeshIt triangulates the area with Mesher2D. Extrude
 * stacks a top copy at extrudeLength and a bottom copy at 0, and adds two wall triangles under
 * every triangle edge. RemoveInternal drops the walls between neighbouring triangles. Create then
 * writes each remaining triangle with three positions of its own and one face normal, so no vertex
 * is shared.
 */
using Ab3d;
using Ab3d.Common.Cameras;
using Ab3d.DirectX;
using Ab3d.DirectX.Controls;
using Ab3d.Meshes;
using Ab3d.Utilities;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Mesher;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Media3D;
using IXRARIX.UI.Utilities;
using SharpDX;

namespace IXRARIX.UI.Graphics
{
    public class CreateMeshGeometry
    {
        public static MeshGeometry3D Create(IEnumerable<IMeshArea> areas, double extrudeLength)
        {
            var pos = 0;

            var geometry = new MeshGeometry3D();
            foreach (var mesh in areas.Select(MeshIt))
            {
                foreach (MeshElement item in RemoveInternal(Extrude(mesh, extrudeLength)))
                {
                    var normal = Normal(item);

                    foreach (var node in item.CornerPoints)
                    {
                        // Corners are never shared, so pos always equals Positions.Count and each
                        // face keeps a flat normal; a 10-triangle result gives 30 positions.
                        geometry.Positions.Add(node.ToMediaPoint3D());
                        geometry.TriangleIndices.Add(pos++);
                        geometry.Normals.Add(normal);
                    }
                }
            }

            return geometry;
        }

        private static Mesh MeshIt(IMeshArea area)
        {
            Mesher2D.Mesh(area, out var mesh);

            mesh.Freeze();

            return mesh;
        }

        private static Mesh Extrude(Mesh mesh, double extrudeLength)
        {
            var full = new Mesh();

            // Top layer: node k keeps index k, and top triangles keep the 2D winding.
            foreach (var node in mesh.Nodes)
                full.AddVertex(node.Mark, node.X, node.Y, extrudeLength);

            foreach (var item in mesh.Elements)
                full.AddTriangle(-1, -1, item.Node(0).Index, item.Node(1).Index, item.Node(2).Index);

            foreach (var node in mesh.Nodes)
                full.AddVertex(node.Mark, node.X, node.Y, 0);

            foreach (var item in mesh.Elements)
            {
                // The bottom copy of corner p is p.Index + NodeCount. Reversing the order flips
                // the winding so the bottom faces the other way, and it leaves f0, f1 and f2 below
                // t2, t1 and t0.
                int[] tni = item.CornerPoints.Select(p => p.Index + mesh.NodeCount).Reverse().ToArray();
                full.AddTriangle(-1, -1, tni[0], tni[1], tni[2]);
            }

            for (int i = 0; i < mesh.ElementCount; i++)
            {
                var t0 = full.Element(i).Node(0).Index;
                var t1 = full.Element(i).Node(1).Index;
                var t2 = full.Element(i).Node(2).Index;

                var b = i + mesh.ElementCount;

                var f0 = full.Element(b).Node(0).Index;
                var f1 = full.Element(b).Node(1).Index;
                var f2 = full.Element(b).Node(2).Index;

                // Each pair covers the wall quad under one edge, here t0-t1, with f1 below t1 and
                // f2 below t0. The last argument is the quad's fourth corner and goes first to
                // AddTriangle, so both triangles of a quad carry the same four indices.
                triangle(t0, f1, t1, f2);
                triangle(t0, f2, f1, t1);

                triangle(f0, t1, f1, t2);
                triangle(f0, t2, t1, f1);

                triangle(t2, f0, f2, t0);
                triangle(t2, f2, t0, f0);
            }

            return full;

            void triangle(int a, int b, int c, int other) => full.AddTriangle(other, -1, a, b, c);
        }

        private static System.Windows.Media.Media3D.Vector3D Normal(MeshElement element)
        {
            var v = element.Normal();
            return new System.Windows.Media.Media3D.Vector3D(v.X, v.Y, v.Z);
        }

        /// <summary>
        /// Two neighbouring triangles each build the wall on their shared edge, giving four
        /// triangles with equal corner-plus-owner sets, and such groups are dropped; outer walls,
        /// with two per set, stay.
        /// </summary>
        private static IEnumerable<MeshElement> RemoveInternal(Mesh mesh) =>
            mesh.Elements
                .GroupBy(e => e, EqualSides.Instance)
                .Where(g => g.Count() != 4)
                .SelectMany(x => x);

        class EqualSides : IEqualityComparer<MeshElement>
        {
            public static EqualSides Instance { get; } = new EqualSides();

            private EqualSides() { }

            public bool Equals(MeshElement x, MeshElement y)
            {
                if (x == null || y == null)
                    return false;

                // An OwnerID of -1 never matches, so such elements stay in groups of their own.
                if (x.OwnerID == -1 || y.OwnerID == -1)
                    return false;

                return Set(x).SetEquals(Set(y));
            }

            public int GetHashCode(MeshElement t)
            {
                var set = Set(t);

                if (set == null)
                    return 0;

                // Equal sets have equal sums, which keeps the hash consistent with Equals.
                return set.Sum();
            }

            private static HashSet<int> Set(MeshElement element)
            {
                if (element == null)
                    return null;

                return element.CornerPoints.Select(c => c.Index).Append(element.OwnerID).ToHashSet();
            }
        }

    }
}
