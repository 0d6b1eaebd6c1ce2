/*
 * Builds and transforms the packed element matrices of a beam member: elastic stiffness of a
 * tapered section, geometric stiffness from end forces in a 12-row form and a 14-row form, the
 * section property governing each packed index, rotation of the 12-row matrix to global axes, and
 * condensation of released end freedoms. Each matrix is a symmetric upper triangle stored row by
 * row, so in the 12-row form row r starts at index 12r − r(r−1)/2 and indices 0 to 77 cover it.
 * The methods fill caller-supplied arrays and read length, moduli, section values, mt and the
 * release data from instance fields.
 */
using System;

using IXRARIX.Core;
using IXRARIX.Core.Utility;
using IXRARIX.FEA.Model;

namespace IXRARIX.FEA.Engine
{
    /// <summary>
    /// Fundamental analytical unit in FEA format consisting of two or more nodes with an element connecting them together. 
    /// </summary>
    public partial class AnalysisMember : EngineObject
    {
        #region Methods-Stiffness
        /// <summary>
        /// Get the stiffness matrix for the beam
        /// </summary>
        /// <param name="k">Uninitialized array of length NUMPTDATA*NUMPTDATA</param>
        protected void TaperedBeamK(double[] k)
        {
            // ADJACENT PROPERTIES
            double ax1 = member.AdjA(0);
            // Only AdjA(0) and AdjA(3) enter the matrix, and the axial terms use their mean,
            // E·(ax1 + ax2)/(2L).
            double ax2 = member.AdjA(3);

            // STRONGAXIS PROPERTIES
            double iz1 = member.AdjIz(2);
            double iz2 = member.AdjIz(0);
            double iz3 = member.AdjIz(3);
            double iz4 = member.AdjIz(1);

            // WEAKAXIS PROPERTIES
            double iy1 = member.AdjIy(0);
            double iy4 = member.AdjIy(3);

            // TORSIONAL CONSTANT
            double j1 = member.AdjJ(0);
            // The four torsion samples are combined with weights 1, 3, 3, 1 over 8 in the torsion
            // terms, so four equal values J give GJ/L.
            double j2 = member.AdjJ(1);
            double j3 = member.AdjJ(2);
            double j4 = member.AdjJ(3);

            // JUST TO SAVE TYPING...
            double ln = mlength;
            // ln is cubed or squared in the bending terms; a zero length produces infinite or NaN
            // entries rather than an exception, since these are double divisions.
            double em = mEM;
            double gm = mGM;

            // form local stiffness matrix for a tapered beam
            k[0] = em * (ax1 + ax2) / ln / 2.0;
            // The rest of row 0 is zero apart from k[6], so in this matrix the row that
            // MatrixStiffnessType classes as Ax couples to nothing but its counterpart in row 6.
            k[1] = 0.0;
            k[2] = 0.0;
            k[3] = 0.0;
            k[4] = 0.0;
            k[5] = 0.0;
            // k[6] is the exact negative of the diagonal. Example: E = 29000, ax1 = 10, ax2 = 20,
            // L = 100 gives k[0] = 29000·30/100/2 = 4350 and k[6] = −4350.
            k[6] = -em * (ax1 + ax2) / ln / 2.0;
            k[7] = 0.0;
            k[8] = 0.0;
            k[9] = 0.0;
            k[10] = 0.0;
            k[11] = 0.0;

            // Row 1 starts at index 12. With all Iz samples equal to I: 0.3/L³·(9 + 11 + 11 +
            // 9)·I·E = 0.3·40·EI/L³ = 12EI/L³; k[18] is its negative.
            k[12] = 0.3 / (ln * ln * ln) * (9.0 * iz1 + 11.0 * iz2 + 11.0 * iz3 + 9.0 * iz4) * em;
            k[13] = 0.0;
            k[14] = 0.0;
            k[15] = 0.0;
            // k[16] and k[22] weight the samples as 22, 11, 27 and 27, 11, 22, so the two
            // couplings differ once the section varies; equal samples give 60/10 = 6EI/L² for
            // both.
            k[16] = 1.0 / (ln * ln) * (22.0 * iz2 + 11.0 * iz3 + 27.0 * iz4) * em / 10.0;
            k[17] = 0.0;
            k[18] = -0.3 / (ln * ln * ln) * (9.0 * iz1 + 11.0 * iz2 + 11.0 * iz3 + 9.0 * iz4) * em;
            k[19] = 0.0;
            k[20] = 0.0;
            k[21] = 0.0;
            k[22] = 1.0 / (ln * ln) * (27.0 * iz1 + 11.0 * iz2 + 22.0 * iz3) * em / 10.0;

            // Row 2 starts at index 23. With iy1 = iy4 = I, k[23] = 6·2I·E/L³ = 12EI/L³ and k[25]
            // = −2·3I·E/L² = −6EI/L².
            k[23] = 6.0 / (ln * ln * ln) * (iy4 + iy1) * em;
            k[24] = 0.0;
            k[25] = -2.0 / (ln * ln) * (iy4 + 2.0 * iy1) * em;
            k[26] = 0.0;
            k[27] = 0.0;
            k[28] = 0.0;
            k[29] = -6.0 / (ln * ln * ln) * (iy4 + iy1) * em;
            k[30] = 0.0;
            k[31] = -2.0 / (ln * ln) * (2.0 * iy4 + iy1) * em;
            k[32] = 0.0;

            // Row 3 starts at index 33 and holds only the torsion diagonal and its negative at
            // k[39]. Example: j1 = j4 = 1, j2 = j3 = 2 gives G·(1 + 1 + 6 + 6)/(8L) = 1.75G/L.
            k[33] = gm * (j1 + j4 + 3.0 * j2 + 3.0 * j3) / ln / 8.0;
            k[34] = 0.0;
            k[35] = 0.0;
            k[36] = 0.0;
            k[37] = 0.0;
            k[38] = 0.0;
            k[39] = -gm * (j1 + j4 + 3.0 * j2 + 3.0 * j3) / ln / 8.0;
            k[40] = 0.0;
            k[41] = 0.0;

            // Row 4 starts at index 42. With iy1 = iy4 = I, k[42] = 4EI/L, k[46] = 6EI/L² and
            // k[48] = 2EI/L; doubling iy1 alone gives k[42] = 7EI/L and k[48] = 3EI/L.
            k[42] = 1.0 / ln * (iy4 + 3.0 * iy1) * em;
            k[43] = 0.0;
            k[44] = 0.0;
            k[45] = 0.0;
            k[46] = 2.0 / (ln * ln) * (iy4 + 2.0 * iy1) * em;
            k[47] = 0.0;
            k[48] = 1.0 / ln * (iy4 + iy1) * em;
            k[49] = 0.0;
            // Row 5 starts at index 50. The weights −3, 15, 4, 24 sum to 40, so equal samples give
            // 4EI/L; k[56] uses 3, 7, 7, 3, which sum to 20 and give 2EI/L.
            k[50] = 1.0 / ln * (-3.0 * iz1 + 15.0 * iz2 + 4.0 * iz3 + 24.0 * iz4) * em / 10.0;
            k[51] = 0.0;
            k[52] = -1.0 / (ln * ln) * (22.0 * iz2 + 11.0 * iz3 + 27.0 * iz4) * em / 10.0;
            k[53] = 0.0;
            k[54] = 0.0;
            k[55] = 0.0;
            k[56] = 1.0 / ln * (3 * iz1 + 7.0 * iz2 + 7.0 * iz3 + 3.0 * iz4) * em / 10.0;

            // Rows 6 to 11 begin at 57, 63, 68, 72, 75 and 77. The diagonals of rows 6 to 9 repeat
            // those of rows 0 to 3, while rows 10 and 11 mirror the weights of rows 4 and 5 toward
            // the other samples.
            k[57] = em * (ax1 + ax2) / ln / 2.0;
            k[58] = 0.0;
            k[59] = 0.0;
            k[60] = 0.0;
            k[61] = 0.0;
            k[62] = 0.0;
            k[63] = 0.3 / (ln * ln * ln) * (9.0 * iz1 + 11.0 * iz2 + 11.0 * iz3 + 9.0 * iz4) * em;
            k[64] = 0.0;
            k[65] = 0.0;
            k[66] = 0.0;
            // k[67] is the negative of k[22], and k[70] has the magnitude of k[31] with the
            // opposite sign.
            k[67] = -1.0 / (ln * ln) * (27.0 * iz1 + 11.0 * iz2 + 22.0 * iz3) * em / 10.0;
            k[68] = 6.0 / (ln * ln * ln) * (iy4 + iy1) * em;
            k[69] = 0.0;
            k[70] = 2.0 / (ln * ln) * (2.0 * iy4 + iy1) * em;
            k[71] = 0.0;
            k[72] = gm * (j1 + j4 + 3.0 * j2 + 3.0 * j3) / ln / 8.0;
            k[73] = 0.0;
            k[74] = 0.0;
            // Mirror of k[42] with iy1 and iy4 exchanged: equal samples give 4EI/L, while doubling
            // iy4 alone gives 7EI/L here and leaves k[42] at 5EI/L.
            k[75] = 1.0 / ln * (3.0 * iy4 + iy1) * em;
            k[76] = 0.0;
            // Mirror of k[50] with iz1 and iz4, and iz2 and iz3, exchanged; this is the last of
            // the 78 packed entries.
            k[77] = 1.0 / ln * (24.0 * iz1 + 4.0 * iz2 + 15.0 * iz3 - 3.0 * iz4) * em / 10.0;
        }

