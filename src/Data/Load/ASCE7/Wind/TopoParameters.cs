/*
 * Holds the settings for the topographic factor Kzt: whether it is ignored, calculated or
 * overridden and, for calculation, the hill shape, height H, distance Lh and site offset x.
 * TopoParameters is the immutable value, and its nested Builder is the editable,
 * binary-serializable form with display metadata. A builder starts from an existing value or
 * Default, is edited, and ToImmutable packs its option and override into a FactorInfo. IsValid
 * checks the built value, and equality compares every field.
 */
using IXRARIX.Core.Utility;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using IXRARIX.Core.Utility.Reflection;
using IXRARIX.Core.Units;
using IXRARIX.Core.Interfaces;
using System.IO;

namespace IXRARIX.Data.Load.ASCE7.Wind
{
    public class TopoParameters : Building_Codes.ASCE7.IASCE7Data
    {
        /// <summary>
        /// Set once in the static constructor, so Default returns the same instance on every call.
        /// </summary>
        private static readonly TopoParameters _default;
        public static TopoParameters Default => _default;

        [DisplayName("Topographic Factor")]
        public class Builder : UIObject, IReadWrite
        {
            /// <summary>
            /// Brackets the serialized fields: Write emits it first and last, and Read checks it at
            /// both ends.
            /// </summary>
            private const int VERSION = 20210216;

            /// <summary>
            /// Starts from Default, so a new builder has Kzt ignored, a 2D ridge, H 720, Lh 1440
            /// and x 0.
            /// </summary>
            public Builder() : this(TopoParameters.Default) { }
            public Builder(TopoParameters data)
            {
                KztOption = data.Option.UseOption;
                // When the stored factor carries no value, the override falls back to 1.0, so
                // switching the option to Override starts from 1.0 rather than 0.
                var iv = data.Option.Value;
                KztOverride = iv.HasValue ? iv.GetValueOrDefault() : 1.0;
                HillType = data.HillType;
                H = data.H;
                Lh = data.Lh;
                x = data.x;
            }

            public TopoParameters ToImmutable()
            {
                // Only the option and override go through KztFactor; the hill fields are copied
                // whatever the option, so they survive a round trip through ToBuilder.
                return new TopoParameters(KztFactor(), HillType, H, Lh, x);
            }

            /// <summary>
            /// Maps the chosen option to a FactorInfo, using KztOverride only for Override and
            /// dropping it otherwise. An enum value outside the three cases, such as an integer
            /// from Read that matches no member, throws ArgumentOutOfRangeException.
            /// </summary>
            private FactorInfo KztFactor()
            {
                switch (KztOption)
                {
                    case UseOption.Ignore:
                        return FactorInfo.Ignore;
                    case UseOption.Calculate:
                        return FactorInfo.Calculate;
                    case UseOption.Override:
                        return FactorInfo.Override(KztOverride);
                    default:
                        throw new ArgumentOutOfRangeException(
                            "KztOption",
                            KztOption,
                            Core.Properties.Resources.AddedANewEnumValue);
                }
            }

            private UseOption mKztOption;
            [Description("Select how to use the topographic factor, Kzt.\r\n" +
                "When set to 'Ignore', Kzt = 1.0")]
            [DisplayName("Topographic Factor, Kzt")]
            public UseOption KztOption
            {
                get { return mKztOption; }
                set { mKztOption = value; }
            }

            private double mKztOverride;
            [DisplayName("Kzt Override")]
            [Description("The value to use for the topographic factor, Kzt")]
            [Units(ETUnit.UNITLESS_UNIT, ETUnitRange.POSITIVE_VALUE)]
            public double KztOverride
            {
                get { return mKztOverride; }
                set { mKztOverride = value; }
            }

            private TopoHillShape mHillType;
            [DisplayName("Hill Type")]
            [Description("The hill, ridge, or escarpment type to use when calculating Kzt.")]
            public TopoHillShape HillType
            {
                get { return mHillType; }
                set { mHillType = value; }
            }

            private double mH;
            [Units(ETUnit.LENGTH_LARGE_UNIT, ETUnitRange.POSITIVE_VALUE)]
            [DisplayName("H")]
            [Description("The height of the hill or escarpment relative to the upwind terrain.")]
            public double H
            {
                get { return mH; }
                set { mH = value; }
            }

            private double mLh;
            [Units(ETUnit.LENGTH_LARGE_UNIT, ETUnitRange.POSITIVE_VALUE)]
            [Description("The distance upwind from the crest to where the difference in ground elelvation is half the height of the hill or escarpment.")]
            [DisplayName("Lh")]
            public double Lh
            {
                get { return mLh; }
                set { mLh = value; }
            }

            private double mX;
            [Description("The distance, upwind or downwind, from the crest to the building site.\r\n"
                + "Positive values = Downwind of crest\r\nNegative values = Upwind of crest")]
            [Units(ETUnit.LENGTH_LARGE_UNIT, ETUnitRange.ANY_VALUE)]
            [DisplayName("x")]
            public double x
            {
                get { return mX; }
                set { mX = value; }
            }

            public override string Category(string propertyName)
                => "Topographic Factor";

            /// <summary>
            /// Hides inputs the current option does not use: the override appears only under
            /// Override, and the four hill inputs only under Calculate; every other property falls
            /// back to the base rule.
            /// </summary>
            public override bool Visible(string propertyName, string categoryName)
            {
                if (propertyName == "KztOverride") 
                    return KztOption == UseOption.Override;

                if (propertyName == "HillType" || propertyName == "H" || propertyName == "Lh" || propertyName == "x")
                    return KztOption == UseOption.Calculate;

                return base.Visible(propertyName, categoryName);
            }

