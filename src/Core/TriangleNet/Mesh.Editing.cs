/*
 * Changes a triangle mesh in place through local operations that all keep one layout. Each
 * triangle lists its vertices counter-clockwise, and neighbor n[i] and segment s[i] belong to the
 * edge opposite v[i], with both sides of an edge linked to each other. Removed triangles are only
 * marked dead and stay in the triangles list. New ones come from MakeTriangle, which also points
 * each vertex's tri at them, and Stitch restores the neighbor links afterwards. InsertVertex,
 * Retriangulate and MakeDelaunay all follow this kill, make, stitch order, and TrianglesAround,
 * FindEdge and Locate rely on the links being right after each change.
 */
using System.Collections.Generic;
using IXRARIX.Core.TriangleNet.Data;
using IXRARIX.Core.TriangleNet.Geometry;

namespace IXRARIX.Core.TriangleNet
{
    /// <summary>
    /// The local operations the triangulator and the refinement are built from: point location,
    /// vertex insertion (Bowyer-Watson cavity), segment recovery and edge flips.
    /// </summary>
    public partial class Mesh
    {
        /// <summary>
        /// The last triangle made. Locate starts its walk here when it is given no live start, so a
        /// lookup right after an insertion begins near that insertion.
        /// </summary>
        private Triangle mRecent;

        /// <summary>
        /// Neighbor links are left empty for the caller to fill, normally through Stitch. Copying
        /// region and area from like lets replacement triangles keep the region tag and area limit
        /// of the triangle whose place they take.
        /// </summary>
        internal Triangle MakeTriangle(Vertex a, Vertex b, Vertex c, Triangle like)
        {
            var t = new Triangle(a, b, c);
            if (like != null)
            {
                t.region = like.region;
                t.area = like.area;
            }
            triangles.Add(t);
            // Each corner's tri moves to the new triangle, so TrianglesAround starts from a live
            // triangle even after the old triangles around that corner were killed.
            a.tri = t;
            b.tri = t;
            c.tri = t;
            mRecent = t;
            return t;
        }

        internal Triangle AnyTriangle()
        {
            if (mRecent != null && !mRecent.dead)
            {
                return mRecent;
            }
            // Falls back to a linear scan for the first live triangle; returns null when there is
            // none.
            return triangles.Find(t => !t.dead);
        }

        /// <summary>
        /// The live triangles around a vertex, counter-clockwise from the one it points to (and
        /// clockwise from there where the fan is open).
        /// </summary>
        internal static List<Triangle> TrianglesAround(Vertex a)
        {
            var result = new List<Triangle>();
            var start = a.tri;
            // A vertex with no triangle, or whose tri is dead or no longer holds it, gives an
            // empty fan.
            if (start == null || start.dead || start.IndexOf(a) < 0)
            {
                return result;
            }

            var t = start;
            do
            {
                result.Add(t);
                // In a triangle with a at index i, crossing the edge opposite v[i+1] (the edge
                // from v[i+2] to a) reaches the next triangle counter-clockwise around a. The loop
                // stops on returning to start, on a missing neighbor or at the cap of 100000.
                t = t.n[(t.IndexOf(a) + 1) % 3];
            }
            while (t != null && t != start && result.Count < 100000);

            // A null neighbor means the fan is open, so the walk restarts at start and goes
            // clockwise across the edge opposite v[i+2] to collect the triangles on the other
            // side.
            if (t == null)
            {
                t = start.n[(start.IndexOf(a) + 2) % 3];
                while (t != null && result.Count < 100000)
                {
                    result.Add(t);
                    t = t.n[(t.IndexOf(a) + 2) % 3];
                }
            }
            return result;
        }

        /// <summary>
        /// Finds the triangle that holds the edge from -> to counter-clockwise.
        /// </summary>
        internal static bool FindEdge(Vertex from, Vertex to, out Triangle triangle, out int edge)
        {
            foreach (var t in TrianglesAround(from))
            {
                // EdgeIndex only matches when from -> to runs in the triangle's own
                // counter-clockwise order, so the triangle found lies left of from -> to and edge
                // is the index of its vertex opposite that edge. A vertex with an empty fan finds
                // nothing.
                var i = t.EdgeIndex(from, to);
                if (i >= 0)
                {
                    triangle = t;
                    edge = i;
                    return true;
                }
            }
            triangle = null;
            edge = -1;
            return false;
        }

