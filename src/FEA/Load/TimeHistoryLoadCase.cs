using System;
using System.Linq;

using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;
using IXRARIX.FEA.Model;


namespace IXRARIX.FEA.Load
{
	/// <summary>
	/// Provides a method of creating a time history analysis.  This analysis may include direct integration, harmonic analysis and MDOF analysis
	/// </summary>
	/// <remarks>
	/// (1) Direct integration analysis assumes a transient dynamic load analysis of a model using the Newmark Time Integration scheme with its inherent assumptions.  In this manner the accelaration, velocity and displacement
	/// response can be calculated at each time step
	/// (2) Only works for concentrated loads applied to a node.  All other loads (distributed, temperature, mass) are ignored.
	/// (3) This load case assumes a fixed start boundary condition for all support nodes.
	/// (4) Factor load data as an Acceleration, Displacement, Amplitude table.  Solution will wield appropriate results based on analysis type selected.  Factors are based on G's or Lb's.
	/// (5) The only load that will be included in a Direct Time Integration analysis will be sinusodial and user defined harmonic loads.
	/// (6) If other loads are applied to the model, an Initial Conditions Load Case will need to be defined
	/// </remarks>
	public class TimeHistoryLoadCase : StaticLoadCase
	{
		/// <summary>
		/// Constructor for time history load case
		/// </summary>
		/// <param name="id">Load case ID.</param>
		/// <param name="m">Model for which the load case is defined.</param>
		/// <param name="type">Time History Case type.</param>
		/// <param name="timeSteps">Defines the number of time steps for analysis.</param>
		/// <param name="timeStepSize">Delta T</param>
		/// <param name="beta">Newmark-Beta time constant.</param>
		/// <param name="gamma">Newmark-Gamma time constant.</param>
        /// <param name="delta">Newmark-Delta time constant.</param>
		/// <param name="omega">Angular Velocity.</param>
		/// <param name="ao">Amplitude.</param>
		/// <param name="times">x-values for function.</param>
		/// <param name="x">variable sent to x.</param>
		/// <param name="y">variable sent to y.</param>
		/// <param name="z">variable sent to z.</param>
		/// <param name="massCombination">String value used to reassemble mass from loads</param>
		/// <param name="massDirection">Direction in which to reassemble the mass</param>
        /// <remarks>
        /// Times, X, Y, and Z all need to be the same array size.
        /// </remarks>
		public TimeHistoryLoadCase(string id, StructuralModel m, TimeHistoryAnalysisType type, int timeSteps, double timeStepSize, 
			double beta, double gamma, double delta, double omega, double ao, double[] times, double[] x, double[] y, double[] z, 
			string massCombination, Cartesian massDirection) : base(id, m)
		{
            mAnalysisType = type;

			// These range checks are assertions only; the values are stored whether or not they
			// hold.
			Debugging.AssertCondition(timeSteps > 0, "zero time steps");
			mTimeSteps = timeSteps;

			Debugging.AssertCondition(timeStepSize > 0.0, "time step size mist be greater than zero");
			mDeltaT = timeStepSize;

			Debugging.AssertCondition((beta > 0) && (beta <= 1), "beta must be greater than zero and less than 1");
			mBeta = beta;

			Debugging.AssertCondition((gamma > 0) && (gamma <= 1), "gamma must be greater than zero and less than 1");
			mGamma = gamma;

            Debugging.AssertCondition((delta >= 0) && (delta <= 1), "delta must positive and less than 1");
            mDelta = delta;

			Debugging.AssertCondition(omega > 0, "omega must be greater than zero");
			mOmega = omega;

			Debugging.AssertCondition(ao != 0.0, "Ao cannot be zero");
			mAo = ao;

			mTimes = null;
			mXValues = null;
			mYValues = null;
			mZValues = null;

			// Harmonic analysis computes its factor from Ao and Omega alone, so no time or factor
			// tables are stored for it and they remain null.
			if (mAnalysisType != TimeHistoryAnalysisType.DIRECT_INTEGRATION_HARMONIC)
			{

				// Tables need at least two points so interpolation has a bracket; shorter arrays
				// leave the field null and interpolation then returns zero.
				Debugging.AssertCondition(times != null && times.Length > 1, "time data are not defined");
				if (times != null && times.Length > 1)
				{
					// Arrays are copied element by element so later changes by the caller do not
					// alter this case.
					mTimes = new double[times.Length];
					for (int i = 0; i < times.Length; ++i)
					{
						mTimes[i] = times[i];
					}
				}

				Debugging.AssertCondition(x != null && x.Length > 1, "factor data are not defined");
				if (x != null && x.Length > 1)
				{
					mXValues = new double[x.Length];
					for (int i = 0; i < x.Length; ++i)
					{
						mXValues[i] = x[i];
					}
				}

				// Y and Z tables are optional; they are only needed for displacement and
				// acceleration file analysis.
				if (y != null && y.Length > 1)
				{
					mYValues = new double[y.Length];
					for (int i = 0; i < y.Length; ++i)
					{
						mYValues[i] = y[i];
					}
				}

				if (z != null && z.Length > 1)
				{
					mZValues = new double[z.Length];
					for (int i = 0; i < z.Length; ++i)
					{
						mZValues[i] = z[i];
					}
				}

			}

            mMassCombination = massCombination;
            mMassDirection = massDirection;

		} // End of TimeHistoryLoadCase constructor