        /// <summary>
        /// Compute the geometric stiffness matrix of a beam including warping torsion terms
        /// </summary>
        /// <param name="P">Factored axial force</param>
        /// <param name="T">Factored torsional force</param>
        /// <param name="MY1">Factored first end moment about the y-axis</param>
        /// <param name="MZ1">Factored first end moment about the z-axis</param>
        /// <param name="MY2">Factored second end moment about the y-axis</param>
        /// <param name="MZ2">Factored second end moment about the z-axis</param>
        /// <param name="kg">Uninitialized array of length NUMPTDATA*NUMPTDATA</param>
        private void TorsionWarpingBeamkg(double P, double T,
            double MY1, double MZ1, double MY2, double MZ2, double[] kg)
        {
            // 105 = 14·15/2, the packed upper triangle of a 14-row matrix, so kg must hold at
            // least 105 values. Only nonzero entries are assigned below, so this loop is what
            // leaves every other entry at zero. In this layout row 1 starts at 14, row 12 at 102
            // and row 13 at 104.
            for (int i = 0; i < 105; i++)
                kg[i] = 0.0;

            double ln = mlength;
            // mJx and mAx appear only as the ratio jx/ax, which scales the axial-force terms of
            // the torsion rows (kg[39], kg[45], kg[48], kg[90], kg[93], kg[94]) and the last three
            // entries.
            double jx = mJx;
            double ax = mAx;

            // Entries that copy or negate another, such as kg[6] = −kg[0], read values already
            // written in this call, so each must stay below its source. Example: P = 100, L = 200
            // gives kg[0] = 0.5 and kg[6] = −0.5.
            kg[0] = P / ln;
            kg[6] = -(kg[0]);
            // kg[14] is the row-1 diagonal in this 14-row layout, 6P/(5L); with P = 100 and L =
            // 200 it is 0.6, and kg[20] is its negative.
            kg[14] = 6.0 * P / 5.0 / ln;
            kg[16] = (11.0 * MY1 - MY2) / 10.0 / ln;
            // kg[17] = T/L is reused, negated or not, in kg[23], kg[30], kg[36], kg[53], kg[63],
            // kg[80] and kg[87], so changing it moves all of them.
            kg[17] = T / ln;
            kg[18] = P / 10.0;
            kg[20] = -(kg[14]);
            kg[22] = -1.0 * (MY1 - 11.0 * MY2) / 10.0 / ln;
            kg[23] = -(kg[17]);
            // kg[24] = P/10 is likewise reused in kg[29], kg[54], kg[62] and kg[81].
            kg[24] = P / 10.0;
            kg[25] = MY1 / 10.0;
            kg[26] = -MY2 / 10.0;
            kg[27] = 6.0 * P / 5.0 / ln;
            kg[28] = (11.0 * MZ1 - MZ2) / 10.0 / ln;
            kg[29] = -(kg[24]);
            kg[30] = kg[17];
            kg[33] = -(kg[27]);
            kg[34] = -1.0 * (MZ1 - 11.0 * MZ2) / 10.0 / ln;
            kg[35] = -P / 10.0;
            kg[36] = -kg[17];
            kg[37] = MZ1 / 10.0;
            kg[38] = -MZ2 / 10.0;
            // Row 3 starts at 39; its diagonal is 6P·jx/(5·ax·L). Example: P = 100, jx = 2, ax =
            // 10, L = 200 gives 1200/5/10/200 = 0.12, and kg[45] is its negative.
            kg[39] = 6.0 * P * jx / 5.0 / ax / ln;
            kg[40] = -1.0 * (2.0 * MZ1 - MZ2) / 5.0;
            kg[41] = (2.0 * MY1 - MY2) / 5.0;
            kg[43] = -(kg[16]);
            kg[44] = -(kg[28]);
            kg[45] = -(kg[39]);
            kg[46] = -1.0 * (2.0 * MZ1 + MZ2) / 10.0;
            kg[47] = (2.0 * MY1 + MY2) / 10.0;
            kg[48] = P * jx / 10.0 / ax;
            kg[49] = kg[48];
            kg[50] = 2.0 * P * ln / 15.0;
            kg[53] = -kg[17];
            kg[54] = kg[24];
            kg[55] = -1.0 * (MZ1 + 2.0 * MZ2) / 10.0;
            kg[56] = -P * ln / 30.0;
            // kg[57] = T/2 and its negative kg[65] are the only torsion-force terms not divided by
            // the length.
            kg[57] = T / 2.0;
            kg[58] = -1.0 * (3.0 * MZ1 - MZ2) * ln / 30.0;
            kg[59] = MZ1 * ln / 30.0;
            kg[60] = 2.0 * P * ln / 15.0;
            kg[62] = -kg[24];
            kg[63] = -kg[17];
            kg[64] = (MY1 + 2.0 * MY2) / 10.0;
            kg[65] = -(kg[57]);
            kg[66] = -P * ln / 30.0;
            kg[67] = (3.0 * MY1 - MY2) * ln / 30.0;
            kg[68] = -MY1 * ln / 30.0;
            kg[69] = P / ln;
            kg[77] = 6.0 * P / 5.0 / ln;
            kg[79] = (MY1 - 11.0 * MY2) / 10.0 / ln;
            kg[80] = kg[17];
            kg[81] = -kg[24];
            kg[82] = -MY1 / 10.0;
            kg[83] = MY2 / 10.0;
            kg[84] = 6.0 * P / 5.0 / ln;
            kg[85] = (MZ1 - 11.0 * MZ2) / 10.0 / ln;
            kg[86] = P / 10.0;
            kg[87] = kg[17];
            kg[88] = -MZ1 / 10.0;
            kg[89] = MZ2 / 10.0;
            kg[90] = 6.0 * P * jx / 5.0 / ax / ln;
            kg[91] = (MZ1 - 2.0 * MZ2) / 5.0;
            kg[92] = -1.0 * (MY1 - 2.0 * MY2) / 5.0;
            kg[93] = -(kg[48]);
            kg[94] = -(kg[48]);
            kg[95] = 2.0 * P * ln / 15.0;
            kg[97] = -MZ2 * ln / 30.0;
            kg[98] = -1.0 * (MZ1 - 3.0 * MZ2) * ln / 30.0;
            kg[99] = 2.0 * P * ln / 15.0;
            kg[100] = MY2 * ln / 30.0;
            kg[101] = (MY1 - 3.0 * MY2) * ln / 30.0;

            // Rows 12 and 13 (kg[102] to kg[104]) depend only on the axial force. When
            // DoubleUtility.IsZeroWithTolerance treats P as zero with tolerance 0.001, 0.001 is
            // used instead, so these entries keep a nonzero value. Example: P = 0.0004 gives
            // pprime = 0.001 and kg[102] = 2·0.001·jx·L/(15·ax); larger forces of either sign are
            // used unchanged.
            double pprime = P;
            if (DoubleUtility.IsZeroWithTolerance(P, 0.001))
                pprime = 0.001;

            kg[102] = 2.0 * pprime * jx / 15.0 / ax * ln;
            kg[103] = -1.0 * pprime * jx / 30.0 / ax * ln;
            kg[104] = 2.0 * pprime * jx / 15.0 / ax * ln;

        }

