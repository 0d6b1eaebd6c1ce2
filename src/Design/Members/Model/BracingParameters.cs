/*
 * Holds per-location bracing settings: a brace type, a specified unbraced length, a fraction list
 * and a torsional restraint flag, each in an immutable dictionary keyed by every BraceLocation.
 * With* methods return new instances, and the constructor sorts and deduplicates the fractions.
 * ToMemberBracing turns the settings into a Bracing for a given member length by choosing brace
 * points per location from its type. Write and WithRead store and restore them in
 * BraceEnums.Locations order, with a version before and after the data.
 */
using IXRARIX.Core.Utility;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.Linq;

namespace IXRARIX.Design.Members.Model
{
    public class BracingParameters
    {
        /// <summary>
        /// Starting point for new settings and for reading: every location unbraced, Lu 12.0,
        /// fractions 0.375 and 0.625, and torsionally restrained.
        /// </summary>
        public static readonly BracingParameters Default = new BracingParameters(
            Initialize(BraceType.Unbraced),
            Initialize(12.0),
            Initialize((new double[] { 0.375, 0.625 }).Enumerate().ToImmutableList()),
            Initialize(true));

        private BracingParameters(
            ImmutableDictionary<BraceLocation, BraceType> braceType,
            ImmutableDictionary<BraceLocation, double> specifiedLu,
            ImmutableDictionary<BraceLocation, ImmutableList<double>> fractionBraces,
            ImmutableDictionary<BraceLocation, bool> torsionalRestraints)
        {
            Debugging.AssertObject(braceType, "brace types sent to BracingParameters");
            Debugging.AssertObject(specifiedLu, "lu's sent to BracingParameters");
            Debugging.AssertObject(fractionBraces, "fraction braces sent to BracingParameters");
            Debugging.AssertObject(torsionalRestraints, "torsional restraints sent to BracingParameters");

            mTypes = braceType;
            mSpecifiedLu = specifiedLu;
            // Rebuilt over every location, so fractionBraces must hold a key for each; duplicates
            // are dropped and the values sorted, e.g. {0.5, 0.25, 0.5} becomes {0.25, 0.5}.
            mFractions = Build(loc => fractionBraces[loc].Distinct().OrderBy(d => d).ToImmutableList());
            mTorsionalRestraints = torsionalRestraints;
        }

        private static ImmutableDictionary<BraceLocation, TValue> Initialize<TValue>(TValue initial)
        {
            // Stores the same value for every location.
            return Build(location => initial);
        }

        private static ImmutableDictionary<BraceLocation, TValue> Build<TValue>(System.Func<BraceLocation, TValue> get)
        {
            // Folds the location list into a dictionary; Add throws if a location repeats.
            return BraceEnums.Locations
                .Aggregate(
                    ImmutableDictionary<BraceLocation, TValue>.Empty,
                    (types, location) => types.Add(location, get(location)));
        }

        public BraceType Type(BraceLocation location)
        {
            return mTypes[location];
        }

        public double SpecifiedLu(BraceLocation location)
        {
            return mSpecifiedLu[location];
        }

        public IEnumerable<double> GetFractions(BraceLocation location)
        {
            return mFractions[location];
        }

        public bool IsTorsionalRestraint(BraceLocation location)
        {
            return mTorsionalRestraints[location];
        }

        public BracingParameters WithType(BraceLocation location, BraceType type)
        {
            // Only the named location changes; the other immutable dictionaries are passed through
            // as they are.
            return new BracingParameters(mTypes.SetItem(location, type), mSpecifiedLu, mFractions, mTorsionalRestraints);
        }

        public BracingParameters WithSpecifiedLu(BraceLocation location, double lu)
        {
            return new BracingParameters(mTypes, mSpecifiedLu.SetItem(location, lu), mFractions, mTorsionalRestraints);
        }

        public BracingParameters WithFractions(BraceLocation location, IEnumerable<double> fractions)
        {
            // The new list goes back through the constructor, where it is deduplicated and sorted.
            return new BracingParameters(mTypes, mSpecifiedLu, mFractions.SetItem(location, fractions.TeeAssertObject("fractions sent to SetFractions").ToImmutableList()), mTorsionalRestraints);
        }

        public BracingParameters WithTorsionalRestraint(BraceLocation location, bool isTorsionalRestraint)
        {
            return new BracingParameters(
                mTypes,
                mSpecifiedLu,
                mFractions,
                mTorsionalRestraints.SetItem(location, isTorsionalRestraint));
        }

        /// <summary>
        /// Returns a string describing the invalid content of these parameters, or null if they are valid.
        /// </summary>
        public string IsValid()
        {
            // Locations are checked in order and the first message found is returned, so at most
            // one problem is reported.
            foreach (BraceLocation location in BraceEnums.Locations)
            {
                double lu = SpecifiedLu(location);
                if (lu < 0.0)
                    return "Lu cannot be negative.";

                IEnumerable<double> fractions = GetFractions(location);
                if (fractions == null || !fractions.Any())
                    return "Fraction set can't be missing or empty";

                if (fractions.Any(f => f < 0.0 || 1.0 < f))
                    return "Fractions must be between 0.0 and 1.0";
            }

            return null;
        }

