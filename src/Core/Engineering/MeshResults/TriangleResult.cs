/*
 * Holds three doubles as an immutable value readable by index 0..2, enumerable in A, B, C order
 * and usable as an IReadOnlyList<double>, so it can be passed where the triangle routines take
 * three vertex values; With produces modified copies.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using IXRARIX.Core.Utility;

namespace IXRARIX.Core.Engineering.MeshResults
{
    /// <summary>
    /// Could also be used for structs of
    /// (v, vx, vy) velocity, (Ax, Ay, A) area vector area projected, normal area x,y
    /// </summary>
    public class TriangleResult : IReadOnlyList<double>
    {
        /// <summary>
        /// All-zero instance that can be shared, since no member changes the readonly fields.
        /// </summary>
        public static readonly TriangleResult Zero = new TriangleResult(0, 0, 0);

        public readonly double A, B, C;

        public TriangleResult(double a, double b, double c)
        {
            A = a;
            B = b;
            C = c;
        }

        public TriangleResult With(int index, double value)
        {
            // Skips allocation and returns this instance when the value differs by less than the
            // 1e-10 tolerance; for example, With(1, 2.00000000001) on B = 2 returns the original
            // object. Indices outside 0..2 throw from the indexer before the switch is reached.
            if (DoubleEquals(this[index], value)) return this;

            switch (index)
            {
                case 0: return new TriangleResult(value, B, C);
                case 1: return new TriangleResult(A, value, C);
                case 2: return new TriangleResult(A, B, value);
            }

            throw new IndexOutOfRangeException("index in TriangleResult.With");
        }

        public double this[int index]
        {
            get
            {
                switch (index)
                {
                    case 0: return A;
                    case 1: return B;
                    case 2: return C;
                    default: throw new IndexOutOfRangeException("index in QuadResult.Value");
                }
            }
        }

        public IEnumerator<double> GetEnumerator()
        {
            yield return A;
            yield return B;
            yield return C;
        }

        /// <summary>
        /// Fixed at three to match the values the enumerator yields and the indexer accepts.
        /// </summary>
        int IReadOnlyCollection<double>.Count => 3;
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        internal static bool DoubleEquals(double a, double b) => DoubleUtility.EqualsWithTolerance(a, b, 1e-10);
    }
}
