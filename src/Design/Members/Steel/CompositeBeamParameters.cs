using IXRARIX.Core.Engineering.Results;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Units;
using IXRARIX.Core.Utility;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.Linq;

namespace IXRARIX.Design.Members.Steel
{
  using Data.Preferences;

  /// <summary>
  /// All of the parameters that can be defined by the user to define a composite beam.
  /// All of the properties are immutable, which allows statically defined defaults (for e.g. preferences) to be stored
  /// and used. With* methods provide a similar interface to using properties, but create a cheap copy with the new
  /// value.
  /// </summary>
  public sealed class CompositeBeamParameters
  {
    /// <summary>
    /// The arguments follow the private constructor's order: beam spacing, rib height, rib width,
    /// rib spacing, deck weight, deck type, edge distance, Fc, construction type, spandrel, slab
    /// thickness, studs, concrete weight. Changing that order silently reassigns these values.
    /// </summary>
    static readonly CompositeBeamParameters sDefault = new CompositeBeamParameters(120, 1.5, 2.125, 6, 1.16e-5, MetalDeck.None, 18, 4, CompositeConstructionType.Shored, false, 6, StudParameters.Default, ConcreteWeight.N150);

    /// <summary>
    /// Returns the default composite beam parameters
    /// </summary>
    public static CompositeBeamParameters Default => sDefault;

    static readonly PhysicalPreference DefaultSlabFc = new PhysicalPreference("Slab F'c", 4, ETUnit.STRESS_UNIT, .1f, 20f, -1);

    static readonly PhysicalPreference DefaultSlabThickness = new PhysicalPreference("Slab Thickness", 6, ETUnit.LENGTH_SMALL_UNIT, 2, 100, -1);

    static readonly PhysicalPreference DefaultBeamSpacing = new PhysicalPreference("Beam Spacing", 120, ETUnit.LENGTH_LARGE_UNIT, 1, 1200, -1);

    /// <summary>
    /// The option names come from the MetalDeck enum, so adding, removing or reordering enum
    /// members changes which deck a stored option index selects.
    /// </summary>
    static readonly OptionPreference DefaultDeckType = new OptionPreference("Metal Deck Type", 0, Enum.GetNames(typeof(MetalDeck)));

    /// <summary>
    /// Returns the set of all relevant preferences for composite beam design
    /// </summary>
    public static readonly IEnumerable<IPreferenceItem> CompositeBeamPreferences = ImmutableList.Create<IPreferenceItem>(DefaultSlabFc, DefaultSlabThickness, DefaultBeamSpacing, DefaultDeckType).AddRange(StudParameters.StudPreferences);

    /// <summary>
    /// Return parameters with all preferences set.
    /// </summary>
    public static CompositeBeamParameters GetPrefered()
    {
      // Preferences are applied and then the whole result is validated. If any stored preference
      // makes the set invalid, every preference is dropped and Default is returned, not only the
      // bad one.
      return InternalGetPrefered().Map(x => (x.IsValid() == null) ? x : CompositeBeamParameters.Default);
    }

    static CompositeBeamParameters InternalGetPrefered()
    {
      // The preferences supply Fc, slab thickness, beam spacing, deck type and studs. All other
      // fields keep their values from Default.
      return CompositeBeamParameters.Default
        .WithFc(CompositeBeamParameters.DefaultSlabFc.DoubleValue)
        .WithSlabThickness(CompositeBeamParameters.DefaultSlabThickness.DoubleValue)
        .WithBeamSpacing(CompositeBeamParameters.DefaultBeamSpacing.DoubleValue)
        .WithDeckType((MetalDeck)CompositeBeamParameters.DefaultDeckType.CurrentOption)
        .WithStuds(StudParameters.GetPrefered());
    }

    readonly double mBeamSpacing;
    readonly double mDeckRibHeight;
    readonly double mDeckRibWidth;
    readonly double mDeckRibSpacing;
    readonly double mDeckWeight;
    readonly MetalDeck mDeckType;
    readonly double mEdgeDistance;
    readonly double mFc;
    readonly CompositeConstructionType mConstructionType;
    readonly bool mIsSpandrel;
    readonly double mSlabThickness;
    readonly StudParameters mStuds;
    readonly ConcreteWeight mConcreteWeight;

