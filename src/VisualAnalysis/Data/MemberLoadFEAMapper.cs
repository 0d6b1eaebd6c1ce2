/*
 * Spreads one member load over the finite-element members produced for that member. The
 * constructor orders those members into an open chain and converts the load's offsets, measured
 * along the original member line, into distances along the chain. It also scales the magnitudes so
 * a distributed load keeps the same total. ToFEA then asks each chain member for its share: a
 * concentrated load goes to exactly one member, and a distributed load is clipped to each
 * overlapped member with magnitudes interpolated at the clip points. It throws if no member
 * receives any load.
 */
using IXRARIX.Core.Engineering;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;
using IXRARIX.FEA.Load;
using IXRARIX.FEA.Model;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;

namespace IXRARIX.VisualAnalysis.Data
{
    public class MemberLoadFEAMapper
    {
        public static IEnumerable<MemberLoad> Map(
            IMemberLoad load,
            IEnumerable<Member> feaMembers,
            double factor,
            string caseName)
        {
            return new MemberLoadFEAMapper(load, feaMembers, factor, caseName).ToFEA();
        }

        private readonly ImmutableArray<Member> mAll;
        private readonly string mMemberName;
        private readonly string mParentName;
        private readonly double mStartOffset;
        private readonly double mEndOffset;
        private readonly double mStartMagnitude;
        private readonly double mEndMagnitude;
        private readonly bool mIsProjected;
        private readonly GlobalDOF mDirection;
        private readonly bool mIsLocal;
        private readonly MemberLoadType mFEAType;

        private MemberLoadFEAMapper(IMemberLoad load, IEnumerable<Member> feaMembers, double factor, string caseName)
        {
            mMemberName = load.MemberName;
            mParentName = caseName;
            var invalid = load.IsValid();
            if (invalid != null) throw Fail(invalid);
            // GetOpenChain returns null when the members cannot be ordered end to end, so every
            // later chain offset depends on this order.
            var sorted = ChainUtilities.GetOpenChain(feaMembers);
            if (sorted == null) 
                throw Fail("Invalid member chain."); // could not sort members
            mAll = sorted.ToImmutableArray();
            mFEAType = load.LoadType;
            if (load.IsFullLength)
            {
                mStartOffset = 0;
                mEndOffset = ChainEnd;
            }
            else
            {
                mStartOffset = ChainOffset(load.StartOffset, load.MemberLocation);
                // A concentrated load has a single position, so its end offset equals its start
                // offset.
                mEndOffset = mFEAType == MemberLoadType.MEMBER_CONCENTRATED ? mStartOffset : ChainOffset(load.EndOffset, load.MemberLocation);
            }
            // Example: a uniform load over 4 along the line whose chain span is 5 gets factor 0.8,
            // so 0.8 × 5 gives the same total as 1 × 4.
            factor *= GeometryFactor(load, mStartOffset, mEndOffset);
            mStartMagnitude = load.StartMagnitude * factor;
            // Only a linear load has a distinct end magnitude; for uniform and other types, both
            // ends use the start value.
            mEndMagnitude = mFEAType != MemberLoadType.MEMBER_LINEAR ? mStartMagnitude : load.EndMagnitude * factor;
            mIsProjected = load.IsProjected;
            mDirection = load.Direction;
            mIsLocal = load.IsLocal;
        }

        private IEnumerable<MemberLoad> ToFEA()
        {
            var loads = mAll.Select(feaMember =>
                mFEAType == MemberLoadType.MEMBER_CONCENTRATED ? Point(feaMember) : Distributed(feaMember))
                .Where(feaLoad => feaLoad != null)
                .ToList();
            if (!loads.Any())
                throw Fail("No loads were generated.");
            return loads;
        }

        private MemberLoad Point(Member current)
        {
            // LastOrDefault picks the later member when the point sits on a shared node, so
            // exactly one member receives it.
            var last = mAll.LastOrDefault(l => ChainUtilities.IsOn(mStartOffset, l, mAll));
            if (last != null && last == current)
            {
                var offset = mStartOffset - ChainUtilities.Start(current, mAll);
                return ToFEA(current, mStartMagnitude, mStartMagnitude, offset, offset);
            }
            return null;
        }

