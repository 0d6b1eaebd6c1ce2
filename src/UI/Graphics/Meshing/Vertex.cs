/*
 * Pairs a 2D position with its slot in the output vertex list so the ear-clipping triangulator can
 * pass corners around; also holds small vector helpers.
 */
using System.Windows;

namespace IXRARIX.UI.Graphics.Meshing
{
    /// <summary>
    /// A polygon corner for the triangulator: its position and its index in the output vertex list.
    /// </summary>
    internal struct Vertex
    {
        public readonly Vector Position;
        public readonly int Index;

        public Vertex(Vector position, int index)
        {
            Position = position;
            Index = index;
        }

        public override bool Equals(object obj)
        {
            return obj is Vertex && Equals((Vertex)obj);
        }

        public bool Equals(Vertex obj)
        {
            // Equal only when position and index both match, so the two copies a hole bridge adds
            // at one position stay distinct.
            return obj.Position.Equals(Position) && obj.Index == Index;
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Mixes the position hash with the index; unchecked lets the multiply wrap instead
                // of throwing.
                return Position.GetHashCode() * 397 ^ Index;
            }
        }
    }

    internal static class MyVector
    {
        public static double Distance(Vector a, Vector b)
        {
            return (b - a).Length;
        }

        public static double Clamp(double value, double min, double max)
        {
            return value < min ? min : (value > max ? max : value);
        }
    }
}
