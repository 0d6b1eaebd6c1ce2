/*
 * Computes the fixed-end load vector of a member under a linearly varying load, applies a
 * semi-rigid end correction to end forces, and fills the member's packed mass matrix.
 * TaperedBeamLinearFEF clears mf and then handles one direction. It either writes the 12 end
 * forces directly or, for a partial-length load, turns the loaded segment's end reactions into
 * concentrated loads through TaperedBeamConcentratedFEF and sums what each call leaves in mf.
 * Entries 0–5 belong to the start node and 6–11 to the end node, in the order DX, DY, DZ, RX, RY,
 * RZ. The mass routines use the same order in m, and CalculateMass chooses zero, tapered
 * consistent, uniform consistent or lumped mass from the member's flags.
 */
using System;

using IXRARIX.Core.Engineering;

using IXRARIX.FEA.Model;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;


namespace IXRARIX.FEA.Engine
{
    public partial class AnalysisMember : EngineObject
    {
        #region Analysis Members
        /// <summary>
        /// fixed end forces of a tapered member under a linearly varying load in the given direction
        /// </summary>
        private void TaperedBeamLinearFEF(GlobalDOF direction, double magStart, double magEnd,
                                           double offsetStart, double offsetEnd, bool isFullLength)
        {
            // wy1 and wy2 are the load intensities at the two ends of the loaded span, and pos_1
            // and pos_2 bound that span measured from the member start.
            double wy1 = magStart;
            double wy2 = magEnd;
            double pos_1 = offsetStart;
            double pos_2 = offsetEnd;
            // End areas (AdjA 0 and 3) and end torsion constants (AdjJ 0 and 3); the DX and RX
            // cases interpolate linearly between each pair.
            double w01 = member.AdjA(0);
            double w02 = member.AdjA(3);
            double wr1 = member.AdjJ(0);
            double wr2 = member.AdjJ(3);
            double L = mlength;
            // Coefficients for the 2×2 solve in the RY and RZ cases; the DZ and RY cases replace
            // them with mFEFCWeak, so RZ is the case that solves with these mFEFC values.
            double fi01 = mFEFC[0];
            double fi02 = mFEFC[1];
            double fi11 = mFEFC[2];
            double fi12 = mFEFC[3];
            double IOx=0;
            double IIxW=0;
            double IIOxW=0;
            double IRzW = 0;
            // Both integrals start at zero because the one case that runs accumulates its
            // quadrature sums into them.
            double firstIntegral = 0;
            double secondIntegral = 0;

            // mf is cleared first so any entry a case does not write stays zero, for example every
            // bending entry under a DX load.
            this.ZeroLoadVector();
            switch(direction)
            {
                case GlobalDOF.DX:
                    // For a partial load the member is replaced by the loaded segment: end areas
                    // are interpolated at pos_1 and pos_2 and L becomes the segment length, e.g.
                    // areas 10 and 4 over L = 6 with pos 1.5 to 4.5 give 8.5 and 5.5 over L = 3.
                    if (!isFullLength)
                    {
                        double wA1 = w01 + (w02 - w01) * pos_1 / L;
                        double wA2 = w01 + (w02 - w01) * pos_2 / L;
                        w01 = wA1;
                        w02 = wA2;
                        L = pos_2 - pos_1;
                    }
                    // Closed-form axial reaction at the far end of a span whose area varies
                    // linearly from w01 to w02; it divides by (w01 − w02)² and by ln w01 − ln w02,
                    // so it is finite only for positive, unequal end areas.
                    double R = L * (-2 * wy1 * w02 * w02 * Math.Log(w02) + 2 * wy1 * w02 * w02 * Math.Log(w01) +
                                     4 * w02 * w01 * wy2 * Math.Log(w02) - 4 * w02 * w01 * wy2 * Math.Log(w01) +
                                     wy2 * w02 * w02 - 4 * w02 * w01 * wy2 - 2 * wy2 * w02 * w02 * Math.Log(w02) +
                                     2 * wy2 * w02 * w02 * Math.Log(w01) + 3 * wy1 * w02 * w02 + w01 * w01 * wy1 +
                                     3 * w01 * w01 * wy2 - 4 * w01 * wy1 * w02) / System.Math.Pow((-w02 + w01), 2) / (-Math.Log(w02) +
                                     Math.Log(w01)) / 4;
                    // RR takes the rest of the trapezoidal resultant so that RR + R equals (wy1 +
                    // wy2)·L/2; with wy1 = 2, wy2 = 4, L = 3 the total is 9, so R = 5 leaves RR =
                    // 4.
                    double RR = (wy1 + wy2) * L / 2 - R;

                    if (isFullLength)
                    {
                        // Full length: the two reactions become the end forces directly, and any
                        // value DoubleUtility.IsZero accepts is stored as exact 0.0.
                        mf[0] = DoubleUtility.IsZero(RR) ? 0.0 : RR;
                        mf[6] = DoubleUtility.IsZero(R) ? 0.0 : R;
                    }
                    else
                    {
                        // Partial length: the segment reactions are applied to the whole member as
                        // concentrated axial loads at the segment ends. Each call leaves its
                        // result in mf, so the entries are copied out before the next call and
                        // summed afterwards.
                        TaperedBeamConcentratedFEF(GlobalDOF.DX, RR, pos_1);
                        double f0D0_1 = mf[0];
                        double f0D6_1 = mf[6];

                        TaperedBeamConcentratedFEF(GlobalDOF.DX, R, pos_2);
                        double f0D0_2 = mf[0];
                        double f0D6_2 = mf[6];

                        double f0D0 = f0D0_1 + f0D0_2;
                        double f0D6 = f0D6_1 + f0D6_2;

                        mf[0] = DoubleUtility.IsZero(f0D0) ? 0.0 : f0D0;
                        mf[6] = DoubleUtility.IsZero(f0D6) ? 0.0 : f0D6;
                    }
                    break;
                case GlobalDOF.DY:
                    double wIy1, wIy2, wIy3, wIy4;
                    // Bending inertia about Z is sampled at the start, the two third points and
                    // the end. For a partial load the samples come from the loaded segment and L
                    // shrinks to the segment length.
                    if (isFullLength)
                    {
                        wIy1 = member.AdjIz(0);
                        wIy2 = member.AdjIz(1);
                        wIy3 = member.AdjIz(2);
                        wIy4 = member.AdjIz(3);
                    }
                    else
                    {
                        wIy1 = GetSubSecInertia(pos_1, Cartesian.Z, 1.0);
                        // The third points of the segment are (2·pos_1 + pos_2)/3 and (pos_1 +
                        // 2·pos_2)/3; e.g. pos 3 to 9 gives 5 and 7.
                        wIy2 = GetSubSecInertia((2 * pos_1 + pos_2) / 3, Cartesian.Z, 1.0);
                        wIy3 = GetSubSecInertia((pos_1 + 2 * pos_2) / 3, Cartesian.Z, 1.0);
                        wIy4 = GetSubSecInertia(pos_2, Cartesian.Z, 1.0);
                        L = pos_2 - pos_1;
                    }
                    // The load is split into 50 equal strips, and each strip takes the intensity
                    // at its midpoint; e.g. strip 0 spans t = 0 to 0.02 and takes wy1 + 0.01·(wy2
                    // − wy1). Because t is a fraction of L, pos_1 and pos_2 play no part in a
                    // full-length load.
                    int npts1 = 50;
                    double[] dloads = new double[npts1];
                    //considering partial length load
                    for (int i = 0; i < npts1; i++)
                    {
                        double t1 = (double)i / npts1;
                        double t2 = (double)(i + 1) / npts1;
                        double t = (t1 + t2) / 2;
                        dloads[i] = wy1 + t * (wy2 - wy1);
                    }
                    double f1D0Ix;
                    double f2D1Ix;
                    double fi11Ixd;
                    double fi12Ixd;
                    // taperedBendingDistributedFEF turns the strip loads and the four inertia
                    // samples into two end shears and two end moments; this case negates all four
                    // before using them.
                    taperedBendingDistributedFEF(npts1, L, wIy1, wIy2, wIy3, wIy4, dloads,
                                                                     out f1D0Ix, out f2D1Ix, out fi11Ixd, out fi12Ixd);
                    IOx = -f1D0Ix;
                    IIxW = -f2D1Ix;
                    IIOxW = -fi11Ixd;
                    IRzW = -fi12Ixd;
                    // Full length: the shears go to entries 1 and 7 (DY at each end) and the
                    // moments to 5 and 11 (RZ at each end).
                    if (isFullLength)
                    {
                        mf[1] = DoubleUtility.IsZero(IOx) ? 0.0 : IOx;
                        mf[5] = DoubleUtility.IsZero(IIOxW) ? 0.0 : IIOxW;
                        mf[7] = DoubleUtility.IsZero(IIxW) ? 0.0 : IIxW;
                        mf[11] = DoubleUtility.IsZero(IRzW) ? 0.0 : IRzW;
                    }
                    else
                    {
                        // Partial length: both shears are reapplied as DY point loads and both
                        // moments as RZ point moments at the segment ends, and the four results
                        // each call leaves in mf are summed entry by entry.
                        TaperedBeamConcentratedFEF(GlobalDOF.DY, IOx, pos_1);
                        double f1D2_1 = mf[1];
                        double f1D4_1 = mf[5];
                        double f1D6_1 = mf[7];
                        double f1D8_1 = mf[11];


                        TaperedBeamConcentratedFEF(GlobalDOF.DY, IIxW, pos_2);
                        double f1D2_2 = mf[1];
                        double f1D4_2 = mf[5];
                        double f1D6_2 = mf[7];
                        double f1D8_2 = mf[11];

                        TaperedBeamConcentratedFEF(GlobalDOF.RZ, IIOxW, pos_1);
                        double f1D2_3 = mf[1];
                        double f1D4_3 = mf[5];
                        double f1D6_3 = mf[7];
                        double f1D8_3 = mf[11];

                        TaperedBeamConcentratedFEF(GlobalDOF.RZ, IRzW, pos_2);
                        double f1D2_4 = mf[1];
                        double f1D4_4 = mf[5];
                        double f1D6_4 = mf[7];
                        double f1D8_4 = mf[11];


                        double f1D2 = f1D2_1 + +f1D2_2 + f1D2_3 + f1D2_4;
                        double f1D4 = f1D4_1 + f1D4_2 + f1D4_3 + f1D4_4;
                        double f1D6 = f1D6_1 + f1D6_2 + f1D6_3 + f1D6_4;
                        double f1D8 = f1D8_1 + f1D8_2 + f1D8_3 + f1D8_4;

                        mf[1] = DoubleUtility.IsZero(f1D2) ? 0.0 : f1D2;
                        mf[5] = DoubleUtility.IsZero(f1D4) ? 0.0 : f1D4;
                        mf[7] = DoubleUtility.IsZero(f1D6) ? 0.0 : f1D6;
                        mf[11] = DoubleUtility.IsZero(f1D8) ? 0.0 : f1D8;
                    }
                    break;
                case GlobalDOF.DZ:
                    fi01 = mFEFCWeak[0];
                    fi02 = mFEFCWeak[1];
                    fi11 = mFEFCWeak[2];
                    fi12 = mFEFCWeak[3];
                    double wIz1, wIz2, wIz3, wIz4;
                    // This uses the DY scheme for the other bending plane. Inertia about Y comes
                    // from AdjIy or GetSubSecInertia, and the results go to entries 2, 4, 8 and 10
                    // (DZ and RY at each end).
                    if (isFullLength)
                    {
                        wIz1 = member.AdjIy(0);
                        wIz2 = member.AdjIy(1);
                        wIz3 = member.AdjIy(2);
                        wIz4 = member.AdjIy(3);
                    }
                    else
                    {
                        wIz1 = GetSubSecInertia(pos_1, Cartesian.Y, 1.0);
                        wIz2 = GetSubSecInertia((2 * pos_1 + pos_2) / 3, Cartesian.Y, 1.0);
                        wIz3 = GetSubSecInertia((pos_1 + 2 * pos_2) / 3, Cartesian.Y, 1.0);
                        wIz4 = GetSubSecInertia(pos_2, Cartesian.Y, 1.0);
                        L = pos_2 - pos_1;
                    }
                    int npts = 50;
                    double[] dloads1 = new double[npts];
                    //considering partial length load
                    for (int i = 0; i < npts; i++)
                    {
                        double t1 = (double)i / npts;
                        double t2 = (double)(i + 1) / npts;
                        double t = (t1 + t2) / 2;
                        dloads1[i] = wy1 + t * (wy2 - wy1);
                    }
                    double f1D0Ix1;
                    double f2D1Ix1;
                    double fi11Ixd1;
                    double fi12Ixd1;
                    taperedBendingDistributedFEF(npts, L, wIz1, wIz2, wIz3, wIz4, dloads1,
                                                                     out f1D0Ix1, out f2D1Ix1, out fi11Ixd1, out fi12Ixd1);

                    // Only the two shears are negated here; the moments keep the sign
                    // taperedBendingDistributedFEF returns, whereas the DY case negates all four.
                    double Iz = -f1D0Ix1;
                    double Izz = -f2D1Ix1;
                    double Ixx = fi11Ixd1;
                    double Iy = fi12Ixd1;
                    if (isFullLength)
                    {
                        mf[2] = DoubleUtility.IsZero(Iz) ? 0.0 : Iz;
                        mf[4] = DoubleUtility.IsZero(Ixx) ? 0.0 : Ixx;
                        mf[8] = DoubleUtility.IsZero(Izz) ? 0.0 : Izz;
                        mf[10] = DoubleUtility.IsZero(Iy) ? 0.0 : Iy;
                    }
                    else
                    {
                        // Partial length: the shears are reapplied as DZ point loads and the
                        // moments as RY point moments at pos_1 and pos_2, then summed across the
                        // four calls.
                        TaperedBeamConcentratedFEF(GlobalDOF.DZ, Iz, pos_1);
                        double f2D1_1 = mf[2];
                        double f2D3_1 = mf[4];
                        double f2D5_1 = mf[8];
                        double f2D7_1 = mf[10];


                        TaperedBeamConcentratedFEF(GlobalDOF.DZ, Izz, pos_2);
                        double f1D2_2 = mf[2];
                        double f1D4_2 = mf[4];
                        double f1D6_2 = mf[8];
                        double f1D8_2 = mf[10];

                        TaperedBeamConcentratedFEF(GlobalDOF.RY, Ixx, pos_1);
                        double f1D2_3 = mf[2];
                        double f1D4_3 = mf[4];
                        double f1D6_3 = mf[8];
                        double f1D8_3 = mf[10];

                        TaperedBeamConcentratedFEF(GlobalDOF.RY, Iy, pos_2);
                        double f1D2_4 = mf[2];
                        double f1D4_4 = mf[4];
                        double f1D6_4 = mf[8];
                        double f1D8_4 = mf[10];


                        double f1D2 = f2D1_1 + +f1D2_2 + f1D2_3 + f1D2_4;
                        double f1D4 = f2D3_1 + f1D4_2 + f1D4_3 + f1D4_4;
                        double f1D6 = f2D5_1 + f1D6_2 + f1D6_3 + f1D6_4;
                        double f1D8 = f2D7_1 + f1D8_2 + f1D8_3 + f1D8_4;

                        mf[2] = DoubleUtility.IsZero(f1D2) ? 0.0 : f1D2;
                        mf[4] = DoubleUtility.IsZero(f1D4) ? 0.0 : f1D4;
                        mf[8] = DoubleUtility.IsZero(f1D6) ? 0.0 : f1D6;
                        mf[10] = DoubleUtility.IsZero(f1D8) ? 0.0 : f1D8;
                    }
                    break;
                case GlobalDOF.RX:
                    // Torsion: g and h are the end torsion constants. Each Math.Log(g + (h −
                    // g)·x/L) below is the log of the constant interpolated linearly at x, so both
                    // constants must be positive and unequal for the divisions by h − g and Lh −
                    // Lg.
                    double g = wr1;
                    double h = wr2;
                    double Lg = Math.Log(g);
                    double Lh = Math.Log(h);
                    // The start-end torque is a closed-form integral of 1/J from pos_1 to pos_2,
                    // scaled by wy1. Only wy1 enters, so the torque intensity is taken as uniform,
                    // and pos_1, pos_2 and the full L are used whether or not isFullLength is set.
                    mf[3] = ((wy1 / (Lh - Lg)) * (Lh * pos_2 + (1 / (-h + g)) * L * Math.Log(-((-h + g) / L) * pos_2 + g) * g +
                        (1 / (-h + g)) * Math.Log(-((-h + g) / L) * pos_2 + g) * pos_2 * h - (1 / (-h + g)) * Math.Log(-((-h + g)
                        / L) * pos_2 + g) * pos_2 * g - (1 / (-h + g)) * pos_2 * h + (1 / (-h + g)) * pos_2 * g
                        - Lh * pos_1 - (1 / (-h + g)) * L * Math.Log(-((-h + g) / L) * pos_1 + g) * g - (1 / (-h + g)) * Math.Log
                        (-((-h + g) / L) * pos_1 + g) * pos_1 * h + (1 / (-h + g)) * Math.Log(-((-h + g) / L) * pos_1 + g) * pos_1 * g +
                        (1 / (-h + g)) * pos_1 * h - (1 / (-h + g)) * pos_1 * g));
                    // The far-end torque is the total applied torque wy1·(pos_2 − pos_1) minus the
                    // start-end share, so mf[3] + mf[9] equals that total; e.g. wy1 = 2 over 1 to
                    // 4 gives 6.
                    mf[9] = ((wy1 * (pos_2 - pos_1) - (wy1 / (Lh - Lg)) *
                        (Lh * pos_2 + (1 / (-h + g)) * L * Math.Log(-((-h + g) / L) * pos_2 + g) * g + (1 / (-h + g)) * Math.Log
                        (-((-h + g) / L) * pos_2 + g) * pos_2 * h - (1 / (-h + g)) * Math.Log(-((-h + g) / L) * pos_2 + g) * pos_2 * g -
                        (1 / (-h + g)) * pos_2 * h + (1 / (-h + g)) * pos_2 * g - Lh * pos_1 -
                        (1 / (-h + g)) * L * Math.Log(-((-h + g) / L) * pos_1 + g) * g - (1 / (-h + g)) * Math.Log(-((-h + g)
                        / L) * pos_1 + g) * pos_1 * h + (1 / (-h + g)) * Math.Log(-((-h + g) / L) * pos_1 + g) * pos_1 * g + (1 / (-h + g))
                        * pos_1 * h - (1 / (-h + g)) * pos_1 * g)));
                    break;
                case GlobalDOF.RY:
                    // Bending about Y solves with the mFEFCWeak coefficients.
                    fi01 = mFEFCWeak[0];
                    fi02 = mFEFCWeak[1];
                    fi11 = mFEFCWeak[2];
                    fi12 = mFEFCWeak[3];
                    double wIR1, wIR2;
                    // Inertia about Y is taken only at the two span ends and interpolated linearly
                    // along the span. wIR1, wIR2, theta1 and theta2 declared in this case are in
                    // scope for the whole switch block, which is why the RZ case can assign them
                    // without declaring them.
                    if (isFullLength)
                    {
                        wIR1 = member.AdjIy(0);
                        wIR2 = member.AdjIy(3);
                    }
                    else
                    {
                        wIR1 = GetSubSecInertia(pos_1, Cartesian.Y, 1.0);
                        wIR2 = GetSubSecInertia(pos_2, Cartesian.Y, 1.0);
                        L = pos_2 - pos_1;
                    }
                    double theta1, theta2;
                    // Quadrature over the span maps each point pt to x = L·pt/2 + L/2, so pt = −1,
                    // 0 and 1 land on 0, L/2 and L. Both sums are then scaled by the factor L/2.
                    for (int i = 0; i < NUMPTDATA; i++)
                    {
                        double pt = mIntegrationLocations[i];
                        // The numerator simplifies to (wy2 − wy1)·x·(L − x)/(2L), which is zero at
                        // both ends and everywhere when wy1 equals wy2; e.g. wy1 = 1, wy2 = 3, L =
                        // 4, x = 2 gives 1. It is divided by I(x), and secondIntegral also weights
                        // it by x.
                        firstIntegral += mIntegrationWeight[i] *
                            (((wy1 + wy2) * ((L * pt / 2 + L / 2)) / 2 - wy1 * (L * pt / 2 + L / 2) - (wy2 - wy1) * System.Math.Pow((L *
                            pt / 2 + L / 2), 2) / L / 2) / (wIR1 + (wIR2 - wIR1) * (L * pt / 2 + L / 2) / L));
                        secondIntegral += mIntegrationWeight[i] *
                            (((wy1 + wy2) * ((L * pt / 2 + L / 2)) / 2 - wy1 * (L * pt / 2 + L / 2) - (wy2 - wy1) * System.Math.Pow((L *
                            pt / 2 + L / 2), 2) / L / 2) * (L * pt / 2 + L / 2) / (wIR1 + (wIR2 - wIR1) * (L * pt / 2 + L / 2) / L));
                    }
                    firstIntegral *= L / 2;
                    secondIntegral *= L / 2;
                    // theta1 and theta2 solve a 2×2 linear system by Cramer's rule, using the four
                    // coefficients and the two integrals; the shared denominator fi12·fi01 −
                    // fi11·fi02 must be nonzero.
                    theta1 = (-fi12 * firstIntegral + secondIntegral * fi02) / (-fi11 * fi02 + fi12 * fi01);
                    theta2 = (-fi11 * firstIntegral + secondIntegral * fi01) / (-fi11 * fi02 + fi12 * fi01);

                    // The start-end force is −(wy1 + wy2)/2 plus the end-moment sum divided by L,
                    // and the far end receives its negative, so the pair cancels.
                    double FX1 = -(wy1 + wy2) / 2 + (theta1 + theta2) / L;
                    double FY2 = -FX1;
                    if (isFullLength)
                    {
                        mf[2] = DoubleUtility.IsZero(FX1) ? 0.0 : FX1;
                        mf[4] = DoubleUtility.IsZero(theta1) ? 0.0 : theta1;
                        mf[8] = DoubleUtility.IsZero(FY2) ? 0.0 : FY2;
                        mf[10] = DoubleUtility.IsZero(theta2) ? 0.0 : theta2;
                    }
                    else
                    {
                        // Partial length: the results are reapplied as DZ point loads and RY point
                        // moments at the segment ends, and what the four calls leave in entries 2,
                        // 4, 8 and 10 is summed.
                        TaperedBeamConcentratedFEF(GlobalDOF.DZ, FX1, pos_1);
                        double f2D1_1 = mf[2];
                        double f2D3_1 = mf[4];
                        double f2D5_1 = mf[8];
                        double f2D7_1 = mf[10];


                        TaperedBeamConcentratedFEF(GlobalDOF.DZ, FY2, pos_2);
                        double f1D2_2 = mf[2];
                        double f1D4_2 = mf[4];
                        double f1D6_2 = mf[8];
                        double f1D8_2 = mf[10];

                        TaperedBeamConcentratedFEF(GlobalDOF.RY, theta1, pos_1);
                        double f1D2_3 = mf[2];
                        double f1D4_3 = mf[4];
                        double f1D6_3 = mf[8];
                        double f1D8_3 = mf[10];

                        TaperedBeamConcentratedFEF(GlobalDOF.RY, theta2, pos_2);
                        double f1D2_4 = mf[2];
                        double f1D4_4 = mf[4];
                        double f1D6_4 = mf[8];
                        double f1D8_4 = mf[10];


                        double f1D2 = f2D1_1 + +f1D2_2 + f1D2_3 + f1D2_4;
                        double f1D4 = f2D3_1 + f1D4_2 + f1D4_3 + f1D4_4;
                        double f1D6 = f2D5_1 + f1D6_2 + f1D6_3 + f1D6_4;
                        double f1D8 = f2D7_1 + f1D8_2 + f1D8_3 + f1D8_4;

                        mf[2] = DoubleUtility.IsZero(f1D2) ? 0.0 : f1D2;
                        mf[4] = DoubleUtility.IsZero(f1D4) ? 0.0 : f1D4;
                        mf[8] = DoubleUtility.IsZero(f1D6) ? 0.0 : f1D6;
                        mf[10] = DoubleUtility.IsZero(f1D8) ? 0.0 : f1D8;
                    }
                    break;
                case GlobalDOF.RZ:
                    double wIR;
                    double wIR3;
                    // Bending about Z uses inertia sampled at the start, the third points and the
                    // end, and solves with the mFEFC coefficients set at the top.
                    if (isFullLength)
                    {
                        wIR = member.AdjIz(0);
                        wIR1 = member.AdjIz(1);
                        wIR2 = member.AdjIz(2);
                        wIR3 = member.AdjIz(3);
                    }
                    else
                    {
                        wIR = GetSubSecInertia(pos_1, Cartesian.Z, 1.0);
                        wIR1 = GetSubSecInertia((2 * pos_1 + pos_2) / 3, Cartesian.Z, 1.0);
                        wIR2 = GetSubSecInertia((pos_1 + 2 * pos_2) / 3, Cartesian.Z, 1.0);
                        wIR3 = GetSubSecInertia(pos_2, Cartesian.Z, 1.0);
                        L = pos_2 - pos_1;
                    }
                    for (int i = 0; i < NUMPTDATA; i++)
                    {
                        double pt = mIntegrationLocations[i];
                        // This is the RY quadrature, except that I(x) is the cubic through the
                        // four samples at 0, L/3, 2L/3 and L. At x = 0 it gives wIR, and at x = L
                        // its coefficients collapse to wIR3.
                        firstIntegral += mIntegrationWeight[i] *
                            ((((wy1 + wy2) * ((L * pt / 2 + L / 2)) / 2 - wy1 * (L * pt / 2 + L / 2) - (wy2 - wy1) * System.Math.Pow((L *
                            pt / 2 + L / 2), 2) / L / 2) / (wIR + (2 * wIR3 - 11 * wIR + 18 * wIR1 - 9 * wIR2) / L * (L * pt / 2 + L / 2) / 2 -
                            (4.5 * (5 * wIR1 - 2 * wIR + wIR3 - 4 * wIR2) / (L * L)) * System.Math.Pow((L * pt / 2 + L / 2), 2) +
                            (4.5 * (-3 * wIR2 - wIR + wIR3 + 3 * wIR1) / (L * L * L)) * System.Math.Pow((L * pt / 2 + L / 2), 3))));
                        secondIntegral += mIntegrationWeight[i] *
                            ((((wy1 + wy2) * ((L * pt / 2 + L / 2)) / 2 - wy1 * (L * pt / 2 + L / 2) - (wy2 - wy1) * System.Math.Pow((L *
                            pt / 2 + L / 2), 2) / L / 2) * (L * pt / 2 + L / 2) / (wIR + (2 * wIR3 - 11 * wIR + 18 * wIR1 - 9 * wIR2) / L * (L * pt / 2 + L / 2) / 2
                            - (4.5 * (5 * wIR1 - 2 * wIR + wIR3 - 4 * wIR2) / (L * L)) * System.Math.Pow((L * pt / 2 + L / 2), 2) +
                            (4.5 * (-3 * wIR2 - wIR + wIR3 + 3 * wIR1) / (L * L * L)) * System.Math.Pow((L * pt / 2 + L / 2), 3))));
                    }
                    firstIntegral *= L / 2;
                    secondIntegral *= L / 2;
                    // This is the RY Cramer's-rule solve, here with the mFEFC coefficients.
                    theta1 = (-fi12 * firstIntegral + secondIntegral * fi02) / (-fi11 * fi02 + fi12 * fi01);
                    theta2 = (-fi11 * firstIntegral + secondIntegral * fi01) / (-fi11 * fi02 + fi12 * fi01);

                    // The end shears form an equal and opposite DY pair, and the moments go to the
                    // RZ entries 5 and 11.
                    double FY1 = -(wy1 + wy2) / 2 + (theta1 + theta2) / L;
                    double FX2 = -FY1;
                    if (isFullLength)
                    {
                        mf[1] = DoubleUtility.IsZero(FY1) ? 0.0 : FY1;
                        mf[5] = DoubleUtility.IsZero(theta1) ? 0.0 : theta1;
                        mf[7] = DoubleUtility.IsZero(FX2) ? 0.0 : FX2;
                        mf[11] = DoubleUtility.IsZero(theta2) ? 0.0 : theta2;
                    }
                    else
                    {
                        // Partial length: DY point loads and RZ point moments are applied at the
                        // segment ends and summed over the four calls.
                        TaperedBeamConcentratedFEF(GlobalDOF.DY, FY1, pos_1);
                        double f1D1_1 = mf[1];
                        double f1D5_1 = mf[5];
                        double f1D7_1 = mf[7];
                        double f1D11_1 = mf[11];


                        TaperedBeamConcentratedFEF(GlobalDOF.DY, FX2, pos_2);
                        double f1D2_2 = mf[1];
                        double f1D4_2 = mf[5];
                        double f1D6_2 = mf[7];
                        double f1D8_2 = mf[11];

                        TaperedBeamConcentratedFEF(GlobalDOF.RZ, theta1, pos_1);
                        double f1D2_3 = mf[1];
                        double f1D4_3 = mf[5];
                        double f1D6_3 = mf[7];
                        double f1D8_3 = mf[11];

                        TaperedBeamConcentratedFEF(GlobalDOF.RZ, theta2, pos_2);
                        double f1D2_4 = mf[1];
                        double f1D4_4 = mf[5];
                        double f1D6_4 = mf[7];
                        double f1D8_4 = mf[11];


                        double f1D2 = f1D1_1 + +f1D2_2 + f1D2_3 + f1D2_4;
                        double f1D4 = f1D5_1 + f1D4_2 + f1D4_3 + f1D4_4;
                        double f1D6 = f1D7_1 + f1D6_2 + f1D6_3 + f1D6_4;
                        double f1D8 = f1D11_1 + f1D8_2 + f1D8_3 + f1D8_4;

                        mf[1] = DoubleUtility.IsZero(f1D2) ? 0.0 : f1D2;
                        mf[5] = DoubleUtility.IsZero(f1D4) ? 0.0 : f1D4;
                        mf[7] = DoubleUtility.IsZero(f1D6) ? 0.0 : f1D6;
                        mf[11] = DoubleUtility.IsZero(f1D8) ? 0.0 : f1D8;
                    }
                    break;
                default:
                    // Any other direction reaches Check.ConditionCheck with false; if that
                    // returns, mf stays all zero.
                    Check.ConditionCheck(false);
                    break;
            }
        }

