/*
 * Keeps the story count behind a building period computed elsewhere and tags the base Period with
 * Eqn_12_8_8; the period is not derived from the count here.
 */
using IXRARIX.Core.Utility;
using IXRARIX.Core.Utility.Reflection;
using System.ComponentModel;

namespace IXRARIX.Data.Load.ASCE7 {
    [DisplayName("Building Period")]
    public class MomentFramePeriodMethod : Period {
        private readonly int _N;

        public MomentFramePeriodMethod(double ta, int n) : base(PeriodCalculation.Eqn_12_8_8, ta) {
            _N = n;
        }

        [Description("The total number of stories in the structure.")]
        [DisplayName("Number of stories"), Category("Details")]
        public int N {
            get {
                return _N;
            }
        }
    }
}
