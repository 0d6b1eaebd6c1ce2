/*
 * Refines the mesh with two queues, draining encroached segments before each bad triangle is
 * taken. Apply seeds both queues from the whole mesh. Each successful split or circumcenter
 * insertion then passes its new triangles to Examine, which queues those that break the limits and
 * their segments that are now encroached. Queued items can go stale, so each is checked again for
 * death and badness when dequeued. The loop ends when no bad triangle is left or SteinerLimit
 * vertices have been inserted, then drops dead triangles and segments from the mesh.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IXRARIX.Core.TriangleNet.Data;
using IXRARIX.Core.TriangleNet.Geometry;

namespace IXRARIX.Core.TriangleNet
{
    /// <summary>
    /// Delaunay refinement: splits segments whose diametral circle holds a vertex, and inserts the
    /// circumcenter of every triangle that breaks the Behavior's angle or area limits (or splits
    /// the segments that circumcenter would encroach on).
    /// </summary>
    internal class QualityMesher
    {
        /// <summary>
        /// Cap on mInserted; once reached, Apply stops even with bad triangles or encroached
        /// segments still queued.
        /// </summary>
        private const int SteinerLimit = 500000;

        private readonly Mesh mMesh;
        private readonly Behavior mBehavior;
        private readonly Queue<Triangle> mBadTriangles = new Queue<Triangle>();
        private readonly Queue<Segment> mEncroached = new Queue<Segment>();
        private readonly double mMinAngleCos;
        private readonly double mMaxAngleCos;
        private readonly double mTiny;
        private int mInserted;

        public QualityMesher(Mesh mesh)
        {
            mMesh = mesh;
            mBehavior = mesh.Behavior;
            // An angle below MinAngle has a cosine above mMinAngleCos; for 20 degrees that is
            // about 0.940, so a 15 degree angle (0.966) fails. With the test off, 2.0 is above any
            // cosine, and likewise -2.0 below any for the maximum.
            mMinAngleCos = mBehavior.Quality && mBehavior.MinAngle > 0 ? Math.Cos(mBehavior.MinAngle * Math.PI / 180.0) : 2.0;
            mMaxAngleCos = mBehavior.Quality && mBehavior.MaxAngle > 0 && mBehavior.MaxAngle < 180 ? Math.Cos(mBehavior.MaxAngle * Math.PI / 180.0) : -2.0;

            var used = mesh.Vertices.ToList();
            var size = used.Count == 0 ? 0.0 : Math.Max(used.Max(v => v.x) - used.Min(v => v.x), used.Max(v => v.y) - used.Min(v => v.y));
            // With a 1000-unit bounding box mTiny is 1e-6; edges shorter than this are never
            // split, and an empty mesh gives 0.
            mTiny = 1e-9 * size;
        }

        public void Apply()
        {
            foreach (var segment in mMesh.subsegs.ToList())
            {
                if (!segment.dead && IsEncroached(segment))
                {
                    mEncroached.Enqueue(segment);
                }
            }
            foreach (var t in mMesh.triangles)
            {
                if (!t.dead && IsBad(t))
                {
                    mBadTriangles.Enqueue(t);
                }
            }

            while (mInserted < SteinerLimit)
            {
                while (mEncroached.Count > 0 && mInserted < SteinerLimit)
                {
                    var segment = mEncroached.Dequeue();
                    // An earlier split may have killed this segment or cleared what encroached it,
                    // so it is tested again.
                    if (!segment.dead && IsEncroached(segment))
                    {
                        Split(segment);
                    }
                }
                if (mBadTriangles.Count == 0)
                {
                    break;
                }
                var bad = mBadTriangles.Dequeue();
                if (!bad.dead && IsBad(bad))
                {
                    SplitTriangle(bad);
                }
            }
            mMesh.Purge();
            mMesh.subsegs.RemoveAll(s => s.dead);
        }

        private bool IsEncroached(Segment segment)
        {
            // Segments below mTiny never count as encroached, which puts a floor on how short
            // splitting can make them.
            if (Length(segment.a, segment.b) < mTiny)
            {
                return false;
            }
            Triangle t;
            int edge;
            // FindEdge is tried with the ends in both orders, and the vertex t.v[edge] of each
            // found triangle is tested against the segment.
            if (Mesh.FindEdge(segment.a, segment.b, out t, out edge) && Mesh.Encroaches(t.v[edge], segment.a, segment.b))
            {
                return true;
            }
            return Mesh.FindEdge(segment.b, segment.a, out t, out edge) && Mesh.Encroaches(t.v[edge], segment.a, segment.b);
        }

        /// <summary>
        /// Splits at the middle, or, when just one end is an input vertex, at the power of two
        /// (from that end) nearest the middle, so that splits near a sharp input corner stay on
        /// circles around it.
        /// </summary>
        private bool Split(Segment segment)
        {
            var a = segment.a;
            var b = segment.b;
            var ratio = 0.5;
            var aInput = a.type == VertexType.InputVertex;
            var bInput = b.type == VertexType.InputVertex;
            if (aInput != bInput)
            {
                var length = Length(a, b);
                // Example: length 10 with only a as input gives log2(5) about 2.32, rounded to 2,
                // so distance 4 and ratio 0.4; were b the input end, ratio would be 0.6, leaving
                // the vertex 4 from b.
                var distance = Math.Pow(2.0, Math.Round(Math.Log(0.5 * length, 2.0)));
                ratio = aInput ? distance / length : 1.0 - distance / length;
            }
            var vertex = new Vertex(a.x + ratio * (b.x - a.x), a.y + ratio * (b.y - a.y), segment.mark, VertexType.SegmentVertex);
            var created = new List<Triangle>();
            var result = mMesh.InsertVertex(vertex, null, segment, false, null, created);
            if (result == InsertVertexResult.Successful || result == InsertVertexResult.Encroaching)
            {
                // A vertex is added to the list and counted toward SteinerLimit only when
                // InsertVertex reports Successful or Encroaching.
                mMesh.vertices.Add(vertex);
                mInserted++;
                Examine(created);
                return true;
            }
            return false;
        }

        private void SplitTriangle(Triangle bad)
        {
            double x, y;
            Primitives.CircumCenter(bad.v[0], bad.v[1], bad.v[2], out x, out y);
            // Collinear vertices make the divisor in CircumCenter zero, giving NaN or infinity;
            // the triangle is then dropped without being queued again.
            if (double.IsNaN(x) || double.IsNaN(y) || double.IsInfinity(x) || double.IsInfinity(y))
            {
                return;
            }
            var center = new Vertex(x, y, 0, VertexType.FreeVertex);

            Triangle found;
            Segment blocking;
            if (!mMesh.WalkTo(bad, center, out found, out blocking))
            {
                // The circumcenter lies beyond a segment: split that segment instead.
                if (blocking != null && !blocking.dead && Split(blocking))
                {
                    // The bad triangle goes back in the queue, if still alive, so its circumcenter
                    // is tried again after the split.
                    Requeue(bad);
                }
                return;
            }

            var created = new List<Triangle>();
            var encroached = new List<Segment>();
            // When the circumcenter would encroach on segments, insertion is refused and those
            // segments fill encroached; they are split below instead.
            var result = mMesh.InsertVertex(center, found, null, true, encroached, created);
            if (result == InsertVertexResult.Successful || result == InsertVertexResult.Encroaching)
            {
                mMesh.vertices.Add(center);
                mInserted++;
                Examine(created);
            }
            else if (encroached.Count > 0)
            {
                var split = false;
                // Distinct splits each reported segment once even if several triangles reported
                // it.
                foreach (var segment in encroached.Distinct())
                {
                    if (!segment.dead && Split(segment))
                    {
                        split = true;
                    }
                }
                if (split)
                {
                    Requeue(bad);
                }
            }
        }

        private void Requeue(Triangle t)
        {
            if (!t.dead)
            {
                mBadTriangles.Enqueue(t);
            }
        }

        private void Examine(List<Triangle> created)
        {
            foreach (var t in created)
            {
                if (t.dead)
                {
                    continue;
                }
                if (IsBad(t))
                {
                    mBadTriangles.Enqueue(t);
                }
                foreach (var segment in t.s)
                {
                    if (segment != null && !segment.dead && IsEncroached(segment))
                    {
                        mEncroached.Enqueue(segment);
                    }
                }
            }
        }

        private bool IsBad(Triangle t)
        {
            Vertex a = t.v[0], b = t.v[1], c = t.v[2];
            // Signed area, positive when the three vertices run counter-clockwise.
            var area = 0.5 * ((b.x - a.x) * (c.y - a.y) - (b.y - a.y) * (c.x - a.x));

            var limit = double.MaxValue;
            if (mBehavior.MaxArea > 0)
            {
                limit = mBehavior.MaxArea;
            }
            // With VarArea, a positive per-triangle area tightens the limit; the smaller of the
            // two wins.
            if (mBehavior.VarArea && t.area > 0)
            {
                limit = Math.Min(limit, t.area);
            }

            // Squared length of the edge opposite each vertex.
            var squared = new double[3];
            for (int i = 0; i < 3; i++)
            {
                var p = t.v[(i + 1) % 3];
                var q = t.v[(i + 2) % 3];
                squared[i] = (p.x - q.x) * (p.x - q.x) + (p.y - q.y) * (p.y - q.y);
            }
            var shortest = 0;
            var longest = 0;
            for (int i = 1; i < 3; i++)
            {
                if (squared[i] < squared[shortest])
                {
                    shortest = i;
                }
                if (squared[i] > squared[longest])
                {
                    longest = i;
                }
            }
            // A triangle with an edge below mTiny is never bad, which stops refinement around
            // near-duplicate points.
            if (Math.Sqrt(squared[shortest]) < mTiny)
            {
                return false;
            }
            // Area is tested before angles, so an oversized triangle is bad whatever its shape or
            // segments.
            if (area > limit)
            {
                return true;
            }

            // The shortest edge faces the smallest angle, so only that angle needs testing against
            // the minimum.
            if (Cosine(squared, shortest) > mMinAngleCos)
            {
                // The smallest angle lies between two segments: it is the input's own and no
                // vertex can widen it.
                var between = t.s[(shortest + 1) % 3] != null && t.s[(shortest + 2) % 3] != null;
                if (!between)
                {
                    return true;
                }
            }
            // The longest edge faces the largest angle; a cosine below mMaxAngleCos means that
            // angle exceeds MaxAngle.
            return Cosine(squared, longest) < mMaxAngleCos;
        }

        /// <summary>
        /// Cosine of the angle at vertex i, from the squared lengths of the edges opposite each
        /// vertex.
        /// </summary>
        private static double Cosine(double[] squared, int i)
        {
            // Law of cosines on the two edges meeting at vertex i: a 3-4-5 triangle gives squared
            // = [25, 16, 9] and for i = 0 (16 + 9 - 25) / (2 * 12) = 0, a right angle.
            var p = squared[(i + 1) % 3];
            var q = squared[(i + 2) % 3];
            return (p + q - squared[i]) / (2.0 * Math.Sqrt(p * q));
        }

        private static double Length(Point a, Point b)
        {
            return Math.Sqrt((a.x - b.x) * (a.x - b.x) + (a.y - b.y) * (a.y - b.y));
        }
    }
}
