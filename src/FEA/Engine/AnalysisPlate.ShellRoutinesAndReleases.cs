/*
 * Element-level routines for a three- or four-node shell plate: transverse shear recovery,
 * equivalent thermal and pressure loads, Allman membrane stiffness and stresses, four-node
 * tributary weights, and condensation of released degrees of freedom. GetIntegrationPoints turns
 * area coordinates into points that Membrane3B and MembraneTriangleK pass to AllmanBMatrix, and
 * ShellPressure samples Shapef at tabulated points. CalculateTributaryAreas feeds Calwei, which
 * uses PlanarShape and PlanarJacobian. SetReleaseFlags builds the shared mReleaseIndex,
 * ReleasekModification condenses the stiffness matrix with it, and ReleasefModification then
 * applies the stored factors to a force vector. Several routines add into caller arrays with +=,
 * so those arrays must start at zero.
 */
namespace IXRARIX.FEA.Engine
{
    using IXRARIX.Core.Engineering;
    using IXRARIX.Core.Engineering.MeshResults;
    using IXRARIX.Core.Geometry;
    using IXRARIX.Core.Interfaces;
    using IXRARIX.Core.Utility;
    using System;
    using System.Collections.Generic;
    using IXRARIX.FEA.Model;
    using System.Linq;

    /// <summary>
    /// This is a 4 noded plate.
    /// </summary>
    public partial class AnalysisPlate : EngineObject
    {
        /// <summary>
        /// Recovers transverse shear values from nine nodal bending displacements (three per node).
        /// THICK_DST writes two values to shears and THICK_XU writes six. For THICK_XU, kXu must
        /// hold two rows of at least eleven coefficients: nine nodal terms and two internal terms.
        /// </summary>
        private void ShellShears(double[] xt, double[] yt, double[] tt, double e, double nu, double[] disp, double[] shears, ETPlateBendingFormulation bendingType, double[,] kXu)
        {
            int i;

            double[,] b = new double[2, 9];
            double[] kd = new double[18];

            // A single mean thickness is used for the whole element, for example (9 + 10 + 11) / 3
            // = 10.
            double t = (tt[0] + tt[1] + tt[2]) / 3.0;

            // The shear rigidity is 5/6 times the shear modulus e / (2(1 + nu)) times the
            // thickness. For e = 200000, nu = 0.3 and t = 10, that is 0.8333 × 76923 × 10 ≈
            // 641026.
            double c = 0.83333333 * e / 2.0 * t / (1 + nu);
            double[] disptmp = new double[11];

            double[] m = new double[6];
            double[,] g = new double[2, 11];

            // Only the nine nodal values are copied. Slots 9 and 10 stay zero unless the THICK_XU
            // branch solves for them.
            for (int n = 0; n < 9; n++)
            {
                disptmp[n] = disp[n];
            }

            //Make up for the mis-arrangement of meff
            if (bendingType == ETPlateBendingFormulation.THICK_DST)
            {
                // For each node, the rotation pair (a, b) in slots 1-2, 4-5 and 7-8 becomes (b,
                // −a). A node holding (w, 1, 2) becomes (w, 2, −1).
                double tmp = -disptmp[1];
                disptmp[1] = disptmp[2];
                disptmp[2] = tmp;

                tmp = -disptmp[4];
                disptmp[4] = disptmp[5];
                disptmp[5] = tmp;

                tmp = -disptmp[7];
                disptmp[7] = disptmp[8];
                disptmp[8] = tmp;
            }

            // The same rigidity is used in both directions. g row 0 scales the first B row and g
            // row 1 scales the second.
            double c1 = c;
            double c2 = c;

            //Shear and bendings
            if (bendingType == ETPlateBendingFormulation.THICK_DST)
            {
                // kd is replaced by the array DSTConstants returns through out, and DSTBsMatrix
                // then reads it. The earlier allocation is never used.
                DSTConstants(xt, yt, out kd, e, nu, t);
                DSTBsMatrix(b, xt, yt, kd, nu, t);

                for (i = 0; i < 9; i++)
                {
                    g[0, i] = c1 * b[0, i];
                    g[1, i] = c2 * b[1, i];
                }

                // Each shear value is the dot product of its scaled B row with the nine rearranged
                // displacements.
                for (i = 0; i < 9; i++)
                {
                    m[0] += g[0, i] * disptmp[i];
                    m[1] += g[1, i] * disptmp[i];
                }
            }
            else if (bendingType == ETPlateBendingFormulation.THICK_XU)
            {
                // Modified five-node thick plate element (Xu, CAS 2000, 76(4), 453-465)with extra internal DOF.
                double[,] bu = new double[3, 11];
                double[,] gu = new double[2, 11];

                // det is the twice-signed-area expression built from these coordinate differences.
                // The element is only accepted when the resulting area is positive.
                double x32 = xt[0] - xt[1];
                double y32 = xt[2] - xt[0];
                double x13 = yt[0] - yt[1];
                double y13 = yt[2] - yt[0];
                double det = y32 * x13 - x32 * y13;
                double area = 0.5 * det;

                Check.ConditionCheck(area > 0);

                double tmp1 = 0;
                double tmp2 = 0;

                // These two sums are the nodal parts of the two condition rows kXu[0,·]·d and
                // kXu[1,·]·d. They feed the 2×2 solve for the internal terms.
                for (int kk = 0; kk < 9; kk++)
                {
                    tmp1 = tmp1 + kXu[0, kk] * disptmp[kk];
                    tmp2 = tmp2 + kXu[1, kk] * disptmp[kk];
                }

                double kxb4 = kXu[0, 9];
                double kxb5 = kXu[0, 10];
                double kyb4 = kXu[1, 9];
                double kyb5 = kXu[1, 10];

                // The internal terms come from solving tmp1 + kxb4·b4 + kxb5·b5 = 0 and tmp2 +
                // kyb4·b4 + kyb5·b5 = 0. The code eliminates b4 first, so it needs a positive kxb4
                // and a nonzero reduced pivot. If either fails, slots 9 and 10 stay zero.
                if (kxb4 > 0.0 && kyb5 - kyb4 * kxb5 / kxb4 != 0.0)
                {
                    // The first equation gives b4 in terms of b5. Substituting into the second
                    // gives b5 = (−tmp2 + kyb4·tmp1/kxb4) / (kyb5 − kyb4·kxb5/kxb4). b4 is then
                    // recovered from the first equation.
                    double b5 = (-tmp2 + kyb4 / kxb4 * tmp1) / (kyb5 - kyb4 * kxb5 / kxb4);
                    double b4 = (-tmp1 - kxb5 * b5) / kxb4;
                    disptmp[9] = b4;
                    disptmp[10] = b5;
                }

                // This overload is given the area, the coordinates, the fixed point (1, 0, 0) and
                // a true flag. It fills bu and gu with 11 columns so the two internal terms take
                // part.
                ShellB(bu, gu, area, xt, yt, 1.0, 0.0, 0.0, true);
                for (i = 0; i < 11; i++)
                {
                    g[0, i] = c1 * gu[0, i];
                    g[1, i] = c2 * gu[1, i];
                }

                // The same two dot products are added into all three slots of each half. m[0..2]
                // therefore end up equal, and so do m[3..5].
                for (int ll = 0; ll < 3; ll++)
                {
                    for (i = 0; i < 11; i++)
                    {
                        m[ll] += g[0, i] * disptmp[i];
                        m[ll + 3] += g[1, i] * disptmp[i];
                    }
                }
            }
            else if (bendingType == ETPlateBendingFormulation.QUAD_SALI)
            {
                Check.ConditionCheck(false);
            }

            // Only the THICK_XU branch fills all six entries of m. The other formulations copy
            // just the first two.
            if (bendingType != ETPlateBendingFormulation.THICK_XU)
            {
                shears[0] = m[0];
                shears[1] = m[1];
            }
            else
            {
                for (int j = 0; j < 6; j++)
                {
                    shears[j] = m[j];
                }
            }
        }

