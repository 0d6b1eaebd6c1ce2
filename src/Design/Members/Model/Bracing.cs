/*
 * Models the braces along a member of fixed length, per brace location, and derives unbraced
 * lengths from them. A Bracing never changes: each With method returns a new instance, or the same
 * one when the change is already present. The private constructor asserts that the length, offsets
 * and overrides are in range. Queries first pick a set of braces, then split them into bays
 * between consecutive distinct offsets, applying the smallest length override among the locations
 * present. They then report the longest bay that contains a given offset.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using IXRARIX.Core.Utility;

namespace IXRARIX.Design.Members.Model
{
    // MoreLinq's MaxBy, MinBy, Max and Min rather than System.Linq's
    using IXRARIX.Core.Utility;
    public sealed class Bracing
    {
        public double MemberLength => mMemberLength;

        /// <summary>
        /// Every location starts torsionally restrained and gets braces at both ends. With length
        /// 10, each location therefore begins as one bay from 0 to 10.
        /// </summary>
        public static Bracing MakeUnbraced(double memberLength)
        {
            return BraceEnums.Locations.Aggregate(new Bracing(memberLength,
                    ImmutableList<Brace>.Empty,
                    ImmutableDictionary<BraceLocation, double>.Empty,
                    BraceEnums.Locations.Aggregate(ImmutableDictionary<BraceLocation, bool>.Empty,
                        (d, l) => d.Add(l, true))),
                (bracing, location) => bracing
                    .WithBrace(location, 0.0)
                    .WithBrace(location, memberLength));
        }

        /// <summary>
        /// A brace at the same location and an equal offset, within tolerance, returns this
        /// instance unchanged. Otherwise the brace is appended unsorted; MakeBays does the
        /// ordering.
        /// </summary>
        public Bracing WithBrace(BraceLocation location, double offset)
        {
            return offset.CorrectForRange2(0.0, MemberLength)
                .TeeAssertCondition(o => 0.0 <= o && o <= MemberLength, "brace offset must be on the member")
                .Map(o => HasBrace(location, o)
                    ? this
                    : new Bracing(MemberLength,
                        mBraces.Add(new Brace(location, o)),
                        mLengthOverrides,
                        mTorsionRestraints));
        }

        /// <summary>
        /// Each fraction is scaled by MemberLength, so 0.25 on a 12-long member adds a brace at
        /// offset 3. An empty sequence returns this instance.
        /// </summary>
        public Bracing WithFractions(BraceLocation location, IEnumerable<double> fractions)
        {
            return fractions.TeeAssertObject("fractions sent to WithFractions")
                .Aggregate(this, (bracing, fraction) => bracing.WithBrace(location, fraction * MemberLength));
        }

        /// <summary>
        /// Overrides are keyed by location, so SetItem replaces any earlier value for that
        /// location. Setting the same value again, within tolerance, returns this instance.
        /// </summary>
        public Bracing WithUnbracedLengthOverride(BraceLocation location, double unbracedLength)
        {
            return unbracedLength.CorrectForRange2(0.0, double.MaxValue)
                .TeeAssertCondition(u => u >= 0.0, "unbraced length must be positive")
                .Map(lu => HasOverride(location, lu)
                    ? this
                    : new Bracing(MemberLength,
                        mBraces,
                        mLengthOverrides.SetItem(location, lu),
                        mTorsionRestraints));
        }

        /// <summary>
        /// The given map replaces the whole torsion map rather than merging with it. A location
        /// absent from the map counts as unrestrained in IsTorsion.
        /// </summary>
        public Bracing WithTorsionalRestraint(ImmutableDictionary<BraceLocation, bool> torsionalRestraint)
        {
            return new Bracing(MemberLength, mBraces, mLengthOverrides, torsionalRestraint);
        }

        private Bracing(double memberLength,
            ImmutableList<Brace> braces,
            ImmutableDictionary<BraceLocation, double> lengthOverrides,
            ImmutableDictionary<BraceLocation, bool> torsionalRestraint)
        {
            // Every construction path passes through these checks, so each instance carries a
            // positive length, braces on the member and no negative overrides.
            mMemberLength = memberLength.TeeAssertCondition(l => l > 0.0, "bracing member length must be positive");
            mBraces = braces.TeeAssertObject("braces sent to Bracing ctor")
                .TeeAssertCondition(bs => bs.All(b => 0.0 <= b.Offset && b.Offset <= memberLength),
                    "all brace offsets must be on the member");
            mLengthOverrides = lengthOverrides.TeeAssertObject("length overrides sent to bracing ctor")
                .TeeAssertCondition(los => los.All(lu => lu.Value >= 0.0), "unbraced lengths cannot be negative");
            mTorsionRestraints = torsionalRestraint.TeeAssertObject("torsional restraints sent to bracing ctor");
        }

        public double UnbracedLength(BraceLocation location, double offset)
        {
            // Only braces at this location form the bays. An offset outside every bay yields
            // 1.0e30 from the static overload.
            return UnbracedLength(Bays(location), offset);
        }

        public IEnumerable<BraceBay> Bays(BraceLocation location)
        {
            return MakeBays(mBraces.Where(b => b.Location == location));
        }

        /// <summary>
        /// TopLateral and BottomLateral braces are pooled, so a brace at either one ends a weak-axis bay.
        /// </summary>
        public double UnbracedLength_AnyWeak(double offset)
        {
            return UnbracedLength(Bays_AnyWeak(), offset);
        }
        
        /// <summary>
        /// Pools braces at every location whose torsion flag is true. When these give no bay, as
        /// with zero or one distinct offset, the full member length is returned instead of the
        /// 1.0e30 fallback.
        /// </summary>
        public double UnbracedLength_AnyTorsion(double offset)
        {
            var bays = MakeBays(mBraces.Where(b => IsTorsion(b.Location))).ToList();
            if (!bays.Any())
            {
                return MemberLength;
            }
            return UnbracedLength(bays, offset);
        }

        private bool IsTorsion(BraceLocation loc)
        {
            // A missing key and a false value both mean no torsional restraint.
            return mTorsionRestraints.ContainsKey(loc) && mTorsionRestraints[loc];
        }

        public IEnumerable<BraceBay> Bays_AnyWeak()
        {
            return MakeBays(mBraces.Where(b => IsWeak(b.Location)));
        }

        public BraceBay Bay(BraceLocation location, double offset)
        {
            // May return null when no bay of this location contains the offset.
            return Bays(location).Map(bays => FindBay(bays, offset));
        }

        public IEnumerable<BraceBay> Bays(BraceLocation location, double offset)
        {
            // Returns every containing bay, which can be more than one when Contains counts a
            // shared brace point in both neighbours.
            return Bays(location).Map(bays => FindBays(bays, offset));
        }

        public bool IsContinuous(BraceLocation location)
        {
            // A location with no bays gives true, since All holds on an empty sequence.
            return Bays(location).All(bay => bay.UnbracedLength.IsZeroWithTolerance());
        }

        private IEnumerable<BraceBay> MakeBays(IEnumerable<Brace> braces)
        {
            // When several pooled locations carry overrides, the smallest one applies to every
            // bay. With overrides 8 on TopLateral and 6 on BottomLateral, each weak bay uses 6.
            var lengthOverride = MinimumOverride(braces);
            // Braces from pooled locations at equal offsets, within tolerance, count as one point.
            // Sorted points are then paired with their successors, so offsets 0, 3, 3 and 10
            // become bays 0 to 3 and 3 to 10.
            return braces.DistinctBy(b => b.Offset, DoubleUtility.GetEqualComparer())
                .OrderBy(b => b.Offset)
                .Map(sorted => sorted.Zip(sorted.Skip(1),
                    (start, end) => lengthOverride.HasValue
                        ? new BraceBay(start, end, lengthOverride.Value)
                        : new BraceBay(start, end)));
        }

        private double? MinimumOverride(IEnumerable<Brace> braces)
        {
            // Only locations that actually have braces in this set are considered. An override on
            // a location without braces here does not affect these bays.
            var locations = PresentLocations(braces);
            var lengthOverrides = LengthOverrides(locations);
            if (lengthOverrides.Any())
            {
                // With no override among the present locations, null is returned and MakeBays
                // builds bays without one.
                return lengthOverrides.Min();
            }
            return null;
        }

        private IEnumerable<double> LengthOverrides(IEnumerable<BraceLocation> locations)
        {
            return locations.Where(mLengthOverrides.ContainsKey).Select(loc => mLengthOverrides[loc]);
        }

        private static IEnumerable<BraceLocation> PresentLocations(IEnumerable<Brace> braces)
        {
            return braces.Select(b => b.Location).Distinct();
        }

        private static double UnbracedLength(IEnumerable<BraceBay> bays, double offset)
        {
            // A null from FindBay, meaning no bay contains the offset, becomes 1.0e30.
            return FindBay(bays, offset)?.UnbracedLength ?? 1.0e30;
        }

        private static BraceBay FindBay(IEnumerable<BraceBay> bays, double offset)
        {
            return FindBays(bays, offset)
                .Map(containing =>
                {
                    if (!containing.Any())
                    {
                        return null;
                    }
                    // Where more than one bay contains the offset, the one with the largest
                    // UnbracedLength wins.
                    return containing.MaxBy(bay => bay.UnbracedLength);
                });
        }
        private static IEnumerable<BraceBay> FindBays(IEnumerable<BraceBay> bays, double offset)
        {
            return bays.Where(bay => bay.Contains(offset));
        }

        private bool HasBrace(BraceLocation location, double offset)
        {
            return mBraces.Any(b => b.Location == location && b.Offset.EqualsWithTolerance(offset));
        }

        private bool HasOverride(BraceLocation location, double unbracedLength)
        {
            return mLengthOverrides.ContainsKey(location) && mLengthOverrides[location].EqualsWithTolerance(unbracedLength);
        }

        /// <summary>
        /// A brace is one point on the member, given as a location and an offset from the member
        /// start.
        /// </summary>
        private sealed class Brace
        {
            public Brace(BraceLocation location, double offset)
            {
                Location = location;
                Offset = offset;
            }

            public static implicit operator double(Brace brace)
            {
                // A null brace converts to 0.0.
                return brace?.Offset ?? 0.0;
            }

            public BraceLocation Location { get; }
            public double Offset { get; }

            public override bool Equals(object obj)
            {
                return Equals(obj as Brace);
            }

            public bool Equals(Brace other)
            {
                // Offsets are compared through DoubleUtility.Equals, not with ==.
                return other != null && Location == other.Location && DoubleUtility.Equals(Offset, other.Offset);
            }

            public override int GetHashCode()
            {
                // The hash uses only the location, so braces whose offsets differ slightly but
                // compare equal still share a hash code.
                return (int) Location;
            }

            public static bool operator ==(Brace a, Brace b)
            {
                if (ReferenceEquals(a, b))
                {
                    return true;
                }
                if (a is null || b is null)
                {
                    return false;
                }
                return a.Equals(b);
            }

            public static bool operator !=(Brace a, Brace b)
            {
                return !(a == b);
            }
        }

        private class CompareBraces : IEqualityComparer<Brace>
        {
            private static readonly CompareBraces sInstance = new CompareBraces();
            public static CompareBraces Instance => sInstance;

            public bool Equals(Brace x, Brace y)
            {
                // Defers to the == operator, which handles nulls and reference identity before
                // calling Equals.
                return x == y;
            }

            public int GetHashCode(Brace obj)
            {
                return obj?.GetHashCode() ?? 0;
            }
        }

        /// <summary>
        /// Used by Equals(Bracing) to compare overrides entry by entry, with the value compared
        /// through DoubleUtility.Equals.
        /// </summary>
        private class CompareOverrides : IEqualityComparer<KeyValuePair<BraceLocation, double>>
        {
            private static readonly CompareOverrides sInstance = new CompareOverrides();
            public static CompareOverrides Instance => sInstance;

            public bool Equals(KeyValuePair<BraceLocation, double> x, KeyValuePair<BraceLocation, double> y)
            {
                return x.Key == y.Key && DoubleUtility.Equals(x.Value, y.Value);
            }

            public int GetHashCode(KeyValuePair<BraceLocation, double> obj)
            {
                return (int) obj.Key;
            }
        }

        /// <summary>
        /// Used by Equals(Bracing) to compare torsion flags entry by entry.
        /// </summary>
        private class CompareTorsionRestraints : IEqualityComparer<KeyValuePair<BraceLocation, bool>>
        {
            private static readonly CompareTorsionRestraints sInstance = new CompareTorsionRestraints();
            public static CompareTorsionRestraints Instance => sInstance;

            public bool Equals(KeyValuePair<BraceLocation, bool> x, KeyValuePair<BraceLocation, bool> y)
            {
                return (x.Key == y.Key) && (x.Value == y.Value);
            }

            public int GetHashCode(KeyValuePair<BraceLocation, bool> obj)
            {
                return (int) obj.Key;
            }
        }

        private static bool IsWeak(BraceLocation location)
        {
            // Only the two lateral locations are pooled as weak-axis bracing.
            return location == BraceLocation.TopLateral || location == BraceLocation.BottomLateral;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as Bracing);
        }

        public override int GetHashCode()
        {
            // Equal bracings pass SequenceEqual on their brace lists, so they have the same brace
            // count and the same hash.
            return mBraces.Count;
        }

        public bool Equals(Bracing other)
        {
            // SequenceEqual follows enumeration order. The same braces added in a different order
            // therefore compare unequal.
            return !(other is null) &&
                   DoubleUtility.Equals(MemberLength, other.MemberLength) &&
                   mBraces.SequenceEqual(other.mBraces, CompareBraces.Instance) &&
                   mLengthOverrides.SequenceEqual(other.mLengthOverrides, CompareOverrides.Instance) &&
                   mTorsionRestraints.SequenceEqual(other.mTorsionRestraints, CompareTorsionRestraints.Instance);
        }

        public static bool operator ==(Bracing a, Bracing b)
        {
            if (ReferenceEquals(a, b))
            {
                return true;
            }
            if (a is null || b is null)
            {
                return false;
            }
            return a.Equals(b);
        }

        public static bool operator !=(Bracing a, Bracing b)
        {
            return !(a == b);
        }
        
        /// <summary>
        /// Positive, per the constructor assertion, and the upper bound for every brace offset.
        /// </summary>
        private readonly double mMemberLength;
        /// <summary>
        /// Holds braces in insertion order, possibly with equal offsets at different locations.
        /// </summary>
        private readonly ImmutableList<Brace> mBraces;
        /// <summary>
        /// Holds the unbraced length override for each location, never negative.
        /// </summary>
        private readonly ImmutableDictionary<BraceLocation, double> mLengthOverrides;
        /// <summary>
        /// Marks which locations restrain torsion, read only through IsTorsion.
        /// </summary>
        private readonly ImmutableDictionary<BraceLocation, bool> mTorsionRestraints;
    }
}
