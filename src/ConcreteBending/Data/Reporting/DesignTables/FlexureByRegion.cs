/*
 * Builds a flexure design table with one row per named boundary, reinforcement layer and
 * direction. Each row holds the governing plate flexure check found inside that boundary. Every
 * flexure check from the design results is wrapped with its layer, direction and reinforcement,
 * and is kept only if its load combination is one of the requested result cases. The kept checks
 * are grouped by plan position and sorted by X. Each boundary then takes the positions its polygon
 * contains and, for each layer and direction, picks the check needing the most steel.
 */
using IXRARIX.ConcreteBending.Data.Design.Plates;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;
using IXRARIX.Design.Plates.Concrete;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.IO;

namespace IXRARIX.ConcreteBending.Data.Reporting.DesignTables
{
    public class FlexureByRegion
    {
        /// <summary>
        /// Locations are computed once for the whole input and shared by every boundary, so each
        /// boundary only filters them. Rows come out in boundary order, and within a boundary by
        /// layer, then X before Y.
        /// </summary>
        public static IEnumerable<Row> GenerateRows(Input input)
        {
            var locations = Locations(input);

            return GenerateRows(input, locations);
        }


        /// <summary>
        /// Turns the lazy filtered check query into an array before grouping it into sorted
        /// locations.
        /// </summary>
        private static IReadOnlyList<CheckLocation> Locations(Input input)
        {
            var info = AllFlexureInfo(input);
            var infoA = info.ToArray();

            var locations = GroupAndOrder(infoA);
            return locations;
        }

        private static IEnumerable<Row> GenerateRows(
            Input                                input, 
            IReadOnlyList<CheckLocation> locations
        )
        {

            // ToList evaluates every row eagerly, so the containment tests run here rather than
            // when the caller enumerates.
            return input
                .Boundaries
                .SelectMany(bnd => RowsForBoundary(input, locations, bnd))
                .ToList();
        }

        /// <summary>
        /// Requires at least one boundary and at least one check whose combination is a requested
        /// result case, and Any stops at the first such check. It does not test whether any check
        /// lies inside a boundary, so GenerateRows can still return no rows when this is true.
        /// </summary>
        public static bool HasData(Input input)
        {
            return input.Boundaries.Any() && AllFlexureInfo(input).Any();
        }

        private static IEnumerable<FlexureInfo> AllFlexureInfo(Input input)
        {
            return AllFlexureInfo(
                checks            : input.DesignChecks,
                useOneLayer       : input.UseOneLayer, 
                resultCases       : input.DesiredResultCases
            );
        }
        /// <summary>
        /// The result is lazy and is rebuilt on each enumeration. Its order is layer first, then X
        /// before Y, then design checks in input order. Hashing the result cases makes each
        /// combination lookup a set lookup.
        /// </summary>
        private static IEnumerable<FlexureInfo> AllFlexureInfo(
            IEnumerable<PlateDesign> checks, 
            bool                     useOneLayer, 
            IEnumerable<string>      resultCases
        )
        {
            var caseHash = new HashSet<string>(resultCases);

            // With two layers this runs four passes: positive-moment X, positive-moment Y,
            // negative-moment X and negative-moment Y. With one layer only the two positive-moment
            // passes run.
            var topBottom = Mats(useOneLayer)
                .SelectMany(isPostiveM => MoreLinq.Enumerate(true, false)
                    .SelectMany(isX => ChecksByDemand(checks, isPostiveM, isX)));

            var o = topBottom
                .Where(i => FilterByResultCase(caseHash, i.Check));
            return o;
        }
        /// <summary>
        /// Sorting by X is what lets RowsForBoundary skip locations with SkipWhile, so changing
        /// this order would make that skip drop valid locations. Checks of different layers and
        /// directions at the same point share one CheckLocation.
        /// </summary>
        private static IReadOnlyList<CheckLocation> GroupAndOrder(
            IEnumerable<FlexureInfo> info
        )
        {
            var o = info
                .GroupBy(i => i.Check.Point, Compare.Instance)
                .Select(g => new CheckLocation(g.Key, g))
                .OrderBy(i => i.Location.X)
                .ToArray();

            return o;
        }

