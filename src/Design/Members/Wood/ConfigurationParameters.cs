/*
 * Holds the member configuration choices that affect a wood section: whether laminations are
 * multi-piece, an optional notch with its depth and offset, and an optional bolt-hole reduction
 * with hole diameter and bolt count. The type is immutable; edits go through the With methods,
 * each copying every other setting into a new instance, and IsValid reports the first invalid
 * setting as a message or null. Write and the reading constructor share one field order bracketed
 * by a version marker, and Equals compares every setting.
 */
using System;
using System.IO;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;

namespace IXRARIX.Design.Members.Wood
{
    public sealed class ConfigurationParameters
    {
        /// <summary>
        /// With no notch and no bolt-hole reduction, the notch and bolt numbers here are carried
        /// but not checked; they still pass IsValid if either option is later turned on, since 1.0,
        /// 0.5 and 1 are all positive.
        /// </summary>
        public static ConfigurationParameters Default { get; } = new ConfigurationParameters(false,
                                                                                             NotchType.None, 
                                                                                             1.0, 1.0, 
                                                                                             false, 
                                                                                             0.5, 1);

        public bool HasMultiPieceLams => mHasMultiPieceLams;
        public NotchType NotchType => mNotchType;
        public double NotchDepth => mNotchDepth;
        public double NotchOffset => mNotchOffset;
        public bool UseBoltHoleReduction => mUseBoltHoleReduction;
        public double BoltHoleDiameter => mBoltHoleDiameter;
        public int NumBolts => mNumBolts;

        readonly bool mHasMultiPieceLams;
        readonly NotchType mNotchType;
        readonly double mNotchDepth;
        readonly double mNotchOffset;
        readonly bool mUseBoltHoleReduction;
        readonly double mBoltHoleDiameter;
        readonly int mNumBolts;

        private ConfigurationParameters(bool hasMultiPieceLams, 
                                        NotchType notchType,
                                        double notchDepth,
                                        double notchOffset,
                                        bool useBoltHoleReduction,
                                        double boltHoleDiameter,
                                        int numBolts)
        {
            mHasMultiPieceLams = hasMultiPieceLams;
            mNotchType = notchType;
            mNotchDepth = notchDepth;
            mNotchOffset = notchOffset;
            mUseBoltHoleReduction = useBoltHoleReduction;
            mBoltHoleDiameter = boltHoleDiameter;
            mNumBolts = numBolts;
        }

        /// <summary>
        /// Returns null when valid, otherwise the first failing message in the order below. Depth
        /// and offset are checked only when the notch type is not None, and diameter and count only
        /// when bolt-hole reduction is on, so Default.WithNotchDepth(0) still passes while
        /// Default.WithNotchType(t).WithNotchDepth(0), for any t other than None, returns the notch
        /// depth message.
        /// </summary>
        public string IsValid()
        {
            if (NotchType != NotchType.None && NotchDepth <= 0.0)
                return "Notch depth must be positive.";
            if (NotchType != NotchType.None && NotchOffset <= 0.0)
                return "Notch offset must be positive.";

            if (UseBoltHoleReduction && BoltHoleDiameter <= 0.0)
                return "Bolt hole diameter must be positive.";
            if (UseBoltHoleReduction && NumBolts <= 0)
                return "Number of bolts must be positive.";

            return null;
        }

