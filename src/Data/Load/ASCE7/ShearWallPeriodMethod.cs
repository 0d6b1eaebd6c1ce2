/*
 * Holds the coefficient Cw and height hn that accompany a period value computed elsewhere, and
 * passes that value and the Eqn_12_8_9 tag to Period.
 */
using IXRARIX.Core.Utility;
using IXRARIX.Core.Utility.Reflection;
using System.ComponentModel;

namespace IXRARIX.Data.Load.ASCE7 {
    [DisplayName("Building Period")]
    public class ShearWallPeriodMethod : Period {
        private readonly double _Cw;
        private readonly double _Hn;

        /// <summary>
        /// Both inputs are stored as given and ta is not recomputed from them, so the caller must
        /// keep the three values consistent.
        /// </summary>
        public ShearWallPeriodMethod(double ta, double cw, double hn): base(PeriodCalculation.Eqn_12_8_9, ta) {
            _Cw = cw; _Hn = hn;
        }

        [Description("The building period coefficient.")]
        [DisplayName("Cw"), Units(IXRARIX.Core.Units.ETUnit.UNITLESS_UNIT),Category("Details")]
        public double Cw {
            get {
                return _Cw;
            }
        }

        [Units(IXRARIX.Core.Units.ETUnit.LENGTH_LARGE_UNIT),DisplayName("Structure Height, hn"), Category("Details"), Description("The total height of the structure.")]
        public double Hn {
            get {
                return _Hn;
            }
        }

    }

}
