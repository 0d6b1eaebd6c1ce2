/*
 * Describes how the large-volume factor Ri is chosen: ignored, overridden with a number, or
 * calculated from the opening area Aog and the internal volume Vi. It is kept as an immutable
 * value with a nested editable Builder. A null Aog means Aog is taken from the enclosure
 * calculation, and the Builder converts that into the AogFromEnclosure flag and back. The Builder
 * also maps the option enum to display names, shows only the fields the chosen option uses, and
 * reads and writes its fields in a versioned binary form.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;
using IXRARIX.Core.Utility.Reflection;
using UnitNameAttribute = IXRARIX.Core.Utility.Reflection.UnitsAttribute;
using IXRARIX.Core.Units;

namespace IXRARIX.Data.Load.ASCE7.Wind
{
    public class LargeVolumeParameters
    {
        [DisplayName("Large Volume Information")]
        public class Builder : UIObject, IReadWrite
        {
            [DisplayName("Large Volume Factor, Ri")]
            [Description("Select how to use the large volume factor, Ri.\r\nWhen set to 'Ignore', Ri = 1.0")]
            public UseOption RiOption { get; set; }

            [Description("The value to use for the large volume factor, Ri")]
            [DisplayName("Ri Override")]
            [Units(ETUnit.UNITLESS_UNIT, ETUnitRange.POSITIVE_VALUE)]
            public double RiValue { get; set; }

            [Description("Should the value of Aog from the Enclosure method be used to calculate the Large Volume Factor?")]
            [DisplayName("Aog from Enclosure?")]
            [BooleanText("Yes", "No")]
            public bool AogFromEnclosure { get; set; }

            [Description("The total area of openings in the building envelope.")]
            [DisplayName("Aog Override")]
            [Units(ETUnit.AREA_LARGE_UNIT, ETUnitRange.NOT_NEGATIVE_VALUE)]
            public double Aog { get; set; }

            [Description("The unpartitioned internal volume.")]
            [DisplayName("Vi")]
            [Units(ETUnit.VOLUME_UNIT, ETUnitRange.POSITIVE_VALUE)]
            public double Vi { get; set; }

            public Builder() : this(LargeVolumeParameters.Default) { }
            /// <summary>
            /// When Option carries no value, RiValue is shown as 1.0. A null Aog becomes
            /// AogFromEnclosure = true, with 144.0 placed in the override field so the editor
            /// always has a number to show.
            /// </summary>
            public Builder(LargeVolumeParameters data)
            {
                RiOption = data.Option.UseOption;
                RiValue = data.Option.Value ?? 1.0;
                AogFromEnclosure = !data.Aog.HasValue;
                Aog = data.Aog ?? 144.0;
                Vi = data.Vi;
            }

            public LargeVolumeParameters ToImmutable()
            {
                // When AogFromEnclosure is ticked, any typed Aog is discarded and null is stored;
                // otherwise the typed value is kept. RiValue reaches the result only under the
                // Override option.
                return new LargeVolumeParameters(RiFactor(), AogFromEnclosure ? null : Aog, Vi);
            }

            private FactorInfo RiFactor()
            {
                switch (RiOption)
                {
                    case UseOption.Ignore:
                        return FactorInfo.Ignore;
                    case UseOption.Calculate:
                        return FactorInfo.Calculate;
                    case UseOption.Override:
                        return FactorInfo.Override(RiValue);
                    default:
                        // Catches any enum value not handled above, including an integer that Read
                        // cast into RiOption.
                        throw new ArgumentOutOfRangeException("RiOption", RiOption, Core.Properties.Resources.AddedANewEnumValue);
                }
            }

            /// <summary>
            /// Built once on first use and shared by all builders; it maps display text to
            /// UseOption values for the RiOption property.
            /// </summary>
            static readonly Lazy<IReadOnlyDictionary<string, Enum>> mUseOptionMap = MakeLazyMap<UseOption>(Utilities.UseOptions, Utilities.Name);
            public override IReadOnlyDictionary<string, Enum> EnumConverter(string propertyName)
            {
                if (propertyName == "RiOption")
                    return mUseOptionMap.Value;
                return base.EnumConverter(propertyName);
            }

            public override string Category(string propertyName)
            {
                return IXRARIX.Core.Utility.ReflectionUtility.DisplayName(GetType());
            }

            /// <summary>
            /// With Calculate and AogFromEnclosure on, AogFromEnclosure and Vi show but Aog and
            /// RiValue do not. With Override, only RiValue shows; with Ignore, none of the four
            /// appear.
            /// </summary>
            public override bool Visible(string propertyName, string categoryName)
            {
                switch (propertyName)
                {
                    case "RiValue":
                        return RiOption == UseOption.Override;
                    case "Aog":
                        return (RiOption == UseOption.Calculate) && !AogFromEnclosure;
                    case "AogFromEnclosure":
                    case "Vi":
                        return RiOption == UseOption.Calculate;
                    default:
                        return base.Visible(propertyName, categoryName);
                }
            }

            /// <summary>
            /// Writes every field, including ones hidden by the current option. Read must follow
            /// this exact order.
            /// </summary>
            public void Write(BinaryWriter stream)
            {
                stream.Write(20210216);
                stream.Write((int)RiOption);
                stream.Write(RiValue);
                stream.Write(AogFromEnclosure);
                stream.Write(Aog);
                stream.Write(Vi);
                stream.Write(20210216);
            }

            public void Read(BinaryReader stream)
            {
                var prevVersion = stream.CheckVersion("Builder", 20210216);

                // The stored int is cast straight back to UseOption; a value outside the enum
                // surfaces only when ToImmutable calls RiFactor.
                RiOption = (UseOption)stream.ReadInt32();
                RiValue = stream.ReadDouble();

                AogFromEnclosure = stream.ReadBoolean();
                Aog = stream.ReadDouble();
                Vi = stream.ReadDouble();

                stream.DoubleCheckVersion(prevVersion);
            }
        }

        /// <summary>
        /// The default ignores Ri and takes Aog from the enclosure.
        /// </summary>
        private static readonly LargeVolumeParameters smDefault = new LargeVolumeParameters(FactorInfo.Ignore, null, 3.93984E+07);

        public static LargeVolumeParameters Default { get { return smDefault; } }

        private readonly FactorInfo mOption;

        public FactorInfo Option { get { return mOption; } }

        private readonly double? mAog;

        public double? Aog { get { return mAog; } }

        private readonly double mVi;

        public double Vi { get { return mVi; } }

        public LargeVolumeParameters(FactorInfo option, double? aog, double vi)
        {
            mOption = option;

            mAog = aog;
            mVi = vi;
        }

        public Builder ToBuilder()
        {
            return new Builder(this);
        }

        /// <summary>
        /// Checks stop at the first failure: the Ri option's own check first, then Vi, then Aog
        /// only when it was given. For example, Aog = 200 with Vi = 150 returns the volume message,
        /// and with Aog null any positive Vi passes.
        /// </summary>
        public string IsValid()
        {
            var s = Option.IsValid("Ri");
            if (s != null)
                return s;

            if (Vi <= 0)
                return "Vi must be positive";

            if (Aog.HasValue)
            {
                if (Aog < 0)
                    return "Aog cannot be negative";
                if (Vi <= Aog.Value)
                    return "Volume must be greater than area of openings.";
            }
            return null;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as LargeVolumeParameters);
        }

        public override int GetHashCode()
        {
            return (1).GetHashCode();
        }

        public bool Equals(LargeVolumeParameters other)
        {
            // Aog and Vi are compared with DoubleUtility.Equals, and Aog may be null on either
            // side.
            return other != null
                   && Option == other.Option
                   && DoubleUtility.Equals(Aog, other.Aog)
                   && DoubleUtility.Equals(Vi, other.Vi);
        }

        public static bool operator ==(LargeVolumeParameters a, LargeVolumeParameters b)
        {
            if (ReferenceEquals(a, b))
                return true;
            if (((object)a == null) || ((object)b == null))
                return false;
            return a.Equals(b);
        }

        public static bool operator !=(LargeVolumeParameters a, LargeVolumeParameters b)
        {
            return !(a == b);
        }
    }
}
