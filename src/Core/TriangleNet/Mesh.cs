/*
 * Holds the vertex, triangle, segment, hole and region lists that the triangulation steps share
 * and that Triangulate, Refine, Smooth and Renumber hand to helper classes. Triangulate must run
 * first: it clears every list, loads the input, then has an Incremental triangulator fill the mesh
 * in place. Dead triangles stay in the list until Purge removes them, so Triangles, NumberOfEdges
 * and Renumber purge before reading.
 */
using System.Collections.Generic;
using System.Linq;
using IXRARIX.Core.TriangleNet.Algorithm;
using IXRARIX.Core.TriangleNet.Data;
using IXRARIX.Core.TriangleNet.Geometry;
using IXRARIX.Core.TriangleNet.Smoothing;

namespace IXRARIX.Core.TriangleNet
{
    /// <summary>
    /// A constrained Delaunay triangulation of an InputGeometry: Triangulate builds it, Refine
    /// brings it to the Behavior's angle and area limits, Smooth evens out the inserted vertices
    /// and Renumber gives vertices and triangles contiguous IDs.
    /// </summary>
    public partial class Mesh
    {
        /// <summary>
        /// Vertices of every type, including UndeadVertex ones that Vertices skips; QualityMesher
        /// appends the vertices it inserts here.
        /// </summary>
        internal readonly List<Vertex> vertices = new List<Vertex>();
        internal readonly List<Triangle> triangles = new List<Triangle>();
        internal List<Segment> subsegs = new List<Segment>();
        internal readonly List<InputGeometry.InputSegment> inputSegments = new List<InputGeometry.InputSegment>();
        internal readonly List<Point> holes = new List<Point>();
        internal readonly List<InputGeometry.RegionPointer> regions = new List<InputGeometry.RegionPointer>();

        private readonly Behavior mBehavior = new Behavior();

        public Behavior Behavior
        {
            get { return mBehavior; }
        }

        public ICollection<Triangle> Triangles
        {
            get
            {
                // Purging first keeps dead triangles out of the returned view.
                Purge();
                return triangles.AsReadOnly();
            }
        }

        /// <summary>
        /// The vertices that triangles use, in ID order once Renumber has run.
        /// </summary>
        public IEnumerable<Vertex> Vertices
        {
            get { return vertices.Where(v => v.type != VertexType.UndeadVertex); }
        }

        /// <summary>
        /// Every edge counted once, shared or not.
        /// </summary>
        public int NumberOfEdges
        {
            get
            {
                Purge();
                // Each triangle has three edges and each null entry in its n adds one, so with t
                // triangles and k nulls the count is (3t + k) / 2: a lone triangle with three
                // nulls gives (3 + 3) / 2 = 3.
                int open = triangles.Sum(t => t.n.Count(n => n == null));
                return (3 * triangles.Count + open) / 2;
            }
        }

        public void Triangulate(InputGeometry input)
        {
            // Clearing lets a second call start from nothing instead of mixing two inputs.
            vertices.Clear();
            triangles.Clear();
            subsegs.Clear();
            inputSegments.Clear();
            holes.Clear();
            regions.Clear();

            foreach (var point in input.points)
            {
                // Marking these as InputVertex matters later: QualityMesher splits segments with
                // exactly one input end off-center.
                vertices.Add(new Vertex(point.x, point.y, point.mark, VertexType.InputVertex));
            }
            inputSegments.AddRange(input.segments);
            holes.AddRange(input.holes);
            regions.AddRange(input.regions);

            ITriangulator triangulator = new Incremental();
            triangulator.Triangulate(this);
        }

        public void Refine()
        {
            new QualityMesher(this).Apply();
        }

        public void Smooth()
        {
            ISmoother smoother = new LaplaceSmoother(this);
            smoother.Smooth();
        }

        public void Renumber()
        {
            Purge();
            // Only vertices listed by Vertices get IDs, from 0 in list order, so UndeadVertex ones
            // keep whatever ID they had.
            var id = 0;
            foreach (var vertex in Vertices)
            {
                vertex.id = id++;
            }
            for (int i = 0; i < triangles.Count; i++)
            {
                triangles[i].id = i;
            }
            // Dead segments are dropped before numbering so segment IDs run from 0 with no gaps.
            subsegs.RemoveAll(s => s.dead);
            for (int i = 0; i < subsegs.Count; i++)
            {
                subsegs[i].id = i;
            }
        }

        internal void Purge()
        {
            triangles.RemoveAll(t => t.dead);
        }
    }
}