    CompositeBeamParameters(double beamSpacing,
                            double deckRibHeight,
                            double deckRibWidth,
                            double deckRibSpacing,
                            double deckWeight,
                            MetalDeck deckType,
                            double edgeDistance,
                            double fc,
                            CompositeConstructionType constructionType,
                            bool isSpandrel,
                            double slabThickness,
                            StudParameters studs,
                            ConcreteWeight concreteWeight)
    {
      this.mBeamSpacing = beamSpacing;
      this.mDeckRibHeight = deckRibHeight;
      this.mDeckRibWidth = deckRibWidth;
      this.mDeckRibSpacing = deckRibSpacing;
      this.mDeckWeight = deckWeight;
      this.mDeckType = deckType;
      this.mEdgeDistance = edgeDistance;
      this.mFc = fc;
      this.mConstructionType = constructionType;
      this.mIsSpandrel = isSpandrel;
      this.mSlabThickness = slabThickness;
      this.mStuds = studs;
      this.mConcreteWeight = concreteWeight;
    }

    /// <summary>
    /// Distance between beams.
    /// </summary>
    public double BeamSpacing => this.mBeamSpacing;

    /// <summary>
    /// The height of the metal deck ribs
    /// </summary>
    public double DeckRibHeight => this.mDeckRibHeight;

    /// <summary>
    /// The width of the metal deck ribs (parallel to the beams)
    /// </summary>
    public double DeckRibWidth => this.mDeckRibWidth;

    /// <summary>
    /// The spacing of the metal deck ribs (perpendicular to the beams)
    /// </summary>
    public double DeckRibSpacing => this.mDeckRibSpacing;

    /// <summary>
    /// The weight of the deck per area.
    /// </summary>
    public double DeckWeight => this.mDeckWeight;

    /// <summary>
    /// The type of metal deck.
    /// </summary>
    public MetalDeck DeckType => this.mDeckType;

    /// <summary>
    /// Distance from edge of cleat/bottom flage to center of stud
    /// </summary>
    public double EdgeDistance => this.mEdgeDistance;

    /// <summary>
    /// The ultimate compressive strength of the concrete in slab.
    /// </summary>
    public double Fc => this.mFc;

    /// <summary>
    /// Construction method.
    /// </summary>
    public CompositeConstructionType ConstructionType => this.mConstructionType;

    /// <summary>
    /// Whether or not shear connectors are used over spandrel beams (these the top flange of the steal beams is in line with the top of the slab)
    /// </summary>
    public bool IsSpandrel => this.mIsSpandrel;

    /// <summary>
    /// Height of the slab.
    /// </summary>
    public double SlabThickness => this.mSlabThickness;

    /// <summary>
    /// Stud arrangement and parameters.
    /// </summary>
    public StudParameters Studs => this.mStuds;

    /// <summary>
    /// Weight of the cured concrete
    /// </summary>
    public ConcreteWeight ConcreteWeight => this.mConcreteWeight;

    /// <summary>
    /// Concrete modulus of elasticity.
    /// </summary>
    public double ConcreteModulus => 33 * Math.Pow(SteelParameterEnums.PCF(this.ConcreteWeight), 1.5) * Math.Sqrt(1000 * Fc) / 1000; // ksi

    #region With
    /// <summary>
    /// Returns a copy of the object with the specified parameter updated.
    /// </summary>
    public CompositeBeamParameters WithBeamSpacing(double beamSpacing) => new CompositeBeamParameters(beamSpacing, DeckRibHeight, DeckRibWidth, DeckRibSpacing, DeckWeight, DeckType, EdgeDistance, Fc, ConstructionType, IsSpandrel, SlabThickness, Studs, ConcreteWeight);

