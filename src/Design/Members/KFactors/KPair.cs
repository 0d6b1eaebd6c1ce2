using System;
using IXRARIX.Core.Utility;

namespace IXRARIX.Design.Members.KFactors
{
    /// <summary>
    /// Used to cache the worst-case K-value pair for the member.
    /// </summary>
    public sealed class KPair
    {
        /// <summary>
        /// Shared instance for the default case: K of 1 on both axes and in torsion, with no
        /// sidesway on either axis. Callers share this one instance, and the fields are readonly,
        /// so it cannot be altered through it.
        /// </summary>
        private static readonly KPair mOne = new KPair(1, false, 1, false, 1);

        private readonly double mKWeak;
        private readonly double mKStrong;
        private readonly bool mSwayWeak;
        private readonly bool mSwayStrong;
        private readonly double mKtorsion;

        /// <summary>
        /// Gets the value of one in both directions.
        /// </summary>
        /// <value>One.</value>
        public static KPair One => mOne;

        /// <summary>
        /// Initializes a new instance of the <see cref="KPair"/> class.
        /// </summary>
        /// <param name="kWeak">Weak-axis K-value.</param>
        /// <param name="swayWeak">If weak-axis sidesway.</param>
        /// <param name="kStrong">Strong-axis K-value.</param>
        /// <param name="swayStrong">If strong-axis sidesway.</param>
        /// <param name="ktorsion">Ktorsion.</param>
        public KPair(double kWeak, bool swayWeak, double kStrong, bool swayStrong, double ktorsion)
        {
            // Only the two axis factors are checked for being positive; Ktorsion passes through
            // unchecked. The checks go through Debugging, so a zero or negative factor is still
            // stored.
            Debugging.AssertCondition(kWeak > 0, "kWeak sent to KPair");
            Debugging.AssertCondition(kStrong > 0, "kStrong sent to KPair");

            mKWeak = kWeak;
            mKStrong = kStrong;
            mKtorsion = ktorsion;
            mSwayWeak = swayWeak;
            mSwayStrong = swayStrong;
        }

        /// <summary>
        /// Gets the weak-axis k-value.
        /// </summary>
        /// <value>The k weak.</value>
        public double KWeak => mKWeak;

        /// <summary>
        /// Gets the strong-axis k-value.
        /// </summary>
        /// <value>The k strong.</value>
        public double KStrong => mKStrong;

        /// <summary>
        /// Gets a value indicating whether this member is a sway member weak-axis.
        /// </summary>
        /// <value><c>true</c> if [sway weak]; otherwise, <c>false</c>.</value>
        public bool SwayWeak => mSwayWeak;

        /// <summary>
        /// Gets a value indicating whether this member is a sway member strong-axis.
        /// </summary>
        /// <value><c>true</c> if [sway strong]; otherwise, <c>false</c>.</value>
        public bool SwayStrong => mSwayStrong;
        /// <summary>
        /// Gets the ktorsion.
        /// </summary>
        /// <value>The ktorsion.</value>
        public double Ktorsion => mKtorsion;

        /// <inheritdoc/>
        public override bool Equals(object obj)
        {
            return Equals(obj as KPair);
        }

        /// <inheritdoc/>
        public bool Equals(KPair other)
        {
            // Doubles are compared through DoubleUtility rather than ==, so factors that differ
            // only by rounding count as equal. The cast to object makes the null test skip the
            // overloaded == operator.
            return (object)other != null
                && DoubleUtility.Equals(KWeak, other.KWeak)
                && DoubleUtility.Equals(KStrong, other.KStrong)
                && SwayWeak == other.SwayWeak
                && SwayStrong == other.SwayStrong
                && DoubleUtility.Equals(Ktorsion, other.Ktorsion);
        }

        /// <inheritdoc/>
        public override int GetHashCode()
        {
            // The hash uses only SwayWeak, so pairs that are equal always hash alike, even when
            // their doubles differ by a rounding amount. The cost is that all pairs with the same
            // weak sway flag land in one hash bucket.
            return SwayWeak.GetHashCode();
        }

        /// <summary>
        /// Operator ==. Returns true if <paramref name="a" /> has the same values as <paramref name="b" />.
        /// </summary>
        /// <param name="a">Left-hand A.</param>
        /// <param name="b">Right-hand B.</param>
        /// <returns>The result of the operation.</returns>
        public static bool operator ==(KPair a, KPair b)
        {
            // This covers the case where both sides are null or both are the same instance.
            if(ReferenceEquals(a, b))
                return true;
            // Casting to object keeps these null checks from calling this operator again and
            // recursing.
            if((object)a == null || (object)b == null)
                return false;
            return a.Equals(b);
        }

        /// <summary>
        /// Operator !=. Returns true if <paramref name="a" /> has different values than <paramref name="b" />.
        /// </summary>
        /// <param name="a">Left-hand A.</param>
        /// <param name="b">Right-hand B.</param>
        /// <returns>The result of the operation.</returns>
        public static bool operator !=(KPair a, KPair b)
        {
            return !(a == b);
        }
    }
}
