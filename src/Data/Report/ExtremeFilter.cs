/*
 * Describes how report tables pick out extreme rows. ExtremeFilter is the immutable form with
 * value equality, and ExtremeFilterBuilder is the mutable form edited through the UIObject
 * property overrides. ToBuilder and ToImmutable copy all five settings between the two forms. The
 * builder also saves and loads the settings as binary or XML. Consider, IsHigh and IsLow pass only
 * IncludedRows and ConsiderZeroExtreme on to ExtremePair.
 */
using IXRARIX.Core.Utility.Reflection;
using IXRARIX.Core.Interfaces;

using XmlElem = System.Xml.Linq.XElement;
using IXRARIX.Core.Utility;
using System.Collections.Generic;
using System;
using System.ComponentModel;
using System.IO;

namespace IXRARIX.Data.Report
{
  public sealed class ExtremeFilter
  {
    readonly bool mExtremesOnly;
    readonly Included mIncluded;
    readonly Scope mScope;
    readonly bool mConsiderZeros;
    readonly bool mShowAllExtremes;

    public bool ExtremesOnly => mExtremesOnly;
    public Included IncludedRows => mIncluded;
    public Scope ScopeType => mScope;
    public bool ConsiderZeroExtreme => mConsiderZeros;
    public bool ShowAllExtremes => mShowAllExtremes;

    /// <summary>
    /// Shared presets. MaxMin keeps only the max and min rows and ignores zeros. ShowAll shows
    /// every row and counts zeros. Unity keeps only the max row and counts zeros.
    /// </summary>
    static readonly ExtremeFilter mMaxMin;
    static readonly ExtremeFilter mShowAll;
    static readonly ExtremeFilter mUnity;

    public static ExtremeFilter MaxMinDefault => mMaxMin;
    public static ExtremeFilter ShowAllDefault => mShowAll;
    public static ExtremeFilter UnityDefault => mUnity;

    static ExtremeFilter()
    {
      mMaxMin = new ExtremeFilter(true, Included.MaxAndMin, Scope.TableWide, false, true);
      mShowAll = new ExtremeFilter(false, Included.MaxAndMin, Scope.TableWide, true, true);
      mUnity = new ExtremeFilter(true, Included.Max, Scope.TableWide, true, true);
    }

    /// <summary>
    /// Only the static constructor calls this one.
    /// </summary>
    ExtremeFilter(bool extremesOnly, Included included, Scope scope, bool considerZeros, bool showAllExtremes)
    {
      mExtremesOnly = extremesOnly;
      mIncluded = included;
      mScope = scope;
      mConsiderZeros = considerZeros;
      mShowAllExtremes = showAllExtremes;
    }

    /// <summary>
    /// Copies the builder's values, so later edits to the builder do not change this filter.
    /// </summary>
    public ExtremeFilter(ExtremeFilterBuilder builder)
    {
      mExtremesOnly = builder.ExtremesOnly;
      mIncluded = builder.IncludedRows;
      mScope = builder.ScopeType;
      mConsiderZeros = builder.ConsiderZeroExtreme;
      mShowAllExtremes = builder.ShowAllExtremes;
    }

    public ExtremeFilterBuilder ToBuilder() =>
      new ExtremeFilterBuilder(this);

    public ExtremePair Consider(ExtremePair current, double newValue) =>
      ExtremePair.Consider(current, newValue, IncludedRows, ConsiderZeroExtreme);
    public bool IsHigh(ExtremePair pair, double value) =>
      ExtremePair.IsHigh(pair, value, IncludedRows, ConsiderZeroExtreme);
    public bool IsLow(ExtremePair pair, double value) =>
      ExtremePair.IsLow(pair, value, IncludedRows, ConsiderZeroExtreme);

    public bool Equals(ExtremeFilter other) =>
      other != null &&
      ExtremesOnly == other.ExtremesOnly &&
      IncludedRows == other.IncludedRows &&
      ScopeType == other.ScopeType &&
      ConsiderZeroExtreme == other.ConsiderZeroExtreme &&
      ShowAllExtremes == other.ShowAllExtremes;

