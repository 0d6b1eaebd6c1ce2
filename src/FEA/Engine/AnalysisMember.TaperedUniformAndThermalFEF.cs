/*
 * Computes fixed-end force vectors for a member whose section properties vary along its length. It
 * handles a uniform load acting over the full length or over a segment, given as a force or moment
 * in any global direction, and it also handles uniform and gradient temperature changes. Each
 * method clears the shared vector mf with ZeroLoadVector, then fills slots 0–5 for the start node
 * and 6–11 for the end node, in the order Fx, Fy, Fz, Mx, My, Mz. For a partial-span bending load,
 * the loaded segment is solved as its own fixed span. Its end actions are then reapplied to the
 * whole member through TaperedBeamConcentratedFEF and summed.
 */
using IXRARIX.Core.Engineering;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;
using IXRARIX.FEA.Model;
using System;
using System.Linq;

namespace IXRARIX.FEA.Engine
{
    public partial class AnalysisMember : EngineObject
    {
        // direction = the global direction of action of the load.
        // The load acts on a TaperedBeam member with linearly varying cross section (varying in the local x direction).
		// The user needs provide the startOffset and endOffset of the load with respect to the start of the member
		// startOffset & endOffset = PointLoad: Distance <= Length
        //                           LineLoad: startOffset < endOffset <= Length.
        private void TaperedBeamUniformFEF(GlobalDOF direction, double magnitude, double startOffset, double endOffset)
        {
            // Fills mf with the fixed-end forces of an intensity p spread uniformly from x1 to x2.
            // The switch on direction chooses which slots are written and which section property
            // is used.
            double p = magnitude;
            double x1 = startOffset;
            double x2 = endOffset;
            double L = mlength;

            // These strong-axis coefficients are used only by the RZ case. The DZ and RY cases
            // overwrite them with the mFEFCWeak values.
            double alpha = mFEFC[0];
            double beta = mFEFC[1];
            double gamma = mFEFC[2];
            double delta = mFEFC[3];

            double m1 = 0;
            double m2 = 0;

            // This flag compares endOffset with member.Length, not with mlength. When it is true,
            // the bending cases use the member's stored properties instead of sampling a
            // sub-section.
            bool isFullLength = false;
            if ((DoubleUtility.IsZero(startOffset)) && (DoubleUtility.Equals(endOffset, member.Length)))
            {
                isFullLength = true;
            }

            // Clearing mf first ensures that any slot a case leaves unwritten stays at zero.
            ZeroLoadVector();
            switch (direction)
            {
                case GlobalDOF.DX:
                    // A1 and A2 are the end areas, and A3 and A4 are the areas at x1 and x2. The
                    // closed forms divide by A4 - A3, log A4 - log A3 and log A1 - log A2, so all
                    // areas must be positive and must differ both between the ends and between x1
                    // and x2.
                    double A1 = member.AdjA(0);
                    double A2 = member.AdjA(3);

                    double A3 = GetSubSecArea(x1, 1);
                    double A4 = GetSubSecArea(x2, 1);

                    // The term (A1*L + x*(A2 - A1))/L is the area interpolated linearly between
                    // the ends at x. mf[0] and mf[6] are the axial end forces.
                    mf[0] = (-p * (x2 - x1) * (-Math.Log(A2) + Math.Log((A1 * L + x1 * A2 - x1 * A1) / L)) * (A3 * Math.Log(A4) - A3 * Math.Log(A3) - A4 + A3) / (A4 - A3) / (Math.Log(A4) - Math.Log(A3)) / (-Math.Log(A2) + Math.Log(A1)) 
					+ p * (-Math.Log(A2) + Math.Log((A1 * L + x2 * A2 - x2 * A1) / L)) * (x2 - x1) * (A4 * Math.Log(A4) - A4 * Math.Log(A3) - A4 + A3) / (-Math.Log(A2) + Math.Log(A1)) / (A4 - A3) / (Math.Log(A4) - Math.Log(A3)));
                    mf[6] = (-p * (x2 - x1) * (A3 * Math.Log(A4) - A3 * Math.Log(A3) - A4 + A3) * (-Math.Log((A1 * L + x1 * A2 - x1 * A1) / L) + Math.Log(A1)) / (-Math.Log(A2) + Math.Log(A1)) / (A4 - A3) / (Math.Log(A4) - Math.Log(A3)) 
					+ p * (x2 - x1) * (A4 * Math.Log(A4) - A4 * Math.Log(A3) - A4 + A3) * (-Math.Log((A1 * L + x2 * A2 - x2 * A1) / L) + Math.Log(A1)) / (-Math.Log(A2) + Math.Log(A1)) / (A4 - A3) / (Math.Log(A4) - Math.Log(A3)));
					break;

                case GlobalDOF.DY:
                    double I1;
                    double I2;
                    double I3;
                    double I4;
                    // The full-length case reads the four stored strong-axis inertias directly.
                    if (isFullLength) // Then we can use the property of the start and end 
                    {
                        I1 = member.AdjIz(0);
                        I2 = member.AdjIz(1);
                        I3 = member.AdjIz(2);
                        I4 = member.AdjIz(3);
                    }
                    else
                    {
                        // The inertia is sampled at x1, at the two third points and at x2. Setting
                        // L to x2 - x1 lets the solver below treat the loaded segment as a span of
                        // its own. For example, x1 = 2 and x2 = 8 give samples at 2, 4, 6 and 8
                        // and a span of 6.
                        I1 = GetSubSecInertia(x1, Cartesian.Z, 1);
                        I2 = GetSubSecInertia((2 * x1 + x2) / 3, Cartesian.Z, 1);
                        I3 = GetSubSecInertia((x1 + 2 * x2) / 3, Cartesian.Z, 1);
                        I4 = GetSubSecInertia(x2, Cartesian.Z, 1);

                        L = x2 - x1;
                    }

                    // Get member FEFs about local z axis.
                    int numPts = 50;
                    double[] distArray = new double[numPts];
                    for (int k = 0; k < numPts; k++)
                        distArray[k] = p;

                    double moi = 0, coi = 0, roz = 0, roz1 = 0;
                    taperedBendingDistributedFEF(numPts, L, I1, I2, I3, I4, distArray, out moi, out coi, out roz, out roz1);

                    // All four outputs are negated. By slot, fz goes to mf[1], mz to mf[5], fx to
                    // mf[7] and mx to mf[11].
                    double fz = -moi;
                    double fx = -coi;
                    double mz = -roz;
                    double mx = -roz1;

                    if (isFullLength)
                    {
                        // Values that DoubleUtility.IsZero treats as zero are stored as an exact
                        // 0.
                        mf[1] = DoubleUtility.IsZero(fz) ? 0 : fz;
                        mf[5] = DoubleUtility.IsZero(mz) ? 0 : mz;
                        mf[7] = DoubleUtility.IsZero(fx) ? 0 : fx;
                        mf[11] = DoubleUtility.IsZero(mx) ? 0 : mx;
                    }
                    else
                    {
                        // Convert to global FEFs.
                        TaperedBeamConcentratedFEF(GlobalDOF.DY, fz, x1);
                        // Each TaperedBeamConcentratedFEF call leaves its result in mf, so the
                        // four slots are copied or added into locals right after each call. The
                        // segment's end forces enter as DY point loads at x1 and x2, and its end
                        // moments as RZ moments there. Superposing these gives the forces for the
                        // whole member.
                        double Fy = mf[1];
                        double Mz = mf[5];
                        double Fx = mf[7];
                        double Mx = mf[11];

                        // Convert to global FEFs from x2
                        TaperedBeamConcentratedFEF(GlobalDOF.DY, fx, x2);
                        Fy = Fy + mf[1];
                        Mz = Mz + mf[5];
                        Fx = Fx + mf[7];
                        Mx = Mx + mf[11];

                        TaperedBeamConcentratedFEF(GlobalDOF.RZ, mz, x1);
                        Fy = Fy + mf[1];
                        Mz = Mz + mf[5];
                        Fx = Fx + mf[7];
                        Mx = Mx + mf[11];

                        TaperedBeamConcentratedFEF(GlobalDOF.RZ, mx, x2);
                        Fy = Fy + mf[1];
                        Mz = Mz + mf[5];
                        Fx = Fx + mf[7];
                        Mx = Mx + mf[11];

                        // Snapping to zero happens once, after all four contributions have been
                        // summed.
                        mf[1] = DoubleUtility.IsZero(Fy) ? 0 : Fy;
                        mf[5] = DoubleUtility.IsZero(Mz) ? 0 : Mz;
                        mf[7] = DoubleUtility.IsZero(Fx) ? 0 : Fx;
                        mf[11] = DoubleUtility.IsZero(Mx) ? 0 : Mx;
                    }
                    break;

                case GlobalDOF.DZ:
                    // The DZ case mirrors DY about the weak axis, using AdjIy, Cartesian.Y and
                    // slots 2, 4, 8 and 10.
                    alpha = mFEFCWeak[0];
                    beta = mFEFCWeak[1];
                    gamma = mFEFCWeak[2];
                    delta = mFEFCWeak[3];

                    double I1_x;
                    double I2_x;
                    double I3_x;
                    double I4_x;
                    if (isFullLength) // Then we can use the property of the start and end 
                    {
                        I1_x = member.AdjIy(0);
                        I2_x = member.AdjIy(1);
                        I3_x = member.AdjIy(2);
                        I4_x = member.AdjIy(3);
                    }
                    else
                    {
                        I1_x = GetSubSecInertia(x1, Cartesian.Y, 1);
                        I2_x = GetSubSecInertia((2 * x1 + x2) / 3, Cartesian.Y, 1);
                        I3_x = GetSubSecInertia((x1 + 2 * x2) / 3, Cartesian.Y, 1);
                        I4_x = GetSubSecInertia(x2, Cartesian.Y, 1);

                        L = x2 - x1;
                    }

                    // Get member FEFs about local y axis.
                    int numPts_x = 50;
                    double[] distArray_x = new double[numPts_x];
                    for (int k = 0; k < numPts_x; k++)
                        distArray_x[k] = p;

                    double moi_x = 0, coi_x = 0, roz_x = 0, roz1_x = 0;
                    taperedBendingDistributedFEF(numPts_x, L, I1_x, I2_x, I3_x, I4_x, distArray_x, out moi_x, out coi_x, out roz_x, out roz1_x);

                    // Unlike in DY, the moment outputs keep their sign here, while the force
                    // outputs are still negated.
                    double fy_x = -moi_x;
                    double fx_x = -coi_x;
                    double my_x = roz_x;
                    double mx_x = roz1_x;

                    if (isFullLength)
                    {
                        mf[2] = DoubleUtility.IsZero(fy_x) ? 0 : fy_x;
                        mf[4] = DoubleUtility.IsZero(my_x) ? 0 : my_x;
                        mf[8] = DoubleUtility.IsZero(fx_x) ? 0 : fx_x;
                        mf[10] = DoubleUtility.IsZero(mx_x) ? 0 : mx_x;
                    }
                    else
                    {
                        // Convert to global FEFs.
                        TaperedBeamConcentratedFEF(GlobalDOF.DZ, fy_x, x1);
                        // The accumulation is the same as in DY, but the segment's end moments are
                        // applied as RY moments.
                        double Fz = mf[2];
                        double My = mf[4];
                        double Fx = mf[8];
                        double Mx = mf[10];

                        // Convert to global FEFs from x2
                        TaperedBeamConcentratedFEF(GlobalDOF.DZ, fx_x, x2);
                        Fz = Fz + mf[2];
                        My = My + mf[4];
                        Fx = Fx + mf[8];
                        Mx = Mx + mf[10];

                        TaperedBeamConcentratedFEF(GlobalDOF.RY, my_x, x1);
                        Fz = Fz + mf[2];
                        My = My + mf[4];
                        Fx = Fx + mf[8];
                        Mx = Mx + mf[10];

                        TaperedBeamConcentratedFEF(GlobalDOF.RY, mx_x, x2);
                        Fz = Fz + mf[2];
                        My = My + mf[4];
                        Fx = Fx + mf[8];
                        Mx = Mx + mf[10];

                        mf[2] = DoubleUtility.IsZero(Fz) ? 0 : Fz;
                        mf[4] = DoubleUtility.IsZero(My) ? 0 : My;
                        mf[8] = DoubleUtility.IsZero(Fx) ? 0 : Fx;
                        mf[10] = DoubleUtility.IsZero(Mx) ? 0 : Mx;
                    }
                    break;

                case GlobalDOF.RX:
                    // Along the length, J is interpolated linearly between J1 and J2, and s1 and
                    // s2 are the logs of that J at x1 and x2. Because k1 and k2 divide by l2 - l1
                    // and by J1 - J2, the end values must be positive and must differ.
                    double J1 = member.AdjJ(0);
                    double J2 = member.AdjJ(3);

                    double l1 = Math.Log(J1);
                    double l2 = Math.Log(J2);

                    double k1 = p / (l2 - l1);
                    double k2 = k1 / (J1 - J2);
                    double s1 = Math.Log(-(J1 - J2) / L * x1 + J1);
                    double s2 = Math.Log(-(J1 - J2) / L * x2 + J1);

                    // mf[9] equals p*(x2 - x1) minus every term of mf[3], so the two end torques
                    // always add up to the total applied torque. With x1 = 0, s1 reduces to l1.
                    mf[3] = k1 * l2 * x2 + k2 * L * s2 * J1 + k2 * s2 * x2 * J2 - k2 * s2 * x2 * J1 - k2 * x2 * J2 + k2 * x2 * J1 - k1 * l2 * x1 - k2 * L * s1 * J1 - k2 * s1 * x1 * J2 + k2 * s1 * x1 * J1 + k2 * x1 * J2 - k2 * x1 * J1;
                    mf[9] = p * (x2 - x1) - k1 * l2 * x2 - k2 * L * s2 * J1 - k2 * s2 * x2 * J2 + k2 * s2 * x2 * J1 + k2 * x2 * J2 - k2 * x2 * J1 + k1 * l2 * x1 + k2 * L * s1 * J1 + k2 * s1 * x1 * J2 - k2 * s1 * x1 * J1 - k2 * x1 * J2 + k2 * x1 * J1;
                    break;

                case GlobalDOF.RY:
                    // Since m1 and m2 are zero, md1 and md2 evaluate to zero whenever the
                    // denominator is non-zero.
                    alpha = mFEFCWeak[0];
                    beta = mFEFCWeak[1];
                    gamma = mFEFCWeak[2];
                    delta = mFEFCWeak[3];

                    m1 = 0;
                    m2 = 0;

                    double md1 = (-delta * m1 + m2 * beta) / (-gamma * beta + delta * alpha);
                    double md2 = (-gamma * m1 + m2 * alpha) / (-gamma * beta + delta * alpha);

                    // The pair Mi = -p and Mj = +p becomes the Fz values at the start and end of a
                    // full-length load.
                    double Mi = -p;
                    double Mj = -Mi;

                    if (isFullLength)
                    {
                        mf[2] = DoubleUtility.IsZero(Mi) ? 0 : Mi;
                        mf[4] = DoubleUtility.IsZero(md1) ? 0 : md1;
                        mf[8] = DoubleUtility.IsZero(Mj) ? 0 : Mj;
                        mf[10] = DoubleUtility.IsZero(md2) ? 0 : md2;
                    }
                    else
                    {
                        // Convert to global FEFs.
                        TaperedBeamConcentratedFEF(GlobalDOF.DZ, Mi, x1);
                        // For a partial span, -p is applied at x1 and +p at x2 as DZ point loads,
                        // and their effects are summed.
                        double Fz = mf[2];
                        double My = mf[4];
                        double Fx = mf[8];
                        double Mx = mf[10];

                        // Convert to global FEFs from x2
                        TaperedBeamConcentratedFEF(GlobalDOF.DZ, Mj, x2);
                        Fz = Fz + mf[2];
                        My = My + mf[4];
                        Fx = Fx + mf[8];
                        Mx = Mx + mf[10];

                        mf[2] = DoubleUtility.IsZero(Fz) ? 0 : Fz;
                        mf[4] = DoubleUtility.IsZero(My) ? 0 : My;
                        mf[8] = DoubleUtility.IsZero(Fx) ? 0 : Fx;
                        mf[10] = DoubleUtility.IsZero(Mx) ? 0 : Mx;
                    }
                    break;

                case GlobalDOF.RZ:
                    // The RZ case keeps the strong-axis coefficients read at the start of the
                    // method and writes the Y slots 1, 5, 7 and 11.
                    m1 = 0;
                    m2 = 0;

                    double mu1 = (-delta * m1 + m2 * beta) / (-gamma * beta + delta * alpha);
                    double mu2 = (-gamma * m1 + m2 * alpha) / (-gamma * beta + delta * alpha);

                    double Mk = -p;
                    double Ml = -Mk;

                    if (isFullLength)
                    {
                        mf[1] = DoubleUtility.IsZero(Mk) ? 0 : Mk;
                        mf[5] = DoubleUtility.IsZero(mu1) ? 0 : mu1;
                        mf[7] = DoubleUtility.IsZero(Ml) ? 0 : Ml;
                        mf[11] = DoubleUtility.IsZero(mu2) ? 0 : mu2;
                    }
                    else
                    {
                        // Convert to global FEFs.
                        TaperedBeamConcentratedFEF(GlobalDOF.DY, Mk, x1);
                        // For a partial span, -p is applied at x1 and +p at x2 as DY point loads,
                        // and their effects are summed.
                        double Fy = mf[1];
                        double Mz = mf[5];
                        double Fx = mf[7];
                        double Mx = mf[11];

                        // Convert to global FEFs from x2
                        TaperedBeamConcentratedFEF(GlobalDOF.DY, Ml, x2);
                        Fy = Fy + mf[1];
                        Mz = Mz + mf[5];
                        Fx = Fx + mf[7];
                        Mx = Mx + mf[11];

                        mf[1] = DoubleUtility.IsZero(Fy) ? 0 : Fy;
                        mf[5] = DoubleUtility.IsZero(Mz) ? 0 : Mz;
                        mf[7] = DoubleUtility.IsZero(Fx) ? 0 : Fx;
                        mf[11] = DoubleUtility.IsZero(Mx) ? 0 : Mx;
                    }
                    break;

                default:
                    // Only DX, DY, DZ, RX, RY and RZ are handled, and any other value reaches a
                    // failed condition check.
                    Check.ConditionCheck(false); // We should never reach here.
                    break;
            }
        }

