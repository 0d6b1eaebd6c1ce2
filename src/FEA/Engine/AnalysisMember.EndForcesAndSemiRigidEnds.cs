/*
 * Computes the local end forces of a 12-degree-of-freedom beam member from its local
 * displacements, and handles released and semi-rigid ends. CalculateEndForces multiplies a packed
 * 78-entry upper-triangular stiffness (optionally plus geometric stiffness) by the displacements,
 * subtracts fixed-end forces and negates the result. DetermineSemiRigidFlexibilities fills mLambda
 * with one flexibility per end degree of freedom; ModifyEndDisplacementsForSemiRigidEnds and
 * SetupSemiRigidEndMatrix both read it, the latter inverting I + Lambda*K into
 * mSemiRigidCorrection. ReleasefModification condenses released degrees of freedom out of a force
 * vector, and the remaining helpers unpack or pack stiffness storage, give tapered section
 * properties and trace member state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Engineering;
using IXRARIX.Core.Utility;

namespace IXRARIX.FEA.Engine
{
    /// <summary>
    /// Models a one-dimensional beam using the direct stiffness method.
    /// </summary>
    public partial class AnalysisMember : EngineObject
    {
        #region "Methods"


        /// <summary>
        /// Works from the packed symmetric stiffness, where row r stores only columns r..11, so row
        /// 0 holds k1..k12, row 1 holds k13..k23 and so on down to k78 (12+11+...+1 = 78).
        /// localDisp needs 12 entries and nodalForces is fully overwritten. After the fixed-end
        /// subtraction and the sign flips, each entry covered by the NUMPTDATA loop ends up as
        /// localFEF[i] minus row i of (kLocal + kGeo) times localDisp.
        /// </summary>
        void CalculateEndForces(double[] localDisp, double[] localFEF, double[] nodalForces, bool includeGeoK)
        {
            // When includeGeoK is false every GeometricTerm call returns 0 without reading kGeo,
            // so the plain elastic stiffness is used.
            GeoStiffnessOption geo;
            geo.includeGeoK = includeGeoK;
            geo.owner = this;

            // Calculate force vector from the member stiffness matrix and the displacements
            #region "unrolled formula"

            double k1 = this.kLocal[0] + GeometricTerm(0, ref geo);
            // Each packed entry gets its matching kGeo entry added, so kGeo must use the same
            // 78-entry row-by-row layout as kLocal.
            double k2 = this.kLocal[1] + GeometricTerm(1, ref geo);
            double k3 = this.kLocal[2] + GeometricTerm(2, ref geo);
            double k4 = this.kLocal[3] + GeometricTerm(3, ref geo);
            double k5 = this.kLocal[4] + GeometricTerm(4, ref geo);
            double k6 = this.kLocal[5] + GeometricTerm(5, ref geo);
            double k7 = this.kLocal[6] + GeometricTerm(6, ref geo);
            double k8 = this.kLocal[7] + GeometricTerm(7, ref geo);
            double k9 = this.kLocal[8] + GeometricTerm(8, ref geo);
            double k10 = this.kLocal[9] + GeometricTerm(9, ref geo);
            double k11 = this.kLocal[10] + GeometricTerm(10, ref geo);
            double k12 = this.kLocal[11] + GeometricTerm(11, ref geo);
            double k13 = this.kLocal[12] + GeometricTerm(12, ref geo);
            double k14 = this.kLocal[13] + GeometricTerm(13, ref geo);
            double k15 = this.kLocal[14] + GeometricTerm(14, ref geo);
            double k16 = this.kLocal[15] + GeometricTerm(15, ref geo);
            double k17 = this.kLocal[16] + GeometricTerm(16, ref geo);
            double k18 = this.kLocal[17] + GeometricTerm(17, ref geo);
            double k19 = this.kLocal[18] + GeometricTerm(18, ref geo);
            double k20 = this.kLocal[19] + GeometricTerm(19, ref geo);
            double k21 = this.kLocal[20] + GeometricTerm(20, ref geo);
            double k22 = this.kLocal[21] + GeometricTerm(21, ref geo);
            double k23 = this.kLocal[22] + GeometricTerm(22, ref geo);
            double k24 = this.kLocal[23] + GeometricTerm(23, ref geo);
            double k25 = this.kLocal[24] + GeometricTerm(24, ref geo);
            double k26 = this.kLocal[25] + GeometricTerm(25, ref geo);
            double k27 = this.kLocal[26] + GeometricTerm(26, ref geo);
            double k28 = this.kLocal[27] + GeometricTerm(27, ref geo);
            double k29 = this.kLocal[28] + GeometricTerm(28, ref geo);
            double k30 = this.kLocal[29] + GeometricTerm(29, ref geo);
            double k31 = this.kLocal[30] + GeometricTerm(30, ref geo);
            double k32 = this.kLocal[31] + GeometricTerm(31, ref geo);
            double k33 = this.kLocal[32] + GeometricTerm(32, ref geo);
            double k34 = this.kLocal[33] + GeometricTerm(33, ref geo);
            double k35 = this.kLocal[34] + GeometricTerm(34, ref geo);
            double k36 = this.kLocal[35] + GeometricTerm(35, ref geo);
            double k37 = this.kLocal[36] + GeometricTerm(36, ref geo);
            double k38 = this.kLocal[37] + GeometricTerm(37, ref geo);
            double k39 = this.kLocal[38] + GeometricTerm(38, ref geo);
            double k40 = this.kLocal[39] + GeometricTerm(39, ref geo);
            double k41 = this.kLocal[40] + GeometricTerm(40, ref geo);
            double k42 = this.kLocal[41] + GeometricTerm(41, ref geo);
            double k43 = this.kLocal[42] + GeometricTerm(42, ref geo);
            double k44 = this.kLocal[43] + GeometricTerm(43, ref geo);
            double k45 = this.kLocal[44] + GeometricTerm(44, ref geo);
            double k46 = this.kLocal[45] + GeometricTerm(45, ref geo);
            double k47 = this.kLocal[46] + GeometricTerm(46, ref geo);
            double k48 = this.kLocal[47] + GeometricTerm(47, ref geo);
            double k49 = this.kLocal[48] + GeometricTerm(48, ref geo);
            double k50 = this.kLocal[49] + GeometricTerm(49, ref geo);
            double k51 = this.kLocal[50] + GeometricTerm(50, ref geo);
            double k52 = this.kLocal[51] + GeometricTerm(51, ref geo);
            double k53 = this.kLocal[52] + GeometricTerm(52, ref geo);
            double k54 = this.kLocal[53] + GeometricTerm(53, ref geo);
            double k55 = this.kLocal[54] + GeometricTerm(54, ref geo);
            double k56 = this.kLocal[55] + GeometricTerm(55, ref geo);
            double k57 = this.kLocal[56] + GeometricTerm(56, ref geo);
            double k58 = this.kLocal[57] + GeometricTerm(57, ref geo);
            double k59 = this.kLocal[58] + GeometricTerm(58, ref geo);
            double k60 = this.kLocal[59] + GeometricTerm(59, ref geo);
            double k61 = this.kLocal[60] + GeometricTerm(60, ref geo);
            double k62 = this.kLocal[61] + GeometricTerm(61, ref geo);
            double k63 = this.kLocal[62] + GeometricTerm(62, ref geo);
            double k64 = this.kLocal[63] + GeometricTerm(63, ref geo);
            double k65 = this.kLocal[64] + GeometricTerm(64, ref geo);
            double k66 = this.kLocal[65] + GeometricTerm(65, ref geo);
            double k67 = this.kLocal[66] + GeometricTerm(66, ref geo);
            double k68 = this.kLocal[67] + GeometricTerm(67, ref geo);
            double k69 = this.kLocal[68] + GeometricTerm(68, ref geo);
            double k70 = this.kLocal[69] + GeometricTerm(69, ref geo);
            double k71 = this.kLocal[70] + GeometricTerm(70, ref geo);
            double k72 = this.kLocal[71] + GeometricTerm(71, ref geo);
            double k73 = this.kLocal[72] + GeometricTerm(72, ref geo);
            double k74 = this.kLocal[73] + GeometricTerm(73, ref geo);
            double k75 = this.kLocal[74] + GeometricTerm(74, ref geo);
            double k76 = this.kLocal[75] + GeometricTerm(75, ref geo);
            double k77 = this.kLocal[76] + GeometricTerm(76, ref geo);
            double k78 = this.kLocal[77] + GeometricTerm(77, ref geo);

            // Only the first 12 displacements are read; order is x, y, z, rx, ry, rz at end I,
            // then the same at end J.
            double d1 = localDisp[0];
            double d2 = localDisp[1];
            double d3 = localDisp[2];
            double d4 = localDisp[3];
            double d5 = localDisp[4];
            double d6 = localDisp[5];
            double d7 = localDisp[6];
            double d8 = localDisp[7];
            double d9 = localDisp[8];
            double d10 = localDisp[9];
            double d11 = localDisp[10];
            double d12 = localDisp[11];





            // Row 0 of the packed storage holds all twelve columns directly, k1 to k12.
            nodalForces[0] = k1 * d1 + k2 * d2 + k3 * d3 + k4 * d4 + k5 * d5 + k6 * d6 + k7 * d7 + k8 * d8 + k9 * d9 + k10 * d10 + k11 * d11 + k12 * d12;
            // Column 0 of row 1 reuses k2 through symmetry; the row's own entries start at its
            // diagonal k13.
            nodalForces[1] = k2 * d1 + k13 * d2 + k14 * d3 + k15 * d4 + k16 * d5 + k17 * d6 + k18 * d7 + k19 * d8 + k20 * d9 + k21 * d10 + k22 * d11 + k23 * d12;
            nodalForces[2] = k3 * d1 + k14 * d2 + k24 * d3 + k25 * d4 + k26 * d5 + k27 * d6 + k28 * d7 + k29 * d8 + k30 * d9 + k31 * d10 + k32 * d11 + k33 * d12;
            nodalForces[3] = k4 * d1 + k15 * d2 + k25 * d3 + k34 * d4 + k35 * d5 + k36 * d6 + k37 * d7 + k38 * d8 + k39 * d9 + k40 * d10 + k41 * d11 + k42 * d12;
            nodalForces[4] = k5 * d1 + k16 * d2 + k26 * d3 + k35 * d4 + k43 * d5 + k44 * d6 + k45 * d7 + k46 * d8 + k47 * d9 + k48 * d10 + k49 * d11 + k50 * d12;
            nodalForces[5] = k6 * d1 + k17 * d2 + k27 * d3 + k36 * d4 + k44 * d5 + k51 * d6 + k52 * d7 + k53 * d8 + k54 * d9 + k55 * d10 + k56 * d11 + k57 * d12;
            nodalForces[6] = k7 * d1 + k18 * d2 + k28 * d3 + k37 * d4 + k45 * d5 + k52 * d6 + k58 * d7 + k59 * d8 + k60 * d9 + k61 * d10 + k62 * d11 + k63 * d12;
            nodalForces[7] = k8 * d1 + k19 * d2 + k29 * d3 + k38 * d4 + k46 * d5 + k53 * d6 + k59 * d7 + k64 * d8 + k65 * d9 + k66 * d10 + k67 * d11 + k68 * d12;
            nodalForces[8] = k9 * d1 + k20 * d2 + k30 * d3 + k39 * d4 + k47 * d5 + k54 * d6 + k60 * d7 + k65 * d8 + k69 * d9 + k70 * d10 + k71 * d11 + k72 * d12;
            nodalForces[9] = k10 * d1 + k21 * d2 + k31 * d3 + k40 * d4 + k48 * d5 + k55 * d6 + k61 * d7 + k66 * d8 + k70 * d9 + k73 * d10 + k74 * d11 + k75 * d12;
            nodalForces[10] = k11 * d1 + k22 * d2 + k32 * d3 + k41 * d4 + k49 * d5 + k56 * d6 + k62 * d7 + k67 * d8 + k71 * d9 + k74 * d10 + k76 * d11 + k77 * d12;
            // The last row takes all its off-diagonal terms from earlier rows by symmetry; only
            // the diagonal k78 belongs to it.
            nodalForces[11] = k12 * d1 + k23 * d2 + k33 * d3 + k42 * d4 + k50 * d5 + k57 * d6 + k63 * d7 + k68 * d8 + k72 * d9 + k75 * d10 + k77 * d11 + k78 * d12;
            #endregion

            // Add fixed end forces (based on the local xyz axis system)
            for (int i = 0; i < NUMPTDATA; i++)
                nodalForces[i] -= localFEF[i];
            //For nodalForce[x  y  z rx ry rz].i    0  1  2  3  4  5
            //              nodalForce[x  y  z rx ry rz].j    6  7  8  9  10 11

            //                 x           y           z        rx          ry            rz
            //node I force  -p(0)       -p(1)          -p(2)     p(3)        p(4)          p(5)
            //node J force   p(6)        p(7)           p(8)    -p(9)       -p(10)        -p(11)

            //For the end node forces for i end like in SAP the direction of this vector are inverted
            nodalForces[0] = -nodalForces[0];
            // Each of the twelve indices is negated exactly once, so the order of these statements
            // does not matter.
            nodalForces[6] = -nodalForces[6];
            nodalForces[1] = -nodalForces[1];
            nodalForces[7] = -nodalForces[7];
            nodalForces[2] = -nodalForces[2];
            nodalForces[8] = -nodalForces[8];
            nodalForces[5] = -nodalForces[5];
            nodalForces[11] = -nodalForces[11];
            nodalForces[4] = -nodalForces[4];
            nodalForces[10] = -nodalForces[10];
            nodalForces[3] = -nodalForces[3];
            nodalForces[9] = -nodalForces[9];
        }

        /// <summary>
        /// Generates the standard cubic shape functions at a distance x along the member.
        /// </summary>
        /// <param name="x">Distance from end I.</param>
        /// <param name="N">Receives the four shape function values.</param>
        void StandardCubicShapeFunctions(double x, double[] N)
        {
			// The check runs before the divide, so a zero or negative length is rejected instead
			// of producing infinities.
			double l = this.mlength;
			Check.ConditionCheck(l > 0);
            double fac = x / l;
            // These are the cubic Hermite functions: at x = 0, N is [1, 0, 0, 0] and at x = l, N
            // is [0, 0, 1, 0]. Example with l = 4, x = 2: fac = 0.5, giving N = [0.5, 0.5, 0.5,
            // -0.5].
            N[0] = 1 - 3 * fac * fac + 2 * fac * fac * fac;
            // N[1] and N[3] carry a factor of x, so they have length units and multiply end
            // rotations, while N[0] and N[2] are dimensionless and multiply end translations.
            N[1] = x - 2 * x * fac + x * fac * fac;
            N[2] = 3 * fac * fac - 2 * fac * fac * fac;
            N[3] = -x * fac + x * fac * fac;
        }

        /// <summary>
        /// Synonymous with D=KF, only on release and unrelease, we have D=KF+Fl*Lambda
        /// </summary>
        /// <param name="localDisp">Local displacements, modified in place.</param>
        /// <param name="nodalForces">Local end forces.</param>
        private void ModifyEndDisplacementsForSemiRigidEnds(double[] localDisp, double[] nodalForces)
        {
            // mLambda must already be filled by DetermineSemiRigidFlexibilities. A rigid degree of
            // freedom has flexibility 0 and is left unchanged; a released one has 1e10, so any
            // remaining force there produces a very large displacement.
            for (int ii = 0; ii < NUMPTDATA; ii++)
            {
                localDisp[ii] += nodalForces[ii] * mLambda[ii];
            }
        }

        /// <summary>
        /// Modifies nodal forces if there is release conditions.
        /// </summary>
        /// <param name="localForceVec">Original local force vector before release conditions considered; modified in place.</param>
        private void ReleasefModification(double[] localForceVec)
        {
            // With no releases the vector is returned untouched and mOriginalF is not written.
            if (mReleaseCount == 0)
                return;
            // Whenever a release exists, the condensation factors must exist: one row of 12
            // factors for each release.
            Check.NullCheck(mCondensationFactors);
            for (int i = 0; i < mReleaseCount; ++i)
            {
                // Released indices are stored from the end of mReleaseIndex backwards, so release
                // i is at slot 11 - i. The array therefore needs 12 slots even when only a few
                // releases exist.
                int tail = 11 - i;
                int rid = mReleaseIndex[tail];
                // The value is saved before the inner loop changes the vector, including the
                // released entry itself. Releases are handled in sequence, so a later release
                // reads a value that earlier releases have already adjusted.
                double old = localForceVec[rid];
                mOriginalF[rid] = old;
                for (int idx = 0; idx < 12; ++idx)
                {
                    double factor = mCondensationFactors[i * 12 + idx];
                    // Example: a single release at index 5 with force 10 stores mOriginalF[5] = 10
                    // and subtracts 10 times factor[idx] from every entry.
                    localForceVec[idx] += -(factor * old);
                }
            }
            // Released entries are zeroed in a separate pass; zeroing them inside the first loop
            // would let later releases add non-zero amounts back.
            for (int i = 0; i < mReleaseCount; ++i)
            {
                int tail = 11 - i;
                int rid = mReleaseIndex[tail];
                localForceVec[rid] = 0;
            }

        }

        /// <summary>
        /// Queries to see whether an end of a member is released for a given degree of freedom.
        /// Considers whether a member is semi-rigid or not.
        /// </summary>
        /// <param name="node">Zero or one represents end I or end J respectively</param>
        /// <param name="d">The degree of freedom</param>
        /// <returns>Returns true if the end node is released. False otherwise.</returns>
        bool IsReleased(int node, GlobalDOF d)
        {
			// For both truss structure types all three rotations count as released whatever the
			// member says; translations still defer to the member.
			if (theEngine.theModel.StructureType == IXRARIX.FEA.Model.StructureType.SpaceTruss || theEngine.theModel.StructureType == IXRARIX.FEA.Model.StructureType.PlaneTruss)
            {
                if (d == GlobalDOF.RX || d == GlobalDOF.RY || d == GlobalDOF.RZ)
                    return true;

            }
            return member.IsReleased(node, d);
        }

        /// <summary>
        /// To be called after condensing. Assumes that kLocal is populated and not modified since.
        /// </summary>
        protected void SetupSemiRigidEndMatrix(double[] k, double[] f  = null, double[] correctionInverse = null)
        {
            // Any earlier correction is discarded first, and a new one is assigned only once the
            // inversion has passed its check.
            if (mSemiRigidCorrection != null)
            {
                mSemiRigidCorrection = null;
            }
            mSemiRigidCorrection = null;
            double[,] check = new double[12,12];
            // k is expected in the same packed 78-entry layout as kLocal and is expanded to a full
            // symmetric 12 by 12 matrix.
            UncondenseK(k, ref check);

            // f is passed through, so the bilinear and power-model connections use force-dependent
            // flexibilities only when end forces are supplied.
            DetermineSemiRigidFlexibilities(f);

            int idx = 0;
            // idx runs 0 to 11 over end I's six degrees of freedom and then end J's. Row idx is
            // scaled by mLambda[idx], which forms Lambda*K.
            for (int group = 1; group <= 2; ++group)
            {
                for (int d = 0; d < 6; ++d)
                {
                    for (int row = 0; row < 12; ++row)
                    {
                        // Multiply row idx by mLambda:
                        check[idx, row] *= mLambda[idx];
                    }
                    ++idx;
                }
            }

            // Adding the identity gives I + Lambda*K. A rigid degree of freedom (lambda 0)
            // therefore keeps a plain unit row.
            for (int row = 0; row < 12; ++row)
            {
                check[row, row] += 1;
            }


            // If the caller asks for it, the matrix is copied before inversion in column-major
            // order, with element (i, j) at i + j*12.
            if (correctionInverse != null)
                for (int i = 0; i < 12; ++i)
                    for (int j = 0; j < 12; ++j)
                        correctionInverse[i + j * 12] = check[i, j];

            int info = 0;
            // The inversion happens in place in check; a nonzero info fails the following
            // condition check.
            Linalg.Inverse(check, 12, 12, ref info);
            Check.ConditionCheck(info == 0);


            // The inverse is stored column-major in 144 entries, using the same indexing as
            // correctionInverse.
            mSemiRigidCorrection = new double[144];
            for (int i =0; i < 12; ++i)
                for (int j = 0; j < 12; ++j)
                    mSemiRigidCorrection[i + j * 12] = check[i, j];
        }

        /// <summary>
        /// Unpacks row by row over the upper triangle and mirrors each value, so counter ends at
        /// 78. Example: K[12] becomes (1,1), and K[13] becomes both (1,2) and (2,1). kfull must
        /// already be a 12 by 12 array.
        /// </summary>
        protected void UncondenseK(double[] K, ref double[,] kfull)
        {

          
            int counter = 0;
            for (int r = 0; r < 12; r++)
            {
                for (int c = r; c < 12; c++)
                {
                    kfull[r, c] = K[counter];
                    kfull[c, r] = K[counter];
                    counter++;
                }
            }
        }

        /// <summary>
        /// Uses the same entry order as UncondenseK but reads kfull[c, r], the lower triangle. For
        /// a symmetric matrix this is the exact inverse of UncondenseK; otherwise the upper
        /// triangle is ignored.
        /// </summary>
        protected void CondenseK(double[,] kfull, ref double[] k78)
        {
            int counter = 0;
            for (int r = 0; r < 12; r++)
            {
                for (int c = r; c < 12; c++)
                {
                    k78[counter] = kfull[c, r];
                    counter++;
                }
            }
        }

        /// <summary>
        /// mDiagLocs[i] must give the position of diagonal i in _K, so that entry (i, j) with j
        /// &gt;= i is at mDiagLocs[i] + (j - i). The result is added to f rather than overwriting
        /// it; for example, scale = -1 subtracts K*d.
        /// </summary>
        protected void MultiplyKD(double[] d, double[] _K, ref double[] f, double scale)
        {
            // d is member displacements, k is upper triangular element of d
            // f is current load vector, and we are adding to it the addition from geometric
            // stiffness effect

            // we are processing row by row of k, first is i=0
            for (int i = 0; i < 12; i++)
            {
                double val = 0;
                // go through each entry for row i
                for (int j = 0; j < 12; j++)
                {
                    // only process stuff on and to the right of the diagonal term.
                    if (j >= i)
                    {
                        int kloc = mDiagLocs[i] + (j - i);
                        val += _K[kloc] * d[j];
                    }
                    else
                    { // to the left of the diagonal is symmetrical so adjust accordingly
                        int kloc = mDiagLocs[j] + (i - j);
                        val += _K[kloc] * d[j];
                    }
                }
                // Each row is fully summed before f[i] is updated, so f and d may not be the same
                // array without affecting the rows that follow.
                f[i] = f[i] + val * scale;
            }
            
        }

        /// <summary>
        /// Helper function for SetupsemiRigidEndMatrix
        /// </summary>
        private void DetermineSemiRigidFlexibilities(double[] f = null)
        {
            int idx = 0;
            for (int node = 0; node < 2; ++node)
            {
                for (int d = 0; d < 6; ++d)
                {
                    // The loop counter is cast directly, so GlobalDOF values 0 to 5 must be the
                    // six degrees of freedom in x, y, z, rx, ry, rz order.
                    GlobalDOF edof = (GlobalDOF)d;
                    double flex = 0;
                    if (member.IsSemiRigid(node, edof))
                    {

                        Model.SemiRigidConnection src = member.SemiRigidConnection(node, edof);
                        Check.NullCheck(src);
                        if (src.Type == IXRARIX.FEA.Model.SemiRigid.Constant)
                        {

                            Check.ConditionCheck(src.ConstantStiffness > 0);
                            if (src.ConstantStiffness > 0)
                            {
                                // Example: a constant stiffness of 2000 gives a flexibility of
                                // 0.0005.
                                flex = 1.0 / src.ConstantStiffness;
                            }
                        }
                        else if (src.Type == IXRARIX.FEA.Model.SemiRigid.Bilinear)
                        {
                            double K = src.BilinearStiffness1;
                            double K2 = src.BilinearStiffness2;
                            if (K > 0)
                            {
                                if (f != null)
                                {
                                    // Example: K1 = 1000, K2 = 100, break = 50. A force of 30
                                    // gives flexibility 0.001, and a force of 80 gives 0.01. If K2
                                    // is zero past the break, the 1e10 flexibility makes the end
                                    // act as released.
                                    if (Math.Abs(f[idx]) <= src.BilinearMomentBreak)
                                        flex = 1.0 / K;
                                    else if (!DoubleUtility.IsZero(K2))
                                        flex = 1.0 / K2;
                                    else
                                        flex = 1e10;
                                }
                                else
                                {
                                    // When no forces are supplied the initial branch stiffness K1
                                    // is used.
                                    flex = 1.0 / K;
                                }
                            }
                            else
                                flex = 1e10;
                        }
                        else if (src.Type == IXRARIX.FEA.Model.SemiRigid.PowerModel)
                        {

                            if (f != null
                                && !DoubleUtility.IsZero(src.PowerModelMu)
                                && src.PowerModelN > 0
                                && !DoubleUtility.IsZero(src.PowerModelInitialStiffness))
                            {
                                // At or beyond the moment capacity Mu the connection is treated as
                                // released. At zero force, the initial stiffness applies.
                                if (Math.Abs(f[idx]) >= src.PowerModelMu)
                                    flex = 1e10;
                                else if (DoubleUtility.IsZero(f[idx]))
                                    flex = 1.0 / src.PowerModelInitialStiffness;
                                else
                                {
                                    // In closed form flex = (Mu^n / (Mu^n - |M|^n))^((n+1)/n) /
                                    // Ki. K appears as both numerator and denominator in the next
                                    // lines and cancels. Example: n = 1, Mu = 100, |M| = 50, Ki =
                                    // 1000 gives theta 2, then 1, then 1, then (1 + 1)^2 = 4, so
                                    // flex = 0.004.
                                    double K = src.PowerModelMu / src.PowerModelInitialStiffness;
                                    double theta = Math.Abs(src.PowerModelMu / f[idx]);
                                    double theta2 = Math.Pow(theta, src.PowerModelN) - 1;
                                    theta2 = Math.Pow(1.0 / theta2, 1.0 / src.PowerModelN);
                                    theta = Math.Abs(theta2 * K / K);
                                    theta2 = 1.0 + Math.Pow(theta, src.PowerModelN);
                                    theta2 = Math.Pow(theta2, (1.0 + src.PowerModelN) / src.PowerModelN);
                                    flex = theta2 / src.PowerModelInitialStiffness;
                                }

                            }
                            else if (!DoubleUtility.IsZero(src.PowerModelInitialStiffness))
                            {
                                // Without forces or with incomplete model data, the initial
                                // stiffness is used when it is nonzero; otherwise the end is
                                // effectively released.
                                flex = 1.0 / src.PowerModelInitialStiffness;
                            }
                            else
                                flex = 1e10;
                        }
                        else if (!DoubleUtility.IsZero(src.PowerModelInitialStiffness))
                            flex = 1.0 / src.PowerModelInitialStiffness;
                        else
                            flex = 1e10;
                    }
                    else if (IsReleased(node, edof))
                        flex = 1e10;
                        
                    mLambda[idx] = flex;
                    ++idx;
                }
            }
        }

        /// <summary>
        /// For rigid links, drag struts and prismatic members, the constant section values are
        /// returned. DAMReduction scales the Y and Z bending values but never the torsion constant.
        /// </summary>
        private double GetSubSecInertia(double loc, Cartesian direction, double DAMReduction = 1)
        {
            // If we are determining things like Mass, we don't need to worry about taper.
			if (member.IsARigidLink || member.IsADragStrut || !member.IsTapered)
            {
                switch (direction)
                {
                    case Cartesian.X:
                        return mJx;
                    case Cartesian.Y: // Izz for 3D
                        return mIyx * DAMReduction;
                    case Cartesian.Z: // Iyy for 3D
                        return mIzx * DAMReduction;
                    default:
                        Check.ConditionCheck(false);
                        break;
                }
            }
            // Tapered members supply four values per property, at 0, l/3, 2l/3 and l, through
            // indices 0 to 3.
            double ispI, ismI, isqI, iseI;
            double l = this.mlength;
            switch (direction)
            {
                case Cartesian.X:
                    ispI = member.AdjJ(0);
                    ismI = member.AdjJ(1);
                    isqI = member.AdjJ(2);
                    iseI = member.AdjJ(3);
                    break;
                case Cartesian.Y:
                    ispI = member.AdjIy(0) * DAMReduction;
                    ismI = member.AdjIy(1) * DAMReduction;
                    isqI = member.AdjIy(2) * DAMReduction;
                    iseI = member.AdjIy(3) * DAMReduction;
                    break;
                case Cartesian.Z:
                    ispI = member.AdjIz(0) * DAMReduction;
                    ismI = member.AdjIz(1) * DAMReduction;
                    isqI = member.AdjIz(2) * DAMReduction;
                    iseI = member.AdjIz(3) * DAMReduction;
                    break;
                default:
                    Check.ConditionCheck(false); // Invalid
                    return -1;
            }
            // Cubic interpolation through the values at 0, l/3, 2l/3 and l.
            return ispI + (2 * iseI - 11 * ispI + 18 * ismI - 9 * isqI) / l * loc / 2 - 4.5 * (5 * ismI - 2 * ispI + iseI - 4 * isqI) / (l * l) * loc * loc + 4.5 * (-3 * isqI - ispI + iseI + 3 * ismI) / (l * l * l) * loc * loc * loc;
        }

        /// <summary>
        /// Prismatic members, rigid links and drag struts use the constant area mAx.
        /// </summary>
        private double GetSubSecArea(double loc, double DAMReduction = 1)
        {
            double A = mAx;
			if (!member.IsARigidLink && !member.IsADragStrut && member.IsTapered)
            {
                // Linear between the end values, ignoring the two interior stations. Example:
                // AdjA(0) = 10, AdjA(3) = 6, l = 4, loc = 1 gives 9.
                A = member.AdjA(0) - (member.AdjA(0) - member.AdjA(3)) * loc / this.mlength;
            }
            return (A * DAMReduction);
        }

        #endregion

		/// <summary>
		/// Writes the member's internal state to System.Diagnostics.Trace, with each name followed
		/// by its value or values; the 3 by 3 mt array is written row by row.
		/// </summary>
		public void Print()
		{
			System.Diagnostics.Trace.WriteLine("mt");
			for (int i = 0; i < 3; ++i)
				for (int ii = 0; ii < 3; ++ii)
					System.Diagnostics.Trace.WriteLine(this.mt[i, ii]);

			TraceValues("mf", this.mf);
			TraceValues("mReleaseIndex", this.mReleaseIndex);
			TraceValues("mGeometricStiffnessPivots", this.mGeometricStiffnessPivots);
			TraceValues("mOriginalF", this.mOriginalF);
			TraceValues("mLambda", this.mLambda);
			TraceValue("mReleaseCount", this.mReleaseCount);
			TraceValues("mKRec", this.mKRec);
			TraceValues("mFactors", this.mFactors);
			TraceValue("mCw", this.mCw);
			TraceValue("mRho", this.mRho);
			TraceValues("mFEFC", this.mFEFC);
			TraceValues("mFEFCWeak", this.mFEFCWeak);
			TraceValue("mbUseLumpedMass", this.mbUseLumpedMass);
			TraceValues("mKUnreleased", this.mKUnreleased);
			TraceValue("m_AISCDAM_A_REDUCTION", this.m_AISCDAM_A_REDUCTION);
			TraceValue("m_AISCDAM_I_REDUCTION", this.m_AISCDAM_I_REDUCTION);

			TraceValue("mUseCount", this.mUseCount);
			TraceValues("kLocal", this.kLocal);
			TraceValues("kGeo", this.kGeo);
			TraceValues("mStiffnessPivots", this.mStiffnessPivots);
			TraceValues("mCondensationFactors", this.mCondensationFactors);

			TraceValue("mlength", this.mlength);
			TraceValue("mAx", this.mAx);
			TraceValue("mEM", this.mEM);
			TraceValue("mGM", this.mGM);
			TraceValue("mNU", this.mNU);
			TraceValue("mJx", this.mJx);
			TraceValue("mIzx", this.mIzx);
			TraceValue("mIyx", this.mIyx);
			TraceValues("mSemiRigidCorrection", this.mSemiRigidCorrection);

		}

		/// <summary>
		/// kGeo is read only when geometric stiffness is requested, so it can be left unset for
		/// purely elastic runs.
		/// </summary>
		double GeometricTerm(int i, ref GeoStiffnessOption option)
		{
			if (!option.includeGeoK)
				return 0;
			return this.kGeo[i];
		}

		/// <summary>
		/// A null collection is written as the word null instead of throwing; otherwise each
		/// element goes on its own line.
		/// </summary>
		static internal void TraceValues<T>(string name, System.Collections.Generic.IEnumerable<T> values)
		{
			System.Diagnostics.Trace.WriteLine(name);
			if (values == null)
			{
				System.Diagnostics.Trace.WriteLine("null");
				return;
			}
			foreach (T value in values)
			{
				System.Diagnostics.Trace.WriteLine(value);
			}
		}

		static internal void TraceValue<T>(string name, T value)
		{
			System.Diagnostics.Trace.WriteLine(name);
			System.Diagnostics.Trace.WriteLine(value);
		}

		private enum StiffnessType { Ax = 0, Iz, Iy, Jx }
		/// <summary>
		/// Carries the geometric-stiffness flag through the GeometricTerm calls; it is passed by
		/// ref and only read.
		/// </summary>
		private struct GeoStiffnessOption
		{
			public bool includeGeoK;
			public AnalysisMember owner;
		}
	}
}
