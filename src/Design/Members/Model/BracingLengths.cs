/*
 * Immutable record of a member's bracing lengths and effective length factors, checked for
 * negative input on construction. Effective lengths are derived on demand as factor times length.
 */
using System;

namespace IXRARIX.Design.Members.Model
{
    public class BracingLengths
    {
        public BracingLengths(double lbz, double lz, double ly, double ltor, double kz, double ky, double ktor, double length)
        {
            // A negative value throws ArgumentOutOfRangeException naming that argument; zero is
            // accepted.
            if (lbz < 0.0)
                throw new ArgumentOutOfRangeException("lbz");
            if (lz < 0.0)
                throw new ArgumentOutOfRangeException("lz");
            if (ly < 0.0)
                throw new ArgumentOutOfRangeException("ly");
            if (ltor < 0.0)
                throw new ArgumentOutOfRangeException("ltor");
            if (kz < 0.0)
                throw new ArgumentOutOfRangeException("kz");
            if (ky < 0.0)
                throw new ArgumentOutOfRangeException("ky");
            if (length < 0.0)
                throw new ArgumentOutOfRangeException("length");

            mLbz = lbz;
            mLz = lz;
            mLy = ly;
            mLtor = ltor;
            mKz = kz;
            mKy = ky;
            mKtorsion = ktor;
            mMemberLength = length;
        }

        /// <summary>
        /// Stored as given and not used in any of the products below.
        /// </summary>
        public double Lbz
        {
            get { return mLbz; }
        }

        public double Lz
        {
            get { return mLz; }
        }

        public double Ly
        {
            get { return mLy; }
        }

        public double Ltor
        {
            get { return mLtor; }
        }

        public double Kz
        {
            get { return mKz; }
        }

        public double Ky
        {
            get { return mKy; }
        }

        public double Ktorsion
        {
            get { return mKtorsion; }
        }

        public double MemberLength
        {
            get { return mMemberLength; }
        }

        /// <summary>
        /// Factor times length, e.g. Kz 0.8 and Lz 120.0 give KLz 96.0; KLy combines Ky and Ly the
        /// same way.
        /// </summary>
        public double KLz
        {
            get { return Kz * Lz; }
        }

        public double KLy
        {
            get { return Ky * Ly; }
        }

        /// <summary>
        /// Uses Ltor with its own factor, so a Ktorsion of 1.0 leaves Ltor unchanged.
        /// </summary>
        public double KLtor
        {
            get { return Ktorsion * Ltor; }
        }

        private readonly double mLbz;

        private readonly double mLz;

        private readonly double mLy;

        private readonly double mLtor;

        private readonly double mKz;

        private readonly double mKy;

        private readonly double mKtorsion;

        private readonly double mMemberLength;
    }
}
