/*
 * Builds the member-level stiffness and load data that the matrix solution uses. It corrects a
 * packed symmetric 78-entry member stiffness for semi-rigid ends, and in global axes for a rigid
 * end offset. It also produces fixed end forces for member loads. CalculateFEF picks a standard or
 * tapered formula by load type; each formula writes into the shared mf vector, and CalculateFEF
 * then optionally corrects mf in place for semi-rigid ends. The offset methods add the
 * offset-times-force moment to the rotational rows, and the mt-based pair moves 12-entry end force
 * vectors between local and global axes, three components at a time.
 */
using System;
using IXRARIX.Core.Engineering;
using IXRARIX.FEA.Load;
using IXRARIX.FEA.Model;

namespace IXRARIX.FEA.Engine
{
    /// <summary>
    /// Member class used for Matrix solution, it is not used by the data model
    /// </summary>
    public partial class AnalysisMember : EngineObject
    {
        /// <summary>
        /// Modifies K to account for semi-rigid member ends
        /// </summary>
        /// <param name="K_in">Member K</param>
        /// <param name="K_out">Member K modified for semi-rigid ends</param>
        /// <param name="f">Passed on to the semi-rigid end matrix setup</param>
        protected void ModifyKForSemiRigidEnds(double[] K_in, ref double[] K_out, double[] f = null)
        {
            // the local K should be modified to reflect the fixity types at each end of the member
            // the underlying theory is to mutiply the unmodified K by an end condition modifying matrix _SRC 
            //
            // if there are no end changes the K matrix is copied unchanged
            //

            // setup the semi rigid correction matrix

            SetupSemiRigidEndMatrix(K_in, f);

            // A null correction matrix after setup selects the plain copy in the else branch.
            if (mSemiRigidCorrection != null)
            {

                // uncondense the K matrix for multiplications
                double[,] ku = new double[NUMPTDATA, NUMPTDATA];

                // The product needs full row and column access, so the packed triangle is first
                // expanded into a square array.
                UncondenseK(K_in, ref ku);

                // calc the semi rigid K matrix = K * SRC
                double[,] kt = new double[NUMPTDATA, NUMPTDATA];
                // kt is the product of the expanded K and the transposed correction matrix. Only
                // entries with j >= i are computed, on the basis that the result is symmetric; the
                // rest of kt stays at zero.
                for (int i = 0; i <= NUMPTDATA - 1; i++)
                {
                    // since K_Rigid is symetric i only have to do the lower half
                    for (int j = i; j <= NUMPTDATA - 1; j++)
                    {
                        double t = 0.0;
                        for (int k = 0; k <= NUMPTDATA - 1; k++)
                        {
                            // mSemiRigidCorrection is flat and row-major, so element (i,k) sits at
                            // k + i*NUMPTDATA; t is row j of ku dotted with row i of the
                            // correction.
                            t = t + mSemiRigidCorrection[k + i * NUMPTDATA] * ku[j, k];
                        }

                        // The result goes into the lower half (row j >= column i) of kt before
                        // CondenseK packs it again.
                        kt[j, i] = t;
                    }
                }

                // condense to 6x6
                CondenseK(kt, ref K_out);
            }
            else
            {
                // just copy the K matrix
                for (int i = 0; i <= 77; i++)
                {
                    // All 78 packed entries are copied into the array K_out already refers to, so
                    // K_out must be allocated beforehand. Passing the same array as K_in is
                    // harmless here.
                    K_out[i] = K_in[i];
                }
            }
        }

