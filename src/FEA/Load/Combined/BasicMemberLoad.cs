/*
 * Holds one member load as an immutable record of its type, start and end magnitudes and location.
 * IsZero and SnapToZero both test magnitudes against a 0.001 tolerance through Magnitudes, which
 * yields the end magnitude only for non-concentrated loads. SnapToZero returns the same instance
 * when no tested magnitude is near zero, and otherwise builds a copy.
 */
using System.Collections.Generic;
using System.Linq;

using IXRARIX.Core.Utility;

namespace IXRARIX.FEA.Load.Combined
{
    public sealed class BasicMemberLoad
    {
        private readonly MemberLoadType mLoadType;
        private readonly double mStartMagnitude;
        private readonly double mEndMagnitude;
        private readonly MemberLoadLocation mLocation;

        public MemberLoadType LoadType { get { return mLoadType; } }
        public double StartMagnitude { get { return mStartMagnitude; } }
        public double EndMagnitude { get { return mEndMagnitude; } }
        public MemberLoadLocation Location { get { return mLocation; } }


        public BasicMemberLoad(MemberLoadType loadType, double startMagnitude, double endMagnitude, MemberLoadLocation location)
        {
            mLoadType = loadType;
            mStartMagnitude = startMagnitude;
            mEndMagnitude = endMagnitude;
            mLocation = location;
        }

        public bool IsZero()
        {
            // True only when every tested magnitude is within tolerance, so a concentrated load
            // with start 0.0005 and end 5 still counts as zero.
            return Magnitudes().All(ZeroMag);
        }

        public BasicMemberLoad SnapToZero()
        {
            if (!Magnitudes().Any(ZeroMag))
                return this;
            // Both values go through the static SnapToZero, so 0.0004 becomes 0 and 2.5 is kept; a
            // concentrated load's end value is snapped here even though it was not tested.
            return new BasicMemberLoad(LoadType, SnapToZero(StartMagnitude), SnapToZero(EndMagnitude), Location);
        }

        private static bool ZeroMag(double mag)
        {
            return (mag.IsZeroWithTolerance(0.001));
        }

        private IEnumerable<double> Magnitudes()
        {
            yield return StartMagnitude;
            // A concentrated load has a single value, so its end magnitude is left out of the zero
            // tests.
            if (LoadType != MemberLoadType.MEMBER_CONCENTRATED)
            {
                yield return EndMagnitude;
            }
        }

        internal static double SnapToZero(double mag)
        {
            return (ZeroMag(mag) ? 0 : mag);
        }
    }
}