        /// <summary>
        /// Builds an 18-entry equivalent load vector for a uniform temperature temp and a
        /// through-thickness difference dtemp on a triangle. Membrane terms come from Membrane3B
        /// and bending terms from ShellB, each placed at slots given by the shelltp_imemb and
        /// shelltp_ibend tables.
        /// </summary>
        private void Shelltp(double[] x, double[] y, double[] t, double[] v, double temp, double dtemp, double alpha, double e, double nu)
        {
            double[,] b = new double[3, 9];
            double r, t_st, f;

            // v is cleared here because the bending loop below adds into it.
            for (int i = 0; i < 18; i++)
            {
                v[i] = 0.0;
            }

            // r is the signed triangle area, positive when the corners run counter-clockwise. For
            // (0,0), (1,0), (0,1) it is 0.5.
            r = (x[1] * y[2] - x[2] * y[1] + x[2] * y[0] - x[0] * y[2] + x[0] * y[1] - x[1] * y[0]) / 2.0;
            t_st = (t[0] + t[1] + t[2]) / 3.0;
            // f is the membrane thermal stress under equal expansion in both in-plane directions,
            // divided by (1 − nu) as for biaxial plane stress.
            f = (temp * alpha * e) / (1 - nu);
            Membrane3B(b, x, y);

            for (int i = 0; i < 9; i++)
            {
                // Only the first two B rows are added because the thermal strain is equal in x and
                // y and has no shear part. Each term is then scaled by area and mean thickness.
                v[shelltp_imemb[i]] = (b[0, i] + b[1, i]) * f * r * t_st;
            }

            for (int i = 0; i < 4; i++)
            {
                // The thickness at each of the four sample points is interpolated linearly from
                // the corner thicknesses using the tabulated area coordinates.
                t_st = shelltp_locn1[i] * t[0] + shelltp_locn2[i] * t[1] + shelltp_locn3[i] * t[2];
                // The bending stress uses half the thickness times the temperature difference as
                // its strain scale.
                f = (dtemp * t_st / 2) * alpha * e / (1 - nu);

                // m is the resulting moment per unit length, −f·t²/6.
                double m = -f * t_st * t_st / 6;
                ShellB(b, x, y, shelltp_locn1[i], shelltp_locn2[i], shelltp_locn3[i]);
                for (int j = 0; j < 9; j++)
                {
                    // The first two B rows are weighted by the moment, the area and the tabulated
                    // point weight, then added into the bending slots.
                    v[shelltp_ibend[j]] = v[shelltp_ibend[j]] + (b[0, j] * m + b[1, j] * m) * r * shelltp_weig[i];
                }
            }
        }

        /// <summary>
        /// Adds the four-point weighted sum of Allman B matrices into b, transposed from 9×3 to
        /// 3×9. The weights sum to 1 (−9/16 + 3 × 0.5208333 = 1.0), so b becomes a weighted average
        /// of B over the triangle. b must start at zero.
        /// </summary>
        private static void Membrane3B(double[,] b, double[] x, double[] y)
        {
            int nip = 4;
            // Four-point triangle rule: the centroid (1/3, 1/3) with a negative weight, plus three
            // interior points.
            double[] wei = new double[] { -9.0 / 16.0, 0.520833333333334, 0.520833333333334, 0.520833333333334 };
            double[] rg = new double[] { 1d / 3, 3d / 5, 1d / 5, 1d / 5 };
            double[] sg = new double[] { 1d / 3, 1d / 5, 1d / 5, 3d / 5 };
            double[] gpx = new double[nip];
            double[] gpy = new double[nip];
            double xnod;
            double ynod;

            // This area is passed to GetIntegrationPoints, which scales the area-coordinate map
            // with it.
            double area = Linalg.TriangleArea(x, y);

            for (int ip = 0; ip < nip; ip++)
            {
                xnod = 0.0;
                ynod = 0.0;
                // A nonzero status means the mapped point could not be formed or fell outside the
                // corners' bounding box.
                if (GetIntegrationPoints(x, y, rg[ip], sg[ip], area, ref xnod, ref ynod) > 0)
                {
                    throw new IXRARIXException("Couldn't get integration points.");
                }
                gpx[ip] = xnod;
                gpy[ip] = ynod;
            }

            // ba is created fresh for each point because AllmanBMatrix returns without writing
            // when the area is not positive. A fresh array then contributes zeros rather than the
            // previous point's values.
            for (int ip = 0; ip < nip; ip++)
            {
                double[,] ba = new double[9, 3];
                AllmanBMatrix(ba, x, y, gpx[ip], gpy[ip]);
                for (int n = 0; n < 9; n++)
                {
                    for (int i = 0; i < 3; i++)
                    {
                        b[i, n] += ba[n, i] * wei[ip];
                    }
                }
            }
        }

