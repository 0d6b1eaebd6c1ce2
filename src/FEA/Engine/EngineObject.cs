/*
 * Base for elements of the analysis engine that add their own stiffness, geometric stiffness, mass
 * and load into the structure arrays, or read their displacements back out. A subclass fills lm,
 * K, Kg, m and mNodeCount. Every assembly call first runs setupLM, which rebuilds the equation
 * numbers of the element DOFs in lm and resets mDof. A positive lm entry is a 1-based free
 * equation, a negative entry is minus the number of a slave equation, and zero has no equation.
 * Terms on slave equations go to the masters of the NodalConstraint that the engine returns for
 * that slave number.
 */
using System;

namespace IXRARIX.FEA.Engine
{
    public abstract class EngineObject
    {
        protected AnalysisEngine theEngine;

        /// <summary>
        /// Static, so a change through DofPerNode affects every engine object and every later
        /// setupLM call.
        /// </summary>
        private static int mDofPerNode = 6;
        /// <summary>
        /// Element DOF count; setupLM recomputes it as DofPerNode times the number of nodes it
        /// keeps.
        /// </summary>
        protected int mDof;
        protected int mNodeCount;

        /// <summary>
        /// Location vector filled by setupLM. It must already be allocated with at least mNodeCount
        /// * DofPerNode entries, since setupLM only writes into it.
        /// </summary>
        protected int[] lm;
        /// <summary>
        /// K, Kg and m store the upper triangle of the element matrix row by row, (0,0), (0,1) ...
        /// (0,n-1), (1,1) and so on. A 12 DOF element therefore has 78 entries.
        /// </summary>
        protected double[] K;
        protected double[] Kg;
        protected double[] m;

        protected EngineObject(AnalysisEngine theEngine)
        {
            this.theEngine = theEngine;

            mNodeCount = 0;
            mDof = 0;
            lm = null;
            K = null;
            Kg = null;
            m = null;
        }

        public int DOF
        {
            get { return mDof; }
        }

        public int NodeCount
        {
            get { return mNodeCount; }
        }

        public static int DofPerNode
        {
            get { return mDofPerNode; }
            set { mDofPerNode = value; }
        }