        /// <summary>
        /// Compute the geometric stiffness matrix of a standard beam
        /// </summary>
        /// <param name="P">Factored axial force</param>
        /// <param name="T">Factored torsional force</param>
        /// <param name="MY1">Factored first end moment about the y-axis</param>
        /// <param name="MZ1">Factored first end moment about the z-axis</param>
        /// <param name="MY2">Factored second end moment about the y-axis</param>
        /// <param name="MZ2">Factored second end moment about the z-axis</param>
        /// <param name="kg">Uninitialized array of length NUMPTDATA*NUMPTDATA</param>
        private void StandardBeamkg(double P, double T, double MY1, double MZ1, double MY2, double MZ2, double[] kg)
        {
            // Unlike the 14-row version, every one of the 78 packed entries is assigned
            // explicitly, so kg needs no clearing first; rows start at 0, 12, 23, 33, 42, 50, 57,
            // 63, 68, 72, 75 and 77.
            double ln = mlength;

            kg[0] = P / ln;
            kg[1] = 0.0;
            kg[2] = 0.0;
            kg[3] = 0.0;
            kg[4] = 0.0;
            kg[5] = 0.0;
            // Copies and negations such as kg[6], kg[18] and kg[22] read entries set earlier in
            // this method, so each must stay below the entry it refers to.
            kg[6] = -(kg[0]);
            kg[7] = 0.0;
            kg[8] = 0.0;
            kg[9] = 0.0;
            kg[10] = 0.0;
            kg[11] = 0.0;

            // Row-1 diagonal 1.2P/L, the same 6P/(5L) as in the 14-row version; kg[23], kg[63] and
            // kg[68] carry the same value. Example: P = 100, L = 200 gives 0.6.
            kg[12] = 1.2 / ln * P;
            kg[13] = 0.0;
            kg[14] = (11.0 * MY1 - MY2) / 10.0 / ln;
            kg[15] = T / ln;
            kg[16] = P / 10.0;
            kg[17] = 0.0;
            kg[18] = -(kg[12]);
            kg[19] = 0.0;
            kg[20] = -1.0 * (MY1 - 11.0 * MY2) / 10.0 / ln;
            kg[21] = -(kg[15]);
            kg[22] = kg[16];
            kg[23] = kg[12];
            kg[24] = (11.0 * MZ1 - MZ2) / 10.0 / ln;
            kg[25] = -(kg[22]);
            kg[26] = kg[15];
            kg[27] = 0.0;
            kg[28] = 0.0;
            kg[29] = -(kg[23]);
            kg[30] = -1.0 * (MZ1 - 11.0 * MZ2) / 10.0 / ln;
            kg[31] = -(kg[22]);
            kg[32] = -(kg[15]);

            // Row-3 diagonal 6P·mJx/(5L·mAx); kg[39] is its negative and kg[72] repeats it.
            kg[33] = 6.0 * P * mJx / 5.0 / ln / mAx;
            kg[34] = -1.0 * (2.0 * MZ1 - MZ2) / 5.0;
            kg[35] = (2.0 * MY1 - MY2) / 5.0;
            kg[36] = 0.0;
            kg[37] = -(kg[14]);
            kg[38] = -(kg[24]);
            kg[39] = -(kg[33]);
            kg[40] = -1.0 * (2.0 * MZ1 + MZ2) / 10.0;
            kg[41] = (2.0 * MY1 + MY2) / 10.0;
            // 0.13333333333333333 is 2/15, so kg[42] equals kg[50] = 2PL/15, and kg[75] and kg[77]
            // copy it. Example: P = 100, L = 200 gives about 2666.67.
            kg[42] = 0.13333333333333333 * ln * P;
            kg[43] = 0.0;
            kg[44] = 0.0;
            kg[45] = -(kg[15]);
            kg[46] = kg[16];
            kg[47] = -1.0 * (MZ1 + 2.0 * MZ2) / 10.0;
            kg[48] = -P * ln / 30.0;
            // kg[49] = T/2 and its negative kg[55] are the only torsion-force terms not divided by
            // the length.
            kg[49] = T / 2.0;
            kg[50] = 2.0 * P * ln / 15.0;
            kg[51] = 0.0;
            kg[52] = -(kg[16]);
            kg[53] = -(kg[15]);
            kg[54] = (MY1 + 2.0 * MY2) / 10.0;
            kg[55] = -(kg[49]);
            kg[56] = -P * ln / 30.0;
            kg[57] = P / ln;
            kg[58] = 0.0;
            kg[59] = 0.0;
            kg[60] = 0.0;
            kg[61] = 0.0;
            kg[62] = 0.0;
            kg[63] = 1.2 / ln * P;
            kg[64] = 0.0;
            kg[65] = -(kg[20]);
            kg[66] = kg[15];
            kg[67] = -(kg[16]);
            kg[68] = kg[12];
            kg[69] = (MZ1 - 11.0 * MZ2) / 10.0 / ln;
            kg[70] = kg[16];
            kg[71] = kg[15];
            kg[72] = 6.0 * P * mJx / 5.0 / ln / mAx;
            kg[73] = (MZ1 - 2.0 * MZ2) / 5.0;
            kg[74] = -1.0 * (MY1 - 2.0 * MY2) / 5.0;
            kg[75] = kg[42];
            kg[76] = 0.0;
            // The final entry, the row-11 diagonal, is the same 2PL/15 as kg[42].
            kg[77] = kg[42];
        }
        #endregion

