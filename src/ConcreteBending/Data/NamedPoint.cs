/*
 * Holds a fixed name, X and Y coordinates and a selection flag for a point in a plane. The point
 * is exposed as IPoint3D with a Z that is always zero.
 */
using IXRARIX.Core.Utility;
using IXRARIX.Core.Interfaces;
using IXRARIX.Data;

namespace IXRARIX.ConcreteBending.Data
{
    public class NamedPoint : IPoint3D
    {
        private readonly string mName;
        private readonly double mX;
        private readonly double mY;
        private readonly bool mIsSelected;

        public string Name { get { return mName; } }
        public double X { get { return mX; } }
        public double Y { get { return mY; } }
        /// <summary>
        /// The explicit implementation keeps Z reachable only through IPoint3D.
        /// </summary>
        double IPoint3D.Z { get { return 0; } }
        public bool IsSelected { get { return mIsSelected; } }

        public NamedPoint(string name, double x, double y, bool isSelected)
            : base()
        {
            mName = name;
            mX = x;
            mY = y;
            mIsSelected = isSelected;
        }
    }
}
