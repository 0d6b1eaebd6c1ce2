/*
 * Holds one immutable material's elastic modulus, Poisson's ratio, thermal coefficient, unit
 * weight and optional steel yield value. Their ranges are checked by debug assertions in the
 * constructor. Copies with one value changed go through the same constructor, and equality
 * compares the name exactly and each number within its own tolerance.
 */
using System;
using IXRARIX.Core.Utility;
using IXRARIX.Core.Engineering;

namespace IXRARIX.FEA.Model
{
    public sealed class Material: IMeshMaterial
    {
        public static readonly Material Default;

        private readonly string mProductId;
        private readonly double mYoungsModulus, mPoissonsRatio, mThermalCoefficient, mGamma;
        private readonly double? mSteelFy;

        /// <summary>
        /// A gamma of zero is accepted and gives a weightless material, as Default has; fy may be
        /// left null when there is no steel yield value.
        /// </summary>
        public Material(string name, double e, double nu, double alpha, double gamma, double? fy = null)
        {
            Debugging.AssertString(name, "name sent to fea model material");
            Debugging.AssertCondition(e > 0 && e < 1.0e7, "e out of range");
            Debugging.AssertCondition(nu > 0 && nu <= 0.5, "nu out of range");
            Debugging.AssertCondition(alpha >= 0 && alpha < 1.0e12, "alpha out of range");
            Debugging.AssertCondition(gamma >= 0 && gamma < 1.0e12, "gamma out of range");
            Debugging.AssertCondition(fy == null || fy > 0, "fy must be positive");
            
            mProductId = name;
            mYoungsModulus = e;
            mPoissonsRatio = nu;
            mThermalCoefficient = alpha;
            mGamma = gamma;
            mSteelFy = fy;
        }

        public string ProductID
        {
            get { return mProductId; }
        }

        public double E
        {
            get { return mYoungsModulus; }
        }

        public double Nu
        {
            get { return mPoissonsRatio; }
        }

        public double ThermalCoefficient
        {
            get { return mThermalCoefficient; }
        }

        public double Gamma
        {
            get { return mGamma; }
        }

        public double? SteelFy
        {
            get { return mSteelFy; }
        }

        public double ShearModulus
        {
            // Isotropic relation G = E / (2(1 + nu)). For example, E = 1000 and nu = 0.25 give
            // 1000 / 2.5 = 400.
            get { return E/(2.0*(1.0 + Nu)); }
        }


        /// <summary>
        /// Builds through the constructor, so the range assertions run again for the new name.
        /// </summary>
        public Material WithName(string name)
        {
            return new Material(name, E, Nu, ThermalCoefficient, Gamma, SteelFy);
        }

        public Material WithE(double e)
        {
            return new Material(ProductID, e, Nu, ThermalCoefficient, Gamma, SteelFy);
        }
        public override bool Equals(object obj)
        {
            return Equals(obj as Material);
        }

        public override int GetHashCode()
        {
            // Hashes the name only. This agrees with Equals, which requires identical names, while
            // materials that differ only in numbers share a hash.
            return ProductID.GetHashCode();
        }

        public bool Equals(Material other)
        {
            // The numbers match within fixed absolute tolerances. SteelFy must be present on both
            // or absent on both, and when present the two values must match within 0.01.
            return other != null
                && ProductID == other.ProductID
                && E.EqualsWithTolerance(other.E, 0.01)
                && Nu.EqualsWithTolerance(other.Nu, 0.0001)
                && ThermalCoefficient.EqualsWithTolerance(other.ThermalCoefficient, 0.000000001)
                && Gamma.EqualsWithTolerance(other.Gamma, 0.00000001)
                && SteelFy.HasValue == other.SteelFy.HasValue && (!SteelFy.HasValue || SteelFy.Value.EqualsWithTolerance(other.SteelFy.Value, 0.01));
        }


        public static bool operator ==(Material a, Material b)
        {
            // Same reference, including both null, is equal. Exactly one null is unequal. Anything
            // else goes to the tolerance-based Equals.
            if (ReferenceEquals(a,b))
                return true;
            if (ReferenceEquals(a, null) || ReferenceEquals(b, null))
                return false;
            return a.Equals(b);
        }
        public static bool operator !=(Material a, Material b)
        {
            return !(a == b);
        }

        static Material()
        {
            // Shared fallback material: modulus 1000, Poisson's ratio 0.25, a small thermal
            // coefficient, no weight and no steel yield value.
            Default = new Material("default", 1000.0, 0.25, 0.000005, 0.0, null);
        }

    }
}
