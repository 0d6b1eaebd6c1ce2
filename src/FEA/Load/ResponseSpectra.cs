/*
 * Holds a spectrum type with a table of periods and accelerations, and linearly interpolates the
 * acceleration at a given period. The constructor copies the arrays only when both are non-null
 * and of equal, nonzero length; otherwise the table stays null and DataAtPeriod returns 0.
 */
using IXRARIX.Core.Utility;
using System;
using System.Linq;

namespace IXRARIX.FEA.Load
{
    /// <summary>
    /// User definable response spectra.
    /// </summary>
    public class ResponseSpectra
    {
        private ETSpectra mType; // type of spectra
        private double[] mAccelerations;
        private double[] mPeriods;

        public ResponseSpectra(ETSpectra type, double[] accelerations, double[] periods)
        {
            mType = ETSpectra.GRAVITY_SPECTRA;
            mType = type;

            Debugging.AssertCondition(accelerations != null && periods != null &&
                accelerations.Length == periods.Length && accelerations.Length != 0,
                "acceleration or period data is missing");

            if (accelerations != null && periods != null &&
                accelerations.Length == periods.Length && accelerations.Length != 0)
            {
                int size = accelerations.Length;
                mAccelerations = new double[size];
                mPeriods = new double[size];
                // Element-by-element copies keep later changes to the caller's arrays out of this
                // table.
                for (int i = 0; i < size; i++)
                {
                    mPeriods[i] = periods[i];
                    mAccelerations[i] = accelerations[i];
                }
            }

        }

        public ETSpectra Type
        {
            get { return mType; }
        }

        /// <summary>
        /// Returns the stored value on an exact period match. Otherwise it takes the first period
        /// above the query and interpolates from the entry before it, treating mPeriods as
        /// ascending. Queries outside the table extrapolate from the first or last two points. For
        /// example, periods {0,1,2} with accelerations {1,3,5} at period 2.5 use indices 1 and 2
        /// and give 3 + 2 * 1.5 = 6. Tables with fewer than two entries give 0.
        /// </summary>
        public double DataAtPeriod(double period)
        {
            if (mPeriods == null || mAccelerations == null || mPeriods.Length < 2 ||
                mAccelerations.Length < 2 || mPeriods.Length != mAccelerations.Length)
            {
                return 0;
            }
            if (mPeriods.Contains(period))
            {
                return mAccelerations[Array.IndexOf(mPeriods, period)];
            }
            int size = mPeriods.Length;
            int index = 0;
            while (index < size)
            {
                if (mPeriods[index] > period)
                {
                    break;
                }
                index++;
            }
            index--;
            if (index < 0)
            {
                index = 0;
            }
            int indexUpper = index + 1;
            if (indexUpper > size - 1)
            {
                index--;
                indexUpper--;
            }
            double diff = mPeriods[indexUpper] - mPeriods[index];
            // Two equal adjacent periods make diff 0, which returns 0 instead of dividing by zero.
            if (diff != 0)
            {
                return mAccelerations[index] + (mAccelerations[indexUpper] - mAccelerations[index]) * ((period - mPeriods[index]) / diff);
            }
            return 0;
        }
    }
}