    /// <summary>
    /// Returns a copy of the object with the specified parameter updated.
    /// </summary>
    public CompositeBeamParameters WithDeckRibHeight(double deckRibHeight) => new CompositeBeamParameters(BeamSpacing, deckRibHeight, DeckRibWidth, DeckRibSpacing, DeckWeight, DeckType, EdgeDistance, Fc, ConstructionType, IsSpandrel, SlabThickness, Studs, ConcreteWeight);

    /// <summary>
    /// Returns a copy of the object with the specified parameter updated.
    /// </summary>
    public CompositeBeamParameters WithDeckRibWidth(double deckRibWidth) => new CompositeBeamParameters(BeamSpacing, DeckRibHeight, deckRibWidth, DeckRibSpacing, DeckWeight, DeckType, EdgeDistance, Fc, ConstructionType, IsSpandrel, SlabThickness, Studs, ConcreteWeight);

    /// <summary>
    /// Returns a copy of the object with the specified parameter updated.
    /// </summary>
    public CompositeBeamParameters WithDeckRibSpacing(double deckRibSpacing) => new CompositeBeamParameters(BeamSpacing, DeckRibHeight, DeckRibWidth, deckRibSpacing, DeckWeight, DeckType, EdgeDistance, Fc, ConstructionType, IsSpandrel, SlabThickness, Studs, ConcreteWeight);

    /// <summary>
    /// Returns a copy of the object with the specified parameter updated.
    /// </summary>
    public CompositeBeamParameters WithDeckWeight(double deckWeight) => new CompositeBeamParameters(BeamSpacing, DeckRibHeight, DeckRibWidth, DeckRibSpacing, deckWeight, DeckType, EdgeDistance, Fc, ConstructionType, IsSpandrel, SlabThickness, Studs, ConcreteWeight);

    /// <summary>
    /// Returns a copy of the object with the specified parameter updated.
    /// </summary>
    public CompositeBeamParameters WithDeckType(MetalDeck deckType) => new CompositeBeamParameters(BeamSpacing, DeckRibHeight, DeckRibWidth, DeckRibSpacing, DeckWeight, deckType, EdgeDistance, Fc, ConstructionType, IsSpandrel, SlabThickness, Studs, ConcreteWeight);

    /// <summary>
    /// Returns a copy of the object with the specified parameter updated.
    /// </summary>
    public CompositeBeamParameters WithEdgeDistance(double edgeDistance) => new CompositeBeamParameters(BeamSpacing, DeckRibHeight, DeckRibWidth, DeckRibSpacing, DeckWeight, DeckType, edgeDistance, Fc, ConstructionType, IsSpandrel, SlabThickness, Studs, ConcreteWeight);

    /// <summary>
    /// Returns a copy of the object with the specified parameter updated.
    /// </summary>
    public CompositeBeamParameters WithFc(double fc) => new CompositeBeamParameters(BeamSpacing, DeckRibHeight, DeckRibWidth, DeckRibSpacing, DeckWeight, DeckType, EdgeDistance, fc, ConstructionType, IsSpandrel, SlabThickness, Studs, ConcreteWeight);

    /// <summary>
    /// Returns a copy of the object with the specified parameter updated.
    /// </summary>
    public CompositeBeamParameters WithConstructionType(CompositeConstructionType constructionType) => new CompositeBeamParameters(BeamSpacing, DeckRibHeight, DeckRibWidth, DeckRibSpacing, DeckWeight, DeckType, EdgeDistance, Fc, constructionType, IsSpandrel, SlabThickness, Studs, ConcreteWeight);

    /// <summary>
    /// Returns a copy of the object with the specified parameter updated.
    /// </summary>
    public CompositeBeamParameters WithIsSpandrel(bool isSpandrel) => new CompositeBeamParameters(BeamSpacing, DeckRibHeight, DeckRibWidth, DeckRibSpacing, DeckWeight, DeckType, EdgeDistance, Fc, ConstructionType, isSpandrel, SlabThickness, Studs, ConcreteWeight);

