namespace IXRARIX.Design.Members.Steel
{
    using System;
    using System.Collections.Generic;
    using System.Collections.Immutable;
    using System.IO;
    using System.Linq;

    using Core.Utility;
    using Core.Units;
    using Data;
    using Data.Preferences;
    using Core.Interfaces;

    /// <summary>
    /// This class stores the user input from the Steel Parameters dialog. <br />
    /// These parameters consist of inputs pertaining to member bracing and stud spacing, as well as construction conditions. A default input is
	/// provided and a user input set is stored according to the active project.
    /// </summary>
    public sealed class StudParameters
    {
        /// <summary>
        /// Gets an IXRARIX app unit dependent default StudParameters object.
        /// </summary>
        public static StudParameters Default => s_default;

        /// <summary>
        /// Validates the user's preferred stud parameters, and ensures that the defaults are restored if they are invalid.
        /// </summary>
        /// <returns>The user's preferred stud parameters, if their settings are valid; 
        /// otherwise, new <see cref="StudParameters"/>, with valid, but arbitrary,
        /// settings.</returns>
        public static StudParameters GetPrefered()
        {
            // Validation happens after the preference values are merged, so one bad preference
            // (for example an out-of-range Fu) drops all three preferred values at once and
            // returns Default, not just the bad field.
            return InternalGetPrefered().Map(prefered => prefered.IsValid() == null ? prefered : StudParameters.Default);
        }

        /// <summary>
        /// Retreives the current stud parameter settings stored in the user preferences.
        /// </summary>
        /// <returns>A Stud Parameters object which contains the user's preferred settings, without any validation.</returns>
        private static StudParameters InternalGetPrefered()
        {
            // Only type, Fu and length come from preferences; EMidHt, Nr and Spacings always keep
            // the values held by Default.
            return StudParameters.Default
                .WithType((Stud)DefaultStudType.CurrentOption)
                .WithFu(DefaultStudFu.DoubleValue)
                .WithLength(DefaultStudLength.DoubleValue);
        }

        /// <summary>
        /// The spacings are copied into an immutable list, so a list passed to WithSpacings can be
        /// changed afterwards without affecting this instance.
        /// </summary>
        private StudParameters(Stud type, double fu, double length, double eMidHt, int nr, IEnumerable<double> spacings)
        {
            Debugging.AssertObject(spacings, "spacings sent to StudParameters");

            this.Type = type;
            this.Fu = fu;
            this.Length = length;
            this.EMidHt = eMidHt;
            this.Nr = nr;
            this.Spacings = spacings.ToImmutableList();
        }
        /// <summary>
        /// Gets the type of shear stud used on the member.
        /// </summary>
        public Stud Type { get; }

        /// <summary>
        /// Gets the ultimate tensile strength of the shear studs used on the member.
        /// </summary>
        public double Fu { get; }

        /// <summary>
        /// Gets the specified length of the shear studs. <br />
        /// For headed studs this value represents the height of the stud. <br />
        /// For channel studs this value represents the web length of the stud.
        /// </summary>
        public double Length { get; }

        /// <summary>
        /// Gets the diameter of the shear studs. <br />
        /// For channel studs this value represents the thickness of the steel.
        /// </summary>
        public double Diameter
        {
            // Values are in the small length unit used by Length; for channel studs the value
            // stands in for the steel thickness rather than a diameter.
            get
            {
                switch (this.Type)
                {
                    case Stud.C34:
                        return 1.41;
                    case Stud.C45:
                        return 1.584;
                    case Stud.C56:
                        return 1.75;
                    case Stud.H12:
                        return 0.5;
                    case Stud.H58:
                        return 0.625;
                    case Stud.H34:
                        return 0.75;
                    case Stud.H78:
                        return 0.875;
                    case Stud.H10:
                        return 1.0;
                    default:
                        // Every Stud value needs a case here as well as in
                        // SteelParameterEnums.Name and IsChannelStud, or this getter throws at
                        // runtime.
                        throw new IXRARIXException("add a new stud type?");
                }
            }
        }

        /// <summary>
        /// Gets the distance from the edge of steel headed stud anchor shank to the steel deck web, <br />
        /// measured at mid-height of the deck rib, and in the load bearing direction of the steel headed <br />
        /// stud anchor (in other words, in the direction of maximum moment for a simply supported beam). <br />
        /// Applicable only when steel decking is oriented perpendicular to the member.
        /// </summary>
        public double EMidHt { get; }

