/*
 * Holds the inputs that decide how the wind gust-effect factor is obtained for rigid and flexible
 * buildings, as immutable values each paired with a nested mutable Builder. The Builder is what a
 * property editor and the binary reader and writer work on. ToBuilder copies an immutable value
 * into a Builder, and ToImmutable turns the edited fields back into a new value. Both value types
 * compare by content. IsValid returns null when the inputs are acceptable, or else a message for
 * the first problem it finds.
 */
using System;
using System.ComponentModel;
using System.IO;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Units;
using IXRARIX.Core.Utility;
using IXRARIX.Core.Utility.Reflection;
using static System.Math;
using UnitNameAttribute = IXRARIX.Core.Utility.Reflection.UnitsAttribute;

namespace IXRARIX.Data.Load.ASCE7.Wind
{
    // ReSharper disable once InconsistentNaming
    public class GustRigid : BaseGust, Building_Codes.ASCE7.IASCE7Data
    {
        /// <summary>
        /// Editable form of GustRigid; every property it exposes is grouped under the single
        /// category CAT.
        /// </summary>
        [DisplayName("Gust Factor - Rigid Building")]
        public class Builder : UIObject, IReadWrite
        {
            public const string CAT = "Gust Factor - Rigid Building";

            [Description("Should the gust factor be set to 0.85?\r\nOtherwise, the gust factor for rigid buildings will be calculated per ASCE 7 Section 26.11.4")]
            [DisplayName("Use G = 0.85")]
            [BooleanText("Yes", "No")]
            public bool UsePoint85 { get; set; }

            /// <summary>
            /// Starting from Default means a freshly created editor has UsePoint85 switched on.
            /// </summary>
            public Builder() : this(GustRigid.Default) { }
            public Builder(GustRigid data)
            {
                UsePoint85 = data.UsePoint85;
            }

            public GustRigid ToImmutable()
            {
                return new GustRigid(UsePoint85);
            }

            public override string Category(string propertyName)
            {
                return CAT;
            }

            /// <summary>
            /// The stored layout is a version marker, the flag, and the same marker again. Read
            /// must consume the same fields in the same order, or everything after it in the stream
            /// is misread.
            /// </summary>
            public void Write(BinaryWriter stream)
            {
                stream.Write(20210216);
                stream.Write(UsePoint85);
                stream.Write(20210216);
            }

            public void Read(BinaryReader stream)
            {
                // The value returned from checking the leading marker is handed to
                // DoubleCheckVersion after the field, pairing it with the trailing marker.
                var prevVersion = stream.CheckVersion("Builder", 20210216);

                UsePoint85 = stream.ReadBoolean();

                stream.DoubleCheckVersion(prevVersion);
            }
        }

        /// <summary>
        /// The shared default uses the fixed value of 0.85 rather than the calculation.
        /// </summary>
        private static readonly GustRigid smDefault = new GustRigid(true);

        public static GustRigid Default { get { return smDefault; } }

        private readonly bool mUsePoint85;

        public GustRigid(bool usePoint85)
        {
            mUsePoint85 = usePoint85;
        }

        public Builder ToBuilder()
        {
            return new Builder(this);
        }

        UIObject Building_Codes.ASCE7.IASCE7Data.ToBuilder()
        {
            return ToBuilder();
        }

        public bool UsePoint85 { get { return mUsePoint85; } }

        /// <summary>
        /// A single boolean has no invalid state, so no message is ever returned.
        /// </summary>
        public override string IsValid()
        {
            return null;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as GustRigid);
        }

        /// <summary>
        /// Every instance hashes to the same value, which stays consistent with Equals because
        /// equal objects always share a hash.
        /// </summary>
        public override int GetHashCode()
        {
            return (1).GetHashCode();
        }

        public bool Equals(GustRigid other)
        {
            return other != null
                   && UsePoint85 == other.UsePoint85;
        }

        /// <summary>
        /// Reference equality settles the both-null and same-instance cases first. The casts to
        /// object keep the null checks from calling back into this operator.
        /// </summary>
        public static bool operator ==(GustRigid a, GustRigid b)
        {
            if (ReferenceEquals(a, b))
                return true;
            if (((object)a == null) || ((object)b == null))
                return false;
            return a.Equals(b);
        }

