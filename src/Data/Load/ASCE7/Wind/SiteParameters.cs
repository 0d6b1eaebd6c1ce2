/*
 * Holds the site inputs for the wind calculation as an immutable value with value equality and
 * validation: basic wind speed V, directionality factor Kd, ground elevation and the ground
 * elevation factor Ke. The nested Builder is the editable form. It is created from an instance, or
 * from Default when none is given, and exposes each field with units and display attributes.
 * ToImmutable turns the Builder's Ke option and override value back into a FactorInfo. The Builder
 * writes and reads its fields in a fixed binary order, so Write and Read must change together.
 */
using System.Collections.Generic;
using System.ComponentModel;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Properties;
using IXRARIX.Core.Units;
using IXRARIX.Core.Utility;
using IXRARIX.Core.Utility.Reflection;

namespace IXRARIX.Data.Load.ASCE7.Wind
{
    public class SiteParameters : Building_Codes.ASCE7.IASCE7Data
    {
        public static SiteParameters Default => mDefault;

        public SiteParameters(double v, double kd, double elev, FactorInfo ke)
        {
            mV = v;
            mKd = kd;
            mElevation = elev;
            mKe = ke;
        }

        public Builder ToBuilder() => new Builder(this);

        UIObject Building_Codes.ASCE7.IASCE7Data.ToBuilder() => ToBuilder();

        public double V => mV;

        public double Kd => mKd;

        public double Elevation => mElevation;

        public FactorInfo Ke => mKe;

        public string IsValid()
        {
            // Checks run in the order V, Kd, Elevation, Ke and stop at the first failure. With V =
            // 0 the result is "V must be positive." and nothing else is checked. A null result
            // means every check passed.
            string v = IsGreaterThanZero("V", V);
            if (v is null)
            {
                v = IsGreaterThanZero("Kd", Kd);
                if (v is null)
                {
                    // Zero elevation is allowed, unlike zero V or Kd.
                    v = Elevation < 0 ? "Elevation cannot be negative." : null;
                    if (v is null)
                    {
                        v = Ke.IsValid("Ke");
                    }
                }
            }
            return v;
        }
        public override bool Equals(object obj)
        {
            return Equals(obj as SiteParameters);
        }

        public override int GetHashCode()
        {
            // Hashes on Ke's option alone. It leaves out V, Kd and Elevation, which Equals
            // compares through DoubleUtility rather than with ==.
            return (int)Ke.UseOption;
        }

        public bool Equals(SiteParameters other)
        {
            // Ke is compared with FactorInfo's own == operator rather than through DoubleUtility.
            return other is object && DoubleUtility.Equals(V, other.V) && DoubleUtility.Equals(Kd, other.Kd) && DoubleUtility.Equals(Elevation, other.Elevation) && Ke == other.Ke;
        }

        public static bool operator ==(SiteParameters a, SiteParameters b)
        {
            if ((object)a == b)
            {
                return true;
            }
            if ((object)a == null || b is null)
            {
                return false;
            }
            return a.Equals(b);
        }

        public static bool operator !=(SiteParameters a, SiteParameters b)
        {
            return !(a == b);
        }

        private static readonly SiteParameters mDefault = new SiteParameters(115, 0.85, 0, FactorInfo.Calculate);

        private readonly double mV;

        private readonly double mKd;

        private readonly double mElevation;

        private readonly FactorInfo mKe;

        internal static string IsGreaterThanZero(string name, double d)
        {
            // Zero, negative and NaN values all fail, since d > 0 is false for each of them.
            return d > 0 ? null : name + " must be positive.";
        }

        [DisplayName("Site Information")]
        public class Builder : UIObject, IReadWrite
        {
            public Builder() : this(SiteParameters.Default) { }
            public Builder(SiteParameters data)
            {
                V = data.V;
                Kd = data.Kd;
                Elevation = data.Elevation;
                KeOption = data.Ke.UseOption;
                // Ke has no value when it is ignored or calculated, so in those cases the override
                // field starts at 1.
                KeValue = data.Ke.Value ?? 1;
            }

            /// <summary>
            /// Builds a new instance from the current fields without calling IsValid, so invalid
            /// values pass through until IsValid is called.
            /// </summary>
            public SiteParameters ToImmutable() => new SiteParameters(V, Kd, Elevation, KeFactor());

            [DisplayName("Specification"), Description("The specification used for the wind calculations.")]
            public string Code => ASCE716Spec.Instance.Name;


