/*
 * Builds three matrices for a three-node triangular plate element with three unknowns per vertex,
 * numbered 0–2, 3–5 and 6–8. DSTGMatrix fills a 2×9 matrix at one point given by area coordinates,
 * from the vertex coordinates and an 18-entry constant array. XuGeomK integrates nodal in-plane
 * force triples over the triangle into a 9×9 geometric stiffness, using an 11-column working
 * space. BendTotalK first gets the shared constants from DSTConstants, then obtains bending and
 * shear parts from DSTBendK and DSTShearK in that order. It then sums them, reorders and
 * sign-flips the unknowns, and writes a symmetric 9×9 result.
 */
using System;

namespace IXRARIX.FEA.Engine
{
    public partial class AnalysisPlate : EngineObject
    {
        /// <summary>
        /// 计算三角形DST单元的几何矩阵.
        /// </summary>
        /// <param name="Geom">返回几何矩阵</param>
        /// <param name="x">三角形顶点的横坐标</param>
        /// <param name="y">三角形顶点的纵坐标</param>
        private void DSTGMatrix(double[,] Geom, double[] x, double[] y, double L1, double L2, double L3, double[] constants)
        {
            //坐标差
            double l4 = x[0] - x[1];
            // Differences run around the triangle in vertex order: l4 is vertex 0 minus vertex 1,
            // l7 is 1 minus 2, and l10 is 2 minus 0. l5, l8 and l11 are the matching y
            // differences. Geom must be at least 2×9; only rows 0 and 1, columns 0–8, are written.
            double l7 = x[1] - x[2];
            double l10 = x[2] - x[0];
            double l5 = y[0] - y[1];
            double l8 = y[1] - y[2];
            double l11 = y[2] - y[0];

            // l29 is twice the signed area, positive when vertices 0, 1, 2 run counterclockwise.
            // For (0,0), (1,0), (0,1): l10=0, l5=0, l4=-1, l11=1, so l29=1. Collinear vertices
            // give l29=0 and an infinite l30.
            double l29 = l10 * l5 - l4 * l11;
            //边长
            double l38 = Math.Sqrt(Math.Pow(l4, 2) + Math.Pow(l5, 2));
            // With l38 above, the edge lengths are l38 for edge 0–1, l39 for edge 1–2 and l40 for
            // edge 2–0. Their reciprocals (l69, t66, t91) and inverse squares (t115, t119, t284)
            // are used below, so a zero-length edge yields infinities or NaN.
            double l39 = Math.Sqrt(Math.Pow(l7, 2) + Math.Pow(l8, 2));
            double l40 = Math.Sqrt(Math.Pow(l10, 2) + Math.Pow(l11, 2));
            
            // constants must hold at least 18 entries, read by fixed index. Entries 0–5 each enter
            // one column only: aclv1 column 1, dclv1 column 2, bclv1 column 4, eclv1 column 5,
            // cclv1 column 7, fclv1 column 8.
            double aclv1 = constants[0];
            double bclv1 = constants[1];
            double cclv1 = constants[2];
            double dclv1 = constants[3];
            double eclv1 = constants[4];
            double fclv1 = constants[5];

            // Indices 6, 7, 8, 15, 16 and 17 appear in the shared divisor t62 and in the
            // numerators of every column.
            double p5Quv1 = constants[6];
            double p6Nuv2 = constants[7];
            double p2NQuv3 = constants[8];
            // q4Mnv1 (index 9) pairs with aclv1 in column 1; q7Lnv2 (index 10) pairs with bclv1 in
            // column 4.
            double q4Mnv1 = constants[9];
            double q7Lnv2 = constants[10];

            // Indices 11–14 each pair with one of entries 0–5: t5lmnQuv1 with cclv1 (column 7),
            // t6kmnNuv2 with dclv1 (column 2), t2jkQQumn with eclv1 (column 5), t4jlmnQmn with
            // fclv1 (column 8).
            double t5lmnQuv1 = constants[11];
            double t6kmnNuv2 = constants[12];
            double t2jkQQumn = constants[13];
            double t4jlmnQmn = constants[14];
            double t7klQuvw1 = constants[15];

            double t9lmnnRmn = constants[16];
            double t10klNnRuv2 = constants[17];

            //中间计算变量
            double l30 = 1 / l29;

            // Area coordinates enter only through linear weights such as l82 = L3*l11 and through
            // explicit terms. Every numerator and divisor below is built from geometry and
            // constants alone, so each Geom entry is an affine function of L1, L2, L3.
            double l82 = L3 * l11;
            double l69 = 1 / l40;

            // t1–t32 are the pieces of t33, the numerator of column 0's coefficient scaled by
            // 1/l40. Several of them (t2, t4, t9 and others) are reused with opposite signs in the
            // column 3 and column 6 numerators.
            double t1 = p2NQuv3 * l39;
            double t2 = 36 * t1 * l10;
            double t3 = l4 * p2NQuv3;
            double t4 = 36 * t3 * l39;
            double t5 = p5Quv1 * l7;
            double t6 = 36 * t5 * l38;
            double t7 = p5Quv1 * t10klNnRuv2;
            double t8 = l8 * l10;
            double t9 = 54 * t7 * t8;
            double t10 = 24 * l39 * l38;
            double t11 = t7klQuvw1 * p2NQuv3;
            double t12 = 54 * t11 * t8;
            double t13 = l4 * p5Quv1;
            double t14 = t10klNnRuv2 * l8;
            double t15 = 54 * t13 * t14;
            double t16 = l7 * l5;
            double t17 = 54 * t11 * t16;
            double t18 = 36 * t7klQuvw1 * l38 * l8;
            double t19 = 54 * t7 * t16;
            double t20 = l11 * l39;
            double t21 = 36 * t20 * t10klNnRuv2;
            double t22 = l11 * t7klQuvw1;
            double t23 = p2NQuv3 * l7;
            double t24 = 54 * t22 * t23;
            double t25 = l5 * l39;
            double t26 = 36 * t25 * t10klNnRuv2;
            double t27 = l4 * t7klQuvw1;
            double t28 = p2NQuv3 * l8;
            double t29 = 54 * t27 * t28;
            double t30 = l11 * p5Quv1;
            double t31 = t10klNnRuv2 * l7;
            double t32 = 54 * t30 * t31;
            // t33 (column 0), t236 (column 3) and t335 (column 6) cancel term by term when added.
            // Their coefficients therefore sum to zero, which the same holds for the pairs
            // t87/t244/t337 and t107/t256/t340.
            double t33 = t2 + t4 + t6 - t9 + t10 + t12 - t15 - t17 + t18 + t19 + t21 - t24 + t26 + t29 + t32;
            double t34 = l39 * t10klNnRuv2;
            double t35 = l5 * l40;
            double t36 = l39 * l10;
            double t37 = p6Nuv2 * l38;
            double t38 = t10klNnRuv2 * l5;
            double t39 = t38 * l40;
            double t40 = t9lmnnRmn * l4;
            double t41 = t7klQuvw1 * l8;
            double t42 = l40 * l4;
            double t43 = t42 * p2NQuv3;
            double t44 = t7klQuvw1 * l7;
            double t45 = p2NQuv3 * l5 * l40;
            double t46 = l39 * t9lmnnRmn;
            double t47 = l5 * l10;
            double t48 = l7 * p6Nuv2;
            double t49 = t48 * l38;
            double t50 = l40 * l38;
            double t51 = t9lmnnRmn * l38;
            double t52 = l39 * l40;
            double t53 = l8 * t9lmnnRmn;
            double t54 = l38 * l10;
            double t55 = t54 * p5Quv1;
            double t56 = t47 * p6Nuv2;
            double t57 = l8 * l40;
            double t58 = l11 * l7;
            double t59 = p5Quv1 * t9lmnnRmn;
            double t60 = l10 * p6Nuv2;
            double t61 = t60 * l38;
            // t62 is the one divisor shared by all nine columns through t63. It depends only on
            // the vertex coordinates and constants, not on L1, L2, L3, and nothing guards against
            // it being zero.
            double t62 = 6 * t34 * t35 + 6 * t36 * t37 + 9 * t5 * t39 + 9 * t20 * t40 * p2NQuv3 + 9 * t41 * t43 -
                         9 * t20 * t10klNnRuv2 * l4 * p6Nuv2 - 9 * t44 * t45 - 9 * t46 * t47 * p2NQuv3 - 9 * t22 * t49 +
                         6 * t5 * t50 + 6 * t20 * t51 + 6 * t52 * t3 - 9 * t53 * t55 + 4 * t52 * l38 + 9 * t34 * t56 -
                         9 * t57 * t13 * t10klNnRuv2 + 9 * t58 * t59 * l38 + 6 * t41 * t50 + 9 * t41 * t61;
            double t63 = 1 / t62;
            // Each column uses three coefficients: one scaled by 1/l40 (here t64), one by 1/l38
            // (t88) and one by 1/l39 (t108). All three are divided by t62.
            double t64 = l69 * t33 * t63;
            double t65 = L2 * l5;
            double t66 = 1 / l38;
            double t67 = 36 * t36 * p6Nuv2;
            double t68 = l8 * l4;
            double t69 = 54 * t68 * t59;
            double t70 = 36 * t46 * l5;
            double t71 = l4 * p6Nuv2;
            double t72 = 54 * t41 * t71;
            double t73 = 54 * t41 * t60;
            double t74 = p6Nuv2 * l5;
            double t75 = 54 * t44 * t74;
            double t76 = l10 * p5Quv1;
            double t77 = 54 * t53 * t76;
            double t78 = t9lmnnRmn * l5;
            double t79 = 54 * t5 * t78;
            double t80 = 24 * t52;
            double t81 = 54 * t58 * t59;
            double t82 = 54 * t22 * t48;
            double t83 = 36 * t20 * t9lmnnRmn;
            double t84 = 36 * t41 * l40;
            double t85 = 36 * l39 * l4 * p6Nuv2;
            double t86 = 36 * t5 * l40;
            // t87 is column 0's numerator for the 1/l38 coefficient. Its terms reappear,
            // sign-reversed, in t244 and t337 for columns 3 and 6.
            double t87 = -t67 + t69 - t70 - t72 - t73 + t75 + t77 - t79 - t80 - t81 + t82 - t83 - t84 - t85 - t86;
            double t88 = t66 * t87 * t63;
            // For every column the three coefficients A (1/l40), B (1/l38) and C (1/l39) combine
            // the same way. The three groups are X = L3*l11*A + L2*l5*B, Y = -L3*l8*C + L1*l5*B
            // and Z = -L2*l8*C + L1*l11*A. Here X is t89, Y is t110 and Z is t113.
            double t89 = l82 * t64 + t65 * t88;
            double t90 = L3 * l8;
            double t91 = 1 / l39;
            double t92 = 54 * t40 * t28;
            double t93 = 54 * t31 * t74;
            double t94 = 54 * t14 * t71;
            double t95 = 54 * t14 * t60;
            double t96 = t9lmnnRmn * p2NQuv3;
            double t97 = 54 * t96 * t16;
            double t98 = 54 * t96 * t8;
            double t99 = l11 * t9lmnnRmn;
            double t100 = 54 * t99 * t23;
            double t101 = l11 * t10klNnRuv2;
            double t102 = 54 * t101 * t48;
            double t103 = 36 * t49;
            double t104 = 36 * l40 * p2NQuv3 * l7;
            double t105 = 36 * t14 * l40;
            double t106 = 36 * t51 * l8;
            // t107 is column 0's numerator for the 1/l39 coefficient; t108 scales it by 1/l39 and
            // 1/t62.
            double t107 = t92 + t93 - t94 - t95 - t97 + t98 - t100 + t102 + t103 - t104 - t105 + t106;
            double t108 = t91 * t107 * t63;
            double t109 = L1 * l5;
            double t110 = -t90 * t108 + t109 * t88;
            double t111 = L2 * l8;
            double t112 = L1 * l11;
            double t113 = -t111 * t108 + t112 * t64;
            double t114 = l40 * l40;
            double t115 = 1 / t114;
            double t116 = t115 * l10;
            // Columns 1, 2, 4, 5, 7 and 8 also get explicit terms of the form
            // 2*L*(difference)*(difference)/(edge length)^2. For the unit triangle above, t117 =
            // 2*L3*l11*l10/l40^2 is 0 because l10 = 0.
            double t117 = 2 * l82 * t116;
            double t118 = l38 * l38;
            double t119 = 1 / t118;
            double t120 = t119 * l4;
            double t121 = 2 * t65 * t120;
            double t122 = 4 * t36 * l38;
            double t123 = 6 * t54 * t5;
            double t124 = q4Mnv1 * l5;
            double t125 = aclv1 * l39;
            double t126 = t38 * l10;
            double t127 = 9 * t38 * t76 * l7;
            double t128 = t8 * l38;
            double t129 = t16 * l10;
            double t130 = 9 * t11 * t129;
            double t131 = 6 * t41 * t54;
            double t132 = l11 * l4;
            double t133 = 6 * t132 * t34;
            double t134 = 6 * t47 * t34;
            double t135 = q4Mnv1 * l7;
            double t136 = l11 * l38;
            double t137 = l39 * q4Mnv1;
            double t138 = aclv1 * l7 * l38;
            double t139 = 9 * t132 * t7 * l7;
            double t140 = 9 * t132 * t11 * l7;
            // t141 holds column 1's 1/l40 numerator. It shares the geometric pieces of the other
            // columns, but aclv1 and q4Mnv1 replace entries used elsewhere.
            double t141 = -t122 - t123 - 36 * t1 * t124 * l10 + 36 * t125 * t126 - t127 + 36 * t7klQuvw1 * aclv1 * t128 +
                          t130 + 24 * t125 * t54 - 36 * p5Quv1 * q4Mnv1 * t128 - t131 + t133 - t134 +
                          36 * t30 * t135 * l38 + 24 * t136 * t137 - 36 * t22 * t138 + t139 -
                          36 * t132 * t125 * t10klNnRuv2 - t140 + 36 * t132 * t1 * q4Mnv1;
            double t142 = l69 * t141 * t63;
            double t143 = 6 * t46 * t47;
            double t144 = 6 * t5 * t42;
            double t145 = 6 * t41 * t42;
            double t146 = aclv1 * l5 * l40;
            double t147 = 9 * t44 * t56;
            double t148 = 9 * t5 * t78 * l10;
            double t149 = 6 * t20 * t40;
            double t150 = t59 * l4;
            double t151 = 9 * t58 * t150;
            double t152 = t48 * l4;
            double t153 = 9 * t22 * t152;
            double t154 = 4 * t52 * l4;
            double t155 = t42 * aclv1;
            double t156 = t143 + 36 * t5 * t124 * l40 + 24 * t52 * l4 * aclv1 - 36 * t46 * t47 * aclv1 - t144 - t145 -
                          36 * t44 * t146 - t147 + t148 + 36 * t137 * t56 + 24 * t137 * t35 - t149 +
                          36 * t20 * t40 * aclv1 - t151 - 36 * t20 * q4Mnv1 * l4 * p6Nuv2 + t153 -
                          36 * t57 * t13 * q4Mnv1 - t154 + 36 * t41 * t155;
            double t157 = t66 * t156 * t63;
            // Column 1's X group is the usual L-weighted coefficients plus the explicit terms
            // -t117 - t121.
            double t158 = -t117 - t121 + l82 * t142 + t65 * t157;
            double t159 = 2 * t109 * t120;
            double t160 = q4Mnv1 * l8;
            double t161 = 6 * l10 * l7 * t37;
            double t162 = 6 * t42 * t23;
            double t163 = l7 * l38;
            double t164 = 6 * t14 * t42;
            double t165 = 6 * t53 * t54;
            double t166 = 9 * t31 * t56;
            double t167 = 9 * t96 * t129;
            double t168 = 9 * t101 * t152;
            double t169 = 9 * t99 * t3 * l7;
            double t170 = -24 * t160 * t50 - t161 - t162 - 24 * l40 * aclv1 * t163 - t164 - t165 - t166 +
                          36 * t9lmnnRmn * aclv1 * t128 - 36 * t160 * t43 + 36 * t135 * t45 + 36 * t14 * t155 -
                          36 * t160 * t61 - 36 * t31 * t146 + t167 + t168 + 36 * l11 * q4Mnv1 * t49 -
                          36 * t99 * t138 - t169;
            double t171 = t91 * t170 * t63;
            double t172 = -t159 - t90 * t171 + t109 * t157;
            double t173 = 2 * t112 * t116;
            double t174 = -t173 - t111 * t171 + t112 * t142;
            // t175 is 4*L1. Column 2's X group t213 carries 4*L1 - 1 plus t177 and t179. In the
            // unit triangle t179 = 2*L2*l4^2/l38^2 = 2*L2, or 2/3 at the centroid.
            double t175 = 4 * L1;
            double t176 = l10 * l10;
            double t177 = 2 * L3 * t176 * t115;
            double t178 = l4 * l4;
            double t179 = 2 * L2 * t178 * t119;
            double t180 = 4 * t136 * l39;
            double t181 = dclv1 * l39;
            double t182 = 6 * t1 * t47;
            double t183 = t6kmnNuv2 * l5;
            double t184 = l8 * l5;
            double t185 = t184 * l10;
            double t186 = 9 * t11 * t185;
            double t187 = l38 * l8;
            double t188 = 6 * t22 * t187;
            double t189 = 9 * t38 * t76 * l8;
            double t190 = dclv1 * l7 * l38;
            double t191 = 6 * t132 * t1;
            double t192 = t6kmnNuv2 * l7;
            double t193 = 6 * t30 * t163;
            double t194 = l39 * t6kmnNuv2;
            double t195 = 9 * t132 * t7 * l8;
            double t196 = 9 * t132 * t11 * l8;
            double t197 = -t180 + 24 * t181 * t54 + t182 - 36 * t1 * t183 * l10 - 36 * p5Quv1 * t6kmnNuv2 * t128 + t186 +
                          36 * t7klQuvw1 * dclv1 * t128 + 36 * t181 * t126 - t188 - t189 - 36 * t22 * t190 - t191 +
                          36 * t30 * t192 * l38 - t193 + 24 * t136 * t194 + t195 -
                          36 * t132 * t181 * t10klNnRuv2 + 36 * t132 * t1 * t6kmnNuv2 - t196;
            double t198 = l69 * t197 * t63;
            double t199 = 9 * t41 * t56;
            double t200 = 6 * t41 * t35;
            double t201 = dclv1 * l5 * l40;
            double t202 = 6 * t25 * t60;
            double t203 = 9 * t184 * t9lmnnRmn * l10 * p5Quv1;
            double t204 = 6 * t5 * t35;
            double t205 = 6 * t20 * t71;
            double t206 = t68 * p6Nuv2;
            double t207 = 9 * t22 * t206;
            double t208 = 9 * l11 * l8 * t150;
            double t209 = 4 * t25 * l40;
            double t210 = t42 * dclv1;
            double t211 = 24 * t52 * l4 * dclv1 - 36 * t57 * t13 * t6kmnNuv2 - 36 * t46 * t47 * dclv1 - t199 - t200 -
                          36 * t44 * t201 - t202 + 24 * t194 * t35 + 36 * t194 * t56 + t203 +
                          36 * t5 * t183 * l40 - t204 + 36 * t20 * t40 * dclv1 + t205 + t207 - t208 - t209 -
                          36 * t20 * t6kmnNuv2 * l4 * p6Nuv2 + 36 * t41 * t210;
            double t212 = t66 * t211 * t63;
            // In row 0, the vertex-0 term 4*L1 - 1 sits in column 2. The analogous 4*L2 - 1 sits
            // in column 5 (t332) and 4*L3 - 1 in column 8 (t380); each is placed in the group
            // weighted by that vertex's own x difference.
            double t213 = t175 - 1 + t177 + t179 + l82 * t198 + t65 * t212;
            double t214 = 2 * L1 * t178 * t119;
            double t215 = 6 * t23 * t35;
            double t216 = t6kmnNuv2 * l8;
            double t217 = 6 * t14 * t35;
            double t218 = 6 * t99 * t187;
            double t219 = 6 * t58 * t37;
            double t220 = 9 * t96 * t185;
            double t221 = 9 * t14 * t56;
            double t222 = 9 * t101 * t206;
            double t223 = 9 * t99 * t3 * l8;
            double t224 = -t215 - 24 * t216 * t50 - 24 * l40 * dclv1 * t163 - t217 - t218 - t219 + t220 +
                          36 * t14 * t210 - t221 + 36 * t9lmnnRmn * dclv1 * t128 - 36 * t216 * t61 +
                          36 * t192 * t45 - 36 * t216 * t43 - 36 * t31 * t201 + 36 * l11 * t6kmnNuv2 * t49 + t222 -
                          36 * t99 * t190 - t223;
            double t225 = t91 * t224 * t63;
            double t226 = t214 - t90 * t225 + t109 * t212;
            double t227 = 2 * L1 * t176 * t115;
            double t228 = t227 - t111 * t225 + t112 * t198;
            double t229 = 36 * t55;
            double t230 = l5 * t7klQuvw1;
            double t231 = 54 * t230 * l10 * p2NQuv3;
            double t232 = 36 * t136 * t7klQuvw1;
            double t233 = 54 * t38 * t76;
            double t234 = 54 * t13 * t101;
            double t235 = 54 * t3 * t22;
            // t236 is column 3's 1/l40 numerator, assembled largely from the same t-terms as t33
            // with flipped signs.
            double t236 = t229 + t9 - t2 - t231 - t12 + t24 + t232 - t21 + t233 - t234 - t32 + t235;
            double t237 = l69 * t236 * t63;
            double t238 = 54 * t78 * t76;
            double t239 = 54 * t230 * t60;
            double t240 = 54 * t13 * t99;
            double t241 = 54 * t71 * t22;
            double t242 = 36 * t230 * l40;
            double t243 = 36 * t13 * l40;
            double t244 = -t238 + t239 + t73 - t77 + t240 + t84 - t241 + t81 + t83 - t82 + t242 + t243 + t86 + t67 + t80;
            double t245 = t66 * t244 * t63;
            // Column 3, like columns 0 and 6, has no explicit L terms; only the three scaled
            // coefficients contribute.
            double t246 = l82 * t237 + t65 * t245;
            double t247 = 24 * t50;
            double t248 = 54 * t38 * t60;
            double t249 = 54 * t96 * t47;
            double t250 = 54 * t99 * t3;
            double t251 = 54 * t101 * t71;
            double t252 = 36 * t39;
            double t253 = 36 * t43;
            double t254 = 36 * t99 * l38;
            double t255 = 36 * t61;
            double t256 = t247 + t95 + t248 - t98 - t249 - t102 + t250 + t100 - t251 + t252 + t105 + t104 + t253 + t254 + t255;
            double t257 = t91 * t256 * t63;
            double t258 = -t90 * t257 + t109 * t245;
            double t259 = -t111 * t257 + t112 * t237;
            double t260 = bclv1 * l39;
            double t261 = 6 * t3 * t36;
            double t262 = t28 * l10;
            double t263 = 9 * t27 * t262;
            double t264 = t260 * t10klNnRuv2;
            double t265 = t1 * q7Lnv2;
            double t266 = q7Lnv2 * l7;
            double t267 = 6 * t22 * t163;
            double t268 = 9 * t13 * t14 * l10;
            double t269 = l39 * q7Lnv2;
            double t270 = bclv1 * l7 * l38;
            // t271 holds column 4's 1/l40 numerator, built with bclv1 and q7Lnv2.
            double t271 = 24 * t260 * t54 + t261 + t263 + 36 * t7klQuvw1 * bclv1 * t128 - t130 + 36 * t47 * t264 -
                          36 * t47 * t265 - 36 * p5Quv1 * q7Lnv2 * t128 + t127 + t123 + 36 * t30 * t266 * l38 +
                          t267 - t268 + t133 + 24 * t136 * t269 - 36 * t22 * t270 + 36 * t132 * t265 -
                          36 * t132 * t264;
            double t272 = l69 * t271 * t63;
            double t273 = 6 * t36 * t71;
            double t274 = 6 * t44 * t35;
            double t275 = bclv1 * l5 * l40;
            double t276 = t60 * l4;
            double t277 = 9 * t41 * t276;
            double t278 = 9 * t53 * t76 * l4;
            double t279 = t42 * bclv1;
            double t280 = -36 * t57 * t13 * q7Lnv2 - t273 + 36 * t5 * q7Lnv2 * l5 * l40 - 36 * t46 * t47 * bclv1 -
                          t145 + t147 + t274 - 36 * t44 * t275 - t277 + t278 + 24 * t52 * l4 * bclv1 - t149 +
                          36 * t20 * t40 * bclv1 - 36 * t20 * q7Lnv2 * l4 * p6Nuv2 - t154 + 36 * t41 * t279 -
                          t148 + 24 * t269 * t35 + 36 * t269 * t56;
            double t281 = t66 * t280 * t63;
            double t282 = -t121 + l82 * t272 + t65 * t281;
            double t283 = l39 * l39;
            double t284 = 1 / t283;
            double t285 = t284 * l7;
            // t286 = 2*L3*l8*l7/l39^2 is the first explicit term on edge 1–2. It feeds columns 4,
            // 7 and 8, and with L2 in place of L3 (t296) it feeds columns 5 and 8 as well.
            double t286 = 2 * t90 * t285;
            double t287 = q7Lnv2 * l8;
            double t288 = 6 * t31 * t35;
            double t289 = 6 * t99 * t163;
            double t290 = 9 * t40 * t262;
            double t291 = 9 * t14 * t276;
            double t292 = 4 * l40 * l7 * l38;
            double t293 = -24 * t287 * t50 - 24 * l40 * bclv1 * t163 - t164 + t288 + t289 + t290 -
                          36 * t31 * t275 - t167 - 36 * t287 * t61 - 36 * t287 * t43 + 36 * t266 * t45 + t161 -
                          t291 + t292 + t166 + 36 * t9lmnnRmn * bclv1 * t128 + 36 * t14 * t279 +
                          36 * l11 * q7Lnv2 * t49 - 36 * t99 * t270;
            double t294 = t91 * t293 * t63;
            double t295 = -t286 - t159 - t90 * t294 + t109 * t281;
            double t296 = 2 * t111 * t285;
            double t297 = -t296 - t111 * t294 + t112 * t272;
            double t298 = eclv1 * l39;
            double t299 = t298 * t10klNnRuv2;
            double t300 = 6 * t54 * p5Quv1 * l8;
            double t301 = t2jkQQumn * l5;
            double t302 = t2jkQQumn * l7;
            double t303 = l39 * t2jkQQumn;
            double t304 = 6 * l11 * l5 * t34;
            double t305 = eclv1 * l7 * l38;
            double t306 = t23 * l5;
            double t307 = 9 * t22 * t306;
            double t308 = 9 * t30 * t31 * l5;
            double t309 = -36 * p5Quv1 * t2jkQQumn * t128 + 36 * t7klQuvw1 * eclv1 * t128 + 24 * t298 * t54 +
                          36 * t47 * t299 + t300 + t188 + t182 - 36 * t1 * t301 * l10 + 36 * t30 * t302 * l38 +
                          24 * t136 * t303 + t304 - 36 * t22 * t305 - t307 - t195 + t308 - 36 * t132 * t299 +
                          36 * t132 * t1 * t2jkQQumn + t196;
            double t310 = l69 * t309 * t63;
            double t311 = eclv1 * l5 * l40;
            double t312 = t48 * l5;
            double t313 = 9 * t22 * t312;
            double t314 = 9 * t58 * t59 * l5;
            double t315 = 6 * t20 * t78;
            double t316 = t42 * eclv1;
            double t317 = 6 * t68 * p5Quv1 * l40;
            double t318 = -t202 - 36 * t57 * t13 * t2jkQQumn - 36 * t46 * t47 * eclv1 - t204 + 24 * t52 * l4 * eclv1 -
                          36 * t44 * t311 + 24 * t303 * t35 + 36 * t303 * t56 + 36 * t5 * t301 * l40 + t313 +
                          36 * t20 * t40 * eclv1 - t207 - t314 - 36 * t20 * t2jkQQumn * l4 * p6Nuv2 + t208 - t315 -
                          t209 + 36 * t41 * t316 + t317;
            double t319 = t66 * t318 * t63;
            double t320 = t179 + l82 * t310 + t65 * t319;
            // t321 is 4*L2, used in column 5's row-0 Y group and in column 4's row-1 term.
            double t321 = 4 * L2;
            double t322 = l7 * l7;
            double t323 = 2 * L3 * t322 * t284;
            double t324 = t2jkQQumn * l8;
            double t325 = 6 * t42 * t28;
            double t326 = 6 * t60 * t187;
            double t327 = 4 * t50 * l8;
            double t328 = 9 * t101 * t312;
            double t329 = 9 * t99 * t306;
            double t330 = -24 * t324 * t50 + t325 - t215 - 24 * l40 * eclv1 * t163 + t326 + t218 + t327 +
                          36 * t14 * t316 + 36 * t9lmnnRmn * eclv1 * t128 - 36 * t324 * t61 - 36 * t324 * t43 +
                          36 * t302 * t45 - 36 * t31 * t311 + 36 * l11 * t2jkQQumn * t49 + t328 - t222 -
                          36 * t99 * t305 - t329 + t223;
            double t331 = t91 * t330 * t63;
            double t332 = t321 - 1 + t323 + t214 - t90 * t331 + t109 * t319;
            double t333 = 2 * L2 * t322 * t284;
            double t334 = t333 - t111 * t331 + t112 * t310;
            // t335 is exactly -(t33 + t236) term by term, which gives column 6's share of the
            // zero-sum rule.
            double t335 = -t229 - t26 - t6 - t19 - t233 - t235 + t231 + t17 - t4 - t18 + t234 - t232 - t10 - t29 + t15;
            double t336 = l69 * t335 * t63;
            double t337 = t238 - t69 - t239 - t75 + t79 - t240 + t241 - t242 - t243 + t85 + t70 + t72;
            double t338 = t66 * t337 * t63;
            double t339 = l82 * t336 + t65 * t338;
            double t340 = -t247 + t94 - t92 + t97 - t93 - t248 + t249 - t250 + t251 - t252 - t103 - t106 - t253 - t254 - t255;
            double t341 = t91 * t340 * t63;
            double t342 = -t90 * t341 + t109 * t338;
            double t343 = -t111 * t341 + t112 * t336;
            double t344 = cclv1 * l39;
            double t345 = t1 * t5lmnQuv1;
            double t346 = t344 * t10klNnRuv2;
            double t347 = l39 * t5lmnQuv1;
            double t348 = cclv1 * l7 * l38;
            double t349 = t5lmnQuv1 * l7;
            double t350 = -t122 + 24 * t344 * t54 - t263 - t261 + 36 * t7klQuvw1 * cclv1 * t128 - t131 -
                          36 * t47 * t345 - 36 * p5Quv1 * t5lmnQuv1 * t128 + 36 * t47 * t346 - t134 + t268 + t267 +
                          24 * t136 * t347 - 36 * t22 * t348 - 36 * t132 * t346 - t139 + 36 * t30 * t349 * l38 +
                          36 * t132 * t345 + t140;
            double t351 = l69 * t350 * t63;
            double t352 = t42 * cclv1;
            double t353 = cclv1 * l5 * l40;
            double t354 = t273 - 36 * t46 * t47 * cclv1 + 36 * t5 * t5lmnQuv1 * l5 * l40 + t143 -
                          36 * t57 * t13 * t5lmnQuv1 + t274 + t277 + 36 * t41 * t352 - 36 * t44 * t353 +
                          24 * t52 * l4 * cclv1 + 24 * t347 * t35 - t278 + 36 * t347 * t56 + t144 +
                          36 * t20 * t40 * cclv1 + t151 - 36 * t20 * t5lmnQuv1 * l4 * p6Nuv2 - t153;
            double t355 = t66 * t354 * t63;
            double t356 = -t117 + l82 * t351 + t65 * t355;
            double t357 = t5lmnQuv1 * l8;
            double t358 = -24 * t357 * t50 + t162 - 24 * l40 * cclv1 * t163 + t288 + t289 - 36 * t31 * t353 + t291 +
                          36 * t9lmnnRmn * cclv1 * t128 - t290 + 36 * t349 * t45 + 36 * t14 * t352 + t292 - t165 -
                          36 * t357 * t61 - 36 * t357 * t43 + t169 + 36 * l11 * t5lmnQuv1 * t49 - t168 -
                          36 * t99 * t348;
            double t359 = t91 * t358 * t63;
            double t360 = -t286 - t90 * t359 + t109 * t355;
            double t361 = -t296 - t173 - t111 * t359 + t112 * t351;
            double t362 = t4jlmnQmn * l5;
            double t363 = fclv1 * l39;
            double t364 = t363 * t10klNnRuv2;
            double t365 = l39 * t4jlmnQmn;
            double t366 = fclv1 * l7 * l38;
            double t367 = t4jlmnQmn * l7;
            double t368 = -36 * t1 * t362 * l10 + t189 - 36 * p5Quv1 * t4jlmnQmn * t128 + 36 * t7klQuvw1 * fclv1 * t128 -
                          t186 + 24 * t363 * t54 + 36 * t47 * t364 - t308 - t180 - t191 + 24 * t136 * t365 + t300 -
                          t304 - t193 - 36 * t22 * t366 + t307 + 36 * t30 * t367 * l38 +
                          36 * t132 * t1 * t4jlmnQmn - 36 * t132 * t364;
            double t369 = l69 * t368 * t63;
            double t370 = t42 * fclv1;
            double t371 = fclv1 * l5 * l40;
            double t372 = -36 * t57 * t13 * t4jlmnQmn - 36 * t46 * t47 * fclv1 + t317 + t200 + t199 + 36 * t41 * t370 +
                          24 * t52 * l4 * fclv1 - t203 + 24 * t365 * t35 + 36 * t365 * t56 + 36 * t5 * t362 * l40 +
                          t315 + t205 + 36 * t20 * t40 * fclv1 - 36 * t20 * t4jlmnQmn * l4 * p6Nuv2 + t314 - t313 -
                          36 * t44 * t371;
            double t373 = t66 * t372 * t63;
            double t374 = t177 + l82 * t369 + t65 * t373;
            double t375 = t4jlmnQmn * l8;
            double t376 = -24 * t375 * t50 + t326 + t325 - 24 * l40 * fclv1 * t163 + t217 - t219 +
                          36 * t9lmnnRmn * fclv1 * t128 + 36 * t14 * t370 + t221 - t220 + t327 - 36 * t375 * t61 -
                          36 * t31 * t371 + 36 * t367 * t45 - 36 * t375 * t43 + 36 * l11 * t4jlmnQmn * t49 - t328 -
                          36 * t99 * t366 + t329;
            double t377 = t91 * t376 * t63;
            double t378 = t323 - t90 * t377 + t109 * t373;
            // t379 is 4*L3, used in column 8's row-0 Z group and in column 7's row-1 term.
            double t379 = 4 * L3;
            double t380 = t379 - 1 + t333 + t227 - t111 * t377 + t112 * t369;
            // Row 1 rebuilds each column's groups with x differences in place of y differences.
            // t381 = L3*l10 replaces l82 = L3*l11, t382 = L2*l4 replaces t65 = L2*l5, and so on
            // for t383–t386.
            double t381 = L3 * l10;
            double t382 = L2 * l4;
            double t383 = L3 * l7;
            double t384 = L1 * l4;
            double t385 = L2 * l7;
            double t386 = L1 * l10;
            // Row 1's explicit terms use squared y differences (l11^2, l5^2, l8^2), where row 0's
            // matching terms use squared x differences. Mixed products such as t117 appear in both
            // rows.
            double t387 = l11 * l11;
            double t388 = 2 * L3 * t387 * t115;
            double t389 = l5 * l5;
            double t390 = 2 * L2 * t389 * t119;
            double t391 = 2 * L1 * t389 * t119;
            double t392 = 2 * L1 * t387 * t115;
            double t393 = l8 * l8;
            double t394 = 2 * L3 * t393 * t284;
            double t395 = 2 * L2 * t393 * t284;

            // Row 0 is l30 = 1/l29 times the X, Y, Z groups weighted by -l7, -l10 and -l4. Because
            // the column 0, 3 and 6 coefficients cancel, Geom[r,0] + Geom[r,3] + Geom[r,6] is zero
            // in each row up to rounding.
            Geom[0, 0] = l30 * (-l7 * t89 - l10 * t110 - l4 * t113);
            Geom[0, 1] = l30 * (-l7 * t158 - l10 * t172 - l4 * t174);
            Geom[0, 2] = l30 * (-l7 * t213 - l10 * t226 - l4 * t228);
            Geom[0, 3] = l30 * (-l7 * t246 - l10 * t258 - l4 * t259);
            Geom[0, 4] = l30 * (-l7 * t282 - l10 * t295 - l4 * t297);
            Geom[0, 5] = l30 * (-l7 * t320 - l10 * t332 - l4 * t334);
            Geom[0, 6] = l30 * (-l7 * t339 - l10 * t342 - l4 * t343);
            Geom[0, 7] = l30 * (-l7 * t356 - l10 * t360 - l4 * t361);
            Geom[0, 8] = l30 * (-l7 * t374 - l10 * t378 - l4 * t380);
            // Each row-1 entry applies -l7, -l10, -l4 to groups rebuilt with x-difference weights.
            // It then adds l8, l11, l5 times the same column's row-0 X, Y, Z groups (t89, t110,
            // t113 here).
            Geom[1, 0] = l30 * (-l7 * (t381 * t64 + t382 * t88) - l10 * (-t383 * t108 + t384 * t88) -
                                l4 * (-t385 * t108 + t386 * t64) + l8 * t89 + l11 * t110 + l5 * t113);
            Geom[1, 1] = l30 * (-l7 * (t175 - 1 + t388 + t390 + t381 * t142 + t382 * t157) -
                                l10 * (t391 - t383 * t171 + t384 * t157) -
                                l4 * (t392 - t385 * t171 + t386 * t142) + l8 * t158 + l11 * t172 + l5 * t174);
            Geom[1, 2] = l30 * (-l7 * (-t117 - t121 + t381 * t198 + t382 * t212) -
                                l10 * (-t159 - t383 * t225 + t384 * t212) -
                                l4 * (-t173 - t385 * t225 + t386 * t198) + l8 * t213 + l11 * t226 + l5 * t228);
            Geom[1, 3] = l30 * (-l7 * (t381 * t237 + t382 * t245) - l10 * (-t383 * t257 + t384 * t245) -
                                l4 * (-t385 * t257 + t386 * t237) + l8 * t246 + l11 * t258 + l5 * t259);
            Geom[1, 4] = l30 * (-l7 * (t390 + t381 * t272 + t382 * t281) -
                                l10 * (t321 - 1 + t391 + t394 - t383 * t294 + t384 * t281) -
                                l4 * (t395 - t385 * t294 + t386 * t272) + l8 * t282 + l11 * t295 + l5 * t297);
            Geom[1, 5] = l30 * (-l7 * (-t121 + t381 * t310 + t382 * t319) -
                                l10 * (-t159 - t286 - t383 * t331 + t384 * t319) -
                                l4 * (-t296 - t385 * t331 + t386 * t310) + l8 * t320 + l11 * t332 + l5 * t334);
            Geom[1, 6] = l30 * (-l7 * (t381 * t336 + t382 * t338) - l10 * (-t383 * t341 + t384 * t338) -
                                l4 * (-t385 * t341 + t386 * t336) + l8 * t339 + l11 * t342 + l5 * t343);
            Geom[1, 7] = l30 * (-l7 * (t388 + t381 * t351 + t382 * t355) -
                                l10 * (t394 - t383 * t359 + t384 * t355) -
                                l4 * (t379 - 1 + t395 + t392 - t385 * t359 + t386 * t351) + l8 * t356 + l11 * t360 + l5 * t361);
            Geom[1, 8] = l30 * (-l7 * (-t117 + t381 * t369 + t382 * t373) -
                                l10 * (-t286 - t383 * t377 + t384 * t373) -
                                l4 * (-t296 - t173 - t385 * t377 + t386 * t369) + l8 * t374 + l11 * t378 + l5 * t380);
        }
        /// <summary>
        /// Forms the 9×9 geometric stiffness kg by three-point quadrature of B^T·M·B over the
        /// triangle. M is the 2×2 symmetric force matrix interpolated from force, which needs 9
        /// entries: force[3p], force[3p+1] and force[3p+2] are m11, m22 and m12 of vertex p. kg
        /// must be at least 9×9. Only its top-left 9×9 block is overwritten.
        /// </summary>
        public static void XuGeomK(double[,] kg, double[] x, double[] y, double[] force)
        {
            int i, j, k;

            // Ba holds 9 nodal columns plus columns 9 and 10 for the product di*dj*dk. Ka starts
            // zeroed and accumulates over all three points.
            double[,] Ba = new double[2, 11];
            double[,] Ma = new double[2, 2];
            double[,] Ka = new double[11, 11];

            // The points are the edge midpoints in area coordinates: (0, ½, ½), (½, 0, ½) and (½,
            // ½, 0). Each has weight ⅓, and the third weight is written with ten digits, so the
            // weights sum to just under 1.
            double[] w = { 1.0 / 3.0, 1.0 / 3.0, 0.3333333333 };
            double[] g = { 0.0, 0.5, 0.5 };
            double[] h = { 0.5, 0.0, 0.5 };
            double[] n = { 0.5, 0.5, 0.0 };

            // DetJacobi is the signed triangle area, the same expression as l29 times ½. It is 0.5
            // for (0,0), (1,0), (0,1). A clockwise triangle makes it negative and flips the sign
            // of kg.
            double DetJacobi = ((y[0] - y[1]) * (x[2] - x[0]) - (y[2] - y[0]) * (x[0] - x[1])) * 0.5;
            for (i = 0; i < 3; i++)
            {
                // Force components are interpolated linearly between the vertices. At point 0, g
                // is 0, so m11 = 0.5*force[3] + 0.5*force[6], the mean of vertices 1 and 2.
                double m11 = g[i] * force[0] + h[i] * force[3] + n[i] * force[6];
                double m22 = g[i] * force[1] + h[i] * force[4] + n[i] * force[7];
                double m12 = g[i] * force[2] + h[i] * force[5] + n[i] * force[8];

                Ma[0, 0] = m11; Ma[0, 1] = m12; Ma[1, 0] = m12; Ma[1, 1] = m22;

                double di = g[i], dj = h[i], dk = n[i];

                // Ba is reused across points, so it is cleared before each point's entries are
                // placed.
                for (j = 0; j < 11; j++)
                {
                    Ba[0, j] = 0.0;
                    Ba[1, j] = 0.0;
                }
                // Before reordering, vertex p's weight is at column 3p+1 in row 0 and at column
                // 3p+2 in row 1. Columns 0, 3 and 6 stay zero at every point, so those rows and
                // columns of kg receive nothing from the quadrature.
                Ba[0, 1] = di;
                Ba[1, 2] = di;
                Ba[0, 4] = dj;
                Ba[1, 5] = dj;
                Ba[0, 7] = dk;
                Ba[1, 8] = dk;
                Ba[0, 9] = di * dj * dk;
                Ba[1, 10] = Ba[0, 9];
                // For each vertex, the new column 3p+1 takes old column 3p+2, and the new 3p+2
                // takes minus old 3p+1. At point 0 this leaves Ba[1,4]=0.5, Ba[0,5]=-0.5,
                // Ba[1,7]=0.5 and Ba[0,8]=-0.5.
                for (j = 0; j < 3; j++)
                {
                    int j2 = j * 3 + 1;
                    int j3 = j2 + 1;
                    for (k = 0; k < 2; k++)
                    {
                        double kmp = -Ba[k, j2]; Ba[k, j2] = Ba[k, j3]; Ba[k, j3] = kmp;
                        // This test sits inside the row loop, so columns 9 and 10 are swapped once
                        // per row, and only on the last vertex pass.
                        if (j == 2) { kmp = -Ba[k, 9]; Ba[k, 9] = Ba[k, 10]; Ba[k, 10] = kmp; }
                    }
                }

                for (j = 0; j < 11; j++)
                {
                    // tp1 and tp2 are the components of Ma times column j of Ba; Ma[1,0] stands in
                    // for Ma[0,1] because Ma is symmetric.
                    double tp1 = Ba[0, j] * Ma[0, 0] + Ba[1, j] * Ma[1, 0];
                    double tp2 = Ba[0, j] * Ma[1, 0] + Ba[1, j] * Ma[1, 1];
                    // Only entries with k from j to 8 are accumulated, giving the lower triangle
                    // of rows 0–8. Each is scaled by the area and the point weight.
                    for (k = j; k < 9; k++)
                    {
                        Ka[k, j] += (tp1 * Ba[0, k] + tp2 * Ba[1, k]) * DetJacobi * w[i];
                    }
                }
            }
            // The upper triangle is copied from the lower triangle so Ka is symmetric before
            // elimination.
            for (i = 1; i < 11; i++)
            {
                for (j = 0; j < i; j++)
                {
                    Ka[j, i] = Ka[i, j];
                }
            }
            // For i = 10, then 9, and only when Ka[i,i] is positive, this subtracts
            // Ka[k,i]*Ka[i,j]/Ka[i,i] from Ka[k,j] for all k, j ≤ i. The final j = i pass has fp =
            // -1, which zeroes column i.
            for (i = 10; i >= 9; i--)
            {
                if (Ka[i, i] > 0.0)
                {
                    for (j = 0; j <= i; j++)
                    {
                        double fp = -Ka[i, j] / Ka[i, i];
                        for (k = 0; k <= i; k++)
                        {
                            Ka[k, j] += fp * Ka[k, i];
                        }
                    }
                }
            }

            // Only the first 9 rows and columns of Ka go to kg; rows and columns 9 and 10 are
            // dropped.
            for (i = 0; i < 9; i++)
            {
                for (j = 0; j < 9; j++)
                {
                    kg[i, j] = Ka[i, j];
                }
            }
            return;
        }