        /// <summary>
        /// Adds K, or Kg when useGeometricStiffness is true, into structureStiffness, which uses
        /// the SLOC layout. Each element pair (i, j) with j &gt;= i is handled according to the
        /// signs of its lm entries. Free DOFs map straight across. A slave DOF is replaced by its
        /// masters, with each term scaled by the constraint factors.
        /// </summary>
        public virtual void AssembleYourStiffness(int[] nodes, int[,] id, double[] structureStiffness,
                                 matrixData mData, bool useGeometricStiffness)
        {
            // Only the matrix that will be read is required to be non-null.
            if (useGeometricStiffness) NullCheck(Kg);
            else NullCheck(K);

            // Must run before the loops, because it sets mDof, and the loop bounds and the idx
            // walk depend on it.
            setupLM(nodes, id);

            // structureStiffness data is in one-dimensional array sparsely stored

            int idx = 0;			// iterates through each Kg / K
            // idx advances once per (i, j) pair in the same order the matrix is packed, so it
            // stays in step with K and Kg on every path, including pairs that add nothing.
            for (int i = 0; i < mDof; i++)
            {
                for (int j = i; j < mDof; j++)
                {
                    if (lm[i] > 0 && lm[j] > 0)   // Non-Condensed Case - easy
                    {
                        // The larger equation number goes first, because SLOC needs its first
                        // index to be at least its second.
                        int icol = Math.Max(lm[i], lm[j]);
                        int irow = Math.Min(lm[i], lm[j]);
                        if (useGeometricStiffness)
                            structureStiffness[GlobalMembersEngObj.SLOC(icol, irow, mData)] += Kg[idx];
                        else
                            structureStiffness[GlobalMembersEngObj.SLOC(icol, irow, mData)] += K[idx];
                    }
                    else if ((lm[i] * lm[j]) < 0)    // Grounded Condensed Case
                    {
                        // Product below zero: one DOF is free and the other is a slave. The
                        // negative entry gives the slave equation, and the positive one is the
                        // free equation.
                        int slaveEqn = Math.Abs(Math.Min(lm[i], lm[j]));
                        int otherEqn = Math.Max(lm[i], lm[j]);

                        NodalConstraint nc = theEngine.NodalConstraint(slaveEqn);
                        NullCheck(nc);
                        if (nc != null)
                            for (int k = 0; k < nc.MasterCount; k++)
                            {
                                // MasterNodeIndices is 1-based and MasterDofs selects the column
                                // of id, which gives the master's equation number.
                                int masterEqn = id[(nc.MasterNodeIndices[k] - 1), nc.MasterDofs[k]];
                                double factor = nc.Factors[k];

                                // If the free equation is this master and lies among the last
                                // mMasterDofCount equations, the factor is doubled. The single
                                // stored upper-triangle term stands for both symmetric halves, and
                                // both halves land on the same diagonal entry.
                                if (otherEqn >= mData.mDofs - mData.mMasterDofCount + 1 && otherEqn == masterEqn)
                                    factor *= 2.0;
                                else
                                    factor *= 1.0;

                                int icol = Math.Max(otherEqn, masterEqn);
                                int irow = Math.Min(otherEqn, masterEqn);
                                // Masters whose equation number is zero or negative add nothing.
                                if (irow > 0)
                                {
                                    int sloc = GlobalMembersEngObj.SLOC(icol, irow, mData);
                                    if (useGeometricStiffness)
                                        structureStiffness[sloc] += factor * Kg[idx];
                                    else
                                        structureStiffness[sloc] += factor * K[idx];
                                }
                            }
                    }
                    else if ((lm[i] * lm[j]) > 0)    // Condensed Case
                    {
                        // Product above zero after the first branch has failed: both DOFs are
                        // slaves. Each contribution f1 * f2 * K goes to the master pair (meqn1,
                        // meqn2).
                        int slaveEqn1 = Math.Abs(Math.Min(lm[i], lm[j]));
                        int slaveEqn2 = Math.Abs(Math.Max(lm[i], lm[j]));
                        NodalConstraint nc1 = theEngine.NodalConstraint(slaveEqn1);
                        NodalConstraint nc2 = theEngine.NodalConstraint(slaveEqn2);

                        NullCheck(nc1);
                        NullCheck(nc2);
                        if (nc1 != null && nc2 != null)
                        {
                            // First pass: the master pairs with meqn1 >= meqn2.
                            for (int k = 0; k < nc1.MasterCount; k++)
                            {
                                double factor1 = nc1.Factors[k];
                                int meqn1 = id[(nc1.MasterNodeIndices[k] - 1), nc1.MasterDofs[k]];
                                for (int l = 0; l < nc2.MasterCount; l++)
                                {
                                    double factor2 = nc2.Factors[l];
                                    int meqn2 = id[(nc2.MasterNodeIndices[l] - 1), nc2.MasterDofs[l]];

                                    // Since loops are successive try to minimize step in column
                                    // Kg is columnwise storage

                                    if (meqn1 >= meqn2)
                                    {
                                        // The order test above already puts meqn1 in front, so
                                        // icol is meqn1 and irow is meqn2.
                                        int icol = Math.Max(meqn1, meqn2);
                                        int irow = Math.Min(meqn1, meqn2);
                                        if (irow > 0)
                                        {
                                            int sloc = GlobalMembersEngObj.SLOC(icol, irow, mData);
                                            if (useGeometricStiffness)
                                                structureStiffness[sloc] += factor1 * factor2 * Kg[idx];
                                            else
                                                structureStiffness[sloc] += factor1 * factor2 * K[idx];
                                        }
                                    }
                                }
                            }
                            // When the two slaves differ, the stored term also stands for its
                            // mirror. The second pass adds the pairs with meqn2 >= meqn1, so equal
                            // master equations receive from both passes. When the two slaves are
                            // the same, the first pass alone covers each unordered master pair
                            // once.
                            if (lm[i] != lm[j])
                            {
                                for (int l = 0; l < nc2.MasterCount; l++)
                                {
                                    double factor2 = nc2.Factors[l];
                                    int meqn2 = id[(nc2.MasterNodeIndices[l] - 1), nc2.MasterDofs[l]];
                                    for (int k = 0; k < nc1.MasterCount; k++)
                                    {
                                        double factor1 = nc1.Factors[k];
                                        int meqn1 = id[(nc1.MasterNodeIndices[k] - 1), nc1.MasterDofs[k]];

                                        if (meqn2 >= meqn1)
                                        {
                                            int icol = Math.Max(meqn2, meqn1);
                                            int irow = Math.Min(meqn2, meqn1);
                                            if (irow > 0)
                                            {
                                                int sloc = GlobalMembersEngObj.SLOC(icol, irow, mData);
                                                if (useGeometricStiffness)
                                                    structureStiffness[sloc] += factor2 * factor1 * Kg[idx];
                                                else
                                                    structureStiffness[sloc] += factor2 * factor1 * K[idx];
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // Incremented outside every branch, including zero entries and pairs that are
                    // skipped.
                    idx++;
                }
            }
        }

        /// <summary>
        /// Works like AssembleYourStiffness on m. It also builds diagonalMass from the element
        /// diagonal terms.
        /// </summary>
        public void AssembleYourMass(int[] nodes, int[,] id, double[] structureMass,
                                  matrixData mData, double[] diagonalMass)
        {
            NullCheck(m);
            setupLM(nodes, id);

            int idx = 0;
            for (int i = 0; i < mDof; i++)
            {
                for (int j = i; j < mDof; j++)
                {
                    // Diagonal entries of free DOFs go to index lm - 1. Slave DOFs go to
                    // mData.mDofs + |lm|; for example, with mDofs 100, lm -3 goes to index 103.
                    // DOFs with lm 0 are skipped.
                    if (i == j)
                    {
                        int indx = lm[i];
                        if (indx > 0)
                            diagonalMass[indx - 1] += m[idx];
                        else if (indx < 0)
                            diagonalMass[mData.mDofs + Math.Abs(indx)] += m[idx];
                    }

                    // The same three sign cases as the stiffness assembly, with the same doubling
                    // rule and master pair passes.
                    if (lm[i] > 0 && lm[j] > 0)   // Non-Condensed Case - easy
                    {
                        int icol = Math.Max(lm[i], lm[j]);
                        int irow = Math.Min(lm[i], lm[j]);
                        structureMass[GlobalMembersEngObj.SLOC(icol, irow, mData)] += m[idx];
                    }
                    else if ((lm[i] * lm[j]) < 0)    // Grounded Condensed Case
                    {
                        int slaveEqn = Math.Abs(Math.Min(lm[i], lm[j]));
                        int otherEqn = Math.Max(lm[i], lm[j]);
                        NodalConstraint nc = theEngine.NodalConstraint(slaveEqn);
                        NullCheck(nc);
                        if (nc != null)
                            for (int k = 0; k < nc.MasterCount; k++)
                            {
                                int masterEqn = id[nc.MasterNodeIndices[k] - 1, nc.MasterDofs[k]];
                                double factor = nc.Factors[k];

                                if (otherEqn >= mData.mDofs - mData.mMasterDofCount + 1 && otherEqn == masterEqn)
                                    factor *= 2.0;
                                else
                                    factor *= 1.0;

                                int icol = Math.Max(otherEqn, masterEqn);
                                int irow = Math.Min(otherEqn, masterEqn);
                                if (irow > 0)
                                {
                                    int sloc = GlobalMembersEngObj.SLOC(icol, irow, mData);
                                    structureMass[sloc] += factor * m[idx];
                                }
                            }
                    }
                    else if ((lm[i] * lm[j]) > 0)    // Condensed Case
                    {
                        int slaveEqn1 = Math.Abs(Math.Min(lm[i], lm[j]));
                        int slaveEqn2 = Math.Abs(Math.Max(lm[i], lm[j]));
                        NodalConstraint nc1 = theEngine.NodalConstraint(slaveEqn1);
                        NodalConstraint nc2 = theEngine.NodalConstraint(slaveEqn2);

                        NullCheck(nc1);
                        NullCheck(nc2);
                        if (nc1 != null && nc2 != null)
                        {
                            for (int k = 0; k < nc1.MasterCount; k++)
                            {
                                double factor1 = nc1.Factors[k];
                                int meqn1 = id[nc1.MasterNodeIndices[k] - 1, nc1.MasterDofs[k]];
                                for (int l = 0; l < nc2.MasterCount; l++)
                                {
                                    double factor2 = nc2.Factors[l];
                                    int meqn2 = id[nc2.MasterNodeIndices[l] - 1, nc2.MasterDofs[l]];

                                    // Since loops are successive try to minimize step in column
                                    // Kg is columnwise storage

                                    if (meqn1 >= meqn2)
                                    {
                                        int icol = Math.Max(meqn1, meqn2);
                                        int irow = Math.Min(meqn1, meqn2);
                                        if (irow > 0)
                                        {
                                            int sloc = GlobalMembersEngObj.SLOC(icol, irow, mData);
                                            structureMass[sloc] += factor1 * factor2 * m[idx];
                                        }
                                    }
                                }
                            }
                            if (lm[i] != lm[j])
                            {
                                for (int l = 0; l < nc2.MasterCount; l++)
                                {
                                    double factor2 = nc2.Factors[l];
                                    int meqn2 = id[nc2.MasterNodeIndices[l] - 1, nc2.MasterDofs[l]];
                                    for (int k = 0; k < nc1.MasterCount; k++)
                                    {
                                        double factor1 = nc1.Factors[k];
                                        int meqn1 = id[nc1.MasterNodeIndices[k] - 1, nc1.MasterDofs[k]];

                                        if (meqn2 >= meqn1)
                                        {
                                            int icol = Math.Max(meqn2, meqn1);
                                            int irow = Math.Min(meqn2, meqn1);
                                            if (irow > 0)
                                            {
                                                int sloc = GlobalMembersEngObj.SLOC(icol, irow, mData);
                                                structureMass[sloc] += factor2 * factor1 * m[idx];
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    idx++;
                }
            }
        }

        /// <summary>
        /// Adds the element load vector into the structure vector. A free DOF adds to equation lm -
        /// 1. A slave DOF spreads its load to each master with an equation, scaled by that master's
        /// factor. DOFs with lm 0 add nothing.
        /// </summary>
        public void AssembleYourLoadVector(int[] nodes, int[,] id, double[] structureLoadVector, double[] myLoadVector)
        {
            setupLM(nodes, id);

            for (int i = 0; i < mDof; i++)
            {
                int indx = lm[i];
                if (indx > 0)
                    structureLoadVector[indx - 1] += myLoadVector[i];
                else if (indx < 0)
                {
                    int slaveEqn = Math.Abs(indx);
                    NodalConstraint nc = theEngine.NodalConstraint(slaveEqn);
                    NullCheck(nc);
                    if (nc != null)
                        for (int k = 0; k < nc.MasterCount; k++)
                        {
                            int masterEqn = id[nc.MasterNodeIndices[k] - 1, nc.MasterDofs[k]];
                            double factor = nc.Factors[k];

                            if (masterEqn > 0)
                                structureLoadVector[masterEqn - 1] += factor * myLoadVector[i];
                        }
                }
            }
        }

        /// <summary>
        /// The reverse of load assembly: it fills myDispVector from the structure solution. A free
        /// DOF copies its equation value, and a DOF with lm 0 gets 0.0.
        /// </summary>
        public void AssembleYourDisplacementVector(int[] nodes, int[,] id, double[] structureDispVector, double[] myDispVector)
        {
            setupLM(nodes, id);

            for (int i = 0; i < mDof; i++)
            {
                int indx = lm[i];
                if (indx > 0)
                    myDispVector[i] = structureDispVector[indx - 1];
                else if (indx < 0)
                {
                    // A slave's displacement is the factor-weighted sum of its masters' values,
                    // and masters without an equation contribute nothing. If no constraint is
                    // returned, the entry is left unchanged.
                    int slaveEqn = Math.Abs(indx);
                    NodalConstraint nc = theEngine.NodalConstraint(slaveEqn);
                    NullCheck(nc);
                    if (nc != null)
                    {
                        double dispValue = 0.0;
                        for (int k = 0; k < nc.MasterCount; k++)
                        {
                            int masterEqn = id[nc.MasterNodeIndices[k] - 1, nc.MasterDofs[k]];
                            double factor = nc.Factors[k];

                            if (masterEqn > 0)
                                dispValue += factor * structureDispVector[masterEqn - 1];
                        }
                        myDispVector[i] = dispValue;
                    }
                }
                else
                    myDispVector[i] = 0.0;
            }
        }

        /// <summary>
        /// Rebuilds lm and mDof from the element's node list and the id table of equation numbers,
        /// whose rows are nodes and whose columns are DOFs. Each node kept adds DofPerNode
        /// consecutive lm entries.
        /// </summary>
        private void setupLM(int[] nodes, int[,] id)
        {
            // Requires at least one node and an allocated lm.
            ConditionCheck(mNodeCount > 0);
            NullCheck(lm);

            mDof = 0;
            int j = 0;

            for (int i = 0; i < mNodeCount; i++)
            {
                // Node numbers in nodes are 0-based, and nodeIndex is 1-based. Nodes with a
                // negative number give a nodeIndex of 0 or less and are skipped, so they add no lm
                // entries and no DOFs.
                int nodeIndex = nodes[i] + 1;
                if (nodeIndex > 0)
                {
                    // for scissors...
                    int virtualIndex = nodeIndex - theEngine.theModel.Nodes.Count;
                    // Node numbers beyond the model's node count refer to scissor nodes. For
                    // example, with 10 model nodes, a nodeIndex of 12 gives virtualIndex 2.
                    int scissorIndex = -1;

                    if (virtualIndex > 0)
                    {
                        ScissorNode sn = theEngine.ScissorNode(virtualIndex);
                        if (sn != null)
                            scissorIndex = theEngine.theModel.Nodes.IndexOf(sn.Node);
                    }

                    for (int k = 0; k < DofPerNode; k++)
                    {
                        int lmIndex = j + k;

                        // For a scissor node, the first three DOFs take their equations from the
                        // row of the real node it refers to. The rest use the row of the node
                        // number itself.
                        if (scissorIndex >= 0 && k < 3)
                            lm[lmIndex] = id[scissorIndex, k];
                        else
                            lm[lmIndex] = id[(nodeIndex - 1), k];
                    }
                    mDof += DofPerNode;
                    j += DofPerNode;
                }
            }
        }

        /// <summary>
        /// Both check helpers run the Check routine and then call the project's CheckStopFlag,
        /// whenever the engine and project are set.
        /// </summary>
        private void NullCheck(Object o)
        {
            Check.NullCheck(o);
            CheckStopFlag();
        }

        private void ConditionCheck(Boolean condition)
        {
            Check.ConditionCheck(condition);
            CheckStopFlag();
        }

        private void CheckStopFlag()
        {
            if (theEngine != null && theEngine.theProject != null)
                theEngine.theProject.CheckStopFlag();
        }
    }
}
