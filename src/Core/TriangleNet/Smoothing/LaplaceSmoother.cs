/*
 * Smooths a mesh in place by sweeping its FreeVertex vertices and letting Relax move each one to
 * the mean of the corners that follow it around its fan. A move is taken only when every fan
 * triangle passes Orient and its area limit and the worst smallest angle does not shrink. Moves
 * are written at once, so later vertices in a sweep already see them.
 */
using System;
using System.Linq;
using IXRARIX.Core.TriangleNet.Data;
using IXRARIX.Core.TriangleNet.Geometry;

namespace IXRARIX.Core.TriangleNet.Smoothing
{
    /// <summary>
    /// Moves each vertex that refinement inserted inside the mesh towards the mean of its
    /// neighbors, where that keeps every triangle around it valid, no worse in its smallest angle
    /// and within its area limit. Input and segment vertices stay where they are.
    /// </summary>
    public class LaplaceSmoother : ISmoother
    {
        private const int Passes = 5;

        private readonly Mesh mMesh;

        public LaplaceSmoother(Mesh mesh)
        {
            mMesh = mesh;
        }

        public void Smooth()
        {
            // At most five sweeps; a sweep that moves nothing ends the loop early.
            for (int pass = 0; pass < Passes; pass++)
            {
                var moved = 0;
                foreach (var vertex in mMesh.vertices.Where(v => v.type == VertexType.FreeVertex))
                {
                    if (Relax(vertex))
                    {
                        moved++;
                    }
                }
                if (moved == 0)
                {
                    break;
                }
            }
        }

        private bool Relax(Vertex vertex)
        {
            var fan = Mesh.TrianglesAround(vertex);
            // Fewer than three triangles, or a null n entry at the slot after the vertex in any of
            // them, leaves the vertex in place.
            if (fan.Count < 3 || fan.Any(t => t.n[(t.IndexOf(vertex) + 1) % 3] == null))
            {
                return false;
            }

            // Each fan triangle gives one point, so with six fan triangles the target is the mean
            // of six points.
            double x = 0, y = 0;
            foreach (var t in fan)
            {
                var next = t.v[(t.IndexOf(vertex) + 1) % 3];
                x += next.x;
                y += next.y;
            }
            var target = new Point(x / fan.Count, y / fan.Count);

            // The maximum cosine belongs to the fan's worst triangle.
            var before = fan.Max(t => SmallestAngleCosine(t.v[0], t.v[1], t.v[2]));
            var after = double.MinValue;
            foreach (var t in fan)
            {
                var i = t.IndexOf(vertex);
                var u = t.v[(i + 1) % 3];
                var w = t.v[(i + 2) % 3];
                // Orient must be above zero for each rebuilt triangle, and its area must stay
                // within Limit.
                if (Primitives.Orient(target, u, w) <= 0 || Area(target, u, w) > Limit(t))
                {
                    return false;
                }
                after = Math.Max(after, SmallestAngleCosine(target, u, w));
            }
            // Equal quality still allows the move.
            if (after > before)
            {
                return false;
            }

            vertex.x = target.x;
            vertex.y = target.y;
            return true;
        }

        private double Limit(Triangle t)
        {
            // With MaxArea 2, and VarArea set with a triangle area of 0.5, the limit is 0.5; with
            // neither set there is no cap.
            var limit = double.MaxValue;
            if (mMesh.Behavior.MaxArea > 0)
            {
                limit = mMesh.Behavior.MaxArea;
            }
            if (mMesh.Behavior.VarArea && t.area > 0)
            {
                limit = Math.Min(limit, t.area);
            }
            return limit;
        }

        private static double Area(Point a, Point b, Point c)
        {
            // The result is signed: positive when a, b, c run counterclockwise.
            return 0.5 * ((b.x - a.x) * (c.y - a.y) - (b.y - a.y) * (c.x - a.x));
        }

        /// <summary>
        /// The largest of the three angle cosines, i.e. the cosine of the smallest angle.
        /// </summary>
        private static double SmallestAngleCosine(Point a, Point b, Point c)
        {
            var points = new[] { a, b, c };
            var largest = double.MinValue;
            for (int i = 0; i < 3; i++)
            {
                var p = points[i];
                var q = points[(i + 1) % 3];
                var r = points[(i + 2) % 3];
                double ux = q.x - p.x, uy = q.y - p.y, vx = r.x - p.x, vy = r.y - p.y;
                // The cosine of the angle at p comes from the dot product of its two edge vectors
                // over their lengths.
                var cosine = (ux * vx + uy * vy) / Math.Sqrt((ux * ux + uy * uy) * (vx * vx + vy * vy));
                largest = Math.Max(largest, cosine);
            }
            return largest;
        }
    }
}
