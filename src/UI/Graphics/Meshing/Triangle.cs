/*
 * Holds an immutable triple of vertices with a point-in-triangle test and order-sensitive value
 * equality. The containment test casts a horizontal ray toward -X and toggles a flag for each edge
 * it crosses, so an odd number of crossings means inside.
 */
namespace IXRARIX.UI.Graphics.Meshing
{
    internal struct Triangle
    {
        public readonly Vertex A;
        public readonly Vertex B;
        public readonly Vertex C;

        public Triangle(Vertex a, Vertex b, Vertex c)
        {
            A = a;
            B = b;
            C = c;
        }

        public bool ContainsPoint(Vertex point)
        {
            // Points equal to a corner count as contained without the crossing test.
            if (point.Equals(A) || point.Equals(B) || point.Equals(C))
                return true;
            // Example: for the triangle (0,0), (2,0), (0,2) and the point (0.5,0.5), only edge C-A
            // crosses to the left at x 0. Edge B-C crosses at x 1.5, which is not left of the
            // point, so the result is true.
            bool result = false;
            if (checkPointToSegment(C, A, point))
                result = !result;
            if (checkPointToSegment(A, B, point))
                result = !result;
            if (checkPointToSegment(B, C, point))
                result = !result;
            return result;
        }

        public static bool ContainsPoint(Vertex a, Vertex b, Vertex c, Vertex point)
        {
            return new Triangle(a, b, c).ContainsPoint(point);
        }

        private static bool checkPointToSegment(Vertex sA, Vertex sB, Vertex point)
        {
            // Half-open test: one end must be strictly below the point's Y and the other at or
            // above it. This keeps a vertex shared by two edges from being counted twice, and
            // means horizontal edges never count.
            if (((sA.Position.Y < point.Position.Y) && (sB.Position.Y >= point.Position.Y)) ||
                 ((sB.Position.Y < point.Position.Y) && (sA.Position.Y >= point.Position.Y)))
            {
                // Computes the X where the edge meets the point's horizontal line. The straddle
                // test guarantees the Y difference is non-zero.
                if (sA.Position.X + (point.Position.Y - sA.Position.Y) / (sB.Position.Y - sA.Position.Y) * (sB.Position.X - sA.Position.X) < point.Position.X)
                {
                    return true;
                }
            }
            return false;
        }

        public override bool Equals(object obj)
        {
            if (obj == null || obj.GetType() != typeof(Triangle)) return false;
            return Equals((Triangle)obj);
        }

        /// <summary>
        /// Vertex order matters: the same three vertices in a different order are not equal.
        /// </summary>
        public bool Equals(Triangle obj)
        {
            return obj.A.Equals(A) && obj.B.Equals(B) && obj.C.Equals(C);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Combines the three hashes in order with the multiplier 397, matching the
                // order-sensitive Equals.
                return (A.GetHashCode() * 397 ^ B.GetHashCode()) * 397 ^ C.GetHashCode();
            }
        }
    }
}