        /// <summary>
        /// One grouped plan position with every check found there. Its Bounds is a zero-size box at
        /// the point.
        /// </summary>
        private class CheckLocation : IBoundsProvider
        {
            private readonly IPoint3D mLocation;
            private readonly IReadOnlyList<FlexureInfo> mChecks;
            private readonly IBox3D mBounds;

            public IPoint3D Location => mLocation;
            public IReadOnlyList<FlexureInfo> Checks => mChecks;
            public IBox3D Bounds => mBounds;

            public CheckLocation(
                IPoint3D location,
                IEnumerable<FlexureInfo> checks
            )
            {
                mLocation = location;
                // Copying into an immutable array fixes the group's contents, so later reads never
                // re-enumerate the grouping.
                mChecks = checks.ToImmutableArray();
                mBounds = new ImmutableBox(location, location);
            } 
        }
        /// <summary>
        /// Orders infos by required steel area, then by absolute moment, so MaxBy picks the check
        /// needing the most steel. Example: AsRequired 0.30 beats 0.25 whatever the moments are.
        /// With both at 0.30, a Mu of -12 beats 10 because 12 &gt; 10.
        /// </summary>
        private class CompareChecks : System.Collections.Generic.IComparer<FlexureInfo>
        {
            private static readonly CompareChecks gInstance = new CompareChecks();

            public static CompareChecks Instance => gInstance;
            private CompareChecks()
            {
                
            }

            public int Compare(FlexureInfo x, FlexureInfo y)
            {
                if (ReferenceEquals(x, y))
                    return 0;
                // A null info sorts below any non-null one.
                if (x == null)
                    return -1;
                if (y == null)
                    return +1;

                var xCheck = x.Check;
                var yCheck = y.Check;

                int o = xCheck.AsRequired.CompareTo(yCheck.AsRequired);
                if (o == 0)
                    return Math.Abs(xCheck.Mu).CompareTo(Math.Abs(yCheck.Mu));

                return o;
            }
        }
        private static IEnumerable<Row> RowsForBoundary(
            Input input,
            IEnumerable<CheckLocation>        cases,
            NamedBoundary bnd
        )
        {
            // The minimum X comes from the bounding box built from the boundary's corner points.
            var min = bnd.Bounds.MinimumPoint.X;

            // Locations are ordered by X, so every location more than 0.1 to the left of the
            // boundary's minimum X can be skipped; points lying on the left edge are still tested.
            var b = cases.SkipWhile(c => c.Location.X < min - 0.1);
            // Locations outside the polygon map to null and are filtered out in the next step. The
            // true argument is passed to IsPointContained together with the point.
            var checkLoc = b.Select(c => bnd.Boundary.IsPointContained(c.Location, true) ? c : null);
            var checkLocation = from p in checkLoc where p != null from r in p.Checks select r;


            // The array is needed because Max enumerates the checks twice for each layer and
            // direction (Any, then MaxBy). Without it, every pass would repeat the polygon
            // containment tests.
            var usedChecks = checkLocation.ToArray();
            var theRows = RowsForBoundary(input, bnd.ID, bnd.Name, bnd.Boundary, usedChecks);
            return theRows;
               
        }
        /// <summary>
        /// The checks arrive mixed across all layers and directions. BuildRow separates them once
        /// per pass.
        /// </summary>
        private static IEnumerable<Row> RowsForBoundary(
            Input               input,
            int                 id,
            string              region,
            IPolygon3D          boundary, 
            IEnumerable<FlexureInfo> checks
        )
        {
            var pos = from isPostiveM in Mats(input.UseOneLayer) 
                let tpRows = from isX in MoreLinq.Enumerate(true, false)
                    select BuildRow(input, id, region, boundary, isPostiveM, isX, checks)
                select tpRows;

            var c = pos.SelectMany(i => i);

            // BuildRow never returns null, but its Info is null when no check matched that layer
            // and direction, and such rows are dropped here.
            return c.Where(row => row?.Info != null);
        }

