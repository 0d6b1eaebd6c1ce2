/*
 * Holds seismic site parameters as an immutable value, with a nested mutable Builder for
 * property-grid editing and binary storage. The usual cycle is ToBuilder, then edit the builder,
 * then ToImmutable to get a new SiteInfo; the builder's parameterless constructor starts from
 * Default. IsValid reports the first non-positive value, and equality compares every field so that
 * changed settings can be detected. Fa and Fv overrides are nullable, and null means no override.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility.Reflection;
using IXRARIX.Core.Utility;

namespace IXRARIX.Data.Load.ASCE7
{
  [DisplayName("Site Information")]
  public class SiteInfo : Building_Codes.ASCE7.IASCE7Data
  {
    public const string CodeSearchName = "asce7-16";

    public static SiteInfo Default
    {
      get
      {
        return mDefault;
      }
    }
    /// <summary>
    /// Shared starting values used by the parameterless Builder constructor.
    /// </summary>
    private static readonly SiteInfo mDefault = new SiteInfo(SiteClass.D_Default, 0.488, 0.154, 6, false, null, null);

    private readonly SiteClass mSiteClass;
    private readonly double mSs;
    private readonly double mS1;
    private readonly double mTL;
    private readonly bool mUseSDSOnly;
    private readonly double? mFaOverride;
    private readonly double? mFvOverride;

    public SiteInfo(SiteClass sc, double ss, double s1, double tl, bool useSDSOnly, double? faOverride, double? fvOverride)
    {
      mSiteClass = sc;
      mSs = ss;
      mS1 = s1;
      mTL = tl;
      mFaOverride = faOverride;
      mFvOverride = fvOverride;
      mUseSDSOnly = useSDSOnly;
    }

    public SiteInfo.Builder ToBuilder()
    {
      return new Builder(this);
    }

    /// <summary>
    /// Explicit interface implementation, so callers holding only IASCE7Data still get the editable
    /// Builder.
    /// </summary>
    UIObject Building_Codes.ASCE7.IASCE7Data.ToBuilder()
    {
      return ToBuilder();
    }

    public SiteClass SiteClass
    {
      get { return mSiteClass; }
    }
    public double Ss
    {
      get { return mSs; }
    }
    public double S1
    {
      get { return mS1; }
    }
    public double TL
    {
      get { return mTL; }
    }
    public bool UseSDSOnly
    {
      get { return mUseSDSOnly; }
    }
    public double? FaOverride
    {
      get { return mFaOverride; }
    }
    public double? FvOverride
    {
      get { return mFvOverride; }
    }

    /// <summary>
    /// D_Default counts as site class D here, so code checking for D does not have to test both
    /// values.
    /// </summary>
    public bool IsSiteClassD { get { return SiteClass == SiteClass.D || SiteClass == SiteClass.D_Default; } }
    public bool IsSiteClassEorF { get { return SiteClass == SiteClass.E || SiteClass == SiteClass.F; } }

    /// <summary>
    /// Returns the first failing message in the order Ss, S1, TL, FaOverride, FvOverride, or null
    /// when all pass. A null override is skipped, so no override is never an error.
    /// </summary>
    public string IsValid()
    {
      return MustBePositive("Ss", Ss) ??
        MustBePositive("S1", S1) ??
        MustBePositive("TL", TL) ??
        MustBePositive("FaOverride", FaOverride) ??
        MustBePositive("FvOverride", FvOverride);
    }

    internal static string MustBePositive(string name, double? d)
    {
      if (d.HasValue)
        return MustBePositive(name, d.Value);
      return null;
    }

    internal static string MustBePositive(string name, double d)
    {
      // Written as !(d > 0) so that NaN fails along with zero and negatives; d <= 0 would let NaN
      // pass.
      if (!(d > 0)) return name + " must be positive.";
      return null;
    }

    #region Equality

    public override bool Equals(object obj)
    {
      return Equals(obj as SiteInfo);
    }
    /// <summary>
    /// Hashes only the site class, which stays consistent with Equals because equal objects must
    /// share a SiteClass.
    /// </summary>
    public override int GetHashCode()
    {
      return (int)SiteClass;
    }
    public bool Equals(SiteInfo other)
    {
      return other != null &&
        SiteClass == other.SiteClass &&
        DoubleUtility.Equals(Ss, other.Ss) &&
        DoubleUtility.Equals(S1, other.S1) &&
        DoubleUtility.Equals(TL, other.TL) &&
        UseSDSOnly == other.UseSDSOnly &&
        DoubleUtility.Equals(FaOverride, other.FaOverride) &&
        DoubleUtility.Equals(FvOverride, other.FvOverride);
    }
    /// <summary>
    /// Compares as object first so the null checks do not call this operator again and recurse.
    /// </summary>
    public static bool operator ==(SiteInfo a, SiteInfo b)
    {
      if (object.ReferenceEquals(a, b)) return true;
      if ((object)a == null || (object)b == null) return false;
      return a.Equals(b);
    }
    public static bool operator !=(SiteInfo a, SiteInfo b)
    {
      return !(a == b);
    }

    #endregion

    #region Builder
    /// <summary>
    /// Mutable copy of SiteInfo for editing in the UI and for binary read/write. The Fa/Fv
    /// overrides live in nullable fields behind a bool toggle and a double value, so the grid never
    /// shows a null number.
    /// </summary>
    [DisplayName("Site Information")]
    public class Builder : UIObject, IReadWrite
    {
      public Builder() : this(SiteInfo.Default) { }
      public Builder(SiteInfo data)
      {
        Ss = 1;
        S1 = 1;
        TL = 1;

        // Built per builder but only on first use, keyed by each site class's short name from
        // LoadUtilities.
        mSiteClassMap = MakeLazyMap(LoadUtilities.SiteClasses, c => LoadUtilities.ShortName(c));

        SiteClass = data.SiteClass;
        Ss = data.Ss;
        S1 = data.S1;
        TL = data.TL;
        UseSDSOnly = data.UseSDSOnly;
        // Copies the nullable backing fields directly; the public FaOverride/FvOverride setters
        // can only store a value, so going through them would turn null into an override.
        mFaOverride = data.FaOverride;
        mFvOverride = data.FvOverride;
      }

      public SiteInfo ToImmutable()
      {
        // No validation happens here; use IsValid on the result to catch non-positive inputs.
        return new SiteInfo(SiteClass, Ss, S1, TL, UseSDSOnly, mFaOverride, mFvOverride);
      }

      [Description("The specification used for the seismic calculations.")]
      [DisplayName("Specification")]
      public string Code { get { return ASCE716Spec.Instance.Name; } }

      [DisplayName("Site Class")]
      [Description("The classification assigned to the site based on the types of soils present.")]
      public SiteClass SiteClass { get; set; }

      [DialogControl]
      [DisplayName("Lat/Long Search")]
      [Description("Search for Ss, S1, and TL values using latitude and longitude coordinates.")]
      public string LatLongSearch { get { return "Enter Lat/Long"; } }

      [Description("The mapped MCER spectral response acceleration parameter at short periods.")]
      [DisplayName("Ss, g")]
      [Units(Core.Units.ETUnit.UNITLESS_UNIT, Core.Units.ETUnitRange.POSITIVE_VALUE)]
      public double Ss { get; set; }

      [Description("The mapped MCER spectral response acceleration parameter at a period of 1-second.")]
      [Units(Core.Units.ETUnit.UNITLESS_UNIT, Core.Units.ETUnitRange.POSITIVE_VALUE)]
      [DisplayName("S1, g")]
      public double S1 { get; set; }

      [DisplayName("Long Period Transition, TL")]
      [Units(Core.Units.ETUnit.TIME_UNIT, Core.Units.ETUnitRange.POSITIVE_VALUE)]
      [Description("The mapped long-period transition period.")]
      public double TL { get; set; }

      [Description(
        "Should the seismic design category be chosen from the SDs value only?\r\n" +
        "Please verify that the criteria of ASCE 7-16 Section 11.6 is met prior to\r\n" +
        "changing this setting.")]
      [DisplayName("Determine SDC from SDs only?")]
      [BooleanText("Yes", "No")]
      public bool UseSDSOnly { get; set; }

      [Description("Should the short-period site coefficient be overridden?")]
      [BooleanText("Yes", "No")]
      [DisplayName("Override Fa")]
      public bool OverrideFa
      {
        get { return mFaOverride.HasValue; }
        set
        {
          // Only a change of state acts: turning on stores 1, turning off clears the value.
          // Setting true while already on keeps the existing override, such as 1.3.
          if (mFaOverride.HasValue != value)
            mFaOverride = value ? 1 : new double?();
        }
      }

      [Description("The value to use for short-period site coefficient.")]
      [Units(Core.Units.ETUnit.UNITLESS_UNIT, Core.Units.ETUnitRange.POSITIVE_VALUE)]
      [DisplayName("Fa Override")]
      public double FaOverride
      {
        // Shows 1 while no override is set. Note that any assignment to this setter stores a value
        // and so switches OverrideFa on.
        get { return mFaOverride ?? 1; }
        set
        {
          if (!DoubleUtility.Equals(mFaOverride, value))
            mFaOverride = value;
        }
      }

      [Description("Should the long-period site coefficient be overridden?")]
      [BooleanText("Yes", "No")]
      [DisplayName("Override Fv")]
      public bool OverrideFv
      {
        get { return mFvOverride.HasValue; }
        set
        {
          // Same toggle rule as OverrideFa: on stores 1, off clears, and repeating the current
          // state changes nothing.
          if (mFvOverride.HasValue != value)
            mFvOverride = value ? 1 : new double?();
        }
      }

      [Description("The value to use for long-period site coefficient.")]
      [DisplayName("Fv Override")]
      [Units(Core.Units.ETUnit.UNITLESS_UNIT, Core.Units.ETUnitRange.POSITIVE_VALUE)]
      public double FvOverride
      {
        // Shows 1 when there is no override; assigning a value here also switches OverrideFv on.
        get { return mFvOverride ?? 1; }
        set
        {
          if (!DoubleUtility.Equals(mFvOverride, value))
            mFvOverride = value;
        }
      }

      public override string Category(string propertyName)
      {
        return "Site Information";
      }

      /// <summary>
      /// Hides each override value field unless its toggle is on; all other properties fall back to
      /// the base rule.
      /// </summary>
      public override bool Visible(string propertyName, string categoryName)
      {
        if (propertyName == "FaOverride")
          return OverrideFa;
        if (propertyName == "FvOverride")
          return OverrideFv;
        return base.Visible(propertyName, categoryName);
      }

      public override IReadOnlyDictionary<string, Enum> EnumConverter(string propertyName)
      {
        if (propertyName == "SiteClass")
          return mSiteClassMap.Value;
        return base.EnumConverter(propertyName);
      }

      private double? mFaOverride;
      private double? mFvOverride;
      private readonly Lazy<IReadOnlyDictionary<string, Enum>> mSiteClassMap;

      #region IReadWrite Members

      public void Write(BinaryWriter stream)
      {
        // The same version number is written at both the start and the end of the record, and Read
        // checks both.
        const int version = 20201022;

        stream.Write(version);

        stream.Write((int)SiteClass);
        stream.Write(Ss);
        stream.Write(S1);
        stream.Write(TL);
        stream.Write(UseSDSOnly);
        // Nullable doubles go through ReadFile.WriteNull, and Read must use ReadNullDouble in the
        // same position.
        ReadFile.WriteNull(mFaOverride, stream);
        ReadFile.WriteNull(mFvOverride, stream);

        stream.Write(version);
      }

      /// <summary>
      /// Must read fields in exactly the order Write wrote them. The trailing DoubleCheckVersion
      /// checks that the stream ended up at the matching closing marker.
      /// </summary>
      public void Read(BinaryReader stream)
      {
        int version = stream.CheckVersion("Builder", 20201022);

        SiteClass = (SiteClass)stream.ReadInt32();
        Ss = stream.ReadDouble();
        S1 = stream.ReadDouble();
        TL = stream.ReadDouble();
        UseSDSOnly = stream.ReadBoolean();
        mFaOverride = stream.ReadNullDouble();
        mFvOverride = stream.ReadNullDouble();

        stream.DoubleCheckVersion(version);

      }
      #endregion
    }
    #endregion
  }
}
