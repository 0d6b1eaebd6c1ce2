/*
 * Supplies the analysis engine with helpers for linking and locating degrees of freedom. A
 * NodalConstraint expresses one slave node DOF as a weighted sum of up to three master DOFs.
 * GlobalMembersEngObj finds entries of the symmetric sparse matrix, which stores the diagonal and
 * lower part column by column. ScissorNode ties two members to a node and flags rotations RX, RY
 * and RZ. EngineObject assembly fetches NodalConstraint objects through the engine and adds into
 * structure arrays at positions returned by SLOC.
 */
using System;
using IXRARIX.FEA.Model;

namespace IXRARIX.FEA.Engine
{
    /// <summary>
    /// One slave DOF (SlaveNodeIndex, SlaveDof) tied to MasterCount masters. Slot k of
    /// MasterNodeIndices, MasterDofs and Factors describes master k, and the slave displacement is
    /// the sum of Factors[k] times each master's displacement. Master node indices are 1-based,
    /// because the assembly code reads id[index - 1, dof].
    /// </summary>
    public class NodalConstraint
    {
        /// <summary>
        /// Number of leading slots in use, from 0 to 3; slots at or beyond it are ignored by the
        /// assembly loops.
        /// </summary>
        private int mMasterCount;
        /// <summary>
        /// All four parallel arrays are fixed at three slots by the constructors, but the setters
        /// can replace them with arrays of any length.
        /// </summary>
        private Node[] mMasterNodes;
        private int[] mMasterNodeIndices;
        private int[] mMasterDofs;
        private double[] mFactors;
        private int mSlaveNodeIndex, mSlaveDof;

        public NodalConstraint()
        {
            mMasterNodes = new Node[3];
            mMasterNodeIndices = new int[3];
            mMasterDofs = new int[3];
            mFactors = new double[3];

            mSlaveNodeIndex = 0;
            mSlaveDof = 0;
            MasterCount = 0;
            // Marks every slot as unused: null node, index and DOF -1, factor 0.
            clearArrays();
        }
        public NodalConstraint(int masterCount, int slaveNodeIndex, int slaveDof)
        {
            mMasterNodes = new Node[3];
            mMasterNodeIndices = new int[3];
            mMasterDofs = new int[3];
            mFactors = new double[3];

            mSlaveNodeIndex = slaveNodeIndex;
            mSlaveDof = slaveDof;
            MasterCount = masterCount;
            clearArrays();
        }

        public int SlaveNodeIndex
        {
            get { return mSlaveNodeIndex; }
            set { mSlaveNodeIndex = value; }
        }

        public int SlaveDof
        {
            get { return mSlaveDof; }
            set { mSlaveDof = value; }
        }

        public int MasterCount
        {
            get { return mMasterCount; }
            set
            {
                // Keeps MasterCount within the three slots the arrays hold, so loops up to
                // MasterCount never run past them.
                Check.ConditionCheck(value >= 0 && value <= 3);
                mMasterCount = value;
            }
        }
        
        public Node[] MasterNodes
        {
            get { return mMasterNodes; }
            set { mMasterNodes = value; }
        }

        public int[] MasterNodeIndices
        {
            get { return mMasterNodeIndices; }
            set { mMasterNodeIndices = value; }
        }

        public int[] MasterDofs
        {
            get { return mMasterDofs; }
            set { mMasterDofs = value; }
        }

        public double[] Factors
        {
            get { return mFactors; }
            set { mFactors = value; }
        }

        /// <summary>
        /// Resets all three slots even when MasterCount is smaller, so unused slots never keep
        /// stale values.
        /// </summary>
        private void clearArrays()
        {
            for (int i = 0; i < 3; i++)
            {
                mMasterNodes[i] = null;
                mMasterNodeIndices[i] = -1;
                mMasterDofs[i] = -1;
                mFactors[i] = 0.0;
            }
        }
    }

