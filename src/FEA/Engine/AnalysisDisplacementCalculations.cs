/*
 * Keeps three displacement vectors of one length, the degree-of-freedom count: a working total
 * (d), a committed equilibrium total (D) and an increment (di). DoSetupDisplacementVector must run
 * first, since it sizes and zeroes all three from the node calculations, and every other method
 * checks for a positive count and non-null arrays. UpdateDisplacements adds di into d.
 * IncrementalNorm measures di against d. CopyTotalDisplacements moves d into D and stores the
 * change in di. SetupTotalDisplacements resets d to D. Each of these checks also calls the
 * project's CheckStopFlag.
 */
using IXRARIX.FEA;
using IXRARIX.FEA.Load;
using IXRARIX.FEA.Model;
using System;
using System.Linq;

namespace IXRARIX.FEA.Engine
{
    class AnalysisDisplacementCalculations
    {
        AnalysisEngine theEngine;

        /// <summary>
        /// Zero until DoSetupDisplacementVector runs, which makes the condition checks in the other
        /// methods fail before then.
        /// </summary>
        int m_nDofs;

        double[] m_displacementVector;

        double[] m_incrementalDisplacementVector;

        double[] m_equilibriumDisplacementVector;

        // Public methods

        public AnalysisDisplacementCalculations(AnalysisEngine theEngine)
        {
            this.theEngine = theEngine;
            m_nDofs = 0;
        }

        public StructuralProject theProject
        {
            get { return theEngine.theProject; }
        }

        public StructuralModel theModel
        {
            get { return theEngine.theModel; }
        }

        /// <summary>
        /// Throws away the working total by copying the committed values back into it.
        /// </summary>
        public void SetupTotalDisplacements()
        {
            this.ConditionCheck(m_nDofs > 0);
            this.NullCheck(m_displacementVector);
            this.NullCheck(m_equilibriumDisplacementVector);

            for (int k = 0; k < m_nDofs; k++)
            {
                m_displacementVector[k] = m_equilibriumDisplacementVector[k];

            }

        }

        /// <summary>
        /// The difference is taken before D is overwritten, so di holds the whole change since the
        /// last commit. Example: D = 2.0 and d = 2.5 gives di = 0.5 and D = 2.5.
        /// </summary>
        public void CopyTotalDisplacements()
        {
            this.ConditionCheck(m_nDofs > 0);
            this.NullCheck(m_displacementVector);
            this.NullCheck(m_equilibriumDisplacementVector);
            this.NullCheck(m_incrementalDisplacementVector);


            for (int k = 0; k < m_nDofs; k++)
            {
                double d_k = m_displacementVector[k] - m_equilibriumDisplacementVector[k];
                m_equilibriumDisplacementVector[k] = m_displacementVector[k];
                m_incrementalDisplacementVector[k] = d_k;
            }

            
        }

        /// <summary>
        /// The load case is only null-checked. Fresh arrays replace the old ones, so arrays
        /// returned earlier by D, d or di no longer track this object.
        /// </summary>
        public void DoSetupDisplacementVector(StaticLoadCase lc, AnalysisNodeCalculations nc)
        {

            this.NullCheck(lc);

            // Clean up any previously allocated data
            if (m_displacementVector != null)
            {
                m_displacementVector = null;
            }
            m_displacementVector = null;

            if (m_incrementalDisplacementVector != null)
            {
                m_incrementalDisplacementVector = null;
            }
            m_incrementalDisplacementVector = null;

            if (m_equilibriumDisplacementVector != null)
            {
                m_equilibriumDisplacementVector = null;
            }
            m_equilibriumDisplacementVector = null;

            m_nDofs = nc.DofCount;

            // Allocated displacement vectors
            m_displacementVector = new double[m_nDofs];
            m_incrementalDisplacementVector = new double[m_nDofs];
            m_equilibriumDisplacementVector = new double[m_nDofs];

            // Initialize incremental and total displacmenet vectors
            for (int k = 0; k < m_nDofs; k++)
            {
                m_displacementVector[k] = 0.0;
                m_equilibriumDisplacementVector[k] = 0.0;
                m_incrementalDisplacementVector[k] = 0.0;
            }

        }