    /// <summary>
    /// Returns a copy of the object with the specified parameter updated.
    /// </summary>
    public CompositeBeamParameters WithSlabThickness(double slabThickness) => new CompositeBeamParameters(BeamSpacing, DeckRibHeight, DeckRibWidth, DeckRibSpacing, DeckWeight, DeckType, EdgeDistance, Fc, ConstructionType, IsSpandrel, slabThickness, Studs, ConcreteWeight);

    /// <summary>
    /// Returns a copy of the object with the specified parameter updated.
    /// </summary>
    public CompositeBeamParameters WithStuds(StudParameters studs) => new CompositeBeamParameters(BeamSpacing, DeckRibHeight, DeckRibWidth, DeckRibSpacing, DeckWeight, DeckType, EdgeDistance, Fc, ConstructionType, IsSpandrel, SlabThickness, studs, ConcreteWeight);

    /// <summary>
    /// Returns a copy of the object with the specified parameter updated.
    /// </summary>
    public CompositeBeamParameters WithConcreteWeight(ConcreteWeight conceteWeight) => new CompositeBeamParameters(BeamSpacing, DeckRibHeight, DeckRibWidth, DeckRibSpacing, DeckWeight, DeckType, EdgeDistance, Fc, ConstructionType, IsSpandrel, SlabThickness, Studs, conceteWeight);
    #endregion

    /// <summary>
    /// Returns null if parameters are valid (or a string describing what is invalid otherwise) 
    /// </summary>
    public string IsValid()
    {
      if (BeamSpacing <= 0) return "Beam spacing must be positive.";

      if (DeckRibHeight <= 0) return "Deck rib height must be positive.";
      if (DeckRibWidth <= 0) return "Deck rib width must be positive.";
      // Rib spacing may equal rib width but may not be smaller. Spacing is not separately required
      // to be positive, because rib width is already known to be positive at this point.
      if (DeckRibSpacing < DeckRibWidth) return "Deck rib spacing cannot be less than the rib width.";
      if (DeckWeight < 0) return "Deck weight cannot be negative.";

      if (EdgeDistance <= 0) return "Spandrel overhang (edge distance) must be positive.";

      if (Fc <= 0) return "Concrete F'c must be positive.";

      if (SlabThickness <= 0) return "Slab thickness must be positive.";

      // This checks the concrete weight through its PCF value rather than through the enum itself.
      if (SteelParameterEnums.PCF(ConcreteWeight) <= 0) return "Concrete weight must be positive.";

      // Stud checks run last, so a stud error is reported only when every slab and deck value
      // passes. A null result means everything is valid.
      return Studs.IsValid();
    }

    /// <summary>
    /// Writes the composite beam design parameters to a BinaryWriter
    /// </summary>
    public void Write(BinaryWriter stream)
    {
      // The same version number is written at the start and at the end so the reader can check
      // that it consumed exactly this record. Both values and the one passed to CheckVersion must
      // change together.
      stream.Write(20190722);

      stream.Write(BeamSpacing);

      stream.Write(DeckRibHeight);
      stream.Write(DeckRibWidth);
      stream.Write(DeckRibSpacing);
      stream.Write(DeckWeight);
      // DeckType and ConcreteWeight are stored as Int16 but ConstructionType as Int32. The reader
      // uses ReadInt16 and ReadInt32 to match, so these widths must not be changed alone.
      stream.Write((short)DeckType);

      stream.Write(EdgeDistance);

      stream.Write(Fc);
      stream.Write((int)ConstructionType);
      stream.Write(IsSpandrel);
      stream.Write(SlabThickness);

      // The studs serialize themselves between SlabThickness and ConcreteWeight. The constructor
      // reads them at the same point for current versions.
      Studs.Write(stream);
      stream.Write((short)ConcreteWeight);

      stream.Write(20190722);
    }

