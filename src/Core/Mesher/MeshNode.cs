using IXRARIX.Core.Interfaces;

namespace IXRARIX.Core.Mesher
{
    /// <summary>
    /// A node of a finished Mesh: its place in the mesh's node list, its boundary mark and where
    /// it lies.
    /// </summary>
    public class MeshNode : IPoint3D
    {
        internal MeshNode(int index, int mark, double x, double y, double z)
        {
            Index = index;
            Mark = mark;
            X = x;
            Y = y;
            Z = z;
        }

        public int Index { get; }

        public int Mark { get; }

        public double X { get; private set; }

        public double Y { get; private set; }

        public double Z { get; private set; }

        internal void MoveTo(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }
    }
}