        private static Row BuildRow(
            Input input, int id, string                      region, 
            IPolygon3D                    boundary,
            bool isPositiveM, 
            bool isXDirection, 
            IEnumerable<FlexureInfo> checks
        )
        {
            // The label depends only on the layer and direction, so all boundaries use the same
            // set of labels.
            var Loc          = Location(
                input         : input,
                isPositiveM   : isPositiveM,
                isX           : isXDirection
            );

            var MaxCheck     = Max(input, boundary, isPositiveM, isXDirection, checks);

            return new Row(id, region, Loc, MaxCheck);
        }

        /// <summary>
        /// Produces labels such as "Top X" or "Bottom Y", or "Single X" and "Single Y" with one
        /// layer.
        /// </summary>
        private static string Location(Input input, bool isPositiveM, bool isX)
        {
            return $"{LayerName(input,isPositiveM)} {DirectionName(isX)}";
        }

        /// <summary>
        /// With one layer, Mats yields only the positive-moment flag, and the label is "Single"
        /// whatever the flag.
        /// </summary>
        private static string LayerName(Input input, bool isPositiveM)
        {
            if (!input.UseOneLayer)
                return isPositiveM ? "Top" : "Bottom";

            return "Single";
        }

        private static string DirectionName(bool isX)
        {
            return isX ? "X" : "Y";
        }

        /// <summary>
        /// Always yields the positive-moment layer first. The negative-moment layer is yielded only
        /// when two layers are used.
        /// </summary>
        private static IEnumerable<bool> Mats(bool useOneLayer)
        {
            yield return true;
            if (!useOneLayer)
                yield return false;
        }

        private static FlexureInfo Max(
            Input input, IPolygon3D        boundary,
            bool          positiveM, 
            bool          xDirection, 
            IEnumerable<FlexureInfo> info
        )
        {
            
            // Returns null when no info matches the layer and direction; otherwise it returns the
            // largest by CompareChecks.
            return info
                .Where(i => i.PositiveM == positiveM && i.IsXDirection == xDirection)
                .Map(checks => !checks.Any() ? null : Enumerable.MaxBy(checks, c => c, CompareChecks.Instance));
        }

        private static bool FilterByResultCase(
            HashSet<string> DesiredResultCases, 
            PlateFlexureCheck info
        )
        {
            // Uses the HashSet's default string comparer, so a combination must match a requested
            // name exactly, including case.
            return DesiredResultCases.Contains(info.Combination);
        }

        /// <summary>
        /// Each PlateDesign contributes one FlexureInfo per flexure check it reports for this layer
        /// and direction. All of them share that design's reinforcement set and display text for
        /// the same layer and direction.
        /// </summary>
        private static IEnumerable<FlexureInfo> ChecksByDemand(
            IEnumerable<PlateDesign>      designChecks,
            bool                          positiveM, 
            bool                          xDirection
        )
        {
           

            return designChecks.SelectMany(check => check
                .FlexureByLocation(positiveM, xDirection)
                .Select(flexure => new FlexureInfo(flexure, check.MomentSteel(positiveM, xDirection), positiveM, xDirection, check.ReinforcingText(positiveM, xDirection))));
        }

        /// <summary>
        /// One table line. Equality compares all four fields and uses FlexureInfo's value equality
        /// for Info. The hash uses Location only, which stays consistent because equal rows always
        /// have equal Location.
        /// </summary>
        public sealed class Row
        {
            private readonly int mID;
            private readonly string mRegion;
            private readonly string mLocation;
            private readonly FlexureInfo mInfo;