            /// <summary>
            /// Built on first request and then shared by every builder, from the listed enum values
            /// and the Utilities.Name selector.
            /// </summary>
            private static readonly Lazy<IReadOnlyDictionary<string, Enum>> mUseOptionMap = 
                MakeLazyMap<UseOption>(Utilities.UseOptions, i => Utilities.Name(i));

            private static readonly Lazy<IReadOnlyDictionary<string, Enum>> mHillTypeMap = 
                MakeLazyMap<TopoHillShape>(Utilities.TopoHillShapes, i => Utilities.Name(i));

            /// <summary>
            /// Returns a map only for the two enum-typed properties and defers to the base class
            /// for the rest.
            /// </summary>
            public override IReadOnlyDictionary<string, Enum> EnumConverter(string propertyName)
            {
                if (propertyName == "KztOption")
                    return mUseOptionMap.Value;

                if (propertyName == "HillType")
                    return mHillTypeMap.Value;

                return base.EnumConverter(propertyName);
            }

            /// <summary>
            /// Field order here is the file format: Read must consume the same types in the same
            /// order, and enums are stored as their int values.
            /// </summary>
            public void Write(BinaryWriter stream)
            {
                stream.Write(VERSION);
                stream.Write((int)KztOption);
                stream.Write(KztOverride);
                stream.Write((int)HillType);
                stream.Write(H);
                stream.Write(Lh);
                stream.Write(x);
                stream.Write(VERSION);
            }

            public void Read(BinaryReader stream)
            {
                // The version returned here goes to DoubleCheckVersion after the fields, pairing
                // with the trailing VERSION that Write appends; reading fields in another order
                // would shift every later value.
                int version = Core.Interfaces.ReadFile.CheckVersion(stream, "Builder", VERSION);
                KztOption = (UseOption)stream.ReadInt32();
                KztOverride = stream.ReadDouble();
                HillType = (TopoHillShape)stream.ReadInt32();

                H = stream.ReadDouble();
                Lh = stream.ReadDouble();
                x = stream.ReadDouble();

                Core.Interfaces.ReadFile.DoubleCheckVersion(stream, version);
            }
        }

        private readonly FactorInfo mOption;
        public FactorInfo Option => mOption;

        private readonly TopoHillShape mHillType;
        public TopoHillShape HillType => mHillType;

        private readonly double mH;
        public double H => mH;

        private readonly double mLh;
        public double Lh => mLh;

        private readonly double mX;
        public double x => mX;

        /// <summary>
        /// Only strictly positive x counts as downwind, so both x = -50 and x = 0 give false.
        /// </summary>
        public bool SiteIsDownwind => x > 0;

        public TopoParameters(
            FactorInfo option,
            TopoHillShape hill,
            double h,
            double lh,
            double _x)
        {
            mOption = option;
            mHillType = hill;
            mH = h;
            mLh = lh;
            mX = _x;
        }

        static TopoParameters()
        {
            _default = new TopoParameters(
                FactorInfo.Ignore,
                TopoHillShape.Ridge2D,
                720.0, 1440.0, 0.0);
        }

        public Builder ToBuilder()
            => new Builder(this);

        /// <summary>
        /// Explicit interface member returning the same builder as the typed ToBuilder, typed
        /// through the interface as a UIObject.
        /// </summary>
        UIObject Building_Codes.ASCE7.IASCE7Data.ToBuilder() => ToBuilder();

        /// <summary>
        /// Returns null when valid, otherwise the first failing message. The option's own check
        /// comes first; H and Lh are checked only when Kzt is calculated, and x is never checked
        /// because any sign is allowed. For example, Calculate with H = 0 and Lh = -1 returns "H
        /// must be positive.".
        /// </summary>
        public string IsValid()
        {
            string message = Option.IsValid("Kzt");
            if (Option.UseOption == UseOption.Calculate)
            {
                return message ?? 
                    FailMessage("H", H) ??
                    FailMessage("Lh", Lh);
            }
            return message;
        }

        internal static string FailMessage(string name, double d)
        {
            // Written as !(d > 0) so that NaN fails along with zero and negatives; d <= 0 would
            // let NaN through.
            if (!(d > 0))
            {
                return name + " must be positive.";
            }
            return null;
        }

        public override bool Equals(object obj)
            => Equals(obj as TopoParameters);

        /// <summary>
        /// Hashes only HillType, which Equals also compares, so equal instances share a hash code;
        /// instances differing only in H, Lh, x or Option collide.
        /// </summary>
        public override int GetHashCode()
            => (int)HillType;

        /// <summary>
        /// Doubles are compared through DoubleUtility.Equals rather than ==, and the option with
        /// ==.
        /// </summary>
        public bool Equals(TopoParameters other)
            => !ReferenceEquals(other, null) &&
                Option == other.Option &&
                HillType == other.HillType &&
                Core.Utility.DoubleUtility.Equals(H, other.H) &&
                Core.Utility.DoubleUtility.Equals(Lh, other.Lh) &&
                Core.Utility.DoubleUtility.Equals(x, other.x);

        public static bool operator ==(TopoParameters a, TopoParameters b)
        {
            // The reference check covers two nulls and the same instance; the null check after it
            // keeps a.Equals from being called on null.
            if (ReferenceEquals(a, b))
                return true;
            if (a is null || b is null)
                return false;

            return a.Equals(b);
        }

        public static bool operator !=(TopoParameters a, TopoParameters b)
            => !(a == b);
    }
}