		#region Properties
		/// <summary>
		/// Time history load case type (Harmonic or direct integration).
		/// </summary>
		public TimeHistoryAnalysisType AnalysisType { get { return mAnalysisType; } }

        /// <summary>
        /// Analysis time step size
        /// </summary>
        public double DeltaT { get { return mDeltaT; } }

		/// <summary>
		/// Newmark-Beta time constant.
		/// </summary>
		public double Beta { get { return mBeta; } }

		/// <summary>
		/// Newmark-Gamma time constant.
		/// </summary>
		public double Gamma { get { return mGamma; } }

        /// <summary>
        /// Newmark-Delta time constant.
        /// </summary>
        public double Delta { get { return mDelta; } }

		/// <summary>
		/// Defines the amplitude of the force.
		/// </summary>
		public double Ao { get { return mAo; } }

		/// <summary>
		/// Defines the angular velocity.
		/// </summary>
		public double Omega { get { return mOmega; } }

		/// <summary>
		/// Defines the method of mass combination.
		/// </summary>
		/// <remarks>Valid values are ALL, WEIGHT, N/A</remarks>
		public string MassCombination { get { return mMassCombination; } }

		/// <summary>
		/// Direction in which mass from the loads is combined and reassembled.
		/// </summary>
		public Cartesian MassDirection { get { return mMassDirection; } }
		#endregion // End of properties

		/// <summary>
		/// Calculate the load factor at the given time index.
		/// </summary>
		/// <param name="t">Time index at which to calculate amplitude.</param>
		/// <param name="amp">Amplitude of the function at the given time.</param>
		/// <param name="y">velocityfrom file.</param>
		/// <param name="z">displacement from file.</param>
		public void LoadFactor(double t, out double amp, out double y, out double z)
        {

            amp = 0.0;
            y = 0.0;
            z = 0.0;


			switch (mAnalysisType)
			{
				case TimeHistoryAnalysisType.DIRECT_INTEGRATION_HARMONIC:
					// For example, Ao 2 and Omega 3 at t 0.5 give 2 times sin 1.5, about 1.995.
					amp = mAo * System.Math.Sin(mOmega * t);
					break;
				// Amplitude-file analysis reads only the X table; y and z stay zero.
				case TimeHistoryAnalysisType.DIRECT_INTEGRATION_AMPLITUDE_FILE:
					amp = interpolateFunction(t, mXValues);
					break;
				case TimeHistoryAnalysisType.DIRECT_INTEGRATION_DISPlACEMENT_FILE:
				case TimeHistoryAnalysisType.DIRECT_INTEGRATION_ACCELERATION_FILE:
					amp = interpolateFunction(t, mXValues);
					y = interpolateFunction(t, mYValues);
					z = interpolateFunction(t, mZValues);
					break;
				default:
					amp = 0.0;
					break;
			} // End of switch
		} // End of LoadFactor

		/// <summary>
		/// Interpolate the current time factor based on time factor table.
		/// </summary>
		/// <param name="time">Time instance.</param>
		/// <param name="userFactors">List of user defined factors.</param>
		/// <returns>User defined factor for corresponding time instance.</returns>
		private double interpolateFunction(double time, double[] userFactors)
        {
			double returnValue = 0.0;

			//No time data. Return default value of 0.0.
			if (mTimes == null || userFactors == null || mTimes.Length < 2 || userFactors.Length < 2 || mTimes.Length != userFactors.Length)
			{
				return returnValue;
			}
			else if (mTimes.Contains(time))
			{
				//Return corresponding factor from file.
				returnValue = userFactors[Array.IndexOf(mTimes, time)];
			}
			else
			{
                int fcount = mTimes.Length;

                //Find time bracket.
                int low, high;

                // The loop stops at the first time greater than the requested one, so low ends one
                // past the bracket's lower bound.
                for (low = 0; low < fcount; low++)
                {
                    if (mTimes[low] > time)
                        break;
                }
            
                //Get previous time.
                low--;

                //Time is less than first time bracket. Set to first.
                if (low < 0)
                    low = 0;

                //time bracket upper bound.
                high = low + 1;

                // Past the last time the final segment is used, so the value extrapolates linearly
                // beyond the table. For times 0, 1, 2 with factors 0, 10, 30, time 3 gives 30 plus
                // 20, that is 50.
                if (high > fcount - 1)
                {
                    low--;
                    high--;
                }

				double denom = mTimes[high] - mTimes[low];
				// Two equal neighbouring times would divide by zero, so that case leaves the
				// result at zero.
				if (denom != 0.0)
				{
					// Example: times 0 and 2 with factors 4 and 8 at time 0.5 give 4 plus 4 times
					// 0.25, that is 5.
					returnValue = userFactors[low] + (userFactors[high] - userFactors[low]) * ((time - mTimes[low]) / denom);
				}
			} // End of if then else

			return returnValue;
		} // End of interpolateFunction

        #region Fields
		private TimeHistoryAnalysisType mAnalysisType;
        private double mDeltaT;
		private double mBeta;
		private double mGamma;
        private double mDelta;
		private double mOmega;
		private double mAo;
		private double[] mTimes;
		private double[] mXValues;
		private double[] mYValues;
		private double[] mZValues;
		private readonly string mMassCombination;
		private readonly Cartesian mMassDirection;
        #endregion // End of fields
	} // End of class TimeHistoryLoadCase
}
