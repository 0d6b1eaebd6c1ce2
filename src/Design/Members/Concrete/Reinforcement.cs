using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.IO;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Units;
using IXRARIX.Core.Utility;

namespace IXRARIX.Design.Members.Concrete
{
    /// <summary>
    /// A rebar set: Count and Size
    /// </summary>
    public sealed class RebarSet
    {
        /// <summary>
        /// The number of rebars in this location.
        /// </summary>
        private readonly int mCount;
        /// <summary>
        /// The Rebar Size
        /// </summary>
        private readonly RebarSize mSize;
        /// <summary>
        /// The empty rebar set, 0 #3's.
        /// </summary>
        private static readonly RebarSet mEmpty;

        /// <summary>
        /// The number of rebars in this location.
        /// </summary>
        public int Count
        {
            get
            {
                return mCount;
            }
        }
        /// <summary>
        /// The Rebar Size
        /// </summary>
        public RebarSize Size
        {
            get
            {
                return mSize;
            }
        }

        /// <summary>
        /// The empty rebar set
        /// </summary>
        public static RebarSet Empty
        {
            get
            {
                return mEmpty;
            }
        }

        /// <summary>
        /// Standard constructor.
        /// </summary>
        public RebarSet(int n, RebarSize s)
        {
            mCount = n;
            mSize = s;
        }

        /// <summary>
        /// Returns a copy of this rebar set with a different count.
        /// </summary>
        public RebarSet WithCount(int count)
        {
            return new RebarSet(count, Size);
        }

        /// <summary>
        /// Returns a copy of this rebar set with a different size.
        /// </summary>
        public RebarSet WithSize(RebarSize size)
        {
            return new RebarSet(Count, size);
        }

        /// <summary>
        /// Total area of the bar group; Count * RebarArea(Size).
        /// </summary>
        public double Area
        {
            get
            {
                // Worked number: 3 bars of a size with area 0.31 give 0.93. A negative count gives
                // a negative area.
                return Count * Rebar.RebarArea(Size);
            }
        }

        /// <summary>
        /// Converts the rebar size to Metric.
        /// </summary>
        /// <returns></returns>
        public RebarSet ToMetric()
        {
            // The count is kept, and only the size is mapped to the closest metric bar, so the
            // total area can change.
            return new RebarSet(Count, Rebar.ClosestMetricRebar(Size));
        }

        /// <summary>
        /// Converts the rebar size to US.
        /// </summary>
        /// <returns></returns>
        public RebarSet ToUS()
        {
            // The count is kept, and only the size is mapped to the closest US bar, so the total
            // area can change.
            return new RebarSet(Count, Rebar.ClosestUSRebar(Size));
        }

        /// <summary>
        /// Returns a text representation of this set, for example, "2-#5 (0.39 in²)"
        /// </summary>
        public string Text(bool includeArea)
        {
            // A zero count always shows "-None-", even when includeArea is true.
            if (Count == 0)
            {
                return "-None-";
            }
            // The area is shown in the small area unit, fixed at 2 decimals.
            var area = Unit.show(ETUnit.AREA_SMALL_UNIT, this.Area, ETUnitFormat.FIXED_UNIT, 2, ETShowUnit.SHOW_UNIT);
            return includeArea
                ? $"{Count}-{Rebar.RebarSizeName(Size)} ({area})"
                : $"{Count}-{Rebar.RebarSizeName(Size)}"
                ;
        }

        /// <summary>
        /// Returns an error string, or null if valid.
        /// </summary>
        public string Error
        {
            get
            {
                // Zero is accepted here. Only negative counts produce an error.
                return Count >= 0
                    ? null
                    : "Bar count cannot be negative."
                    ;
            }
        }

        #region Serialization
        public void Write(BinaryWriter stream)
        {
            // The same marker is written before and after the fields, and the reader checks both,
            // so the field order here must match the reading constructor exactly.
            stream.Write(20160310);
            stream.Write(Count);
            stream.Write((Int16)Size);
            stream.Write(20160310);
        }

        public RebarSet(BinaryReader stream)
        {
            // Reads Count as Int32 and Size as Int16, the same widths Write uses; changing either
            // side alone breaks every saved file.
            var version = ReadFile.CheckVersion(stream, "RebarSet", 20160310);
            mCount = stream.ReadInt32();
            mSize = ((RebarSize)stream.ReadInt16());
            ReadFile.DoubleCheckVersion(stream, version);
        }
        #endregion