        /// <summary>
        /// Integrates a linearly varying pressure p over the triangle against the bending shape
        /// functions from Shapef, using seven tabulated points. Results go into r at the 1-based
        /// slots given by ibend.
        /// </summary>
        private void ShellPressure(double[] x, double[] y, double[] p, int[] ibend, double[] r, ETPlateBendingFormulation bendingType)
        {
            double[] n0 = new double[9];

            //Area of triangle (divided by 2)
            double area = (x[1] * y[2] - x[2] * y[1] + x[2] * y[0] - x[0] * y[2] + x[0] * y[1] - x[1] * y[0]) / 2.0;

            //Edge length and some constants
            double v1 = x[0];
            double v2 = x[1];
            double v3 = x[2];
            double w1 = y[0];
            double w2 = y[1];
            double w3 = y[2];
            // Squared edge lengths feed the psi ratios used by Shapef's non-THICK_XU branch. For
            // an equilateral triangle all three lengths are equal, so every psi is zero.
            double l12 = Math.Sqrt(Math.Pow(v3 - v2, 2) + Math.Pow(w3 - w2, 2));
            double l31 = Math.Sqrt(Math.Pow(v1 - v3, 2) + Math.Pow(w1 - w3, 2));
            double l23 = Math.Sqrt(Math.Pow(v2 - v1, 2) + Math.Pow(w2 - w1, 2));

            double psi1 = (Math.Pow(l23, 2) - Math.Pow(l31, 2)) / Math.Pow(l12, 2);
            double psi2 = (Math.Pow(l12, 2) - Math.Pow(l23, 2)) / Math.Pow(l31, 2);
            double psi3 = (Math.Pow(l31, 2) - Math.Pow(l12, 2)) / Math.Pow(l23, 2);

            // beta and gamma are the usual coordinate differences of the triangle (y and x
            // differences between the other two corners). Shapef combines them with its h, k and q
            // terms.
            double beta1 = w2 - w3;
            double beta2 = w3 - w1;
            double beta3 = w1 - w2;

            double gamma1 = v3 - v2;
            double gamma2 = v1 - v3;
            double gamma3 = v2 - v1;

            double[] xc = new double[3];
            double[] yc = new double[3];
            // Coordinates are shifted so the centroid is the origin. Only Shapef's THICK_XU branch
            // reads these shifted values.
            double xmean = (x[0] + x[1] + x[2]) / 3;
            double ymean = (y[0] + y[1] + y[2]) / 3;
            for (int i = 0; i < 3; i++)
            {
                xc[i] = x[i] - xmean;
                yc[i] = y[i] - ymean;
            }

            // r is cleared because the quadrature loop below only adds into it.
            for (int i = 0; i < 18; i++)
            {
                r[i] = 0.0;
            }

            for (int ii = 0; ii < 7; ii++)
            {
                // The tables hold 1-based positions into shellPressure_locn. Subtracting 1 turns
                // them into array indices, and each point's three area coordinates come from that
                // table.
                int locn1 = shellPressure_locn1[ii] - 1;
                int locn2 = shellPressure_locn2[ii] - 1;
                int locn3 = shellPressure_locn3[ii] - 1;

                // The pressure at the sample point is interpolated linearly from the three corner
                // pressures using the same area coordinates.
                double ptmp = shellPressure_locn[locn1] * p[0] + shellPressure_locn[locn2] * p[1] + shellPressure_locn[locn3] * p[2];

                Shapef(shellPressure_locn[locn1], shellPressure_locn[locn2], shellPressure_locn[locn3],
                        beta1, beta2, beta3, gamma1, gamma2, gamma3,
                        psi1, psi2, psi3, n0, bendingType, xc, yc);

                for (int i = 0; i < 9; i++)
                {
                    // The ibend entries are 1-based as well, hence the −1.
                    r[ibend[i] - 1] += n0[i] * ptmp * area * shellPressure_weig[ii];
                }
            }
        }

        /// <summary>
        /// Fills n with nine bending shape-function values at area coordinates (L1, L2, L3): one
        /// displacement and two rotation entries per node. b, c and u take the beta, gamma and psi
        /// values from ShellPressure. xc and yc are read only for THICK_XU.
        /// </summary>
        private void Shapef(double L1, double L2, double L3, double b1, double b2, double b3,
                    double c1, double c2, double c3,
                    double u1, double u2, double u3, double[] n, ETPlateBendingFormulation bendingType, double[] xc, double[] yc)
        {
            //Setup the shape functions for a triangle for DKT.

            double l123, l13_2, l12_3, l312, l12_32, l123_2;
            double f1, f2, f3;
            double h1, h2;
            double k1, k2, k3;
            double q1, q2;

            // THICK_XU uses linear displacement functions plus quadratic rotation terms built from
            // centroid-relative coordinates.
            if (bendingType == ETPlateBendingFormulation.THICK_XU)
            {
                double x1 = xc[0];
                double x2 = xc[1];
                double x3 = xc[2];
                double y1 = yc[0];
                double y2 = yc[1];
                double y3 = yc[2];

                n[0] = L1;
                n[3] = L2;
                n[6] = L3;
                n[1] = 0.5 * L1 * ((x1 * (L1 - 1) + x2 * L2 + x3 * L3));
                n[4] = 0.5 * L2 * ((x2 * (L2 - 1) + x1 * L1 + x3 * L3));
                n[7] = 0.5 * L3 * ((x3 * (L3 - 1) + x1 * L1 + x2 * L2));
                n[2] = 0.5 * L1 * ((y1 * (L1 - 1) + y2 * L2 + y3 * L3));
                n[5] = 0.5 * L2 * ((y2 * (L2 - 1) + y1 * L1 + y3 * L3));
                n[8] = 0.5 * L3 * ((y3 * (L3 - 1) + y1 * L1 + y2 * L2));

                //Swap the rotations.
                double swap = -n[1];
                // This applies the same (a, b) → (b, −a) swap that ShellShears applies to
                // THICK_DST displacements, so rotation slots line up with the other ordering.
                n[1] = n[2];
                n[2] = swap;
                swap = -n[4];
                n[4] = n[5];
                n[5] = swap;
                swap = -n[7];
                n[7] = n[8];
                n[8] = swap;

                return;
            }

            // The products below are reused across several terms. At corner 1 (L1 = 1, L2 = L3 =
            // 0) every product is zero.
            l123 = L1 * L2;
            l13_2 = L3 * L1;
            l12_3 = L1 * L1 * L2;
            f1 = 1 + 3 * u3;
            f2 = l123 * L3 * (3 * (1 - u3) * L1 - f1 * L2 + f1 * L3);
            l312 = L3 * L3 * L1;
            f1 = 1 + 3 * u2;
            f3 = l123 * L3 * (3 * (1 - u2) * L3 - f1 * L1 + f1 * L2);
            h1 = l312 + f3 / 2 - l13_2;
            h2 = l12_3 + f2 / 2;
            l123_2 = L2 * L3;
            l12_32 = L2 * L2 * L3;
            f1 = 1 + 3 * u1;
            k1 = l123 * L3 * (3 * (1 - u1) * L2 - f1 * L3 + f1 * L1);
            k2 = l12_3 + f2 / 2 - l123;
            k3 = l12_32 + k1 / 2;
            q1 = l12_32 + k1 / 2 - l123_2;
            q2 = l312 + f3 / 2;

            // At corner 1 this gives n[0] = 1 and all other entries zero. Each displacement
            // function equals 1 at its own node, and the rotation functions vanish at the corners.
            n[0] = L1 - l123 + l13_2 + 2 * l12_3 + f2 - 2 * l312 - f3;
            n[1] = -b2 * h1 - b3 * h2;
            n[2] = -c2 * h1 - c3 * h2;
            n[3] = L2 - l123_2 + l123 + 2 * l12_32 + k1 - 2 * l12_3 - f2;
            n[4] = -b3 * k2 - b1 * k3;
            n[5] = -c3 * k2 - c1 * k3;
            n[6] = L3 - l13_2 + l123_2 + 2 * l312 + f3 - 2 * l12_32 - k1;
            n[7] = -b1 * q1 - b2 * q2;
            n[8] = -c1 * q1 - c2 * q2;
        }

