using IXRARIX.Core.TriangleNet.Geometry;

namespace IXRARIX.Core.TriangleNet.Data
{
    /// <summary>
    /// A constrained edge of the mesh (a piece of an input segment).
    /// </summary>
    public class Segment : ISegment
    {
        internal int id;
        internal readonly Vertex a;
        internal readonly Vertex b;
        internal readonly int mark;
        internal bool dead;

        internal Segment(Vertex a, Vertex b, int mark)
        {
            this.a = a;
            this.b = b;
            this.mark = mark;
        }

        public int P0
        {
            get { return a.id; }
        }

        public int P1
        {
            get { return b.id; }
        }

        public int Boundary
        {
            get { return mark; }
        }

        public Vertex GetVertex(int index)
        {
            return index == 0 ? a : b;
        }

        /// <summary>
        /// Index 0 is the triangle on the left of P0 -> P1, 1 the one on the right; null where
        /// the segment lies on the mesh boundary.
        /// </summary>
        public ITriangle GetTriangle(int index)
        {
            Triangle t;
            int edge;
            return index == 0
                ? (Mesh.FindEdge(a, b, out t, out edge) ? t : null)
                : (Mesh.FindEdge(b, a, out t, out edge) ? t : null);
        }
    }
}
