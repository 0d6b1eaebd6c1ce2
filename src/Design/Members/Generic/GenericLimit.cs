/*
 * Holds one generic check's tension limit, compression limit and on/off flag as an immutable
 * value, with With* copies, validation, binary persistence and tolerant equality. The public
 * constructor stores both limits as absolute values. Write and the stream constructor bracket the
 * fields with a version marker and must keep the same field order.
 */
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;
using System;

namespace IXRARIX.Design.Members.Generic
{
    public sealed class GenericLimit
    {
        private readonly bool mDoCheck;
        private readonly double mTensionLimit;
        private readonly double mCompressionLimit;

        public bool DoCheck
        {
            get { return mDoCheck; }
        }

        public double TensionLimit
        {
            get { return mTensionLimit; }
        }

        public double CompressionLimit
        {
            get { return mCompressionLimit; }
        }

        /// <summary>
        /// Defaults to a limit of 0.1 in both tension and compression, with the check enabled.
        /// </summary>
        public GenericLimit() : this(0.1, 0.1, true)
        { }

        public GenericLimit(double tensionLimit, double compressionLimit, bool doCheck)
        {
            // Signs are discarded, so -0.2 is stored as 0.2; for instances built here, IsValid can
            // only fail on a zero limit.
            mTensionLimit = Math.Abs(tensionLimit);
            mCompressionLimit = Math.Abs(compressionLimit);
            mDoCheck = doCheck;
        }

        /// <summary>
        /// Written both before and after the fields so a reader can confirm it consumed exactly
        /// this record.
        /// </summary>
        const int cVersionWrite = 20140805;

        public void Write(System.IO.BinaryWriter stream)
        {
            stream.Write(cVersionWrite);
            stream.Write(this.DoCheck);
            stream.Write(this.TensionLimit);
            stream.Write(this.CompressionLimit);
            stream.Write(cVersionWrite);
        }

        public GenericLimit(System.IO.BinaryReader stream)
        {
            // Fields must be read in Write's order (bool, double, double); values from the stream
            // are not passed through Math.Abs.
            int current = ReadFile.CheckVersion(stream, "GenericLimit", cVersionWrite);

            this.mDoCheck = stream.ReadBoolean();
            this.mTensionLimit = stream.ReadDouble();
            this.mCompressionLimit = stream.ReadDouble();

            // Consumes the trailing marker that Write appends, passing the leading version read
            // above.
            ReadFile.DoubleCheckVersion(stream, current);
        }

        /// <summary>
        /// Each copy goes through the public constructor, so the absolute-value rule is applied
        /// again.
        /// </summary>
        public GenericLimit WithCheck(bool doCheck)
            => new GenericLimit(this.TensionLimit, this.CompressionLimit, doCheck);

        public GenericLimit WithTensionLimit(double tensionLimit)
            => new GenericLimit(tensionLimit, this.CompressionLimit, this.DoCheck);

        public GenericLimit WithCompressionLimit(double compressionLimit)
            => new GenericLimit(this.TensionLimit, compressionLimit, this.DoCheck);

        /// <summary>
        /// Returns null when valid; the tension message takes precedence if both limits are bad.
        /// </summary>
        public string IsValid()
        {
            if (TensionLimit <= 0)
                return "Tension limit must be positive.";
            if (CompressionLimit <= 0)
                return "Compression limit must be positive.";
            return null;
        }

        // Equality
        public override bool Equals(object obj)
        {
            return this.Equals(obj as GenericLimit);
        }

        public bool Equals(GenericLimit other)
        {
            // Limits count as equal within a tolerance of 0.0001, so 0.1 and 0.10005 match.
            return other != null
                && this.DoCheck == other.DoCheck
                && EqualLimit(this.TensionLimit, other.TensionLimit)
                && EqualLimit(this.CompressionLimit, other.CompressionLimit);
        }

        /// <summary>
        /// Only DoCheck is hashed, because limits equal within tolerance could still hash
        /// differently, which would break the rule that equal objects share a hash.
        /// </summary>
        public override int GetHashCode()
            => this.DoCheck.GetHashCode();

        private static bool EqualLimit(double t1, double t2)
            => DoubleUtility.EqualsWithTolerance(t1, t2, 0.0001);

        public static bool operator ==(GenericLimit a, GenericLimit b)
        {
            // This also makes two null references equal.
            if (ReferenceEquals(a, b))
                return true;

            // The casts to object stop these null tests from calling this operator again.
            if (((object)a == null) || ((object)b == null))
                return false;

            return a.Equals(b);
        }

        public static bool operator !=(GenericLimit a, GenericLimit b)
        {
            return !(a == b);
        }
    }
}