        /// <summary>
        /// Multiplies FEF_in by mSemiRigidCorrection, a flat row-major NUMPTDATA×NUMPTDATA matrix,
        /// and writes the product to FEF_out. The matrix is built from kLocal on first use; if it
        /// is still null after that, FEF_out is left as it was.
        /// </summary>
        private void ModifyFEFForSemiRigidEnds(double[] FEF_in, double[] FEF_out)
        {
            if (mSemiRigidCorrection == null)
            {
                SetupSemiRigidEndMatrix(kLocal, null, null);
            }

            if (mSemiRigidCorrection != null)
            {
                // The product goes into a temporary array first, so FEF_in and FEF_out may be the
                // same array without later rows reading inputs that were already replaced.
                double[] tempf = new double[NUMPTDATA];
                for (int i = 0; i < NUMPTDATA; i++)
                {
                    tempf[i] = 0.0;
                    for (int j = 0; j < NUMPTDATA; j++)
                    {
					    // Row i, column j sits at i·NUMPTDATA + j; e.g. row 1, column 2 is index
					    // NUMPTDATA + 2.
					    tempf[i] += FEF_in[j] * mSemiRigidCorrection[i * NUMPTDATA + j];
                    }
                }

                for (int i = 0; i < NUMPTDATA; i++)
                {
                    FEF_out[i] = tempf[i];
                }
            }
        }
        #endregion

