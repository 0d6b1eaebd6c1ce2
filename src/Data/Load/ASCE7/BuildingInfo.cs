using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Units;
using IXRARIX.Core.Utility;
using IXRARIX.Core.Utility.Reflection;
using IXRARIX.Data.Load.Building_Codes.ASCE7;

namespace IXRARIX.Data.Load.ASCE7
{
/// <summary>
/// A value determined by calculations based on the building code specified by ASCE 7-16.
/// </summary>
public class CodeValue
{
    private readonly double mValue;
    private readonly ETUnit mUnit;
    private readonly string mReference;

    /// <summary>
    /// The value of the code value, in <see cref="Unit"/> units.
    /// </summary>
    public double Value => mValue;

    /// <summary>
    /// The unit of <see cref="Value"/>.
    /// </summary>
    public ETUnit Unit => mUnit;

    /// <summary>
    /// Reference to place in ASCE 7-16 where this result is obtained.
    /// </summary>
    public string Reference => mReference;

    /// <summary>
    /// The shown text is the value with its unit, followed by the code reference in parentheses.
    /// </summary>
    public string Display =>
        IXRARIX.Core.Units.Unit.show(Unit, Value, ETUnitFormat.NICE_UNIT, -1, ETShowUnit.SHOW_UNIT) + " (" + Reference + ")";

    /// <summary>
    /// Constructor for <see cref="CodeValue"/>.
    /// </summary>
    /// <param name="value">The value for <see cref="Value"/>.</param>
    /// <param name="unit">The unit for <see cref="Unit"/>.</param>
    /// <param name="reference">The reference for <see cref="Reference"/>.</param>
    public CodeValue(double value, ETUnit unit, string reference)
    {
        // Infinity is allowed past this check; only NaN is rejected.
        Debugging.AssertCondition(!double.IsNaN(value), "value sent to CodeValue must be a number");
        Debugging.AssertString(reference, "reference sent to CodeValue");
        mValue = value;
        mUnit = unit;
        mReference = reference;
    }

    /// <summary>
    /// A null CodeValue converts to 0 rather than throwing.
    /// </summary>
    public static implicit operator double(CodeValue cv) => cv?.Value ?? 0;
}

[DisplayName("Seismic Base Shear")]
public class BaseShear : UIObject
{
    private readonly double mCs, mW, mV;

    public BaseShear(double cs, double w, double v)
    {
        mCs = cs;
        mW = w;
        mV = v;
    }

    [DisplayName("Seismic Response Coefficient, Cs")]
    [Units(ETUnit.UNITLESS_UNIT)]
    [Description("The design seismic response coefficient.")]
    public double Cs => mCs;

    [Description("The effective seismic weight of the structure.")]
    [DisplayName("Effective Seismic Weight, W")]
    [Units(ETUnit.FORCE_UNIT)]
    public double W => mW;

    [Units(ETUnit.FORCE_UNIT)]
    [Description("The total design seismic shear force at the base of the structure.")]
    [DisplayName("Seismic Base Shear, V")]
    public double V => mV;

    public override String Category(string propertyName) => "Base Shear";
}

#region BuildingInfo

[DisplayName("Building Information")]
public class BuildingInfo : IASCE7Data
{
    #region Static members
    /// <summary>
    /// This shared default is one story with height 120 and weight 100, matching the Builder's own
    /// starting values.
    /// </summary>
    private static readonly BuildingInfo sDefault = new BuildingInfo(1, new List<double>() { 120 }, new List<double>() { 100 });

    public static BuildingInfo Default => sDefault;
    #endregion

    #region Private data
    /// <summary>
    /// The number of stories of the building.
    /// </summary>
    private readonly int mN;

    /// <summary>
    /// The heights of each story in the building, assuming ground floor is at z=0.
    /// </summary>
    private readonly IReadOnlyList<double> mStoryHeights;

    /// <summary>
    /// The heights of each level relative to an unchanging global origin, assuming the ground-floor is at z=0.
    /// </summary>
    private readonly IReadOnlyList<double> mLevelHeights;

    /// <summary>
    /// The weights of each story in the building.
    /// </summary>
    private readonly IReadOnlyList<double> mStoryWeights;
    #endregion

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="n">The number of stories.</param>
    /// <param name="storyHeights">The story heights.</param>
    /// <param name="storyWeights">The story weights.</param>
    public BuildingInfo(int n, IList<double> storyHeights, IList<double> storyWeights)
    {
        Debugging.AssertCondition(n >= 1, "Must have at least one story defined.");
        Debugging.AssertCondition(storyHeights.Count == n, "Number of story heights must match number of stories.");
        Debugging.AssertCondition(storyWeights.Count == n, "Number of story heights must match number of stories.");
        mN = n;
        // The inputs are copied to arrays, so later changes to the caller's lists (such as a
        // Builder's) do not reach this instance.
        mStoryHeights = storyHeights.ToArray();
        mStoryWeights = storyWeights.ToArray();
        // Each level height is the running sum of story heights, so the last level equals
        // BuildingHeight; e.g. stories {120, 100, 110} give levels {120, 220, 330}. Each prefix is
        // summed again, so the cost grows with the square of the story count.
        mLevelHeights = Enumerable.Range(1, StoryHeights.Count).Select(i => StoryHeights.Take(i).Sum()).ToArray();
    }