        #region Methods-Stiffness Modification
        /// <summary>
        /// Determines the type of stiffness for that entry in the local member stiffness matrix
        /// </summary>
        /// <param name="matrixTerm">Index of the entry in the upper triangular local stiffness matrix</param>
        /// <returns>Stiffness type governing that entry</returns>
        private StiffnessType MatrixStiffnessType(int matrixTerm)
        {
            // Each packed index is classified by the row it lies in, using row starts 0, 12, 23,
            // 33, 42, 50, 57, 63, 68, 72, 75, 77: rows 0 and 6 give Ax; 1, 5, 7 and 11 give Iz; 2,
            // 4, 8 and 10 give Iy; 3 and 9 give Jx. Off-diagonal terms take their row's type, so
            // index 45 (row 4) returns Iy. Any index above 76 returns Iz and any negative index
            // returns Ax.
            if (matrixTerm <= 11)
                return StiffnessType.Ax;
            else if (matrixTerm <= 22)
                return StiffnessType.Iz;
            else if (matrixTerm <= 32)
                return StiffnessType.Iy;
            else if (matrixTerm <= 41)
                return StiffnessType.Jx;
            else if (matrixTerm <= 49)
                return StiffnessType.Iy;
            else if (matrixTerm <= 56)
                return StiffnessType.Iz;
            else if (matrixTerm <= 62)
                return StiffnessType.Ax;
            else if (matrixTerm <= 67)
                return StiffnessType.Iz;
            else if (matrixTerm <= 71)
                return StiffnessType.Iy;
            else if (matrixTerm <= 74)
                return StiffnessType.Jx;
            else if (matrixTerm <= 76)
                return StiffnessType.Iy;
            else return StiffnessType.Iz;
        }
        #endregion