        #region Equality
        /// <summary>
        /// Implementation of IEquatable.Equals(Object)
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(Object obj)
        {
            return (Equals(obj as RebarSet));
        }

        /// <summary>
        /// Implementation of IEquatable.GetHashCode
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            // Equal sets always share a Size, so this hash agrees with Equals. Sets that differ
            // only in count collide.
            return (Int32)Size;
        }

        /// <summary>
        /// Implementation of IEquatable&lt;RebarSet&gt;.Equals(RebarSet)
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public bool Equals(RebarSet other)
        {
            return (object)other != null
                && Count == other.Count
                && Size == other.Size;
        }

        public static bool operator ==(RebarSet a, RebarSet b)
        {
            // If both are null, or both are same instance, return true.
            if (ReferenceEquals(a, b))
            {
                return true;
            }

            // If one is null, but not both, return false.
            if (((object)a == null) || ((object)b == null))
            {
                return false;
            }

            // Return true if the fields match:
            return a.Equals(b);
        }

        public static bool operator !=(RebarSet a, RebarSet b)
        {
            return !(a == b);
        }
        #endregion

        static RebarSet()
        {
            // Empty is zero bars with a REBAR_3 size attached, so a caller that takes Empty and
            // sets a count gets REBAR_3 bars unless it also changes the size.
            mEmpty = new RebarSet(0, RebarSize.REBAR_3);
        }
    }

    /// <summary>
    /// Shear (Stirrup) reinforcement for a beam.
    /// </summary>
    public sealed class ShearReinforcement
    {
        /// <summary>
        /// The empty reinforcement.
        /// </summary>
        public static readonly ShearReinforcement Empty;

        /// <summary>
        /// The stirrup used for all sections. To avoid potential conflicts between different sections,
        /// each section does not have its own stirrup definition.
        /// </summary>
        private readonly Stirrup mStirrup;

        /// <summary>
        /// The stirrup definition
        /// </summary>
        public Stirrup Stirrup
        {
            get
            {
                return mStirrup;
            }
        }

        /// <summary>
        /// Returns true if any region has a valid (non-empty) spacing.
        /// </summary>
        public bool HasStirrupsAnywhere
        {
            get
            {
                return ConcreteEnums.BeamRegions.Any(
                    region =>
                    {
                        var spacing = mSpacing[region];
                        // A null spacing gives false on the lifted "> 0.0" test, so null regions
                        // never count, and neither do zero or negative spacings.
                        return spacing > 0.0 && spacing != null;
                    });
            }
        }

        /// <summary>
        /// The region-by-region spacing definitions. Null means no stirrups in that span.
        /// </summary>
        private readonly ImmutableDictionary<BeamRegion, double?> mSpacing;

        /// <summary>
        /// Standard constructor
        /// </summary>
        /// <param name="stirrup"></param>
        /// <param name="spacing"></param>
        private ShearReinforcement(Stirrup stirrup, ImmutableDictionary<BeamRegion, double?> spacing)
        {
            mStirrup = stirrup;
            mSpacing = spacing;
        }

        /// <summary>
        /// Returns the spacing for the given region.
        /// </summary>
        /// <param name="region"></param>
        /// <returns></returns>
        public double? Spacing(BeamRegion region)
        {
            return mSpacing[region];
        }

        /// <summary>
        /// Returns the spacing for the region represented by the fraction [0.0, 1.0]
        /// </summary>
        /// <param name="fraction"></param>
        /// <returns></returns>
        public double? Spacing(double fraction)
        {
            // Splits the span into thirds with lower bounds inclusive. For example, 0.2 gives
            // Left, exactly 1/3 gives Center, and 0.7 gives Right. Values below 0 fall to Left and
            // values above 1 fall to Right.
            if (fraction < 1.0 / 3)
            {
                return Spacing(BeamRegion.Left);
            }
            else if (fraction < 2.0 / 3)
            {
                return Spacing(BeamRegion.Center);
            }
            else
            {
                return Spacing(BeamRegion.Right);
            }
        }

        /// <summary>
        /// Returns an error string, or null if valid.
        /// </summary>
        public string Error
        {
            get
            {
                // Only the stirrup is checked, so no spacing value ever produces an error here.
                return Stirrup.Error;
            }
        }

        /// <summary>
        /// Returns the short text representation of the stirrup size.
        /// </summary>
        public string SizeDisplay
        {
            get
            {
                // The stirrup's Fy is shown in the stress unit.
                return $"{Rebar.RebarSizeName(Stirrup.Size)}-{(Stirrup.AreClosed ? "Closed" : "Open")}, {Unit.ShowWithUnit(Stirrup.Fy, ETUnit.STRESS_UNIT)}, Legs = {Stirrup.Legs}";
            }
        }

        /// <summary>
        /// Returns the short text representation of the stirrup spacing.
        /// </summary>
        public string SpacingDisplay
        {
            get
            {
                var left = SpacingString(BeamRegion.Left);
                var center = SpacingString(BeamRegion.Center);
                var right = SpacingString(BeamRegion.Right);
                return $"L: {left}, C: {center}, R: {right}";
            }
        }

        /// <summary>
        /// Returns the short text representation of the stirrup spacing, with the segments separated by line breaks.
        /// </summary>
        public string SpacingDisplayWithBreaks
        {
            get
            {
                var left = SpacingString(BeamRegion.Left);
                var center = SpacingString(BeamRegion.Center);
                var right = SpacingString(BeamRegion.Right);
                return $"L: {left} \nC: {center} \nR: {right}";
            }
        }

        /// <summary>
        /// Returns a rounded string for the given region spacing, or "-None-" if null.
        /// </summary>
        /// <param name="region"></param>
        /// <returns></returns>
        private string SpacingString(BeamRegion region)
        {
            var spacing = Spacing(region);
            return spacing == null
                ? "-None-"
                : Unit.show(ETUnit.LENGTH_SMALL_UNIT, spacing.Value, ETUnitFormat.FIXED_UNIT, 2, ETShowUnit.SHOW_UNIT)
                ;
        }

        /// <summary>
        /// Returns a copy of this shear reinforcement except with the given stirrup definition.
        /// </summary>
        /// <param name="stirrup"></param>
        /// <returns></returns>
        public ShearReinforcement WithStirrup(Stirrup stirrup)
        {
            return new ShearReinforcement(stirrup, mSpacing);
        }

        /// <summary>
        /// Returns a copy of this shear reinforcement except with a different spacing definition for one region.
        /// </summary>
        /// <param name="region"></param>
        /// <param name="spacing"></param>
        /// <returns></returns>
        public ShearReinforcement WithSpacing(BeamRegion region, double? spacing)
        {
            // SetItem adds the region if it is absent, so this can also create a region entry.
            return new ShearReinforcement(Stirrup, mSpacing.SetItem(region, spacing));
        }

        /// <summary>
        /// Returns a copy of this shear reinforcement except with for either Metric or US steel options.
        /// </summary>
        /// <param name="toMetric"></param>
        /// <returns></returns>
        public ShearReinforcement ToggleUSorMetric(bool toMetric) => WithStirrup(toMetric ? Stirrup.ToMetric() : Stirrup.ToUS());
        #region Serialization
        public void Write(BinaryWriter stream)
        {
            stream.Write(20190424);
            stream.Write((Int16)Stirrup.Size);
            stream.Write(Stirrup.Legs);
            stream.Write(Stirrup.Fy);
            stream.Write(Stirrup.AreClosed);
            // The pair count comes first so the reader knows how many region entries follow. Pairs
            // are written in the dictionary's enumeration order.
            stream.Write(mSpacing.Count);
            foreach (var item in mSpacing)
            {
                stream.Write((Int16)item.Key);
                // A null spacing is stored as -1.0 because the format has no null; the reader
                // turns any negative value back into null.
                stream.Write(item.Value ?? -1.0);
            }
            stream.Write(20190424);
        }

        public ShearReinforcement(BinaryReader stream)
        {
            var version = ReadFile.CheckVersion(stream, "ShearReinforcement", 20190424);
            var stirrupSize = (RebarSize)stream.ReadInt16();
            // Records with a version below this marker carry no legs field, so those stirrups get
            // 2 legs and the stream stays aligned.
            var stirrupLegs = version >= 20190424 ? stream.ReadInt32() : 2;
            var stirrupFy = stream.ReadDouble();
            var stirrupClosed = stream.ReadBoolean();
            mStirrup = new Stirrup(stirrupSize, stirrupLegs, stirrupFy, stirrupClosed);
            var builder = ImmutableDictionary.CreateBuilder<BeamRegion, double?>();
            var count = stream.ReadInt32();
            for (int i = 0; i < count; ++i)
            {
                // Negative values become null again, while 0.0 stays 0.0. A duplicate region in
                // the stream makes Builder.Add throw.
                builder.Add((BeamRegion)stream.ReadInt16(), stream.ReadDouble().Map(d => d < 0.0 ? null : (double?)d));
            }
            // Only the regions found in the stream become keys. Spacing(region) uses the indexer,
            // which throws for a region that is missing here.
            mSpacing = builder.ToImmutable();
            ReadFile.DoubleCheckVersion(stream, version);
        }
        #endregion

        #region Equality
        /// <summary>
        /// Implementation of IEquatable.Equals(Object)
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(Object obj)
        {
            return (Equals(obj as ShearReinforcement));
        }

        /// <summary>
        /// Implementation of IEquatable.GetHashCode
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            // Equal objects always share a stirrup size, so hashing on size alone agrees with
            // Equals.
            return (Int32)Stirrup.Size;
        }

        /// <summary>
        /// Implementation of IEquatable&lt;ShearReinforcement&gt;.Equals(ShearReinforcement)
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public bool Equals(ShearReinforcement other)
        {
            return (object)other != null
                && Stirrup == other.Stirrup
                && mSpacing.SequenceEqual(other.mSpacing, CompareRegionSpacing.Instance);
        }

        public static bool operator ==(ShearReinforcement a, ShearReinforcement b)
        {
            // If both are null, or both are same instance, return true.
            if (ReferenceEquals(a, b))
            {
                return true;
            }

            // If one is null, but not both, return false.
            if (((object)a == null) || ((object)b == null))
            {
                return false;
            }

            // Return true if the fields match:
            return a.Equals(b);
        }

        public static bool operator !=(ShearReinforcement a, ShearReinforcement b)
        {
            return !(a == b);
        }

        /// <summary>
        /// Simple equality comparer for KeyValuePairs.
        /// </summary>
        private class CompareRegionSpacing : IEqualityComparer<KeyValuePair<BeamRegion, double?>>
        {
            // A flyweight instance of this object
            private static readonly CompareRegionSpacing mInstance;
            public static CompareRegionSpacing Instance
            {
                get
                {
                    return mInstance;
                }
            }
            public bool Equals(KeyValuePair<BeamRegion, double?> x, KeyValuePair<BeamRegion, double?> y)
            {
                // Only Key feeds the hash below, so values that DoubleUtility treats as equal
                // still land in the same bucket.
                return x.Key == y.Key && DoubleUtility.Equals(x.Value, y.Value);
            }

            public int GetHashCode(KeyValuePair<BeamRegion, double?> obj)
            {
                return (Int32)obj.Key;
            }

            static CompareRegionSpacing()
            {
                mInstance = new CompareRegionSpacing();
            }
        }
        #endregion

        static ShearReinforcement()
        {
            // Every region in BeamRegions is added with a null spacing, so Empty answers
            // Spacing(region) for each of them and means "no stirrups anywhere".
            Empty = new ShearReinforcement(Stirrup.Default, ConcreteEnums.BeamRegions.Aggregate(ImmutableDictionary<BeamRegion, double?>.Empty, (spacing, region) => spacing.Add(region, default(double?))));
        }
    }

    #region IColumnReinforcement Extensions
    /// <summary>
    /// Extensions to IColumnReinforcement
    /// </summary>
    public static class ColumnReinforcementExtensions
    {
        /// <summary>
        /// Returns the total required area of the longitudinal reinforcement.
        /// </summary>
        public static double LongitudinalAs(this IColumnReinforcement reinf)
        {
            // This is bar area times the total count, so it is zero when the count is zero.
            return Rebar.RebarArea(reinf.BarSize) * reinf.TotalBarCount;
        }

        /// <summary>
        /// Returns a string of the bar size, count, and fy.
        /// </summary>
        public static string LongitudinalBarDetails(this IColumnReinforcement reinf)
        {
            return $"{reinf.TotalBarCount}-{Rebar.RebarSizeName(reinf.BarSize)}, {Unit.ShowWithUnit(reinf.MainFy, ETUnit.STRESS_UNIT)}";
        }

        /// <summary>
        /// Returns a string of the confinement size/spacing and fy.
        /// </summary>
        public static string ConfinementBarDetails(this IColumnReinforcement reinf)
        {
            return Rebar.RebarSizeName(reinf.ConfinementSize) + "@" + Unit.show(ETUnit.LENGTH_SMALL_UNIT, reinf.ConfinementSpacing, ETUnitFormat.FIXED_UNIT, 2, ETShowUnit.SHOW_UNIT) + ", " + Unit.ShowWithUnit(reinf.ConfinementFy, ETUnit.STRESS_UNIT);
        }

        /// <summary>
        /// Returns a copy of this column reinforcment, converting if necessary to a rectangular pattern. Arguments are preserved.
        /// </summary>
        public static IColumnReinforcement ToRectangular(this IColumnReinforcement current)
        {
            // When the cast fails, Map receives null and the input comes back unchanged. Bar size,
            // Fy and confinement values are copied onto the rectangular template, while the bar
            // layout and count come from the template itself.
            return (current as Column.RoundPattern).Map(round =>
                round == null
                ? current
                : Column.RectangularPattern.FourNumberSixes
                    .WithBarSize(round.BarSize)
                    .WithMainFy(round.MainFy)
                    .WithConfinementSize(round.ConfinementSize)
                    .WithConfinementSpacing(round.ConfinementSpacing)
                    .WithConfinementFy(round.ConfinementFy)
            );
        }

        /// <summary>
        /// Returns a copy of this column reinforcment, converting if necessary to a round pattern. Arguments are preserved.
        /// </summary>
        public static IColumnReinforcement ToRound(this IColumnReinforcement current)
        {
            // This mirrors ToRectangular. Anything that is not a RectangularPattern is returned as
            // is, and the round template supplies the layout and count.
            return (current as Column.RectangularPattern).Map(rectangular =>
                rectangular == null
                ? current
                : Column.RoundPattern.SixNumberFours
                    .WithBarSize(rectangular.BarSize)
                    .WithMainFy(rectangular.MainFy)
                    .WithConfinementSize(rectangular.ConfinementSize)
                    .WithConfinementSpacing(rectangular.ConfinementSpacing)
                    .WithConfinementFy(rectangular.ConfinementFy)
            );
        }

        /// <summary>
        /// Returns a copy of this column reinforcment, converting if necessary to a round or rectangular pattern. Arguments are preserved.
        /// </summary>
        public static IColumnReinforcement ToggleRoundRectangle(this IColumnReinforcement current)
        {
            // Any reinforcement that is not rectangular goes to ToRectangular, which leaves types
            // other than RoundPattern unchanged.
            if (!IsRectanglePattern(current))
            {
                return ToRectangular(current);
            }
            else
            {
                return ToRound(current);
            }
        }

        /// <summary>
        /// Returns true if this column reinforcement is a rectangular pattern, false if circular.
        /// </summary>
        public static bool IsRectanglePattern(this IColumnReinforcement reinf)
        {
            return reinf is Column.RectangularPattern;
        }

        /// <summary>
        /// Returns true if this column reinforcement is a circular pattern, false if rectangular.
        /// </summary>
        public static bool IsRoundPattern(this IColumnReinforcement reinf)
        {
            // Any other implementation of IColumnReinforcement also reports true here, not only
            // RoundPattern.
            return !IsRectanglePattern(reinf);
        }

        /// <summary>
        /// Generates a standard stirrup for this reinforcement pattern.
        /// </summary>
        /// <param name="reinf"></param>
        /// <returns></returns>
        public static Stirrup TypicalStirrup(this IColumnReinforcement reinf)
        {
            // Always two legs and closed. The size and Fy come from the confinement bars.
            return new Stirrup(reinf.ConfinementSize, 2, reinf.ConfinementFy, true);
        }
    }
    #endregion
}