        /// <summary>
        /// Walks from start towards p, always over an edge that p lies beyond.
        /// </summary>
        internal LocateResult Locate(Point p, Triangle start, out Triangle found, out int index)
        {
            // Without a live start the walk begins at AnyTriangle; an empty mesh returns Outside
            // with found null.
            var t = start == null || start.dead ? AnyTriangle() : start;
            found = null;
            index = -1;
            if (t == null)
            {
                return LocateResult.Outside;
            }

            // turn shifts which edge is tested first on each step, so the walk does not always
            // prefer the same edge.
            var turn = 0;
            var limit = triangles.Count + 100;
            for (int step = 0; step < limit; step++)
            {
                var moved = false;
                for (int k = 0; k < 3; k++)
                {
                    var i = (k + turn) % 3;
                    // Orient below 0 puts p strictly on the side of edge v[i+1] -> v[i+2] away
                    // from the triangle's interior, so the walk crosses that edge. With no
                    // triangle behind it, p is outside the mesh, and found and index name the
                    // boundary triangle and the edge the walk left through.
                    if (Primitives.Orient(t.v[(i + 1) % 3], t.v[(i + 2) % 3], p) < 0)
                    {
                        if (t.n[i] == null)
                        {
                            found = t;
                            index = i;
                            return LocateResult.Outside;
                        }
                        t = t.n[i];
                        moved = true;
                        break;
                    }
                }
                if (!moved)
                {
                    return Classify(t, p, out found, out index);
                }
                turn = (turn + 1) % 3;
            }

            // Once the walk runs past triangles.Count + 100 steps, every live triangle is tested
            // directly. A point inside one or on its edge is classified there; a point in none is
            // Outside with found null.
            foreach (var candidate in triangles)
            {
                if (!candidate.dead
                    && Primitives.Orient(candidate.v[0], candidate.v[1], p) >= 0
                    && Primitives.Orient(candidate.v[1], candidate.v[2], p) >= 0
                    && Primitives.Orient(candidate.v[2], candidate.v[0], p) >= 0)
                {
                    return Classify(candidate, p, out found, out index);
                }
            }
            return LocateResult.Outside;
        }

        private static LocateResult Classify(Triangle t, Point p, out Triangle found, out int index)
        {
            found = t;
            // Coordinates are compared exactly, so a vertex counts as hit only when p has its very
            // coordinates, and index then names that vertex. Otherwise a zero orientation against
            // an edge gives OnEdge, with index naming the vertex opposite that edge; anything else
            // is InTriangle with index -1.
            for (index = 0; index < 3; index++)
            {
                if (t.v[index].x == p.x && t.v[index].y == p.y)
                {
                    return LocateResult.OnVertex;
                }
            }
            for (index = 0; index < 3; index++)
            {
                if (Primitives.Orient(t.v[(index + 1) % 3], t.v[(index + 2) % 3], p) == 0)
                {
                    return LocateResult.OnEdge;
                }
            }
            index = -1;
            return LocateResult.InTriangle;
        }