        /// <param name="intermediateNodeFractions">All the intermediate node positions as a fraction along the member length.</param>
        public Bracing ToMemberBracing(double memberLength, IEnumerable<double> intermediateNodeFractions)
        {
            // Starts from an unbraced member, lets each location add its braces in turn, then
            // applies the torsional restraint flags to the result.
            return BraceEnums.Locations
                .Aggregate(
                    Bracing.MakeUnbraced(memberLength),
                    (bracing, loc) => SetBraces(bracing, loc, intermediateNodeFractions))
                .WithTorsionalRestraint(mTorsionalRestraints)
                ;
        }

        private Bracing SetBraces(Bracing bracing, BraceLocation location, IEnumerable<double> intermediateNodeFractions)
        {
            switch (Type(location))
            {
                case BraceType.Unbraced:
                    // Braces only at the two ends, fractions 0 and 1.
                    return bracing.WithFractions(location, EvenFractions(1));
                case BraceType.Continuous:
                    return ContinuousBracing(bracing, location);
                case BraceType.MidPoint:
                    return bracing.WithFractions(location, EvenFractions(2));
                case BraceType.ThirdPoint:
                    return bracing.WithFractions(location, EvenFractions(3));
                case BraceType.QuarterPoint:
                    return bracing.WithFractions(location, EvenFractions(4));
                case BraceType.Fraction:
                    return bracing.WithFractions(location, GetFractions(location));
                case BraceType.InteriorNode:
                    // Node fractions are passed through as given, without the sorting that stored
                    // fractions get.
                    return bracing.WithFractions(location, intermediateNodeFractions);
                case BraceType.Specified:
                    return SpecifiedLengthBraces(bracing, location, SpecifiedLu(location));
                default:
                    throw new IXRARIXException("unsupported brace type");
            }
        }

        private static IEnumerable<double> EvenFractions(int nBays)
        {
            // Gives nBays + 1 evenly spaced points including both ends, e.g. 3 gives 0, 1/3, 2/3
            // and 1.
            return Enumerable.Range(0, nBays + 1).Select(n => n / (double)nBays);
        }

        private static Bracing SpecifiedLengthBraces(Bracing bracing, BraceLocation location, double specifiedLength)
        {
            // A length within 0.01 of zero is treated as continuous; a zero step would never
            // advance the loop below.
            if (DoubleUtility.IsZeroWithTolerance(specifiedLength, 0.01))
                return ContinuousBracing(bracing, location);

            // Places braces at 0, Lu, 2Lu and so on while below the member length, then one at the
            // end; e.g. length 10.0 and Lu 4.0 give 0, 4, 8 and 10, with the unbraced length
            // overridden to 4.0 although the last bay spans 2.0.
            for (double offset = 0.0; offset < bracing.MemberLength; offset += specifiedLength)
            {
                bracing = bracing.WithBrace(location, offset);
            }
            return bracing
                .WithBrace(location, bracing.MemberLength)
                .WithUnbracedLengthOverride(location, specifiedLength)
                ;
        }

        private static Bracing ContinuousBracing(Bracing bracing, BraceLocation location)
        {
            // Only end braces are placed; the override of 0.0 sets the unbraced length
            // independently of those points.
            return bracing
                .WithFractions(location, EvenFractions(1))
                .WithUnbracedLengthOverride(location, 0.0)
                ;
        }

        public void Write(BinaryWriter stream)
        {
            // Written before and after the data; WithRead checks the leading value with
            // CheckVersion and passes it to DoubleCheckVersion after reading.
            int version = 20180328;
            stream.Write(version);
            foreach (BraceLocation location in BraceEnums.Locations)
            {
                // Per location: the type as a 16-bit integer, then Lu, the fraction count, the
                // fractions and the restraint flag; WithRead reads them back in this same order.
                stream.Write((short)Type(location));
                stream.Write(SpecifiedLu(location));

                stream.Write(mFractions[location].Count);
                foreach (double fraction in mFractions[location])
                {
                    stream.Write(fraction);
                }

                stream.Write(IsTorsionalRestraint(location));
            }
            stream.Write(version);
        }

        public static BracingParameters WithRead(BinaryReader stream)
        {
            int version = IXRARIX.Core.Interfaces.ReadFile.CheckVersion(stream, "BracingParameters", 20180328);
            // Starting from Default means a field missing from the stream keeps its default, e.g.
            // the restraint flag stays true when it is not read.
            BracingParameters b = Default;
            foreach (BraceLocation location in BraceEnums.Locations)
            {
                b = b.WithType(location, (BraceType)stream.ReadInt16())
                    .WithSpecifiedLu(location, stream.ReadDouble());
                int nFractions = stream.ReadInt32();
                List<double> fractions = new List<double>();
                for (int n = 0; n < nFractions; n++)
                {
                    fractions.Add(stream.ReadDouble());
                }
                // Read fractions pass through the constructor, so they come back sorted and
                // deduplicated.
                b = b.WithFractions(location, fractions);
                // The restraint flag is read only when the stream's version is at least the one
                // Write stores.
                if (version >= 20180328)
                {
                    b = b.WithTorsionalRestraint(location, stream.ReadBoolean());
                }
            }

            IXRARIX.Core.Interfaces.ReadFile.DoubleCheckVersion(stream, version);

            return b;
        }

        private readonly ImmutableDictionary<BraceLocation, BraceType> mTypes;

        private readonly ImmutableDictionary<BraceLocation, double> mSpecifiedLu;

        /// <summary>
        /// Sorted ascending with no duplicates, since every instance is built by the constructor.
        /// </summary>
        private readonly ImmutableDictionary<BraceLocation, ImmutableList<double>> mFractions;

        private readonly ImmutableDictionary<BraceLocation, bool> mTorsionalRestraints;
    }
}
