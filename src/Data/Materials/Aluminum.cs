using IXRARIX.Core.Engineering;
using IXRARIX.Core.Utility;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.ComponentModel;
using System.Linq;

namespace IXRARIX.Data.Materials
{
  /// <summary>
  /// A material for aluminum
  /// </summary>
  [DisplayName("Aluminum")]
  public class Aluminum : Material, IAluminum
  {
    #region Public Static Fields

    /// <summary>
    /// The possible aluminum tempers
    /// </summary>
    public static readonly ImmutableList<string> Tempers = ImmutableList.Create(
        "H12",
        "H14",
        "H16",
        "H18",
        "H25",
        "H28",
        "H32",
        "H34",
        "H36",
        "H38",
        "H111",
        "H112",
        "H116",
        "H131",
        "H151",
        "H241",
        "H261",
        "H321",
        "H341",
        "H361",
        "O",
        "T5",
        "T6",
        "T52",
        "T53",
        "T61",
        "T62",
        "T651",
        "T6510",
        "T6511",
        "T7",
        "T8",
        "T87",
        "T832",
        "T9");

    /// <summary>
    /// The possible artificially aged temper selections
    /// </summary>
    private static readonly ImmutableList<string> ArtificiallyAgedTempers = ImmutableList.Create(
        "T5",
        "T6",
        "T52",
        "T53",
        "T61",
        "T62",
        "T651",
        "T6510",
        "T6511",
        "T7",
        "T8",
        "T87",
        "T832",
        "T9");

    /// <summary>
    /// The possible product selections
    /// </summary>
    private static readonly ImmutableList<string> Products = ImmutableList.Create(
        "B",
        "DT",
        "E",
        "P",
        "PL",
        "R",
        "S");

    /// <summary>
    /// All the aluminum properties
    /// </summary>
    private readonly string mAlloy;

    private readonly string mTemper;
    private readonly string mProduct;
    private readonly double mMaxThickness_IN;
    private readonly double mMinThickness_IN;
    private readonly double mKt;
    private readonly double mFty;
    private readonly double mFtu;
    private readonly double mFtuw;
    private readonly double mFtyw;
    private readonly double mFsu;
    private readonly double mFsuw;
    private readonly double mFcy;
    private readonly double mFcyw;
    private readonly string mPath;
    private readonly string mShortName;

    /// <summary>
    /// Static fields initialize in textual order, and this comes after the temper lists. The
    /// constructor's IsValid reads Tempers, which would still be null if this line came first.
    /// </summary>
    private static readonly Aluminum mDefault = new Aluminum();
    #endregion Public Static Fields

    #region Constructors

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="e">The elastic modulus of aluminum.</param>
    /// <param name="nu">The Poisson's ratio of aluminum.</param>
    /// <param name="alpha">The coefficient of thermal expansion of alumnium</param>
    /// <param name="gamma">The unit weight of aluminum.</param>
    /// <param name="alloy">The alloy of the material.</param>
    /// <param name="temper">The temper of the material.</param>
    /// <param name="product">The product of the material.</param>
    /// <param name="minT">The minimum thickness of the material.</param>
    /// <param name="maxT">The maximum thickness of the material.</param>
    /// <param name="ftu">The ultimate tensile strength of the material.</param>
    /// <param name="fty">The minimum yield strength of the material.</param>
    /// <param name="fsu">The ultimate shear strength of the material.</param>
    /// <param name="fcy">The yield compressive strength of the material.</param>
    /// <param name="ftuw">The ultimate tensile strength of the material when welded.</param>
    /// <param name="ftyw">The minimum yield strength of the material when welded.</param>
    /// <param name="fsuw">The ultimate shear strength of the material when welded.</param>
    /// <param name="fcyw">The compressive yield strength of the material when welded.</param>
    /// <param name="kt">The reduction factor of the welded material. Must be between 1.0 and 1.25 inclusive.</param>
    /// <param name="isCustom"></param>
    public Aluminum(
        double e,
        double nu,
        double alpha,
        double gamma,
        string alloy,
        string temper,
        string product,
        double minT,
        double maxT,
        double ftu,
        double fty,
        double fsu,
        double fcy,
        double ftuw,
        double ftyw,
        double fsuw,
        double fcyw,
        double kt,
        bool isCustom)
        : base(e, nu, alpha, gamma, isCustom)
    {
      mAlloy = alloy;
      mTemper = temper;
      mProduct = product;
      mMinThickness_IN = minT;
      mMaxThickness_IN = maxT;
      mFtu = ftu;
      mFty = fty;
      mFsu = fsu;
      mFcy = fcy;
      mFtuw = ftuw;
      mFtyw = ftyw;
      mFsuw = fsuw;
      mFcyw = fcyw;
      mKt = kt;
      // The short name has to be built before the path, because GetPath reads ShortName, which
      // returns mShortName. Both depend on the alloy, temper, product and thickness fields set
      // above.
      mShortName = GetShortName();
      mPath = GetPath();
      // The name and path are computed before validation, so GetShortName has to tolerate invalid
      // values such as null strings. A failing check throws, so no invalid Aluminum is returned.
      string isValid = IsValid();
      if (isValid != null)
        throw new IXRARIXException(isValid);
    }

