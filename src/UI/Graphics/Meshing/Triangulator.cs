using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace IXRARIX.UI.Graphics.Meshing
{
    /// <summary>
    /// Triangulates an outline with holes by ear clipping. Each hole is joined to the outline by a
    /// bridge from its rightmost vertex, so the two bridge ends appear twice in the output vertices.
    /// </summary>
    public static class Triangulator
    {
        public static void Triangulate(List<Point> shape, List<List<Point>> holes, out List<Point> vertices, out List<int> indices)
        {
            vertices = new List<Point>();
            indices = new List<int>();
            if (shape == null || shape.Count < 3)
                return;

            var polygon = new CyclicalList<Vertex>(Ordered(shape, WindingOrder.CounterClockwise, vertices));
            if (holes != null)
            {
                // The hole lying furthest right is cut in first, so later bridges can't cross it.
                var ordered = holes.Where(h => h != null && h.Count >= 3).OrderByDescending(h => h.Max(p => p.X));
                foreach (var hole in ordered)
                    polygon = CutHole(polygon, Ordered(hole, WindingOrder.Clockwise, vertices), vertices);
            }

            ClipEars(polygon, indices);
        }

        private static List<Vertex> Ordered(List<Point> points, WindingOrder order, List<Point> vertices)
        {
            var list = points.Select(p => new Vector(p.X, p.Y)).ToList();
            if (Winding(list) != order)
                list.Reverse();
            var result = new List<Vertex>(list.Count);
            foreach (var v in list)
            {
                result.Add(new Vertex(v, vertices.Count));
                vertices.Add(new Point(v.X, v.Y));
            }
            return result;
        }

        private static WindingOrder Winding(IList<Vector> points)
        {
            double area = 0.0;
            for (int p = points.Count - 1, q = 0; q < points.Count; p = q++)
                area += points[p].X * points[q].Y - points[q].X * points[p].Y;
            return area >= 0.0 ? WindingOrder.CounterClockwise : WindingOrder.Clockwise;
        }

        /// <summary>
        /// A ray from the hole's rightmost vertex M toward +X hits the nearest outline edge; its
        /// endpoint further right is the bridge vertex unless outline vertices lie inside the
        /// triangle of M, the hit point and that endpoint, in which case the one seen at the
        /// smallest angle from the ray is taken.
        /// </summary>
        private static CyclicalList<Vertex> CutHole(CyclicalList<Vertex> polygon, List<Vertex> hole, List<Point> vertices)
        {
            int mi = 0;
            for (int i = 1; i < hole.Count; i++)
                if (hole[i].Position.X > hole[mi].Position.X)
                    mi = i;
            var m = hole[mi];
            var direction = new Vector(1.0, 0.0);

            int edge = -1;
            double nearest = double.MaxValue;
            for (int i = 0; i < polygon.Count; i++)
            {
                var segment = new LineSegment(polygon[i], polygon[i + 1]);
                if (segment.A.Position.X < m.Position.X && segment.B.Position.X < m.Position.X)
                    continue;
                double? distance = segment.IntersectsWithRay(m.Position, direction);
                if (distance.HasValue && distance.Value < nearest)
                {
                    nearest = distance.Value;
                    edge = i;
                }
            }
            if (edge < 0)
                return polygon;

            var hit = m.Position + direction * nearest;
            int bridge = polygon[edge].Position.X > polygon[edge + 1].Position.X ? edge : edge + 1;
            var candidate = polygon[bridge];
            if (candidate.Position != hit)
            {
                var hitVertex = new Vertex(hit, -1);
                double bestCos = -2.0;
                for (int i = 0; i < polygon.Count; i++)
                {
                    var p = polygon[i];
                    if (i == bridge % polygon.Count || p.Position.X < m.Position.X)
                        continue;
                    if (!Triangle.ContainsPoint(m, hitVertex, candidate, p))
                        continue;
                    var toP = p.Position - m.Position;
                    double cos = toP.X / toP.Length;
                    if (cos > bestCos)
                    {
                        bestCos = cos;
                        bridge = i;
                    }
                }
            }
            bridge %= polygon.Count;

            var result = new CyclicalList<Vertex>();
            for (int i = 0; i <= bridge; i++)
                result.Add(polygon[i]);
            for (int i = 0; i <= hole.Count; i++)
                result.Add(i < hole.Count ? hole[(mi + i) % hole.Count] : Duplicate(m, vertices));
            result.Add(Duplicate(polygon[bridge], vertices));
            for (int i = bridge + 1; i < polygon.Count; i++)
                result.Add(polygon[i]);
            return result;
        }

        private static Vertex Duplicate(Vertex v, List<Point> vertices)
        {
            vertices.Add(new Point(v.Position.X, v.Position.Y));
            return new Vertex(v.Position, vertices.Count - 1);
        }

        /// <summary>
        /// Clips convex corners whose triangle holds no other vertex; corners on a straight line
        /// are dropped without a triangle. Stops when a full pass finds no ear (a self-crossing
        /// outline), keeping the triangles found so far.
        /// </summary>
        private static void ClipEars(CyclicalList<Vertex> polygon, List<int> indices)
        {
            while (polygon.Count > 3)
            {
                bool clipped = false;
                for (int i = 0; i < polygon.Count; i++)
                {
                    var a = polygon[i - 1];
                    var b = polygon[i];
                    var c = polygon[i + 1];
                    var ab = b.Position - a.Position;
                    var bc = c.Position - b.Position;
                    double cross = Vector.CrossProduct(ab, bc);
                    if (System.Math.Abs(cross) <= 1e-10 * ab.Length * bc.Length)
                    {
                        polygon.RemoveAt(i);
                        clipped = true;
                        break;
                    }
                    if (cross < 0.0 || !IsEar(polygon, a, b, c))
                        continue;
                    indices.Add(a.Index);
                    indices.Add(b.Index);
                    indices.Add(c.Index);
                    polygon.RemoveAt(i);
                    clipped = true;
                    break;
                }
                if (!clipped)
                    return;
            }
            if (polygon.Count == 3)
            {
                indices.Add(polygon[0].Index);
                indices.Add(polygon[1].Index);
                indices.Add(polygon[2].Index);
            }
        }

        private static bool IsEar(CyclicalList<Vertex> polygon, Vertex a, Vertex b, Vertex c)
        {
            foreach (var p in polygon)
            {
                if (p.Position == a.Position || p.Position == b.Position || p.Position == c.Position)
                    continue;
                if (Triangle.ContainsPoint(a, b, c, p))
                    return false;
            }
            return true;
        }
    }
}
