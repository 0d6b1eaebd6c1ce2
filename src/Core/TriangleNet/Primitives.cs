using System;
using System.Numerics;
using IXRARIX.Core.TriangleNet.Geometry;

namespace IXRARIX.Core.TriangleNet
{
    /// <summary>
    /// Orientation and in-circle tests. The floating-point result is used when it is clearly
    /// larger than its rounding error; otherwise the sign is worked out exactly with integers.
    /// </summary>
    internal static class Primitives
    {
        private const double OrientBound = 1e-15;
        private const double InCircleBound = 1e-14;

        /// <summary>
        /// Positive when a, b, c turn counter-clockwise, negative when clockwise, 0 when collinear.
        /// </summary>
        public static double Orient(Point a, Point b, Point c)
        {
            double left = (a.x - c.x) * (b.y - c.y);
            double right = (a.y - c.y) * (b.x - c.x);
            double det = left - right;
            if (Math.Abs(det) > OrientBound * (Math.Abs(left) + Math.Abs(right)))
            {
                return det;
            }

            var e = new Exact(a.x, a.y, b.x, b.y, c.x, c.y);
            BigInteger acx = e[0] - e[4], bcx = e[2] - e[4];
            BigInteger acy = e[1] - e[5], bcy = e[3] - e[5];
            return (acx * bcy - acy * bcx).Sign;
        }

        /// <summary>
        /// Positive when d lies inside the circle through the counter-clockwise a, b, c, negative
        /// outside, 0 on it.
        /// </summary>
        public static double InCircle(Point a, Point b, Point c, Point d)
        {
            double adx = a.x - d.x, ady = a.y - d.y;
            double bdx = b.x - d.x, bdy = b.y - d.y;
            double cdx = c.x - d.x, cdy = c.y - d.y;

            double alift = adx * adx + ady * ady;
            double blift = bdx * bdx + bdy * bdy;
            double clift = cdx * cdx + cdy * cdy;

            double det = alift * (bdx * cdy - cdx * bdy)
                       + blift * (cdx * ady - adx * cdy)
                       + clift * (adx * bdy - bdx * ady);
            double permanent = alift * (Math.Abs(bdx * cdy) + Math.Abs(cdx * bdy))
                             + blift * (Math.Abs(cdx * ady) + Math.Abs(adx * cdy))
                             + clift * (Math.Abs(adx * bdy) + Math.Abs(bdx * ady));
            if (Math.Abs(det) > InCircleBound * permanent)
            {
                return det;
            }

            var e = new Exact(a.x, a.y, b.x, b.y, c.x, c.y, d.x, d.y);
            BigInteger eadx = e[0] - e[6], eady = e[1] - e[7];
            BigInteger ebdx = e[2] - e[6], ebdy = e[3] - e[7];
            BigInteger ecdx = e[4] - e[6], ecdy = e[5] - e[7];
            BigInteger exact = (eadx * eadx + eady * eady) * (ebdx * ecdy - ecdx * ebdy)
                             + (ebdx * ebdx + ebdy * ebdy) * (ecdx * eady - eadx * ecdy)
                             + (ecdx * ecdx + ecdy * ecdy) * (eadx * ebdy - ebdx * eady);
            return exact.Sign;
        }

        /// <summary>
        /// Center of the circle through a, b and c.
        /// </summary>
        public static void CircumCenter(Point a, Point b, Point c, out double x, out double y)
        {
            double bx = b.x - a.x, by = b.y - a.y;
            double cx = c.x - a.x, cy = c.y - a.y;
            double b2 = bx * bx + by * by;
            double c2 = cx * cx + cy * cy;
            double d = 2.0 * (bx * cy - by * cx);
            x = a.x + (cy * b2 - by * c2) / d;
            y = a.y + (bx * c2 - cx * b2) / d;
        }

        /// <summary>
        /// The given doubles as integers scaled by one common power of two, so that sums and
        /// products of them are exact.
        /// </summary>
        private struct Exact
        {
            private readonly BigInteger[] mValues;

            public Exact(params double[] values)
            {
                var mantissas = new long[values.Length];
                var exponents = new int[values.Length];
                int lowest = int.MaxValue;
                for (int i = 0; i < values.Length; i++)
                {
                    Split(values[i], out mantissas[i], out exponents[i]);
                    if (mantissas[i] != 0)
                    {
                        lowest = Math.Min(lowest, exponents[i]);
                    }
                }

                mValues = new BigInteger[values.Length];
                for (int i = 0; i < values.Length; i++)
                {
                    mValues[i] = mantissas[i] == 0 ? BigInteger.Zero : new BigInteger(mantissas[i]) << (exponents[i] - lowest);
                }
            }

            public BigInteger this[int index]
            {
                get { return mValues[index]; }
            }

            /// <summary>
            /// value = mantissa * 2^exponent, exactly.
            /// </summary>
            private static void Split(double value, out long mantissa, out int exponent)
            {
                long bits = BitConverter.DoubleToInt64Bits(value);
                int biased = (int)((bits >> 52) & 0x7FF);
                long fraction = bits & 0xFFFFFFFFFFFFFL;
                if (biased == 0)
                {
                    biased = 1;
                }
                else
                {
                    fraction |= 1L << 52;
                }
                exponent = biased - 1075;
                mantissa = bits < 0 ? -fraction : fraction;
            }
        }
    }
}
