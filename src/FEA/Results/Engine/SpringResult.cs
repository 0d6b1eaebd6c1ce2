/*
 * Holds one spring's six global displacements and its local force in a core object that is
 * replaced rather than edited, since each setter stores the object returned by the core's
 * SetResults. Superimpose adds another spring result scaled by a factor. SaveExtreme keeps
 * per-component minima or maxima for envelopes, and the first call simply copies the other
 * result's values.
 */
using System;
using IXRARIX.Core.Engineering;
using IXRARIX.Core.Engineering.Results;
using IXRARIX.Core.Utility;
using IXRARIX.FEA.Model;

namespace IXRARIX.FEA.Results.Engine
{
    [Serializable]
    public class SpringResult : ISpringResult
    {
        private Spring mSpring;
        private bool mIsRemoved;
        private ImmutableSpringResult mCore;
        /// <summary>
        /// True until the first SaveExtreme call, which copies every value from the other result
        /// instead of comparing.
        /// </summary>
        private bool isFirstEnvelope = true;

        public SpringResult(Spring s)
        {
            Debugging.AssertCondition(s != null, "Spring does not exist");
            mSpring = s;
            mIsRemoved = false;
            mCore = new ImmutableSpringResult(s);
        }

        public Spring Spring
        {
            get { return mSpring; }
        }

        ISpring ISpringResult.Spring
        {
            get { return mSpring; }
        }

        public double LocalForce
        {
            get { return mCore.LocalForce; }
            set { mCore = mCore.SetResults(value); }
        }

        public double Displacement(GlobalDOF dof)
        {
            return mCore.Displacement(dof);
        }

        public bool IsRemoved
        {
            get { return mIsRemoved; }
            set { mIsRemoved = value; }
        }

        public ImmutableSpringResult Core
        {
            get { return mCore; }
        }

        /// <summary>
        /// Adds factor times each of cr's six displacements and its local force. For example, 0.2
        /// plus 1.5 × 0.1 gives 0.35.
        /// </summary>
        internal void Superimpose(SpringResult cr, double factor)
        {
            var disp = GetRawDisplacements();
            var newdisp = cr.GetRawDisplacements();
            for (int i = 0; i < disp.Length; ++i)
                disp[i] += newdisp[i] * factor;

            SetRawDisplacements(disp);

            LocalForce += cr.LocalForce * factor;
        }

        /// <summary>
        /// For a minimum envelope, a component moves from -2 to -5 only if the other value is
        /// smaller, and for a maximum only if it is larger. madeChange covers displacements and
        /// force alike. The displacement core is rewritten only when a displacement changed,
        /// because the force check runs afterwards.
        /// </summary>
        internal bool SaveExtreme(SpringResult other, ResultCase rcase, bool isMinimum)
        {
            bool madeChange = false;

            Func<double, double, bool> isMinCheck = (d1,d2)=>
            {
                if (isFirstEnvelope)
                {
                    madeChange = true;
                   return true;
                }
                bool r = false;
                if (isMinimum)
                {
                    r = d1 < d2;
                }
                else
                {
                    r =  d1 > d2;
                }
                if (r)
                {
                    madeChange = true;
                }
                return r;
            };

            double[] disp = GetRawDisplacements();
            double[] otherdisp = other.GetRawDisplacements();
            for (int i = 0; i < disp.Length; ++i)
            {
                if (isMinCheck(otherdisp[i], disp[i]))
                {
                    disp[i] = otherdisp[i];
                }
            }
            if (madeChange)
            {
                SetRawDisplacements(disp);
            }

            if (isMinCheck(other.LocalForce, LocalForce))
            {
                LocalForce = other.LocalForce;
            }
            
            isFirstEnvelope = false;
            return madeChange;
        }

        /// <summary>
        /// Slot i holds the displacement for the GlobalDOF whose value is i, for i from 0 to 5. The
        /// array is new on each call, so callers may change it freely.
        /// </summary>
        public double[] GetRawDisplacements()
        {
            double[] results = new double[6];
            for (int i = 0; i < 6; ++i)
            {
                var index = (GlobalDOF)i;
                results[i] = mCore.Displacement(index);
            }
            return results;
        }

        public void SetRawDisplacements(double[] displacements)
        {
            mCore = mCore.SetResults(displacements);
        }

        /// <summary>
        /// Sets displacements and force together in one core replacement.
        /// </summary>
        public void SetRawResults(double[] displacements, double f)
        {
            mCore = mCore.SetResults(displacements, f);
        }

      
    }
}