    public override bool Equals(object obj) =>
      Equals(obj as ExtremeFilter);

    /// <summary>
    /// Hashes only IncludedRows. This agrees with Equals, but filters that differ only in their
    /// other settings get the same hash.
    /// </summary>
    public override int GetHashCode() => (int)IncludedRows;

    /// <summary>
    /// Two references to the same object, or two nulls, are equal. The object casts keep the null
    /// checks from calling this operator again.
    /// </summary>
    public static bool operator ==(ExtremeFilter a, ExtremeFilter b)
    {
      if (a as object == b) return true;
      if ((object)a == null || (object)b == null) return false;
      return a.Equals(b);
    }
    public static bool operator !=(ExtremeFilter a, ExtremeFilter b) =>
      !(a == b);
  }

  public class ExtremeFilterBuilder : UIObject
  {
    bool mExtremesOnly;
    Included mIncludedRows;
    Scope mScopeType;
    bool mConsiderZeroExtreme;
    bool mShowAllExtremes;

    /// <summary>
    /// Each map is built on first use and links display names to enum values for the editor.
    /// Included names come from ReportEnumHelper.Name, and Scope names come from GetNiceName.
    /// </summary>
    static readonly Lazy<IReadOnlyDictionary<string, Enum>> mIncludedMap =
      MakeLazyMap(ReportEnumHelper.IncludedTypes, i => ReportEnumHelper.Name(i));

    static readonly Lazy<IReadOnlyDictionary<string, Enum>> mScopeMap =
      MakeLazyMap(ReportEnumHelper.ScopeTypes, i => i.GetNiceName());

    /// <summary>
    /// A null filter throws at the first property read.
    /// </summary>
    public ExtremeFilterBuilder(ExtremeFilter extreme)
    {
      ExtremesOnly = extreme.ExtremesOnly;
      IncludedRows = extreme.IncludedRows;
      ScopeType = extreme.ScopeType;
      ConsiderZeroExtreme = extreme.ConsiderZeroExtreme;
      ShowAllExtremes = extreme.ShowAllExtremes;
    }

    public ExtremeFilter ToImmutable() => new ExtremeFilter(this);

    [System.ComponentModel.DisplayName("Extreme Rows")]
    [BooleanText("Extreme Rows Only", "Show All")]
    [Description("Should the report display extreme rows only?\r\nSetting to 'Show All' can result in lengthy reports and\r\nmay require filtering result cases or reported items.")]
    public bool ExtremesOnly { get => mExtremesOnly; set => mExtremesOnly = value; }

    [System.ComponentModel.DisplayName("Included Rows")]
    [Description("Change how extreme values are considered:\r\nMax and Min: Keep only the max and min values.\r\nMax: Keep only the max value.\r\nMin: Keep only the min value.\r\nMax/Min (when opposite sign): Keep the max and min values, if different signs, else keep the most extreme.\r\nExtreme: Keep only the most extreme value, positive or negative.")]
    public Included IncludedRows { get => mIncludedRows; set => mIncludedRows = value; }

    [System.ComponentModel.DisplayName("Applies To")]
    [Description("Should the extreme rows be kept on a table wide basis or by each item in the table?")]
    public Scope ScopeType { get => mScopeType; set => mScopeType = value; }

    [Description("Should zero be considered as an extreme value?  Selecting 'No' will filter out any zero values.")]
    [System.ComponentModel.DisplayName("Consider Zero as Extreme")]
    [BooleanText("Yes", "No")]
    public bool ConsiderZeroExtreme { get => mConsiderZeroExtreme; set => mConsiderZeroExtreme = value; }

    [System.ComponentModel.DisplayName("Show All Extreme Rows")]
    [BooleanText("Yes", "No")]
    [Description("Show all rows with the extreme value or only the first occurrence of the extreme value.")]
    public bool ShowAllExtremes { get => mShowAllExtremes; set => mShowAllExtremes = value; }

