/*
 * Bundles the wood design conditions (a CFactors set, moisture, temperature, KM choice and a
 * slenderness-limit flag) into one immutable value. Callers start from Default and change one
 * setting at a time through the With methods, each of which returns a new instance and leaves the
 * original untouched. Instances round-trip through a binary stream: Write emits a version marker,
 * the fields and the marker again, and the reading constructor consumes them in the same order.
 * Equality compares all five settings.
 */
using System;
using System.IO;
using IXRARIX.Core.Interfaces;

namespace IXRARIX.Design.Members.Wood
{
    public sealed class CData
    {
        /// <summary>
        /// Starting point for the With methods; the slenderness limit increase is off by default.
        /// </summary>
        public static CData Default { get; } = new CData(CFactors.Default,
                                                         WoodMoisture.Dry, WoodTemp.Cool,
                                                         WoodKM.TwelveHundred,
                                                         false);

        readonly CFactors mFactors;
        readonly WoodMoisture mMoisture;
        readonly WoodTemp mTemperature;
        readonly WoodKM mKM;
        readonly bool mSlendernessLimitIncrease;

        CData(CFactors cFactors, WoodMoisture moisture, WoodTemp temperature, WoodKM km, bool slendernessLimitIncrease)
        {
            mFactors = cFactors;
            mMoisture = moisture;
            mTemperature = temperature;
            mKM = km;
            mSlendernessLimitIncrease = slendernessLimitIncrease;
        }

        public CFactors Factors => mFactors;
        public WoodMoisture MoistureCondition => mMoisture;
        public WoodTemp Temperature => mTemperature;
        public WoodKM KM => mKM;
        public bool SlendernessLimitIncrease => mSlendernessLimitIncrease;

        public string IsValid()
        {
            return Factors.IsValid();
        }

        public CData WithFactors(CFactors cFactors) => new CData(cFactors, MoistureCondition, Temperature, KM, SlendernessLimitIncrease);
        public CData WithMoisture(WoodMoisture moisture) => new CData(Factors, moisture, Temperature, KM, SlendernessLimitIncrease);
        public CData WithTemperature(WoodTemp temp) => new CData(Factors, MoistureCondition, temp, KM, SlendernessLimitIncrease);
        public CData WithKM(WoodKM km) => new CData(Factors, MoistureCondition, Temperature, km, SlendernessLimitIncrease);
        public CData WithSlendernessLimitIncrease(bool slendernessIncrease) => new CData(Factors, MoistureCondition, Temperature, KM, slendernessIncrease);

        /// <summary>
        /// Field order here must match the reading constructor exactly, because the enums are
        /// stored as bare 16-bit values and nothing tags each field; the marker is written before
        /// and after so the reader can confirm both ends.
        /// </summary>
        public void Write(BinaryWriter stream)
        {
            stream.Write(20190416);

            Factors.Write(stream);
            stream.Write((short)MoistureCondition);
            stream.Write((short)Temperature);
            stream.Write((short)KM);
            stream.Write(SlendernessLimitIncrease);

            stream.Write(20190416);
        }
        public CData(BinaryReader stream)
        {
            int version = ReadFile.CheckVersion(stream, nameof(CData), 20190416);

            mFactors = new CFactors(stream);
            mMoisture = (WoodMoisture)stream.ReadInt16();
            mTemperature = (WoodTemp)stream.ReadInt16();
            mKM = (WoodKM)stream.ReadInt16();
            // The flag is read only when the version returned by CheckVersion is at least the
            // marker value; for an older version the && short-circuits, no byte is consumed and
            // the flag is false.
            mSlendernessLimitIncrease = version >= 20190416 && stream.ReadBoolean();

            ReadFile.DoubleCheckVersion(stream, version);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as CData);
        }
        /// <summary>
        /// Hashes only the moisture condition, which stays consistent with Equals because equal
        /// instances always share it.
        /// </summary>
        public override int GetHashCode()
        {
            return (int)MoistureCondition;
        }
        public bool Equals(CData other)
        {
            if (other is null)
                return false;

            return Factors == other.Factors &&
                   MoistureCondition == other.MoistureCondition &&
                   Temperature == other.Temperature &&
                   KM == other.KM &&
                   SlendernessLimitIncrease == other.SlendernessLimitIncrease;
        }
        public static bool operator ==(CData a, CData b)
        {
            if (ReferenceEquals(a, b))
                return true;
            if ((a is null) || (b is null))
                return false;

            return a.Equals(b);
        }
        public static bool operator !=(CData a, CData b)
        {
            return !(a == b);
        }
    }
}
