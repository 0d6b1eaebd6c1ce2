/*
 * Triangulates a flat area with the TriangleNet library and converts the result into the project's
 * Mesh type. A static entry point builds a Mesher2D, whose constructor cleans a copy of the area.
 * Run then turns the outer boundary, constraint points, holes and embedded areas into an
 * InputGeometry, triangulates it, optionally refines and smooths it, and maps vertices and
 * triangles out, or splits each triangle into three quads. Embedded areas become regions numbered
 * from 1 so each can carry its own maximum element area, and region 0 is the rest of the area.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.TriangleNet;
using IXRARIX.Core.TriangleNet.Data;
using IXRARIX.Core.TriangleNet.Geometry;
using IXRARIX.Core.Utility;
using ITriangle = IXRARIX.Core.TriangleNet.Geometry.ITriangle;

namespace IXRARIX.Core.Mesher
{
    public class Mesher2D
    {
        /// <summary>
        /// Shared by all instances, so only one Run executes at a time across the process;
        /// construction, including CloneAndClean, happens outside the lock.
        /// </summary>
        private static readonly object mLocker = new object();

        private readonly IMeshArea mArea;
        private readonly MesherOptions mOptions;
        private readonly bool mWantQualityMesh;
        private readonly bool mMakeQuads;
        /// <summary>
        /// Invoked between stages and once per output triangle; because it is an Action, it can
        /// stop meshing only by throwing.
        /// </summary>
        private readonly Action mCheckCancel;

        /// <summary>
        /// Translates the option enum into the TriangleNet algorithm; it covers all three enum
        /// values, so the lookup in Refine finds every defined algorithm.
        /// </summary>
        private ImmutableDictionary<MesherOptions.Algorithm, TriangulationAlgorithm> mAlgorithmMap;

        public static bool MeshArea(IMeshArea area, bool makeQuads, double? closeTolerance, Action checkCancel, out Mesh mesh, out string errorMsg)
        {
            return Work(area, makeQuads, true, closeTolerance, checkCancel, out mesh, out errorMsg);
        }

        public static bool MeshArea(IMeshArea area, bool makeQuads, double? closeTolerance, Action checkCancel, out Mesh mesh)
        {
            string errorMsg;
            return MeshArea(area, makeQuads, closeTolerance, checkCancel, out mesh, out errorMsg);
        }

        public static bool Mesh(IMeshArea area, out Mesh mesh)
        {
            string errorMsg;
            return Work(area, false, false, null, () => {}, out mesh, out errorMsg);
        }

        private static bool Work(IMeshArea area, bool makeQuads, bool qualityMesh, double? closeTolerance, Action checkCancel, out Mesh mesh, out string errorMsg)
        {
            var mesher = new Mesher2D(area, makeQuads, qualityMesh, closeTolerance, checkCancel);
            lock (mLocker)
            {
                mesh = mesher.Run(out errorMsg);
            }

            // Success is judged only by whether a mesh came back; errorMsg is whatever Run set.
            return mesh != null;
        }

        private Mesher2D(IMeshArea area, bool makeQuads, bool qualityMesh, double? closeTolerance, Action checkCancel)
        {
            mAlgorithmMap = ImmutableDictionary<MesherOptions.Algorithm, TriangulationAlgorithm>.Empty
                .Add(MesherOptions.Algorithm.Dwyer,       TriangulationAlgorithm.Dwyer)
                .Add(MesherOptions.Algorithm.Incremental, TriangulationAlgorithm.Incremental)
                .Add(MesherOptions.Algorithm.SweepLine,   TriangulationAlgorithm.SweepLine);

            mArea = area;
            Debugging.AssertObject(mArea, "area sent to Mesher2D");
            // Every point must already have Z within the area's own tolerance of zero, since only
            // X and Y are fed to the triangulator.
            Debugging.AssertCondition(!mArea.AllPoints.Any(p => !DoubleUtility.IsZeroWithTolerance(p.Z, mArea.Tolerance)), "should be a 2D problem by the time meshing gets here");
            mOptions = mArea.Options ?? MesherOptions.Default;
            mCheckCancel = checkCancel ?? (() => {});
            // mCheckCancel has to be assigned first because the cleanup receives it; from here on
            // mArea is the cleaned clone, not the caller's object.
            mArea = mArea.CloneAndClean(closeTolerance, mCheckCancel);
            mCheckCancel();
            mMakeQuads = makeQuads;
            mWantQualityMesh = qualityMesh;
        }

        private InputGeometry CreateInput()
        {
            var input = new InputGeometry();

            // Marks tag where each input point came from: 1 for the outer boundary, 2 for free
            // constraint points, 3 for holes and 4 for embedded areas. Constraint points become
            // vertices only, with no segments.
            AddBoundary(input, mArea.Boundary, 1);
            mCheckCancel();

            foreach (var constraint in mArea.ConstraintPoints)
            {
                input.AddPoint(constraint.X, constraint.Y, 2);
            }
            mCheckCancel();

            foreach (var hole in mArea.Holes)
            {
                AddHole(input, hole, 3);
            }
            mCheckCancel();

            foreach (var embed in mArea.EmbeddedAreas)
            {
                // Region IDs follow the embed's 1-based position in EmbeddedAreas, which matches
                // what ElementArea expects.
                AddEmbed(input, embed, GetRegionID(embed), 4);
            }

            return input;
        }

        private static void AddHole(InputGeometry input, IPolygon3D hole, int mark)
        {
            AddBoundary(input, hole, mark);
            // The triangulator needs a seed point inside each hole to know which enclosed
            // triangles to remove.
            var interiorPoint = hole.FindInteriorPoint();
            input.AddHole(interiorPoint.X, interiorPoint.Y);
        }

        private static void AddEmbed(InputGeometry input, IPolygon3D embed, int regionID, int mark)
        {
            AddBoundary(input, embed, mark);
            var interiorPoint = embed.FindInteriorPoint();
            // The interior point labels every triangle inside this outline with regionID, which
            // Triangle.Region later reports.
            input.AddRegion(interiorPoint.X, interiorPoint.Y, regionID);
        }

        private static void AddBoundary(InputGeometry input, IPolygon3D outline, int boundaryMark)
        {
            // Points are appended, so the current count is the index this outline's first corner
            // will get.
            var start = input.Points.Count();
            foreach (var cornerPoint in outline.CornerPoints)
            {
                input.AddPoint(cornerPoint.X, cornerPoint.Y, boundaryMark);
            }

            AddSegments(input, start, outline.CornerCount, boundaryMark);
        }

        private static void AddSegments(InputGeometry input, int start, int count, int mark)
        {
            var range = Enumerable.Range(start, count);

            // Pairs each index with the next one and the last with the first, closing the loop;
            // for start 4 and count 3 this gives (4,5), (5,6), (6,4). A count of 0 adds no
            // segments.
            var pairs = range
                .Zip(range.Skip(1).Concat(range.Take(1)), (x, y) => Tuple.Create(x, y));

            foreach (var pair in pairs)
            {
                input.AddSegment(pair.Item1, pair.Item2, mark);
            }
        }

        public Mesh Run(out string errorMsg)
        {
            errorMsg = null;
            var externalMesh = Triangulate(CreateInput());
            mCheckCancel();
            // Refinement happens only for a quality mesh whose every region has a positive maximum
            // element area; smoothing is applied only after refinement.
            if (RefineMesh)
            {
                Refine(externalMesh);
                if (mOptions.SmoothMesh)
                {
                    externalMesh.Smooth();
                }
            }
            if (externalMesh == null)
            {
                return null;
            }

            return MapToExternal(externalMesh);
        }

        private static TriangleNet.Mesh Triangulate(InputGeometry input)
        {
            var externalMesh = new TriangleNet.Mesh();
            externalMesh.Triangulate(input);
            return externalMesh;
        }

        private void Refine(TriangleNet.Mesh mesh)
        {
            // Angles are stored in radians in MesherOptions and converted here to the degrees the
            // behavior settings are given in.
            mesh.Behavior.Quality = true;
            mesh.Behavior.Algorithm = mAlgorithmMap[mOptions.TriangulationAlgorithm];
            mesh.Behavior.MinAngle = mOptions.MinimumAngle.ToDegrees();
            if (mOptions.MaximumAngle.HasValue)
            {   // if not set we'll let Triangle use its default
                mesh.Behavior.MaxAngle = mOptions.MaximumAngle.Value.ToDegrees();
            }
            // When the limits differ, each existing triangle gets its own area cap from its
            // region; otherwise one global MaxArea applies.
            mesh.Behavior.VarArea = HaveVaryingAreas;
            if (mesh.Behavior.VarArea)
            {
                foreach (var tri in mesh.Triangles)
                {
                    tri.Area = ElementArea(tri.Region);
                }
            }
            else
            {
                mesh.Behavior.MaxArea = mArea.MeshElementMaximumArea;
            }
            mesh.Refine();
        }

        private Mesh MapToExternal(TriangleNet.Mesh internalMesh)
        {
            // Triangle corners P0 to P2 are later used directly as node indices into externalMesh,
            // so the vertices are added first, in Vertices order after Renumber.
            internalMesh.Renumber();
            var externalMesh = new Mesh();

            foreach (var vertex in internalMesh.Vertices)
            {
                externalMesh.AddVertex(vertex.mark, vertex.X, vertex.Y, 0);
            }
            mCheckCancel();

            if (mMakeQuads)
            {
                QuadraticElements.AddQuads(internalMesh, mArea.OwnerID, externalMesh);
            }
            else
            {
                foreach (var triangle in internalMesh.Triangles)
                {
                    mCheckCancel();
                    externalMesh.AddTriangle(mArea.OwnerID, triangle.Region, triangle.P0, triangle.P1, triangle.P2);
                }
            }

            return externalMesh;
        }

        private int GetRegionID(ISubMeshArea item)
        {
            // Counts from 1 so that region 0 stays reserved for the main area outside all embeds;
            // an item that is not in the list throws.
            var embedID = 0;
            foreach (var indexedArea in mArea.EmbeddedAreas)
            {
                embedID += 1;
                if (ReferenceEquals(indexedArea, item))
                {
                    return embedID;
                }
            }
            throw new IXRARIXException("Unknown embed in GetRegionID");
        }

        private IEnumerable<int> AllRegionIDs
        {
            // Yields region 0 plus one ID per embedded area; with two embeds this gives 0, 1, 2.
            get { return Enumerable.Range(0, 1 + mArea.EmbeddedAreas.Count); }
        }

        private double ElementArea(int regionID)
        {
            Debugging.AssertCondition(regionID >= 0, "bad regionID sent to ElementArea");
            if (regionID == 0)
            {
                return mArea.MeshElementMaximumArea;
            }
            // Region n maps to EmbeddedAreas[n - 1], and an embed without its own limit inherits
            // the main area's. For example, region 2 reads EmbeddedAreas[1], and if that value is
            // null the result is mArea.MeshElementMaximumArea.
            var maxArea = mArea.EmbeddedAreas[--regionID].MeshElementMaximumArea;
            return !maxArea.HasValue ? mArea.MeshElementMaximumArea : maxArea.GetValueOrDefault();
        }

        private bool HaveVaryingAreas
        {
            get
            {
                IEnumerable<double> allAreas = AllRegionIDs.Select(id => ElementArea(id));
                var first = allAreas.First();
                // True when any region differs from region 0's value; for example, a main area of
                // 0.5 and one embed inheriting it gives 0.5, 0.5, so the result is false and a
                // single MaxArea is used.
                return allAreas.Any(a => !DoubleUtility.Equals(a, first));
            }
        }

        private bool RefineMesh
        {
            // A zero or negative limit in any region disables refinement entirely, leaving the
            // plain triangulation.
            get { return mWantQualityMesh && AllRegionIDs.All(i => ElementArea(i) > 0); }
        }

        /// <summary>
        /// Builds a numbering of edge midpoints, one per mesh edge, and uses it to split every
        /// triangle into three quads that meet at the triangle's centroid.
        /// </summary>
        private class QuadraticElements
        {
            private List<Point> Vertices;   // location of new vertexes
            /// <summary>
            /// Indices[t, k] is the midpoint number, counted from 0, of the edge of triangle t
            /// opposite its corner k; a shared edge gives both triangles the same number.
            /// </summary>
            private int[,] Indices;

            public static void AddQuads(TriangleNet.Mesh internalMesh, int ownerID, Mesh finalMesh)
            {
                var quadratic = new QuadraticElements(internalMesh);

                // add the vertexes first in one big block
                var last = finalMesh.NodeCount;
                // Midpoint j ends up as node last + j, which is why the Indices values are offset
                // by last below.
                foreach (var pt in quadratic.Vertices)
                {
                    finalMesh.AddVertex(pt.mark, pt.X, pt.Y, 0);
                }

                // add the new quad
                foreach (var tri in internalMesh.Triangles)
                {
                    var p1 = finalMesh.Node(tri.P0);
                    var p2 = finalMesh.Node(tri.P1);
                    var p3 = finalMesh.Node(tri.P2);

                    double x = (p1.X + p2.X + p3.X) / 3.0;
                    double y = (p1.Y + p2.Y + p3.Y) / 3.0;
                    // The centroid gets mark -1 and is added before its quads, so NodeCount - 1 is
                    // its index.
                    finalMesh.AddVertex(-1, x, y, 0);   // the centroid of the overall triangle

                    var nodes = new int[7];
                    nodes[0] = tri.P0;
                    nodes[1] = tri.P1;
                    nodes[2] = tri.P2;
                    nodes[3] = finalMesh.NodeCount - 1; // the centroid of nodes 0, 1 and 2
                    // Slots 4, 5 and 6 hold the midpoints of edges P0-P1, P1-P2 and P2-P0, since
                    // Indices column k is the edge opposite corner k.
                    nodes[4] = quadratic.Indices[tri.ID, 2] + last;
                    nodes[5] = quadratic.Indices[tri.ID, 0] + last;
                    nodes[6] = quadratic.Indices[tri.ID, 1] + last;

                    // Each row lists the centroid, a midpoint, a corner and the next midpoint: row
                    // 0 surrounds P2, row 1 surrounds P1 and row 2 surrounds P0, so the three
                    // quads tile the triangle.
                    var quadID = new int[,] { { 3, 5, 2, 6 }, { 3, 4, 1, 5 }, { 3, 6, 0, 4 } };
                    for (var j = 0; j < 3; j++)
                    {
                        var quad = new int[4];
                        for (var k = 0; k < 4; k++)
                        {
                            quad[k] = nodes[quadID[j, k]];
                        }
                        finalMesh.AddQuad(ownerID, tri.Region, quad[0], quad[1], quad[2], quad[3]);
                    }
                }
            }

            private QuadraticElements(TriangleNet.Mesh mesh)
            {
                QuadraticOrder(mesh);
            }

            private void QuadraticOrder(TriangleNet.Mesh mesh)
            {
                Vertices = new List<Point>(mesh.NumberOfEdges);
                Indices = new int[mesh.Triangles.Count, 3];

                Point p1, p2, p3;
                ITriangle tri, neighbor;
                int neighborID;

                var i = 0;
                var j = 0;
                foreach (var left in mesh.Triangles)
                {
                    for (int k = 0; k < 3; k++)
                    {
                        // neighborID is -1 on a boundary edge, where tri is null.
                        GetNeighbor(left, k, out tri, out neighborID);

                        if (left.ID < neighborID || neighborID < 0)  // every edge gets processed once (if new)
                        {
                            // Get the vertices opposite to this triangle's k-th vertex.
                            p1 = left.GetVertex((k + 1) % 3);
                            p2 = left.GetVertex((k + 2) % 3);

                            // create the midpoint of this edge. Set the boundary mark to the outer of both vertices
                            p3 = new Point(0.5 * (p1.X + p2.X), 0.5 * (p1.Y + p2.Y), Math.Min(p1.Boundary, p2.Boundary));

                            // set the current triangle's k-th point id
                            Vertices.Add(p3);
                            Indices[left.ID, k] = j;

                            // If the neighbor exists, it also shares the vertex.
                            if (neighborID != -1)
                            {
                                // Finding for the neighbor triangle the right shared point index, which is not known beforehand
                                // because the index relates to this index (left.ID)  
                                GetNeighbor(tri, i, out neighbor, out neighborID);

                                // Steps i around the neighbor's three sides until it finds the one
                                // pointing back to left; that side's column receives the same
                                // midpoint number j.
                                while (neighborID != left.ID)
                                {
                                    i = (i + 1) % 3;
                                    GetNeighbor(tri, i, out neighbor, out neighborID);
                                }

                                // set the neighbor's k-th point id
                                Indices[tri.ID, i] = j;
                            }
                            j++;  // new vertex was added
                        }
                    }
                }
            }

            private static void GetNeighbor(ITriangle tri, int i, out ITriangle neighbor, out int nid)
            {
                neighbor = tri.GetNeighbor(i);
                nid = neighbor == null ? -1 : neighbor.ID;
            }
        }
    }
}
