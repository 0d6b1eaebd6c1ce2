/*
 * Triangulates a simple 2D polygon by ear clipping and returns index triples into the input
 * points. The polygon's orientation is normalized first. Triangulate then repeatedly takes three
 * consecutive remaining vertices, asks Snip whether they form a convex ear with no other remaining
 * vertex inside, records it, and drops the middle vertex. If no ear is found for 2·nv consecutive
 * tries, the partial index list is returned.
 */
using System.Collections.Generic;
using System.Windows;

namespace IXRARIX.UI.Graphics.Meshing
{
    public class SimpleTriangulator
    {
        private List<Vector> m_points = new List<Vector>();
        /// <summary>
        /// Minimum cross product for an ear; nearly collinear or clockwise triples are rejected.
        /// </summary>
        private double epsilon = 0.0000000001;

        public SimpleTriangulator(Vector[] points)
        {
            m_points = new List<Vector>(points);
        }

        public int[] Triangulate()
        {
            List<int> indices = new List<int>();
            int n = m_points.Count;
            // Fewer than three points gives an empty array.
            if (n < 3) return indices.ToArray();

            // V holds the remaining polygon as indices into m_points, arranged so the working
            // order always has positive signed area.
            int[] V = new int[n];

            // we want a counter-clockwise polygon in V
            if (0.0f < Area())
                for (int v = 0; v < n; v++)
                    V[v] = v;
            else
                for (int v = 0; v < n; v++)
                    V[v] = (n - 1) - v;

            // Number of vertices still in V; the loop needs one ear per pass until only two
            // remain.
            int nv = n;

            // remove nv-2 vertices, creating 1 triangle every time
            int count = 2 * nv; // error detection

            // # triangles in mesh
            int t = 0;

            // index of current vertex
            int m = nv - 1;

            while (nv > 2)
            {
                // error detection for complex polygons
                if (count-- <= 0)
                    return indices.ToArray();

                // u, m and w are three consecutive positions in V, wrapping to 0. Example: with nv
                // 4 and m 3, u stays 3, m wraps to 0 and w becomes 1. Starting m at nv-1 makes the
                // first triple (nv-1, 0, 1).
                int u = m;
                if (nv <= u)
                    u = 0;

                m = u + 1;
                if (nv <= m)
                    m = 0;

                int w = m + 1;
                if (nv <= w)
                    w = 0;

                if (Snip(u, m, w, nv, V))
                {
                    indices.Add(V[u]);
                    indices.Add(V[m]);
                    indices.Add(V[w]);
                    ++t;

                    // Shifts the tail left to delete position m from V.
                    for (int s = m, n2 = nv - 1; s < n2; s++)
                        V[s] = V[s + 1];

                    // removed a vertex
                    --nv;
                    // The failure budget is reset after each ear found, so only a run of 2·nv
                    // misses in a row ends the loop.
                    count = 2 * nv;
                }
            }
            // Reversing the whole list flips each triple's vertex order, so the triangles come out
            // with the opposite winding to the positive-area working polygon.
            indices.Reverse();
            return indices.ToArray();
        }

        /// <summary>
        /// Shoelace formula: positive for counter-clockwise order with Y up. For example, (0,0),
        /// (1,0), (1,1), (0,1) gives 1.
        /// </summary>
        private double Area()
        {
            int n = m_points.Count;
            double A = 0.0f;
            for (int p = n - 1, q = 0; q < n; p = q++)
            {
                Vector pval = m_points[p];
                Vector qval = m_points[q];
                A += pval.X * qval.Y - qval.X * pval.Y;
            }
            return (A * 0.5f);
        }

        /// <summary>
        /// Requires a left turn A→B→C of at least epsilon, then rejects the ear if any other
        /// remaining vertex lies inside it or on its boundary.
        /// </summary>
        private bool Snip(int u, int v, int w, int n, int[] V)
        {
            int p;
            Vector A = m_points[V[u]];
            Vector B = m_points[V[v]];
            Vector C = m_points[V[w]];
            if (epsilon > (((B.X - A.X) * (C.Y - A.Y)) - ((B.Y - A.Y) * (C.X - A.X))))
                return false;

            for (p = 0; p < n; p++)
            {
                if ((p == u) || (p == v) || (p == w))
                    continue;

                Vector P = m_points[V[p]];

                if (InsideTriangle(A, B, C, P))
                    return false;
            }

            return true;
        }

        //If point P is inside the triangle 
        //[A,B,C] or lies on its boundary. 
        private bool InsideTriangle(Vector A, Vector B, Vector C, Vector P)
        {
            // Each cross product places P on one side of one edge. For a counter-clockwise
            // triangle, all three being non-negative means inside or on an edge.
            double ax, ay, bx, by, cx, cy, apx, apy, bpx, bpy, cpx, cpy;
            double cCROSSap, bCROSScp, aCROSSbp;

            ax = C.X - B.X; ay = C.Y - B.Y;
            bx = A.X - C.X; by = A.Y - C.Y;
            cx = B.X - A.X; cy = B.Y - A.Y;
            apx = P.X - A.X; apy = P.Y - A.Y;
            bpx = P.X - B.X; bpy = P.Y - B.Y;
            cpx = P.X - C.X; cpy = P.Y - C.Y;

            aCROSSbp = ax * bpy - ay * bpx;
            cCROSSap = cx * apy - cy * apx;
            bCROSScp = bx * cpy - by * cpx;

            return ((aCROSSbp >= 0.0f) && (bCROSScp >= 0.0f) && (cCROSSap >= 0.0f));
        }
    }
}