        /// <summary>
        /// Fills a 9×3 Allman membrane B matrix at point (x, y). Rows are (u, v, drilling rotation)
        /// for each of the three nodes, and columns are the three in-plane strain components.
        /// </summary>
        private static void AllmanBMatrix(double[,] BMat, double[] xL, double[] yL, double x, double y)
        {
            // If the corners run clockwise or are collinear, the method returns before writing
            // anything. BMat keeps whatever it held, which is zero for a freshly created array.
            double enclosedArea = (xL[1] * yL[2] - xL[2] * yL[1] + xL[2] * yL[0] - xL[0] * yL[2] + xL[0] * yL[1] - xL[1] * yL[0]) / 2.0;
            if (enclosedArea <= 0)
            {
                return;
            }

            double x1 = xL[0];
            double y1 = yL[0];
            double x2 = xL[1];
            double y2 = yL[1];
            double x3 = xL[2];
            double y3 = yL[2];

            // The denominator is twice the signed area, so z = 1/A. For the unit right triangle (A
            // = 0.5), z = 2.
            double z = 2 / (x2 * y3 + x1 * y2 + x3 * y1 - x2 * y1 - x3 * y2 - x1 * y3);
            // b_i and a_i are each divided by 2 to give p_i and q_i, the x and y derivatives of
            // the linear area coordinate L_i. For the unit right triangle, p1 = −1 and q1 = −1.
            double b1 = z * (y2 - y3);
            double p1 = b1 * 0.5;
            double a1 = z * (x3 - x2);
            double q1 = a1 * 0.5;
            double dy1 = -y + y1;
            double dx1 = x - x1;
            double b2 = z * (y3 - y1);
            double p2 = b2 * 0.5;
            double a2 = z * (x1 - x3);
            double q2 = a2 * 0.5;
            double dy2 = -y + y2;
            double dx2 = x - x2;
            double b3 = z * (y1 - y2);
            double p3 = b3 * 0.5;
            double a3 = z * (x2 - x1);
            double q3 = a3 * 0.5;
            double dy3 = -y + y3;
            double dx3 = x - x3;

            // The u and v rows take the standard constant-strain form.
            BMat[0, 0] = p1;
            BMat[0, 1] = 0f;
            BMat[0, 2] = q1;
            BMat[1, 0] = 0f;
            BMat[1, 1] = q1;
            BMat[1, 2] = p1;
            // Drilling-rotation rows vary linearly with the offset from node i to the evaluation
            // point. At node i itself both offsets are zero, so that row is zero there.
            BMat[2, 0] = b1 * dy1 * 0.25;
            BMat[2, 1] = a1 * dx1 * 0.25;
            BMat[2, 2] = a1 * dy1 * 0.25 + b1 * dx1 * 0.25;
            BMat[3, 0] = p2;
            BMat[3, 1] = 0f;
            BMat[3, 2] = q2;
            BMat[4, 0] = 0f;
            BMat[4, 1] = q2;
            BMat[4, 2] = p2;
            BMat[5, 0] = b2 * dy2 * 0.25;
            BMat[5, 1] = a2 * dx2 * 0.25;
            BMat[5, 2] = a2 * dy2 * 0.25 + b2 * dx2 * 0.25;
            BMat[6, 0] = p3;
            BMat[6, 1] = 0f;
            BMat[6, 2] = q3;
            BMat[7, 0] = 0f;
            BMat[7, 1] = q3;
            BMat[7, 2] = p3;
            BMat[8, 0] = b3 * dy3 * 0.25;
            BMat[8, 1] = a3 * dx3 * 0.25;
            BMat[8, 2] = a3 * dy3 * 0.25 + b3 * dx3 * 0.25;
        }

        /// <summary>
        /// Shape functions and derivatives at a point (x,y) inside the triangle.
        /// </summary>
        /// <param name="plate">The enabling reference plate.</param>
        /// <param name="x">The x local coordinate for the plate.</param>
        /// <param name="y">The y local coordinate for the plate.</param>
        /// <returns>An array of shape functions and (u, w) first derivatives.</returns>
        public static double[][] N_Allman(Point3D[] plate, double x, double y)
        {
            // Only three purely planar local points are accepted. Checking happens through the
            // Debugging asserts.
            Debugging.AssertObject(plate, "plate sent to N_Allman");
            Debugging.AssertCondition(plate.Length == 3, "plate should be a triangle in N_Allman");
            Debugging.AssertCondition(plate.All(z => z.AreXYOnly()), "local, xy, points only in N_Allman");

            // The area is computed once and passed to each Allman helper.
            double area = TriangleInterpolation.Area(plate);

            double[][] Nx = new double[2][];
            // Row 0 places AllmanN values in the u slots and the AllmanN…wX terms in the rotation
            // slots. The v slots are zero.
            Nx[0] = new double[]{
                // N1u    N1v  N1w  N2u    N2v  N2w  N3u  N3v  N3w
                AllmanN1(plate, x, y, area), 0d, AllmanN1wX(plate, x, y, area),
                AllmanN2(plate, x, y, area), 0d, AllmanN2wX(plate, x, y, area),
                AllmanN3(plate, x, y, area), 0d, AllmanN3wX(plate, x, y, area)};

            // Row 1 mirrors row 0 for v, using the AllmanN…wY terms.
            Nx[1] = new double[]{
                // N1u    N1v  N1w  N2u    N2v  N2w  N3u  N3v  N3w
                0d, AllmanN1(plate, x, y, area), AllmanN1wY(plate, x, y, area),
                0d, AllmanN2(plate, x, y, area), AllmanN2wY(plate, x, y, area),
                0d, AllmanN3(plate, x, y, area), AllmanN3wY(plate, x, y, area)};

            return Nx;
        }

        /// <summary>
        /// Ignores the two coordinates and returns the first corner's thickness. thick[2] is never
        /// read.
        /// </summary>
        private double interpTriangleThickness(double[] thick, double UnnamedParameter1, double UnnamedParameter2)
        {
            // Only the first two corner thicknesses are compared, using DoubleUtility.Equals.
            Check.ConditionCheck(DoubleUtility.Equals(thick[1], thick[0]));
            return thick[0];
        }