        private MemberLoad Distributed(Member current)
        {
            var start = ChainUtilities.Start(current, mAll);
            var end = start + current.Length;
            // Strict comparisons skip members that only touch the load range at a single point.
            if (mEndOffset > start &&
                mStartOffset < end)
            {
                return ToFEA(
                    feaMember: current,
                    startMag: Magnitude(System.Math.Max(start, mStartOffset)),
                    endMag: Magnitude(System.Math.Min(end, mEndOffset)),
                    startOffset: System.Math.Max(mStartOffset - start, 0),
                    endOffset: System.Math.Min(mEndOffset - start, current.Length));
            }
            return null;
        }

        /// <summary>
        /// Example: a load from chain offset 2 to 6 going from 10 to 30, split at 3, gives 10–15 on
        /// the first member and 15–30 on the second.
        /// </summary>
        private double Magnitude(double offset)
        {
            if (!DoubleUtility.Equals(mStartMagnitude, mEndMagnitude))
            {
                return DoubleUtility.LinearInterpolateY3(mStartOffset, mStartMagnitude, mEndOffset, mEndMagnitude, offset);
            }
            return mStartMagnitude;
        }

        private MemberLoad ToFEA(Member feaMember, double startMag, double endMag, double startOffset, double endOffset)
        {
            // Names combine the case name and the FEA member's ProductID, so loads of the same
            // case on different segments differ.
            return new MemberLoad("ML-" + mParentName + "-" + feaMember.ProductID,
                feaMember,
                mFEAType,
                startMag, endMag, startOffset, endOffset, mDirection, mIsLocal, mIsProjected);
        }

        private double ChainOffset(double offset, ILine3D line)
        {
            // Offsets within 0.001 of either end snap to the chain ends, so full-span positions
            // survive a chain that is longer than the line.
            if (EqualOffset(offset, 0)) return 0;
            if (EqualOffset(offset, line.Length)) return ChainEnd;
            if (mAll.Length == 1) return offset;
            // identify which member offset is on
            var lineVector = new Vector3D(line, true);
            // The first member whose end point projects at or past the offset contains it. The
            // distance along the line past that member's start is divided by the member
            // direction's dot product with the line direction to get a distance along the member.
            // That distance is then added to the member's chain start.
            foreach (var member in mAll)
            {
                var end = Offset(member.EndPoint, line);
                if (offset <= end) // in this member
                {
                    var fromStart = new Vector3D(member.StartPoint, line.StartPoint);
                    var ofMember = new Vector3D(member, true);
                    var l = (offset - fromStart.Dot(lineVector)) / ofMember.Dot(lineVector);
                    return ChainUtilities.Start(member, mAll) + l;
                }
            }
            // Reached only when the offset projects past every member's end point.
            throw Fail("Failed to find chain offset.");
        }

        private IXRARIXException Fail(string details)
        {
            return new IXRARIXException(
                "Cannot create a finite-element member load for the load on " +
                mMemberName + " in " + mParentName + ".\n" +
                "Details: " + details);
        }

        /// <summary>
        /// Scalar projection of the point onto the line, measured from the line's start point.
        /// </summary>
        private double Offset(IPoint3D pt, ILine3D line)
        {
            var vector = new Vector3D(pt, line.StartPoint);
            return vector.Dot(line) / line.Length;
        }

        private double ChainEnd => mAll.Sum(l => l.Length);

        private static bool EqualOffset(double a, double b)
        {
            return DoubleUtility.EqualsWithTolerance(a, b, .001);
        }

        private static double GeometryFactor(IMemberLoad load, double start, double end)
        {
            switch (load.LoadType)
            {
                case MemberLoadType.MEMBER_UNIFORM:
                case MemberLoadType.MEMBER_LINEAR:
                    // Load length is measured on the original line, while end minus start is the
                    // chain span of the loaded range.
                    var length = load.IsFullLength ? load.MemberLocation.Length : load.EndOffset - load.StartOffset;
                    return length / (end - start);
                case MemberLoadType.MEMBER_CONCENTRATED:
                case MemberLoadType.MEMBER_TEMPERATURE_CHANGE:
                case MemberLoadType.MEMBER_TEMPERATURE_GRADIENT:
                    return 1;
                default:
                    throw new IXRARIXException("Add a new MemberLoadType?");
            }
        }
    }
}