        /// <summary>
        /// Returns the live array, not a copy, so a caller's writes change this object's state.
        /// </summary>
        public double[] D()
        {
            return m_equilibriumDisplacementVector;
        }

        public double[] d()
        {
            return m_displacementVector;
        }

        public double[] di()
        {
            return m_incrementalDisplacementVector;
        }

        public void UpdateDisplacements()
        {
            this.ConditionCheck(m_nDofs > 0);
            this.NullCheck(m_displacementVector);
            this.NullCheck(m_incrementalDisplacementVector);

            for (int k = 0; k < m_nDofs; k++)
            {
                m_displacementVector[k] += m_incrementalDisplacementVector[k];
            }

        }

        /// <summary>
        /// Splits the equations by id columns 3 to 5 and 0 to 2. Each group gets its own ratio, the
        /// norm of di over the norm of d, and the larger ratio is returned. Example: 0.1/10 = 0.01
        /// and 0.02/1 = 0.02 return 0.02.
        /// </summary>
        public double IncrementalNorm(AnalysisNodeCalculations nc)
        {
            this.ConditionCheck(m_nDofs > 0);
            this.NullCheck(m_displacementVector);
            this.NullCheck(m_incrementalDisplacementVector);


            double inc = 0.0;
            double i_inc = 0.0;
            double tot = 0.0;
            double i_tot = 0.0;

            for (int n = 0; n < nc.FEANodeCount; n++)
            {
                for (int dir = 0; dir < 3; dir++)
                {
                    // Entries in id are one-based equation numbers, so subtracting one turns 0
                    // into -1, and that column is then skipped.
                    int id_x = nc.id[n, dir + 3] - 1;
                    int id_t = nc.id[n, dir] - 1;

                    if (id_x >= 0)
                    {
                        tot += m_displacementVector[id_x] * m_displacementVector[id_x];
                        inc += m_incrementalDisplacementVector[id_x] * m_incrementalDisplacementVector[id_x];
                    }

                    if (id_t >= 0)
                    {
                        i_tot += m_displacementVector[id_t] * m_displacementVector[id_t];
                        i_inc += m_incrementalDisplacementVector[id_t] * m_incrementalDisplacementVector[id_t];
                    }
                }

            }

            inc = System.Math.Sqrt(inc);
            i_inc = System.Math.Sqrt(i_inc);
            tot = System.Math.Sqrt(tot);
            i_tot = System.Math.Sqrt(i_tot);

            double inorm = 0.0;

            // A group whose total norm is at most 0.00001 is left out to avoid dividing by near
            // zero. If both groups are left out, the result is 0.
            if (tot > 0.00001)
            {
                inorm = inc / tot;
            }

            if (i_tot > 0.00001)
            {
                inorm = System.Math.Max(inorm, i_inc / i_tot);
            }

            return inorm;
        }

        /// <summary>
        /// Euclidean length of the working total d over all degrees of freedom.
        /// </summary>
        public double TotalNorm()
        {
            this.ConditionCheck(m_nDofs > 0);
            this.NullCheck(m_displacementVector);


            double tot = 0.0;
            for (int k = 0; k < m_nDofs; k++)
            {
                tot += m_displacementVector[k] * m_displacementVector[k];
            }

            this.ConditionCheck(tot >= 0.0);

            tot = System.Math.Sqrt(tot);

            return tot;
        }



        // Private methods

        private void NullCheck(object o)
        {
            Check.NullCheck(o);
            this.CheckStopFlag();
        }

        private void ConditionCheck(bool condition)
        {
            Check.ConditionCheck(condition);
            this.CheckStopFlag();
        }

        /// <summary>
        /// With no project attached, the stop flag is not consulted.
        /// </summary>
        private void CheckStopFlag()
        {
            if (this.theProject != null)
            {
                this.theProject.CheckStopFlag();
            }
        }
    }
}