        /// <summary>
        /// Applies a rigid offset to a packed global stiffness. When the member has no offset it
        /// returns without writing K_out, so callers that then read K_out need it already filled,
        /// or need to pass the same array as K_in.
        /// </summary>
        protected void OffsetGlobalKMod(double[] K_in, double[] K_out)
        {
            if (!member.HasOffset)
                return;

            // The packed layout is row by row from the diagonal: indices 0-11 hold row 1, 12-22
            // hold row 2 from column 2, and so on down to 77 for row 12. Every input is read into
            // locals before any output is written, so K_in and K_out may be the same array.
            var k11 = K_in[0];
            var k12 = K_in[1];
            var k13 = K_in[2];
            var k14 = K_in[3];
            var k15 = K_in[4];
            var k16 = K_in[5];
            var k17 = K_in[6];
            var k18 = K_in[7];
            var k19 = K_in[8];
            var k110 = K_in[9];
            var k111 = K_in[10];
            var k112 = K_in[11];

            var k22 = K_in[12];
            var k23 = K_in[13];
            var k24 = K_in[14];
            var k25 = K_in[15];
            var k26 = K_in[16];
            var k27 = K_in[17];
            var k28 = K_in[18];
            var k29 = K_in[19];
            var k210 = K_in[20];
            var k211 = K_in[21];
            var k212 = K_in[22];

            var k33 = K_in[23];
            var k34 = K_in[24];
            var k35 = K_in[25];
            var k36 = K_in[26];
            var k37 = K_in[27];
            var k38 = K_in[28];
            var k39 = K_in[29];
            var k310 = K_in[30];
            var k311 = K_in[31];
            var k312 = K_in[32];

            var k44 = K_in[33];
            var k45 = K_in[34];
            var k46 = K_in[35];
            var k47 = K_in[36];
            var k48 = K_in[37];
            var k49 = K_in[38];
            var k410 = K_in[39];
            var k411 = K_in[40];
            var k412 = K_in[41];

            var k55 = K_in[42];
            var k56 = K_in[43];
            var k57 = K_in[44];
            var k58 = K_in[45];
            var k59 = K_in[46];
            var k510 = K_in[47];
            var k511 = K_in[48];
            var k512 = K_in[49];

            var k66 = K_in[50];
            var k67 = K_in[51];
            var k68 = K_in[52];
            var k69 = K_in[53];
            var k610 = K_in[54];
            var k611 = K_in[55];
            var k612 = K_in[56];

            var k77 = K_in[57];
            var k78 = K_in[58];
            var k79 = K_in[59];
            var k710 = K_in[60];
            var k711 = K_in[61];
            var k712 = K_in[62];

            var k88 = K_in[63];
            var k89 = K_in[64];
            var k810 = K_in[65];
            var k811 = K_in[66];
            var k812 = K_in[67];

            var k99 = K_in[68];
            var k910 = K_in[69];
            var k911 = K_in[70];
            var k912 = K_in[71];

            var k1010 = K_in[72];
            var k1011 = K_in[73];
            var k1012 = K_in[74];

            var k1111 = K_in[75];
            var k1112 = K_in[76];

            var k1212 = K_in[77];

            // One offset vector (x, y, z) is applied at both ends, to rows 4-6 and 10-12 alike.
            var x = member.GlobalOffsetX;
            var y = member.GlobalOffsetY;
            var z = member.GlobalOffsetZ;

            K_out[0] = k11;
            K_out[1] = k12;
            K_out[2] = k13;
            // Each moment row or column gains the offset crossed with the force terms: Mx gains
            // y*Fz - z*Fy, My gains z*Fx - x*Fz, and Mz gains x*Fy - y*Fx. For example, with only
            // z = 1 this entry becomes k14 - k12.
            K_out[3] = -z * k12 + y * k13 + k14;
            K_out[4] = z * k11 - x * k13 + k15;
            K_out[5] = -y * k11 + x * k12 + k16;
            K_out[6] = k17;
            K_out[7] = k18;
            K_out[8] = k19;
            K_out[9] = -z * k18 + y * k19 + k110;
            K_out[10] = z * k17 - x * k19 + k111;
            K_out[11] = -y * k17 + x * k18 + k112;

            K_out[12] = k22;
            K_out[13] = k23;
            K_out[14] = -z * k22 + y * k23 + k24;
            K_out[15] = z * k12 - x * k23 + k25;
            K_out[16] = -y * k12 + x * k22 + k26;
            K_out[17] = k27;
            K_out[18] = k28;
            K_out[19] = k29;
            K_out[20] = -z * k28 + y * k29 + k210;
            K_out[21] = z * k27 - x * k29 + k211;
            K_out[22] = -y * k27 + x * k28 + k212;

            K_out[23] = k33;
            K_out[24] = -z * k23 + y * k33 + k34;
            K_out[25] = z * k13 - x * k33 + k35;
            K_out[26] = -y * k13 + x * k23 + k36;
            K_out[27] = k37;
            K_out[28] = k38;
            K_out[29] = k39;
            K_out[30] = -z * k38 + y * k39 + k310;
            K_out[31] = z * k37 - x * k39 + k311;
            K_out[32] = -y * k37 + x * k38 + k312;

            // Moment-moment entries are transformed on both sides, so they pick up terms that are
            // quadratic in the offset. This mirrors the
            // transposed-transform-times-K-times-transform product written out by hand.
            K_out[33] = -(-z * k22 + y * k23 + k24) * z + (-z * k23 + y * k33 + k34) * y - z * k24 + y * k34 + k44;
            K_out[34] = (-z * k12 + y * k13 + k14) * z - (-z * k23 + y * k33 + k34) * x - z * k25 + y * k35 + k45;
            K_out[35] = -(-z * k12 + y * k13 + k14) * y + (-z * k22 + y * k23 + k24) * x - z * k26 + y * k36 + k46;
            K_out[36] = -z * k27 + y * k37 + k47;
            K_out[37] = -z * k28 + y * k38 + k48;
            K_out[38] = -z * k29 + y * k39 + k49;
            K_out[39] = -(-z * k28 + y * k38 + k48) * z + (-z * k29 + y * k39 + k49) * y - z * k210 + y * k310 + k410;
            K_out[40] = (-z * k27 + y * k37 + k47) * z - (-z * k29 + y * k39 + k49) * x - z * k211 + y * k311 + k411;
            K_out[41] = -(-z * k27 + y * k37 + k47) * y + (-z * k28 + y * k38 + k48) * x - z * k212 + y * k312 + k412;

            K_out[42] = (z * k11 - x * k13 + k15) * z - (z * k13 - x * k33 + k35) * x + z * k15 - x * k35 + k55;
            K_out[43] = -(z * k11 - x * k13 + k15) * y + (z * k12 - x * k23 + k25) * x + z * k16 - x * k36 + k56;
            K_out[44] = z * k17 - x * k37 + k57;
            K_out[45] = z * k18 - x * k38 + k58;
            K_out[46] = z * k19 - x * k39 + k59;
            K_out[47] = -(z * k18 - x * k38 + k58) * z + (z * k19 - x * k39 + k59) * y + z * k110 - x * k310 + k510;
            K_out[48] = (z * k17 - x * k37 + k57) * z - (z * k19 - x * k39 + k59) * x + z * k111 - x * k311 + k511;
            K_out[49] = -(z * k17 - x * k37 + k57) * y + (z * k18 - x * k38 + k58) * x + z * k112 - x * k312 + k512;

            K_out[50] = -(-y * k11 + x * k12 + k16) * y + (-y * k12 + x * k22 + k26) * x - y * k16 + x * k26 + k66;
            K_out[51] = -y * k17 + x * k27 + k67;
            K_out[52] = -y * k18 + x * k28 + k68;
            K_out[53] = -y * k19 + x * k29 + k69;
            K_out[54] = -(-y * k18 + x * k28 + k68) * z + (-y * k19 + x * k29 + k69) * y - y * k110 + x * k210 + k610;
            K_out[55] = (-y * k17 + x * k27 + k67) * z - (-y * k19 + x * k29 + k69) * x - y * k111 + x * k211 + k611;
            K_out[56] = -(-y * k17 + x * k27 + k67) * y + (-y * k18 + x * k28 + k68) * x - y * k112 + x * k212 + k612;

            // Rows 7-9 keep their translational entries and only shift their moment columns, in
            // the same pattern as rows 1-3.
            K_out[57] = k77;
            K_out[58] = k78;
            K_out[59] = k79;
            K_out[60] = -z * k78 + y * k79 + k710;
            K_out[61] = z * k77 - x * k79 + k711;
            K_out[62] = -y * k77 + x * k78 + k712;

            K_out[63] = k88;
            K_out[64] = k89;
            K_out[65] = -z * k88 + y * k89 + k810;
            K_out[66] = z * k78 - x * k89 + k811;
            K_out[67] = -y * k78 + x * k88 + k812;

            K_out[68] = k99;
            K_out[69] = -z * k89 + y * k99 + k910;
            K_out[70] = z * k79 - x * k99 + k911;
            K_out[71] = -y * k79 + x * k89 + k912;

            K_out[72] = -(-z * k88 + y * k89 + k810) * z + (-z * k89 + y * k99 + k910) * y - z * k810 + y * k910 + k1010;
            K_out[73] = (-z * k78 + y * k79 + k710) * z - (-z * k89 + y * k99 + k910) * x - z * k811 + y * k911 + k1011;
            K_out[74] = -(-z * k78 + y * k79 + k710) * y + (-z * k88 + y * k89 + k810) * x - z * k812 + y * k912 + k1012;

            K_out[75] = (z * k77 - x * k79 + k711) * z - (z * k79 - x * k99 + k911) * x + z * k711 - x * k911 + k1111;
            K_out[76] = -(z * k77 - x * k79 + k711) * y + (z * k78 - x * k89 + k811) * x + z * k712 - x * k912 + k1112;

            K_out[77] = -(-y * k77 + x * k78 + k712) * y + (-y * k78 + x * k88 + k812) * x - y * k712 + x * k812 + k1212;
        }