            public int ID => mID;
            public string Region => mRegion;
            public string Location => mLocation;

            public FlexureInfo Info => mInfo;
            /// <summary>
            /// This is null when Info is null. Such rows are filtered out before GenerateRows
            /// returns them.
            /// </summary>
            public PlateFlexureCheck Check => Info?.Check;

            public Row(int id, string region, string location, FlexureInfo info)
            {
                mID = id;
                mRegion = region;
                mLocation = location;
                mInfo = info;
            }

            public bool Equals(Row other)
            {
                return other != null &&
                       ID == other.ID &&
                       Region == other.Region &&
                       Location == other.Location && 
                       Info == other.Info;
            }

            public override bool Equals(object obj)
            {
                return Equals(obj as Row);
            }

            public override int GetHashCode()
            {
                return Location.GetHashCode();
            }

            /// <summary>
            /// Joins thirteen fields with tabs in table-column order. The numbers use
            /// double.ToString(), so their format follows the current culture.
            /// </summary>
            public override string ToString()
            {
                var o = new[]
                {
                    ID.ToString(),
                    Region,
                    Check.Combination,
                    Location, 
                    Check.Mu.ToString(), 
                    Check.Phi.ToString(), 
                    Check.d.ToString(), 
                    Check.AsFlexRequired.ToString(), 
                    Check.AsMinRequired.ToString(), 
                    Check.AsRequired.ToString(), 
                    Check.AsProvided.ToString(),
                    Info.RebarDisplay, 
                    Check.Unity.ToString()
                }.Map( data => string.Join("\t", data));
                return o;
            }
        }

        /// <summary>
        /// Pairs one flexure check with its layer, direction, reinforcement set and display text.
        /// Equality ignores Reinforcement. The hash uses only PositiveM, which stays consistent
        /// with Equals because equal infos share that flag.
        /// </summary>
        public sealed class FlexureInfo
        {
            private readonly PlateFlexureCheck    mCheck;
            private readonly SlabRebarSet         mReinforcement;
            private readonly string               mRebarDisplay;
            private readonly bool                 mPositiveM;
            private readonly bool                 mIsXDirection;

            public PlateFlexureCheck             Check         => mCheck;
            public SlabRebarSet                  Reinforcement => mReinforcement;
            public string                        RebarDisplay  => mRebarDisplay;
            public bool                          PositiveM     => mPositiveM;
            public bool                          IsXDirection  => mIsXDirection;

            public FlexureInfo(
                PlateFlexureCheck          check, 
                SlabRebarSet       reinforcement, 
                bool                 positiveM, 
                bool                       isX,
                string               rebarDisplay
            )
            {
                mCheck = check;
                mReinforcement = reinforcement;
                mPositiveM = positiveM;
                mIsXDirection = isX;
                mRebarDisplay = rebarDisplay;
            }
            public bool Equals(FlexureInfo other)
            {
                return other    != null    &&
                    PositiveM   == other.PositiveM   && 
                    IsXDirection== other.IsXDirection && 
                    RebarDisplay== other.RebarDisplay && 
                    Check       == other.Check;
            }

            public override bool Equals(object obj)
            {
                return Equals(obj as FlexureInfo);
            }

            public override int GetHashCode()
            {
                return PositiveM.GetHashCode();
            }

            /// <summary>
            /// Nulls are handled before Equals is called: two nulls are equal, and one null is
            /// unequal to anything else. Row.Equals compares Info through this operator.
            /// </summary>
            public static bool operator ==(FlexureInfo a, FlexureInfo b)
            {
                if (ReferenceEquals(a, b))
                    return true;
                if (ReferenceEquals(a, null) || ReferenceEquals(b, null))
                    return false;
                return a.Equals(b);
            }

            public static bool operator !=(FlexureInfo a, FlexureInfo b)
            {
                return !(a == b);
            }

        }

