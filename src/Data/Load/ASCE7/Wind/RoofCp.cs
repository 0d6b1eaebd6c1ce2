/*
 * Stores external roof pressure coefficients as an ordered list with one value per roof region,
 * and compares instances by value. Editing goes through the nested Builder. ToBuilder copies the
 * regions into a mutable list, and N grows or shrinks that list. CpValues exposes the list under
 * "Region i: Cp" keys, which SetDynamicValue maps back to list indexes, and ToImmutable builds a
 * new RoofCp. The Builder also writes and reads its region count and values in a binary stream.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Units;
using IXRARIX.Core.Utility;
using IXRARIX.Core.Utility.Reflection;

namespace IXRARIX.Data.Load.ASCE7.Wind
{
    public class RoofCp : Building_Codes.ASCE7.IASCE7Data
    {
        public static RoofCp Default => mDefault;

        /// <summary>
        /// Order matters: index 0 is Region 1 everywhere else, and Equals compares the lists in
        /// sequence.
        /// </summary>
        public RoofCp(params double[] regionCp) => mRegions = regionCp.ToList();

        public Builder ToBuilder() => new Builder(this);

        UIObject Building_Codes.ASCE7.IASCE7Data.ToBuilder() => ToBuilder();

        public IReadOnlyList<double> Regions => mRegions;

        public string IsValid()
        {
            // Returns null when valid. Any zero region fails, while an empty list passes because
            // Any finds nothing.
            return !Regions.Any(DoubleUtility.IsZero) ? null : "Roof Cp value should not be zero.";
        }
        public override bool Equals(object obj)
        {
            return Equals(obj as RoofCp);
        }

        public override int GetHashCode()
        {
            // Hashes on the count only. Equal instances must have the same length under
            // SequenceEqual, so they always hash alike.
            return Regions.Count;
        }

        public bool Equals(RoofCp other)
        {
            return other is object && Regions.SequenceEqual(other.Regions, DoubleUtility.EqualityComparer);
        }

        public static bool operator ==(RoofCp a, RoofCp b)
        {
            // The reference check comes first, so two null operands compare equal.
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

        public static bool operator !=(RoofCp a, RoofCp b)
        {
            return !(a == b);
        }

        private static readonly RoofCp mDefault = new RoofCp(-0.9, -0.5, -0.3);

        private readonly IReadOnlyList<double> mRegions;

        [DisplayName("Roof Pressure Coefficients")]
        public class Builder : UIObject, IReadWrite
        {
            /// <summary>
            /// A new Builder starts from Default, which gives three regions.
            /// </summary>
            public Builder() : this(RoofCp.Default) { }
            public Builder(RoofCp data)
            {
                mNumberOfRegions = data.Regions.Count;
                mCpValues = data.Regions.ToList();
            }

            public RoofCp ToImmutable() => new RoofCp(CpValues.Values.ToArray());


            [IntValueRange(4, 1), DisplayName("Number of regions"), Category("Roof Pressure Coefficients"), Description("The number of regions to calculate roof pressure values in the wind direction under consideration.")]
            public int N
            {
                get => mNumberOfRegions;
                set
                {
                    if (mNumberOfRegions == value)
                    {
                        return;
                    }
                    // Shrinking drops trailing regions, and growing appends -0.9 for each new one.
                    // Going from 3 to 5 adds two -0.9 entries; going from 3 to 1 removes the
                    // entries at indexes 1 and 2.
                    if (value < mNumberOfRegions)
                    {
                        mCpValues.RemoveRange(value, mNumberOfRegions - value);
                    }
                    else
                    {
                        mCpValues.AddRange(Enumerable.Repeat(-0.9, value - mNumberOfRegions));
                    }
                    mNumberOfRegions = value;
                    InvalidateCategories();
                }
            }


            [Description("The Cp values for the roof regions in the wind direction under consideration."), Units(ETUnit.UNITLESS_UNIT, ETUnitRange.ANY_VALUE), Category("Roof Pressure Coefficients")]
            public Dictionary<string, double> CpValues => mCpValues.Select((x, i) => (Name: $"Region {i + 1}: Cp", Value: x))
                    .ToDictionary(p => p.Name, p => p.Value);

            private int mNumberOfRegions;

            private readonly List<double> mCpValues;

            public override void SetDynamicValue(string propertyName, string key, object value)
            {
                if (propertyName == "CpValues")
                {
                    ReadCollection(mCpValues, ref key, ref value);
                }
                base.SetDynamicValue(propertyName, key, value);
            }

            private static void ReadCollection<T>(List<T> collection, ref string key, ref object value)
            {
                // Parses the region number from the key. "Region 2: Cp" splits on spaces and
                // colons into "Region", "2", "" and "Cp", and element 1 gives index 1. A number
                // that fails to parse leaves the list unchanged. A number outside 1 to N makes the
                // list indexer throw.
                if (int.TryParse(key.Split(new char[] { ' ', ':' })[1], out int i))
                {
                    collection[i - 1] = (T)value;
                }
            }

            public void Write(System.IO.BinaryWriter stream)
            {
                // The layout is marker, region count, values, marker. Read must take the same
                // fields in the same order.
                stream.Write(20210216);
                stream.Write(mNumberOfRegions);
                ReadFile.WriteSeq(stream, mCpValues);
                stream.Write(20210216);
            }

            public void Read(System.IO.BinaryReader stream)
            {
                int num = ReadFile.CheckVersion(stream, nameof(Builder), 20210216);
                mNumberOfRegions = stream.ReadInt32();
                ReadFile.ReadSeq(stream, mCpValues);
                ReadFile.DoubleCheckVersion(stream, num);
            }
        }
    }
}
