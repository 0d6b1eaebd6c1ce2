/*
 * Merges node, plate and member loads that act at the same place into fewer summed loads, and
 * converts model loads into these basic forms using a caller-supplied model id. Node loads are
 * summed per location. Plate loads are summed per plate, and thermal and pressure kinds are never
 * mixed. Member loads are split by type and summed per identical location. Uniform and linear
 * member loads then have overlaps resampled into linear pieces, and continuous pieces are chained
 * back together. Most results are lazy LINQ sequences, so exceptions surface only when the caller
 * enumerates them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using IXRARIX.Core.Utility;

namespace IXRARIX.FEA.Load.Combined
{
    public static class CombineLoads
    {
        /// <summary>
        /// Loads are grouped by location equality and their magnitudes summed, and locations whose
        /// total IsZero are dropped entirely.
        /// </summary>
        public static IEnumerable<BasicNodeLoad> Combine(IEnumerable<BasicNodeLoad> loads) =>
            loads.GroupBy (l => l.LoadLocation)
                .Select (group => new BasicNodeLoad (group.Sum (n => n.Magnitude), group.Key))
                .Where (l => !l.Magnitude.IsZero ());

        /// <summary>
        /// Any load for which modelID returns null has no counterpart in the model and is left out
        /// of the result.
        /// </summary>
        public static IEnumerable<BasicNodeLoad> Convert(IEnumerable<NodalLoad> feaLoads, Func<NodalLoad, int?> modelID)
        {
            var unchecked_nls = feaLoads.Select (feaLoad =>
            {
                var id = modelID (feaLoad);
                // Null marks an unmapped load here and is filtered out below rather than thrown
                // on.
                return ! id.HasValue? null: 
                    new BasicNodeLoad (feaLoad.Magnitude, new BasicNodeLoad.Location (id.Value, feaLoad.Direction, feaLoad.IsSettlement));
            });
            return unchecked_nls.Where (l => l != null);
        }

        /// <summary>
        /// Each plate yields one load, whose magnitude count is taken from the first load in the
        /// group.
        /// </summary>
        public static IEnumerable<BasicPlateLoad> Combine(IEnumerable<BasicPlateLoad> loads)
        {
            foreach (var group in loads.GroupBy (l => l.Plate))
            {
                int count = group.First().Magnitude.Count;
                PlateLoadType type;
                IEnumerable<double> magnitudes;

                // The thermal and uniform branches sum only Magnitude[0] and repeat it, so uniform
                // loads of 2 and 3 on a 4-node plate give [5,5,5,5]. All-uniform is tested before
                // general pressure, so a pure uniform group stays Uniform, while a uniform plus
                // hydrostatic mix falls through to Linear.
                if (group.All (l => l.LoadType == PlateLoadType.TemperatureChange))
                {
                    type = PlateLoadType.TemperatureChange;
                    magnitudes = ImmutableList.ToImmutableList (
                        Enumerable.Repeat (group.Sum (l => l.Magnitude[0]), count));
                }
                else if (group.All (l => l.LoadType == PlateLoadType.ThermalGradient))
                {
                    type = PlateLoadType.ThermalGradient;
                    magnitudes = ImmutableList.ToImmutableList (
                        Enumerable.Repeat (group.Sum (l => l.Magnitude[0]), count));
                }
                else if (group.All (l => l.LoadType == PlateLoadType.Uniform))
                {
                    type = PlateLoadType.Uniform;
                    magnitudes = ImmutableList.ToImmutableList(
                        Enumerable.Repeat(group.Sum(l => l.Magnitude[0]), count));
                }
                else if (group.All (l => IsPressure (l.LoadType)))
                {
                    // This sums node by node, so every load in the group needs at least count
                    // magnitudes: [1,2,3] plus [1,1,1] gives [2,3,4].
                    type = PlateLoadType.Linear;
                    magnitudes = ImmutableList.ToImmutableList (
                        Enumerable.Range (0, count).Select (i => group.Sum (l => l.Magnitude[i])));
                }
                else
                {
                    // This is raised for pressure mixed with thermal, and also for a temperature
                    // change mixed with a gradient, but only while the sequence is enumerated.
                    throw new IXRARIXException ("Plate pressures and thermal loads cannot be combined.");
                }

                var load = new BasicPlateLoad (group.Key, type, magnitudes);
                yield return load;
            }
        }

        /// <summary>
        /// The magnitude of each plate node is read through Magnitude(i), and because the Select is
        /// lazy it is evaluated only when the magnitudes are consumed.
        /// </summary>
        public static IEnumerable<BasicPlateLoad> Convert(IEnumerable<PlateLoad> feaLoads, Func<PlateLoad, int?> modelID)
        {
            var unchecked_pls = feaLoads.Select (load =>
            {
                var id = modelID (load);
                return ! id.HasValue? null: 
                    new BasicPlateLoad (id.Value, load.LoadType,
                        Enumerable.Range (0, load.Plate.NodeCount).Select (
                            i => load.Magnitude (i)));
            });
            return unchecked_pls.Where (l => l != null);
        }

        /// <summary>
        /// Unlisted enum values throw, so a new load type must be classed here before plate loads
        /// using it can be combined.
        /// </summary>
        static bool IsPressure(PlateLoadType type)
        {
            switch (type)
            {
                case PlateLoadType.Hydrostatic:
                case PlateLoadType.Linear:
                case PlateLoadType.LinearMesh:
                case PlateLoadType.Uniform: return true;
                case PlateLoadType.TemperatureChange:
                case PlateLoadType.ThermalGradient: return false;
                default: throw new IXRARIXException ("Add a new PlateLoadType?");
            }
        }

        /// <summary>
        /// Start and end magnitudes are summed only across loads with equal Location, and every
        /// result is stamped with the given type whatever the inputs were. Loads that sum to zero
        /// are removed.
        /// </summary>
        static IEnumerable<BasicMemberLoad> BadlyCombine (MemberLoadType type, IEnumerable<BasicMemberLoad> feaLoads)
        {
            return
                feaLoads.GroupBy (nl => nl.Location)
                    .Select (group => new BasicMemberLoad (
                        type,
                        group.Sum (n => n.StartMagnitude),
                        group.Sum (n => n.EndMagnitude),
                        group.Key))
                    .Where (l => !l.IsZero ());
        }

        static IEnumerable<BasicMemberLoad> FilterWhereTypeEqualsAndCombined (MemberLoadType type, IEnumerable<BasicMemberLoad> all)
        {
            var result = BadlyCombine (type, all.Where (l => l.LoadType == type));
                               
            return result;
        }

        /// <summary>
        /// The order matters. Identical locations are summed first, then overlapping pieces are
        /// resampled, then adjacent continuous pieces are merged. After that, near-zero values are
        /// snapped, zeros are dropped, and flat linear loads become uniform. Each Map stage
        /// receives the whole output of the stage before it.
        /// </summary>
        static IEnumerable<BasicMemberLoad> GroupCombineAndSmooth(MemberLoadType type, IEnumerable<BasicMemberLoad> feaLoads)
        {
            var loads =
                BadlyCombine (type, feaLoads)
                    .Map (HandleOverlaps)
                    .Map (Smooth)
                    .Select (l => l.SnapToZero())
                    .Where (l => !l.IsZero())
                    .Select (CheckUniform);
            return loads;
        }

        /// <summary>
        /// Treats two locations as the same chain when they are on the same member with the same
        /// direction. Hashing on the member alone stays consistent with that Equals.
        /// </summary>
        class TestChain : IEqualityComparer<MemberLoadLocation>
        {
            static readonly TestChain instance = new TestChain ();
                        
            public static TestChain Instance { get { return instance; } }

            TestChain()
            {}

            public bool Equals(MemberLoadLocation x, MemberLoadLocation y)
            {
                return x.Member == y.Member && x.SameDirection(y);
            }

            public int GetHashCode(MemberLoadLocation obj)
            {
                return obj.Member;
            }
        }

        /// <summary>
        /// Uniform and linear loads are combined together as linear and smoothed. The other types
        /// are only summed per location. The last filter removes zero-length loads, except
        /// concentrated ones, which have no length by nature.
        /// </summary>
        public static IEnumerable<BasicMemberLoad> Combine(IReadOnlyList<BasicMemberLoad> all) =>
                GroupCombineAndSmooth (MemberLoadType.MEMBER_LINEAR, all.Where (l => l.LoadType == MemberLoadType.MEMBER_UNIFORM || l.LoadType == MemberLoadType.MEMBER_LINEAR))
                    .Concat (FilterWhereTypeEqualsAndCombined (MemberLoadType.MEMBER_CONCENTRATED, all))
                    .Concat (FilterWhereTypeEqualsAndCombined (MemberLoadType.MEMBER_TEMPERATURE_CHANGE, all))
                    .Concat (FilterWhereTypeEqualsAndCombined (MemberLoadType.MEMBER_TEMPERATURE_GRADIENT, all))
                    .Where (load => load.LoadType == MemberLoadType.MEMBER_CONCENTRATED || load.Location.HasLength());

        /// <summary>
        /// Loads are handled per member, and within a member they are split into sets by Blob using
        /// Overlaps, and each set is combined on its own.
        /// </summary>
        static IReadOnlyList<BasicMemberLoad> HandleOverlaps (IEnumerable<BasicMemberLoad> allLoads) =>
            allLoads.GroupBy (load => load.Location.Member)
                    .Select (group =>
                        group.ToList()
                            .Blob ((a, b) => a.Location.Overlaps (b.Location))
                            .SelectMany (set => CombineOverlapping (set)))
                    .SelectMany (x => x)
                    .ToArray();

        static IEnumerable<BasicMemberLoad> CombineOverlapping(IReadOnlyList<BasicMemberLoad> loads)
        {
            // A set with a single load has nothing to merge, so it passes through unchanged.
            if (loads.Count < 2)
                return loads;

            // Sums every load's interpolated value at offset; loads whose span does not cover
            // offset contribute 0.
            double Sample(double offset)
            {
                return loads.Sum(l => Interpolate(l, offset));
            }

            IEnumerable<BasicMemberLoad> Resample()
            {
                // The resampled range ends at the furthest load end but never past the member
                // length.
                var length = Math.Min (loads.Max (l => l.Location.EndOffset), loads [0].Location.MemberLength);
                // Consecutive offsets are zipped into segments, each a linear load sampled at both
                // ends. Member, transform, DOF and local flag are copied from the first load, so
                // the set is assumed to share them.
                var offsets =
                    MoreLinq.InclusiveRange_Count (loads.Min (l => l.Location.StartOffset),
                            length, 100);
                var zips = offsets.Zip (offsets.Skip (1), (a, b) => (Start: a, End: Math.Min (length, b)));

                foreach (var tuple in zips) {
                    yield return new BasicMemberLoad (MemberLoadType.MEMBER_LINEAR,
                                                        Sample (tuple.Start), Sample (tuple.End),
                                                        new MemberLoadLocation (loads[0].Location.Member,
                                                            loads [0].Location.MemberLength, loads [0].Location.Transform,
                                                            tuple.Start, tuple.End,
                                                            loads [0].Location.DOF, loads [0].Location.IsLocal));
                }
            }

            return Resample();
        }

        static IEnumerable<BasicMemberLoad> Smooth(IReadOnlyList<BasicMemberLoad> loads)
        {
            var chains = loads.Where (l => l != null && l.Location.HasLength())
                              .GroupBy (l => l.Location, TestChain.Instance);

            foreach (var chain in chains)
            {
                // Sorting descending before building the stack makes Pop return the smallest start
                // offset first.
                var stack = chain.OrderByDescending (x => x.Location.StartOffset).ToStack();
                while (stack.Any())
                {
                    var first = stack.Pop();
                    var last = first;
                    var next = stack.TryPeek();
                    // The chain grows while the next piece continues the last one. The emitted
                    // load runs from the first piece's start to the last piece's end, with their
                    // outer magnitudes.
                    while (Continuous (last, next))
                    {
                        last = stack.Pop();
                        next = stack.TryPeek();
                    }

                    yield return new BasicMemberLoad (MemberLoadType.MEMBER_LINEAR,
                                                        first.StartMagnitude, last.EndMagnitude,
                                                        new MemberLoadLocation (first.Location.Member,
                                                            first.Location.MemberLength, first.Location.Transform,
                                                            first.Location.StartOffset, last.Location.EndOffset,
                                                            first.Location.DOF, first.Location.IsLocal));
                }
            }
        }

        /// <summary>
        /// A linear load with start 4 and end 4 becomes uniform 4; other loads are returned as they
        /// are.
        /// </summary>
        static BasicMemberLoad CheckUniform(BasicMemberLoad load)
        {
            if (load.LoadType == MemberLoadType.MEMBER_LINEAR && Equ(load.StartMagnitude, load.EndMagnitude))
            {
                return new BasicMemberLoad (MemberLoadType.MEMBER_UNIFORM, load.StartMagnitude, load.StartMagnitude, load.Location);
            }
            return load;
        }

        static bool Equ(double a, double b) => MemberLoadLocation.Equ (a, b);

        /// <summary>
        /// Offsets outside the load's span give 0, while offsets exactly at its ends are
        /// interpolated.
        /// </summary>
        static double Interpolate(BasicMemberLoad load, double offset)
        {
            if (offset < load.Location.StartOffset)
            {
                return 0.0;
            }
            if (offset > load.Location.EndOffset)
            {
                return 0.0;
            }
            return DoubleUtility.LinearInterpolateY3 (load.Location.StartOffset, load.StartMagnitude, load.Location.EndOffset, load.EndMagnitude, offset);
        }

        /// <summary>
        /// Pieces must touch end to start. Two flat pieces need the same value. Otherwise they need
        /// a matching joint and must be collinear: piece a spanning 0..1 with 0→1 extended to 2
        /// gives 2, so b spanning 1..2 with 1→2 continues it.
        /// </summary>
        static bool Continuous(BasicMemberLoad a, BasicMemberLoad b)
        {
            if (a == null || b == null)
            {
                return false;
            }
            if (!Equ (a.Location.EndOffset, b.Location.StartOffset))
            {
                return false;
            }
            if (Equ (a.StartMagnitude, a.EndMagnitude) && Equ (b.StartMagnitude, b.EndMagnitude))
            {
                return Equ (a.StartMagnitude, b.StartMagnitude);
            }
            else
            {
                return Equ (a.EndMagnitude, b.StartMagnitude) && Equ (DoubleUtility.LinearInterpolateY3 (a.Location.StartOffset, a.StartMagnitude, a.Location.EndOffset, a.EndMagnitude, b.Location.EndOffset), b.EndMagnitude);
            }
        }
    }
}
