/*
 * Holds the building plan dimensions, the mean roof height and per-level story data for wind load
 * calculations, as an immutable BuildingParameters with an editable nested Builder. The Builder
 * keeps only raw story heights and eR values. ToImmutable derives each level's elevation and
 * tributary band through BuildStories and adds an optional base level, while ToBuilder goes back
 * the other way through Copy. IsValid reports the first problem it finds as text, or null when
 * every check passes. Builder.Write and Read persist the editable fields in a fixed order between
 * two marker values, and GetBuildingStoryTable lays the stories out as a report table.
 */
namespace IXRARIX.Data.Load.ASCE7.Wind
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.IO;
    using System.Data;
    using System.Linq;

    using IXRARIX.Core.Interfaces;
    using Core.Properties;
    using Core.Utility;
    using Core.Utility.Reflection;
    using Core.Units;
    using Data.Report;

    using Building_Codes.ASCE7;

    public class BuildingParameters : IASCE7Data
    {
        /// <summary>
        /// Default building is 2400 by 1200 in plan with a single 120-high story whose eR values
        /// are zero (new double[1] holds one zero) and no base level, so IncludeForceAtGround is
        /// false.
        /// </summary>
        private static readonly BuildingParameters sDefault = new BuildingParameters(2400.0, 1200.0, 120.0,
                                     Builder.BuildStories(new double[] { 120.0 }, new double[1], new double[1]),
                                     baseLevel: null);

        public static BuildingParameters Default { get { return sDefault; } }

        /// <summary>
        /// Nothing is validated here; callers check the result with IsValid.
        /// </summary>
        public BuildingParameters(double nsDimension, double ewDimension, double meanRoofHt,
            IEnumerable<SingleStory> stories, SingleStory baseLevel)
        {
            PlanNorthSouthDim = nsDimension;
            PlanEastWestDim = ewDimension;
            MeanRoofHeight = meanRoofHt;
            Stories = stories.Execute();
            BaseLevel = baseLevel;
        }

        public Builder ToBuilder() { return new Builder(this); }
        UIObject IASCE7Data.ToBuilder() { return ToBuilder(); }

        public double PlanNorthSouthDim { get; private set; }
        public double PlanEastWestDim { get; private set; }
        public IReadOnlyList<SingleStory> Stories { get; private set; }
        public SingleStory BaseLevel { get; private set; }
        /// <summary>
        /// There is no separate flag; a ground force is included exactly when a base level was
        /// supplied.
        /// </summary>
        public bool IncludeForceAtGround { get { return BaseLevel != null; } }
        public double MeanRoofHeight { get; private set; }

        /// <summary>
        /// Returns the plan dimension across the wind: for a North or South windward face that is
        /// the East/West dimension, and for East or West it is the North/South one.
        /// </summary>
        public double B(CardinalDirection windwardPressure)
        {
            switch (windwardPressure)
            {
                case CardinalDirection.South:
                case CardinalDirection.North:
                    return PlanEastWestDim;

                case CardinalDirection.East:
                case CardinalDirection.West:
                    return PlanNorthSouthDim;

                default:
                    throw new ArgumentOutOfRangeException("windwardPressure", windwardPressure, Resources.AddedANewEnumValue);
            }
        }

        /// <summary>
        /// Counterpart of B that returns the plan dimension along the wind, so B and L always give
        /// the two different plan dimensions for a given direction.
        /// </summary>
        public double L(CardinalDirection windwardPressure)
        {
            switch (windwardPressure)
            {
                case CardinalDirection.South:
                case CardinalDirection.North:
                    return PlanNorthSouthDim;

                case CardinalDirection.East:
                case CardinalDirection.West:
                    return PlanEastWestDim;

                default:
                    throw new ArgumentOutOfRangeException("windwardPressure", windwardPressure, Resources.AddedANewEnumValue);
            }
        }

        /// <summary>
        /// Runs the checks in a fixed order and returns the first error message, or null when all
        /// pass: plan dimensions, roof height against story heights, story count, each story, then
        /// the base level.
        /// </summary>
        public string IsValid()
        {
            string error = CheckPositive("N/S Dimension", PlanNorthSouthDim);
            if (error != null) { return error; }

            error = CheckPositive("E/W Dimension", PlanEastWestDim);
            if (error != null) { return error; }

            // CheckRoof runs before CheckStoryCount, but an empty story list sums to zero and
            // passes here, so it is still reported by the count check.
            error = CheckRoof();
            if (error != null) { return error; }

            error = CheckStoryCount();
            if (error != null) { return error; }

            // Stories are checked in list order and only the first failing story's message is
            // returned.
            error = Stories.Select((i) => i.IsValid()).Where((e) => e != null).FirstOrDefault();
            if (error != null) { return error; }

            // With no base level the null-conditional yields null, which means valid.
            return BaseLevel?.IsValid();
        }

        private string CheckStoryCount()
        {
            if (Stories.Count < 1) { return "Must have at least one story."; }
            return null;
        }

        private string CheckRoof()
        {
            // The summed story heights equal the top level's elevation. For example, stories 10,
            // 12 and 14 sum to 36, so a mean roof height of 30 fails.
            double totalHeight = Stories.Sum((i) => i.StoryHeight);
            if (totalHeight > MeanRoofHeight)
            {
                return "Mean roof height must be greater or equal to the highest level";
            }
            return null;
        }

        private static string CheckPositive(string name, double d)
        {
            // Written as !(d > 0) so NaN is rejected along with zero and negatives.
            if (!(d > 0))
            {
                return name + " must be positive.";
            }
            else
            {
                return null;
            }
        }

        #region Equality

        public override bool Equals(object obj)
        {
            return Equals(obj as BuildingParameters);
        }

        public override int GetHashCode()
        {
            // Equal objects have equal story sequences and therefore equal counts, so this hash
            // agrees with Equals.
            return Stories.Count;
        }

        public bool Equals(BuildingParameters other)
        {
            // SequenceEqual and the == on BaseLevel both use SingleStory's value equality, and the
            // == also treats two null base levels as equal.
            return other != null && DoubleUtility.Equals(PlanNorthSouthDim, other.PlanNorthSouthDim) &&
                                    DoubleUtility.Equals(PlanEastWestDim, other.PlanEastWestDim) &&
                                                         Stories.SequenceEqual(other.Stories) &&
                                                         BaseLevel == other.BaseLevel &&
                                    DoubleUtility.Equals(MeanRoofHeight, other.MeanRoofHeight);
        }

        public static bool operator ==(BuildingParameters a, BuildingParameters b)
        {
            if (ReferenceEquals(a, b)) { return true; }
            if (a is null || b is null) { return false; }
            return a.Equals(b);
        }

        public static bool operator !=(BuildingParameters a, BuildingParameters b)
        {
            return !(a == b);
        }

        #endregion

        public DataTable GetBuildingStoryTable()
        {
            return Utilities.GetDataTable("Story Information", TableColumns, Stories.Select(SingleRow));
        }

        /// <summary>
        /// A new column array is built on every access; the index comments give the order that
        /// SingleRow must follow.
        /// </summary>
        private static IReadOnlyList<ITableColumn> TableColumns { get
        {
            return new[]
            {
                new TableColumn("Name"), // 0
                new TableColumn("Story Height", ETUnit.LENGTH_LARGE_UNIT), // 1
                new TableColumn("Level Height", ETUnit.LENGTH_LARGE_UNIT), // 2
                new TableColumn("Trib Start", ETUnit.LENGTH_LARGE_UNIT), // 3
                new TableColumn("Trib End", ETUnit.LENGTH_LARGE_UNIT), // 4
                new TableColumn("eR N/S Dir", ETUnit.LENGTH_LARGE_UNIT), // 5
                new TableColumn("eR E/W Dir", ETUnit.LENGTH_LARGE_UNIT), // 6
            };
        } }

        private static TableCell[] SingleRow(SingleStory s)
        {
            // i++ steps through columns 0 to 6, so the cells must stay in the same order as the
            // TableColumns entries.
            int i = 0;
            return new[]
            {
                new TableCell(TableColumns[i++], s.Name, ""),
                new TableCell(TableColumns[i++], s.StoryHeight, ""),
                new TableCell(TableColumns[i++], s.LevelHeight, ""),
                new TableCell(TableColumns[i++], s.TributaryStart, ""),
                new TableCell(TableColumns[i++], s.TributaryEnd, ""),
                new TableCell(TableColumns[i++], s.EsubRNorthSouth, ""),
                new TableCell(TableColumns[i++], s.EsubREastWest, ""),
            };
        }

        [DisplayName("Building Information")]
        public class Builder : UIObject, IReadWrite
        {
            /// <summary>
            /// A new Builder starts from the Default building's values.
            /// </summary>
            public Builder() : this(BuildingParameters.Default) { }
            public Builder(BuildingParameters data) { Copy(data); }

            /// <summary>
            /// Only raw inputs are copied. Elevations, tributary bounds and the base level's values
            /// are recomputed by ToImmutable, and the base level's own eR values are not kept.
            /// </summary>
            public void Copy(BuildingParameters data)
            {
                mStoryHeights = data.Stories.Select((i) => i.StoryHeight).ToList();
                mEsubRNS = data.Stories.Select((i) => i.EsubRNorthSouth).ToList();
                mEsubREW = data.Stories.Select((i) => i.EsubREastWest).ToList();
                PlanNSDim = data.PlanNorthSouthDim;
                PlanEWDim = data.PlanEastWestDim;
                MeanRoofHt = data.MeanRoofHeight;
                IncludeForceAtGround = data.IncludeForceAtGround;
            }

            /// <summary>
            /// The base level is built only when at least one story exists, so index 0 is read only
            /// when it is present. Its eR values come from Level 1, as the eR description states.
            /// </summary>
            public BuildingParameters ToImmutable()
            {
                return new BuildingParameters(PlanNSDim, PlanEWDim, MeanRoofHt,
                    BuildStories(mStoryHeights, mEsubRNS, mEsubREW),
                    mStoryHeights.Count > 0 ? BaseLevel(IncludeForceAtGround, mStoryHeights[0], mEsubRNS[0], mEsubREW[0]) : null);
            }

            /// <summary>
            /// Level i's tributary band runs from the midpoint of its own story to the midpoint of
            /// the story above it, or to the level itself for the top story. Heights 10, 12 and 14
            /// give level elevations 10, 22 and 36 and bands 5–16, 16–29 and 29–36.
            /// </summary>
            public static IEnumerable<SingleStory> BuildStories(IReadOnlyList<double> storyHeights, IReadOnlyList<double> erNS, IReadOnlyList<double> erEW)
            {
                Debugging.AssertCondition(storyHeights.Count == erNS.Count, "Number of story height values must match number of EsubR values in the North/South direction.");
                Debugging.AssertCondition(storyHeights.Count == erEW.Count, "Number of story height values must match number of EsubR values in the East/West direction.");

                return storyHeights.Select((h, i) =>
                {
                    // Summing the heights below level i makes each story O(n), so the whole build
                    // is O(n²).
                    double heightSumTrunk = storyHeights.Take(i).Sum();
                    double startHt = heightSumTrunk + 0.5 * storyHeights[i];
                    // This is half of this story plus half of the next. Adding it to startHt
                    // reaches the midpoint of the story above; for the top story it reaches the
                    // level itself.
                    double endHt = i + 1 == storyHeights.Count ? 0.5 * storyHeights[i] : 0.5 * (storyHeights[i] + storyHeights[i + 1]);
                    double heightAt = startHt + endHt;
                    return new SingleStory("Level " + (i + 1), i + 1, h,
                        storyHeights.Take(i + 1).Sum(), startHt, heightAt, erNS[i], erEW[i]);
                });
            }

            /// <summary>
            /// The base level sits at elevation zero with a band from 0 to half of Level 1's
            /// height, which meets Level 1's band start. Its story height is also set to that half
            /// so SingleStory.IsValid sees a positive value. For example, a Level 1 height of 10
            /// gives a 0–5 band.
            /// </summary>
            public static SingleStory BaseLevel(bool includeForceAtGround, double level1Height, double erNS, double erEW)
            {
                if (!includeForceAtGround) { return null; }

                return new SingleStory("Base Level", 0, 0.5 * level1Height, 0, 0, 0.5 * level1Height, erNS, erEW);
            }

            [DisplayName("Plan North-South Dimension"), Units(ETUnit.LENGTH_LARGE_UNIT, ETUnitRange.POSITIVE_VALUE)]
            [Category("Building Dimensions"), Description("The building plan dimension in the North/South direction.")]
            public double PlanNSDim { get { return mPlanNSDim; } set { mPlanNSDim = value; } }

            [DisplayName("Plan East-West Dimension"), Units(ETUnit.LENGTH_LARGE_UNIT, ETUnitRange.POSITIVE_VALUE)]
            [Category("Building Dimensions"), Description("The building plan dimension in the East/West direction.")]
            public double PlanEWDim { get { return mPlanEWDim; } set { mPlanEWDim = value; } }

            [DisplayName("Mean Roof Height"), Description("The value used for the mean roof height in the wind calculations."), Units(ETUnit.LENGTH_LARGE_UNIT, ETUnitRange.POSITIVE_VALUE)]
            [Category("Building Dimensions")]
            public double MeanRoofHt { get { return mMeanRoofHt; } set { mMeanRoofHt = value; } }

            /// <summary>
            /// Returns a fixed label only; it holds no data and is neither written nor read.
            /// </summary>
            [DisplayName("Definitions"), Category("Building Dimensions"), DialogControl]
            public string Definitions { get { return "View Building Definitions"; } }

            [DisplayName("Define Story Levels"), Category("Story Information"), DialogControl]
            [Description("Add, Edit, or Remove building stories from the calculation.")]
            public string EditStoryInformation { get { return "Edit"; } }

            [DisplayName("Include force at ground?"), Category("Story Information"),
                Description("Should the forces tributary to the ground be included when determining the Wind Base Shear?"), BooleanText("Yes", "No")]
            public bool IncludeForceAtGround { get { return mIncludeForceAtGround; } set { mIncludeForceAtGround = value; } }


            /// <summary>
            /// The field order here must match Read exactly. The same marker is written before and
            /// after the fields.
            /// </summary>
            public void Write(BinaryWriter stream)
            {
                stream.Write(kStartCheck);

                stream.Write(PlanNSDim);
                stream.Write(PlanEWDim);
                stream.Write(MeanRoofHt);
                stream.Write(IncludeForceAtGround);
                ReadFile.WriteSeq(stream, mStoryHeights);
                ReadFile.WriteSeq(stream, mEsubRNS);
                ReadFile.WriteSeq(stream, mEsubREW);

                stream.Write(kStartCheck);
            }

            /// <summary>
            /// Reads fields in the order Write wrote them, between the two marker checks, and fills
            /// the lists that Copy created in the constructor.
            /// </summary>
            public void Read(BinaryReader stream)
            {
                int version = ReadFile.CheckVersion(stream, "Builder", kStartCheck);
                PlanNSDim = stream.ReadDouble();
                PlanEWDim = stream.ReadDouble();
                MeanRoofHt = stream.ReadDouble();
                IncludeForceAtGround = stream.ReadBoolean();
                ReadFile.ReadSeq(stream, mStoryHeights);
                ReadFile.ReadSeq(stream, mEsubRNS);
                ReadFile.ReadSeq(stream, mEsubREW);
                ReadFile.DoubleCheckVersion(stream, version);
            }

            /// <summary>
            /// Marker value that Write places at both ends of the Builder's data; Read checks it
            /// through ReadFile.
            /// </summary>
            private const int kStartCheck = 20210216;

            /// <summary>
            /// These three lists run in parallel, one entry per story from bottom to top.
            /// BuildStories asserts that their lengths match.
            /// </summary>
            private List<double> mStoryHeights;
            private List<double> mEsubRNS;
            private List<double> mEsubREW;

            private double mPlanNSDim;
            private double mPlanEWDim;
            private double mMeanRoofHt;
            private bool mIncludeForceAtGround;
        }

        public class SingleStory : UIObject
        {
            public SingleStory(string name, int level, double storyHeight, double levelHeight, double tribStart, double tribEnd, double erNS, double erEW)
            {
                Name = name;
                Level = level;
                StoryHeight = storyHeight;
                LevelHeight = levelHeight;
                TributaryStart = tribStart;
                TributaryEnd = tribEnd;
                EsubRNorthSouth = erNS;
                EsubREastWest = erEW;
            }

            /// <summary>
            /// Returns the first failing rule's message, or null. An equal start and end height is
            /// accepted.
            /// </summary>
            public string IsValid()
            {
                if (StoryHeight <= 0) { return "Story height must be positive."; }
                if (LevelHeight < 0) { return "Level height cannot be negative."; }
                if (TributaryStart < 0) { return "Tributary start height cannot be negative."; }
                if (TributaryEnd < 0) { return "Tributary end height cannot be negative."; }
                if (TributaryEnd < TributaryStart) { return "Tributary end height must be greater than tributary start height."; }
                if (EsubRNorthSouth < 0) { return "eR in the North/South direction cannot be negative."; }
                if (EsubREastWest < 0) { return "eR in the East/West direction cannot be negative."; }
                return null;
            }

            [DisplayName("Name"), Description("The level within the building.")]
            public string Name { get; }
            [Browsable(false)]
            public int Level { get; }
            [DisplayName("Story Height"), Description("The height of the story."), Units(ETUnit.LENGTH_LARGE_UNIT)]
            public double StoryHeight { get; }
            [DisplayName("Level Height"), Description("The height from the ground to the story level."), Units(ETUnit.LENGTH_LARGE_UNIT)]
            public double LevelHeight { get; }
            [DisplayName("Trib Start"), Description("The height from the ground to the start of the area tributary to the level."), Units(ETUnit.LENGTH_LARGE_UNIT)]
            public double TributaryStart { get; }
            [DisplayName("Trib End"), Description("The height from the ground to the end of the area tributary to the level."), Units(ETUnit.LENGTH_LARGE_UNIT)]
            public double TributaryEnd { get; }

            /// <summary>
            /// A single text shared by the Description of both eR properties.
            /// </summary>
            public const string EsubRDESCRIPTION = "The distance between the elastic shear center and the center of mass of the level, measured in the given direction.\r\n\r\n"
                                                   + "Note: The eccentricty only applies when the Building Flexibility in the direction being considered is classified as 'Flexible'.\r\n"
                                                   + "The value may be left as zero for 'Rigid' buildings.\r\n\r\n"
                                                   + "When forces at the ground level are included, the Base Level is assumed to have eR equal to the Level 1 value";

            [DisplayName("eR N/S Dir."), Description(EsubRDESCRIPTION), Units(ETUnit.LENGTH_LARGE_UNIT)]
            public double EsubRNorthSouth { get; }
            [DisplayName("eR E/W Dir."), Description(EsubRDESCRIPTION), Units(ETUnit.LENGTH_LARGE_UNIT)]
            public double EsubREastWest { get; }

            #region Equality

            public override bool Equals(object obj)
            {
                return Equals(obj as SingleStory);
            }

            public override int GetHashCode()
            {
                // Equal stories have the same Level, so hashing on it agrees with Equals.
                return Level;
            }

            public bool Equals(SingleStory other)
            {
                return other != null && Name == other.Name && Level == other.Level && DoubleUtility.Equals(StoryHeight, other.StoryHeight) &&
                    DoubleUtility.Equals(LevelHeight, other.LevelHeight) && DoubleUtility.Equals(TributaryStart, other.TributaryStart) &&
                    DoubleUtility.Equals(TributaryEnd, other.TributaryEnd) && DoubleUtility.Equals(EsubRNorthSouth, other.EsubRNorthSouth) &&
                    DoubleUtility.Equals(EsubREastWest, other.EsubREastWest);
            }

            public static bool operator ==(SingleStory a, SingleStory b)
            {
                if (ReferenceEquals(a, b)) { return true; }
                if (a is null || b is null) { return false; }
                return a.Equals(b);
            }

            public static bool operator !=(SingleStory a, SingleStory b)
            {
                return !(a == b);
            }

            #endregion
        }
    }
}
