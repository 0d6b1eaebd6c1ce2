/*
 * Treats two 3D vectors as equal when their directions agree within the angle tolerance given at
 * construction, for use wherever an IEqualityComparer is accepted.
 */
using System;
using System.Collections.Generic;

namespace IXRARIX.Core.Interfaces
{
    /// <summary>
    /// Check is two vectors have the same direction, upto a tolerance.
    /// </summary>
    public class EqualVectorsByDirection : IEqualityComparer<IVector3D>
    {
        private Double mAngleTolerance;

        public EqualVectorsByDirection(Double angleTolerance)
        {
            mAngleTolerance = angleTolerance;
        }

        public Boolean Equals(IVector3D x, IVector3D y)
        {
            // Covers the same instance and two nulls; a single null is never equal.
            if (x == y) return true;
            if (x == null || y == null) return false;

            return x.IsSameDirection(y, mAngleTolerance);
        }

        public Int32 GetHashCode(IVector3D obj)
        {
            // A constant hash sends every vector to one bucket, so vectors within tolerance are
            // always compared with Equals.
            return 0;
        }
    }
}
