/*
 * Holds an immutable set of CAD import settings: a coordinate multiplier, a number of arc
 * divisions, a flag for centering at the origin, and a material. The constructor checks its
 * arguments through debugging assertions. IsValid reports the first broken rule as a message and
 * otherwise defers to the material's own check. A shared Default instance is built once by the
 * static constructor.
 */
namespace IXRARIX.Data
{
    public class CadImportOptions
    {
        private static readonly CadImportOptions sDefault;
        private readonly double mCadMultiplier;
        private readonly int mArcDivisions;
        private readonly bool mCenterAtOrigin;
        private readonly IXRARIX.Data.Materials.Material mMaterial;
        public static CadImportOptions Default
        {
            get
            {
                return sDefault;
            }
        }
        public CadImportOptions(double multiplier, int arcDivisions, bool centerAtOrigin, IXRARIX.Data.Materials.Material material)
        {
            IXRARIX.Core.Utility.Debugging.AssertCondition((multiplier > 0d), "multiplier must be positive in CadImportOptions");
            IXRARIX.Core.Utility.Debugging.AssertCondition((arcDivisions > 0), "arcDivisions must be positive in CadImportOptions");
            IXRARIX.Core.Utility.Debugging.AssertObject(material, "material sent to CadImportOptions");
            mCadMultiplier = multiplier;
            mArcDivisions = arcDivisions;
            mCenterAtOrigin = centerAtOrigin;
            mMaterial = material;
        }
        public double CadMultiplier
        {
            get
            {
                return mCadMultiplier;
            }
        }
        public int ArcDivisions
        {
            get
            {
                return mArcDivisions;
            }
        }
        public bool CenterAtOrigin
        {
            get
            {
                return mCenterAtOrigin;
            }
        }
        public IXRARIX.Data.Materials.Material Material
        {
            get
            {
                return mMaterial;
            }
        }
        /// <summary>
        /// The checks run in order and the first failure's message is returned. A count of 1 arc
        /// division passes the constructor's positive-count assertion but is rejected here.
        /// </summary>
        public string IsValid()
        {
            if (CadMultiplier <= 0d)
            {
                return "Coordinate multiplier must be greater than zero.";
            }

            if (ArcDivisions < 2)
            {
                return "Must use at least two arc divisions.";
            }

            // When both numeric rules hold, the material's own validation result is returned
            // unchanged.
            return Material.IsValid();
        }
        static CadImportOptions()
        {
            // Default settings are a multiplier of 1, 10 arc divisions, centering on, and the
            // default steel material.
            sDefault = new CadImportOptions(1d, 10, true, IXRARIX.Data.Materials.Steel.Default);
        }
    }
}