        /// <summary>
        /// Walks the straight line from the centroid of start to target. Returns false when the
        /// line leaves the mesh or meets a segment first (then blocking is that segment).
        /// </summary>
        internal bool WalkTo(Triangle start, Point target, out Triangle found, out Segment blocking)
        {
            // g, the centroid of start, is the fixed origin of the line g -> target that the walk
            // follows.
            var g = new Point((start.v[0].x + start.v[1].x + start.v[2].x) / 3.0,
                              (start.v[0].y + start.v[1].y + start.v[2].y) / 3.0);
            var current = start;
            var entry = -1;
            found = null;
            blocking = null;

            var limit = triangles.Count + 100;
            for (int step = 0; step < limit; step++)
            {
                var exit = -1;
                for (int i = 0; i < 3 && exit < 0; i++)
                {
                    var u = current.v[(i + 1) % 3];
                    var w = current.v[(i + 2) % 3];
                    // An exit edge must have target beyond it and must be cut by the line, with u
                    // on or right of g -> target and w on or left of it. The entry edge is never
                    // taken, so the walk cannot step straight back.
                    if (i != entry && Primitives.Orient(u, w, target) < 0
                        && Primitives.Orient(g, target, u) <= 0 && Primitives.Orient(g, target, w) >= 0)
                    {
                        exit = i;
                    }
                }
                // If no edge passes both tests, any non-entry edge with target beyond it is taken
                // instead.
                for (int i = 0; i < 3 && exit < 0; i++)
                {
                    if (i != entry && Primitives.Orient(current.v[(i + 1) % 3], current.v[(i + 2) % 3], target) < 0)
                    {
                        exit = i;
                    }
                }
                // No edge has target beyond it, so target lies in current or on its boundary.
                if (exit < 0)
                {
                    found = current;
                    return true;
                }
                if (current.s[exit] != null)
                {
                    blocking = current.s[exit];
                    return false;
                }
                var next = current.n[exit];
                if (next == null)
                {
                    return false;
                }
                // The shared edge runs the other way in next, so looking up exit's endpoints in
                // reverse gives the index of the edge the walk came in through.
                entry = next.EdgeIndex(current.v[(exit + 2) % 3], current.v[(exit + 1) % 3]);
                current = next;
            }
            // Running out of steps returns false with both found and blocking null.
            return false;
        }

        /// <summary>
        /// True when p lies strictly inside the circle whose diameter is a-b.
        /// </summary>
        internal static bool Encroaches(Point p, Point a, Point b)
        {
            // p is inside the circle on diameter a-b exactly when the angle a-p-b is obtuse, which
            // is when the vectors from p to a and to b have a negative dot product. With a = (0,
            // 0) and b = (2, 0), p = (1, 0.5) gives -1 + 0.25 = -0.75, so it is inside; p = (1, 1)
            // gives -1 + 1 = 0, so it is on the circle and does not encroach.
            return (a.x - p.x) * (b.x - p.x) + (a.y - p.y) * (b.y - p.y) < 0;
        }

