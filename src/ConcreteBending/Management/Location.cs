/*
 * Wraps an X,Y pair as an immutable IPoint3D lying in the plane Z = 0, whose Z is visible only
 * through the interface.
 */
using IXRARIX.Core.Interfaces;

namespace IXRARIX.ConcreteBending.Management
{
    public class Location : IPoint3D
    {

        public Location(double x, double y)
        {
            this.X = x;
            this.Y = y;
        }

        public double X { get; }

        public double Y { get; }

        double IPoint3D.Z { get { return 0.0; } }
    }
}