        private int BendTotalK(double[] x, double[] y, double[] t, double e, double nu, double[,] s,
            ref double totare, ref double totvol)
        {
            // Returns 1 as soon as DSTBendK or DSTShearK reports a nonzero result, before s is
            // touched, and returns 0 after s is filled. totare and totvol are handed to DSTBendK
            // unchanged.
            int i, j;
            double[,] sumBend = new double[9, 9];
            double[,] sumShear = new double[9, 9];  //剪切刚度单独计算
            // th is the mean of the three nodal thicknesses and feeds only DSTConstants. The
            // per-node t array is still passed to both stiffness routines.
            double th = (t[0] + t[1] + t[2]) / 3.0;

            double[] ee = new double[18];
            // This must run before both stiffness calls because ee feeds them. The out parameter
            // replaces the array allocated on the line above.
            DSTConstants(x, y, out ee, e, nu, th);

            //计算DSTBending刚度矩阵
            if (DSTBendK(x, y, t, e, nu, sumBend, ee, ref totare, ref totvol) != 0) return 1;

            //计算DST shear(剪力)刚度矩阵
            if (DSTShearK(x, y, t, e, nu, sumShear, ee) != 0) return 1;

            // ib swaps the second and third unknown of each vertex. For example, s[1,0] receives
            // sumBend[2,0] + sumShear[2,0].
            uint[] ib = new uint[] { 0, 2, 1, 3, 5, 4, 6, 8, 7 };
            for (i = 0; i < ib.Length; i++)
            {
                for (j = 0; j <= i; j++)
                {
                    // Only the lower triangle and the diagonal are written here. The upper
                    // triangle still holds whatever the caller passed until the mirror loop below.
                    s[i, j] = sumBend[ib[i], ib[j]] + sumShear[ib[i], ib[j]];
                }
            }

            //矩阵的索引调整,微分符号的变化
            for (i = 0; i < ib.Length; i++)
            {

                // Each entry is negated once for each of its two indices that lies in {1, 4, 7}.
                // So s[2,1] changes sign, while s[1,1] and s[4,1] are negated twice and keep their
                // value.
                s[i, 1] *= -1;
                s[i, 4] *= -1;
                s[i, 7] *= -1;

                s[1, i] *= -1;
                s[4, i] *= -1;
                s[7, i] *= -1;

            }
            // Copying the lower triangle over the upper one discards the old upper entries,
            // including those just negated, so s ends symmetric.
            for (i = 1; i < ib.Length; i++)
            {

                for (j = 0; j < i; j++)
                {

                    s[j, i] = s[i, j];

                }
            }

            // Success: s now holds the summed, reordered and sign-adjusted 9×9 matrix.
            return 0;
        }

    }
}