        /// <summary>
        /// Adds a 9×9 Allman membrane stiffness into s by four-point integration of
        /// Bᵀ·C·B·area·thickness·weight. s must start at zero. Returns 1 if an integration point
        /// fails, possibly after s has been partly filled, and 0 otherwise.
        /// </summary>
        private int MembraneTriangleK(double[] x, double[] y, double[] tt, double e, double nu, double[,] s)
        {
            int nip;
            double xnod;
            double ynod;
            double[] wf;
            double[] rg;
            double[] sg;
            double[] g1 = new double[4];
            double[] g2 = new double[4];
            double[,] b = new double[9, 3];
            double[,] cmat = new double[3, 3];
            double Area;

            //Set the 3x3 [C] matrix
            cmat[0, 0] = e / (1.0 - Math.Pow(nu, 2.0));
            // This is the plane-stress constitutive matrix. For nu = 0.3, cmat[0,0] = E/0.91 ≈
            // 1.099E and cmat[1,0] ≈ 0.330E.
            cmat[1, 1] = cmat[0, 0];
            cmat[1, 0] = nu * cmat[0, 0];
            cmat[0, 1] = cmat[1, 0];
            // The shear term reduces to E/(2(1 + nu)), which is ≈ 0.385E for nu = 0.3.
            cmat[2, 2] = e / (1.0 - Math.Pow(nu, 2.0)) * (1.0 - nu) / 2.0;
            cmat[0, 2] = 0.0;
            cmat[1, 2] = 0.0;
            cmat[2, 0] = 0.0;
            cmat[2, 1] = 0.0;

            // This uses the same four-point rule as Membrane3B, with weights summing to 1.
            nip = 4;
            wf = new double[] { -9.0 / 16.0, 0.520833333333334, 0.520833333333334, 0.520833333333334 };
            rg = new double[] { 1.0 / 3.0, 3.0 / 5.0, 1.0 / 5.0, 1.0 / 5.0 };
            sg = new double[] { 1.0 / 3.0, 1.0 / 5.0, 1.0 / 5.0, 3.0 / 5.0 };

            // Area scales both the point mapping and each quadrature contribution.
            Area = Linalg.TriangleArea(x, y);

            for (int ip = 0; ip < nip; ip++)
            {
                xnod = 0.0;
                ynod = 0.0;
                //Get the integration point.
                if (GetIntegrationPoints(x, y, rg[ip], sg[ip], Area, ref xnod, ref ynod) > 0)
                {
                    // Returning on failure stops stiffness accumulation. All points are mapped
                    // before any stiffness is added.
                    return 1;
                }

                g1[ip] = xnod;
                g2[ip] = ynod;
            }

            // A fresh ba for each point keeps a skipped AllmanBMatrix call from reusing the
            // previous point's B.
            for (int ip = 0; ip < nip; ip++)
            {
                double th;
                double[,] ba = new double[9, 3];
                AllmanBMatrix(ba, x, y, g1[ip], g2[ip]);
                // The thickness comes from interpTriangleThickness, which returns the first
                // corner's value for every point.
                th = interpTriangleThickness(tt, rg[ip], sg[ip]);
                for (int i = 0; i < 9; i++)
                {
                    double temp = ba[i, 0] * cmat[0, 0] + ba[i, 1] * cmat[1, 0] + ba[i, 2] * cmat[2, 0];
                    double temp2 = ba[i, 0] * cmat[0, 1] + ba[i, 1] * cmat[1, 1] + ba[i, 2] * cmat[2, 1];
                    double temp3 = ba[i, 0] * cmat[0, 2] + ba[i, 1] * cmat[1, 2] + ba[i, 2] * cmat[2, 2];
                    // Only the lower triangle (j ≥ i) is accumulated here.
                    for (int j = i; j < 9; j++)
                    {
                        s[j, i] += (temp * ba[j, 0] + temp2 * ba[j, 1] + temp3 * ba[j, 2]) * Area * th * wf[ip];
                    }
                }
            }

            // The upper triangle is copied from the lower one afterwards, which makes s symmetric.
            for (int i = 1; i < 9; i++)
            {
                for (int j = 0; j < i; j++)
                {
                    s[j, i] = s[i, j];
                }
            }

            return 0;
        }

        /// <summary>
        /// Get the integration point.
        /// </summary>
        /// <param name="x">Global x coordinate for plate - array.</param>
        /// <param name="y">Global y coordinate for plate - array.</param>
        /// <param name="r">Isoparametric quadrilateral coords.</param>
        /// <param name="s">Isoparametric quadrilateral coords.</param>
        /// <param name="A">The enclosed area.</param>
        /// <param name="xp">xp is the point in the plate.</param>
        /// <param name="yp">yp is the point in the plate.</param>
        /// <returns>Status code. 1 is for Error.</returns>
        private static int GetIntegrationPoints(double[] x, double[] y, double r, double s, double A, ref double xp, ref double yp)
        {
            // Maps a point given by the weights r and s to (xp, yp) in the triangle. Returns 1 if
            // the corners are collinear or the result falls outside the corners' bounding box.
            double temp;
            double temp2;
            double xa = x[0];
            double xb = x[1];
            double xc = x[2];
            double xmax = x.Max();
            double xmin = x.Min();
            double ya = y[0];
            double yb = y[1];
            double yc = y[2];
            double ymax = y.Max();
            double ymin = y.Min();
            // temp equals twice the signed area. For the corners (0,0), (1,0), (0,1) it is 1, and
            // with A = 0.5 the formulas give xp = r and yp = s. So (1/3, 1/3) maps to the
            // centroid.
            temp = yc * xb - xa * yc - xb * ya + xa * yb + xc * ya - xc * yb;

            // A collinear triangle is caught both by Check.ConditionCheck and by the status code
            // below.
            Check.ConditionCheck(!DoubleUtility.IsZero(temp));
            if (!DoubleUtility.IsZero(temp))
            {
                temp2 = 1.0 / temp;
                // A and temp enter together, so the mapping depends on A matching half of temp in
                // size and sign.
                xp = -(xb * ya * xa - ya * xa * xc - 2.0 * xb * r * A - 2.0 * s * A * xc - xb * xa * yc + 2.0 * xa * s * A + 2.0 * xa * r * A + xa * yb * xc + xa * xa * yc - xa * xa * yb) * temp2;
                yp = -(2.0 * r * A * ya - 2.0 * r * A * yb - xc * ya * ya + xc * ya * yb + xa * yc * ya - 2.0 * yc * s * A - yc * xb * ya + 2.0 * ya * s * A - ya * xa * yb + xb * ya * ya) * temp2;
            }
            else
            {
                return 1;
            }

            // The result is only tested against the bounding box. A point inside the box but
            // outside the triangle still passes.
            Check.ConditionCheck(xp >= xmin && xp <= xmax);
            Check.ConditionCheck(yp >= ymin && yp <= ymax);
            if (!(xp >= xmin) || !(xp <= xmax) || !(yp >= ymin) || !(yp <= ymax))
            {
                return 1;
            }

            return 0;
        }