    /// <summary>
    /// Parameterless Constructor
    /// </summary>
    public Aluminum()
        : base(
            10100,
            0.33,
            0.000013,
            0.0001,
            false)
    {
      // This constructor sets the fields directly instead of chaining to the full constructor, so
      // its values must still pass IsValid, or building the static Default throws during type
      // initialization.
      mAlloy = "6061";
      mTemper = "T6";
      mProduct = "E";
      mMinThickness_IN = 0;
      mMaxThickness_IN = 36;
      mFtu = 38;
      mFty = 35;
      mFsu = 22.8;
      mFcy = 35;
      mFtuw = 24;
      mFtyw = 15;
      mFsuw = 14.4;
      mFcyw = 15;
      mKt = 1.0;
      mShortName = GetShortName();
      mPath = GetPath();
      string isValid = IsValid();
      if (isValid != null)
        throw new IXRARIXException(isValid);
    }
    #endregion Constructors

    public static Aluminum Default
    {
      get { return mDefault; }
    }

    /// <summary>
    /// Convert the material over to a material builder that may be edited.
    /// </summary>
    public override IXRARIX.Data.Materials.Builders.MaterialBuilder ToBuilder()
    {
      return new Data.Materials.Builders.AluminumBuilder(this);
    }

    #region Properties

    /// <summary>
    ///   <para>Gets the alloy number of the specific aluminum.</para>
    /// </summary>
    public string Alloy
    {
      get
      {
        return mAlloy;
      }
    }

    /// <summary>
    ///   <para>This is a descriptor of an expected value of the mechanical properties of the aluminum alloy.</para>
    /// </summary>
    public string Temper
    {
      get
      {
        return mTemper;
      }
    }

    /// <summary>
    ///   <para>This is a form which aluminum is constructed.</para>
    /// </summary>
    public string Product
    {
      get
      {
        return mProduct;
      }
    }

    /// <summary>
    /// This is the maximum thickness in inches.
    /// </summary>
    public double MaxThickness
    {
      get
      {
        return mMaxThickness_IN;
      }
    }

    /// <summary>
    /// <para>This is the minimum thickness in inches.</para>
    /// </summary>
    public double MinThickness
    {
      get
      {
        return mMinThickness_IN;
      }
    }

    /// <summary>
    ///   <para>This is the reduction factor of the welded material.</para>
    /// </summary>
    public double Kt
    {
      get
      {
        return mKt;
      }
    }

    /// <summary>
    /// This is the yield strength of the material
    /// </summary>
    public double Fty
    {
      get
      {
        return mFty;
      }
    }

    /// <summary>
    /// Ultimate tensile strength of the material.
    /// </summary>
    public double Ftu
    {
      get
      {
        return mFtu;
      }
    }

    /// <summary>
    /// Ultimate tensile strength when welded.
    /// </summary>
    public double Ftuw
    {
      get
      {
        return mFtuw;
      }
    }

    /// <summary>
    ///   <para> Yield strength in tension when welded.</para>
    /// </summary>
    public double Ftyw
    {
      get
      {
        return mFtyw;
      }
    }

    /// <summary>
    /// The ultimate shear strength of the material.
    /// </summary>
    public double Fsu
    {
      get
      {
        return mFsu;
      }
    }