        /// <summary>
        /// A numbered, named polygon region. Its Bounds is rebuilt from the corner points on each
        /// access.
        /// </summary>
        public class NamedBoundary : IBoundsProvider
        {
            private readonly int        mID;
            private readonly string     mName;
            private readonly Polygon3D mBoundary;

            public int ID => mID;
            public string Name => mName;

            public IPolygon3D Boundary => mBoundary;
            public IBox3D Bounds => new ImmutableBox(mBoundary.CornerPoints);

            public NamedBoundary(string name, IPolygon3D boundary, int id)
            {
                mID = id;
                mName = name;
                mBoundary = new Polygon3D(boundary);
            }

            /// <summary>
            /// Writes a marker integer, then the ID, name and polygon, then the same marker again.
            /// The BinaryReader constructor reads the fields in this same order, so any change here
            /// must be mirrored there.
            /// </summary>
            public void Write(BinaryWriter stream)
            {
                stream.Write(20170622);
                stream.Write(ID);
                stream.Write(Name);
                mBoundary.Write(stream);
                stream.Write(20170622);
            }

            /// <summary>
            /// Reads what Write produced: the version is checked against the leading marker before
            /// the fields and against the trailing marker after them.
            /// </summary>
            public NamedBoundary(BinaryReader stream)
            {
                int version = ReadFile.CheckVersion(stream, nameof(NamedBoundary), 20170622);

                mID = stream.ReadInt32();
                mName = stream.ReadString();
                mBoundary = new Polygon3D();
                mBoundary.Read(stream);

                ReadFile.DoubleCheckVersion(stream, version);
            }


        }

        /// <summary>
        /// Each input sequence is evaluated once into an immutable array. The repeated enumerations
        /// done by HasData and GenerateRows therefore see the same data.
        /// </summary>
        public class Input
        {
            private readonly IReadOnlyList<NamedBoundary>        mBoundaries;
            private readonly IReadOnlyList<PlateDesign>          mDesignChecks;
            private readonly IReadOnlyList<string>               mDesiredResultCases;
            private readonly bool                                mUseOneLayer;

            public IReadOnlyList<NamedBoundary>        Boundaries         => mBoundaries;
            public IReadOnlyList<PlateDesign>          DesignChecks       => mDesignChecks;
            public IReadOnlyList<string>               DesiredResultCases => mDesiredResultCases;
            public bool                                UseOneLayer        => mUseOneLayer;

            public Input(
                IEnumerable<NamedBoundary>         boundaries, 
                IEnumerable<PlateDesign>           checks, 
                IEnumerable<string>                resultCases, 
                bool                               useOneLayer
            )
            {
                mBoundaries         = boundaries.ToImmutableArray();
                mDesignChecks       = checks.ToImmutableArray();
                mDesiredResultCases = resultCases.ToImmutableArray();
                mUseOneLayer        = useOneLayer;
            }
        }
       
        /// <summary>
        /// Treats two points as equal when their X and Y each differ by less than 1e-10, and
        /// ignores Z. The hash depends only on X, scaled by 100000 and truncated. Points that
        /// differ only in Y share a hash, and Equals tells them apart.
        /// </summary>
        private class Compare : IEqualityComparer<IPoint3D>
        {
            public static readonly Compare Instance = new Compare();

            public bool Equals(IPoint3D x, IPoint3D y)
            {
                return EquD(x.X, y.X) && EquD(x.Y, y.Y);
            }

            private static bool EquD(double a, double b)
            {
                double d = a - b;
                // Example: a = 1.0 and b = 1.0 + 5e-11 give d = -5e-11, which lies inside the
                // band, so the two values count as equal.
                return d < 1.0e-10 && d > -1.0e-10;
            }

            public int GetHashCode(IPoint3D obj)
            {
                return (int)(obj.X * 100000);
            }
        }

    }
}