        /// <summary>
        /// Inserts p by removing every triangle whose circumcircle holds it (without crossing a
        /// segment other than split) and joining the cavity's edges to p. With split, p goes on
        /// that segment, which becomes two. With reject, p is not inserted when it would encroach
        /// on a segment of the cavity's edge; those segments are listed and Violating returned.
        /// The caller adds p to the vertex list.
        /// </summary>
        internal InsertVertexResult InsertVertex(Vertex p, Triangle start, Segment split, bool reject,
                                                 List<Segment> encroached, List<Triangle> created)
        {
            var initial = new List<Triangle>();
            Triangle t;
            int e;
            // With split given, the seed triangles are the one or two triangles on the segment's
            // sides, found without Locate. If neither side is found, the insert fails before
            // anything is touched.
            if (split != null)
            {
                if (FindEdge(split.a, split.b, out t, out e))
                {
                    initial.Add(t);
                }
                if (FindEdge(split.b, split.a, out t, out e))
                {
                    initial.Add(t);
                }
                if (initial.Count == 0)
                {
                    return InsertVertexResult.Violating;
                }
            }
            else
            {
                // A vertex at p's exact coordinates gives Duplicate and a point outside the mesh
                // gives Violating, both with the mesh unchanged.
                var where = Locate(p, start, out t, out e);
                if (where == LocateResult.OnVertex)
                {
                    return InsertVertexResult.Duplicate;
                }
                if (where == LocateResult.Outside)
                {
                    return InsertVertexResult.Violating;
                }
                initial.Add(t);
                // On an edge, both triangles sharing it hold p, so both start the cavity. A
                // segment edge either rejects p, listing the segment (so encroached must not be
                // null when reject is set), or becomes the segment to split.
                if (where == LocateResult.OnEdge)
                {
                    if (t.s[e] != null)
                    {
                        if (reject)
                        {
                            encroached.Add(t.s[e]);
                            return InsertVertexResult.Violating;
                        }
                        split = t.s[e];
                    }
                    if (t.n[e] != null)
                    {
                        initial.Add(t.n[e]);
                    }
                }
            }

            var excluded = new HashSet<Triangle>();
            List<Triangle> cavity;
            var edges = new List<CavityEdge>();
            while (true)
            {
                cavity = new List<Triangle>(initial);
                var inCavity = new HashSet<Triangle>(initial);
                // The cavity grows breadth-first from the seeds, which join without a circle test.
                // A neighbor joins when p is strictly inside its circumcircle and the shared edge
                // is no segment other than split; excluded triangles never join again.
                for (int k = 0; k < cavity.Count; k++)
                {
                    var c = cavity[k];
                    for (int i = 0; i < 3; i++)
                    {
                        var nb = c.n[i];
                        if (nb == null || inCavity.Contains(nb) || excluded.Contains(nb)
                            || (c.s[i] != null && c.s[i] != split))
                        {
                            continue;
                        }
                        if (Primitives.InCircle(nb.v[0], nb.v[1], nb.v[2], p) > 0)
                        {
                            inCavity.Add(nb);
                            cavity.Add(nb);
                        }
                    }
                }

                // Each cavity edge must see p on its inner side; a triangle that breaks this
                // (only possible through rounding) is left out and the cavity built again.
                edges.Clear();
                var retry = false;
                foreach (var c in cavity)
                {
                    for (int i = 0; i < 3; i++)
                    {
                        var nb = c.n[i];
                        if (split != null && c.s[i] == split)
                        {
                            continue;
                        }
                        // An edge between two cavity triangles disappears, which a segment may not
                        // do. That neighbor reached the cavity some other way around the segment,
                        // so it is excluded and the cavity rebuilt; if the neighbor is a seed, the
                        // insert fails instead.
                        if (nb != null && inCavity.Contains(nb))
                        {
                            if (c.s[i] != null)
                            {
                                if (initial.Contains(nb))
                                {
                                    return InsertVertexResult.Violating;
                                }
                                excluded.Add(nb);
                                retry = true;
                            }
                            continue;
                        }
                        var from = c.v[(i + 1) % 3];
                        var to = c.v[(i + 2) % 3];
                        // The new triangle on this rim edge will be (from, to, p), so p must lie
                        // strictly left of from -> to for it to be counter-clockwise and not flat.
                        // A failing seed ends the insert: p placed exactly on a mesh-boundary edge
                        // with no segment has Orient 0 there and gives Violating.
                        if (Primitives.Orient(from, to, p) <= 0)
                        {
                            if (initial.Contains(c))
                            {
                                return InsertVertexResult.Violating;
                            }
                            excluded.Add(c);
                            retry = true;
                        }
                        edges.Add(new CavityEdge(from, to, c, nb, c.s[i]));
                    }
                }
                // Each retry excludes a triangle that was in the cavity and never joins again, so
                // the loop ends.
                if (!retry)
                {
                    break;
                }
            }

            // No vertex may be left inside the cavity.
            var rim = new HashSet<Vertex>();
            // Each rim edge contributes its start vertex, and split's ends are added because their
            // edges were skipped. A cavity corner outside this set would be left inside the hole
            // with no triangle to hold it, so the insert fails instead.
            foreach (var edge in edges)
            {
                rim.Add(edge.from);
            }
            if (split != null)
            {
                rim.Add(split.a);
                rim.Add(split.b);
            }
            foreach (var c in cavity)
            {
                if (!rim.Contains(c.v[0]) || !rim.Contains(c.v[1]) || !rim.Contains(c.v[2]))
                {
                    return InsertVertexResult.Violating;
                }
            }

            if (reject)
            {
                foreach (var edge in edges)
                {
                    if (edge.seg != null && Encroaches(p, edge.seg.a, edge.seg.b))
                    {
                        encroached.Add(edge.seg);
                    }
                }
                if (encroached.Count > 0)
                {
                    return InsertVertexResult.Violating;
                }
            }

            // Nothing in the mesh has changed before this point, so every earlier return leaves it
            // as it was. The rim is keyed in from -> to order, the direction each new triangle
            // (from, to, p) runs it, so Stitch can find it.
            var boundary = new Dictionary<(Vertex, Vertex), (Triangle, Segment)>();
            foreach (var edge in edges)
            {
                boundary[(edge.from, edge.to)] = (edge.nb, edge.seg);
            }
            foreach (var c in cavity)
            {
                c.dead = true;
            }
            var made = new List<Triangle>();
            foreach (var edge in edges)
            {
                // One triangle per rim edge fans the cavity around p, and each takes region and
                // area from the cavity triangle that owned its edge.
                made.Add(MakeTriangle(edge.from, edge.to, p, edge.owner));
            }
            Stitch(made, boundary);

            // The old segment is marked dead but stays in subsegs. Its two halves keep its mark
            // and replace it on every new edge from p to either end, on both sides when the
            // segment had two.
            if (split != null)
            {
                split.dead = true;
                var first = new Segment(split.a, p, split.mark);
                var second = new Segment(p, split.b, split.mark);
                subsegs.Add(first);
                subsegs.Add(second);
                foreach (var m in made)
                {
                    for (int i = 0; i < 3; i++)
                    {
                        var from = m.v[(i + 1) % 3];
                        var to = m.v[(i + 2) % 3];
                        if ((from == split.a && to == p) || (from == p && to == split.a))
                        {
                            m.s[i] = first;
                        }
                        else if ((from == split.b && to == p) || (from == p && to == split.b))
                        {
                            m.s[i] = second;
                        }
                    }
                }
            }
            created.AddRange(made);

            var result = InsertVertexResult.Successful;
            // Without reject, p is inserted even when it falls inside a rim segment's diametral
            // circle; the result is then Encroaching, and the segment is added to encroached when
            // a list is given.
            foreach (var edge in edges)
            {
                if (edge.seg != null && Encroaches(p, edge.seg.a, edge.seg.b))
                {
                    if (encroached != null)
                    {
                        encroached.Add(edge.seg);
                    }
                    result = InsertVertexResult.Encroaching;
                }
            }
            return result;
        }

