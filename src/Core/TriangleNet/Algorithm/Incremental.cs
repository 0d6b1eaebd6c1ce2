/*
 * Builds a constrained triangulation of a mesh's vertices in place and returns how many triangles
 * are left. Triangulate puts one large triangle around all the points and inserts each vertex into
 * it through Mesh.InsertVertex. It then inserts each input segment between the vertices its
 * indices map to. Carve deletes the triangles joined to the enclosing triangle's corners or to a
 * hole point with no segment between, tags the region triangles and detaches the removed triangles
 * from their surviving neighbors. MakeDelaunay then flips the remaining non-segment edges.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IXRARIX.Core.TriangleNet.Data;
using IXRARIX.Core.TriangleNet.Geometry;

namespace IXRARIX.Core.TriangleNet.Algorithm
{
    /// <summary>
    /// Inserts the input vertices one by one into a large enclosing triangle, recovers the input
    /// segments, removes what lies outside the segments or in a hole and tags the regions.
    /// </summary>
    public class Incremental : ITriangulator
    {
        public int Triangulate(Mesh mesh)
        {
            var input = mesh.vertices.ToList();
            // With fewer than three vertices the mesh is left untouched and 0 is returned.
            if (input.Count < 3)
            {
                return 0;
            }

            double minX = input.Min(v => v.x), maxX = input.Max(v => v.x);
            double minY = input.Min(v => v.y), maxY = input.Max(v => v.y);
            // The largest extent sets the enclosing triangle's scale, and the floor of 1e-10 keeps
            // it from collapsing when all the points coincide. For points spanning x 0..10 and y
            // 0..4, size is 10 and the centre is (5, 2), so the corners below land at (-595,
            // -398), (605, -398) and (5, 602), listed counter-clockwise.
            double size = Math.Max(Math.Max(maxX - minX, maxY - minY), 1e-10);
            double cx = 0.5 * (minX + maxX), cy = 0.5 * (minY + maxY);
            // The corners are typed DeadVertex, which is how Carve later finds the triangles to
            // remove; they are never added to mesh.vertices.
            var frame = new[]
            {
                new Vertex(cx - 60 * size, cy - 40 * size, 0, VertexType.DeadVertex),
                new Vertex(cx + 60 * size, cy - 40 * size, 0, VertexType.DeadVertex),
                new Vertex(cx, cy + 60 * size, 0, VertexType.DeadVertex),
            };
            mesh.MakeTriangle(frame[0], frame[1], frame[2], null);

            // A point given twice is one vertex; segments to the copy use the first.
            var map = new Vertex[input.Count];
            for (int i = 0; i < input.Count; i++)
            {
                var vertex = input[i];
                var result = mesh.InsertVertex(vertex, null, null, false, null, new List<Triangle>());
                // Encroaching still means the vertex went in. A vertex that comes back Duplicate
                // or Violating is marked UndeadVertex. If a vertex already sits at its exact
                // coordinates it is mapped to that one; otherwise its slot stays null.
                if (result == InsertVertexResult.Successful || result == InsertVertexResult.Encroaching)
                {
                    map[i] = vertex;
                    continue;
                }
                vertex.type = VertexType.UndeadVertex;
                Triangle t;
                int index;
                if (mesh.Locate(vertex, null, out t, out index) == LocateResult.OnVertex)
                {
                    map[i] = t.v[index];
                }
            }

            foreach (var segment in mesh.inputSegments)
            {
                // Segment endpoints are positions in the input vertex order. Out-of-range indices,
                // endpoints with no vertex and segments whose two ends map to the same vertex are
                // all skipped.
                if (segment.p0 < 0 || segment.p1 < 0 || segment.p0 >= map.Length || segment.p1 >= map.Length)
                {
                    continue;
                }
                var a = map[segment.p0];
                var b = map[segment.p1];
                if (a != null && b != null && a != b)
                {
                    mesh.InsertSegment(a, b, segment.mark, 0);
                }
            }

            Carve(mesh);
            mesh.MakeDelaunay();
            mesh.Purge();
            return mesh.triangles.Count;
        }

        /// <summary>
        /// Floods from the enclosing triangle's corners and from each hole point up to the
        /// segments and deletes what it reaches; regions flood the same way and tag triangles.
        /// </summary>
        private static void Carve(Mesh mesh)
        {
            var spread = new Queue<Triangle>();
            foreach (var t in mesh.triangles)
            {
                // Every live triangle that touches a corner of the enclosing triangle seeds the
                // removal.
                if (!t.dead && t.v.Any(v => v.type == VertexType.DeadVertex))
                {
                    t.infected = true;
                    spread.Enqueue(t);
                }
            }
            foreach (var hole in mesh.holes)
            {
                Triangle t;
                int index;
                // A hole point that lies outside the mesh, or in a triangle already infected, adds
                // no seed.
                if (mesh.Locate(hole, null, out t, out index) != LocateResult.Outside && !t.infected)
                {
                    t.infected = true;
                    spread.Enqueue(t);
                }
            }
            Flood(spread, t => t.infected, t => t.infected = true);

            foreach (var region in mesh.regions)
            {
                Triangle t;
                int index;
                if (mesh.Locate(region.point, null, out t, out index) != LocateResult.Outside && !t.infected)
                {
                    // Each region has its own reached set and stops only at segments, so where two
                    // region floods overlap, the later region's tag wins.
                    var reached = new HashSet<Triangle> { t };
                    t.region = region.id;
                    var queue = new Queue<Triangle>();
                    queue.Enqueue(t);
                    Flood(queue, x => reached.Contains(x), x => { reached.Add(x); x.region = region.id; });
                }
            }

            foreach (var t in mesh.triangles)
            {
                if (t.dead || !t.infected)
                {
                    continue;
                }
                t.dead = true;
                for (int i = 0; i < 3; i++)
                {
                    var nb = t.n[i];
                    // The surviving neighbor's link back to t is cleared, so that edge becomes a
                    // mesh boundary; the edge that runs v[i+1] -> v[i+2] in t runs the other way
                    // in the neighbor.
                    if (nb != null && !nb.infected)
                    {
                        var j = nb.EdgeIndex(t.v[(i + 2) % 3], t.v[(i + 1) % 3]);
                        if (j >= 0)
                        {
                            nb.n[j] = null;
                        }
                    }
                }
            }
            mesh.Purge();

            // Segments and vertices that no triangle keeps are dropped.
            var kept = new HashSet<Segment>();
            // tri is cleared and then set again from each triangle in mesh.triangles, so a vertex
            // left with null is held by none of them.
            foreach (var v in mesh.vertices)
            {
                v.tri = null;
            }
            foreach (var t in mesh.triangles)
            {
                foreach (var v in t.v)
                {
                    v.tri = t;
                }
                foreach (var s in t.s)
                {
                    if (s != null)
                    {
                        kept.Add(s);
                    }
                }
            }
            // A subsegment is kept only when it is live and still held by a triangle in the list.
            mesh.subsegs = mesh.subsegs.Where(s => !s.dead && kept.Contains(s)).ToList();
            foreach (var v in mesh.vertices)
            {
                if (v.tri == null)
                {
                    v.type = VertexType.UndeadVertex;
                }
            }
        }

        private static void Flood(Queue<Triangle> queue, Func<Triangle, bool> reached, Action<Triangle> reach)
        {
            while (queue.Count > 0)
            {
                var t = queue.Dequeue();
                for (int i = 0; i < 3; i++)
                {
                    var nb = t.n[i];
                    // A triangle is marked before it is queued, so each one is queued at most once
                    // per flood; only edges without a segment on t's side are crossed.
                    if (nb != null && t.s[i] == null && !reached(nb))
                    {
                        reach(nb);
                        queue.Enqueue(nb);
                    }
                }
            }
        }
    }
}
