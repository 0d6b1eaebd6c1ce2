/*
 * Fills the first two rows and first nine columns of a caller-supplied matrix from the three node
 * coordinates of a triangle and an 18-entry constants array. It forms edge coordinate differences
 * and edge lengths, then builds 27 coefficient sums (bMatrix11 to bMatrix39, three rows by nine
 * columns) and one shared scalar, det. Each output entry combines one coefficient column, weighted
 * by three of the constants, divided by 4·det, and six of the nine columns also add a constant
 * directly. The method reads only its arguments and writes only into dstBs, so its results depend
 * entirely on the coordinates and on the caller filling the constants in the fixed index order
 * read below.
 */
using System;
using IXRARIX.FEA.Engine;

namespace IXRARIX.FEA.Engine
{
    public partial class AnalysisPlate : EngineObject
    {
        /// <summary>
        /// Preconditions: x and y each need at least three entries (nodes 1, 2, 3 in that order),
        /// constants needs at least eighteen, and dstBs must be at least 2 by 9, or the array
        /// accesses throw IndexOutOfRangeException. Only dstBs[0..1, 0..8] are written; any other
        /// cells of a larger array keep their previous values.
        /// </summary>
        private void DSTBsMatrix(double[,] dstBs, double[] x, double[] y, double[] constants, double nu, double h)
        {
            // Edge differences run cyclically, 1 to 2, 2 to 3, 3 to 1, so x1_2 + x2_3 + x3_1 = 0,
            // and likewise for y. For nodes (0,0), (1,0), (0,1) this gives x1_2 = -1, x2_3 = 1,
            // x3_1 = 0.
            double x1_2 = x[0] - x[1];
            double x2_3 = x[1] - x[2];
            double x3_1 = x[2] - x[0];

            // Same cyclic order as the x differences; for the example triangle y1_2 = 0, y2_3 =
            // -1, y3_1 = 1.
            double y1_2 = y[0] - y[1];
            double y2_3 = y[1] - y[2];
            double y3_1 = y[2] - y[0];

            // Each of these holds the Euclidean length of an edge, because Math.Sqrt is applied to
            // the sum of the squares. For the example triangle l12_2 = 1, l23_2 = √2 and l31_2 =
            // 1. A repeated node makes its edge length zero, and every term carrying that length
            // drops out.
            double l12_2 = Math.Sqrt(Math.Pow(x1_2, 2) + Math.Pow(y1_2, 2));
            double l23_2 = Math.Sqrt(Math.Pow(x2_3, 2) + Math.Pow(y2_3, 2));
            double l31_2 = Math.Sqrt(Math.Pow(x3_1, 2) + Math.Pow(y3_1, 2));

            // The constants are read by fixed position, so index k must hold the value the code
            // names at that slot. The array is only read here, never written.
            double P4 = constants[0];
            double q4 = constants[1];
            double r4 = constants[2];
            double t4 = constants[3];
            double ckb = constants[4];
            double q5 = constants[5];
            double r5 = constants[6];
            double t5 = constants[7];
            double p6 = constants[8];
            double q6 = constants[9];
            double r6 = constants[10];
            double t6 = constants[11];
            double r7 = constants[12];
            double r8 = constants[13];
            double r9 = constants[14];
            double r10 = constants[15];
            double q11 = constants[16];
            double r11 = constants[17];

            // The E terms are shared partial products. Many are reused by later coefficient sums,
            // sometimes several blocks further down, so a definition cannot be moved below its
            // first use or removed without breaking the later sums. For example, E212 =
            // 36·q11·y2_3·l12_2, which is -36·q11 for the example triangle.
            double E114 = q11 * y2_3;
            double E212 = 36.0 * E114 * l12_2;
            double E323 = (l12_2 * x2_3);
            double E324 = 36.0 * E323 * t5;

            double E413 = x2_3 * p6;
            double E414 = E413 * l31_2;
            double E415 = 36.0 * E414;
            double E500 = r11 * y2_3;
            double E501 = 36.0 * E500 * l31_2;
            double E502 = y1_2 * q11;
            double E503 = 54.0 * E502 * E413;
            double E504 = y1_2 * r11;
            double E505 = x2_3 * t5;
            double E506 = 54.0 * E504 * E505;
            double E507 = q11 * x3_1;
            double E508 = p6 * y2_3;
            double E509 = 54.0 * E507 * E508;
            double E510 = q11 * p6;
            double E511 = y2_3 * x1_2;
            double E512 = 54.0 * E510 * E511;
            double E513 = x3_1 * t5;
            double E514 = 54.0 * E500 * E513;
            double E515 = x1_2 * t5;
            double E516 = 54.0 * E500 * E515;
            double E517 = r11 * x2_3;
            double E518 = t5 * y3_1;
            double E519 = 54.0 * E517 * E518;
            double E520 = x2_3 * y3_1;
            double E521 = 54.0 * E510 * E520;
            // Coefficient for row 1, column 1. Its twelve terms appear again with opposite signs
            // among the column 4 and column 7 sums below.
            double bMatrix11 = E212 + E324 - E415 - E501 - E503 + E506 + E509 + E512 - E514 - E516 + E519 - E521;

            // These products set up the shared scalar det. They are also reused by the row 2 and
            // row 3 coefficient sums that follow.
            double E522 = l23_2 * x1_2;
            double E523 = p6 * l31_2;
            double E524 = y1_2 * l23_2;
            double E525 = l23_2 * l12_2;
            double E526 = x2_3 * r5;
            double E527 = q11 * y3_1;
            double E528 = E527 * l12_2;
            double E529 = l23_2 * q11;
            double E530 = y3_1 * l12_2;
            double E531 = l23_2 * r11;
            double E532 = y3_1 * x1_2;
            double E533 = E532 * t5;
            double E534 = r10 * y2_3;
            double E535 = l12_2 * l31_2;
            double E536 = r10 * y1_2;
            double E537 = l31_2 * x1_2;
            double E538 = E537 * r5;
            double E539 = l12_2 * x3_1 * t5;
            double E540 = x1_2 * p6;
            double E541 = E540 * l31_2;
            double E542 = r10 * x2_3;
            double E543 = E518 * l12_2;
            double E544 = y1_2 * x2_3;
            double E545 = r5 * r11;
            double E546 = y2_3 * l12_2;
            double E547 = x3_1 * r5;
            double E548 = E547 * q11;
            // Every term of det except 4·l23·l12·l31 contains at least one constant, so with all
            // eighteen constants zero, det = 4·l12·l23·l31. For the example triangle that is 4·√2
            // ≈ 5.657. det depends only on the geometry and on constants p6, r5, t5, q11, r10 and
            // r11.
            double det = 6.0 * E522 * E523 + 9.0 * E524 * r11 * x3_1 * t5 + 6.0 * E525 * E513 - 9.0 * E524 * E507 * p6 + 9.0 * E526 * E528 + 6.0 * E529 * E530 - 9.0 * E531 * E533 + 6.0 * E534 * E535 - 9.0 * E536 * E414 + 4.0 * E525 * l31_2 - 9.0 * E500 * E538 + 6.0 * E526 * E535 + 9.0 * E534 * E539 + 9.0 * E529 * E532 * p6 + 9.0 * E534 * E541 - 9.0 * E542 * E543 + 9.0 * E544 * E545 * l31_2 - 9.0 * E546 * E548 + 6.0 * E524 * r11 * l31_2;
            // invDet is computed once and multiplies all 27 coefficients in the final assembly.
            // Division by zero in double arithmetic does not throw, so det = 0 makes invDet
            // infinite and the assembled entries infinite or NaN.
            double invDet = 1.0 / det;

            // Terms for the row 2, column 1 coefficient. Several of them (E552, E555, E558, E559,
            // E564, E567) are used again with flipped signs in the column 4 sum.
            double E549 = 36.0 * E526 * l12_2;
            double E550 = 36.0 * E524 * r11;
            double E551 = y3_1 * l23_2;
            double E552 = 36.0 * E551 * r11;
            double E553 = 36.0 * E522 * p6;
            double E554 = x3_1 * p6;
            double E555 = 36.0 * E554 * l23_2;
            double E556 = 36.0 * E534 * l12_2;
            double E557 = 24.0 * E525;
            double E558 = 54.0 * E547 * E500;
            double E559 = 54.0 * E545 * E520;
            double E560 = x1_2 * r5;
            double E561 = 54.0 * E500 * E560;
            double E562 = 54.0 * E544 * E545;
            double E563 = 54.0 * E536 * E413;
            double E564 = 54.0 * r10 * p6 * E520;
            double E565 = 54.0 * E534 * E540;
            double E566 = x3_1 * r10;
            double E567 = 54.0 * E566 * E508;
            // Coefficient for row 2, column 1: fifteen signed terms built only from edge
            // differences, edge lengths and the constants q11, r10, r11, p6 and r5.
            double bMatrix21 = E549 + E550 + E552 + E553 + E555 + E556 + E557 - E558 + E559 - E561 + E562 - E563 - E564 + E565 + E567;

            // Terms for the row 3, column 1 coefficient. E568, E570, E573, E574, E575, E579, E580,
            // E582 and E584 return with flipped signs in the column 4 sum.
            double E568 = 36.0 * E526 * l31_2;
            double E569 = l23_2 * x3_1;
            double E570 = 36.0 * E569 * t5;
            double E571 = y2_3 * x3_1;
            double E572 = r5 * q11;
            double E573 = 54.0 * E571 * E572;
            double E574 = 54.0 * E526 * E527;
            double E575 = 24.0 * l23_2 * l31_2;
            double E576 = 36.0 * E524 * q11;
            double E577 = 54.0 * E544 * E572;
            double E578 = 54.0 * E114 * E560;
            double E579 = 54.0 * E534 * E513;
            double E580 = 54.0 * E542 * E518;
            double E581 = 54.0 * E534 * E515;
            double E582 = 36.0 * E534 * l31_2;
            double E583 = 54.0 * E536 * E505;
            double E584 = 36.0 * E529 * y3_1;
            double E585 = 36.0 * E522 * t5;
            // Coefficient for row 3, column 1. It completes the first coefficient column that the
            // final assembly weights against row 1 and row 2.
            double bMatrix31 = E568 + E570 - E573 + E574 + E575 + E576 + E577 - E578 + E579 - E580 + E581 + E582 - E583 + E584 + E585;

            // Column 2 brings in P4 and q6. These two constants also enter dstBs[0,1] and
            // dstBs[1,1] directly as additive terms.
            double E586 = q6 * y2_3;
            double E587 = P4 * l31_2;
            double E588 = 6.0 * x1_2 * x2_3 * E523;
            double E589 = x2_3 * P4 * l31_2;
            double E590 = E505 * x3_1;
            double E591 = 9.0 * E504 * E590;
            double E592 = x1_2 * P4 * l31_2;
            double E593 = 9.0 * E517 * E533;
            double E594 = 9.0 * E502 * E554 * x2_3;
            double E595 = 6.0 * E500 * E537;
            double E596 = 6.0 * E323 * E513;
            double E597 = 6.0 * E507 * E546;
            double E598 = P4 * y2_3 * l12_2;
            double E599 = E520 * l12_2;
            double E600 = E540 * x2_3;
            double E601 = 9.0 * E527 * E600;
            // Coefficient for row 1, column 2. Terms with a fixed factor of 6 or 9 were folded
            // into E588 to E601 above. The ones with factors 24 and 36 are written inline because
            // they mix in P4 or q6.
            double bMatrix12 = 36.0 * q6 * x2_3 * E543 - 24.0 * E586 * E535 - 24.0 * E323 * E587 - E588 - 36.0 * E504 * E589 - E591 + 36.0 * y1_2 * q6 * E414 + 36.0 * E500 * E592 + E593 + E594 - E595 - 36.0 * E586 * E541 - 36.0 * E586 * E539 - E596 - E597 + 36.0 * E507 * E598 - 36.0 * q11 * P4 * E599 - E601;

            double E602 = 4.0 * E569 * l12_2;
            double E603 = y1_2 * p6;
            double E604 = 9.0 * E566 * E603 * x2_3;
            double E605 = 6.0 * E547 * E323;
            double E606 = x3_1 * y1_2;
            double E607 = 9.0 * E606 * E545 * x2_3;
            double E608 = P4 * l23_2;
            double E609 = p6 * l23_2;
            double E610 = E609 * q6;
            double E611 = 6.0 * E566 * E546;
            double E612 = r10 * y3_1;
            double E613 = 9.0 * E612 * E600;
            double E614 = r11 * y3_1;
            double E615 = 6.0 * E532 * E531;
            double E616 = r5 * q6;
            double E617 = l23_2 * q6;
            double E618 = 9.0 * E545 * E520 * x1_2;
            double E619 = 6.0 * E606 * E531;
            // Coefficient for row 2, column 2. It reuses E547, E566, E598 and E599 from earlier
            // blocks together with the column 2 products built just above.
            double bMatrix22 = -E602 + E604 - E605 - 36.0 * E547 * E586 * l12_2 - E607 + 36.0 * E606 * E608 * r11 - 36.0 * E606 * E610 + 36.0 * E566 * E598 - E611 - 36.0 * r10 * P4 * E599 - E613 - 36.0 * E608 * E614 * x1_2 + E615 + 36.0 * E532 * E610 + 36.0 * E616 * E599 + 24.0 * E530 * E617 + E618 - E619 + 24.0 * x3_1 * P4 * E525;

            double E620 = 6.0 * E529 * E532;
            double E621 = 9.0 * E526 * E527 * x1_2;
            double E622 = 4.0 * E522 * l31_2;
            double E623 = 6.0 * E526 * E537;
            double E624 = 9.0 * E544 * E548;
            double E625 = 6.0 * E534 * E537;
            double E626 = 9.0 * E542 * E533;
            double E627 = 9.0 * E536 * E590;
            double E628 = 6.0 * E524 * E507;
            // Coefficient for row 3, column 2. Its terms pair the geometry with P4 or q6 in the
            // same way as the row 1 and row 2 sums.
            double bMatrix32 = 36.0 * E586 * E538 + E620 + E621 + 36.0 * E617 * E533 - 24.0 * E522 * E587 + E622 - 24.0 * E524 * q6 * l31_2 - 36.0 * E544 * E616 * l31_2 - 36.0 * E529 * E532 * P4 + E623 - 36.0 * E524 * q6 * x3_1 * t5 - E624 + 36.0 * E524 * E507 * P4 + E625 - E626 + E627 + 36.0 * E536 * E589 - 36.0 * E534 * E592 - E628;

            // Column 3 follows the same pattern with t4 and r7 in place of P4 and q6. Several
            // partial products from the column 2 block, such as E541, E543 and E599, are shared.
            double E629 = t4 * l31_2;
            double E630 = x1_2 * t4 * l31_2;
            double E631 = x2_3 * t4 * l31_2;
            double E632 = 9.0 * E502 * E554 * y2_3;
            double E633 = E571 * t5;
            double E634 = 9.0 * E504 * E633;
            double E635 = 6.0 * E527 * E546;
            double E636 = 9.0 * E500 * E533;
            double E637 = y2_3 * l31_2;
            double E638 = 6.0 * E504 * E637;
            double E639 = 6.0 * E544 * E523;
            double E640 = 6.0 * E505 * E530;
            double E641 = r7 * y2_3;
            double E642 = E540 * y2_3;
            double E643 = 9.0 * E527 * E642;
            double E644 = t4 * y2_3 * l12_2;
            // Coefficient for row 1, column 3.
            double bMatrix13 = -24.0 * E323 * E629 + 36.0 * E500 * E630 - 36.0 * E504 * E631 + E632 - E634 - 36.0 * q11 * t4 * E599 - E635 + E636 - E638 - E639 + 36.0 * y1_2 * r7 * E414 - E640 - 36.0 * E641 * E539 + 36.0 * r7 * x2_3 * E543 - 24.0 * E641 * E535 - E643 + 36.0 * E507 * E644 - 36.0 * E641 * E541;

            double E645 = 4.0 * E530 * l23_2;
            double E646 = t4 * l23_2 * r11;
            double E647 = 9.0 * E606 * E545 * y2_3;
            double E648 = E609 * r7;
            double E649 = 6.0 * E551 * E540;
            double E650 = 6.0 * E526 * E530;
            double E651 = y2_3 * y3_1;
            double E652 = 9.0 * E545 * E651 * x1_2;
            double E653 = r5 * r7;
            double E654 = l23_2 * r7;
            double E655 = 6.0 * E612 * E546;
            double E656 = 9.0 * E612 * E642;
            double E657 = 9.0 * E566 * E603 * y2_3;
            double E658 = 6.0 * E606 * E609;
            // Coefficient for row 2, column 3. E652, E655, E656 and E658 defined here are reused
            // by the column 6 sums.
            double bMatrix23 = -E645 - 36.0 * E547 * E641 * l12_2 + 24.0 * x3_1 * t4 * E525 + 36.0 * E606 * E646 - E647 - 36.0 * E606 * E648 + 36.0 * E566 * E644 - 36.0 * r10 * t4 * E599 - E649 - 36.0 * E532 * E646 - E650 + 36.0 * E532 * E648 + E652 + 36.0 * E653 * E599 + 24.0 * E530 * E654 - E655 - E656 + E657 + E658;

            double E659 = 6.0 * E551 * E515;
            double E660 = 6.0 * E524 * E513;
            double E661 = 9.0 * E651 * q11 * x1_2 * r5;
            double E662 = r5 * l31_2;
            double E663 = 6.0 * E544 * E662;
            double E664 = 4.0 * E524 * l31_2;
            double E665 = 9.0 * y1_2 * y2_3 * E548;
            double E666 = 6.0 * E536 * E637;
            double E667 = 9.0 * E534 * E533;
            double E668 = 9.0 * E536 * E633;
            // Coefficient for row 3, column 3. E660, E661, E663, E664, E665 and others defined
            // here feed the column 6 and column 9 sums.
            double bMatrix33 = -E659 + 36.0 * E641 * E538 + 36.0 * E654 * E533 - 24.0 * E522 * E629 - 36.0 * E529 * E532 * t4 - 24.0 * E524 * r7 * l31_2 + 36.0 * E524 * E507 * t4 + E660 + E661 + E663 - 36.0 * E524 * r7 * x3_1 * t5 - 36.0 * E544 * E653 * l31_2 + E664 - E665 + E666 - E667 + E668 - 36.0 * E534 * E630 + 36.0 * E536 * E631;

            // Column 4, like columns 1 and 7, has no additive constant in the assembly. Its sums
            // contain no constant outside the geometry-weighting set (p6, r5, t5, q11, r10, r11).
            double E669 = 24.0 * E535;
            double E670 = 54.0 * E504 * E513;
            double E671 = 36.0 * E528;
            double E672 = 54.0 * E527 * E540;
            double E673 = 54.0 * E614 * E515;
            double E674 = 36.0 * E504 * l31_2;
            double E675 = 36.0 * E539;
            double E676 = 36.0 * E541;
            double E677 = 54.0 * E502 * E554;
            // Coefficient for row 1, column 4. Algebraically, bMatrix11 + bMatrix14 + bMatrix17 =
            // 0, because every term of the three sums appears exactly once with each sign.
            double bMatrix14 = E669 + E670 + E671 + E672 - E509 - E673 + E514 + E674 + E501 + E415 + E675 + E676 - E519 + E521 - E677;

            double E678 = 36.0 * E612 * l12_2;
            double E679 = 36.0 * E547 * l12_2;
            double E680 = 54.0 * E554 * E536;
            double E681 = 54.0 * E614 * E560;
            double E682 = 54.0 * E612 * E540;
            double E683 = 54.0 * E547 * E504;
            // Coefficient for row 2, column 4. Likewise, bMatrix21 + bMatrix24 + bMatrix27 = 0
            // term by term.
            double bMatrix24 = -E552 + E678 + E679 + E558 - E680 - E567 + E564 - E559 - E681 + E682 - E555 + E683;

            double E684 = 36.0 * E538;
            double E685 = 54.0 * E527 * E560;
            double E686 = 54.0 * E547 * E502;
            double E687 = 54.0 * E612 * E515;
            double E688 = 54.0 * E513 * E536;
            double E689 = 36.0 * l31_2 * y1_2 * r10;
            // Coefficient for row 3, column 4. Likewise, bMatrix31 + bMatrix34 + bMatrix37 = 0
            // term by term.
            double bMatrix34 = -E568 - E684 - E570 - E685 + E573 - E574 - E575 + E686 + E687 - E582 - E579 - E688 + E580 - E689 - E584;

            // Column 5 follows the column 2 pattern with q4 and r6 as its constants, and reuses
            // several column 2 terms (E591, E594, E595, E596) with changed signs.
            double E690 = x1_2 * x3_1 * t5;
            double E691 = 9.0 * E500 * E690;
            double E692 = x2_3 * q4 * l31_2;
            double E693 = x2_3 * l31_2;
            double E694 = 6.0 * E504 * E693;
            double E695 = 6.0 * E527 * E323;
            double E696 = x1_2 * q4 * l31_2;
            double E697 = 4.0 * E323 * l31_2;
            double E698 = r6 * y2_3;
            double E699 = q4 * l31_2;
            double E700 = 9.0 * E507 * E642;
            double E701 = q4 * y2_3 * l12_2;
            // Coefficient for row 1, column 5.
            double bMatrix15 = E596 - E691 - 36.0 * E504 * E692 + E591 + E694 + E695 + 36.0 * E500 * E696 - E594 + 36.0 * y1_2 * r6 * E414 + E697 - 36.0 * E698 * E541 + 36.0 * r6 * x2_3 * E543 - 36.0 * E698 * E539 - 24.0 * E323 * E699 - 24.0 * E698 * E535 + E700 + 36.0 * E507 * E701 - 36.0 * q11 * q4 * E599 - E595;

            double E702 = 9.0 * E547 * E500 * x1_2;
            double E703 = E609 * r6;
            double E704 = q4 * l23_2 * r11;
            double E705 = 9.0 * E566 * E642;
            double E706 = l23_2 * r6;
            double E707 = r5 * r6;
            double E708 = 6.0 * E612 * E323;
            double E709 = 6.0 * E554 * E522;
            // Coefficient for row 2, column 5. It reuses E604, E605, E607 and E615 from the column
            // 2 sum.
            double bMatrix25 = -E604 + E605 - E702 + 24.0 * x3_1 * q4 * E525 - 36.0 * E547 * E698 * l12_2 - 36.0 * E606 * E703 + E607 + 36.0 * E606 * E704 + E705 + 36.0 * E566 * E701 - 36.0 * r10 * q4 * E599 - 36.0 * E532 * E704 + 36.0 * E532 * E703 + 24.0 * E530 * E706 + E615 + 36.0 * E707 * E599 + E708 + E709;

            double E710 = 6.0 * E522 * E513;
            double E711 = 9.0 * E511 * E548;
            double E712 = 6.0 * E536 * E693;
            double E713 = 9.0 * E534 * E690;
            double bMatrix35 = 36.0 * E698 * E538 + E710 + E620 + 36.0 * E706 * E533 - 24.0 * E522 * E699 + 36.0 * E524 * E507 * q4 - 24.0 * E524 * r6 * l31_2 - 36.0 * E529 * E532 * q4 - E711 + E622 + E624 - 36.0 * E524 * r6 * x3_1 * t5 - 36.0 * E544 * E707 * l31_2 - E712 + E625 - 36.0 * E534 * E696 + E713 - E627 + 36.0 * E536 * E692;

            // Column 6 carries ckb and r8, which also enter dstBs[0,5] and dstBs[1,5] as additive
            // terms.
            double E714 = 4.0 * E546 * l31_2;
            double E715 = r8 * y2_3;
            double E716 = x2_3 * ckb * l31_2;
            double E717 = E505 * y3_1;
            double E718 = 9.0 * E504 * E717;
            double E719 = ckb * l31_2;
            double E720 = ckb * y2_3 * l12_2;
            double E721 = x1_2 * ckb * l31_2;
            double E722 = E413 * y3_1;
            double E723 = 9.0 * E502 * E722;
            double E724 = 6.0 * E546 * E513;
            double E725 = 6.0 * E511 * E523;
            // Coefficient for row 1, column 6. It reuses E635, E636, E639 and E643 from the column
            // 3 block.
            double bMatrix16 = E714 + 36.0 * r8 * x2_3 * E543 - 24.0 * E715 * E535 - 36.0 * E715 * E541 - 36.0 * E504 * E716 + E718 - E639 + 36.0 * y1_2 * r8 * E414 - 24.0 * E323 * E719 - 36.0 * q11 * ckb * E599 + E643 + E635 + 36.0 * E507 * E720 + 36.0 * E500 * E721 - E723 - E636 + E724 + E725 - 36.0 * E715 * E539;

            double E726 = 6.0 * E547 * E546;
            double E727 = ckb * l23_2 * r11;
            double E728 = E609 * r8;
            double E729 = 9.0 * E536 * E722;
            double E730 = 6.0 * y1_2 * y3_1 * E531;
            double E731 = 9.0 * y1_2 * r5 * E517 * y3_1;
            double E732 = r5 * r8;
            double E733 = l23_2 * r8;
            double bMatrix26 = 24.0 * x3_1 * ckb * E525 - 36.0 * E547 * E715 * l12_2 + E726 + 36.0 * E606 * E727 - 36.0 * E606 * E728 + 36.0 * E566 * E720 - E729 + E730 + E731 + 36.0 * E532 * E728 - E652 + 36.0 * E732 * E599 - 36.0 * E532 * E727 + 24.0 * E530 * E733 + E655 + E656 - 36.0 * r10 * ckb * E599 + E658;

            double E734 = 6.0 * E511 * E662;
            double E735 = 6.0 * E524 * E527;
            double E736 = 9.0 * E544 * E572 * y3_1;
            double E737 = 9.0 * E536 * E717;
            double bMatrix36 = 36.0 * E715 * E538 + 36.0 * E733 * E533 - 24.0 * E522 * E719 + 36.0 * E524 * E507 * ckb - 36.0 * E524 * r8 * x3_1 * t5 - 24.0 * E524 * r8 * l31_2 - E661 - E734 - 36.0 * E529 * E532 * ckb + E735 + E664 - 36.0 * E544 * E732 * l31_2 + E663 + E660 + E736 + E667 - 36.0 * E534 * E721 + 36.0 * E536 * E716 - E737;

            // The column 7 coefficients are built only from terms already defined for columns 1
            // and 4, with signs set so that each row's column 1, 4 and 7 coefficients cancel.
            // Because these three columns also get no additive constant, dstBs[r,0] + dstBs[r,3] +
            // dstBs[r,6] is zero up to rounding for both rows.
            double bMatrix17 = -E212 - E671 - E324 - E669 + E503 - E674 - E672 + E673 - E670 - E506 + E677 - E675 - E676 - E512 + E516;
            double bMatrix27 = -E549 - E553 - E556 - E678 - E557 + E680 - E679 - E565 - E562 + E681 - E550 + E561 + E563 - E682 - E683;
            double bMatrix37 = -E576 + E685 + E684 + E578 - E577 - E686 - E687 + E688 - E581 + E689 + E583 - E585;

            // Column 8 uses r4 and t6 as its constants. Its sums mirror the column 2 and column 5
            // patterns and reuse many of their terms.
            double E738 = r4 * l31_2;
            double E739 = x2_3 * r4 * l31_2;
            double E740 = x1_2 * r4 * l31_2;
            double E741 = t6 * y2_3;
            double E742 = r4 * y2_3 * l12_2;
            double bMatrix18 = E697 - 24.0 * E323 * E738 - 36.0 * E504 * E739 + E588 - 36.0 * q11 * r4 * E599 - E593 + E694 + 36.0 * y1_2 * t6 * E414 + E691 + 36.0 * t6 * x2_3 * E543 + 36.0 * E500 * E740 - 24.0 * E741 * E535 - 36.0 * E741 * E541 - 36.0 * E741 * E539 - E597 + E695 + 36.0 * E507 * E742 - E700 + E601;

            double E743 = E609 * t6;
            double E744 = r4 * l23_2 * r11;
            double E745 = r5 * t6;
            double E746 = l23_2 * t6;
            double bMatrix28 = -E602 - 36.0 * E606 * E743 + E702 - E709 - 36.0 * E547 * E741 * l12_2 + 36.0 * E606 * E744 - E705 + 36.0 * E566 * E742 - E611 + E708 + E613 - 36.0 * E532 * E744 - E618 + 36.0 * E532 * E743 + 36.0 * E745 * E599 + 24.0 * E530 * E746 - 36.0 * r10 * r4 * E599 - E619 + 24.0 * x3_1 * r4 * E525;
            double bMatrix38 = 36.0 * E741 * E538 - 36.0 * E529 * E532 * r4 - 24.0 * E522 * E738 - E623 + 36.0 * E746 * E533 + 36.0 * E524 * E507 * r4 - 24.0 * E524 * t6 * l31_2 - E710 + E711 - E621 - E628 - 36.0 * E524 * t6 * x3_1 * t5 - 36.0 * E544 * E745 * l31_2 - E713 - E712 + E626 + 36.0 * E536 * E739 - 36.0 * E534 * E740;

            // Column 9 uses q5 and r9 as its constants. Its sums mirror the column 3 and column 6
            // patterns.
            double E747 = r9 * y2_3;
            double E748 = x2_3 * q5 * l31_2;
            double E749 = x1_2 * q5 * l31_2;
            double E750 = q5 * l31_2;
            double E751 = q5 * y2_3 * l12_2;
            double bMatrix19 = -36.0 * E747 * E539 - 36.0 * E747 * E541 + 36.0 * r9 * x2_3 * E543 - 24.0 * E747 * E535 - E640 + E638 + 36.0 * y1_2 * r9 * E414 - E718 - 36.0 * q11 * q5 * E599 + E725 + E724 - E632 + E634 - 36.0 * E504 * E748 + E723 + E714 + 36.0 * E500 * E749 - 24.0 * E323 * E750 + 36.0 * E507 * E751;

            double E752 = q5 * l23_2 * r11;
            double E753 = E609 * r9;
            double E754 = r5 * r9;
            double E755 = l23_2 * r9;
            double bMatrix29 = -E645 - E657 + E726 - 36.0 * E547 * E747 * l12_2 + 36.0 * E606 * E752 + E647 + 36.0 * E566 * E751 + 36.0 * E532 * E753 - E650 - 36.0 * E532 * E752 + 36.0 * E754 * E599 - E730 - E731 + 24.0 * E530 * E755 - E649 + E729 + 24.0 * x3_1 * q5 * E525 - 36.0 * r10 * q5 * E599 - 36.0 * E606 * E753;
            double bMatrix39 = -36.0 * E529 * E532 * q5 - E659 - E734 + 36.0 * E755 * E533 + 36.0 * E747 * E538 - 24.0 * E522 * E750 + 36.0 * E524 * E507 * q5 - 24.0 * E524 * r9 * l31_2 - 36.0 * E524 * r9 * x3_1 * t5 - E736 - E735 - 36.0 * E544 * E754 * l31_2 + E665 - E666 - 36.0 * E534 * E749 - E668 + E737 + 36.0 * E536 * E748;

            // Assembly: row 0 takes each coefficient column j and computes (r5·b1j − t5·b2j +
            // p6·b3j)·invDet/4. Columns 0, 3 and 6 get nothing else.
            dstBs[0, 0] = r5 * bMatrix11 * invDet / 4.0 - t5 * bMatrix21 * invDet / 4.0 + p6 * bMatrix31 * invDet / 4.0;
            // From column 1 on, row 0 also adds a constant outright, in this order by column: P4,
            // t4, none, q4, ckb, none, r4, q5.
            dstBs[0, 1] = P4 + r5 * bMatrix12 * invDet / 4.0 - t5 * bMatrix22 * invDet / 4.0 + p6 * bMatrix32 * invDet / 4.0;
            dstBs[0, 2] = t4 + r5 * bMatrix13 * invDet / 4.0 - t5 * bMatrix23 * invDet / 4.0 + p6 * bMatrix33 * invDet / 4.0;
            dstBs[0, 3] = r5 * bMatrix14 * invDet / 4.0 - t5 * bMatrix24 * invDet / 4.0 + p6 * bMatrix34 * invDet / 4.0;
            dstBs[0, 4] = q4 + r5 * bMatrix15 * invDet / 4.0 - t5 * bMatrix25 * invDet / 4.0 + p6 * bMatrix35 * invDet / 4.0;
            dstBs[0, 5] = ckb + r5 * bMatrix16 * invDet / 4.0 - t5 * bMatrix26 * invDet / 4.0 + p6 * bMatrix36 * invDet / 4.0;
            dstBs[0, 6] = r5 * bMatrix17 * invDet / 4.0 - t5 * bMatrix27 * invDet / 4.0 + p6 * bMatrix37 * invDet / 4.0;
            dstBs[0, 7] = r4 + r5 * bMatrix18 * invDet / 4.0 - t5 * bMatrix28 * invDet / 4.0 + p6 * bMatrix38 * invDet / 4.0;
            dstBs[0, 8] = q5 + r5 * bMatrix19 * invDet / 4.0 - t5 * bMatrix29 * invDet / 4.0 + p6 * bMatrix39 * invDet / 4.0;

            // Row 1 uses the same coefficient columns but weights them with r10, −q11 and r11
            // instead of r5, −t5 and p6. Both rows therefore share one set of 27 coefficients and
            // one invDet.
            dstBs[1, 0] = r10 * bMatrix11 * invDet / 4.0 - q11 * bMatrix21 * invDet / 4.0 + r11 * bMatrix31 * invDet / 4.0;
            // Row 1 additive constants by column, from column 1 on: q6, r7, none, r6, r8, none,
            // t6, r9. With all eighteen constants zero, every weight and addend is zero, so both
            // rows come out all zeros, while det stays 4·l12·l23·l31 and remains finite for a
            // non-degenerate triangle.
            dstBs[1, 1] = q6 + r10 * bMatrix12 * invDet / 4.0 - q11 * bMatrix22 * invDet / 4.0 + r11 * bMatrix32 * invDet / 4.0;
            dstBs[1, 2] = r7 + r10 * bMatrix13 * invDet / 4.0 - q11 * bMatrix23 * invDet / 4.0 + r11 * bMatrix33 * invDet / 4.0;
            dstBs[1, 3] = r10 * bMatrix14 * invDet / 4.0 - q11 * bMatrix24 * invDet / 4.0 + r11 * bMatrix34 * invDet / 4.0;
            dstBs[1, 4] = r6 + r10 * bMatrix15 * invDet / 4.0 - q11 * bMatrix25 * invDet / 4.0 + r11 * bMatrix35 * invDet / 4.0;
            dstBs[1, 5] = r8 + r10 * bMatrix16 * invDet / 4.0 - q11 * bMatrix26 * invDet / 4.0 + r11 * bMatrix36 * invDet / 4.0;
            dstBs[1, 6] = r10 * bMatrix17 * invDet / 4.0 - q11 * bMatrix27 * invDet / 4.0 + r11 * bMatrix37 * invDet / 4.0;
            dstBs[1, 7] = t6 + r10 * bMatrix18 * invDet / 4.0 - q11 * bMatrix28 * invDet / 4.0 + r11 * bMatrix38 * invDet / 4.0;
            dstBs[1, 8] = r9 + r10 * bMatrix19 * invDet / 4.0 - q11 * bMatrix29 * invDet / 4.0 + r11 * bMatrix39 * invDet / 4.0;
        }


    }
}