    /// <summary>
    /// Reads the object from the stream
    /// </summary>
    public CompositeBeamParameters(BinaryReader stream, IReadReference project)
    {
      // The version read here controls every conditional read below. Any field added to Write
      // needs a matching version bump and a guarded read here.
      var version = ReadFile.CheckVersion(stream, "CompositeBeamParameters", 20190722);

      mBeamSpacing = stream.ReadDouble();

      mDeckRibHeight = stream.ReadDouble();
      mDeckRibWidth = stream.ReadDouble();
      // Files older than version 20190722 have no rib spacing field, so 12 is used and nothing is
      // consumed from the stream. Reading a double here for an older file would shift every field
      // that follows.
      mDeckRibSpacing = version >= 20190722 ? stream.ReadDouble() : 12;
      // The deck weight field exists only from version 20190718 on. Older files load with a deck
      // weight of zero.
      mDeckWeight = version >= 20190718 ? stream.ReadDouble() : 0;
      mDeckType = (MetalDeck)stream.ReadInt16();

      mEdgeDistance = stream.ReadDouble();

      mFc = stream.ReadDouble();
      // Files older than version 20190709 stored a single bool here rather than an int. A true
      // value maps to Shored and false to Unshored, so this branch must read a bool, not an Int32,
      // or every later field is misaligned.
      mConstructionType = version >= 20190709 ? (CompositeConstructionType)stream.ReadInt32() : (stream.ReadBoolean() ? CompositeConstructionType.Shored : CompositeConstructionType.Unshored_Approximate);
      mIsSpandrel = stream.ReadBoolean();
      mSlabThickness = stream.ReadDouble();

      // Before version 20190507 the stud settings were five loose fields, a double, a double, a
      // double, an Int32 and an Int16, in that order. They are read in that order and laid over
      // StudParameters.Default, and the warning asks the user to review the converted studs.
      if (version < 20190507)
      {
        project.SetWarning("Composite beam design parameters (e.g. stud layout) has changed significantly. Design groups have been maintained, but stud parameters should be reviewed in the Design View tab.");
        var ctr = stream.ReadDouble();
        var fu = stream.ReadDouble();
        var length = stream.ReadDouble();
        var nr = stream.ReadInt32();
        Stud type = (Stud)stream.ReadInt16();
        mStuds = StudParameters.Default.WithEMidHt(ctr).WithFu(fu).WithLength(length).WithNr(nr).WithType(type);
      }
      else
        mStuds = new StudParameters(stream);
      mConcreteWeight = (ConcreteWeight)stream.ReadInt16();

      // This reads the trailing version marker that Write emits last. It only matches if every
      // field in between was read with the right size.
      ReadFile.DoubleCheckVersion(stream, version);
    }

    /// <summary>
    /// See Object.Equals()
    /// </summary>
    public override bool Equals(object obj)
    {
      return Equals(obj as CompositeBeamParameters);
    }

    /// <summary>
    /// See Object.GetHashCode()
    /// </summary>
    public override int GetHashCode()
    {
      // Only DeckType is hashed. Equals compares doubles through DoubleUtility, which may treat
      // close values as equal, so hashing those doubles could break the rule that equal objects
      // share a hash.
      return DeckType.GetHashCode();
    }

    /// <summary>
    /// Compares all parameters for equality.
    /// </summary>
    public bool Equals(CompositeBeamParameters other)
    {
      // Studs are compared with ==, so StudParameters equality decides this term.
      return other != null &&
              DoubleUtility.Equals(this.BeamSpacing, other.BeamSpacing) &&
              DoubleUtility.Equals(this.DeckRibHeight, other.DeckRibHeight) &&
              DoubleUtility.Equals(this.DeckRibWidth, other.DeckRibWidth) &&
              DoubleUtility.Equals(this.DeckRibSpacing, other.DeckRibSpacing) &&
              DoubleUtility.Equals(this.DeckWeight, other.DeckWeight) &&
              this.DeckType == other.DeckType &&
              DoubleUtility.Equals(this.EdgeDistance, other.EdgeDistance) &&
              DoubleUtility.Equals(this.Fc, other.Fc) &&
              this.ConstructionType == other.ConstructionType &&
              this.IsSpandrel == other.IsSpandrel &&
              DoubleUtility.Equals(this.SlabThickness, other.SlabThickness) &&
              this.Studs == other.Studs &&
              this.ConcreteWeight == other.ConcreteWeight;
    }