        /// <summary>
        ///  Calculates the member fixed end forces for the different types of member loads
        /// </summary>
        /// <param name="pML">primary member load</param>
        /// <param name="modifyForSemiRigidEnds">Modify FEF for semi-rigid member ends</param>
        /// <returns>mf (member fixed end forces)</returns>
        protected double[] CalculateFEF(MemberLoad pML, bool modifyForSemiRigidEnds = true)
        {

            // It is assumed that all FEFs in this calculation are in the x'y'z' (local member coordinate system)
            if (!member.IsTapered)
            {
                // The dispatch below runs for members that are not tapered. Each helper zeroes or
                // overwrites mf and then fills only the DOFs its load affects.
                switch (pML.LoadType)
                {
                    case MemberLoadType.MEMBER_CONCENTRATED:
                        StandardBeamConcentratedFEF(pML.Direction, pML.Magnitude(Position.AT_POINT), pML.Offset);
                        break;

                    case MemberLoadType.MEMBER_UNIFORM:
                        StandardBeamUniformFEF(pML.Direction, pML.Magnitude(Position.AT_POINT), pML.StartOffset, pML.EndOffset);
                        break;

                    case MemberLoadType.MEMBER_LINEAR:
                        // The standard linear helper takes offsets before magnitudes, while the
                        // tapered one below takes magnitudes first and also FullLength. Keep the
                        // two argument orders apart when editing.
                        StandardBeamLinearFEF(pML.Direction, pML.StartOffset, pML.EndOffset, pML.StartMagnitude, pML.EndMagnitude);
                        break;

                    case MemberLoadType.MEMBER_TEMPERATURE_CHANGE:
                        StandardBeamTempFEF(pML.Magnitude(Position.AT_POINT));
                        break;

                    case MemberLoadType.MEMBER_TEMPERATURE_GRADIENT:
                        StandardBeamGradTempFEF(pML.Direction, pML.Magnitude(Position.AT_POINT));
                        break;

                    default:
                        // Any load type not listed reaches a failed condition check.
                        Check.ConditionCheck(false);
                        break;
                }
            }
            else
            {
                switch (pML.LoadType)
                {
                    case MemberLoadType.MEMBER_CONCENTRATED:
                        TaperedBeamConcentratedFEF(pML.Direction, pML.Magnitude(Position.AT_POINT), pML.Offset);
                        break;

                    case MemberLoadType.MEMBER_UNIFORM:
                        TaperedBeamUniformFEF(pML.Direction, pML.Magnitude(Position.AT_POINT), pML.StartOffset, pML.EndOffset);
                        break;

                    case MemberLoadType.MEMBER_LINEAR:
                        TaperedBeamLinearFEF(pML.Direction, pML.StartMagnitude, pML.EndMagnitude, pML.StartOffset, pML.EndOffset, pML.FullLength);
                        break;

                    case MemberLoadType.MEMBER_TEMPERATURE_CHANGE:
                        TaperedBeamTempFEF(pML.Magnitude(Position.AT_POINT));
                        break;

                    case MemberLoadType.MEMBER_TEMPERATURE_GRADIENT:
                        TaperedBeamGradTempFEF(pML.Direction, pML.Magnitude(Position.AT_POINT));
                        break;

                    default:
                        Check.ConditionCheck(false);
                        break;
                }
            }

            // The semi-rigid correction is given mf as both input and output, so it works on the
            // result in place.
            if (member.HasSemiRigidEnds & modifyForSemiRigidEnds)
            {
                ModifyFEFForSemiRigidEnds(mf, mf);
            }

            // The returned array is the mf field itself, not a copy, so the next FEF calculation
            // on this member overwrites it.
            return mf;
        }

