/*
 * Defines the per-direction wind inputs. For each of the four cardinal directions an immutable
 * DirectionData holds exposure, gust model, topographic and roof coefficient parameters, and
 * DirectionParameters bundles the four into a dictionary keyed by direction through the
 * Directional<T> base. Each immutable type has a mutable Builder for UI editing and binary
 * storage: ToBuilder copies values out and ToImmutable builds a new value back.
 * DirectionData.Builder is abstract with one empty subclass per direction, which
 * DirectionParameters.Builder uses to choose the concrete type when reading each slot.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ComponentModel;
using System.Data;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;
using IXRARIX.Core.Utility.Reporting;
using JetBrains.Annotations;
using IXRARIX.Core.Utility.Reflection;

namespace IXRARIX.Data.Load.ASCE7.Wind {

    /// <summary>
    /// Base for values kept once per cardinal direction; the mapping is fixed at construction and
    /// exposed read-only.
    /// </summary>
    public class Directional<T> : UIObject {
        private readonly IReadOnlyDictionary<CardinalDirection, T> mDirections;
        protected Directional(IEnumerable<T> NSEW) {
            // Checks for a non-null sequence of exactly four non-null items, then pairs the i-th
            // item with the i-th entry of Utilities.CardinalDirections, so callers must pass items
            // in that sequence's order; DirectionParameters passes north, south, east, west.
            mDirections = NSEW
                .TeeAssertObject("Directional data should not be null")
                .TeeAssertCondition(d => d.All(i => i != null), "Individual direction data should not be null")
                .TeeAssertCondition(d => d.Count() == 4, "Expecting four items in Directional<T>")
                .Zip(Utilities.CardinalDirections, (a, b) => (b, a))
                .ToDictionary(i => i.b, i => i.a);
        }
        /// <summary>
        /// Kept out of the property grid display.
        /// </summary>
        [Browsable(false)]
        public IReadOnlyDictionary<CardinalDirection, T> Directions => mDirections;
    }

    public class DirectionData {

        /// <summary>
        /// Default is exposure C with the default rigid gust, topography and roof coefficients.
        /// </summary>
        private static readonly DirectionData mDefault = new DirectionData(Exposure.C, GustRigid.Default, TopoParameters.Default, RoofCp.Default);
        private readonly Exposure mExposure;
        private readonly BaseGust mGust;
        private readonly TopoParameters mKztParams;
        private readonly RoofCp mRoofCoefficients;

        /// <summary>
        /// The Default direction data, which represents normal loading, with rigid structure
        /// </summary>
        public static DirectionData Default => mDefault;

        [PublicAPI]
        public DirectionData(Exposure exp, BaseGust gust, TopoParameters kztParams, RoofCp roofCoefficients) {
            mGust = gust;
            mExposure = exp;
            mKztParams = kztParams;
            mRoofCoefficients = roofCoefficients;
        }

        /// <summary>
        /// Returns the builder subclass for the given direction; all four behave the same and
        /// differ only in type. An enum value outside the four throws.
        /// </summary>
        public Builder ToBuilder(CardinalDirection dir) {
            switch (dir) {
                case CardinalDirection.North: return new NorthBuilder(this);
                case CardinalDirection.South: return new SouthBuilder(this);
                case CardinalDirection.East: return new EastBuilder(this);
                case CardinalDirection.West: return new WestBuilder(this);
                default: throw new System.ArgumentOutOfRangeException(nameof(dir), dir, Core.Properties.Resources.AddedANewEnumValue);
            }
        }

        public Exposure Exposure => mExposure;

        public BaseGust Gust => mGust;

        public TopoParameters KztParams => mKztParams;

        public RoofCp RoofCoefficients => mRoofCoefficients;

        /// <summary>
        /// Returns null if this is valid, otherwise the first problem found.
        /// </summary>
        public string IsValid() => Gust.IsValid() ?? KztParams.IsValid() ?? RoofCoefficients.IsValid();

        public override bool Equals(object obj) => Equals(obj as DirectionData);
        /// <summary>
        /// Hash uses only the exposure; Equals requires equal exposure, so equal instances always
        /// share a hash code.
        /// </summary>
        public override int GetHashCode() => (int)Exposure;

        /// <summary>
        /// Equal only when the exposure and all three parameter objects compare equal through their
        /// == operators; a null other gives false.
        /// </summary>
        public bool Equals(DirectionData other)
            => other != null &&
               Exposure == other.Exposure &&
               Gust == other.Gust &&
               KztParams == other.KztParams &&
               RoofCoefficients == other.RoofCoefficients;

        public static bool operator ==(DirectionData a, DirectionData b) {
            if (ReferenceEquals(a, b)) return true;
            if (a is null) return false;
            if (b is null) return false;
            return a.Equals(b);
        }

        public static bool operator !=(DirectionData a, DirectionData b) => !(a == b);

        /// <summary>
        /// These four subclasses add no members. Their distinct types let
        /// DirectionParameters.Builder.Read create the right one per slot, and each parameterless
        /// constructor starts from DirectionData.Default.
        /// </summary>
        public class NorthBuilder : Builder {
            public NorthBuilder() : base(DirectionData.Default) { }
            public NorthBuilder(DirectionData data) : base(data) { }
        }
        public class SouthBuilder : Builder {
            public SouthBuilder() : base(DirectionData.Default) { }
            public SouthBuilder(DirectionData data) : base(data) { }
        }
        public class EastBuilder : Builder {
            public EastBuilder() : base(DirectionData.Default) { }
            public EastBuilder(DirectionData data) : base(data) { }
        }
        public class WestBuilder : Builder {
            public WestBuilder() : base(DirectionData.Default) { }
            public WestBuilder(DirectionData data) : base(data) { }
        }

        public abstract class Builder : UIObject, IReadWrite {
            private string mBldgFlexibility;
            private Exposure mExp;
            private GustRigid.Builder mRigid;
            private GustFlexible.Builder mFlexible;
            private TopoParameters.Builder mTopo;
            private RoofCp.Builder mRoofCpValues;

            /// <summary>
            /// Exactly one of Rigid and Flexible is set, according to the gust's runtime type. The
            /// flexibility string goes to the field, not the property, because the setter would see
            /// a change from null and replace the copied gust builders with fresh defaults.
            /// </summary>
            protected Builder(DirectionData data) {
                Exp               = data.Exposure;
                Rigid             = (data.Gust as GustRigid)?.ToBuilder();
                Flexible          = (data.Gust as GustFlexible)?.ToBuilder();
                mBldgFlexibility  = Rigid != null ? "Rigid" : "Flexible";
                Topo              = data.KztParams.ToBuilder();
                RoofCpValues      = data.RoofCoefficients.ToBuilder();
            }

            public DirectionData ToImmutable() {
                // A non-null Rigid builder wins; otherwise the flexible builder supplies the gust.
                var gust = Rigid?.ToImmutable() ?? Flexible.ToImmutable() as BaseGust;
                return new DirectionData(Exp, gust, Topo.ToImmutable(), RoofCpValues.ToImmutable());
            }

            [Description("The upwind exposure for the wind direction under consideration.")]
            [DisplayName("Upwind Exposure")]
            [Category("Exposure")]
            public Exposure Exp {
                get => mExp;
                set => mExp = value;
            }

            [Category("Building Flexibility")]
            [StringComboBox]
            [Description("The building flexibility for the wind direction under consideration.")]
            [DisplayName("Building Flexibility")]
            public string BuildingFlexibility {
                get => mBldgFlexibility;
                set {
                    // Runs only on an actual change. The previous gust builder is discarded and a
                    // new default one for the chosen type is created, so earlier gust edits are
                    // lost; only the exact strings "Rigid" and "Flexible" create a builder.
                    if (mBldgFlexibility != value) {
                        mBldgFlexibility = value;
                        Rigid = mBldgFlexibility == "Rigid" ? new GustRigid.Builder() : null;
                        Flexible = mBldgFlexibility == "Flexible" ? new GustFlexible.Builder() : null;
                        // Raised only after both gust builders have been replaced.
                        InvalidateCategories();
                    }
                }
            }

            public GustRigid.Builder Rigid {
                get => mRigid;
                set => mRigid = value;
            }

            public GustFlexible.Builder Flexible {
                get => mFlexible;
                set => mFlexible = value;
            }

            public TopoParameters.Builder Topo {
                get => mTopo;
                set => mTopo = value;
            }

            public RoofCp.Builder RoofCpValues {
                get => mRoofCpValues;
                set => mRoofCpValues = value;
            }

            public override IReadOnlyList<string> StringDropDownOptions(string propertyName) {
                // Supplies the choices for the flexibility combo box; other properties use the
                // base options.
                if (propertyName == "BuildingFlexibility") return Utilities.GustDiaphragmOptions.Value;
                return base.StringDropDownOptions(propertyName);
            }

            /// <summary>
            /// Static and built once on first use through System.Lazy. Maps each exposure's display
            /// name from Utilities.Name to its enum value, is shared by all builders, and is used
            /// by EnumConverter for Exp.
            /// </summary>
            static readonly System.Lazy<IReadOnlyDictionary<string, System.Enum>> mExposureMap = MakeLazyMap(Utilities.Exposures, i => Utilities.Name(i));
            public override IReadOnlyDictionary<string, System.Enum> EnumConverter(string propertyName) {
                if (propertyName == "Exp") return mExposureMap.Value;
                return base.EnumConverter(propertyName);
            }

            public void Write(System.IO.BinaryWriter stream) {
                stream.Write(20210216);
                // Exposure is stored as its integer value, so renumbering the enum would change
                // what saved data loads as.
                stream.Write((int)Exp);
                // The raw field is written, followed by both nullable gust builders, one of which
                // is normally null.
                stream.Write(mBldgFlexibility);
                ReadFile.WriteNull(Rigid, stream);
                ReadFile.WriteNull(Flexible, stream);
                ReadFile.WriteNull(Topo, stream);
                ReadFile.WriteNull(RoofCpValues, stream);
                stream.Write(20210216);
            }
            public void Read(System.IO.BinaryReader stream) {
                var version = ReadFile.CheckVersion(stream, "Builder", 20210216);
                Exp = (Exposure)stream.ReadInt32();
                // Assigned to the field directly to skip the setter's side effects, since the next
                // two reads supply the Rigid and Flexible builders.
                mBldgFlexibility = stream.ReadString();
                Rigid = ReadFile.ReadNull<GustRigid.Builder>(stream);
                Flexible = ReadFile.ReadNull<GustFlexible.Builder>(stream);
                Topo = ReadFile.ReadNull<TopoParameters.Builder>(stream);
                RoofCpValues = ReadFile.ReadNull<RoofCp.Builder>(stream);
                ReadFile.DoubleCheckVersion(stream, version);
            }
        }
    }

    public class DirectionParameters : Directional<DirectionData> {
        /// <summary>
        /// All four directions share the same DirectionData.Default instance.
        /// </summary>
        private static readonly DirectionParameters mDefault = new DirectionParameters(DirectionData.Default, DirectionData.Default, DirectionData.Default, DirectionData.Default);
        /// <summary>
        /// The Default wind direction parameters, which represents normal loading, with rigid structure
        /// </summary>
        public static DirectionParameters Default => mDefault;

        public DirectionParameters(DirectionData north, DirectionData south, DirectionData east, DirectionData west) : base(new[] { north, south, east, west }) { }
        public Builder ToBuilder() => new Builder(this);

        /// <summary>
        /// Returns a new instance with one direction replaced. The other three DirectionData
        /// objects are reused by reference, and this instance is unchanged: With(East, d) yields
        /// north, south, d, west.
        /// </summary>
        public DirectionParameters With(CardinalDirection dir, DirectionData d) {
            switch (dir) {
                case CardinalDirection.North: return new DirectionParameters(d                    , Directions[CardinalDirection.South], Directions[CardinalDirection.East], Directions[CardinalDirection.West]);
                case CardinalDirection.South: return new DirectionParameters(Directions[CardinalDirection.North], d                    , Directions[CardinalDirection.East], Directions[CardinalDirection.West]);
                case CardinalDirection.East:  return new DirectionParameters(Directions[CardinalDirection.North], Directions[CardinalDirection.South], d                   , Directions[CardinalDirection.West]);
                case CardinalDirection.West:  return new DirectionParameters(Directions[CardinalDirection.North], Directions[CardinalDirection.South], Directions[CardinalDirection.East], d                   );
                default: throw new System.ArgumentOutOfRangeException(nameof(dir), dir, Core.Properties.Resources.AddedANewEnumValue);
            }
        }

        /// <summary>
        /// Returns null if this is valid, otherwise the first problem found.
        /// </summary>
        public string IsValid() => Directions.Values.Select(i => i.IsValid()).FirstOrDefault(i => i != null);

        public override bool Equals(object obj) => Equals(obj as DirectionParameters);
        /// <summary>
        /// Hash uses only the north direction's exposure.
        /// </summary>
        public override int GetHashCode() => (int)Directions[CardinalDirection.North].Exposure;

        /// <summary>
        /// Compares the four values pairwise, in each dictionary's enumeration order, with
        /// DirectionData.Equals; a null other gives false.
        /// </summary>
        public bool Equals(DirectionParameters other)
            => other != null && Directions.Values.SequenceEqual(other.Directions.Values);

        public static bool operator ==(DirectionParameters a, DirectionParameters b) {
            if (ReferenceEquals(a, b)) return true;
            if (a is null) return false;
            if (b is null) return false;
            return a.Equals(b);
        }

        public static bool operator !=(DirectionParameters a, DirectionParameters b) => !(a == b);

        public DataTable GetTable(CardinalDirection  dir) {
            // Creates a temporary builder for the direction, runs its BuildReport, and turns the
            // report's subcategories into a three-column table titled with the direction name
            // followed by " Data".
            var cats = Directions[dir].ToBuilder(dir).BuildReport().SubCategories;
            return Utilities.ThreeColumnDataTable($"{Utilities.Name(dir)} Data", cats);
        }

        public class Builder : UIObject, IReadWrite {
            private DirectionData.Builder mNorth;
            private DirectionData.Builder mSouth;
            private DirectionData.Builder mEast;
            private DirectionData.Builder mWest;

            public Builder() : this(DirectionParameters.Default) { }
            public Builder(DirectionParameters data) {
                // Each slot gets the builder subclass for its own direction through
                // DirectionData.ToBuilder.
                North = data.Directions[CardinalDirection.North].ToBuilder(CardinalDirection.North);
                South = data.Directions[CardinalDirection.South].ToBuilder(CardinalDirection.South);
                East = data.Directions[CardinalDirection.East].ToBuilder(CardinalDirection.East);
                West = data.Directions[CardinalDirection.West].ToBuilder(CardinalDirection.West);
            }

            public DirectionParameters ToImmutable() {
                return new DirectionParameters(North.ToImmutable(), South.ToImmutable(), East.ToImmutable(), West.ToImmutable());
            }

            public DirectionData.Builder North {
                get => mNorth;
                set => mNorth = value;
            }
            public DirectionData.Builder South {
                get => mSouth;
                set => mSouth = value;
            }
            public DirectionData.Builder East {
                get => mEast;
                set => mEast = value;
            }
            public DirectionData.Builder West {
                get => mWest;
                set => mWest = value;
            }

            public void Write(System.IO.BinaryWriter stream) {
                stream.Write(20210216);
                // Slots are written in north, south, east, west order, and Read must consume them
                // in the same order.
                ReadFile.WriteNull(North, stream);
                ReadFile.WriteNull(South, stream);
                ReadFile.WriteNull(East, stream);
                ReadFile.WriteNull(West, stream);
                stream.Write(20210216);
            }

            public void Read(System.IO.BinaryReader stream) {
                var version = ReadFile.CheckVersion(stream, "Builder", 20210216);
                // Each slot is read as its direction's concrete builder type, because
                // DirectionData.Builder itself is abstract.
                North = ReadFile.ReadNull<DirectionData.NorthBuilder>(stream);
                South = ReadFile.ReadNull<DirectionData.SouthBuilder>(stream);
                East = ReadFile.ReadNull<DirectionData.EastBuilder>(stream);
                West = ReadFile.ReadNull<DirectionData.WestBuilder>(stream);
                // Checks the trailing marker that Write appends after the four slots.
                ReadFile.DoubleCheckVersion(stream, version);
            }
        }
    }
}