    /// <summary>
    ///   <para>Ultimate shear strength when welded.</para>
    /// </summary>
    public double Fsuw
    {
      get
      {
        return mFsuw;
      }
    }

    /// <summary>
    ///   <para>Compressive yield strength.</para>
    /// </summary>
    public double Fcy
    {
      get
      {
        return mFcy;
      }
    }

    /// <summary>
    ///   <para>Compressive yield strength when welded.</para>
    /// </summary>
    public double Fcyw
    {
      get
      {
        return mFcyw;
      }
    }

    /// <summary>
    /// Gets the path.
    /// </summary>
    public override string Path
    {
      get { return mPath; }
    }

    /// <summary>
    /// Gets the name that is short.
    /// </summary>
    public override string ShortName
    {
      get
      { return mShortName; }
    }

    /// <summary>
    /// Returns the color of the material.
    /// </summary>
    public override IXRARIXColor Color
    {
      get { return IXRARIXColor.CadetBlue; }
    }

    double IYield.FyMin
    {
      // The lowest of the four yield values is returned, welded ones included when the material
      // can be welded. For the default material that is min(35, 15, 35, 15) = 15.
      get { return CanBeWelded ? MoreLinq.Enumerate(Fty, Ftyw, Fcy, Fcyw).Min() : Math.Min(Fty, Fcy); }
    }

    /// <summary>
    ///   <para>Gets a value indicating whether aluminum material can be welded without a reduction in the strength.</para>
    /// </summary>
    [DisplayName("Can be welded")]
    [Description("To be true, all welded material properties must be greater than zero (read only)")]
    public bool CanBeWelded
    {
      get
      {
        // This is true only when all four welded strengths are nonzero. It uses IsZero, so tiny
        // nonzero values may also count as zero.
        return MoreLinq.Enumerate(Fcyw, Fsuw, Ftuw, Ftyw).All(d => !d.IsZero());
      }
    }

    /// <summary>
    ///   <para>Gets a value indicating whether aluminum is an artificially aged temper </para>
    /// </summary>
    public bool IsArtificiallyAgedTemper
    {
      get { return ArtificiallyAgedTempers.Contains(Temper); }
    }

    #endregion

    #region Validation

    /// <summary>
    /// Create the correct combined path for this member
    /// </summary>
    private string GetPath()
    {
      // The path combines the base path with "\Aluminum\" and the short name. For the default
      // material this gives base + "\Aluminum\6061-T6-E-All".
      return base.Path + "\\Aluminum\\" + ShortName;
    }

    /// <summary>
    /// Create the short name from the aluminum
    /// </summary>
    private string GetShortName()
    {
      // A range of 0 to 36 inches or more is named "-All". Any narrower range gets both limits
      // with three decimals, for example "6061-T6-E-0.250-1.000".
      if (MaxThickness < 36.0 || !MinThickness.IsZero())
      {
        return
            this.Alloy + "-" +
            this.Temper + "-" +
            this.Product + "-" +
            this.MinThickness.ToString("F3") + "-" +
            this.MaxThickness.ToString("F3");
      }
      return
          this.Alloy + "-" +
          this.Temper + "-" +
          this.Product +
          "-All";
    }

    #region IsValid Functions