        /// <summary>
        /// Make a conversion of LOCAL FEF to GLOBAL FEF
        /// </summary>
        /// <param name="FEF_out">FEF global</param>
        /// <param name="fef_in">fef local</param>
        /// <remarks>fn[j,i](convert fef'(local) to FEF (global), mb[2](6x6(i,j) matrix from(convert x (local) to X (global)), fef(i) operations performed (local fef's))</remarks>
        // AnalysisMember method
        protected void LocalFEFtoGlobalFEF(double[] FEF_out, double[] fef_in)
        {
            // Global = transpose(mt) times local, applied separately to force i, moment i, force j
            // and moment j. FEF_out must not be the same array as fef_in, because later lines read
            // inputs that earlier lines would already have overwritten.
            FEF_out[0] = mt[0, 0] * fef_in[0] + mt[1, 0] * fef_in[1] + mt[2, 0] * fef_in[2];
            FEF_out[1] = mt[0, 1] * fef_in[0] + mt[1, 1] * fef_in[1] + mt[2, 1] * fef_in[2];
            FEF_out[2] = mt[0, 2] * fef_in[0] + mt[1, 2] * fef_in[1] + mt[2, 2] * fef_in[2];
            FEF_out[3] = mt[0, 0] * fef_in[3] + mt[1, 0] * fef_in[4] + mt[2, 0] * fef_in[5];
            FEF_out[4] = mt[0, 1] * fef_in[3] + mt[1, 1] * fef_in[4] + mt[2, 1] * fef_in[5];
            FEF_out[5] = mt[0, 2] * fef_in[3] + mt[1, 2] * fef_in[4] + mt[2, 2] * fef_in[5];
            FEF_out[6] = mt[0, 0] * fef_in[6] + mt[1, 0] * fef_in[7] + mt[2, 0] * fef_in[8];
            FEF_out[7] = mt[0, 1] * fef_in[6] + mt[1, 1] * fef_in[7] + mt[2, 1] * fef_in[8];
            FEF_out[8] = mt[0, 2] * fef_in[6] + mt[1, 2] * fef_in[7] + mt[2, 2] * fef_in[8];
            FEF_out[9] = mt[0, 0] * fef_in[9] + mt[1, 0] * fef_in[10] + mt[2, 0] * fef_in[11];
            FEF_out[10] = mt[0, 1] * fef_in[9] + mt[1, 1] * fef_in[10] + mt[2, 1] * fef_in[11];
            FEF_out[11] = mt[0, 2] * fef_in[9] + mt[1, 2] * fef_in[10] + mt[2, 2] * fef_in[11];
        }

