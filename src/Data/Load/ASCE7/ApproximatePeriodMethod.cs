/*
 * Records the inputs behind a building period value that the caller has already computed. The
 * constructor passes that value and the Eqn_12_8_7 tag to the Period base, and keeps Ct, hn and x
 * only so they can be displayed under Details. Nothing here recomputes the period or checks it
 * against those inputs.
 */
using IXRARIX.Core.Utility;
using IXRARIX.Core.Utility.Reflection;
using System.ComponentModel;

namespace IXRARIX.Data.Load.ASCE7 {
    [DisplayName("Building Period")]
    public class ApproximatePeriodMethod : Period {
        private readonly double _Ct;
        private readonly double _Hn;
        private readonly double _x;

        /// <summary>
        /// ta goes to the base unchanged, and ct, hn and x are stored as given with no range or
        /// sign checks.
        /// </summary>
        public ApproximatePeriodMethod(double ta, double ct, double hn, double x) : base(PeriodCalculation.Eqn_12_8_7, ta) {
            _Ct = ct; _Hn = hn; _x = x;
        }

        [DisplayName("CT")]
        [Units(IXRARIX.Core.Units.ETUnit.UNITLESS_UNIT), Category("Details"), Description("The building period coefficient.")]
        public double Ct {
            get {
                return _Ct;
            }
        }
        [Category("Details"), Description("The total height of the structure.")]
        [Units(IXRARIX.Core.Units.ETUnit.LENGTH_LARGE_UNIT), DisplayName("Structure Height, hn")]
        public double Hn {
            get {
                return _Hn;
            }
        }
        [DisplayName("x"), Description("The building period exponent value.")]
        [Units(IXRARIX.Core.Units.ETUnit.UNITLESS_UNIT), Category("Details")]
        public double CTExponent {
            get {
                return _x;
            }
        }

    }
}