    /// <summary>
    /// Get a <see cref="Builder"/> that can be used to create an instance of this class.
    /// </summary>
    /// <returns>A <see cref="Builder"/> for an instance of this class.</returns>
    public Builder ToBuilder() => new Builder(this);

    /// <summary>
    /// The interface asks for a UIObject, so this hands back the typed Builder as that.
    /// </summary>
    UIObject IASCE7Data.ToBuilder() => ToBuilder();

    /// <summary>
    /// The total number of stories in the structure.
    /// </summary>
    public int N => mN;

    /// <summary>
    /// The height of each story in the structure.
    /// </summary>
    public IReadOnlyList<double> StoryHeights => mStoryHeights;

    /// <summary>
    /// The heights of each level in the structure, from the origin to the story-roof.
    /// </summary>
    public IReadOnlyList<double> LevelHeights => mLevelHeights;

    /// <summary>
    /// The weight of each story in the structure.
    /// </summary>
    public IReadOnlyList<double> StoryWeights => mStoryWeights;

    /// <summary>
    /// The total height of the structure, from the origin to the roof-top.
    /// </summary>
    public double BuildingHeight => StoryHeights.Sum();

    /// <summary>
    /// The sum of the story weights.
    /// </summary>
    public double BuildingWeight => StoryWeights.Sum();

    #region IASCE7Data Members

    public string IsValid()
    {
        // Checks run in order and the first failure message is returned; null means every check
        // passed.
        return CheckPositive("N", N) ??
               CheckSameCount() ??
               CheckPositive("StoryHeights", StoryHeights) ??
               CheckPositive("StoryWeights", StoryWeights);
    }

    private string CheckPositive(string name, double d)
    {
        if (d > 0)
            return null;
        return name + " must be positive.";
    }

    private string CheckPositive(string name, IEnumerable<double> collection)
    {
        // Returns the message for the first element that is not positive, or null if all are
        // positive, including when the collection is empty.
        return collection.Select(i => CheckPositive(name, i)).FirstOrDefault(s => s != null);
    }

    private string CheckSameCount()
    {
        // An empty list is rejected here even when both lists are empty, since a building needs at
        // least one story.
        if (StoryHeights.Count < 1 || StoryHeights.Count != StoryWeights.Count ||
            StoryHeights.Count != LevelHeights.Count)
            return "Story heights and weights must have the same number of items.";

        return null;
    }

    #endregion

    #region Equality members

    public override bool Equals(object obj) => Equals(obj as BuildingInfo);

    /// <summary>
    /// Only N feeds the hash, which is consistent with Equals because equal instances always share
    /// N. Buildings with the same story count collide.
    /// </summary>
    public override int GetHashCode() => N;

    public bool Equals(BuildingInfo other)
    {
        // The sequences are compared with DoubleUtility.EqualityComparer rather than exact double
        // equality. LevelHeights are derived from StoryHeights, but they are compared too.
        return (object)other != null && N == other.N &&
               StoryHeights.SequenceEqual(other.StoryHeights, DoubleUtility.EqualityComparer) &&
               LevelHeights.SequenceEqual(other.LevelHeights, DoubleUtility.EqualityComparer) &&
               StoryWeights.SequenceEqual(other.StoryWeights, DoubleUtility.EqualityComparer);
    }

    public static bool operator ==(BuildingInfo a, BuildingInfo b)
    {
        if (ReferenceEquals(a, b))
            return true;
        // The casts to object keep these null checks from calling this operator again recursively.
        if ((object)a == null || (object)b == null)
            return false;

        return a.Equals(b);
    }

    public static bool operator !=(BuildingInfo a, BuildingInfo b) => !(a == b);

    #endregion

    #region Builder

    [DisplayName("Building Information")]
    public class Builder : UIObject, IReadWrite
    {
        #region Private data

        /// <summary>
        /// The number of stories in the building.
        /// </summary>
        private int mNumberOfStores = 1;

        /// <summary>
        /// The height of each story in the building.
        /// </summary>
        private List<double> mStoryHeights = new List<double>() { 120 };

        /// <summary>
        /// The weight of each story in the building.
        /// </summary>
        private List<double> mStoryWeights = new List<double>() { 100 };

        #endregion

