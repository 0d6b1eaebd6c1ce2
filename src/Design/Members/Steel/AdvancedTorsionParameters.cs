/*
 * Holds an immutable set of torsion-check options, the advanced-check flag plus the start and end
 * boundary conditions, and stores them as a binary record framed by a version marker. Callers
 * start from Default and use the With methods, each of which returns a new instance, so a shared
 * instance never changes. Equality compares all three values.
 */
using System.IO;
using IXRARIX.Core.Interfaces;

namespace IXRARIX.Design.Members.Steel
{
    public sealed class AdvancedTorsionParameters
    {
        public static AdvancedTorsionParameters Default { get; } = new AdvancedTorsionParameters(false, TorsionBC.Pinned, TorsionBC.Pinned);

        private AdvancedTorsionParameters(bool performAdvancedTorsionCheck, TorsionBC startBC, TorsionBC endBC)
        {
            this.PerformAdvancedTorsion = performAdvancedTorsionCheck;
            this.StartBC = startBC;
            this.EndBC = endBC;
        }

        public bool PerformAdvancedTorsion { get; }
        public TorsionBC StartBC { get; }
        public TorsionBC EndBC { get; }

        public AdvancedTorsionParameters WithAdvancedTorsionCheck(bool performAdvancedTorsion)
        {
            return new AdvancedTorsionParameters(performAdvancedTorsion, this.StartBC, this.EndBC);
        }

        public AdvancedTorsionParameters WithStartBC(TorsionBC startBC)
        {
            return new AdvancedTorsionParameters(this.PerformAdvancedTorsion, startBC, this.EndBC);
        }

        public AdvancedTorsionParameters WithEndBC(TorsionBC endBC)
        {
            return new AdvancedTorsionParameters(this.PerformAdvancedTorsion, this.StartBC, endBC);
        }

        #region Write & Read

        public void Write(BinaryWriter stream)
        {
            // The same marker is written before and after the fields and checked at both ends by
            // the reading constructor, so fields must be read there in exactly this order.
            stream.Write(20161003);

            stream.Write(this.PerformAdvancedTorsion);
            // Boundary conditions are stored as 16-bit values, so every TorsionBC value must fit
            // in a short.
            stream.Write((short)this.StartBC);
            stream.Write((short)this.EndBC);

            stream.Write(20161003);
        }

        public AdvancedTorsionParameters(BinaryReader stream)
        {
            int version = ReadFile.CheckVersion(stream, nameof(AdvancedTorsionParameters), 20161003);

            PerformAdvancedTorsion = stream.ReadBoolean();
            StartBC = (TorsionBC)stream.ReadInt16();
            EndBC = (TorsionBC)stream.ReadInt16();

            ReadFile.DoubleCheckVersion(stream, version);
        }

        #endregion Write & Read

        #region Equality

        public override bool Equals(object obj)
        {
            return Equals(obj as AdvancedTorsionParameters);
        }

        public override int GetHashCode()
        {
            // Hashes only StartBC; equal instances always share it, so this agrees with Equals.
            return StartBC.GetHashCode();
        }

        public bool Equals(AdvancedTorsionParameters other)
        {
            // other != null uses the overloaded operator, which settles a null argument by
            // reference checks and does not call back into this method.
            return
                other != null &&
                this.PerformAdvancedTorsion == other.PerformAdvancedTorsion &&
                this.StartBC == other.StartBC &&
                this.EndBC == other.EndBC;
        }

        public static bool operator ==(AdvancedTorsionParameters x, AdvancedTorsionParameters y)
        {
            if (ReferenceEquals(x, y))
                return true;
            if (x is null || y is null)
                return false;
            return x.Equals(y);
        }

        public static bool operator !=(AdvancedTorsionParameters x, AdvancedTorsionParameters y)
        {
            return !(x == y);
        }

        #endregion Equality
    }
}
