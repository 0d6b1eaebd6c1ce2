
namespace IXRARIX.FEA
{
    public class matrixData
    {
        public StiffnessStorageType mStiffnessStorageType;

        /// <summary>
        /// Number of degrees of freedom
        /// </summary>
        public int mDofs;

        /// <summary>
        /// NOT using a CSR band width -- this is counted from the diagonal
        /// and includes the gap in between
        /// </summary>
        public int mBandWidth;    // Represents the entire band storage.

        /// <summary>
        /// Represents the index of the first element of each row, for testing
        /// and giving the data to other engines
        /// </summary>
        public int[] mSparseStarts;   // CSR

        /// <summary>
        /// Only the elements of mSparseStarts in the gap are repeated into this array
        /// </summary>
        public int[] mSparseColumns;  // CSR

        /// <summary>
        /// Only used for rigid diaphragms
        /// </summary>
        public int mMasterDofCount;

        #region Static Functions for estimating the memory needed by the eigenvalue solver.

        /// <summary>
        /// Estimates bytes for one solver run. With n = 1000 and nv = 10: nsp = 30, nws = 38,
        /// doubles = 1000 + 1140 + 10000 + 3000 = 15140, giving 121120 + 4120 = 125240 bytes.
        /// </summary>
        public static int eigenSolverBytes(int n, int nv, int bandw, int sparse)
        {
            int nsp = nv + 20;
            int nws = nv + 28;

            // The 1 time allocation, release these when finished

            int bcsr = (n + nsp * nws + n * nv + n * 3) * sizeof(double) + (nsp + n) * sizeof(int);

            // The bandw and sparse arguments do not enter the estimate.
            return bcsr;
        }

        #endregion

    }
}