            [Description("The basic wind speed in miles per hour, as defined in ASCE 7"), DisplayName("Basic Wind Speed, V (mph)"), Units(ETUnit.UNITLESS_UNIT, ETUnitRange.POSITIVE_VALUE)]
            public double V
            {
                get => mV; set => mV = value;
            }


            [Description("The wind directionality factor"), Units(ETUnit.UNITLESS_UNIT, ETUnitRange.SPECIFIED_RANGE, 0.01, 1), DisplayName("Directionality Factor, Kd")]
            public double Kd
            {
                get => mKd; set => mKd = value;
            }


            [Units(ETUnit.LENGTH_LARGE_UNIT, ETUnitRange.NOT_NEGATIVE_VALUE), DisplayName("Site Elevation"), Description("The ground elevation above sea level")]
            public double Elevation
            {
                get => mElevation; set => mElevation = value;
            }


            [Description("Select how to use the ground elevation factor, Ke.\r\nWhen set to 'Ignore', Ke = 1.0"), DisplayName("Ground Elevation Factor, Ke")]
            public UseOption KeOption
            {
                get => mKeOption; set => mKeOption = value;
            }


            [Units(ETUnit.UNITLESS_UNIT, ETUnitRange.POSITIVE_VALUE), DisplayName("Ke Override"), Description("The value to use for the ground elevation factor, Ke")]
            public double KeValue
            {
                get => mKeValue; set => mKeValue = value;
            }

            private FactorInfo KeFactor()
            {
                // Ignore and Calculate drop KeValue; only Override carries it into the result. Any
                // other option throws, such as an int read from a stream that matches no member.
                switch (KeOption)
                {
                    case UseOption.Ignore:
                        return FactorInfo.Ignore;
                    case UseOption.Calculate:
                        return FactorInfo.Calculate;
                    case UseOption.Override:
                        return FactorInfo.Override(KeValue);
                    default:
                        throw new System.ArgumentOutOfRangeException(nameof(KeOption), KeOption, Resources.AddedANewEnumValue);
                }
            }

            /// <summary>
            /// Every property reports the same category, the builder's display name, so all of them
            /// are grouped together under it.
            /// </summary>
            public override string Category(string propertyName) => ReflectionUtility.DisplayName(GetType());

            private double mV;

            private double mKd;

            private double mElevation;

            private UseOption mKeOption;

            private double mKeValue;

            private static readonly System.Lazy<IReadOnlyDictionary<string, System.Enum>> mUseOptionMap 
                = UIObject.MakeLazyMap(Utilities.UseOptions, i => Utilities.Name(i));
            /// <summary>
            /// KeOption is shown through a name map built from Utilities.UseOptions and shared by
            /// all builders.
            /// </summary>
            public override IReadOnlyDictionary<string, System.Enum> EnumConverter(string propertyName)
            {
                if (propertyName == "KeOption")
                {
                    return mUseOptionMap.Value;
                }
                return base.EnumConverter(propertyName);
            }
            public override bool Visible(string propertyName, string categoryName)
            {
                // KeValue is visible only when KeOption is Override, the one case in which
                // KeFactor reads it.
                if (propertyName == "KeValue")
                {
                    return KeOption == UseOption.Override;
                }
                return base.Visible(propertyName, categoryName);
            }

            public void Write(System.IO.BinaryWriter stream)
            {
                // This field order is the stream format: marker, V, Kd, Elevation, KeOption as an
                // int, KeValue, marker.
                stream.Write(20210216);
                stream.Write(V);
                stream.Write(Kd);
                stream.Write(Elevation);
                stream.Write((int)KeOption);
                stream.Write(KeValue);
                stream.Write(20210216);
            }

            public void Read(System.IO.BinaryReader stream)
            {
                // Reads in exactly the order Write wrote. The result from the leading marker is
                // passed to DoubleCheckVersion after the last field.
                int num = ReadFile.CheckVersion(stream, nameof(Builder), 20210216);
                V = stream.ReadDouble();
                Kd = stream.ReadDouble();
                Elevation = stream.ReadDouble();
                // The int is cast without a range check, so an unknown value only shows up when
                // ToImmutable calls KeFactor.
                KeOption = (UseOption)stream.ReadInt32();
                KeValue = stream.ReadDouble();
                ReadFile.DoubleCheckVersion(stream, num);
            }
        }
    }
}