    /// <summary>
    /// Only IncludedRows and ScopeType get the maps above. Every other property falls back to the
    /// base converter.
    /// </summary>
    public override IReadOnlyDictionary<string, Enum> EnumConverter(string propertyName)
    {
      if (propertyName == nameof(IncludedRows))
        return mIncludedMap.Value;

      if (propertyName == nameof(ScopeType))
        return mScopeMap.Value;

      return base.EnumConverter(propertyName);
    }

    /// <summary>
    /// The four settings that refine extreme selection are visible only while ExtremesOnly is true.
    /// </summary>
    public override bool Visible(string propertyName, string categoryName)
    {
      if (propertyName == nameof(IncludedRows) ||
        propertyName == nameof(ScopeType) ||
        propertyName == nameof(ConsiderZeroExtreme) ||
        propertyName == nameof(ShowAllExtremes))
        return ExtremesOnly;

      return base.Visible(propertyName, categoryName);
    }

    public override string Category(string propertyName) => "Selected Table Extremes";

    /// <summary>
    /// Writes the version before and after the fields. The fields go in the order bool, int, int,
    /// bool, bool, and Read must follow the same order.
    /// </summary>
    public void Write(BinaryWriter stream)
    {
      const int VERSION = 20200123;
      stream.Write(VERSION);
      stream.Write(ExtremesOnly);
      stream.Write((int)IncludedRows);
      stream.Write((int)ScopeType);
      stream.Write(ConsiderZeroExtreme);
      stream.Write(ShowAllExtremes);
      stream.Write(VERSION);
    }
    /// <summary>
    /// Data with a version below ExtremesOnlyAdded holds no ShowAllExtremes value, so that setting
    /// defaults to true. DoubleCheckVersion handles the trailing version that Write appends.
    /// </summary>
    public void Read(BinaryReader stream)
    {
      const int ExtremesOnlyAdded = 20200123;
      var version = ReadFile.CheckVersion(
        stream,
        "ExtremeFilter",
        ExtremesOnlyAdded);

      ExtremesOnly = stream.ReadBoolean();
      IncludedRows = (Included)stream.ReadInt32();
      ScopeType = (Scope)stream.ReadInt32();
      ConsiderZeroExtreme = stream.ReadBoolean();
      ShowAllExtremes = version < ExtremesOnlyAdded
        ? true
        : stream.ReadBoolean();
      ReadFile.DoubleCheckVersion(stream,
        version);
    }
    /// <summary>
    /// Writes the booleans as element values and the enums through WriteEnum, with each element
    /// named after its property.
    /// </summary>
    public void Write(XmlElem xTable)
    {
      xTable.Add(new XmlElem(nameof(ExtremesOnly), ExtremesOnly));
      xTable.WriteEnum(nameof(IncludedRows), IncludedRows);
      xTable.WriteEnum(nameof(ScopeType), ScopeType);
      xTable.Add(new XmlElem(nameof(ConsiderZeroExtreme), ConsiderZeroExtreme));
      xTable.Add(new XmlElem(nameof(ShowAllExtremes), ShowAllExtremes));
    }
    /// <summary>
    /// IncludedRows falls back to MaxAndMin and ScopeType falls back to TableWide. ShowAllExtremes
    /// is read with ParseNullBool and true, in line with the default that older binary data gets.
    /// </summary>
    public void Read(XmlElem xTable)
    {
      ExtremesOnly = xTable.ParseBool(nameof(ExtremesOnly));
      IncludedRows = xTable.ParseEnum<Included>(nameof(IncludedRows), Included.MaxAndMin, true);
      ScopeType = xTable.ParseEnum<Scope>(nameof(ScopeType), Scope.TableWide, true);
      ConsiderZeroExtreme = xTable.ParseBool(nameof(ConsiderZeroExtreme));
      ShowAllExtremes = xTable.ParseNullBool(nameof(ShowAllExtremes), true);
    }
  }
}