        /// <summary>
        /// Links new triangles to each other and to the triangles outside their hole, whose
        /// edges (keyed from -> to as the new triangles run them) give neighbor and segment.
        /// </summary>
        private static void Stitch(List<Triangle> made, Dictionary<(Vertex, Vertex), (Triangle, Segment)> boundary)
        {
            var open = new Dictionary<(Vertex, Vertex), (Triangle, int)>();
            foreach (var t in made)
            {
                for (int i = 0; i < 3; i++)
                {
                    var from = t.v[(i + 1) % 3];
                    var to = t.v[(i + 2) % 3];
                    (Triangle, Segment) outside;
                    (Triangle, int) twin;
                    // A rim edge takes the outside triangle and segment recorded for it, and the
                    // outside triangle, which runs the edge as to -> from, is pointed back at t.
                    if (boundary.TryGetValue((from, to), out outside))
                    {
                        t.n[i] = outside.Item1;
                        t.s[i] = outside.Item2;
                        if (outside.Item1 != null)
                        {
                            var j = outside.Item1.EdgeIndex(to, from);
                            if (j >= 0)
                            {
                                outside.Item1.n[j] = t;
                            }
                        }
                    }
                    else if (open.TryGetValue((to, from), out twin))
                    {
                        // An edge between two new triangles is met once in each direction, and the
                        // second meeting closes the pair; such an edge gets no segment here. An
                        // edge still open at the end keeps a null neighbor.
                        t.n[i] = twin.Item1;
                        twin.Item1.n[twin.Item2] = t;
                        open.Remove((to, from));
                    }
                    else
                    {
                        open[(from, to)] = (t, i);
                    }
                }
            }
        }

        /// <summary>
        /// Makes the edge opposite t's vertex i a segment on both of its sides, unless it is one.
        /// </summary>
        private void SetSegment(Triangle t, int i, int mark)
        {
            if (t.s[i] != null)
            {
                return;
            }
            // The segment runs v[i+1] -> v[i+2], t's own direction, and the same object is set on
            // the neighbor's matching edge so both sides share it. An edge already marked keeps
            // its old segment and mark.
            var seg = new Segment(t.v[(i + 1) % 3], t.v[(i + 2) % 3], mark);
            subsegs.Add(seg);
            t.s[i] = seg;
            var nb = t.n[i];
            if (nb != null)
            {
                var j = nb.EdgeIndex(seg.b, seg.a);
                if (j >= 0)
                {
                    nb.s[j] = seg;
                }
            }
        }