        /// <summary>
        /// The lists are copied, so edits made in the Builder never change the source BuildingInfo.
        /// </summary>
        public Builder() : this(BuildingInfo.Default) { }
        public Builder(BuildingInfo data)
        {
            mNumberOfStores = data.N;
            mStoryHeights = data.StoryHeights.ToList();
            mStoryWeights = data.StoryWeights.ToList();
        }

        public BuildingInfo ToImmutable() => new BuildingInfo(mNumberOfStores, mStoryHeights, mStoryWeights);

        /// <summary>
        /// Limits the editable story count to the range 1 through 12.
        /// </summary>
        [IntValueRange(12, 1)]
        [Category("Building Information")]
        [Description("The total number of stories in the structure.")]
        [DisplayName("Number of stories")]
        public int N
        {
            get => mNumberOfStores;
            set
            {
                if (mNumberOfStores != value)
                {
                    if (value < mNumberOfStores)
                    {
                        // Shrinking drops the top stories from both lists, so the heights and
                        // weights kept for the lower stories stay as they were.
                        mStoryHeights.RemoveRange(value, mNumberOfStores - value);
                        mStoryWeights.RemoveRange(value, mNumberOfStores - value);
                    }
                    else
                    {
                        // Growing appends new stories with the same 120 height and 100 weight the
                        // Builder starts with, so both lists stay the same length as N.
                        mStoryHeights.AddRange(Enumerable.Repeat(120.0, value - mNumberOfStores));
                        mStoryWeights.AddRange(Enumerable.Repeat(100.0, value - mNumberOfStores));
                    }

                    mNumberOfStores = value;
                    // The per-story entries are keyed by story number, so the shown categories
                    // must be rebuilt whenever the count changes.
                    InvalidateCategories();
                }
            }
        }

        [Category("Building Information")]
        [Description("The total height of the structure.")]
        [Units(ETUnit.LENGTH_LARGE_UNIT)]
        [DisplayName("Building Height")]
        public double BuildingHeight => mStoryHeights.Sum();

        [DisplayName("Seismic Weight")]
        [Units(ETUnit.FORCE_UNIT)]
        [Description("The total effective seismic weight of the structure.")]
        [Category("Building Information")]
        public double SeismicWeight => mStoryWeights.Sum();

        [Category("Building Heights")]
        [Description("The height of each level within the structure.")]
        [Units(ETUnit.LENGTH_LARGE_UNIT, ETUnitRange.POSITIVE_VALUE)]
        public Dictionary<string, double> StoryHeights => mStoryHeights
            .Select((x, i) => ($"Story {i + 1}: Height", x)).ToDictionary(p => p.Item1, p => p.Item2);

        [Category("Building Weights")]
        [Units(ETUnit.FORCE_UNIT, ETUnitRange.POSITIVE_VALUE)]
        [Description("The portion of the total effective seismic weight at each level.")]
        public Dictionary<string, double> StoryWeights => mStoryWeights
            .Select((x, i) => ($"Story {i + 1}: Weight", x)).ToDictionary(p => p.Item1, p => p.Item2);

        public override void SetDynamicValue(string propertyName, string key, object value)
        {
            // Only the matching list is changed here; the base call below still runs for every
            // property.
            if (propertyName == nameof(StoryHeights))
                Set(mStoryHeights, key, value);
            if (propertyName == nameof(StoryWeights))
                Set(mStoryWeights, key, value);

            base.SetDynamicValue(propertyName, key, value);
        }

        internal static void Set<T>(List<T> collection, string key, object value)
        {
            // Keys have the form "Story 3: Height"; splitting on spaces and colons puts the
            // one-based story number at position 1, which maps to list index 2. A key whose number
            // does not parse is ignored.
            if (int.TryParse(key.Split(new[] { ' ', ':' })[1], out var index))
                collection[index - 1] = (T)value;
        }

        #region IReadWrite Members

        public void Write(BinaryWriter stream)
        {
            // The same marker is written before and after the data so Read can confirm that
            // exactly this layout was consumed.
            stream.Write(20201022);
            stream.Write(mNumberOfStores);
            ReadFile.WriteSeq(stream, mStoryHeights);
            ReadFile.WriteSeq(stream, mStoryWeights);
            stream.Write(20201022);
        }

        public void Read(BinaryReader stream)
        {
            // The order of fields must match Write exactly: marker, story count, heights, weights,
            // marker.
            int check = ReadFile.CheckVersion(stream, "Builder", 20201022);
            // The count is read separately from the lists, so nothing here forces it to match the
            // lengths of the loaded lists.
            mNumberOfStores = stream.ReadInt32();
            ReadFile.ReadSeq(stream, mStoryHeights);
            ReadFile.ReadSeq(stream, mStoryWeights);
            ReadFile.DoubleCheckVersion(stream, check);
        }

        #endregion
    }

    #endregion
}

#endregion
}
