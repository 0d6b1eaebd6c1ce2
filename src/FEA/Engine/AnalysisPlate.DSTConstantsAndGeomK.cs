/*
 * Builds a symmetric 9x9 stiffness-type matrix for a three-node triangular plate element.
 * DSTConstants turns the nodal coordinates, nu and h into eighteen constants that depend on
 * geometry. DSTGeomK takes those constants and nine nodal values in force, and integrates bᵀ·d·b
 * over the triangle at three sample points. The two methods must be called in that order with the
 * same x and y arrays. DSTGeomK relies on DSTGMatrix to fill the 2x9 matrix b from those constants
 * at each point.
 */
using System;

namespace IXRARIX.FEA.Engine
{
    public partial class AnalysisPlate : EngineObject
    {
        // Helper function to calculate DST constants
        private void DSTConstants(double[] x, double[] y, out double[] cons, double e, double nu, double h)
        {
            // Node numbering is cyclic: edge 1 joins node 0 to node 1, edge 2 joins node 1 to node
            // 2, and edge 3 joins node 2 to node 0; the digits in the difference and length names
            // follow that pairing.
            double x12, x23, x31, y12, y23, y31, l1, l2, l3, a, b, det;

            // The three x differences always sum to zero, as do the three y differences, which is
            // why det below needs only two of each.
            x12 = x[0] - x[1];
            x23 = x[1] - x[2];
            x31 = x[2] - x[0];

            y12 = y[0] - y[1];
            y23 = y[1] - y[2];
            y31 = y[2] - y[0];

            // Edge lengths; a zero-length edge makes the later inverses of l and l² infinite, so
            // every constant that uses them becomes non-finite.
            l1 = Math.Sqrt(Math.Pow(x12, 2) + Math.Pow(y12, 2));
            l2 = Math.Sqrt(Math.Pow(x23, 2) + Math.Pow(y23, 2));
            l3 = Math.Sqrt(Math.Pow(x31, 2) + Math.Pow(y31, 2));

            // Mean edge length, the single size measure of the element used in b.
            a = (l1 + l2 + l3) / 3;
            // Algebraically 0.2·h²·(1+ν)/((1−ν²)·a²) reduces to 0.2·h²/((1−ν)·a²). Example: h =
            // 0.1 and ν = 0.3 on the unit right triangle (a ≈ 1.138) give b ≈ 0.0022.
            b = 0.2 * Math.Pow(h, 2) / (1 - Math.Pow(nu, 2)) * (1 + nu) / Math.Pow(a, 2);

            // Twice the signed area of the triangle. For nodes (0,0), (1,0), (0,1) it is 0·0 −
            // (−1)(1) = 1; it is positive for counter-clockwise order and zero when the nodes are
            // collinear.
            det = x31 * y12 - x12 * y31;

            // The products and quotients below are shared subterms, each computed once and reused
            // across several of the polynomials.
            double y23Sq = y23 * y23;
            double x23y31 = x23 * y31;
            double l1Sq = l1 * l1;
            double invL1Sq = 1 / l1Sq;
            double x12y12_L1 = x12 * invL1Sq * y12;
            double x12x23y12y31_L1h = x23y31 * x12y12_L1 / 2;
            double y12y23 = y23 * y12;
            double y31Sq = y31 * y31;
            double l3Sq = l3 * l3;
            double invL3Sq = 1 / l3Sq;
            double y31Sq_L3 = y31Sq * invL3Sq;
            double dblY12y23y31Sq_L3 = 2 * y12y23 * y31Sq_L3;
            double y12Sq = y12 * y12;
            double y12Sqy23 = y23 * y12Sq;
            double y31_L1 = y31 * invL1Sq;
            double dblY12Sqy23y31_L1 = 2 * y12Sqy23 * y31_L1;
            double nuX23 = nu * x23;
            double nuX23y12 = nuX23 * y12;
            double x31y31_L3 = x31 * invL3Sq * y31;
            double nuX23x31y12y31_L3h = nuX23y12 * x31y31_L3 / 2;
            double nuX12 = nu * x12;
            double nuX12y23 = nuX12 * y23;
            double x31_L1 = x31 * invL1Sq;
            double x31y12_L1 = x31_L1 * y12;
            double nuX12x31y12y23_L1h = nuX12y23 * x31y12_L1 / 2;
            double nuX12x23y31Sq_L3 = nuX23 * x12 * y31Sq * invL3Sq;
            double nuX23x31y12Sq_L1 = nuX23 * y12Sq * x31 * invL1Sq;
            double x12y23 = x12 * y23;
            double x12x31y12y23_L1h = x12y23 * x31y12_L1 / 2;
            double x23x31 = x23 * x31;
            double y12_L3 = y12 * invL3Sq;
            double y12y31_L3 = y12_L3 * y31;
            double x23x31y12y31_L3h = x23x31 * y12y31_L3 / 2;
            double x23Sq = x23 * x23;
            double x12_L3 = x12 * invL3Sq;
            double x12x23y31Sq_L3 = x23 * y31Sq * x12_L3;
            double nuX12x23 = nuX23 * x12;
            double nuX12x23y12y31_L1h = nuX12x23 * y31_L1 * y12 / 2;
            double x12x31y23y31_L3h = x12y23 * x31y31_L3 / 2;
            double y12Sq_L1 = y12Sq * invL1Sq;
            double x23x31y12Sq_L1 = x23x31 * y12Sq_L1;
            double nuX12x31y23y31_L3h = nuX12y23 * x31y31_L3 / 2;
            double nuX23Sq = nu * x23Sq;
            // poly0 to poly5 feed cons[0] to cons[5], and poly9 to poly14 feed cons[9] to
            // cons[14]; cons[6..8] and cons[15..17] are formed inline at the end.
            double poly0 = -2 * y23Sq - x12x23y12y31_L1h - dblY12y23y31Sq_L3 - dblY12Sqy23y31_L1 - nuX23x31y12y31_L3h
                - nuX12x31y12y23_L1h + nuX12x23y31Sq_L3 + nuX23x31y12Sq_L1 - x12x31y12y23_L1h - x23x31y12y31_L3h
                - x23Sq - x12x23y31Sq_L3 - nuX12x23y12y31_L1h - x12x31y23y31_L3h - x23x31y12Sq_L1 - nuX12x31y23y31_L3h + nuX23Sq;
            // Every constant is divided by det², so reversing the node order, which flips the sign
            // of det, leaves the constants unchanged; collinear nodes give det = 0 and an infinite
            // scale.
            double detSq = det * det;
            double invDetSq = 1 / detSq;
            double l2Sq = l2 * l2;
            double invL2Sq = 1 / l2Sq;
            double x31_L2 = x31 * invL2Sq;
            double nuX23x31y12y23_L2h = nuX23y12 * x31_L2 * y23 / 2;
            double x12_L2 = x12 * invL2Sq;
            double x12x23y23y31_L2h = x23y31 * x12_L2 * y23 / 2;
            double y12y23Sq = y23Sq * y12;
            double y31_L2 = y31 * invL2Sq;
            double dblY12y23Sqy31_L2 = 2 * y12y23Sq * y31_L2;
            double nuX12x23y23y31_L2h = nuX12x23 * y31_L2 * y23 / 2;
            double y12_L2 = y12 * invL2Sq;
            double y12y23_L2 = y12_L2 * y23;
            double x23x31y12y23_L2h = x23x31 * y12y23_L2 / 2;
            double x12x31y23Sq_L2 = x12 * y23Sq * x31_L2;
            double nuX12x31y23Sq_L2 = nuX12 * y23Sq * x31 * invL2Sq;
            double x31Sq = x31 * x31;
            double nuX31Sq = nu * x31Sq;
            double poly1 = -nuX23x31y12y23_L2h - x23x31y12Sq_L1 - x12x23y23y31_L2h - dblY12y23Sqy31_L2 - nuX12x23y23y31_L2h
                - nuX12x23y12y31_L1h - x23x31y12y23_L2h - dblY12Sqy23y31_L1 - x12x31y23Sq_L2 + nuX23x31y12Sq_L1 - 2 * y31Sq
                + nuX12x31y23Sq_L2 - x31Sq + nuX31Sq - x12x31y12y23_L1h - nuX12x31y12y23_L1h - x12x23y12y31_L1h;
            double x12Sq = x12 * x12;
            double nuX12Sq = nu * x12Sq;
            double poly2 = -2 * y12Sq - x12x31y23y31_L3h - nuX12x23y23y31_L2h - nuX12x31y23y31_L3h - nuX23x31y12y31_L3h
                - x12x23y23y31_L2h - dblY12y23y31Sq_L3 + nuX12x23y31Sq_L3 - x23x31y12y31_L3h - dblY12y23Sqy31_L2
                - x12x23y31Sq_L3 - x23x31y12y23_L2h + nuX12x31y23Sq_L2 + nuX12Sq - x12Sq - nuX23x31y12y23_L2h - x12x31y23Sq_L2;
            double nuX12x31Sqy23_L3h = nuX12 * y23 * x31Sq * invL3Sq / 2;
            double x12x23x31y31_L3 = x23y31 * x12_L3 * x31;
            double x12Sqy31_L1 = x12Sq * y31 * invL1Sq;
            double nuX12Sqx23y31_L1h = nuX23 * x12Sqy31_L1 / 2;
            double nuX23x31Sqy12_L3h = nuX23 * y12 * x31Sq * invL3Sq / 2;
            double x31y23 = y23 * x31;
            double nuX12Sqx31y23_L1h = nuX12Sq * x31y23 * invL1Sq / 2;
            double x12Sq_L1 = x12Sq * invL1Sq;
            double x12Sqx23y31_L1h = x23y31 * x12Sq_L1 / 2;
            double nuX12x23x31y12_L1 = nuX23y12 * x31_L1 * x12;
            double x31y12y23y31_L3 = y12y23 * x31y31_L3;
            double dblX31y12y23y31_L3 = 2 * x31y12y23y31_L3;
            double x12x23x31y12_L1 = x23x31 * x12y12_L1;
            double nuX12x23x31y31_L3 = nuX12x23 * x31y31_L3;
            double x12Sqx31y23_L1h = x12Sq * y23 * x31_L1 / 2;
            double x31Sq_L3 = x31Sq * invL3Sq;
            double x12x31Sqy23_L3h = x12y23 * x31Sq_L3 / 2;
            double x12y12y23y31_L1 = y12y23 * y31_L1 * x12;
            double dblX12y12y23y31_L1 = 2 * x12y12y23y31_L1;
            double x23x31Sqy12_L3h = x23 * x31Sq * y12_L3 / 2;
            double nuX23y23 = nuX23 * y23;
            double x23y23 = x23 * y23;
            double poly3 = nuX12x31Sqy23_L3h + x12x23x31y31_L3 + nuX12Sqx23y31_L1h + nuX23x31Sqy12_L3h + nuX12Sqx31y23_L1h
                + x12Sqx23y31_L1h - nuX12x23x31y12_L1 + dblX31y12y23y31_L3 + x12x23x31y12_L1 - nuX12x23x31y31_L3
                + x12Sqx31y23_L1h + x12x31Sqy23_L3h + dblX12y12y23y31_L1 + x23x31Sqy12_L3h + nuX23y23 + x23y23;
            double x23y12y23y31_L2 = y12y23 * y31_L2 * x23;
            double dblX23y12y23y31_L2 = 2 * x23y12y23y31_L2;
            double x12y31 = x12 * y31;
            double nuX12x23Sqy31_L2h = nuX23Sq * x12y31 * invL2Sq / 2;
            double x23Sqx31y12_L2h = x23Sq * x31 * y12_L2 / 2;
            double x12x23Sqy31_L2h = x23Sq * y31 * x12_L2 / 2;
            double nuX31 = nu * x31;
            double nuX31y31 = nuX31 * y31;
            double x31y12 = y12 * x31;
            double nuX23Sqx31y12_L2h = nuX23Sq * x31y12 * invL2Sq / 2;
            double x23x31_L2 = x31_L2 * x23;
            double nuX12x23x31y23_L2 = nuX12y23 * x23x31_L2;
            double x12x23x31y23_L2 = x12y23 * x23x31_L2;
            double x31y31 = x31 * y31;
            double poly4 = dblX23y12y23y31_L2 + nuX12x23Sqy31_L2h + x23Sqx31y12_L2h + x12x23Sqy31_L2h + nuX31y31
                + nuX23Sqx31y12_L2h + x12Sqx23y31_L1h - nuX12x23x31y23_L2 + dblX12y12y23y31_L1 + nuX12Sqx23y31_L1h
                + nuX12Sqx31y23_L1h - nuX12x23x31y12_L1 + x12x23x31y12_L1 + x12Sqx31y23_L1h + x12x23x31y23_L2 + x31y31;
            double nuX12y12 = nuX12 * y12;
            double x12y12 = x12 * y12;
            double poly5 = -nuX12x23x31y31_L3 + nuX12y12 + x23x31Sqy12_L3h + dblX31y12y23y31_L3 + nuX23x31Sqy12_L3h
                + x12x31Sqy23_L3h + dblX23y12y23y31_L2 + nuX12x31Sqy23_L3h + x23Sqx31y12_L2h + x12x23x31y31_L3
                + nuX12x23Sqy31_L2h + x12x23x31y23_L2 + x12y12 + x12x23Sqy31_L2h + nuX23Sqx31y12_L2h - nuX12x23x31y23_L2;
            // invL1, invL2 and invL3 are first-power inverses of the edge lengths; terms built
            // from them appear only in the inline expressions for cons[6..8] and cons[15..17].
            double invL2 = 1 / l2;
            double y23_r2 = y23 * invL2;
            double y23y31 = y31 * y23;
            double y12y31 = y31 * y12;
            double x23_r2 = x23 * invL2;
            double x12x31 = x31 * x12;
            double x12x23 = x12 * x23;
            double y12y23_r2 = y12y23 * invL2;
            double invL3 = 1 / l3;
            double x23y12 = x23 * y12;
            double y31_r3 = y31 * invL3;
            double x31_r3 = x31 * invL3;
            double y12y31_r3 = y12y31 * invL3;
            double invL1 = 1 / l1;
            double y12y31_r1 = y12y31 * invL1;
            double y12_r1 = y12 * invL1;
            double x12_r1 = x12 * invL1;
            // Shared subterms for poly9 to poly14, built again from the inverses of the squared
            // lengths.
            double nuX31y12Sqy23_L1h = nuX31 * y12Sqy23 * invL1Sq / 2;
            double x23y12y31Sq_L3h = x23y12 * y31Sq_L3 / 2;
            double dblX12x23x31y12_L1 = 2 * x12x23x31y12_L1;
            double x12y23y31Sq_L3h = x12y23 * y31Sq_L3 / 2;
            double x23y12Sqy31_L1h = x23y31 * y12Sq_L1 / 2;
            double nuX23y12y31Sq_L3h = nuX23 * y12 * y31Sq * invL3Sq / 2;
            double nuX23y12Sqy31_L1h = nuX23 * y31 * y12Sq * invL1Sq / 2;
            double dblX12x23x31y31_L3 = 2 * x12x23x31y31_L3;
            double x31y12Sqy23_L1h = x31y23 * y12Sq_L1 / 2;
            double nuX12y23y31Sq_L3h = nuX12 * y23 * y31Sq * invL3Sq / 2;
            double nuX31y12y23y31_L3 = nuX31 * y23 * y12y31_L3;
            double nuY23 = nu * y23;
            double nuX12y12y23y31_L1 = nuY23 * y31 * x12y12_L1;
            double poly9 = -nuX23y23 - nuX31y12Sqy23_L1h - x12y12y23y31_L1 - x23y12y31Sq_L3h - dblX12x23x31y12_L1
                - x12y23y31Sq_L3h - x23y12Sqy31_L1h - x31y12y23y31_L3 - nuX23y12y31Sq_L3h - nuX23y12Sqy31_L1h
                - dblX12x23x31y31_L3 - x31y12Sqy23_L1h - nuX12y23y31Sq_L3h - x23y23 + nuX31y12y23y31_L3 + nuX12y12y23y31_L1;
            double nuX23y12y23y31_L2 = nuX23 * y31 * y12y23_L2;
            double nuX31y12y23Sq_L2h = nuX31 * y12y23Sq * invL2Sq / 2;
            double nuX12y23Sqy31_L2h = nuX12 * y31 * y23Sq * invL2Sq / 2;
            double y23Sq_L2 = y23Sq * invL2Sq;
            double x12y23Sqy31_L2h = x12y31 * y23Sq_L2 / 2;
            double dblX12x23x31y23_L2 = 2 * x12x23x31y23_L2;
            double x31y12y23Sq_L2h = x31y12 * y23Sq_L2 / 2;
            double poly10 = -nuX31y31 - x12y12y23y31_L1 - x23y12Sqy31_L1h + nuX23y12y23y31_L2 - x31y12Sqy23_L1h
                - nuX31y12y23Sq_L2h - nuX23y12Sqy31_L1h - nuX12y23Sqy31_L2h - dblX12x23x31y12_L1 - x23y12y23y31_L2
                - nuX31y12Sqy23_L1h - x12y23Sqy31_L2h + nuX12y12y23y31_L1 - dblX12x23x31y23_L2 - x31y12y23Sq_L2h - x31y31;
            double poly11 = -x12y12 + nuX23y12y23y31_L2 - x31y12y23Sq_L2h - x23y12y31Sq_L3h - nuX12y23Sqy31_L2h
                - nuX12y12 - x23y12y23y31_L2 + nuX31y12y23y31_L3 - x31y12y23y31_L3 - nuX23y12y31Sq_L3h - x12y23Sqy31_L2h
                - dblX12x23x31y31_L3 - dblX12x23x31y23_L2 - nuX12y23y31Sq_L3h - nuX31y12y23Sq_L2h - x12y23y31Sq_L3h;
            double dblX12Sqx23x31_L1 = 2 * x23x31 * x12Sq_L1;
            double dblX12x23x31Sq_L3 = 2 * x12x23 * x31Sq_L3;
            double nuX12Sqy23y31_L1 = nuY23 * x12Sqy31_L1;
            double nuX31Sqy12y23_L3 = nuX31Sq * y12y23 * invL3Sq;
            double x12Sqy23y31_L1 = y23y31 * x12Sq_L1;
            double x31Sqy12y23_L3 = y12y23 * x31Sq_L3;
            double poly12 = 2 * x23Sq + dblX12Sqx23x31_L1 + nuX12x31y23y31_L3h + x12x31y12y23_L1h + dblX12x23x31Sq_L3
                + nuX12x23y12y31_L1h - nu * y23Sq + x12x23y12y31_L1h + nuX12x31y12y23_L1h + x12x31y23y31_L3h
                - nuX12Sqy23y31_L1 - nuX31Sqy12y23_L3 + x12Sqy23y31_L1 + x23x31y12y31_L3h + x31Sqy12y23_L3
                + nuX23x31y12y31_L3h + y23Sq;
            double x23Sq_L2 = x23Sq * invL2Sq;
            double x23Sqy12y31_L2 = y12y31 * x23Sq_L2;
            double nuX23Sqy12y31_L2 = nuX23Sq * y12y31 * invL2Sq;
            double dblX12x23Sqx31_L2 = 2 * x12x31 * x23Sq_L2;
            double poly13 = 2 * x31Sq + x12Sqy23y31_L1 + nuX12x31y12y23_L1h + x23x31y12y23_L2h + x12x23y12y31_L1h
                + x23Sqy12y31_L2 + x12x31y12y23_L1h + x12x23y23y31_L2h - nuX12Sqy23y31_L1 - nuX23Sqy12y31_L2 + y31Sq
                + nuX23x31y12y23_L2h + nuX12x23y12y31_L1h + nuX12x23y23y31_L2h + dblX12Sqx23x31_L1 + dblX12x23Sqx31_L2
                - nu * y31Sq;
            double poly14 = -nu * y12Sq + 2 * x12Sq + x12x31y23y31_L3h + y12Sq + x23Sqy12y31_L2 + x23x31y12y31_L3h
                + nuX23x31y12y31_L3h + x23x31y12y23_L2h - nuX23Sqy12y31_L2 + x31Sqy12y23_L3 + x12x23y23y31_L2h
                + nuX23x31y12y23_L2h + nuX12x31y23y31_L3h + nuX12x23y23y31_L2h + dblX12x23x31Sq_L3 + dblX12x23Sqx31_L2
                - nuX31Sqy12y23_L3;

            // Constants Calculation
            cons = new double[18];
            // cons is always freshly allocated with 18 entries. The first nine carry the factor
            // −2b/det² and the last nine +2b/det², so all eighteen scale linearly with b and
            // therefore with h².
            cons[0] = -2 * b * poly0 * invDetSq;
            cons[1] = -2 * b * poly1 * invDetSq;
            cons[2] = -2 * b * poly2 * invDetSq;
            cons[3] = -2 * b * poly3 * invDetSq;
            cons[4] = -2 * b * poly4 * invDetSq;
            cons[5] = -2 * b * poly5 * invDetSq;
            // cons[6], cons[7] and cons[8] each divide by exactly one edge length to the first
            // power: l2, l3 and l1 respectively.
            cons[6] = -2 * b * (-x31y12 * y23_r2 - x12y31 * y23_r2 - nuX12 * y23y31 * invL2 + 4 * y12y31 * x23_r2
                                + 2 * x12x31 * x23_r2 - 2 * nuX31 * x12x23 * invL2 - nuX31 * y12y23_r2) * invDetSq;
            cons[7] = -2 * b * (-2 * nuX23 * x12x31 * invL3 - x23y12 * y31_r3 + 2 * x12x23 * x31_r3 + 4 * y12y23 * x31_r3
                                - nuX12 * y23y31 * invL3 - nuX23 * y12y31_r3 - x12y23 * y31_r3) * invDetSq;
            cons[8] = -2 * b * (-nuX23 * y12y31_r1 - nuX31 * y12y23 * invL1 - 2 * nuX23 * x12x31 * invL1 - x23y31 * y12_r1
                                - x31y23 * y12_r1 + 2 * x23x31 * x12_r1 + 4 * y23y31 * x12_r1) * invDetSq;
            cons[9] = 2 * b * poly9 * invDetSq;
            cons[10] = 2 * b * poly10 * invDetSq;
            cons[11] = 2 * b * poly11 * invDetSq;
            cons[12] = 2 * b * poly12 * invDetSq;
            cons[13] = 2 * b * poly13 * invDetSq;
            cons[14] = 2 * b * poly14 * invDetSq;
            // cons[15], cons[16] and cons[17] likewise divide by l2, l3 and l1 respectively.
            cons[15] = 2 * b * (x23x31 * y12 * invL2 + x23y31 * x12 * invL2 + nuX23 * x31y12 * invL2 - 2 * y12y23 * y31 * invL2
                                + nuX23 * x12y31 * invL2 + 2 * nu * y31 * y12y23_r2 - 4 * x12y23 * x31 * invL2) * invDetSq;
            cons[16] = 2 * b * (-4 * x23y31 * x12 * invL3 + 2 * nuY23 * y12y31_r3 + nuX23 * x31y12 * invL3 + x23x31 * y12 * invL3
                                + x12y23 * x31_r3 + nuX12 * x31y23 * invL3 - 2 * y12y23 * y31_r3) * invDetSq;
            cons[17] = 2 * b * (nuX23 * x12y31 * invL1 + x12y23 * x31 * invL1 + 2 * nuY23 * y12y31_r1 - 4 * x23x31 * y12_r1
                                + nuX12 * x31y23 * invL1 - 2 * y12y23 * y31 * invL1 + x23y31 * x12_r1) * invDetSq;
        }

