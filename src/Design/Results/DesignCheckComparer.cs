/*
 * Orders design checks so that nulls come first, checks without errors precede checks with errors,
 * and checks in the same error state follow ascending WorstUnity ratio. One shared instance is
 * exposed through Instance.
 */
using System.Collections.Generic;
using System.Linq;
using IXRARIX.Core.Utility;

namespace IXRARIX.Design.Results
{
    public class DesignCheckComparer : IComparer<IDesignCheck>
    {
        public static DesignCheckComparer Instance
        {
            get { return mInstance; }
        }

        private DesignCheckComparer()
        {
        }

        public int Compare(IDesignCheck x, IDesignCheck y)
        {
            if (ReferenceEquals(x, y))
                return 0;

            if (x == null)
                return -1;

            if (y == null)
                return 1;

            // Only whether a first error exists matters, so two checks that both have errors tie
            // here and fall through to the ratio comparison.
            int d1 = ByError(x.Errors, y.Errors);
            return d1.Map(errorState => errorState != 0 ? errorState : ByRatio(x.WorstUnity, y.WorstUnity));
        }

        #region Helpers

        private static readonly DesignCheckComparer mInstance = new DesignCheckComparer();

        private static int ByError(IEnumerable<string> xErrors, IEnumerable<string> yErrors)
        {
            string x = xErrors.FirstOrDefault();
            string y = yErrors.FirstOrDefault();

            if (x != null)
            {
                return y != null ? 0 : 1;
            }

            return y != null ? -1 : 0;
        }

        private static int ByRatio(double xRatio, double yRatio)
        {
            if (!DoubleUtility.Equals(xRatio, yRatio))
            {
                // The larger ratio sorts later, so 1.2 against 0.8 returns 1; values that
                // DoubleUtility.Equals treats as equal return 0.
                return xRatio > yRatio ? 1 : -1;
            }
            return 0;
        }
        #endregion
    }
}