        /// <summary>
        /// This subroutine generates the work equivalent nodal loads at the four nodes
        /// of a 4-noded quad shell element, due to a planar distributed load, t.
        /// </summary>
        /// <param name="x">Global x coordinates of the plate corners.</param>
        /// <param name="y">Global y coordinates of the plate corners.</param>
        /// <param name="t">A planar distributed load.</param>
        /// <param name="dens">Density of the plate.</param>
        /// <param name="isTriangle">Is the plate a triangle.</param>
        /// <param name="bf">The output matrix nodal load at a node.</param>
        private static void Calwei(double[] x, double[] y, double[] t, double dens, bool isTriangle, double[] bf)
        {
            // Computes four-node quadrature weights for a bilinear load t scaled by dens. For
            // triangles the fourth node coincides with the third.
            int i, j;
            double[] wei = new double[4];
            double si = 0.0;
            double eta = 0.0;
            double[] n = new double[4];
            double[] nisi = new double[4];
            double[] nieta = new double[4];
            double[] aisi = new double[4];
            double[] aieta = new double[4];
            double temp;
            double det = 0.0;
            double[,] jac = new double[2, 2];

            // A 2×2 product rule drawn from the calwei_locns and calwei_weight tables.
            for (i = 0; i < 2; i++)
            {
                si = calwei_locns[i];
                for (j = 0; j < 2; j++)
                {
                    eta = calwei_locns[j];
                    PlanarShape(si, eta, n, nisi, nieta, aisi, aieta);
                    // The load at the sample point is interpolated bilinearly from the four corner
                    // values.
                    temp = t[0] * n[0] + t[1] * n[1] + t[2] * n[2] + t[3] * n[3];
                    // det scales the sample from the reference square to the actual element. For a
                    // unit square it is 0.25 at every point.
                    PlanarJacobian(x, y, nisi, nieta, jac, ref det);
                    for (int k = 0; k < 4; k++)
                    {
                        // The four shape functions sum to 1 at every point. The four weights
                        // therefore sum to the weighted total of det × load × density over the
                        // sample points.
                        wei[k] = wei[k] + det * temp * calwei_weight[i] * calwei_weight[j] * n[k] * dens;
                    }
                }
            }

            // A triangle passed with node 4 repeated at node 3 has its fourth share folded into
            // node 3.
            if (isTriangle)
            {
                wei[2] = wei[2] + wei[3];
            }

            int nnoddd = 4;
            if (isTriangle)
            {
                nnoddd = 3;
            }

            //Assign the nodal weight to the three translational forces of each node.
            for (int node = 0; node < nnoddd; node++)
            {
                // Each node's weight is copied into the three translational slots of its six-slot
                // block. The rotational slots are left unchanged.
                int locn = node;
                for (int ii = 0; ii < 3; ii++)
                {
                    int index = node * 6 + ii;
                    bf[index] = wei[locn];
                }
            }
        }

        /// <summary>
        /// Calculates tributary areas for nodes for a provided plate.
        /// </summary>
        /// <param name="plate">The plate for which corners will be calculated.</param>
        /// <param name="areas">The calculated areas for each corner.</param>
        /// <param name="plateName">The plate name.</param>
        public static void CalculateTributaryAreas(IEnumerable<IPoint3D> plate, out double[] areas, string plateName)
        {
            // areas always has four entries, but only the first nnod are written.
            int nnod = plate.Count();
            areas = new double[4];
            double[] v1 = new double[4];
            double[] v2 = new double[4];
            double[] x = new double[4];
            double[] y = new double[4];
            double[] z = new double[4];
            double[] bf = new double[24];
            double[] tc = new double[4] { 1.0, 1.0, 1.0, 1.0 };
            double[,] tran;

            // ToArray is applied to the sequence on each access, so the points are read in
            // enumeration order.
            for (int i = 0; i < nnod; i++)
            {
                x[i] = plate.ToArray()[i].X;
                y[i] = plate.ToArray()[i].Y;
                z[i] = plate.ToArray()[i].Z;
            }

            // Repeating the third corner as the fourth turns a triangle into a degenerate quad.
            // Calwei then folds that node's share back into node 3.
            if (nnod < 4)
            {
                //Assign elements that should be zero to the third node
                x[3] = x[2];
                y[3] = y[2];
                z[3] = z[2];
            }

            tran = new double[3, 3];
            // ShellStressTrans receives the 3D corners and fills v1 and v2, which Calwei uses as
            // the planar corner coordinates.
            Linalg.ShellStressTrans(x, y, z, v1, v2, tran, 4, plateName);
            // A unit load at all corners with unit density gives each corner's share of the plate
            // area.
            Calwei(v1, v2, tc, 1.0, nnod == 3, bf);

            // The share is read from each node's first slot (i × 6). Calwei writes the same value
            // into all three translational slots.
            for (int i = 0; i < nnod; i++)
            {
                int ii = i;
                int a = 0;
                int indd = i * 6 + a;
                areas[ii] = bf[indd];
            }
        }