        #region CalculateMass
        /// <summary>
        /// Fills m with 78 values: the upper triangle of the 12×12 end-DOF mass matrix, row by row.
        /// Entry (i, j) with i ≤ j sits at 12·i − i·(i − 1)/2 + (j − i); e.g. (1, 5) is 16 and (5,
        /// 11) is 56.
        /// </summary>
        public virtual void CalculateMass()
        {
            // Rigid links and drag struts carry no mass, so the loop clears NUMPTDATA·(NUMPTDATA +
            // 1)/2 packed entries and returns.
            if (member.IsARigidLink || member.IsADragStrut)
            {
                for (int i = 0; i < NUMPTDATA * (NUMPTDATA + 1) / 2; i++)
                {
                    m[i] = 0.0;
                }
                return;
            }

            // Tapered members get the tapered consistent matrix, so mbUseLumpedMass is consulted
            // only for prismatic members.
            if (member.IsTapered)
            {
                TaperedConsistentBeamMass();
                return;
            }

            if (!mbUseLumpedMass)
            {
                StandardConsistentBeamMass();
            }
            else
            {
                StandardLumpedBeamMass();
            }
        }

        /// <summary>
        /// Consistent mass for a member whose area varies between the end values w01 and w02 and
        /// whose torsion constant is sampled at four points. With equal end areas A, each
        /// translational and bending term reduces to the uniform value, e.g. m[0] = ρL(A/4 + A/12)
        /// = ρAL/3 and m[16] = ρL²A(1/60 + 1/28) = 11ρAL²/210.
        /// </summary>
        private void TaperedConsistentBeamMass()
        {
            double w01 = member.AdjA(0);
            double w02 = member.AdjA(3);
            double wr1 = member.AdjJ(0);
            double wr2 = member.AdjJ(1);
            double wr3 = member.AdjJ(2);
            double wr4 = member.AdjJ(3);
            // The axial terms (0,0) at m[0], (0,6) at m[6] and (6,6) at m[57] mirror one another
            // with the end areas swapped.
            m[0] = (mlength * mRho * w02 / 12.0 + (mlength * mRho * w01 / 4.0));
            m[1] = 0.0;
            m[2] = 0.0;
            m[3] = 0.0;
            m[4] = 0.0;
            m[5] = 0.0;
            m[6] = (mlength * mRho * w02 / 12.0 + mlength * mRho * w01 / 12.0);
            m[7] = 0.0;
            m[8] = 0.0;
            m[9] = 0.0;
            m[10] = 0.0;
            m[11] = 0.0;
            // The decimal factors are fractions: 0.2857… is 2/7 and 0.0857… is 3/35, which sum to
            // 13/35 when the end areas match.
            m[12] = (0.08571428571428572 * mlength * mRho * w02 + 0.2857142857142857 * mlength * mRho * w01);
            m[13] = 0.0;
            m[14] = 0.0;
            m[15] = 0.0;
            m[16] = (Math.Pow(mlength, 2) * mRho * w02 / 60.0 + (Math.Pow(mlength, 2) * mRho * w01 / 28.0));
            m[17] = 0.0;
            m[18] = (0.06428571428571428 * mlength * mRho * w02 + 0.06428571428571428 * mlength * mRho * w01);
            m[19] = 0.0;
            m[20] = 0.0;
            m[21] = 0.0;
            m[22] = (-Math.Pow(mlength, 2) * mRho * w02 / 70.0 - (Math.Pow(mlength, 2) * mRho * w01 / 60.0));
            m[23] = (0.08571428571428572 * mlength * mRho * w02 + 0.2857142857142857 * mlength * mRho * w01);
            m[24] = 0.0;
            m[25] = (Math.Pow(mlength, 2) * mRho * w02 / 60.0 + (Math.Pow(mlength, 2) * mRho * w01 / 28.0));
            m[26] = 0.0;
            m[27] = 0.0;
            m[28] = 0.0;
            m[29] = (0.06428571428571428 * mlength * mRho * w02 + 0.06428571428571428 * mlength * mRho * w01);
            m[30] = 0.0;
            m[31] = (-Math.Pow(mlength, 2) * mRho * w02 / 70.0 - (Math.Pow(mlength, 2) * mRho * w01 / 60.0));
            m[32] = 0.0;
            // The torsional terms (3,3), (3,9) and (9,9) combine each end area with the four AdjJ
            // samples and carry mRho squared.
            m[33] = (0.09613095238095239 * mlength * mRho * mRho * w01 * wr1 + 0.003869047619047619 * mlength * mRho * mRho * w01 * wr4 -
                0.011607142857142858 * mlength * mRho * mRho * w01 * wr3 + 0.022321428571428572 * mlength * mRho * mRho * w02 * wr3 +
                0.00744047619047619 * mlength * mRho * mRho * w02 * wr1 + (mlength * mRho * mRho * w02 * wr4 / 1120.0) + 0.05267857142857143 * mlength *
                mRho * mRho * w02 * wr2 + 0.16160714285714287 * mlength * mRho * mRho * w01 * wr2);
            m[34] = 0.0;
            m[35] = 0.0;
            m[36] = 0.0;
            m[37] = 0.0;
            m[38] = 0.0;
            m[39] = (0.00744047619047619 * mlength * mRho * mRho * w01 * wr1 + mlength * mRho * mRho * w01 * wr4 / 1120.0 + 0.022321428571428572 *
                mlength * mRho * mRho * w01 * wr3 + 0.054464285714285715 * mlength * mRho * mRho * w02 * wr3 + (mlength * mRho * mRho *
                w02 * wr1 / 672.0) + 0.006845238095238095 * mlength * mRho * mRho * w02 * wr4 + 0.020535714285714286 * mlength * mRho * mRho *
                w02 * wr2 + 0.05267857142857143 * mlength * mRho * mRho * w01 * wr2);
            m[40] = 0.0;
            m[41] = 0.0;
            m[42] = Math.Pow(mlength, 3) * mRho * w02 / 280.0 + (Math.Pow(mlength, 3) * mRho * w01 / 168.0);
            m[43] = 0.0;
            m[44] = 0.0;
            m[45] = 0.0;
            m[46] = Math.Pow(mlength, 2) * mRho * w02 / 60.0 + (Math.Pow(mlength, 2) * mRho * w01 / 70.0);
            m[47] = 0.0;
            m[48] = 0.0;
            m[49] = 0.0;
            m[50] = Math.Pow(mlength, 3) * mRho * w02 / 280.0 + (Math.Pow(mlength, 3) * mRho * w01 / 168.0);
            m[51] = 0.0;
            m[52] = (Math.Pow(mlength, 2) * mRho * w02 / 60.0 + (Math.Pow(mlength, 2) * mRho * w01 / 70.0));
            m[53] = 0.0;
            m[54] = 0.0;
            m[55] = 0.0;
            m[56] = (-Math.Pow(mlength, 3) * mRho * w02 / 280.0 - (Math.Pow(mlength, 3) * mRho * w01 / 280.0));
            m[57] = (mlength * mRho * w02 / 4.0 + (mlength * mRho * w01 / 12.0));
            m[58] = 0.0;
            m[59] = 0.0;
            m[60] = 0.0;
            m[61] = 0.0;
            m[62] = 0.0;
            m[63] = 0.2857142857142857 * mlength * mRho * w02 + 0.08571428571428572 * mlength * mRho * w01;
            m[64] = 0.0;
            m[65] = 0.0;
            m[66] = 0.0;
            m[67] = -Math.Pow(mlength, 2) * mRho * w02 / 28.0 - (Math.Pow(mlength, 2) * mRho * w01 / 60.0);
            m[68] = 0.2857142857142857 * mlength * mRho * w02 + 0.08571428571428572 * mlength * mRho * w01;
            m[69] = 0.0;
            m[70] = -Math.Pow(mlength, 2) * mRho * w02 / 28.0 - (Math.Pow(mlength, 2) * mRho * w01 / 60.0);
            m[71] = 0.0;
            m[72] = mlength * mRho * mRho * w01 * wr1 / 672.0 + 0.006845238095238095 * mlength * mRho * mRho * w01 * wr4 + 0.054464285714285715 *
                mlength * mRho * mRho * w01 * wr3 + 0.18125 * mlength * mRho * mRho * w02 * wr3 + (mlength * mRho * mRho * w02 * wr1 / 96.0)
                + 0.08958333333333333 * mlength * mRho * mRho * w02 * wr4 - (mlength * mRho * mRho * w02 * wr2 / 32.0) + 0.020535714285714286 *
                mlength * mRho * mRho * w01 * wr2;
            m[73] = 0.0;
            m[74] = 0.0;
            m[75] = Math.Pow(mlength, 3) * mRho * w02 / 168.0 + (Math.Pow(mlength, 3) * mRho * w01 / 280.0);
            m[76] = 0.0;
            m[77] = Math.Pow(mlength, 3) * mRho * w02 / 168.0 + (Math.Pow(mlength, 3) * mRho * w01 / 280.0);
        }