    /// <summary>
    /// Equality operator, compares all parameters.
    /// </summary>
    public static bool operator ==(CompositeBeamParameters x, CompositeBeamParameters y)
    {
      // The reference check handles both operands being null. The next line then rules out exactly
      // one null before calling Equals.
      if (ReferenceEquals(x, y)) return true;
      if (ReferenceEquals(x, null) || ReferenceEquals(y, null)) return false;
      return x.Equals(y);
    }

    /// <summary>
    /// Inequality operator, compares all parameters.
    /// </summary>
    public static bool operator !=(CompositeBeamParameters x, CompositeBeamParameters y)
    {
      return !(x == y);
    }
  }

  /// <summary>
  /// The twist of a beam and its first three derivatives at a point along the beam
  /// </summary>
  public class TwistSet
  {
    /// <summary>
    /// Constructor
    /// </summary>
    public TwistSet(double phi, double phi1, double phi2, double phi3)
    {
      this.mPhi = phi;
      this.mPhi1 = phi1;
      this.mPhi2 = phi2;
      this.mPhi3 = phi3;
    }

    readonly double mPhi;
    readonly double mPhi1;
    readonly double mPhi2;
    readonly double mPhi3;

    /// <summary>
    /// The twist in radians
    /// </summary>
    public double Phi => this.mPhi;

    /// <summary>
    /// The derivative (with respect to x) of the twist in radians per x
    /// </summary>
    public double Phi1 => this.mPhi1;

    /// <summary>
    /// The second derivative (with respect to x) of the twist in radians per x^2
    /// </summary>
    public double Phi2 => this.mPhi2;

    /// <summary>
    /// The third derivative (with respect to x) of the twist in radians per x^3
    /// </summary>
    public double Phi3 => this.mPhi3;
  }

  /// <summary>
  /// Solution for one of three displacements of a beam in any direction (x, y or torsion)
  /// </summary>
  public sealed class TorsionSolution : ILineResult<Twist>
  {
    readonly ImmutableDictionary<Twist, ImmutableList<double>> mPhi; // in radians and derivatives
    readonly double mLength; // Beam length in inches
    readonly int mLocations; // Locations

    /// <summary>
    /// Solution for one of three displacements of a beam in any direction (X, Y or Torsion)
    /// </summary>
    public TorsionSolution(double[][] phi, int locations, double length) // four vectors of size num, one for each derivative of phi
    {
      // Jagged input gives four arrays, one each for Phi, Phi1, Phi2 and Phi3, in that order. Only
      // phi[0] is checked against locations, so the derivative arrays are assumed to have the same
      // length.
      Debugging.AssertObject(phi, "phi sent to TorsionSolution");
      Debugging.AssertCondition(phi.Length == 4, "phi wrong size in TorsionSolution");
      Debugging.AssertCondition(phi[0].Length == locations, "phi and locations don't match in TorsionSolution");
      Debugging.AssertCondition(locations > 0, "locations must be positive in TorsionSolution");
      Debugging.AssertCondition(length > 0, "length must be greater than zero in TorsionSolution");

      // Each derivative array is copied into an immutable list, so later changes to the caller's
      // arrays do not affect this solution.
      this.mPhi = ImmutableDictionary.CreateBuilder<Twist, ImmutableList<double>>()
        .Tee(b => b.Add(Twist.Phi, phi[0].ToImmutableList()))
        .Tee(b => b.Add(Twist.Phi1, phi[1].ToImmutableList()))
        .Tee(b => b.Add(Twist.Phi2, phi[2].ToImmutableList()))
        .Tee(b => b.Add(Twist.Phi3, phi[3].ToImmutableList()))
        .ToImmutableDictionary();
      this.mLength = length;
      this.mLocations = locations;
    }

