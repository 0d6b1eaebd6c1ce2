/*
 * Models reinforced masonry and can derive its stiffness, thermal expansion and unit weight from
 * f'm, the block type and the grout spacing. The four-argument constructor sets E to f'm times 900
 * (700 for clay), Poisson's ratio to 0.15 and alpha by block type. It takes gamma from wall-weight
 * lookup tables, then builds the name that serves as ID, ShortName and the last segment of Path.
 * Each Table maps a grout spacing to a Row, and a Row maps a nominal block width to a wall weight,
 * which it turns into a density by dividing by the actual block thickness. Both public
 * constructors with arguments run IsValid and throw IXRARIXException on the first failure.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using IXRARIX.Core.Utility;
using IXRARIX.Core.Units;
using System.Collections.Immutable;
using System.IO;

namespace IXRARIX.Data.Materials
{
  /// <summary>
  /// A material specification for reinforced masonry.
  /// </summary>
  [DisplayName("Masonry")]
  public partial class Masonry : Material, IMasonry
  {
    /// <summary>
    /// Clay selects the clay table, 700 times f'm for E and the lower alpha; the three concrete
    /// weights each select their own table and share the 900 multiplier and the higher alpha.
    /// </summary>
    public enum BlockType
    {
      Concrete_Light,
      Concrete_Medium,
      Concrete_Normal,
      Clay,
      Other
    }

    /// <summary>
    /// Each AT_ value names a grouted-cell spacing in inches on center; None and Full are the
    /// ungrouted and fully grouted ends. The clay and concrete tables each hold a different subset
    /// of these keys.
    /// </summary>
    public enum Grout
    {
      None,
      AT_48,
      AT_40,
      AT_36,
      AT_32,
      AT_24,
      AT_18,
      AT_16,
      AT_12,
      Full,
      Other
    }

    // The nominal block widths in inches
    private enum NominalThickness
    {
      N_6,
      N_8,
      N_10,
      N_12,
    }

    #region Static

    /// <summary>
    /// Any value outside the declared members, such as an integer cast to BlockType, falls to
    /// "Unknown".
    /// </summary>
    public static string StringBlockType(BlockType type)
    {
      switch (type)
      {
        case BlockType.Concrete_Light:
          return "Light Weight";
        case BlockType.Concrete_Medium:
          return "Medium Weight";
        case BlockType.Concrete_Normal:
          return "Normal Weight";
        case BlockType.Clay:
          return "Clay";
        case BlockType.Other:
          return "Other";
        default:
          return "Unknown";
      }
    }

    /// <summary>
    /// Grout.Other has no case of its own and reaches the default, so it reads "Other" like any
    /// undeclared value.
    /// </summary>
    public static string StringGroutSpacing(Grout groutSpacing)
    {
      switch (groutSpacing)
      {
        case Grout.None:
          return "No grout";
        case Grout.AT_48:
          return "at 48\" o.c.";
        case Grout.AT_40:
          return "at 40\" o.c.";
        case Grout.AT_36:
          return "at 36\" o.c.";
        case Grout.AT_32:
          return "at 32\" o.c.";
        case Grout.AT_24:
          return "at 24\" o.c.";
        case Grout.AT_18:
          return "at 18\" o.c.";
        case Grout.AT_16:
          return "at 16\" o.c.";
        case Grout.AT_12:
          return "at 12\" o.c.";
        case Grout.Full:
          return "Fully grouted";
        default:
          return "Other";
      }
    }
    #endregion Static

    #region Private Fields

    private readonly string mName;
    private readonly double mFm;
    private readonly BlockType mType;
    private readonly Grout mGroutSpacing;
    #endregion Private Fields

    #region Constructor
    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="e"> The elastic modulus of the masonry (in N/m^2). </param>
    /// <param name="nu"> The Poisson's ratio of the masonry. </param>
    /// <param name="alpha"> The coefficient of thermal expansion of the masonry. </param>
    /// <param name="gamma"> The unit weight of the masonry. </param>
    /// <param name="name"> The name of the specific material. </param>
    /// <param name="fm"> the compressive strength of the masonry (in N/m^2). </param>
    /// <param name="category"> The type of masonry block </param>
    /// <param name="groutSpacing"> how often the block is grouted.  </param>
    /// <param name="isCustom"></param>
    public Masonry(
        double e,
        double nu,
        double alpha,
        double gamma,
        string name,
        double fm,
        BlockType category,
        Grout groutSpacing,
        bool isCustom)
        : base(e, nu, alpha, gamma, isCustom)
    {
      this.mName = name;
      this.mFm = fm;
      this.mType = category;
      this.mGroutSpacing = groutSpacing;
      // The name comes straight from the caller here, so an empty name is rejected only by this
      // check.
      string isValid = IsValid();
      if (isValid != null)
        throw new IXRARIXException(isValid);
    }

    /// <summary>
    /// A standard block: E, alpha and the wall weight follow from f'm, the block type and the grout
    /// spacing, and the name is built from them.
    /// </summary>
    public Masonry(double fm, BlockType category, Grout groutSpacing, bool isCustom)
        : base(CalcE(fm, category), 0.15, CalcAlpha(category), CalcGamma(category, groutSpacing), isCustom)
    {
      this.mFm = fm;
      this.mType = category;
      this.mGroutSpacing = groutSpacing;
      // BuildName reads Fm, Type and GroutSpacing through their properties, so it must run after
      // the three fields above are assigned.
      this.mName = BuildName();
      string isValid = IsValid();
      if (isValid != null)
        throw new IXRARIXException(isValid);
    }

    /// <summary>
    /// Parameterless Constructor
    /// </summary>
    public Masonry()
      : this(1.5, BlockType.Concrete_Normal, Grout.AT_48, false)
    {
    }

    #endregion


    /// <summary>
    /// Returns the default - normal weight block grouted at 48" o.c. with f'm of 1.5
    /// </summary>
    public static Masonry Default
    {
      get { return mDefault; }
    }

    public override IXRARIX.Data.Materials.Builders.MaterialBuilder ToBuilder()
    {
      return new Data.Materials.Builders.MasonryBuilder(this);
    }

    /// <summary>
    /// Example: f'm of 1.5 on concrete block gives 1.5 * 900 = 1350; on clay it gives 1.5 * 700 =
    /// 1050.
    /// </summary>
    private static double CalcE(double fm, BlockType type)
    {
      switch (type)
      {
        case BlockType.Clay:
          return fm * 700.0;
        default:
          return fm * 900.0;
      }
    }

    private static double CalcAlpha(BlockType type)
    {
      switch (type)
      {
        case BlockType.Clay:
          return 0.0000040;
        default:
          return 0.0000045;
      }
    }
    /// <summary>
    /// Clay is looked up directly in its own table; the concrete types go through
    /// ASCE7_AverageDensity, which chooses among the three concrete tables.
    /// </summary>
    private static double CalcGamma(BlockType type, Grout groutSpacing)
    {
      switch (type)
      {
        case BlockType.Clay:
          return mMDG_ClayWeight[groutSpacing].AverageDensity;

        default:
          // The concrete tables hold only None, 48, 40, 32, 24, 16 and Full. Spacings 36, 18, 12
          // and Other are missing and throw on lookup, and BlockType.Other throws a
          // IXRARIXException inside ASCE7_AverageDensity.
          return ASCE7_AverageDensity(type, groutSpacing);
      }
    }

    /// <summary>
    /// Example: Fm 1.5 becomes "1,500" under N0 formatting and "1500" once the comma is removed;
    /// "Normal Weight" loses "Weight" and is trimmed to "Normal", and AT_48 gives "48". The result
    /// is "1500_Normal_48".
    /// </summary>
    private string BuildName()
    {
      // Only commas are stripped, so a culture whose group separator is a different character
      // would leave it in the name.
      string fm = string.Format("{0:N0}", Fm * 1000).Replace(",", "");
      string type = StringBlockType(Type).Replace("Weight", "").Trim();
      string grout;
      switch (GroutSpacing)
      {
        case Grout.None:
          grout = "None";
          break;
        case Grout.AT_48:
          grout = "48";
          break;
        case Grout.AT_40:
          grout = "40";
          break;
        case Grout.AT_36:
          grout = "36";
          break;
        case Grout.AT_32:
          grout = "32";
          break;
        case Grout.AT_24:
          grout = "24";
          break;
        case Grout.AT_18:
          grout = "18";
          break;
        case Grout.AT_16:
          grout = "16";
          break;
        case Grout.AT_12:
          grout = "12";
          break;
        case Grout.Full:
          grout = "Full";
          break;
        case Grout.Other:
        default:
          grout = "Other";
          break;
      }
      return fm + "_" + type + "_" + grout;
    }

    #region Properties

    /// <summary>
    /// ID, ShortName and the tail of Path all return this one name, and IsSameMaterial compares it
    /// as well.
    /// </summary>
    public string ID
    {
      get { return mName; }
    }

    public double Fm
    {
      get { return mFm; }
    }

    [DisplayName("Block Type")]
    [Description("Categorizes the type of block used.")]
    public string DisplayBlockType { get { return StringBlockType(Type); } }

    public BlockType Type
    {
      get { return mType; }
    }

    [DisplayName("Grout Spacing")]
    [Description("How often are cells grouted?")]
    public string DisplayGroutSpacing { get { return StringGroutSpacing(GroutSpacing); } }

    /// <summary>
    /// Get the grout pattern of the masonry.
    /// </summary>
    public Grout GroutSpacing
    {
      get { return mGroutSpacing; }
    }
    #endregion

    #region others
    public override string Path
    {
      get { return base.Path + "\\Masonry\\" + ID; }
    }

    public override string ShortName
    {
      get
      { return ID; }
    }

    public override IXRARIXColor Color
    {
      get { return IXRARIXColor.Red; }
    }
    #endregion

    #region IsValid Functions

    /// <summary>
    ///   <para>Returns null if this Masonry object is a valid object; otherwise returns a string describing why the object is invalid.</para>
    /// </summary>
    /// <returns> A  System.String describing why this Masonry object is invalid.</returns>
    public override string IsValid()
    {
      // Masonry's own checks run only when the base checks pass, so a base message always wins and
      // at most one message is returned.
      string mp = base.IsValid();
      if (mp == null)
      {
        if (Fm <= 0)
          return "f'm must be positive";
        if (string.IsNullOrEmpty(ID))
          return "Name cannot be null or empty";
      }
      return mp;
    }
    #endregion IsValid Functions
    public override bool IsSameMaterial(Material mat)
    {
      if (!base.IsSameMaterial(mat))
        return false;

      // A non-Masonry material fails the cast and compares unequal even if the base properties
      // match.
      Masonry other = mat as Masonry;
      if (other == null)
        return false;

      if (!string.Equals(ID, other.ID))
        return false;

      // f'm goes through DoubleUtility.Equals while the enums and the name are compared exactly.
      if (!DoubleUtility.Equals(Fm, other.Fm))
        return false;

      if (Type != other.Type)
        return false;

      if (GroutSpacing != other.GroutSpacing)
        return false;

      return true;
    }

    /// <summary>
    /// Test method to print out detailed weight statistics
    /// </summary>
    public static void PrintAverages()
    {
      // These spacings are exactly the keys filled in each concrete table, so every lookup in the
      // loops below finds its row.
      Grout[] asceGroutOptions = new[]
      {
				Grout.None,
        Grout.AT_48,
        Grout.AT_40,
        Grout.AT_32,
        Grout.AT_24,
        Grout.AT_16,
        Grout.Full
      };

      // These are exactly the keys filled in the clay table, which differ from the concrete set.
      Grout[] mdgGroutOptions = new[]
      {
				Grout.None,
        Grout.AT_48,
        Grout.AT_36,
        Grout.AT_24,
        Grout.AT_18,
        Grout.AT_12,
        Grout.Full
      };

      // The report goes to a fixed local file path, which is overwritten on each call.
      string path = @"c:\users\jdoe\desktop\masonryWeights.txt";
      using (var stream = new StreamWriter(path))
      {
        stream.WriteLine("Light Weight");
        foreach (Grout key in asceGroutOptions)
        {
          Row row = mASCE7_LightWeight[key];
          stream.WriteLine(string.Format("{0}: {1}", key, row.PrintStats()));
        }

        stream.WriteLine("Medium Weight");
        foreach (Grout key in asceGroutOptions)
        {
          Row row = mASCE7_MediumWeight[key];
          stream.WriteLine(string.Format("{0}: {1}", key, row.PrintStats()));
        }

        stream.WriteLine("Normal Weight");
        foreach (Grout key in asceGroutOptions)
        {
          Row row = mASCE7_NormalWeight[key];
          stream.WriteLine(string.Format("{0}: {1}", key, row.PrintStats()));
        }

        stream.WriteLine("Clay");
        foreach (Grout key in mdgGroutOptions)
        {
          Row row = mMDG_ClayWeight[key];
          stream.WriteLine(string.Format("{0}: {1}", key, row.PrintStats()));
        }
      }

      // Starting a process on the finished report file opens it once the writer has been closed by
      // the using block.
      new System.Diagnostics.Process() { StartInfo = new System.Diagnostics.ProcessStartInfo(path) }.Start();
    }

    /// <summary>
    /// Private helper - looks up the correct weight based on block type and grouting
    /// </summary>
    private static double ASCE7_AverageDensity(BlockType type, Grout groutSpacing)
    {
      // Only the three concrete block types map to a table; clay is handled by its caller and
      // never reaches this switch.
      Table table;
      switch (type)
      {
        case BlockType.Concrete_Light:
          table = mASCE7_LightWeight;
          break;
        case BlockType.Concrete_Medium:
          table = mASCE7_MediumWeight;
          break;
        case BlockType.Concrete_Normal:
          table = mASCE7_NormalWeight;
          break;
        default:
          throw new IXRARIXException("Bad BlockType in ASCE7_AverageDensity");
      }
      // Indexing a grout spacing that the table was never given throws the dictionary's
      // KeyNotFoundException.
      return table[groutSpacing].AverageDensity;
    }

    #region Lookup tables

    // row: wall weight for nominal block thickness 6" through 12" respectively
    private class Row
    {
      /// <summary>
      /// Filled once in the constructor with all four nominal widths, so every width lookup and
      /// every statistic sees four values.
      /// </summary>
      private Dictionary<NominalThickness, double> mValues;
      public Row(double v6, double v8, double v10, double v12)
      {
        mValues = new Dictionary<NominalThickness, double>();
        mValues[NominalThickness.N_6] = v6;
        mValues[NominalThickness.N_8] = v8;
        mValues[NominalThickness.N_10] = v10;
        mValues[NominalThickness.N_12] = v12;
      }

      public double this[NominalThickness t]
      {
        get { return mValues[t]; }
      }

      /// <summary>
      /// Average, Max and Min all work on the four converted densities, not on the raw wall
      /// weights.
      /// </summary>
      public double AverageDensity => Densities.Average();
      public double MaxDensity => Densities.Max();
      public double MinDensity => Densities.Min();

      private IEnumerable<double> Densities =>
          mValues.Keys.Select(v => Density(v));

      public double Density(NominalThickness nomT)
      {
        // The stored wall weight is divided by 144 and by 1000 and then by the actual thickness.
        // For the normal-weight 48" row, 36 / 144 / 1000 = 0.00025, and 0.00025 / 5.625 ≈ 4.44e-5.
        double weight = mValues[nomT] / 144.0 / 1000.0;
        double thickness = Thickness(nomT);
        return weight / thickness;
      }

      /// <summary>
      /// Print the statistics of a row as a string
      /// </summary>
      public string PrintStats()
      {
        return string.Format(
            "Average = {0}, Maximum = {1}, Minimum = {2}, Error = {3}, %Error = {4:P1}",
            PrintDensity(AverageDensity),
            PrintDensity(MaxDensity),
            PrintDensity(MinDensity),
            PrintDensity(ErrorFromAverage),
            ErrorFromAverage / AverageDensity
            );
      }

      /// <summary>
      /// The larger distance from the average to either extreme. For the normal-weight 48" row the
      /// densities run about 3.94e-5 to 4.44e-5 around an average of 4.195e-5, so the result is
      /// about 0.252e-5, roughly 6.0% of the average.
      /// </summary>
      private double ErrorFromAverage
      {
        get
        {
          // Find error from average
          double e1 = AverageDensity - MinDensity;
          double e2 = MaxDensity - AverageDensity;
          return Math.Max(e1, e2);
        }
      }
      private string PrintDensity(double value)
      {
        // One decimal place is requested and the unit label is left off, so the printed numbers
        // depend on the current display unit for density.
        return Unit.show(ETUnit.DENSITY_UNIT, value, ETUnitFormat.NICE_UNIT, 1, ETShowUnit.NO_UNIT);
      }
    }

    // a table of density values, for various levels of grouting
    private class Table
    {
      private Dictionary<Grout, Row> mValues;
      /// <summary>
      /// The setter adds or replaces the row for a spacing; the getter throws for a spacing that
      /// was never set.
      /// </summary>
      public Row this[Grout groutSpacing]
      {
        get { return mValues[groutSpacing]; }
        set { mValues[groutSpacing] = value; }
      }

      public double this[Grout groutSpacing, NominalThickness t]
      {
        get { return mValues[groutSpacing][t]; }
      }

      /// <summary>
      /// Constructor
      /// </summary>
      public Table()
      {
        mValues = new Dictionary<Grout, Row>();
      }
    }

    private static Table mASCE7_NormalWeight = MakeASCE7_NormalWeight();
    private static Table mASCE7_MediumWeight = MakeASCE7_MediumWeight();
    private static Table mASCE7_LightWeight = MakeASCE7_LightWeight();
    private static Table mMDG_ClayWeight = MakeMDG_ClayWeight();
    /// <summary>
    /// Static fields initialize in text order, and constructing the default calls CalcGamma, which
    /// reads the four tables above, so this line has to stay below them.
    /// </summary>
    private static readonly Masonry mDefault = new Masonry();

    /// <summary>
    /// Missing here are AT_36, AT_18, AT_12 and Other; the medium and light tables below use the
    /// same seven keys.
    /// </summary>
    private static Table MakeASCE7_NormalWeight()
    {
      Table t = new Table();
      t[Grout.None] = new Row(30, 39, 47, 54);
      t[Grout.AT_48] = new Row(36, 47, 57, 66);
      t[Grout.AT_40] = new Row(37, 48, 59, 69);
      t[Grout.AT_32] = new Row(38, 50, 62, 72);
      t[Grout.AT_24] = new Row(41, 54, 67, 78);
      t[Grout.AT_16] = new Row(46, 61, 76, 90);
      t[Grout.Full] = new Row(62, 83, 105, 127);
      return t;
    }

    private static Table MakeASCE7_MediumWeight()
    {
      Table t = new Table();
      t[Grout.None] = new Row(28, 36, 44, 50);
      t[Grout.AT_48] = new Row(33, 44, 54, 62);
      t[Grout.AT_40] = new Row(34, 45, 56, 65);
      t[Grout.AT_32] = new Row(36, 47, 58, 68);
      t[Grout.AT_24] = new Row(39, 51, 63, 75);
      t[Grout.AT_16] = new Row(44, 59, 73, 87);
      t[Grout.Full] = new Row(59, 81, 102, 123);
      return t;
    }

    private static Table MakeASCE7_LightWeight()
    {
      Table t = new Table();
      t[Grout.None] = new Row(24, 31, 37, 43);
      t[Grout.AT_48] = new Row(29, 38, 47, 55);
      t[Grout.AT_40] = new Row(30, 40, 49, 57);
      t[Grout.AT_32] = new Row(32, 42, 52, 61);
      t[Grout.AT_24] = new Row(34, 46, 57, 67);
      t[Grout.AT_16] = new Row(40, 53, 66, 79);
      t[Grout.Full] = new Row(55, 75, 95, 115);
      return t;
    }

    /// <summary>
    /// This table holds 36, 18 and 12 instead of the concrete tables' 40, 32 and 16, so the two
    /// sets of keys are not interchangeable.
    /// </summary>
    private static Table MakeMDG_ClayWeight()
    {
      Table t = new Table();
      t[Grout.None] = new Row(27.6, 35.7, 43.3, 49.7);
      t[Grout.AT_48] = new Row(32.1, 42, 51.5, 60);
      t[Grout.AT_36] = new Row(33.5, 44.1, 54.3, 63.5);
      t[Grout.AT_24] = new Row(36.5, 48.3, 59.8, 70.4);
      t[Grout.AT_18] = new Row(39.5, 52.5, 65.3, 77.3);
      t[Grout.AT_12] = new Row(45.5, 61, 76.3, 91.2);
      t[Grout.Full] = new Row(63.3, 85.8, 107.8, 130.8);
      return t;
    }

    /// <summary>
    /// Each actual thickness is 0.375 in. less than its nominal width, for example 7.625 for the 8"
    /// block. Row.Density divides by this value.
    /// </summary>
    private static double Thickness(NominalThickness nomT)
    {
      switch (nomT)
      {
        case NominalThickness.N_6:
          return 5.625;
        case NominalThickness.N_8:
          return 7.625;
        case NominalThickness.N_10:
          return 9.625;
        case NominalThickness.N_12:
          return 11.625;
        default:
          return 0.0;
      }
    }
    #endregion
  }
}