        /// <summary>
        /// Makes a conversion of GLOBAL FEF to  LOCAL FEF
        /// </summary>
        /// <param name="FEF_in">FEF global</param>
        /// <param name="fef_out">FEF local</param>
        /// <remarks>MC[j,i](convert FEF (global) to fef' (local), mb[2](6x6(i,j) matrix from(convert X (global) to x (local)), FEF(i) operations performed(global fef's))</remarks>
        // AnalysisMember method
        protected void GlobalFEFtolocalFEF(double[] FEF_in, double[] fef_out)
        {
            // Local = mt times global, per three-entry block. When mt is orthonormal this undoes
            // LocalFEFtoGlobalFEF. As there, the input and output arrays must be distinct.
            fef_out[0] = mt[0, 0] * FEF_in[0] + mt[0, 1] * FEF_in[1] + mt[0, 2] * FEF_in[2];
            fef_out[1] = mt[1, 0] * FEF_in[0] + mt[1, 1] * FEF_in[1] + mt[1, 2] * FEF_in[2];
            fef_out[2] = mt[2, 0] * FEF_in[0] + mt[2, 1] * FEF_in[1] + mt[2, 2] * FEF_in[2];

            fef_out[3] = mt[0, 0] * FEF_in[3] + mt[0, 1] * FEF_in[4] + mt[0, 2] * FEF_in[5];
            fef_out[4] = mt[1, 0] * FEF_in[3] + mt[1, 1] * FEF_in[4] + mt[1, 2] * FEF_in[5];
            fef_out[5] = mt[2, 0] * FEF_in[3] + mt[2, 1] * FEF_in[4] + mt[2, 2] * FEF_in[5];

            fef_out[6] = mt[0, 0] * FEF_in[6] + mt[0, 1] * FEF_in[7] + mt[0, 2] * FEF_in[8];
            fef_out[7] = mt[1, 0] * FEF_in[6] + mt[1, 1] * FEF_in[7] + mt[1, 2] * FEF_in[8];
            fef_out[8] = mt[2, 0] * FEF_in[6] + mt[2, 1] * FEF_in[7] + mt[2, 2] * FEF_in[8];

            fef_out[9] = mt[0, 0] * FEF_in[9] + mt[0, 1] * FEF_in[10] + mt[0, 2] * FEF_in[11];
            fef_out[10] = mt[1, 0] * FEF_in[9] + mt[1, 1] * FEF_in[10] + mt[1, 2] * FEF_in[11];
            fef_out[11] = mt[2, 0] * FEF_in[9] + mt[2, 1] * FEF_in[10] + mt[2, 2] * FEF_in[11];
        }