        // Subroutine for calculating stiffness matrix components
        private void DSTGeomK(double[,] kg, double[] x, double[] y, double[] constants, double[] force)
        {
            // kg must be at least 9x9, and constants must come from DSTConstants for the same x
            // and y. force holds three values per node: node 0 at indices 0–2, node 1 at 3–5, node
            // 2 at 6–8.
            int i, j, k;
            double f;
            double[,] b = new double[2, 9];
            double[,] d = new double[2, 2];
            double c, a;
            // Quadrature weights of one third per sample point; multiplied by f below, they sum to
            // the element area.
            double[] r = new double[3] { 0.3333333333333330, 0.3333333333333330, 0.3333333333 };
            // Area coordinates of the three sample points, which are the edge midpoints. k = 0
            // lies midway between nodes 1 and 2, k = 1 between nodes 0 and 2, and k = 2 between
            // nodes 0 and 1.
            double[] n = new double[3] { 0.0, 0.5, 0.5 };
            double[] m = new double[3] { 0.5, 0.0, 0.5 };
            double[] l = new double[3] { 0.5, 0.5, 0.0 };

            // Only the lower triangle (row ≥ column) is cleared and accumulated; the upper
            // triangle is overwritten by the mirror step at the end.
            for (i = 0; i < 9; i++)
            {
                for (j = i; j < 9; j++)
                {
                    kg[j, i] = 0.0;
                }
            }

            // Half of det from DSTConstants, that is, the signed area: 0.5 for nodes (0,0), (1,0),
            // (0,1). Clockwise node order makes it negative and flips the sign of the whole
            // matrix.
            f = ((y[0] - y[1]) * (x[2] - x[0]) - (y[2] - y[0]) * (x[0] - x[1])) / 2;

            // Calculate stiffness matrix
            for (k = 0; k < 3; k++)
            {
                // u, v and w are recomputed at each sample point from the three nodal triples in
                // force.
                double u, v, w;

                // Linear interpolation of the nodal values to the sample point; at k = 0, u is the
                // average of force[3] and force[6].
                u = n[k] * force[0] + m[k] * force[3] + l[k] * force[6];
                v = n[k] * force[1] + m[k] * force[4] + l[k] * force[7];
                w = n[k] * force[2] + m[k] * force[5] + l[k] * force[8];

                // d is symmetric, with the third component w in both off-diagonal places.
                d[0, 0] = u;
                d[0, 1] = w;
                d[1, 0] = w;
                d[1, 1] = v;

                // DSTGMatrix overwrites b at each sample point, so only the current point's values
                // are used in the loops below.
                DSTGMatrix(b, x, y, n[k], m[k], l[k], constants);

                for (i = 0; i < 9; i++)
                {
                    // c and a are the two entries of d times column i of b; using d[1,0] in place
                    // of d[0,1] relies on d being symmetric.
                    c = b[0, i] * d[0, 0] + b[1, i] * d[1, 0];
                    a = b[0, i] * d[1, 0] + b[1, i] * d[1, 1];

                    for (j = i; j < 9; j++)
                    {
                        // Adds column j of b dotted with that product, weighted by f·r[k], which
                        // builds the lower half of bᵀ·d·b integrated over the triangle.
                        kg[j, i] += (c * b[0, j] + a * b[1, j]) * f * r[k];
                    }
                }
            }

            // Copies each lower entry kg[i,j] into the upper entry kg[j,i], so the returned matrix
            // is fully symmetric.
            for (i = 1; i < 9; i++)
            {
                for (j = 0; j < i; j++)
                {
                    kg[j, i] = kg[i, j];
                }
            }
        }
    }
}
