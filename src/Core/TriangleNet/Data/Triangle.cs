using IXRARIX.Core.TriangleNet.Geometry;

namespace IXRARIX.Core.TriangleNet.Data
{
    /// <summary>
    /// A counter-clockwise triangle; neighbor n[i] and segment s[i] lie on the edge opposite
    /// vertex v[i].
    /// </summary>
    public class Triangle : ITriangle
    {
        internal int id;
        internal readonly Vertex[] v = new Vertex[3];
        internal readonly Triangle[] n = new Triangle[3];
        internal readonly Segment[] s = new Segment[3];
        internal int region;
        internal double area;
        internal bool dead;
        internal bool infected;

        internal Triangle(Vertex v0, Vertex v1, Vertex v2)
        {
            v[0] = v0;
            v[1] = v1;
            v[2] = v2;
        }

        public int ID
        {
            get { return id; }
        }

        public int P0
        {
            get { return v[0].id; }
        }

        public int P1
        {
            get { return v[1].id; }
        }

        public int P2
        {
            get { return v[2].id; }
        }

        public Vertex GetVertex(int index)
        {
            return v[index];
        }

        public bool SupportsNeighbors
        {
            get { return true; }
        }

        public int N0
        {
            get { return n[0] == null ? -1 : n[0].id; }
        }

        public int N1
        {
            get { return n[1] == null ? -1 : n[1].id; }
        }

        public int N2
        {
            get { return n[2] == null ? -1 : n[2].id; }
        }

        public ITriangle GetNeighbor(int index)
        {
            return n[index];
        }

        public ISegment GetSegment(int index)
        {
            return s[index];
        }

        /// <summary>
        /// The largest area this triangle may keep when refined with varying areas; 0 or less is
        /// no limit.
        /// </summary>
        public double Area
        {
            get { return area; }
            set { area = value; }
        }

        public int Region
        {
            get { return region; }
        }

        internal int IndexOf(Vertex vertex)
        {
            return v[0] == vertex ? 0 : v[1] == vertex ? 1 : v[2] == vertex ? 2 : -1;
        }

        /// <summary>
        /// The index of the edge running from -> to in this triangle's order, or -1.
        /// </summary>
        internal int EdgeIndex(Vertex from, Vertex to)
        {
            for (int i = 0; i < 3; i++)
            {
                if (v[(i + 1) % 3] == from && v[(i + 2) % 3] == to)
                {
                    return i;
                }
            }
            return -1;
        }
    }
}