        public static bool operator !=(GustRigid a, GustRigid b)
        {
            return !(a == b);
        }
    }

    // ReSharper disable once InconsistentNaming
    public class GustFlexible : BaseGust, Building_Codes.ASCE7.IASCE7Data
    {
        [DisplayName("Gust Factor - Flexible Building")]
        public class Builder : UIObject, IReadWrite
        {
            public const string CAT = "Gust Factor - Flexible Building";

            [Description("The fundamental natural frequency of the building in the wind direction under consideration.")]
            [DisplayName("Fundamental natural frequency, η1 (Hz)")]
            [Units(ETUnit.UNITLESS_UNIT, ETUnitRange.POSITIVE_VALUE)]
            public double N1 { get; set; }

            [DisplayName("Damping ratio, β")]
            [Units(ETUnit.UNITLESS_UNIT, ETUnitRange.SPECIFIED_RANGE, 0, 1)]
            [Description("The damping ratio, percent critical for the building in the wind direction under consideration.\r\n(e.g. for 2% damping, enter 0.02)")]
            public double Beta { get; set; }

            public Builder() : this(GustFlexible.Default) { }
            public Builder(GustFlexible data)
            {
                N1 = data.n1;
                Beta = data.beta;
            }

            public GustFlexible ToImmutable()
            {
                return new GustFlexible(N1, Beta);
            }

            public override string Category(string propertyName)
            {
                return CAT;
            }

            /// <summary>
            /// Layout: marker, N1, Beta, marker. Read takes the two doubles back in this same
            /// order.
            /// </summary>
            public void Write(BinaryWriter stream)
            {
                stream.Write(20210216);
                stream.Write(N1);
                stream.Write(Beta);
                stream.Write(20210216);
            }

            public void Read(BinaryReader stream)
            {
                var prevVersion = stream.CheckVersion("Builder", 20210216);

                N1 = stream.ReadDouble();
                Beta = stream.ReadDouble();

                stream.DoubleCheckVersion(prevVersion);
            }
        }

        /// <summary>
        /// The default of 0.9 Hz with 0.02 damping passes IsValid, because 0.9 is below 1.0 and
        /// 0.02 lies in (0, 1].
        /// </summary>
        private static readonly GustFlexible smDefault = new GustFlexible(0.9, 0.02);
        public static GustFlexible Default { get { return smDefault; } }

        private readonly double mN1;

        private readonly double mBeta;

        public GustFlexible(double naturalFrequency, double dampingRatio)
        {
            mN1 = naturalFrequency;
            mBeta = dampingRatio;
        }

        public Builder ToBuilder()
        {
            return new Builder(this);
        }

        UIObject Building_Codes.ASCE7.IASCE7Data.ToBuilder()
        {
            return ToBuilder();
        }

        public double n1 { get { return mN1; } }

        public double beta { get { return mBeta; } }

        /// <summary>
        /// Checks run in order and stop at the first failure, so the frequency message wins over
        /// any damping message. For example, n1 = 1.2 with beta = 0 returns only the frequency
        /// message, while n1 = 0.5 with beta = 1.5 passes the first two checks and fails the third.
        /// Exactly 1.0 Hz is rejected, but beta = 1.0 is accepted.
        /// </summary>
        public override string IsValid()
        {
            if (n1 >= 1)
                return "Flexible buildings should have a natural frequency less than 1.0 Hz.";
            if (beta <= 0)
                return "The damping ratio must be positive.";
            if (beta > 1.0)
                return "The damping ratio should not exceed 1.0";
            return null;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as GustFlexible);
        }

        public override int GetHashCode()
        {
            return (1).GetHashCode();
        }

        public bool Equals(GustFlexible other)
        {
            // Both doubles are compared through DoubleUtility.Equals rather than exact ==.
            return other != null
                   && DoubleUtility.Equals(n1, other.n1)
                   && DoubleUtility.Equals(beta, other.beta);
        }

        public static bool operator ==(GustFlexible a, GustFlexible b)
        {
            if (ReferenceEquals(a, b))
                return true;
            if (((object)a == null) || ((object)b == null))
                return false;
            return a.Equals(b);
        }

        public static bool operator !=(GustFlexible a, GustFlexible b)
        {
            return !(a == b);
        }
    }
}
