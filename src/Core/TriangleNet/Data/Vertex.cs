using IXRARIX.Core.TriangleNet.Geometry;

namespace IXRARIX.Core.TriangleNet.Data
{
    /// <summary>
    /// A mesh vertex; tri is one live triangle that holds it.
    /// </summary>
    public class Vertex : Point
    {
        internal VertexType type;
        internal Triangle tri;

        internal Vertex(double x, double y, int mark, VertexType type)
            : base(x, y, mark)
        {
            this.type = type;
        }
    }
}