    public static class GlobalMembersEngObj
    {
        /// <summary>
        /// Returns the 0-based position, in the packed sparse array, of the entry at (irow, icol),
        /// where both indices are 1-based and irow &gt;= icol. mSparseStarts[c - 1] holds the
        /// 1-based start of column c and mSparseStarts[c] - 1 its end. The diagonal is stored
        /// first, and mSparseColumns lists the row of each later entry. Example: with column 1
        /// starting at 1, SLOC(1, 1, d) returns 0, and SLOC(5, 1, d) returns 1 when
        /// mSparseColumns[1] is 5.
        /// </summary>
        public static int SLOC(int irow, int icol, matrixData mData)
        {
            if (irow >= icol)
            {
                int indx = mData.mSparseStarts[icol - 1];
                int endc = mData.mSparseStarts[icol] - 1;
                if (irow == icol)
                    return (indx - 1);
                else
                {
                    // Searches after the diagonal slot (indx + 1) up to the column end, comparing
                    // the stored row with irow.
                    for (int n = indx + 1; n <= endc; n++)
                    {
                        if (mData.mSparseColumns[n - 1] == irow)
                            return (n - 1);
                    }
                }
            }
            // Reached when irow < icol or the entry is not stored in the column; the condition
            // check is raised and -1 is returned.
            IXRARIX.FEA.Check.ConditionCheck(false);
            return -1; // Never get here
        }

        /// <summary>
        /// Reads a symmetric matrix entry by 1-based indices in either order. It uses the same
        /// column layout as SLOC but returns 0.0 for entries not stored, instead of raising a
        /// check.
        /// </summary>
        public static double NiceStiffness(Int32 ir, Int32 ic, matrixData mData, double[] mStiffness)
        {
            int iRow = ir;
            int iCol = ic;

            // Swaps so that iRow >= iCol, because only that half of the matrix is stored.
            if (iCol > iRow)
            {
                Int32 temp = iRow;
                iRow = iCol;
                iCol = temp;
            }
            int ist = mData.mSparseStarts[iCol - 1];
            int iend = mData.mSparseStarts[iCol] - 1;
            if (iRow == iCol)
                return (mStiffness[ist - 1]);

            for (int i = ist + 1; i <= iend; i++)
            {
                if (mData.mSparseColumns[i - 1] == iRow)
                    return (mStiffness[i - 1]);
            }
            return (0.0);
        }
    }

    /// <summary>
    /// A node shared by two members, with one flag per rotational DOF: index 0 for RX, 1 for RY and
    /// 2 for RZ.
    /// </summary>
    public class ScissorNode
    {
        private Member mMember1;
        private Member mMember2;
        private IXRARIX.FEA.Model.Node mNode;
        private bool[] direction;

        public IXRARIX.FEA.Model.Node Node { get { return mNode; } }
        public Member Member1 { get { return mMember1; } }
        public Member Member2 { get { return mMember2; } }

        public ScissorNode(Member M1, Member M2, IXRARIX.FEA.Model.Node N)
        {
            direction = new bool[3];
            mMember1 = M1;
            mMember2 = M2;
            mNode = N;

            direction[0] = direction[1] = direction[2] = false;
        }

        /// <summary>
        /// Sets the flag for a rotational DOF, and flags stay set once set; any other DOF triggers
        /// a debug assertion and changes nothing.
        /// </summary>
        public void SetDirection(IXRARIX.Core.Engineering.GlobalDOF dof)
        {
            switch (dof)
            {
                case IXRARIX.Core.Engineering.GlobalDOF.RX:
                    direction[0] = true;
                    break;
                case IXRARIX.Core.Engineering.GlobalDOF.RY:
                    direction[1] = true;
                    break;
                case IXRARIX.Core.Engineering.GlobalDOF.RZ:
                    direction[2] = true;
                    break;
                default:
                    IXRARIX.Core.Utility.Debugging.AssertCondition(false, "set direction failed");
                    break;
            }
        }
    }
}
