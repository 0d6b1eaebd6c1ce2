/*
 * Carries the computed gust-effect factor G and the intermediate quantities behind it, for display
 * in a property grid. BaseGustResult keeps G. The rigid result adds optional intermediates and
 * hides any that were not supplied. The flexible result extends it with the resonant-response
 * terms and regroups everything under its own category.
 */
using System.ComponentModel;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Units;
using IXRARIX.Core.Utility;
using IXRARIX.Core.Utility.Reflection;
using UnitNameAttribute = IXRARIX.Core.Utility.Reflection.UnitsAttribute;

namespace IXRARIX.Data.Load.ASCE7.Wind
{
    public abstract class BaseGustResult : UIObject
    {
        private readonly CodeValue mG;

        protected BaseGustResult(CodeValue g)
        {
            mG = g;
        }

        /// <summary>
        /// G itself is hidden from the grid; GDisplay below shows its formatted text instead.
        /// </summary>
        [Browsable(false)]
        public CodeValue G { get { return mG; } }

        [DisplayName("G")]
        [Description("The gust-effect factor used when determining the design wind pressures.")]
        public string GDisplay { get { return G.Display; } }
    }

    // ReSharper disable once InconsistentNaming
    public class GustRigidResult : BaseGustResult
    {
        private readonly double? mC;
        private readonly double? mZBar;
        private readonly double? mIZ;
        private readonly double? mLZ;
        private readonly double? mQ;

        /// <summary>
        /// All intermediates default to null, so a result can be built from G alone, and Visible
        /// then hides every one that was left null.
        /// </summary>
        public GustRigidResult(CodeValue g, double? _c = null, double? _zbar = null, double? iz = null, double? lz = null, double? q = null)
            : base(g)
        {
            mC = _c;
            mZBar = _zbar;
            mIZ = iz;
            mLZ = lz;
            mQ = q;
        }

        [DisplayName("c")]
        [Description("The turbulence intensity factor.")]
        [Units(ETUnit.UNITLESS_UNIT)]
        public double? c { get { return mC; } }

        [DisplayName("z-bar")]
        [Description("The equivalent height of the structure.")]
        [Units(ETUnit.LENGTH_LARGE_UNIT)]
        public double? zBar { get { return mZBar; } }

        [DisplayName("Iz-bar")]
        [Description("The intensity of turbulence at height z-bar.")]
        [Units(ETUnit.UNITLESS_UNIT)]
        public double? Iz { get { return mIZ; } }

        [DisplayName("Lz-bar")]
        [Description("The integral length scale of turbulence at height z-bar.")]
        [Units(ETUnit.LENGTH_LARGE_UNIT)]
        public double? Lz { get { return mLZ; } }

        [DisplayName("Q")]
        [Description("The background response.")]
        [Units(ETUnit.UNITLESS_UNIT)]
        public double? Q { get { return mQ; } }

        public override string Category(string propertyName)
        {
            return "Gust Factor (Rigid)";
        }

        /// <summary>
        /// Each intermediate shows only when it has a value. For example, a result built with just
        /// c and Q shows G, c and Q. Any other property name is handed to the base class.
        /// </summary>
        public override bool Visible(string propertyName, string categoryName)
        {
            switch (propertyName)
            {
                case "c":
                    return c.HasValue;
                case "zBar":
                    return zBar.HasValue;
                case "Iz":
                    return Iz.HasValue;
                case "Lz":
                    return Lz.HasValue;
                case "Q":
                    return Q.HasValue;
                default:
                    return base.Visible(propertyName, categoryName);
            }
        }
    }

    // ReSharper disable once InconsistentNaming
    public class GustFlexibleResult : GustRigidResult
    {
        /// <summary>
        /// These resonant-response terms are plain doubles. They are not in the rigid switch, so
        /// their visibility comes from the base Visible rather than a HasValue test.
        /// </summary>
        private readonly double mGR;
        private readonly double mVBarZBar;
        private readonly double mRn;
        private readonly double mRh;
        private readonly double mRB;
        private readonly double mRL;
        private readonly double mR;

        /// <summary>
        /// Every rigid intermediate is required here and passed up as a non-null value, so all five
        /// stay visible in the flexible result.
        /// </summary>
        public GustFlexibleResult(
            CodeValue g, double _c, double _zbar, double iz, double lz, double q,
            double _gR, double _VbarZbar, double _Rn, double _Rh, double _RB, double _RL, double _R)
            : base(g, _c, _zbar, iz, lz, q)
        {
            mGR = _gR;
            mVBarZBar = _VbarZbar;
            mRn = _Rn;
            mRh = _Rh;
            mRB = _RB;
            mRL = _RL;
            mR = _R;
        }

        [Description("Peak factor for resonant response.")]
        [Units(ETUnit.UNITLESS_UNIT)]
        public double gR { get { return mGR; } }

        [DisplayName("Vz-bar")]
        [Description("Mean hourly wind speed at height z-bar.")]
        [Units(ETUnit.VELOCITY_UNIT)]
        public double VbarZbar { get { return mVBarZBar; } }

        /// <summary>
        /// Rn, Rh, RB and RL have no DisplayName or Description, unlike the other results.
        /// </summary>
        [Units(ETUnit.UNITLESS_UNIT)]
        public double Rn { get { return mRn; } }

        [Units(ETUnit.UNITLESS_UNIT)]
        public double Rh { get { return mRh; } }

        [Units(ETUnit.UNITLESS_UNIT)]
        public double RB { get { return mRB; } }

        [Units(ETUnit.UNITLESS_UNIT)]
        public double RL { get { return mRL; } }

        [Description("The resonant response factor.")]
        [Units(ETUnit.UNITLESS_UNIT)]
        public double R { get { return mR; } }

        /// <summary>
        /// Overrides the rigid category, so G and the inherited intermediates are grouped under the
        /// flexible heading too.
        /// </summary>
        public override string Category(string propertyName)
        {
            return "Gust Factor (Flexible)";
        }
    }
}