    TorsionSolution(ImmutableDictionary<Twist, ImmutableList<double>> phi, int locations, double length) // four vectors of size num, one for each derivative of phi
    {
      Debugging.AssertObject(phi, "phi sent to TorsionSolution");
      Debugging.AssertCondition(phi.Count == 4, "phi wrong size in TorsionSolution");
      Debugging.AssertCondition(phi[Twist.Phi].Count == locations, "phi and locations don't match in TorsionSolution");
      Debugging.AssertCondition(locations > 0, "locations must be positive in TorsionSolution");
      Debugging.AssertCondition(length > 0, "length must be greater than zero in TorsionSolution");

      this.mPhi = phi;
      this.mLength = length;
      this.mLocations = locations;
    }

    /// <summary>
    /// Creates a new object with all values set to zero
    /// </summary>
    public static TorsionSolution AllZeros(int locations, double length)
    {
      Debugging.AssertCondition(locations > 0, "locations must be positive in TorsionSolution.AllZeros");
      Debugging.AssertCondition(length > 0, "length must be greater than zero in TorsionSolution.AllZeros");

      // One zero list is shared by all four derivatives. This is possible only because the lists
      // are immutable.
      var zeros = Enumerable.Repeat(0.0, locations).ToImmutableList();
      return new TorsionSolution(ImmutableDictionary.CreateBuilder<Twist, ImmutableList<double>>()
          .Tee(b => b.Add(Twist.Phi, zeros))
          .Tee(b => b.Add(Twist.Phi1, zeros))
          .Tee(b => b.Add(Twist.Phi2, zeros))
          .Tee(b => b.Add(Twist.Phi3, zeros))
          .ToImmutableDictionary(), locations, length);
    }

    /// <summary>
    /// Returns a copy of the object with the values reversed at each location
    /// This is useful when you solve for the reverse direction
    /// </summary>
    public TorsionSolution Reversed()
    {
      var builder = ImmutableDictionary.CreateBuilder<Twist, ImmutableList<double>>();
      foreach (var key in mPhi.Keys)
        builder[key] = mPhi[key].Reverse().ToImmutableList();
      return new TorsionSolution(builder.ToImmutableDictionary(), Locations, Length);
    }

    /// <summary>
    /// Gets the value for the specified derivative at a particular location
    /// </summary>
    public double this[Twist derivative, int location] => mPhi[derivative][location];

    /// <summary>
    /// Calculates the linearly interpolated value at an arbitrary point along the beam
    /// </summary>
    public double Phi(Twist derivative, double offset) => this.ValueAtOffset(derivative, offset);

    /// <summary>
    /// The twist and its first three derivatives at the specified offset along the beam
    /// </summary>
    public TwistSet TwistSet(double offset) => new TwistSet(Phi(Twist.Phi, offset), Phi(Twist.Phi1, offset), Phi(Twist.Phi2, offset), Phi(Twist.Phi3, offset));

    /// <summary>
    /// The length of the beam
    /// </summary>
    public double Length => this.mLength;

    /// <summary>
    /// Gets the number of locations along the beam
    /// </summary>
    public int Locations => this.mLocations;

    /// <summary>
    /// Returns the location of a particular location, from 0 to Length
    /// </summary>
    public double Offset(int location) => this.EvenlySpacedOffset(location);

    /// <summary>
    /// No source location is tracked for torsion results, so Unknown is always returned.
    /// </summary>
    IWhen ILineResult<Twist>.When(Twist derivative, int location)
    {
      return StringWhen.Unknown;
    }

    /// <summary>
    /// Returns a Report representation of the torsion result at the specified offset and derivative.
    /// </summary>
    public static string ReportTwist(double value, Twist derivative)
    {
      // The unit labels assume lengths in inches, which matches the beam length being stored in
      // inches.
      switch (derivative)
      {
        case Twist.Phi:
          return string.Format("theta = {0:E2} rad", value);
        case Twist.Phi1:
          return string.Format("theta' = {0:E2} rad/in", value);
        case Twist.Phi2:
          return string.Format("theta'' = {0:E2} rad/in^2", value);
        case Twist.Phi3:
          return string.Format("theta''' = {0:E2} rad/in^3", value);
        default:
          throw new IXRARIXException("Bad derivative in ReportTwist");
      }
    }
  }
}