        /// <summary>
        /// Makes a-b a chain of mesh edges marked as segments: removes the triangles it crosses and
        /// fills the two pockets on its sides again; vertices on a-b split it, and a crossed
        /// segment gets a vertex at the crossing.
        /// </summary>
        internal void InsertSegment(Vertex a, Vertex b, int mark, int depth)
        {
            var guard = 0;
            // Each pass either marks the last edge and returns, or moves a forward to a vertex on
            // a-b. depth caps the recursion through SplitAtCrossing at 50, and guard caps the
            // number of passes.
            while (a != b && depth < 50 && guard++ < 100000)
            {
                var fan = TrianglesAround(a);
                // A vertex with no live fan ends the insert with nothing marked.
                if (fan.Count == 0)
                {
                    return;
                }

                foreach (var t in fan)
                {
                    var i = t.IndexOf(a);
                    // If b is the next vertex after a, a-b is the edge opposite v[i+2]; if b is
                    // the one after that, it is the edge opposite v[i+1].
                    if (t.v[(i + 1) % 3] == b)
                    {
                        SetSegment(t, (i + 2) % 3, mark);
                        return;
                    }
                    if (t.v[(i + 2) % 3] == b)
                    {
                        SetSegment(t, (i + 1) % 3, mark);
                        return;
                    }
                }

                Vertex onSegment = null;
                foreach (var t in fan)
                {
                    var i = t.IndexOf(a);
                    for (int k = 1; k <= 2 && onSegment == null; k++)
                    {
                        var x = t.v[(i + k) % 3];
                        // x must lie on the line a-b and strictly between its ends, so both dot
                        // products must be positive. With a = (0, 0) and b = (4, 0), x = (2, 0)
                        // gives 8 and 8 and is taken, so a-x is marked and the walk goes on from
                        // x; x = (5, 0) gives 20 and -4 and is not taken.
                        if (Primitives.Orient(a, b, x) == 0
                            && (x.x - a.x) * (b.x - a.x) + (x.y - a.y) * (b.y - a.y) > 0
                            && (x.x - b.x) * (a.x - b.x) + (x.y - b.y) * (a.y - b.y) > 0)
                        {
                            SetSegment(t, k == 1 ? (i + 2) % 3 : (i + 1) % 3, mark);
                            onSegment = x;
                        }
                    }
                    if (onSegment != null)
                    {
                        break;
                    }
                }
                if (onSegment != null)
                {
                    a = onSegment;
                    continue;
                }

                Triangle current = null;
                var edge = -1;
                foreach (var t in fan)
                {
                    var i = t.IndexOf(a);
                    // The wanted triangle has v[i+1] strictly right and v[i+2] strictly left of a
                    // -> b, so a -> b leaves a through the edge opposite a. When no triangle in
                    // the fan qualifies, the insert stops.
                    if (Primitives.Orient(a, t.v[(i + 1) % 3], b) > 0 && Primitives.Orient(a, t.v[(i + 2) % 3], b) < 0)
                    {
                        current = t;
                        edge = i;
                        break;
                    }
                }
                if (current == null)
                {
                    return;
                }

                // Walk over the crossed edges; right holds the vertices right of a-b, left those
                // on its left, in the order met.
                var crossed = new List<Triangle> { current };
                var right = current.v[(edge + 1) % 3];
                var left = current.v[(edge + 2) % 3];
                var rightChain = new List<Vertex> { right };
                var leftChain = new List<Vertex> { left };
                Vertex end = null;
                while (end == null)
                {
                    // A segment across the path cannot be removed, so a vertex is inserted at the
                    // crossing and the two halves are recovered separately.
                    var seg = current.s[edge];
                    if (seg != null)
                    {
                        SplitAtCrossing(a, b, right, left, seg, current, mark, depth);
                        return;
                    }
                    var next = current.n[edge];
                    // A missing neighbor, or a walk longer than the triangle count, ends the
                    // insert with the crossed triangles untouched.
                    if (next == null || crossed.Count > triangles.Count)
                    {
                        return;
                    }
                    crossed.Add(next);
                    // z is next's vertex opposite the crossed edge, which next holds as left ->
                    // right. If z equals b or lies on a-b, it ends this run. If z is on the left,
                    // the next crossed edge is right -> z, opposite left in next, and z replaces
                    // left; the right side works the same way.
                    var z = next.v[next.EdgeIndex(left, right)];
                    var side = z == b ? 0 : Primitives.Orient(a, b, z);
                    if (side == 0)
                    {
                        end = z;
                    }
                    else if (side > 0)
                    {
                        edge = next.IndexOf(left);
                        left = z;
                        leftChain.Add(z);
                    }
                    else
                    {
                        edge = next.IndexOf(right);
                        right = z;
                        rightChain.Add(z);
                    }
                    current = next;
                }

                // The crossed triangles are replaced so that a-end becomes an edge. The loop then
                // goes on from end, which is either b itself or a vertex on a-b from which the
                // rest is recovered.
                Retriangulate(crossed, a, end, leftChain, rightChain, mark);
                a = end;
            }
        }