        /// <summary>
        /// Adds membrane stresses (three components per corner) into s, starting at 3 × node. s
        /// must start at zero.
        /// </summary>
        private void MembraneStresses(double[] x, double[] y, double E, double nu, double[] disp, double[] s, int nnod)
        {
            double[,] bs = new double[3, 12];
            int node;
            int indx = 0;
            double[,] cs = new double[3, 3];
            // This uses the same plane-stress matrix as MembraneTriangleK.
            cs[0, 0] = E / (1.0 - Math.Pow(nu, 2.0));
            cs[1, 1] = cs[0, 0];
            cs[1, 0] = nu * cs[0, 0];
            cs[0, 1] = cs[1, 0];
            cs[2, 2] = E / (1.0 - Math.Pow(nu, 2.0)) * (1.0 - nu) / 2.0;
            cs[0, 2] = 0.0;
            cs[1, 2] = 0.0;
            cs[2, 0] = 0.0;
            cs[2, 1] = 0.0;

            //Make an exception for 4 noded plates...
            if (nnod == 4)
            {
                // A quad is split into four triangles. Each triangle is made of edge (j, k) and a
                // centre point, giving edges 0-1, 1-2, 2-3 and 3-0.
                int[] nd1 = new int[4] { 0, 1, 2, 3 };
                int[] nd2 = new int[4] { 1, 2, 3, 0 };
                double[] xg = new double[3];
                double[] yg = new double[3];
                // The centre point is the average of the four corners.
                xg[2] = 0.25 * (x[0] + x[1] + x[2] + x[3]);
                yg[2] = 0.25 * (y[0] + y[1] + y[2] + y[3]);

                // The centre point's three membrane displacements are read from disp[12..14],
                // after the four corners' twelve values.
                double[] disptmp = new double[9];
                disptmp[6] = disp[12];
                disptmp[7] = disp[13];
                disptmp[8] = disp[14];

                // Each triangle takes the three displacement values of corner j and corner k from
                // disp at 3 × node.
                for (int i = 0; i < 4; i++)
                {
                    int j, k, m;
                    j = nd1[i];
                    k = nd2[i];
                    xg[0] = x[j];
                    yg[0] = y[j];
                    xg[1] = x[k];
                    yg[1] = y[k];
                    disptmp[0] = disp[j * 3 + 0];
                    disptmp[1] = disp[j * 3 + 1];
                    disptmp[2] = disp[j * 3 + 2];
                    disptmp[3] = disp[k * 3 + 0];
                    disptmp[4] = disp[k * 3 + 1];
                    disptmp[5] = disp[k * 3 + 2];

                    double[,] ba = new double[9, 3];

                    // Stress is evaluated at the triangle's two corners. r = 0 writes to corner j
                    // and r = 1 to corner k.
                    for (int r = 0; r < 2; r++)
                    {
                        if (r == 0)
                        {
                            indx = 3 * j;
                        }
                        else
                        {
                            indx = 3 * k;
                        }

                        // ba is reused for both corners. AllmanBMatrix overwrites all 27 entries
                        // whenever the sub-triangle's area is positive.
                        AllmanBMatrix(ba, xg, yg, xg[r], yg[r]);

                        for (int n = 0; n < 9; n++)
                        {
                            bs[0, n] = cs[0, 0] * ba[n, 0] + cs[0, 1] * ba[n, 1] + cs[0, 2] * ba[n, 2];
                            bs[1, n] = cs[1, 0] * ba[n, 0] + cs[1, 1] * ba[n, 1] + cs[1, 2] * ba[n, 2];
                            bs[2, n] = cs[2, 0] * ba[n, 0] + cs[2, 1] * ba[n, 1] + cs[2, 2] * ba[n, 2];
                        }

                        for (m = 0; m < 9; m++)
                        {
                            // Every corner lies on two sub-triangles, so each half-weighted
                            // contribution averages them. Corner 0, for example, is reached from
                            // edge 0-1 and from edge 3-0.
                            s[indx + 0] += bs[0, m] * disptmp[m] / 2.0;
                            s[indx + 1] += bs[1, m] * disptmp[m] / 2.0;
                            s[indx + 2] += bs[2, m] * disptmp[m] / 2.0;
                        }
                    }
                }

                return;
            }

            // For a triangle, stresses are evaluated at each of the three corners and written to
            // s[0..8] in corner order.
            for (node = 0; node < 3; node++)
            {
                double[,] ba = new double[9, 3];
                AllmanBMatrix(ba, x, y, x[node], y[node]);

                for (int n = 0; n < 9; n++)
                {
                    bs[0, n] = cs[0, 0] * ba[n, 0] + cs[0, 1] * ba[n, 1] + cs[0, 2] * ba[n, 2];
                    bs[1, n] = cs[1, 0] * ba[n, 0] + cs[1, 1] * ba[n, 1] + cs[1, 2] * ba[n, 2];
                    bs[2, n] = cs[2, 0] * ba[n, 0] + cs[2, 1] * ba[n, 1] + cs[2, 2] * ba[n, 2];
                }

                for (int mm = 0; mm < 9; mm++)
                {
                    // Here the nine displacements are used directly, in the order AllmanBMatrix
                    // expects (u, v, rotation per node).
                    s[indx + 0] += bs[0, mm] * disp[mm];
                    s[indx + 1] += bs[1, mm] * disp[mm];
                    s[indx + 2] += bs[2, mm] * disp[mm];
                }
                //Increment the index for where to put values!
                indx += 3;
            }
        }

        private void Shelltraction(double[] d1, double[] d2, bool b, double[] d3, double[] d4, double[] d5)
        {
            Check.ConditionCheck(false);
        }

        /// <summary>
        /// Bilinear shape functions on the reference square. At si = eta = 0, each ni is 0.25.
        /// </summary>
        private static void PlanarShape(double si, double eta, double[] ni, double[] nisi, double[] nieta, double[] aisi, double[] aieta)
        {
            //Shape functions and derivatives with respect to si and eta.
            ni[0] = (1.0 - si) * (1.0 - eta) / 4.0;
            ni[1] = (1.0 + si) * (1.0 - eta) / 4.0;
            ni[2] = (1.0 + si) * (1.0 + eta) / 4.0;
            ni[3] = (1.0 - si) * (1.0 + eta) / 4.0;

            // These are the derivatives with respect to si and eta. The sums over all four nodes
            // are zero.
            nisi[0] = -(1.0 - eta) / 4.0;
            nisi[1] = (1.0 - eta) / 4.0;
            nisi[2] = (1.0 + eta) / 4.0;
            nisi[3] = -(1.0 + eta) / 4.0;

            nieta[0] = -(1.0 - si) / 4.0;
            nieta[1] = -(1.0 + si) / 4.0;
            nieta[2] = (1.0 + si) / 4.0;
            nieta[3] = (1.0 - si) / 4.0;

            aisi[0] = -2.0 * si;
            aisi[1] = 0.0;
            aisi[2] = -2.0 * si;
            aisi[3] = 0.0;

            aieta[0] = 0.0;
            aieta[1] = -2.0 * eta;
            aieta[2] = 0.0;
            aieta[3] = -2.0 * eta;
        }

        /// <summary>
        /// Builds the 2×2 Jacobian from the four corner coordinates and returns its determinant
        /// through detjac.
        /// </summary>
        private static void PlanarJacobian(double[] x, double[] y, double[] nisi, double[] nieta, double[,] jac, ref double detjac)
        {
            // jac is cleared because the loop below adds into it.
            for (int i = 0; i < 2; i++)
            {
                for (int j = 0; j < 2; j++)
                {
                    jac[i, j] = 0.0;
                }
            }

            // For the unit square sampled at si = eta = 0, this gives jac = [[0.5, 0], [0, 0.5]],
            // so detjac = 0.25.
            for (int k = 0; k < 4; k++)
            {
                jac[0, 0] += nisi[k] * x[k];
                jac[0, 1] += nisi[k] * y[k];
                jac[1, 0] += nieta[k] * x[k];
                jac[1, 1] += nieta[k] * y[k];
            }

            // detjac is positive when the corners run counter-clockwise.
            detjac = jac[0, 0] * jac[1, 1] - jac[0, 1] * jac[1, 0];
        }

