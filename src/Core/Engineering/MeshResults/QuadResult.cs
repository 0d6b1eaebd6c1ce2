/*
 * Holds four doubles as an immutable value that can be read by index, enumerated in A, B, C, D
 * order, or passed anywhere an IReadOnlyList<double> is expected; changes go through With, which
 * returns a new instance instead of mutating this one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using IXRARIX.Core.Utility;

namespace IXRARIX.Core.Engineering.MeshResults
{
    /// <summary>
    /// could also be for [Mxx, Myy, Vx, Vy]
    /// </summary>
    public class QuadResult : IReadOnlyList<double>
    {
        /// <summary>
        /// Shared all-zero instance; it can be handed out repeatedly because nothing can change its
        /// readonly fields.
        /// </summary>
        public static readonly QuadResult Zero = new QuadResult(0, 0, 0, 0);

        public readonly double A, B, C, D;

        public QuadResult(double a, double b, double c, double d)
        {
            A = a;
            B = b;
            C = c;
            D = d;
        }

        public QuadResult With(int index, double value)
        {
            // Returns this same instance when the new value is within 1e-10 of the current one, so
            // a no-op update allocates nothing and the result stays reference-equal to the
            // original; an index outside 0..3 already throws here from the indexer.
            if (DoubleEquals(this[index], value)) return this;

            switch (index)
            {
                case 0: return new QuadResult(value, B, C, D);
                case 1: return new QuadResult(A, value, C, D);
                case 2: return new QuadResult(A, B, value, D);
                case 3: return new QuadResult(A, B, C, value);

            }

            throw new IndexOutOfRangeException("index in QuadResult.With");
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
                    case 3: return D;
                }

                throw new IndexOutOfRangeException("index in QuadResult.Value");
            }
        }

        public IEnumerator<double> GetEnumerator()
        {
            yield return A;
            yield return B;
            yield return C;
            yield return D;
        }

        int IReadOnlyCollection<double>.Count => 4;
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        internal static bool DoubleEquals(double a, double b) => DoubleUtility.EqualsWithTolerance(a, b, 1e-10);
    }
}