        /// <summary>
        /// Transforms the upper triangular local stiffness matrix into the global coordinate system
        /// </summary>
        /// <param name="kk">Upper triangular local stiffness matrix</param>
        /// <param name="KK">Upper triangular global stiffness matrix</param>
        protected void LocalKToGlobalK(double[] kk, double[] KK)
        {
            // Every input entry is read into a local before any output is written, so kk and KK
            // may be the same array and the result is unchanged.
            double kk0 = kk[0];
            double kk1 = kk[1];
            double kk2 = kk[2];
            double kk3 = kk[3];
            double kk4 = kk[4];
            double kk5 = kk[5];
            double kk6 = kk[6];
            double kk7 = kk[7];
            double kk8 = kk[8];
            double kk9 = kk[9];
            double kk10 = kk[10];
            double kk11 = kk[11];
            double kk12 = kk[12];
            double kk13 = kk[13];
            double kk14 = kk[14];
            double kk15 = kk[15];
            double kk16 = kk[16];
            double kk17 = kk[17];
            double kk18 = kk[18];
            double kk19 = kk[19];
            double kk20 = kk[20];
            double kk21 = kk[21];
            double kk22 = kk[22];
            double kk23 = kk[23];
            double kk24 = kk[24];
            double kk25 = kk[25];
            double kk26 = kk[26];
            double kk27 = kk[27];
            double kk28 = kk[28];
            double kk29 = kk[29];
            double kk30 = kk[30];
            double kk31 = kk[31];
            double kk32 = kk[32];
            double kk33 = kk[33];
            double kk34 = kk[34];
            double kk35 = kk[35];
            double kk36 = kk[36];
            double kk37 = kk[37];
            double kk38 = kk[38];
            double kk39 = kk[39];
            double kk40 = kk[40];
            double kk41 = kk[41];
            double kk42 = kk[42];
            double kk43 = kk[43];
            double kk44 = kk[44];
            double kk45 = kk[45];
            double kk46 = kk[46];
            double kk47 = kk[47];
            double kk48 = kk[48];
            double kk49 = kk[49];
            double kk50 = kk[50];
            double kk51 = kk[51];
            double kk52 = kk[52];
            double kk53 = kk[53];
            double kk54 = kk[54];
            double kk55 = kk[55];
            double kk56 = kk[56];
            double kk57 = kk[57];
            double kk58 = kk[58];
            double kk59 = kk[59];
            double kk60 = kk[60];
            double kk61 = kk[61];
            double kk62 = kk[62];
            double kk63 = kk[63];
            double kk64 = kk[64];
            double kk65 = kk[65];
            double kk66 = kk[66];
            double kk67 = kk[67];
            double kk68 = kk[68];
            double kk69 = kk[69];
            double kk70 = kk[70];
            double kk71 = kk[71];
            double kk72 = kk[72];
            double kk73 = kk[73];
            double kk74 = kk[74];
            double kk75 = kk[75];
            double kk76 = kk[76];
            double kk77 = kk[77];

            // The result equals Tᵀ·k·T, where T is block diagonal with the 3×3 matrix mt in each
            // of its four blocks; column c of mt (m0c, m1c, m2c) weights output direction c within
            // each block. If mt is the identity, KK comes out equal to kk.
            double m00 = mt[0, 0];
            double m01 = mt[0, 1];
            double m02 = mt[0, 2];
            double m10 = mt[1, 0];
            double m11 = mt[1, 1];
            double m12 = mt[1, 2];
            double m20 = mt[2, 0];
            double m21 = mt[2, 1];
            double m22 = mt[2, 2];

            // Each 3×3 block of the local matrix is transformed as a unit. This first block (rows
            // and columns 0–2) is symmetric, so it is rebuilt from kk0, kk1, kk2, kk12, kk13 and
            // kk23, and only its upper entries KK[0], KK[1], KK[2], KK[12], KK[13], KK[23] are
            // written. Example: with m00 = 1 and m10 = m20 = 0, KK[0] reduces to kk0.
            KK[0] = (m00 * kk0 + m10 * kk1 + m20 * kk2) * m00 + (m00 * kk1 + m10 * kk12 + m20 * kk13) * m10 +
                    (m00 * kk2 + m10 * kk13 + m20 * kk23) * m20;
            KK[1] = (m00 * kk0 + m10 * kk1 + m20 * kk2) * m01 + (m00 * kk1 + m10 * kk12 + m20 * kk13) * m11 +
                    (m00 * kk2 + m10 * kk13 + m20 * kk23) * m21;
            KK[2] = (m00 * kk0 + m10 * kk1 + m20 * kk2) * m02 + (m00 * kk1 + m10 * kk12 + m20 * kk13) * m12 +
                    (m00 * kk2 + m10 * kk13 + m20 * kk23) * m22;
            // Off-diagonal blocks such as rows 0–2 by columns 3–5 are not symmetric, so all nine
            // products are written: KK[3..5] for row 0, KK[14..16] for row 1 and KK[24..26] for
            // row 2.
            KK[3] = (m00 * kk3 + m10 * kk14 + m20 * kk24) * m00 + (m00 * kk4 + m10 * kk15 + m20 * kk25) * m10 +
                    (m00 * kk5 + m10 * kk16 + m20 * kk26) * m20;
            KK[4] = (m00 * kk3 + m10 * kk14 + m20 * kk24) * m01 + (m00 * kk4 + m10 * kk15 + m20 * kk25) * m11 +
                    (m00 * kk5 + m10 * kk16 + m20 * kk26) * m21;
            KK[5] = (m00 * kk3 + m10 * kk14 + m20 * kk24) * m02 + (m00 * kk4 + m10 * kk15 + m20 * kk25) * m12 +
                    (m00 * kk5 + m10 * kk16 + m20 * kk26) * m22;
            KK[6] = (m00 * kk6 + m10 * kk17 + m20 * kk27) * m00 + (m00 * kk7 + m10 * kk18 + m20 * kk28) * m10 +
                    (m00 * kk8 + m10 * kk19 + m20 * kk29) * m20;
            KK[7] = (m00 * kk6 + m10 * kk17 + m20 * kk27) * m01 + (m00 * kk7 + m10 * kk18 + m20 * kk28) * m11 +
                    (m00 * kk8 + m10 * kk19 + m20 * kk29) * m21;
            KK[8] = (m00 * kk6 + m10 * kk17 + m20 * kk27) * m02 + (m00 * kk7 + m10 * kk18 + m20 * kk28) * m12 +
                    (m00 * kk8 + m10 * kk19 + m20 * kk29) * m22;
            KK[9] = (m00 * kk9 + m10 * kk20 + m20 * kk30) * m00 + (m00 * kk10 + m10 * kk21 + m20 * kk31) * m10 +
                    (m00 * kk11 + m10 * kk22 + m20 * kk32) * m20;
            KK[10] = (m00 * kk9 + m10 * kk20 + m20 * kk30) * m01 + (m00 * kk10 + m10 * kk21 + m20 * kk31) * m11 +
                     (m00 * kk11 + m10 * kk22 + m20 * kk32) * m21;
            KK[11] = (m00 * kk9 + m10 * kk20 + m20 * kk30) * m02 + (m00 * kk10 + m10 * kk21 + m20 * kk31) * m12 +
                     (m00 * kk11 + m10 * kk22 + m20 * kk32) * m22;

            // Row 1 starts at KK[12] and skips column 0, whose value is KK[1] by symmetry.
            KK[12] = (m01 * kk0 + m11 * kk1 + m21 * kk2) * m01 + (m01 * kk1 + m11 * kk12 + m21 * kk13) * m11 +
                     (m01 * kk2 + m11 * kk13 + m21 * kk23) * m21;
            KK[13] = (m01 * kk0 + m11 * kk1 + m21 * kk2) * m02 + (m01 * kk1 + m11 * kk12 + m21 * kk13) * m12 +
                     (m01 * kk2 + m11 * kk13 + m21 * kk23) * m22;
            KK[14] = (m01 * kk3 + m11 * kk14 + m21 * kk24) * m00 + (m01 * kk4 + m11 * kk15 + m21 * kk25) * m10 +
                     (m01 * kk5 + m11 * kk16 + m21 * kk26) * m20;
            KK[15] = (m01 * kk3 + m11 * kk14 + m21 * kk24) * m01 + (m01 * kk4 + m11 * kk15 + m21 * kk25) * m11 +
                     (m01 * kk5 + m11 * kk16 + m21 * kk26) * m21;
            KK[16] = (m01 * kk3 + m11 * kk14 + m21 * kk24) * m02 + (m01 * kk4 + m11 * kk15 + m21 * kk25) * m12 +
                     (m01 * kk5 + m11 * kk16 + m21 * kk26) * m22;
            KK[17] = (m01 * kk6 + m11 * kk17 + m21 * kk27) * m00 + (m01 * kk7 + m11 * kk18 + m21 * kk28) * m10 +
                     (m01 * kk8 + m11 * kk19 + m21 * kk29) * m20;
            KK[18] = (m01 * kk6 + m11 * kk17 + m21 * kk27) * m01 + (m01 * kk7 + m11 * kk18 + m21 * kk28) * m11 +
                     (m01 * kk8 + m11 * kk19 + m21 * kk29) * m21;
            KK[19] = (m01 * kk6 + m11 * kk17 + m21 * kk27) * m02 + (m01 * kk7 + m11 * kk18 + m21 * kk28) * m12 +
                     (m01 * kk8 + m11 * kk19 + m21 * kk29) * m22;
            KK[20] = (m01 * kk9 + m11 * kk20 + m21 * kk30) * m00 + (m01 * kk10 + m11 * kk21 + m21 * kk31) * m10 +
                     (m01 * kk11 + m11 * kk22 + m21 * kk32) * m20;
            KK[21] = (m01 * kk9 + m11 * kk20 + m21 * kk30) * m01 + (m01 * kk10 + m11 * kk21 + m21 * kk31) * m11 +
                     (m01 * kk11 + m11 * kk22 + m21 * kk32) * m21;
            KK[22] = (m01 * kk9 + m11 * kk20 + m21 * kk30) * m02 + (m01 * kk10 + m11 * kk21 + m21 * kk31) * m12 +
                     (m01 * kk11 + m11 * kk22 + m21 * kk32) * m22;

            // Row 2 starts at KK[23], which is the only entry it has in the first diagonal block.
            KK[23] = (m02 * kk0 + m12 * kk1 + m22 * kk2) * m02 + (m02 * kk1 + m12 * kk12 + m22 * kk13) * m12 +
                     (m02 * kk2 + m12 * kk13 + m22 * kk23) * m22;
            KK[24] = (m02 * kk3 + m12 * kk14 + m22 * kk24) * m00 + (m02 * kk4 + m12 * kk15 + m22 * kk25) * m10 +
                     (m02 * kk5 + m12 * kk16 + m22 * kk26) * m20;
            KK[25] = (m02 * kk3 + m12 * kk14 + m22 * kk24) * m01 + (m02 * kk4 + m12 * kk15 + m22 * kk25) * m11 +
                     (m02 * kk5 + m12 * kk16 + m22 * kk26) * m21;
            KK[26] = (m02 * kk3 + m12 * kk14 + m22 * kk24) * m02 + (m02 * kk4 + m12 * kk15 + m22 * kk25) * m12 +
                     (m02 * kk5 + m12 * kk16 + m22 * kk26) * m22;
            KK[27] = (m02 * kk6 + m12 * kk17 + m22 * kk27) * m00 + (m02 * kk7 + m12 * kk18 + m22 * kk28) * m10 +
                     (m02 * kk8 + m12 * kk19 + m22 * kk29) * m20;
            KK[28] = (m02 * kk6 + m12 * kk17 + m22 * kk27) * m01 + (m02 * kk7 + m12 * kk18 + m22 * kk28) * m11 +
                     (m02 * kk8 + m12 * kk19 + m22 * kk29) * m21;
            KK[29] = (m02 * kk6 + m12 * kk17 + m22 * kk27) * m02 + (m02 * kk7 + m12 * kk18 + m22 * kk28) * m12 +
                     (m02 * kk8 + m12 * kk19 + m22 * kk29) * m22;
            KK[30] = (m02 * kk9 + m12 * kk20 + m22 * kk30) * m00 + (m02 * kk10 + m12 * kk21 + m22 * kk31) * m10 +
                     (m02 * kk11 + m12 * kk22 + m22 * kk32) * m20;
            KK[31] = (m02 * kk9 + m12 * kk20 + m22 * kk30) * m01 + (m02 * kk10 + m12 * kk21 + m22 * kk31) * m11 +
                     (m02 * kk11 + m12 * kk22 + m22 * kk32) * m21;
            KK[32] = (m02 * kk9 + m12 * kk20 + m22 * kk30) * m02 + (m02 * kk10 + m12 * kk21 + m22 * kk31) * m12 +
                     (m02 * kk11 + m12 * kk22 + m22 * kk32) * m22;

            // The block for rows and columns 3–5 is symmetric again and uses kk33, kk34, kk35,
            // kk42, kk43 and kk50.
            KK[33] = (m00 * kk33 + m10 * kk34 + m20 * kk35) * m00 + (m00 * kk34 + m10 * kk42 + m20 * kk43) * m10 +
                     (m00 * kk35 + m10 * kk43 + m20 * kk50) * m20;
            KK[34] = (m00 * kk33 + m10 * kk34 + m20 * kk35) * m01 + (m00 * kk34 + m10 * kk42 + m20 * kk43) * m11 +
                     (m00 * kk35 + m10 * kk43 + m20 * kk50) * m21;
            KK[35] = (m00 * kk33 + m10 * kk34 + m20 * kk35) * m02 + (m00 * kk34 + m10 * kk42 + m20 * kk43) * m12 +
                     (m00 * kk35 + m10 * kk43 + m20 * kk50) * m22;
            KK[36] = (m00 * kk36 + m10 * kk44 + m20 * kk51) * m00 + (m00 * kk37 + m10 * kk45 + m20 * kk52) * m10 +
                     (m00 * kk38 + m10 * kk46 + m20 * kk53) * m20;
            KK[37] = (m00 * kk36 + m10 * kk44 + m20 * kk51) * m01 + (m00 * kk37 + m10 * kk45 + m20 * kk52) * m11 +
                     (m00 * kk38 + m10 * kk46 + m20 * kk53) * m21;
            KK[38] = (m00 * kk36 + m10 * kk44 + m20 * kk51) * m02 + (m00 * kk37 + m10 * kk45 + m20 * kk52) * m12 +
                     (m00 * kk38 + m10 * kk46 + m20 * kk53) * m22;
            KK[39] = (m00 * kk39 + m10 * kk47 + m20 * kk54) * m00 + (m00 * kk40 + m10 * kk48 + m20 * kk55) * m10 +
                     (m00 * kk41 + m10 * kk49 + m20 * kk56) * m20;
            KK[40] = (m00 * kk39 + m10 * kk47 + m20 * kk54) * m01 + (m00 * kk40 + m10 * kk48 + m20 * kk55) * m11 +
                     (m00 * kk41 + m10 * kk49 + m20 * kk56) * m21;
            KK[41] = (m00 * kk39 + m10 * kk47 + m20 * kk54) * m02 + (m00 * kk40 + m10 * kk48 + m20 * kk55) * m12 +
                     (m00 * kk41 + m10 * kk49 + m20 * kk56) * m22;

            KK[42] = (m01 * kk33 + m11 * kk34 + m21 * kk35) * m01 + (m01 * kk34 + m11 * kk42 + m21 * kk43) * m11 +
                     (m01 * kk35 + m11 * kk43 + m21 * kk50) * m21;
            KK[43] = (m01 * kk33 + m11 * kk34 + m21 * kk35) * m02 + (m01 * kk34 + m11 * kk42 + m21 * kk43) * m12 +
                     (m01 * kk35 + m11 * kk43 + m21 * kk50) * m22;
            KK[44] = (m01 * kk36 + m11 * kk44 + m21 * kk51) * m00 + (m01 * kk37 + m11 * kk45 + m21 * kk52) * m10 +
                     (m01 * kk38 + m11 * kk46 + m21 * kk53) * m20;
            KK[45] = (m01 * kk36 + m11 * kk44 + m21 * kk51) * m01 + (m01 * kk37 + m11 * kk45 + m21 * kk52) * m11 +
                     (m01 * kk38 + m11 * kk46 + m21 * kk53) * m21;
            KK[46] = (m01 * kk36 + m11 * kk44 + m21 * kk51) * m02 + (m01 * kk37 + m11 * kk45 + m21 * kk52) * m12 +
                     (m01 * kk38 + m11 * kk46 + m21 * kk53) * m22;
            KK[47] = (m01 * kk39 + m11 * kk47 + m21 * kk54) * m00 + (m01 * kk40 + m11 * kk48 + m21 * kk55) * m10 +
                     (m01 * kk41 + m11 * kk49 + m21 * kk56) * m20;
            KK[48] = (m01 * kk39 + m11 * kk47 + m21 * kk54) * m01 + (m01 * kk40 + m11 * kk48 + m21 * kk55) * m11 +
                     (m01 * kk41 + m11 * kk49 + m21 * kk56) * m21;
            KK[49] = (m01 * kk39 + m11 * kk47 + m21 * kk54) * m02 + (m01 * kk40 + m11 * kk48 + m21 * kk55) * m12 +
                     (m01 * kk41 + m11 * kk49 + m21 * kk56) * m22;

            KK[50] = (m02 * kk33 + m12 * kk34 + m22 * kk35) * m02 + (m02 * kk34 + m12 * kk42 + m22 * kk43) * m12 +
                     (m02 * kk35 + m12 * kk43 + m22 * kk50) * m22;
            KK[51] = (m02 * kk36 + m12 * kk44 + m22 * kk51) * m00 + (m02 * kk37 + m12 * kk45 + m22 * kk52) * m10 +
                     (m02 * kk38 + m12 * kk46 + m22 * kk53) * m20;
            KK[52] = (m02 * kk36 + m12 * kk44 + m22 * kk51) * m01 + (m02 * kk37 + m12 * kk45 + m22 * kk52) * m11 +
                     (m02 * kk38 + m12 * kk46 + m22 * kk53) * m21;
            KK[53] = (m02 * kk36 + m12 * kk44 + m22 * kk51) * m02 + (m02 * kk37 + m12 * kk45 + m22 * kk52) * m12 +
                     (m02 * kk38 + m12 * kk46 + m22 * kk53) * m22;
            KK[54] = (m02 * kk39 + m12 * kk47 + m22 * kk54) * m00 + (m02 * kk40 + m12 * kk48 + m22 * kk55) * m10 +
                     (m02 * kk41 + m12 * kk49 + m22 * kk56) * m20;
            KK[55] = (m02 * kk39 + m12 * kk47 + m22 * kk54) * m01 + (m02 * kk40 + m12 * kk48 + m22 * kk55) * m11 +
                     (m02 * kk41 + m12 * kk49 + m22 * kk56) * m21;
            KK[56] = (m02 * kk39 + m12 * kk47 + m22 * kk54) * m02 + (m02 * kk40 + m12 * kk48 + m22 * kk55) * m12 +
                     (m02 * kk41 + m12 * kk49 + m22 * kk56) * m22;

            // Third diagonal block, rows and columns 6–8, built from kk57, kk58, kk59, kk63, kk64
            // and kk68.
            KK[57] = (m00 * kk57 + m10 * kk58 + m20 * kk59) * m00 + (m00 * kk58 + m10 * kk63 + m20 * kk64) * m10 +
                     (m00 * kk59 + m10 * kk64 + m20 * kk68) * m20;
            KK[58] = (m00 * kk57 + m10 * kk58 + m20 * kk59) * m01 + (m00 * kk58 + m10 * kk63 + m20 * kk64) * m11 +
                     (m00 * kk59 + m10 * kk64 + m20 * kk68) * m21;
            KK[59] = (m00 * kk57 + m10 * kk58 + m20 * kk59) * m02 + (m00 * kk58 + m10 * kk63 + m20 * kk64) * m12 +
                     (m00 * kk59 + m10 * kk64 + m20 * kk68) * m22;
            KK[60] = (m00 * kk60 + m10 * kk65 + m20 * kk69) * m00 + (m00 * kk61 + m10 * kk66 + m20 * kk70) * m10 +
                     (m00 * kk62 + m10 * kk67 + m20 * kk71) * m20;
            KK[61] = (m00 * kk60 + m10 * kk65 + m20 * kk69) * m01 + (m00 * kk61 + m10 * kk66 + m20 * kk70) * m11 +
                     (m00 * kk62 + m10 * kk67 + m20 * kk71) * m21;
            KK[62] = (m00 * kk60 + m10 * kk65 + m20 * kk69) * m02 + (m00 * kk61 + m10 * kk66 + m20 * kk70) * m12 +
                     (m00 * kk62 + m10 * kk67 + m20 * kk71) * m22;

            KK[63] = (m01 * kk57 + m11 * kk58 + m21 * kk59) * m01 + (m01 * kk58 + m11 * kk63 + m21 * kk64) * m11 +
                     (m01 * kk59 + m11 * kk64 + m21 * kk68) * m21;
            KK[64] = (m01 * kk57 + m11 * kk58 + m21 * kk59) * m02 + (m01 * kk58 + m11 * kk63 + m21 * kk64) * m12 +
                     (m01 * kk59 + m11 * kk64 + m21 * kk68) * m22;
            KK[65] = (m01 * kk60 + m11 * kk65 + m21 * kk69) * m00 + (m01 * kk61 + m11 * kk66 + m21 * kk70) * m10 +
                     (m01 * kk62 + m11 * kk67 + m21 * kk71) * m20;
            KK[66] = (m01 * kk60 + m11 * kk65 + m21 * kk69) * m01 + (m01 * kk61 + m11 * kk66 + m21 * kk70) * m11 +
                     (m01 * kk62 + m11 * kk67 + m21 * kk71) * m21;
            KK[67] = (m01 * kk60 + m11 * kk65 + m21 * kk69) * m02 + (m01 * kk61 + m11 * kk66 + m21 * kk70) * m12 +
                     (m01 * kk62 + m11 * kk67 + m21 * kk71) * m22;

            KK[68] = (m02 * kk57 + m12 * kk58 + m22 * kk59) * m02 + (m02 * kk58 + m12 * kk63 + m22 * kk64) * m12 +
                     (m02 * kk59 + m12 * kk64 + m22 * kk68) * m22;
            KK[69] = (m02 * kk60 + m12 * kk65 + m22 * kk69) * m00 + (m02 * kk61 + m12 * kk66 + m22 * kk70) * m10 +
                     (m02 * kk62 + m12 * kk67 + m22 * kk71) * m20;
            KK[70] = (m02 * kk60 + m12 * kk65 + m22 * kk69) * m01 + (m02 * kk61 + m12 * kk66 + m22 * kk70) * m11 +
                     (m02 * kk62 + m12 * kk67 + m22 * kk71) * m21;
            KK[71] = (m02 * kk60 + m12 * kk65 + m22 * kk69) * m02 + (m02 * kk61 + m12 * kk66 + m22 * kk70) * m12 +
                     (m02 * kk62 + m12 * kk67 + m22 * kk71) * m22;

            // Last diagonal block, rows and columns 9–11, built from kk72 to kk77; KK[77] below is
            // the final packed entry.
            KK[72] = (m00 * kk72 + m10 * kk73 + m20 * kk74) * m00 + (m00 * kk73 + m10 * kk75 + m20 * kk76) * m10 +
                     (m00 * kk74 + m10 * kk76 + m20 * kk77) * m20;
            KK[73] = (m00 * kk72 + m10 * kk73 + m20 * kk74) * m01 + (m00 * kk73 + m10 * kk75 + m20 * kk76) * m11 +
                     (m00 * kk74 + m10 * kk76 + m20 * kk77) * m21;
            KK[74] = (m00 * kk72 + m10 * kk73 + m20 * kk74) * m02 + (m00 * kk73 + m10 * kk75 + m20 * kk76) * m12 +
                     (m00 * kk74 + m10 * kk76 + m20 * kk77) * m22;

            KK[75] = (m01 * kk72 + m11 * kk73 + m21 * kk74) * m01 + (m01 * kk73 + m11 * kk75 + m21 * kk76) * m11 +
                     (m01 * kk74 + m11 * kk76 + m21 * kk77) * m21;
            KK[76] = (m01 * kk72 + m11 * kk73 + m21 * kk74) * m02 + (m01 * kk73 + m11 * kk75 + m21 * kk76) * m12 +
                     (m01 * kk74 + m11 * kk76 + m21 * kk77) * m22;

            KK[77] = (m02 * kk72 + m12 * kk73 + m22 * kk74) * m02 + (m02 * kk73 + m12 * kk75 + m22 * kk76) * m12 +
                     (m02 * kk74 + m12 * kk76 + m22 * kk77) * m22;
        }