        /// <summary>
        ///  Calculates the MODIFIED global member fixed end forces for displacement calcs
        /// </summary>
        /// <param name="FEF">FEF array to modify</param>
        // AnalysisMember method
        private void OffsetGlobalFEFMod(double[] FEF)
        {
            if (!member.HasOffset)
                return;

            // A temporary holds the results so every formula reads the original FEF values; they
            // are copied back at the end, which makes the change in place.
            var fef = new double[NUMPTDATA];

            fef[0] = FEF[0];
            fef[1] = FEF[1];
            fef[2] = FEF[2];
            // Same offset rule as in the stiffness: for example, FEF[1] = 10, FEF[2] = 0 and z =
            // 0.5 with y = 0 give fef[3] = FEF[3] - 5.
            fef[3] = -FEF[1] * member.GlobalOffsetZ + FEF[2] * member.GlobalOffsetY + FEF[3];
            fef[4] = FEF[0] * member.GlobalOffsetZ - FEF[2] * member.GlobalOffsetX + FEF[4];
            fef[5] = -FEF[0] * member.GlobalOffsetY + FEF[1] * member.GlobalOffsetX + FEF[5];

            fef[6] = FEF[6];
            fef[7] = FEF[7];
            fef[8] = FEF[8];
            fef[9] = -FEF[7] * member.GlobalOffsetZ + FEF[8] * member.GlobalOffsetY + FEF[9];
            fef[10] = FEF[6] * member.GlobalOffsetZ - FEF[8] * member.GlobalOffsetX + FEF[10];
            fef[11] = -FEF[6] * member.GlobalOffsetY + FEF[7] * member.GlobalOffsetX + FEF[11];

            // Copies back NUMPTDATA entries, overwriting the caller's array.
            for (var i = 0; i < NUMPTDATA; i++)
                FEF[i] = fef[i];
        }

        /// <summary>
        ///  Calculates the STANDARD member fixed end forces for CONCENTRATED member load on normal beams
        /// </summary>
        /// <param name="Direction">Direction of load: X or Y.</param>
        /// <param name="magnitude">Magnitude of the load.</param>
        /// <param name="offset">distance along member from node i to the concentrated load.</param>
        private void StandardBeamConcentratedFEF(GlobalDOF Direction, double magnitude, double offset)
        {
            // The node checks guard the RX branch, which reads warping fixity from both nodes.
            Check.NullCheck(member.Node1);
            Check.NullCheck(member.Node2);
            // mf starts at zero, so DOFs a direction does not touch stay zero.
            ZeroLoadVector();
            switch (Direction)
            {
                case GlobalDOF.DX:
                    // Axial load is split by the lever rule: with L = 10, offset 2.5 and P = 8,
                    // node i gets 6 and node j gets 2.
                    mf[0] = (1.0 - offset / mlength) * magnitude;
                    mf[6] = (offset / mlength) * magnitude;
                    break;

                case GlobalDOF.DY:
                    // Hermite cubic shape functions are evaluated at the load point. At midspan
                    // the shears are P/2 each, mf[5] = (L/2)(1/4)P = PL/8, and mf[11] = (L/2)(1/4
                    // - 1/2)P = -PL/8.
                    mf[1] = (1.0 - 3.0 * offset * offset / (mlength * mlength) + 2.0 * offset * offset * offset / (mlength * mlength * mlength)) * magnitude;
                    mf[5] = (offset * Math.Pow((1.0 - offset / mlength), 2.0)) * magnitude;
                    mf[7] = (3.0 * offset * offset / (mlength * mlength) - 2.0 * offset * offset * offset / (mlength * mlength * mlength)) * magnitude;
                    mf[11] = (offset * (offset * offset / (mlength * mlength) - offset / mlength)) * magnitude;
                    break;

                case GlobalDOF.DZ:
                    mf[2] = (1.0 - 3.0 * offset * offset / (mlength * mlength) + 2.0 * offset * offset * offset / (mlength * mlength * mlength)) * magnitude;
                    // Bending about local y uses the same magnitudes as DY with the two moment
                    // terms negated, to keep the right-hand sign convention.
                    mf[4] = -(offset * Math.Pow((1.0 - offset / mlength), 2.0)) * magnitude;
                    mf[8] = (3.0 * offset * offset / (mlength * mlength) - 2.0 * offset * offset * offset / (mlength * mlength * mlength)) * magnitude;
                    mf[10] = -(offset * (offset * offset / (mlength * mlength) - offset / mlength)) * magnitude;
                    break;

                case GlobalDOF.RX:
                    // With a warping constant and warping fixed at either end, torque is shared by
                    // the cubic shape functions; otherwise it is shared linearly, like axial load.
                    if (mCw != null && (member.Node1.IsWarpingFixed || member.Node2.IsWarpingFixed))
                    {
                        mf[3] = magnitude * (1.0 - 3.0 * offset * offset / (mlength * mlength) + 2.0 * offset * offset * offset / (mlength * mlength * mlength));
                        mf[9] = magnitude * (3.0 * offset * offset / (mlength * mlength) - 2.0 * offset * offset * offset / (mlength * mlength * mlength));
                    }
                    else
                    {
                        mf[3] = (1.0 - offset / mlength) * magnitude;
                        mf[9] = (offset / mlength) * magnitude;
                    }
                    break;

                case GlobalDOF.RY:
                    // A concentrated moment about y mirrors the RZ case below, with the two shear
                    // terms negated.
                    mf[2] = -(-6.0 * offset / (mlength * mlength) + 6.0 * offset * offset / (mlength * mlength * mlength)) * magnitude;
                    mf[4] = (Math.Pow((1.0 - offset / mlength), 2.0) - 2.0 * offset * (1.0 - offset / mlength) / mlength) * magnitude;
                    mf[8] = -(6.0 * offset / (mlength * mlength) - 6.0 * offset * offset / (mlength * mlength * mlength)) * magnitude;
                    mf[10] = (offset * offset / (mlength * mlength) - offset / mlength + offset * (2.0 * offset / (mlength * mlength) - 1.0 / mlength)) * magnitude;
                    break;

                case GlobalDOF.RZ:
                    // A concentrated moment uses the slopes of the shape functions. At midspan
                    // mf[1] = -1.5M/L, mf[7] = +1.5M/L, and both end moments are (1/4 - 1/2)M =
                    // -M/4.
                    mf[1] = (-6.0 * offset / (mlength * mlength) + 6.0 * offset * offset / (mlength * mlength * mlength)) * magnitude;
                    mf[5] = (Math.Pow((1.0 - offset / mlength), 2.0) - 2.0 * offset * (1.0 - offset / mlength) / mlength) * magnitude;
                    mf[7] = (6.0 * offset / (mlength * mlength) - 6.0 * offset * offset / (mlength * mlength * mlength)) * magnitude;
                    mf[11] = (offset * offset / (mlength * mlength) - offset / mlength + offset * (2.0 * offset / (mlength * mlength) - 1.0 / mlength)) * magnitude;
                    break;

                default:
                    Check.ConditionCheck(false);
                    break;
            }
        }