        private void StandardConsistentBeamMass()
        {
            // Uniform consistent mass from mAx and mRho. Its translational and bending entries
            // equal the tapered formulas with both end areas set to mAx, e.g. m[12] = 0.3714…·ρAL
            // = 13ρAL/35 and m[22] = −13ρAL²/420.
            m[0] = (mlength * mAx * mRho / 3.0);
            m[1] = 0.0;
            m[2] = 0.0;
            m[3] = 0.0;
            m[4] = 0.0;
            m[5] = 0.0;
            m[6] = (mlength * mAx * mRho / 6.0);
            m[7] = 0.0;
            m[8] = 0.0;
            m[9] = 0.0;
            m[10] = 0.0;
            m[11] = 0.0;
            m[12] = 0.37142857142857144 * mlength * mAx * mRho;
            m[13] = 0.0;
            m[14] = 0.0;
            m[15] = 0.0;
            m[16] = 0.05238095238095238 * Math.Pow(mlength, 2) * mAx * mRho;
            m[17] = 0.0;
            m[18] = 0.12857142857142856 * mlength * mAx * mRho;
            m[19] = 0.0;
            m[20] = 0.0;
            m[21] = 0.0;
            m[22] = -0.030952380952380953 * Math.Pow(mlength, 2) * mAx * mRho;
            m[23] = 0.37142857142857144 * mlength * mAx * mRho;
            m[24] = 0.0;
            m[25] = 0.05238095238095238 * Math.Pow(mlength, 2) * mAx * mRho;
            m[26] = 0.0;
            m[27] = 0.0;
            m[28] = 0.0;
            m[29] = 0.12857142857142856 * mlength * mAx * mRho;
            m[30] = 0.0;
            m[31] = -0.030952380952380953 * Math.Pow(mlength, 2) * mAx * mRho;
            m[32] = 0.0;
            // The torsional entries scale with mJx and mRho squared, using the same 1/3 and 1/6
            // split as the axial terms.
            m[33] = mlength * mAx * Math.Pow(mRho, 2) * mJx / 3.0;
            m[34] = 0.0;
            m[35] = 0.0;
            m[36] = 0.0;
            m[37] = 0.0;
            m[38] = 0.0;
            m[39] = mlength * mAx * Math.Pow(mRho, 2) * mJx / 6.0;
            m[40] = 0.0;
            m[41] = 0.0;
            m[42] = Math.Pow(mlength, 3) * mAx * mRho / 105.0;
            m[43] = 0.0;
            m[44] = 0.0;
            m[45] = 0.0;
            m[46] = 0.030952380952380953 * Math.Pow(mlength, 2) * mAx * mRho;
            m[47] = 0.0;
            m[48] = 0.0;
            m[49] = 0.0;
            m[50] = Math.Pow(mlength, 3) * mAx * mRho / 105.0;
            m[51] = 0.0;
            m[52] = 0.030952380952380953 * Math.Pow(mlength, 2) * mAx * mRho;
            m[53] = 0.0;
            m[54] = 0.0;
            m[55] = 0.0;
            m[56] = -Math.Pow(mlength, 3) * mAx * mRho / 140.0;
            m[57] = (mlength * mAx * mRho / 3.0);
            m[58] = 0.0;
            m[59] = 0.0;
            m[60] = 0.0;
            m[61] = 0.0;
            m[62] = 0.0;
            m[63] = 0.37142857142857144 * mlength * mAx * mRho;
            m[64] = 0.0;
            m[65] = 0.0;
            m[66] = 0.0;
            m[67] = -0.05238095238095238 * Math.Pow(mlength, 2) * mAx * mRho;
            m[68] = 0.37142857142857144 * mlength * mAx * mRho;
            m[69] = 0.0;
            m[70] = -0.05238095238095238 * Math.Pow(mlength, 2) * mAx * mRho;
            m[71] = 0.0;
            m[72] = mlength * mAx * Math.Pow(mRho, 2) * mJx / 3.0;
            m[73] = 0.0;
            m[74] = 0.0;
            m[75] = Math.Pow(mlength, 3) * mAx * mRho / 105.0;
            m[76] = 0.0;
            m[77] = Math.Pow(mlength, 3) * mAx * mRho / 105.0;
        }