        /// <summary>
        /// Gets the number of rows of studs. <br />
        /// A value greater than one may reduce the stud capacity when using steel decking.
        /// </summary>
        public int Nr { get; }

        /// <summary>
        /// Gets a list of doubles containing the stud spacing values the user input. <br />
        /// The number of doubles in the list correspond to the number of equal divisions of the member length. <br />
        /// Each double represents the stud spacing used for that division of the member length.
        /// </summary>
        public ImmutableList<double> Spacings { get; }

        /// <see cref="Stud"/>
        /// <see cref="SteelParameterEnums.Name(Stud)"/>
        /// <see cref="Unit.show(ETUnit, double, ETUnitFormat, int, ETShowUnit)"/>
        public string PrintStuds => $"{this.Type.Name()} x {Unit.show(ETUnit.LENGTH_SMALL_UNIT, this.Length, ETUnitFormat.NICE_UNIT, -1, ETShowUnit.SHOW_UNIT)} x {this.Nr} rows";

        /// <see cref="string.Join(string, System.Collections.Generic.IEnumerable{string})"/>
        /// <see cref="Unit.showUnit(ETUnit)"/>
        public string PrintSpacing =>
            $"{this.Spacings.Count} divisions, studs @ ({string.Join(", ", this.Spacings.Select(s => Unit.show(ETUnit.LENGTH_SMALL_UNIT, s, ETUnitFormat.NICE_UNIT, -1, ETShowUnit.NO_UNIT)))}) {Unit.showUnit(ETUnit.LENGTH_SMALL_UNIT)} o.c.";

        /// <see cref="StudParameters(Stud, double, double, double, int, IEnumerable{double})"/>
        public StudParameters WithType(Stud type) => new StudParameters(type, Fu, Length, EMidHt, Nr, Spacings);

        /// <see cref="StudParameters(Stud, double, double, double, int, IEnumerable{double})"/>
        public StudParameters WithFu(double fu) => new StudParameters(Type, fu, Length, EMidHt, Nr, Spacings);

        /// <see cref="StudParameters(Stud, double, double, double, int, IEnumerable{double})"/>
        public StudParameters WithLength(double length) => new StudParameters(Type, Fu, length, EMidHt, Nr, Spacings);

        /// <see cref="StudParameters(Stud, double, double, double, int, IEnumerable{double})"/>
        public StudParameters WithEMidHt(double eMidHt) => new StudParameters(Type, Fu, Length, eMidHt, Nr, Spacings);

        /// <see cref="StudParameters(Stud, double, double, double, int, IEnumerable{double})"/>
        public StudParameters WithNr(int nr) => new StudParameters(Type, Fu, Length, EMidHt, nr, Spacings);

        /// <see cref="StudParameters(Stud, double, double, double, int, IEnumerable{double})"/>
        public StudParameters WithSpacings(List<double> spacings) => new StudParameters(Type, Fu, Length, EMidHt, Nr, spacings);

        /// <summary>
        /// Each spacing covers an equal share of L. With L = 240 and spacings {6, 12}, region 0
        /// runs from 0 to 120 in steps of 6 and region 1 from 120 to 240 in steps of 12. The point
        /// 120 is produced by both regions, and Distinct with a tolerance based on Diameter keeps
        /// only one copy.
        /// </summary>
        public IReadOnlyList<double> StudLocations(double L)
        {
            // Intentionally not making this lazy. I consider it effectively constant time, and the syntax of an extension method is worth the cost.
            return
                Spacings
                .SelectMany((s, i) => MoreLinq.InclusiveRange_Step((double)i / Spacings.Count * L, (double)(i + 1) / Spacings.Count * L, s))
                .Distinct(Diameter.GetEqualComparer())
                .ToList();
        }

        /// <summary>
        /// Returns null when the settings are valid; otherwise returns the first failing rule as a
        /// message, so callers compare the result with null.
        /// </summary>
        public string IsValid()
        {
            if (this.Fu <= 0)
            {
                return "Stud ultimate stress must be positive.";
            }
            if (this.Length <= 0)
            {
                return "Stud length must be positive.";
            }
            // The check is on EMidHt, so zero or a negative eccentricity is rejected even when no
            // deck is used.
            if (this.EMidHt <= 0)
            {
                return "Stud modulus of elasticity must be positive.";
            }
            if (this.Nr <= 0 || this.Nr > 3)
            {
                return "Number of stud rows must be 1, 2, or 3.";
            }
            if (this.Spacings.Count < 1)
            {
                return "Must include at least one spacing value.";
            }
            // Zero spacing is allowed for a region, but at least one region must have a non-zero
            // spacing; the next check enforces that.
            if (this.Spacings.Any(s => s < 0))
            {
                return "Spacing values cannot be negative.";
            }
            if (this.Spacings.All(s => s.IsZero()))
            {
                return "Must have at least one region with non-zero stud spacing.";
            }

            return null;
        }

