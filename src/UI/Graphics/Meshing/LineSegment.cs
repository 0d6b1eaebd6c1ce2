/*
 * Holds a 2D segment between two vertices and finds where segments cross, using the parametric
 * form of each segment.
 */
using System.Windows;

namespace IXRARIX.UI.Graphics.Meshing
{
    internal struct LineSegment
    {
        public Vertex A;
        public Vertex B;

        public LineSegment(Vertex a, Vertex b)
        {
            A = a;
            B = b;
        }

        /// <summary>
        /// Approximates the ray with a segment from origin whose length is twice the larger X
        /// distance to an endpoint. It returns the distance from origin to the crossing, or null
        /// when there is none.
        /// </summary>
        public double? IntersectsWithRay(Vector origin, Vector direction)
        {
            double length = System.Math.Max(A.Position.X - origin.X, B.Position.X - origin.X) * 2;
            LineSegment ls = new LineSegment(new Vertex(origin, 0), new Vertex(origin + direction * length, 0));
            Vector? v = FindIntersection(this, ls);
            return v == null ? null : MyVector.Distance(origin, v.Value);
        }

        public static Vector? FindIntersection(LineSegment a, LineSegment b)
        {
            double p0_x = a.A.Position.X;
            double p0_y = a.A.Position.Y;
            double p1_x = a.B.Position.X;
            double p1_y = a.B.Position.Y;
            double p2_x = b.A.Position.X;
            double p2_y = b.A.Position.Y;
            double p3_x = b.B.Position.X;
            double p3_y = b.B.Position.Y;

            double s1_x = p1_x - p0_x;
            double s1_y = p1_y - p0_y;
            double s2_x = p3_x - p2_x;
            double s2_y = p3_y - p2_y;

            // d is the cross product of the two directions. s is the parameter along b and t the
            // parameter along a. Example: a = (0,0)-(2,0) and b = (1,-1)-(1,1) give d = 4, s = 0.5
            // and t = 0.5, so the crossing is (1,0).
            double d = s2_y * s1_x - s2_x * s1_y;
            double s = (s1_x * (p0_y - p2_y) - s1_y * (p0_x - p2_x)) / d;
            double t = (s2_x * (p0_y - p2_y) - s2_y * (p0_x - p2_x)) / d;

            // A crossing counts only if both parameters lie within [0,1], meaning it lies on both
            // segments and not on their extensions.
            if (MyVector.Clamp(t, 0, 1) != t || MyVector.Clamp(s, 0, 1) != s)
                return null;

            return a.A.Position + (a.B.Position - a.A.Position) * t;
        }
    }
}