        /// <summary>
        /// Sets the release flags for the DOFs of this plate's 4 nodes.
        /// </summary>
        /// <returns>The number of release flags the plate has.</returns>
        private int SetReleaseFlags()
        {
            // Index for locating the global DOF value later.
            int[] releaseFlags = new int[24];
            // There are 24 slots: six per node, in the order DX, DY, DZ, RX, RY, RZ.
            for (int i = 1; i <= 24; i++)
            {
                releaseFlags[i - 1] = 0;
            }

            // For SpaceTruss, the RZ slot of each node is released. That is slot 23 only when
            // there are four nodes.
            if (theEngine.theModel.StructureType == StructureType.SpaceTruss)
            {
                releaseFlags[5] = 1;
                releaseFlags[11] = 1;
                releaseFlags[17] = 1;
                if (NodeCount == 4)
                {
                    releaseFlags[23] = 1;
                }
            }
            else if (theEngine.theModel.StructureType == StructureType.SpaceTruss)
            {
                releaseFlags[4] = 1;
                releaseFlags[10] = 1;
                releaseFlags[5] = 1;
                releaseFlags[11] = 1;
                releaseFlags[12] = 1;
                releaseFlags[17] = 1;
                if (NodeCount == 4)
                {
                    releaseFlags[18] = 1;
                    releaseFlags[23] = 1;
                }
            }

            int count1 = 0;

            // Set the release flags for the 4 nodes.
            for (int count = 0; count < NodeCount; count++)
            {
                // Setting 1 indicates a release at this location.
                if (IsReleased(count, GlobalDOF.DX))
                {
                    releaseFlags[count1] = 1;
                }

                if (IsReleased(count, GlobalDOF.DY))
                {
                    releaseFlags[count1 + 1] = 1;
                }

                if (IsReleased(count, GlobalDOF.DZ))
                {
                    releaseFlags[count1 + 2] = 1;
                }

                if (IsReleased(count, GlobalDOF.RX))
                {
                    releaseFlags[count1 + 3] = 1;
                }

                if (IsReleased(count, GlobalDOF.RY))
                {
                    releaseFlags[count1 + 4] = 1;
                }

                if (IsReleased(count, GlobalDOF.RZ))
                {
                    releaseFlags[count1 + 5] = 1;
                }

                // Each node's block starts six slots after the previous one.
                count1 += 6;
            }

            // Count the number of releases and move all to end of array.
            int count2 = 0;
            // count2 fills mReleaseIndex from slot 23 downward, and count3 fills it from slot 0
            // upward.
            int count3 = 0;
            // mReleaseIndex lists the unreleased DOF indices first, in ascending order, followed
            // by the released ones in descending order. The first released index found is placed
            // at slot 23.
            mReleaseIndex = new int[24];
            for (int i = 0; i < 24; i++)
            {
                if (releaseFlags[i] == 1)
                {
                    // With releases at 5 and 11, mReleaseIndex[23] = 5 and mReleaseIndex[22] = 11.
                    // The other 22 indices fill slots 0 through 21.
                    mReleaseIndex[23 - count2] = i;
                    count2++;
                }
                else
                {
                    mReleaseIndex[count3] = i;
                    count3++;
                }
            }

            // The returned value is the number of released DOFs, which is also the length of the
            // block at the end of mReleaseIndex.
            return count2;
        }

        /// <summary>
        /// Gets whether this DOF is released.
        /// </summary>
        /// <param name="node">The node to get the DOF of.</param>
        /// <param name="d">The DOF to check for release status.</param>
        /// <returns>Whether the DOF is released</returns>
        private bool IsReleased(int node, GlobalDOF d)
        {
            // Truss structures treat every rotational DOF as released, whatever the plate's own
            // settings.
            if (theEngine.theModel.StructureType == StructureType.SpaceTruss || theEngine.theModel.StructureType == StructureType.PlaneTruss)
            {
                if (d == GlobalDOF.RX || d == GlobalDOF.RY || d == GlobalDOF.RZ)
                {
                    return true;
                }
            }

            // All other DOFs defer to the plate's own release settings.
            return plate.IsReleased(node, d);
        }

        /// <summary>
        /// Matrix modification for stiffness matrix.
        /// </summary>
        /// <param name="nDof">Number of DOFs.</param>
        /// <param name="kmat">The stiffness matrix.</param>
        /// <param name="pivots">Pivots to fill. This is an out variable.</param>
        /// <param name="condensationFactors">Condensation factors to fill. This is an out variable.</param>
        protected void ReleasekModification(int nDof, double[,] kmat, double[] pivots, double[] condensationFactors = null)
        {
            int i;
            int j;
            int k;
            int count;
            int loc1;
            int loc2;
            double temp;
            double[] tempVec;
            // With no releases, kmat, pivots and the condensation factors are left untouched.
            if (mReleaseCount == 0)
            {
                return;
            }

            Check.NullCheck(pivots);
            // Adjustments for release DOFs
            for (count = 0; count < mReleaseCount; count++)
            {
                // Released DOFs are taken from the end of mReleaseIndex, matching the layout
                // SetReleaseFlags builds when nDof is 24.
                loc1 = nDof - 1 - count;
                j = mReleaseIndex[loc1];
                temp = kmat[j, j];
                // A diagonal whose magnitude is below 1e-10 is treated as zero. That DOF is then
                // skipped, and its condensation factors are left as they were.
                if (Math.Abs(temp) < 1.0e-10)
                {
                    temp = 0.0;
                }

                // pivots[count] holds the diagonal used for the count-th release, or zero if it
                // was skipped.
                pivots[count] = temp;
                if (temp != 0.0)
                {
                    // Column j is copied first because column j itself changes when i reaches j.
                    // Later columns must use its original values.
                    tempVec = new double[nDof];
                    loc2 = j + 1;
                    for (k = 1; k <= nDof; k++)
                    {
                        tempVec[k - 1] = kmat[k - 1, loc2 - 1];
                    }

                    for (i = 1; i <= nDof; i++)
                    {
                        // factor is row j divided by the pivot. With [[4,2],[2,3]] and j = 1, the
                        // factors are 2/3 and 1.
                        double factor = kmat[loc2 - 1, i - 1] / temp;
                        if (condensationFactors != null)
                        {
                            condensationFactors[count * nDof + i - 1] = factor;
                        }

                        for (k = 1; k <= nDof; k++)
                        {
                            // Eliminating DOF j clears its row and column. In the example, kmat
                            // becomes [[4 − 4/3, 0], [0, 0]] = [[2.667, 0], [0, 0]].
                            kmat[k - 1, i - 1] += -factor * tempVec[k - 1];
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Force vector modification to account for the modifications to the stiffness matrix.
        /// </summary>
        /// <param name="ndof">Number of DOFS.</param>
        /// <param name="localForceVec">The force vector to modify.</param>
        private void ReleasefModification(int ndof, double[] localForceVec)
        {
            int i;
            int count;
            int loc1;
            int loc2;
            if (mReleaseCount == 0)
            {
                return;
            }

            // The factors must come from ReleasekModification with the same mReleaseCount and
            // ordering.
            Check.NullCheck(mCondensationFactors);
            // Adjustments for release DOFs
            for (count = 0; count < mReleaseCount; count++)
            {
                // Releases are walked from the end of mReleaseIndex, in the same order
                // ReleasekModification used.
                loc1 = ndof - 1 - count;
                loc2 = mReleaseIndex[loc1];
                double original = localForceVec[loc2];
                // Stores the released entry's value as it stands at this step, before it is
                // eliminated.
                mOriginalF[loc2] = original;
                // Subtracts factor × the released force from every entry, mirroring the stiffness
                // elimination. Since the factor at j itself is 1, entry j drops to zero here
                // whenever its pivot was used.
                for (i = 0; i < ndof; i++)
                {
                    double condensationValue = mCondensationFactors[count * ndof + i];
                    localForceVec[i] += -condensationValue * original;
                }
            }

            // A second pass sets every released entry to zero, including any whose pivot was
            // skipped during the stiffness elimination.
            for (int j = 0; j < mReleaseCount; j++)
            {
                loc1 = ndof - 1 - j;
                loc2 = mReleaseIndex[loc1];
                localForceVec[loc2] = 0.0;
            }
        }
    }
}
