/*
 * Holds the endpoints, offset and length of a dimension annotation. A dimension that runs straight
 * along Y at constant X and Z is reordered so its start has the smaller Y, and WasSwapped records
 * when that happened.
 */
using System.Collections.Generic;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;

namespace IXRARIX.Data.UI
{
    public class DimensionLine
    {
        /// <summary>
        /// Static list shared by all callers; this class never adds to it.
        /// </summary>
        public static List<DimensionLine> CurrentLines = new List<DimensionLine>();
        private IPoint3D start;
        private IPoint3D end;
        private IVector3D offsetVector;
        private double length;
        private bool wasSwapped;

        public DimensionLine(IPoint3D _start, IPoint3D _end, IVector3D _offsetVector)
        {
            start = _start;
            end = _end;
            // Length is taken before any swap, and distance doesn't depend on order.
            length = start.DistanceTo(end);
            offsetVector = _offsetVector;

            //for some reason the render only likes Y dims from smaller to larger
            if ((_start.Z - _end.Z).IsZero() && (_start.X - end.X).IsZero() && _end.Y < _start.Y)
            {
                start = _end;
                end = _start;
                wasSwapped = true;
            }
        }

        public IVector3D OffsetVector { get { return offsetVector; } }
        public IPoint3D Start { get { return start; } }
        public IPoint3D End { get { return end; } }
        public double Length { get { return length; } }
        public bool WasSwapped { get { return wasSwapped; } }
    }
}