        private void SplitAtCrossing(Vertex a, Vertex b, Vertex right, Vertex left, Segment seg, Triangle near, int mark, int depth)
        {
            double dx = b.x - a.x, dy = b.y - a.y;
            double ex = left.x - right.x, ey = left.y - right.y;
            double denominator = dx * ey - dy * ex;
            // Solving a + ratio * (b - a) against the line right -> left with 2D cross products
            // gives the crossing. The denominator cannot be 0 because right and left lie strictly
            // on opposite sides of a-b. With a = (0, 0), b = (4, 0), right = (2, -1) and left =
            // (2, 1), the denominator is 4 * 2 = 8, the numerator 2 * 2 = 4, ratio 0.5 and q = (2,
            // 0).
            double ratio = ((right.x - a.x) * ey - (right.y - a.y) * ex) / denominator;
            var q = new Vertex(a.x + ratio * dx, a.y + ratio * dy, seg.mark, VertexType.SegmentVertex);
            var result = InsertVertex(q, near, seg, false, null, new List<Triangle>());
            // Only a successful split adds q to the vertex list and recovers a-q and q-b one level
            // deeper; otherwise a-b stays unrecovered.
            if (result == InsertVertexResult.Successful || result == InsertVertexResult.Encroaching)
            {
                vertices.Add(q);
                InsertSegment(a, q, mark, depth + 1);
                InsertSegment(q, b, mark, depth + 1);
            }
        }

        private void Retriangulate(List<Triangle> crossed, Vertex a, Vertex end, List<Vertex> leftChain, List<Vertex> rightChain, int mark)
        {
            var inCrossed = new HashSet<Triangle>(crossed);
            var boundary = new Dictionary<(Vertex, Vertex), (Triangle, Segment)>();
            // Every edge of the crossed region that borders an outside triangle or the mesh edge
            // is recorded with its outside neighbor and segment, in the direction the crossed
            // triangle runs it, so Stitch can reattach the refilled triangles.
            foreach (var t in crossed)
            {
                for (int i = 0; i < 3; i++)
                {
                    if (t.n[i] == null || !inCrossed.Contains(t.n[i]))
                    {
                        boundary[(t.v[(i + 1) % 3], t.v[(i + 2) % 3])] = (t.n[i], t.s[i]);
                    }
                }
                t.dead = true;
            }

            var made = new List<Triangle>();
            // The left chain runs from a's side towards end on the left of a -> end. The right
            // chain is reversed so it runs from end towards a on the left of end -> a. The two
            // pockets hold a-end in opposite directions, so Stitch links them as twins, and all
            // their triangles copy region and area from the first crossed triangle.
            FillPocket(a, end, leftChain, crossed[0], made);
            var reversed = new List<Vertex>(rightChain);
            reversed.Reverse();
            FillPocket(end, a, reversed, crossed[0], made);
            Stitch(made, boundary);

            Triangle owner;
            int edge;
            if (FindEdge(a, end, out owner, out edge) || FindEdge(end, a, out owner, out edge))
            {
                SetSegment(owner, edge, mark);
            }
        }

        /// <summary>
        /// Triangulates the polygon from, to, then chain backwards (chain runs from "from" towards
        /// "to" on the left of from -> to) with constrained Delaunay triangles.
        /// </summary>
        private void FillPocket(Vertex from, Vertex to, List<Vertex> chain, Triangle like, List<Triangle> made)
        {
            if (chain.Count == 0)
            {
                return;
            }
            var k = 0;
            // Scans the chain and moves k to any vertex lying strictly inside the circle through
            // from, to and chain[k]; the vertex left in k forms the triangle on from-to.
            for (int j = 1; j < chain.Count; j++)
            {
                if (Primitives.InCircle(from, to, chain[k], chain[j]) > 0)
                {
                    k = j;
                }
            }
            // (from, to, chain[k]) is counter-clockwise because chain vertices lie left of from ->
            // to. The vertices before k form the pocket between from and chain[k], and those after
            // it the pocket between chain[k] and to; an empty part means that edge is already a
            // side of the polygon.
            made.Add(MakeTriangle(from, to, chain[k], like));
            FillPocket(from, chain[k], chain.GetRange(0, k), like, made);
            FillPocket(chain[k], to, chain.GetRange(k + 1, chain.Count - k - 1), like, made);
        }

