/*
 * Speeds up nearest-point lookup by giving each point of a fixed set a grid cell on every axis
 * within the set's bounding box. The constructor computes the bounds before building nodes, since
 * Cell reads them. Nearest places the query the same way, keeps points in the same or adjacent
 * cells, and picks among them with Closest, falling back to the whole set when none match.
 */
using IXRARIX.Core.Interfaces;
using System.Collections.Generic;
using System.Linq;

namespace IXRARIX.Core.Geometry
{
    public class Buckets
    {
        private readonly int mDivisions;
        private readonly ImmutableBox mBounds;
        private readonly Node[] mNodes;

        public Buckets(IEnumerable<IPoint3D> pts, int divisions)
        {
            mDivisions = divisions;

            mBounds = pts.Bounds();

            mNodes = pts.Select(BuildNode).ToArray();
        }

        public IPoint3D Nearest(IPoint3D pt)
        {
            var target = BuildNode(pt);

            var nears = mNodes.Where(n=>
                Matches(n.XCell, target.XCell) &&
                Matches(n.YCell, target.YCell) &&
                Matches(n.ZCell, target.ZCell)).ToArray();

            // Where the nearest point could be in our division
            // hasn't been found just select from the entire set
            if(!nears.Any())
            {
                if (!mNodes.Any()) return null;

                return mNodes.Closest(pt);
            }

            return nears.Closest(pt);
        }

        private Node BuildNode(IPoint3D pt)
        {
            return new Node(pt,
                Cell(pt, Cartesian.X),
                Cell(pt, Cartesian.Y),
                Cell(pt, Cartesian.Z));
        }

        /// <summary>
        /// Accepts a cell index within one of the target, so the search covers a 3×3×3 block of
        /// cells.
        /// </summary>
        private static bool Matches(int x, int target)
        {
            return x == target || x == target + 1 || x == target - 1;
        }

        private int Cell(IPoint3D pt, Cartesian c)
        {
            var val = pt.XYZ(c);

            var min = mBounds.MinimumPoint.XYZ(c);
            var div = (mBounds.MaximumPoint.XYZ(c) - min) / mDivisions;

            // A flat axis, whose extent is near zero, puts every point in cell 0.
            if (div < 0.00001) return 0;

            // Example: min 0, max 10, 5 divisions gives width 2; a value of 3 fails 3 <= 2, passes
            // 3 <= 4, so it lands in cell 1. Values below min go to cell 0 and values above max go
            // to the last cell.
            for (var i = 1; i < mDivisions; i++)
            {
                if (val <= (min + i * div)) return i - 1;
            }

            return mDivisions - 1;
        }

        private class Node : IPoint3D
        {
            private readonly IPoint3D mPoint;
            
            public readonly int XCell;
            public readonly int YCell;
            public readonly int ZCell;

            public Node(IPoint3D pt, int x, int y, int z)
            {
                mPoint = pt;
                XCell = x;
                YCell = y;
                ZCell = z;
            }

            public double X => mPoint.X;
            public double Y => mPoint.Y;
            public double Z => mPoint.Z;
        }
    }
}