        /// <summary>
        /// 集中质量
        /// </summary>
        private void StandardLumpedBeamMass()
        {
            // Half of ρAL goes on each translational diagonal: (0,0), (1,1) and (2,2) at 0, 12 and
            // 23, and (6,6), (7,7) and (8,8) at 57, 63 and 68. All rotational and coupling entries
            // are zero; e.g. L = 2, A = 0.01 and ρ = 7850 give 78.5 per entry.
            m[0] = mlength * mAx * mRho / 2.0;
            m[1] = 0.0;
            m[2] = 0.0;
            m[3] = 0.0;
            m[4] = 0.0;
            m[5] = 0.0;
            m[6] = 0.0;
            m[7] = 0.0;
            m[8] = 0.0;
            m[9] = 0.0;
            m[10] = 0.0;
            m[11] = 0.0;
            m[12] = mlength * mAx * mRho / 2.0;
            m[13] = 0.0;
            m[14] = 0.0;
            m[15] = 0.0;
            m[16] = 0.0;
            m[17] = 0.0;
            m[18] = 0.0;
            m[19] = 0.0;
            m[20] = 0.0;
            m[21] = 0.0;
            m[22] = 0.0;
            m[23] = mlength * mAx * mRho / 2.0;
            m[24] = 0.0;
            m[25] = 0.0;
            m[26] = 0.0;
            m[27] = 0.0;
            m[28] = 0.0;
            m[29] = 0.0;
            m[30] = 0.0;
            m[31] = 0.0;
            m[32] = 0.0;
            m[33] = 0.0;
            m[34] = 0.0;
            m[35] = 0.0;
            m[36] = 0.0;
            m[37] = 0.0;
            m[38] = 0.0;
            m[39] = 0.0;
            m[40] = 0.0;
            m[41] = 0.0;
            m[42] = 0.0;
            m[43] = 0.0;
            m[44] = 0.0;
            m[45] = 0.0;
            m[46] = 0.0;
            m[47] = 0.0;
            m[48] = 0.0;
            m[49] = 0.0;
            m[50] = 0.0;
            m[51] = 0.0;
            m[52] = 0.0;
            m[53] = 0.0;
            m[54] = 0.0;
            m[55] = 0.0;
            m[56] = 0.0;
            m[57] = mlength * mAx * mRho / 2.0;
            m[58] = 0.0;
            m[59] = 0.0;
            m[60] = 0.0;
            m[61] = 0.0;
            m[62] = 0.0;
            m[63] = mlength * mAx * mRho / 2.0;
            m[64] = 0.0;
            m[65] = 0.0;
            m[66] = 0.0;
            m[67] = 0.0;
            m[68] = mlength * mAx * mRho / 2.0;
            m[69] = 0.0;
            m[70] = 0.0;
            m[71] = 0.0;
            m[72] = 0.0;
            m[73] = 0.0;
            m[74] = 0.0;
            m[75] = 0.0;
            m[76] = 0.0;
            m[77] = 0.0;
        }

        #endregion
    }
}