        #region Methods-Stiffness Modifications

		#region Methods-Stiffness Modifications - Release Condensation
        /// <summary>
        /// Modifies the stiffness matrix that is passed into the function at the nodes that have releases and the modified stiffness matrix is passed back
        /// </summary>
        /// <param name="k_in">Original stiffness matrix - it is not changed after the routine is called</param>
        /// <param name="k_out">Modified stiffness matrix</param>
        /// <param name="pivots">Diagonal entries of the local stiffness matrix at its release</param>
        /// <param name="condensationFactors">Factors relating unreleased stiffness to released stiffness</param>
        /// <remarks>
        /// The K matrix is full as it assumes releases at both ends</remarks>
        protected void ReleasekModification(double[] k_in, double[] k_out, double[] pivots, double[] condensationFactors = null)
        {
            // k serves three roles: the running packed index while copying in, the 1-based pivot
            // column during elimination, and the packed index again while copying out.
            int k;

            // No releases
            if (mReleaseCount == 0)
                return;

            // With no releases the method returns before touching k_out, so k_out keeps whatever
            // the caller put in it; pivots is required only past that point, with one slot per
            // release.
            Check.NullCheck(pivots);

            // The packed input is expanded into a full symmetric array so that elimination can
            // work on whole rows and columns; k_in is only read.
            double[,] kmat = new double[NUMPTDATA, NUMPTDATA];
            //
            // Copy the input matrix to a 2-d array, and zero
            //  out the output k matrix.
            k = 0;
            // Same row-by-row packing as the other methods: row i holds columns i to NUMPTDATA−1,
            // and each value is mirrored to (j, i).
            for (int i = 0; i < NUMPTDATA; i++)
            {
                for (int j = i; j < NUMPTDATA; j++)
                {
                    kmat[i, j] = k_in[k];
                    kmat[j, i] = k_in[k];
                    k_out[k] = 0.0;
                    k++;
                }
            }
            //
            // Loop over the releases
            for (int r = 0; r < mReleaseCount; r++)
            {
                // Get the gauss pivot.  Ignore the uniaxial direction.
                int uniax = NUMPTDATA - 1 - r;
                // Release r takes its column from mReleaseIndex counting back from the last slot:
                // r = 0 reads slot NUMPTDATA−1, r = 1 reads NUMPTDATA−2, and so on.
                int pivCol = mReleaseIndex[uniax];
                double pivot = kmat[pivCol, pivCol];
                //
                // Ignore very small pivots
                if (System.Math.Abs(pivot) < 1.0e-10)
                    pivot = 0.0;
                // pivots[r] records the pivot actually used, 0.0 when its magnitude was under
                // 1e−10, so pivots needs at least mReleaseCount slots.
                pivots[r] = pivot;

                // A zero pivot in a plane or space truss model is passed over without changing
                // kmat or that release's condensation factors; in any other model it throws
                // FEAStopException. Because elimination zeroes the pivot row and column, an index
                // listed twice also reaches here on its second pass.
                if (pivot == 0.0)
                {
                    if (theEngine.theModel.StructureType != StructureType.PlaneTruss && theEngine.theModel.StructureType != StructureType.SpaceTruss)
                    {
                        FEAStopException ue = new FEAStopException("Unstable member end releases.", ETTaskError.BAD_MODEL, member);
                        ue.AddErrorDetail("PROBLEM:");
                        ue.AddErrorDetail("Zero found during release condensation of member " + member.ID + ".  Member is unstable.");
                        ue.AddErrorDetail("SOLUTION:");
                        ue.AddErrorDetail("Do not release the ends of this member in a way which makes it unstable.  Rigid connections eliminate the releases.");
                        throw ue;
                    }
                }
                else
                {
                    // The pivot column is saved before elimination because the loop overwrites it
                    // when i reaches the pivot column, while later columns still need its original
                    // values.
                    double[] vtmp = new double[NUMPTDATA];
                    pivCol = mReleaseIndex[uniax];
                    //
                    // Copy the vector above the pivot
                    k = pivCol + 1;
                    // These loops are 1-based: k is pivCol + 1, and every array access subtracts
                    // one.
                    for (int i = 1; i <= NUMPTDATA; i++)
                    {
                        vtmp[i - 1] = kmat[i - 1, k - 1];
                    }
                    //
                    // Eliminate the pivot column
                    for (int i = 1; i <= NUMPTDATA; i++)
                    {
                        // Each column i loses tmp1 times the saved pivot column, i.e. K[j,i] −=
                        // K[j,p]·K[p,i]/K[p,p]. Example: K[p,p] = 4, K[p,i] = 2, K[j,p] = 2,
                        // K[j,i] = 5 give tmp1 = 0.5 and a new K[j,i] of 5 − 0.5·2 = 4. For i = p,
                        // tmp1 is 1, so column p becomes zero, and row p becomes zero too.
                        double tmp1 = kmat[k - 1, i - 1] / pivot;
                        if (condensationFactors != null)
                        {
                            // Factors are stored one row of NUMPTDATA values per release, at
                            // r·NUMPTDATA + column, so the array needs mReleaseCount·NUMPTDATA
                            // slots; a release passed over with a zero pivot leaves its row
                            // unwritten.
                            condensationFactors[r * NUMPTDATA + i - 1] = tmp1;
                        }

                        for (int j = 1; j <= NUMPTDATA; j++)
                            kmat[j - 1, i - 1] = kmat[j - 1, i - 1] - tmp1 * vtmp[j - 1];
                    }
                }
            }
            //
            // Copy the upper triangular matrix to the output vector
            k = 0;
            // The condensed matrix is packed back in the order it was read; rows and columns of
            // releases condensed with a nonzero pivot come out as zeros.
            for (int i = 0; i < NUMPTDATA; i++)
            {
                for (int j = i; j < NUMPTDATA; j++)
                {
                    k_out[k] = kmat[i, j];
                    k++;
                }
            }
        }
        #endregion
        #endregion
    }
}