        /// <summary>
        /// Writes equal and opposite axial end forces for a uniform temperature change, using the
        /// mean of the two end areas.
        /// </summary>
        private void TaperedBeamTempFEF(double deltaTemp)
        {
            double E = mEM;
            double a0 = member.AdjA(0);
            double a1 = member.AdjA(3);
            double alpha = ThermalCoefficient;


            ZeroLoadVector();
            // Worked example: with alpha*E*deltaTemp = 20, a0 = 100 and a1 = 200, the mean area is
            // 150, so mf[0] = -3000 and mf[6] = 3000.
            mf[0] = -alpha * E * deltaTemp * a0 / 2d - alpha * E * deltaTemp * a1 / 2d;
            mf[6] = alpha * E * deltaTemp * a0 / 2d + alpha * E * deltaTemp * a1 / 2d;

        }

        /// <summary>
        /// Writes fixed-end shears and moments for a temperature gradient, about the weak axis (RY)
        /// or the strong axis (RZ).
        /// </summary>
        private void TaperedBeamGradTempFEF(GlobalDOF dir, double deltaTemp)
        {
            double l = mlength;

            double i0 = 0;
            double i1 = 0;
            double i2 = 0;
            double i3 = 0;

            double E = mEM;
            double alpha = ThermalCoefficient;

            ZeroLoadVector();
            switch (dir)
            {
                case GlobalDOF.RY:
                    i0 = member.AdjIy(0);
                    i1 = member.AdjIy(3);

                    // The end moments are E*alpha*deltaTemp times the end inertias. The shears
                    // balance their difference over the length, so mf[4] + mf[10] + mf[8]*l = 0.
                    // Equal inertias give zero shear and moments of -/+ E*alpha*deltaTemp*I.
                    mf[2] = -(-i1 + i0) / l * E * alpha * deltaTemp;
                    mf[4] = -E * alpha * deltaTemp * i0;
                    mf[8] = (-i1 + i0) / l * E * alpha * deltaTemp;
                    mf[10] = E * alpha * deltaTemp * i1;
                    break;

                case GlobalDOF.RZ:
                    i0 = member.AdjIz(0);
                    i1 = member.AdjIz(1);
                    i2 = member.AdjIz(2);
                    i3 = member.AdjIz(3);

                    mf[1] = -(-1 / l * (-27 * i2 + 11 * i0 - 11 * i3 + 27 * i1) * E * alpha * deltaTemp / 20d);
                    mf[5] = -(0.3d * E * alpha * deltaTemp * i2 - 0.4d * E * alpha * deltaTemp * i0 + 0.15d * E * alpha * deltaTemp * i3 - 1.05d * E * alpha * deltaTemp * i1);
                    mf[7] = -(1 / l * (-27 * i2 + 11 * i0 - 11 * i3 + 27 * i1) * E * alpha * deltaTemp / 20d);
                    mf[11] = -(1.05d * E * alpha * deltaTemp * i2 - 0.15d * E * alpha * deltaTemp * i0 + 0.4d * E * alpha * deltaTemp * i3 - 0.30d * E * alpha * deltaTemp * i1);
                    break;

                default:
                    // Only RY and RZ are handled, and any other direction reaches a failed
                    // condition check.
                    Check.ConditionCheck(false);
                    break;
            }
        }
    }
}
