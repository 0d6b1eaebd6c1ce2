/*
 * Holds one deflection limit per load case type, plus a DeflectionType that decides whether those
 * numbers are span ratios or absolute deflections. Instances are immutable: WithType and WithLimit
 * return either this or a copy. The preferred limits are built by starting from Default and
 * applying each preference value in turn. Limit turns a stored number into an allowable deflection
 * for a span, and equality compares the type and each case's limit within a tolerance.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.IO;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Units;
using IXRARIX.Data.Load;
using IXRARIX.Data.Preferences;
using IXRARIX.Core.Utility;

namespace IXRARIX.Design.Members
{
  public sealed class DeflectionLimit
  {
    private static readonly ImmutableDictionary<DeflectionCaseType, PhysicalPreference> mDefaultSpanRatioLimits = ImmutableDictionary<DeflectionCaseType, PhysicalPreference>.Empty
      .Add(DeflectionCaseType.LiveOnly, new PhysicalPreference("L Only Span Ratio Limit", 360.0, ETUnit.UNITLESS_UNIT, 100.0, 1000.0, -1))
      .Add(DeflectionCaseType.WindOrSnow, new PhysicalPreference("W or S Span Ratio Limit", 360.0, ETUnit.UNITLESS_UNIT, 100.0, 1000.0, -1))
      .Add(DeflectionCaseType.DeadPlusLive, new PhysicalPreference("D+L Span Ratio Limit", 240.0, ETUnit.UNITLESS_UNIT, 100.0, 1000.0, -1))
      .Add(DeflectionCaseType.Other, new PhysicalPreference("Other Span Ratio Limit", 240.0, ETUnit.UNITLESS_UNIT, 100.0, 1000.0, -1));

    private static readonly ImmutableDictionary<DeflectionCaseType, PhysicalPreference> mDefaultAbsoluteLimits = ImmutableDictionary<DeflectionCaseType, PhysicalPreference>.Empty
      .Add(DeflectionCaseType.LiveOnly, new PhysicalPreference("L Only Limit", 0.75, ETUnit.LENGTH_SMALL_UNIT, 0.001, 100.0, -1))
      .Add(DeflectionCaseType.WindOrSnow, new PhysicalPreference("W or S Limit", 0.75, ETUnit.LENGTH_SMALL_UNIT, 0.001, 100.0, -1))
      .Add(DeflectionCaseType.DeadPlusLive, new PhysicalPreference("D+L Limit", 1.0, ETUnit.LENGTH_SMALL_UNIT, 0.001, 100.0, -1))
      .Add(DeflectionCaseType.Other, new PhysicalPreference("Other Limit", 1.0, ETUnit.LENGTH_SMALL_UNIT, 0.001, 100.0, -1));

    public static IEnumerable<PhysicalPreference> PreferedDeflectionLimits
    {
      get { return mDefaultSpanRatioLimits.Values.Concat(mDefaultAbsoluteLimits.Values); }
    }

    public static DeflectionLimit PreferedLimit(bool isRatio)
    {
      return isRatio ? PreferedRatioLimit : PreferedTotalLimit;
    }

    private static DeflectionLimit PreferedRatioLimit
    {
      get { return BuildPrefered(DeflectionType.MemberSpanRatio, mDefaultSpanRatioLimits); }
    }

    private static DeflectionLimit PreferedTotalLimit
    {
      get { return BuildPrefered(DeflectionType.MemberDeflection, mDefaultAbsoluteLimits); }
    }

    /// <summary>
    /// Recomputed on every access. The fold starts from Default with its type replaced, then
    /// overwrites each case in the preference table with that preference's current DoubleValue. For
    /// example, a D+L preference of 300 turns Default's 240 into 300.
    /// </summary>
    private static DeflectionLimit BuildPrefered(DeflectionType initialType, ImmutableDictionary<DeflectionCaseType, PhysicalPreference> preference)
    {
      return preference.Aggregate(Default.WithType(initialType), (limit, pair) => limit.WithLimit(pair.Key, pair.Value.DoubleValue));
    }

    private static readonly DeflectionLimit mDefault = new DeflectionLimit(
      DeflectionType.MemberSpanRatio,
      (ImmutableDictionary<DeflectionCaseType, double>.Empty
        .Add(DeflectionCaseType.LiveOnly, 360.0)
        .Add(DeflectionCaseType.WindOrSnow, 360.0)
        .Add(DeflectionCaseType.DeadPlusLive, 240.0)
        .Add(DeflectionCaseType.Other, 240.0)));
    public static DeflectionLimit Default
    {
      get { return mDefault; }
    }

    private readonly DeflectionType mType;
    public DeflectionType Type
    {
      get { return mType; }
    }

    private readonly ImmutableDictionary<DeflectionCaseType, double> mLimits;

    private DeflectionLimit(DeflectionType type, IDictionary<DeflectionCaseType, double> limits)
    {
      mType = type;
      mLimits = limits.ToImmutableDictionary();
    }

    public DeflectionLimit WithType(DeflectionType type)
    {
      return type != Type ? new DeflectionLimit(type, mLimits) : this;
    }

    public DeflectionLimit WithLimit(DeflectionCaseType caseType, double limit)
    {
      // The indexer throws if the case type is missing. Because the comparison is exact, only an
      // identical value reuses this instance.
      if (mLimits[caseType] != limit)
        return new DeflectionLimit(Type, mLimits.SetItem(caseType, limit));
      else
      {
        return this;
      }
    }

    public bool IsMemberDeflection
    {
      get { return DeflectionTypes.IsMemberDeflection(Type); }
    }

    public bool IsRatioLimit
    {
      get { return DeflectionTypes.IsRatioLimit(Type); }
    }

    public bool IsAbsoluteLimit
    {
      get { return DeflectionTypes.IsAbsoluteLimit(Type); }
    }

    /// <summary>
    /// For a ratio limit the span is divided by the stored ratio, so a span of 6000 with a ratio of
    /// 240 gives 25 in the span's units. Otherwise the span is ignored and the stored value is
    /// returned as is.
    /// </summary>
    public double Limit(DeflectionCaseType caseType, double span)
    {
      return IsRatioLimit ? span / mLimits[caseType] : RawLimit(caseType);
    }

    public double RawLimit(DeflectionCaseType caseType)
    {
      return mLimits[caseType];
    }

    private bool IsNotPositive(DeflectionCaseType type)
    {
      return mLimits[type] <= 0.0;
    }

    /// <summary>
    /// Returns an error message, or null when all limits are positive. Zero is rejected too, which
    /// also keeps the division in Limit from dividing by zero.
    /// </summary>
    public string IsValid()
    {
      return mLimits.Keys.Any(IsNotPositive) ? "Deflection limit must be positive." : null;
    }

    public void Write(BinaryWriter stream)
    {
      // The version constant is written before and after the body so the reading constructor can
      // check it on both sides.
      stream.Write(20160826);
      DeflectionTypes.Write(Type, stream);
      ReadFile.Write(mLimits, stream, (key, s) => DeflectionTypes.Write(key, stream), (value, s) => stream.Write(value));
      stream.Write(20160826);
    }

    /// <summary>
    /// Reads the fields in the same order Write emits them. The version from CheckVersion is
    /// checked again once the dictionary has been read.
    /// </summary>
    public DeflectionLimit(BinaryReader stream)
    {
      int num = ReadFile.CheckVersion(stream, "DeflectionLimit", 20160826);
      mType = DeflectionTypes.ReadDeflectionType(stream);
      mLimits = ReadFile.ReadDictionary(stream, DeflectionTypes.ReadCaseType, s => s.ReadDouble());
      ReadFile.DoubleCheckVersion(stream, num);
    }


    public override bool Equals(object obj)
    {
      return Equals(obj as DeflectionLimit);
    }

    public bool Equals(DeflectionLimit other)
    {
      return other != null && ValueEqual(this, other);
    }

    private static bool ValueEqual(DeflectionLimit x, DeflectionLimit y)
    {
      return x.Type == y.Type && EqualLimits(x, y);
    }

    private static bool EqualLimits(DeflectionLimit x, DeflectionLimit y)
    {
      // Compares every case type in DeflectionTypes.CaseTypes, reading each one through RawLimit,
      // within a tolerance of 0.001.
      return DeflectionTypes.CaseTypes.All(type => EqualLimit(x.RawLimit(type), y.RawLimit(type)));
    }

    private static bool EqualLimit(double xLimit, double yLimit)
    {
      return DoubleUtility.EqualsWithTolerance(xLimit, yLimit, 0.001);
    }

    /// <summary>
    /// Only Type is hashed because limits are compared with a tolerance. Two equal limits always
    /// share a Type, so they always hash the same.
    /// </summary>
    public override int GetHashCode()
    {
      return Type.GetHashCode();
    }

    public static bool operator ==(DeflectionLimit x, DeflectionLimit y)
    {
      // The reference checks run before x.Equals, so the other != null test inside Equals is
      // settled here without recursing.
      if (object.ReferenceEquals(x, y))
      {
        return true;
      }
      else if (object.ReferenceEquals(x, null) || object.ReferenceEquals(y, null))
      {
        return false;
      }

      return x.Equals(y);
    }

    public static bool operator !=(DeflectionLimit x, DeflectionLimit y)
    {
      return !(x == y);
    }
  }
}