        /// <summary>
        /// The field order here must match the reading constructor exactly. The same marker value
        /// is written before and after the fields so a reader can detect misaligned data.
        /// </summary>
        public void Write(BinaryWriter stream)
        {
            var magicalNumber = 20190507;
            stream.Write(magicalNumber);
            stream.Write((int)this.Type);
            stream.Write(this.Fu);
            stream.Write(this.Length);
            stream.Write(this.EMidHt);
            stream.Write(this.Nr);
            stream.Write(this.Spacings.Count);
            this.Spacings.ForEach(a => stream.Write(a));
            stream.Write(magicalNumber);
        }

        /// <summary>
        /// Reads the layout produced by Write. Changing the field order or the marker means files
        /// written with the old layout can no longer be read.
        /// </summary>
        public StudParameters(BinaryReader stream)
        {
            var len = (ReadFile.CheckVersion(stream, nameof(StudParameters), 20190507));

            this.Type = (Stud)stream.ReadInt32();
            this.Fu = stream.ReadDouble();
            this.Length = stream.ReadDouble();
            this.EMidHt = stream.ReadDouble();
            this.Nr = stream.ReadInt32();
            // The count is read first, then that many doubles. A count of zero gives an empty
            // list, which IsValid rejects.
            this.Spacings = Enumerable.Range(0, stream.ReadInt32()).Select(i => stream.ReadDouble()).ToImmutableList();

            ReadFile.DoubleCheckVersion(stream, len);
        }
        #region static
        /// <summary>
        /// The default option index refers to the order of Enum.GetNames for Stud, so reordering
        /// the Stud enum changes which type is the default.
        /// </summary>
        private static readonly OptionPreference DefaultStudType = new OptionPreference("Stud Type", 3, Enum.GetNames(typeof(Stud)));
        /// <summary>
        /// Default 50, allowed range 10 to 120, in the stress unit.
        /// </summary>
        private static readonly PhysicalPreference DefaultStudFu = new PhysicalPreference("Stud Fu", 50, ETUnit.STRESS_UNIT, 10, 120);
        private static readonly PhysicalPreference DefaultStudLength = new PhysicalPreference("Stud Length", 3, ETUnit.LENGTH_SMALL_UNIT, 2, 10);

        public static readonly IEnumerable<IPreferenceItem> StudPreferences =
            ImmutableList<IPreferenceItem>.Empty
                .Add(DefaultStudType)
                .Add(DefaultStudFu)
                .Add(DefaultStudLength);

        /// <summary>
        /// Default is also the starting point for every With... chain, so its EMidHt, Nr and
        /// Spacings become the values for anything not set explicitly.
        /// </summary>
        private static readonly StudParameters s_default = new StudParameters(Stud.H12, 50, 3, 2, 1, new List<double> { 6.0 });
        #endregion

        public override bool Equals(object obj)
        {
            return Equals(obj as StudParameters);
        }

        /// <summary>
        /// Only Type is hashed, because the doubles are compared with a tolerance; hashing them
        /// would break the rule that equal objects must have equal hashes.
        /// </summary>
        public override int GetHashCode()
        {
            return Type.GetHashCode();
        }

        public Boolean Equals(StudParameters other)
        {
            return (other != null
                && Type == other.Type
                && DoubleUtility.Equals(Fu, other.Fu)
                && DoubleUtility.Equals(Length, other.Length)
                && DoubleUtility.Equals(EMidHt, other.EMidHt)
                && Nr == other.Nr
                && Spacings.SequenceEqual(other.Spacings, DoubleUtility.EqualityComparer));
        }

        /// <summary>
        /// The casts to object avoid calling this operator again when checking for null.
        /// </summary>
        public static bool operator ==(StudParameters x, StudParameters y)
        {
            if (System.Object.ReferenceEquals(x, y))
            {
                return true;
            }

            if (((object)x == null) || ((object)y == null))
            {
                return false;
            }

            return x.Equals(y);
        }

        public static bool operator !=(StudParameters x, StudParameters y)
        {
            return !(x == y);
        }
    }
}