        /// <summary>
        /// Each With method builds a fresh instance through the private constructor, so a caller
        /// must keep the returned value; the instance it was called on does not change.
        /// </summary>
        public ConfigurationParameters WithMultiPieceLams(bool hasMPL) => new ConfigurationParameters(hasMPL, NotchType, NotchDepth, NotchOffset, UseBoltHoleReduction, BoltHoleDiameter, NumBolts);
        public ConfigurationParameters WithNotchType(NotchType type) => new ConfigurationParameters(HasMultiPieceLams, type, NotchDepth, NotchOffset, UseBoltHoleReduction, BoltHoleDiameter, NumBolts);
        public ConfigurationParameters WithNotchDepth(double depth) => new ConfigurationParameters(HasMultiPieceLams, NotchType, depth, NotchOffset, UseBoltHoleReduction, BoltHoleDiameter, NumBolts);
        public ConfigurationParameters WithNotchOffset(double offset) => new ConfigurationParameters(HasMultiPieceLams, NotchType, NotchDepth, offset, UseBoltHoleReduction, BoltHoleDiameter, NumBolts);
        public ConfigurationParameters WithBoltHoleReduction(bool useBHR) => new ConfigurationParameters(HasMultiPieceLams, NotchType, NotchDepth, NotchOffset, useBHR, BoltHoleDiameter, NumBolts);
        public ConfigurationParameters WithBoltHoleDiameter(double boltDia) => new ConfigurationParameters(HasMultiPieceLams, NotchType, NotchDepth, NotchOffset, UseBoltHoleReduction, boltDia, NumBolts);
        public ConfigurationParameters WithNumBolts(int numberOfBolts) => new ConfigurationParameters(HasMultiPieceLams, NotchType, NotchDepth, NotchOffset, UseBoltHoleReduction, BoltHoleDiameter, numberOfBolts);


        /// <summary>
        /// Writes a bool, the 16-bit notch type, two doubles, a bool, a double and the 32-bit bolt
        /// count between two copies of the version marker; the reading constructor expects exactly
        /// this order.
        /// </summary>
        public void Write(BinaryWriter stream)
        {
            stream.Write(20161006);

            stream.Write(HasMultiPieceLams);
            stream.Write((short)NotchType);
            stream.Write(NotchDepth);
            stream.Write(NotchOffset);
            stream.Write(UseBoltHoleReduction);
            stream.Write(BoltHoleDiameter);
            stream.Write(NumBolts);

            stream.Write(20161006);
        }
        public ConfigurationParameters(BinaryReader stream)
        {
            // The version returned here is passed to DoubleCheckVersion after the last field,
            // where the stream is positioned at the trailing marker that Write emits.
            var version = ReadFile.CheckVersion(stream, nameof(ConfigurationParameters), 20161006);
            mHasMultiPieceLams = stream.ReadBoolean();
            mNotchType = (NotchType)stream.ReadInt16();
            mNotchDepth = stream.ReadDouble();
            mNotchOffset = stream.ReadDouble();
            mUseBoltHoleReduction = stream.ReadBoolean();
            mBoltHoleDiameter = stream.ReadDouble();
            mNumBolts = stream.ReadInt32();
            ReadFile.DoubleCheckVersion(stream, version);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as ConfigurationParameters);
        }
        /// <summary>
        /// Uses only the notch type, which is consistent with Equals since equal instances always
        /// have the same notch type.
        /// </summary>
        public override int GetHashCode()
        {
            return (int)NotchType;
        }
        /// <summary>
        /// Doubles go through DoubleUtility.Equals rather than ==, while the booleans, the enum and
        /// the bolt count are compared exactly.
        /// </summary>
        public bool Equals(ConfigurationParameters other)
        {
            if (other is null)
                return false;

            return HasMultiPieceLams == other.HasMultiPieceLams &&
                   NotchType == other.NotchType &&
                   DoubleUtility.Equals(NotchDepth, other.NotchDepth) &&
                   DoubleUtility.Equals(NotchOffset, other.NotchOffset) &&
                   UseBoltHoleReduction == other.UseBoltHoleReduction &&
                   DoubleUtility.Equals(BoltHoleDiameter, other.BoltHoleDiameter) &&
                   NumBolts == other.NumBolts;
        }
        public static bool operator ==(ConfigurationParameters a, ConfigurationParameters b)
        {
            if (ReferenceEquals(a, b))
                return true;
            if ((a is null) || (b is null))
                return false;

            return a.Equals(b);
        }
        public static bool operator !=(ConfigurationParameters a, ConfigurationParameters b)
        {
            return !(a == b);
        }
    }
}
