/*
 * Collects the nodes and elements that the meshers build, then freezes so the data can no longer
 * change. A node's index is its position in the node list, and elements refer to nodes by those
 * positions through the shared list, so moving a node is seen by every element that uses it. Each
 * mutator asserts that Freeze has not yet been called. MergeInMesh welds another mesh in: it finds
 * coinciding nodes with a grid of cubic cells and rewrites the other mesh's elements onto the
 * merged node list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Utility;

namespace IXRARIX.Core.Mesher
{
    /// <summary>
    /// The nodes and elements that the meshers produce. Once frozen it can no longer change, so
    /// that other threads may read it.
    /// </summary>
    public class Mesh
    {
        /// <summary>
        /// AddVertex numbers each node by the list count, so a node's Index always equals its
        /// position here; MergeInMesh relies on this to index its map.
        /// </summary>
        private readonly List<MeshNode> mNodes = new List<MeshNode>();
        private readonly List<MeshElement> mElements = new List<MeshElement>();

        /// <summary>
        /// Nothing clears this flag, so freezing is one-way.
        /// </summary>
        public bool IsFrozen { get; private set; }

        public void Freeze()
        {
            IsFrozen = true;
        }

        public IReadOnlyList<MeshNode> Nodes
        {
            // AsReadOnly wraps the live list rather than copying it, so nodes added later still
            // show through the returned view.
            get { return mNodes.AsReadOnly(); }
        }

        public IReadOnlyList<MeshElement> Elements
        {
            get { return mElements.AsReadOnly(); }
        }

        public int NodeCount
        {
            get { return mNodes.Count; }
        }

        public int ElementCount
        {
            get { return mElements.Count; }
        }

        public MeshNode Node(int index)
        {
            return mNodes[index];
        }

        public MeshElement Element(int index)
        {
            return mElements[index];
        }

        public void AddVertex(int mark, double x, double y, double z)
        {
            Debugging.AssertCondition(!IsFrozen, "frozen mesh changed in AddVertex");
            mNodes.Add(new MeshNode(mNodes.Count, mark, x, y, z));
        }

        public void AddTriangle(int ownerID, int mark, int n0, int n1, int n2)
        {
            AddElement(ownerID, mark, n0, n1, n2);
        }

        public void AddQuad(int ownerID, int mark, int n0, int n1, int n2, int n3)
        {
            AddElement(ownerID, mark, n0, n1, n2, n3);
        }

        public void RemoveElementAt(int index)
        {
            Debugging.AssertCondition(!IsFrozen, "frozen mesh changed in RemoveElementAt");
            // Later elements shift down one place; nodes stay, even those that no element uses any
            // more.
            mElements.RemoveAt(index);
        }

        /// <summary>
        /// Moves every node from the plane's local 2D coordinates into global ones.
        /// </summary>
        public void TransformToGlobal(Plane3D plane)
        {
            Debugging.AssertCondition(!IsFrozen, "frozen mesh changed in TransformToGlobal");
            foreach (var node in mNodes)
            {
                // The node is passed as a point, so its current X, Y and Z are read as coordinates
                // local to the plane.
                var global = plane.LocalToGlobal(node);
                node.MoveTo(global.X, global.Y, global.Z);
            }
        }

        /// <summary>
        /// Adds the other mesh's elements. A node of the other mesh within the tolerance of a node
        /// already here (squared distance at most toleranceSquared) is taken as that node; the
        /// rest are added.
        /// </summary>
        public void MergeInMesh(Mesh other, double toleranceSquared, double tolerance, Action checkCancel)
        {
            Debugging.AssertCondition(!IsFrozen, "frozen mesh changed in MergeInMesh");
            // The cell edge is the tolerance; a tolerance of zero or less falls back to 1 so the
            // division in key stays defined.
            var cell = tolerance > 0 ? tolerance : 1.0;
            var buckets = new Dictionary<(long, long, long), List<int>>();
            // Cell of a node: with cell 0.5, x = 1.2 gives Floor(2.4) = 2 and x = -0.1 gives
            // Floor(-0.2) = -1.
            Func<MeshNode, (long, long, long)> key = n => ((long)Math.Floor(n.X / cell), (long)Math.Floor(n.Y / cell), (long)Math.Floor(n.Z / cell));
            foreach (var node in mNodes)
            {
                Bucket(buckets, key(node)).Add(node.Index);
            }

            // Maps each node index of the other mesh to the index of the node it becomes here.
            var map = new int[other.NodeCount];
            foreach (var node in other.mNodes)
            {
                checkCancel?.Invoke();
                var home = key(node);
                var found = -1;
                // A node less than one cell edge away lies in the home cell or one of its 26
                // neighbours; the search takes the first match it meets, which need not be the
                // nearest.
                for (long i = -1; i <= 1 && found < 0; i++)
                {
                    for (long j = -1; j <= 1 && found < 0; j++)
                    {
                        for (long k = -1; k <= 1 && found < 0; k++)
                        {
                            List<int> near;
                            if (!buckets.TryGetValue((home.Item1 + i, home.Item2 + j, home.Item3 + k), out near))
                            {
                                continue;
                            }
                            foreach (var index in near)
                            {
                                var existing = mNodes[index];
                                double dx = existing.X - node.X, dy = existing.Y - node.Y, dz = existing.Z - node.Z;
                                if (dx * dx + dy * dy + dz * dz <= toleranceSquared)
                                {
                                    found = index;
                                    break;
                                }
                            }
                        }
                    }
                }
                if (found < 0)
                {
                    AddVertex(node.Mark, node.X, node.Y, node.Z);
                    found = mNodes.Count - 1;
                    // The new node goes into its cell, so later nodes of the other mesh, including
                    // its own near duplicates, weld to it.
                    Bucket(buckets, home).Add(found);
                }
                map[node.Index] = found;
            }

            foreach (var element in other.mElements)
            {
                // Elements keep their OwnerID and Mark; two corners that welded to one node give
                // an element with a repeated index.
                AddElement(element.OwnerID, element.Mark, element.CornerPoints.Select(n => map[n.Index]).ToArray());
            }
        }

        private static List<int> Bucket(Dictionary<(long, long, long), List<int>> buckets, (long, long, long) key)
        {
            List<int> bucket;
            if (!buckets.TryGetValue(key, out bucket))
            {
                bucket = new List<int>();
                buckets.Add(key, bucket);
            }
            return bucket;
        }

        private void AddElement(int ownerID, int mark, params int[] corners)
        {
            Debugging.AssertCondition(!IsFrozen, "frozen mesh changed in AddElement");
            // Corners must already be nodes of this mesh, so nodes are added before the elements
            // that use them.
            Debugging.AssertCondition(corners.All(c => c >= 0 && c < mNodes.Count), "element node out of range");
            mElements.Add(new MeshElement(mNodes, ownerID, mark, corners));
        }
    }
}