        /// <summary>
        /// Flips every edge that is no segment and fails the empty-circle test, until none does.
        /// </summary>
        internal void MakeDelaunay()
        {
            var stack = new Stack<(Triangle, int)>();
            foreach (var t in triangles)
            {
                if (!t.dead)
                {
                    // Shared edges are pushed once from each side.
                    stack.Push((t, 0));
                    stack.Push((t, 1));
                    stack.Push((t, 2));
                }
            }

            // The pop budget stops the loop after about 100 pops per triangle, even when edges are
            // still on the stack.
            var limit = 100 * triangles.Count + 1000;
            while (stack.Count > 0 && limit-- > 0)
            {
                var (t, i) = stack.Pop();
                var nb = t.n[i];
                // Entries from a triangle killed by an earlier flip, edges on the mesh boundary
                // and segment edges are skipped.
                if (t.dead || nb == null || t.s[i] != null)
                {
                    continue;
                }
                // a is t's vertex opposite the edge b -> c, which nb runs as c -> b; d is nb's
                // vertex opposite that edge.
                Vertex a = t.v[i], b = t.v[(i + 1) % 3], c = t.v[(i + 2) % 3];
                var j = nb.EdgeIndex(c, b);
                if (j < 0)
                {
                    continue;
                }
                var d = nb.v[j];
                // A flip needs d strictly inside the circumcircle of a, b and c, with d strictly
                // left of a -> b and c strictly left of a -> d. This keeps both new triangles (a,
                // b, d) and (a, d, c) counter-clockwise and not flat; otherwise the quadrilateral
                // is not convex and the edge stays.
                if (Primitives.InCircle(a, b, c, d) <= 0 || Primitives.Orient(a, b, d) <= 0 || Primitives.Orient(a, d, c) <= 0)
                {
                    continue;
                }

                // The pair's four outer edges keep their neighbors and segments through Stitch,
                // which also links the new diagonal a-d between the two new triangles; both copy
                // region and area from t.
                var boundary = new Dictionary<(Vertex, Vertex), (Triangle, Segment)>();
                for (int k = 0; k < 3; k++)
                {
                    if (k != i)
                    {
                        boundary[(t.v[(k + 1) % 3], t.v[(k + 2) % 3])] = (t.n[k], t.s[k]);
                    }
                    if (k != j)
                    {
                        boundary[(nb.v[(k + 1) % 3], nb.v[(k + 2) % 3])] = (nb.n[k], nb.s[k]);
                    }
                }
                t.dead = true;
                nb.dead = true;
                var made = new List<Triangle> { MakeTriangle(a, b, d, t), MakeTriangle(a, d, c, t) };
                Stitch(made, boundary);
                foreach (var m in made)
                {
                    // All edges of the new triangles are pushed again, since their outer sides may
                    // now fail the test.
                    stack.Push((m, 0));
                    stack.Push((m, 1));
                    stack.Push((m, 2));
                }
            }
        }

        /// <summary>
        /// A rim edge of the cavity, stored as from -&gt; to in the counter-clockwise order of
        /// owner, the cavity triangle that holds it. nb is the triangle across the edge (null on
        /// the mesh boundary) and seg is its segment, if any.
        /// </summary>
        private struct CavityEdge
        {
            public readonly Vertex from;
            public readonly Vertex to;
            public readonly Triangle owner;
            public readonly Triangle nb;
            public readonly Segment seg;

            public CavityEdge(Vertex from, Vertex to, Triangle owner, Triangle nb, Segment seg)
            {
                this.from = from;
                this.to = to;
                this.owner = owner;
                this.nb = nb;
                this.seg = seg;
            }
        }
    }
}