    /// <summary>
    ///   <para>Returns null if this  Aluminum object is a valid object; otherwise returns a string describing why the object is invalid.</para>
    /// </summary>
    /// <returns> A  System.String describing why this  Aluminum object is invalid.</returns>
    public override string IsValid()
    {
      string message = base.IsValid();
      if (message == null)
      {
        if (string.IsNullOrEmpty(this.Alloy))
          return "Alloy must not be null or empty";
        if (string.IsNullOrEmpty(Temper))
          return "Temper must not be null or empty";
        // The temper must match an entry in Tempers exactly. The comparison is case-sensitive, so
        // "t6" is rejected.
        if (!Tempers.Contains(Temper))
          return "Temper was not recognized";
        if (string.IsNullOrEmpty(this.Product))
          return "Product must not be null or empty";
        if (this.MinThickness < 0.0)
          return "Minimum thickness cannot be negative";
        // The maximum must be strictly greater than the minimum, so a single-thickness range with
        // min equal to max is rejected.
        if (this.MaxThickness <= this.MinThickness)
          return "Maximum thickness must be greater than minimum thickness";
        if (this.Ftu <= 0.0)
          return "Ftu must be positive";
        if (this.Fty <= 0.0)
          return "Fty must be positive";
        if (this.Fsu <= 0.0)
          return "Fsu must be positive";
        if (this.Fcy <= 0.0)
          return "Fcy must be positive";
        // Welded strengths may be zero, which CanBeWelded reads as not weldable, but they may not
        // be negative.
        if (this.Ftuw < 0.0)
          return "Ftuw cannot be negative";
        if (this.Ftyw < 0.0)
          return "Ftyw cannot be negative";
        if (this.Fsuw < 0.0)
          return "Fsuw cannot be negative";
        if (this.Fcyw < 0.0)
          return "Fcyw cannot be negative";
        // kt must lie in the closed range 1.0 to 1.25.
        if (this.Kt < 1.0 || this.Kt > 1.25)
          return "kt must be between 1 and 1.25 (inclusive)";
        if (this.Ftu < this.Fty)
          return "Ftu cannot be less than Fty";
        if (this.Ftuw < this.Ftyw)
          return "Ftuw cannot be less than Ftyw";
      }
      return message;
    }
    #endregion IsValid Functions

    /// <summary>
    /// Returns null if the material can be applied to the given thicknesses; otherwise returns a message describing why it cannot.
    /// </summary>
    /// <param name="thicknesses">The thicknesses that need to be checked.</param>
    public string IsSizeOK(IEnumerable<double> thicknesses)
    {
      // An empty sequence makes Max throw InvalidOperationException, so callers must pass at least
      // one thickness.
      double maxThickness = thicknesses.Max();
      double minThickness = thicknesses.Min();

      // Thicknesses equal to either limit are accepted. Only values strictly outside the range
      // fail, and the upper limit is checked first.
      if (maxThickness > MaxThickness)
      {
        string maxSizeString = Core.Units.Unit.show(Core.Units.ETUnit.LENGTH_SMALL_UNIT, MaxThickness,
            Core.Units.ETUnitFormat.NICE_UNIT, -1, Core.Units.ETShowUnit.SHOW_UNIT);
        return string.Format("The aluminum material is only valid for elments less than {0} thick.", maxSizeString);
      }

      if (minThickness < MinThickness)
      {
        string maxSizeString = Core.Units.Unit.show(Core.Units.ETUnit.LENGTH_SMALL_UNIT, MinThickness,
            Core.Units.ETUnitFormat.NICE_UNIT, -1, Core.Units.ETShowUnit.SHOW_UNIT);
        return string.Format("The aluminum material is only valid for elments greater than than {0} thick.", maxSizeString);
      }
      return null;
    }
    #endregion Validation

    /// <summary>
    /// Exact compare
    /// </summary>
    public override bool IsSameMaterial(Material mat)
    {
      if (!base.IsSameMaterial(mat))
        return false;

      Aluminum other = mat as Aluminum;
      if (other == null)
        return false;

      // Every property must match exactly. Strings are compared by ordinal equality and doubles
      // through DoubleUtility.Equals.
      if (!string.Equals(Alloy, other.Alloy))
        return false;

      if (!string.Equals(Temper, other.Temper))
        return false;

      if (!string.Equals(Product, other.Product))
        return false;

      if (!DoubleUtility.Equals(MinThickness, other.MinThickness))
        return false;

      if (!DoubleUtility.Equals(MaxThickness, other.MaxThickness))
        return false;

      if (!DoubleUtility.Equals(Ftu, other.Ftu))
        return false;

      if (!DoubleUtility.Equals(Fty, other.Fty))
        return false;

      if (!DoubleUtility.Equals(Fsu, other.Fsu))
        return false;

      if (!DoubleUtility.Equals(Fcy, other.Fcy))
        return false;

      if (!DoubleUtility.Equals(Ftuw, other.Ftuw))
        return false;

      if (!DoubleUtility.Equals(Ftyw, other.Ftyw))
        return false;

      if (!DoubleUtility.Equals(Fsuw, other.Fsuw))
        return false;

      if (!DoubleUtility.Equals(Fcyw, other.Fcyw))
        return false;

      if (!DoubleUtility.Equals(Kt, other.Kt))
        return false;

      return true;
    }
  }
}