        /// <summary>
        ///  Calculates the STANDARD member fixed end forces for UNIFORM member load on normal beams
        /// </summary>
        /// <param name="Direction">Global direction of the uniform load</param>
        /// <param name="Magnitude">Magnitude of the uniform load</param>
        /// <param name="StartOffset">Start offset of the load from the i node.</param>
        /// <param name="EndOffset">End offset of the load from the i node.</param>
        // AnalysisMember method
        private void StandardBeamUniformFEF(GlobalDOF Direction, double Magnitude, double StartOffset, double EndOffset)
        {
            Check.NullCheck(member.Node1);
            Check.NullCheck(member.Node2);
            ZeroLoadVector();
            var a = StartOffset;
            var b = EndOffset;
            var c = mlength;
            var d = Magnitude;

            // An empty or reversed range (end offset not beyond start) leaves mf all zero.
            if (b - a <= 0.0)
                return;

            switch (Direction)
            {
                case GlobalDOF.DX:
                    // Each formula is the integral from 0 to b minus the integral from 0 to a. For
                    // a full-length load (a = 0, b = L = 10, w = 2), each end gets 10, summing to
                    // wL = 20.
                    mf[0] = b * (2.0 * c - b) / c * d / 2.0 + a * (-2.0 * c + a) / c * d / 2.0;
                    mf[6] = (b * b / c * d / 2.0) - (a * a / c * d / 2.0);
                    break;

                case GlobalDOF.DY:
                    // Full length with w = 2 and L = 10 gives shears of 10 at each end, mf[5] =
                    // wL²/12 ≈ 16.67 and mf[11] = -16.67.
                    mf[1] = b * (2.0 * c * c * c - 2.0 * b * b * c + b * b * b) / (c * c * c) * d / 2.0 - a * (2.0 * c * c * c - 2.0 * a * a * c + a * a * a) / (c * c * c) * d / 2.0;
                    mf[5] = b * b * (3.0 * b * b - 8.0 * b * c + 6.0 * c * c) / (c * c) * d / 12.0 - a * a * (3.0 * a * a - 8.0 * a * c + 6.0 * c * c) / (c * c) * d / 12.0;
                    mf[7] = b * b * b * (2.0 * c - b) / (c * c * c) * d / 2.0 + a * a * a * (-2.0 * c + a) / (c * c * c) * d / 2.0;
                    mf[11] = -(b * b * b * (-3.0 * b + 4.0 * c) / (c * c) * d / 12.0) - a * a * a * (3.0 * a - 4.0 * c) / (c * c) * d / 12.0;
                    break;

                case GlobalDOF.DZ:
                    mf[2] = b * (2.0 * c * c * c - 2.0 * b * b * c + b * b * b) / (c * c * c) * d / 2.0 - a * (2.0 * c * c * c - 2.0 * a * a * c + a * a * a) / (c * c * c) * d / 2.0;
                    // As for concentrated loads, z-direction moments are the DY moments negated.
                    mf[4] = -(b * b * (3.0 * b * b - 8.0 * b * c + 6.0 * c * c) / (c * c) * d / 12.0 - a * a * (3.0 * a * a - 8.0 * a * c + 6.0 * c * c) / (c * c) * d / 12.0);
                    mf[8] = b * b * b * (2.0 * c - b) / (c * c * c) * d / 2.0 + a * a * a * (-2.0 * c + a) / (c * c * c) * d / 2.0;
                    mf[10] = -(-(b * b * b * (-3.0 * b + 4.0 * c) / (c * c) * d / 12.0) - a * a * a * (3.0 * a - 4.0 * c) / (c * c) * d / 12.0);
                    break;

                case GlobalDOF.RX:
                    // Torsion follows the cubic shear pattern when warping is restrained and the
                    // linear axial pattern otherwise.
                    if (mCw != null && (member.Node1.IsWarpingFixed || member.Node2.IsWarpingFixed))
                    {
                        mf[3] = b * (2.0 * c * c * c - 2.0 * b * b * c + b * b * b) / (c * c * c) * d / 2.0 - a * (2.0 * c * c * c - 2.0 * a * a * c + a * a * a) / (c * c * c) * d / 2.0;
                        mf[9] = b * b * b * (2.0 * c - b) / (c * c * c) * d / 2.0 + a * a * a * (-2.0 * c + a) / (c * c * c) * d / 2.0;
                    }
                    else
                    {
                        mf[3] = b * (2.0 * c - b) / c * d / 2.0 + a * (-2.0 * c + a) / c * d / 2.0;
                        mf[9] = (b * b / c * d / 2.0) - (a * a / c * d / 2.0);
                    }

                    break;

                case GlobalDOF.RY:
                    // A distributed moment about y mirrors RZ, with the signs of the shear terms
                    // flipped.
                    mf[2] = -(-(b * b * (3.0 * c - 2.0 * b) / (c * c * c) * d) + a * a * (3.0 * c - 2.0 * a) / (c * c * c) * d);
                    mf[4] = -(1.0 / (c * c) * (c * c * c - 3.0 * b * c * c + 6.0 * b * b * c - 3.0 * b * b * b) * d / 3.0) + 1.0 / (c * c) * (c * c * c - 3.0 * a * c * c + 6.0 * a * a * c - 3.0 * a * a * a) * d / 3.0;
                    mf[8] = -(b * b * (3.0 * c - 2.0 * b) / (c * c * c) * d - a * a * (3.0 * c - 2.0 * a) / (c * c * c) * d);
                    mf[10] = -(b * b * (c - b) / (c * c) * d) + a * a * (c - a) / (c * c) * d;
                    break;

                case GlobalDOF.RZ:
                    // A full-length distributed moment m gives mf[1] = -m and mf[7] = +m, while
                    // both end moments cancel to zero.
                    mf[1] = -(b * b * (3.0 * c - 2.0 * b) / (c * c * c) * d) + a * a * (3.0 * c - 2.0 * a) / (c * c * c) * d;
                    mf[5] = -(1.0 / (c * c) * (c * c * c - 3.0 * b * c * c + 6.0 * b * b * c - 3.0 * b * b * b) * d / 3.0) + 1.0 / (c * c) * (c * c * c - 3.0 * a * c * c + 6.0 * a * a * c - 3.0 * a * a * a) * d / 3.0;
                    mf[7] = b * b * (3.0 * c - 2.0 * b) / (c * c * c) * d - a * a * (3.0 * c - 2.0 * a) / (c * c * c) * d;
                    mf[11] = -(b * b * (c - b) / (c * c) * d) + a * a * (c - a) / (c * c) * d;
                    break;

                default:
                    Check.ConditionCheck(false);
                    break;
            }
        }
    }
}
