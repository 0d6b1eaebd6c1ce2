/*
 * Computes bending moments for a triangular plate element at three sampling points, building the
 * DST curvature matrix itself and taking other formulations' strain matrices from ShellB.
 * ShellMoments averages the nodal thicknesses and forms the isotropic bending rigidity matrix. At
 * each point it gets a strain matrix, multiplies rigidity by that matrix and by the element
 * displacement vector, and accumulates three moment components. For THICK_DST it first reorders
 * each node's rotations and has DSTConstants fill the constants array that DSTBbMatrix reads at
 * every point. For THICK_XU it first solves two enhancement values from the kXu coupling rows and
 * appends them as displacement slots 9 and 10.
 */
using System;

namespace IXRARIX.FEA.Engine
{

	public partial class AnalysisPlate : EngineObject
	{
        /// <summary>
        /// Overwrites all 27 entries of the 3×9 dstBb, evaluated at area coordinates (L1, L2, L3).
        /// Row 0 is the x-derivative of a first field, row 1 the y-derivative of a second field,
        /// and row 2 the sum of the cross derivatives. The columns are three per node: 0–2 for node
        /// 0, 3–5 for node 1 and 6–8 for node 2. Everything is first differentiated with respect to
        /// L1, L2 and L3, and then converted to x and y by the chain rule at the end.
        /// </summary>
        private void DSTBbMatrix(double[,] dstBb, double[] x, double[] y, double L1, double L2, double L3, double[] constants, double nu, double h)
        {
            // Edge differences: (a,b) runs from node 1 to node 0, (c,d) from node 2 to node 1, and
            // (e,f) from node 0 to node 2. For nodes (0,0), (1,0), (0,1) they are a = −1, b = 0, c
            // = 1, d = −1, e = 0, f = 1. This example triangle is used in the comments below.
            double a = x[0] - x[1]; double b = y[0] - y[1];
            double c = x[1] - x[2]; double d = y[1] - y[2];
            double e = x[2] - x[0]; double f = y[2] - y[0];
            //Cross product
            double cp2 = e * b - a * f;
            // Edge lengths: l32 is node0–node1, l22 is node1–node2 and l12 is node2–node0; the
            // example gives 1, √2 and 1. A zero-length edge makes the reciprocals t41, t229 or
            // t255 infinite.
            double l32 = Math.Sqrt(Math.Pow(a, 2) + Math.Pow(b, 2));
            double l22 = Math.Sqrt(Math.Pow(c, 2) + Math.Pow(d, 2));
            double l12 = Math.Sqrt(Math.Pow(e, 2) + Math.Pow(f, 2));

            // The constants are unpacked by position, with index 13 named t143. Only the six
            // values t74, t84, t94, t164, t174 and t184 enter the shared denominator t225. The
            // rest come in pairs, each pair feeding exactly one column: t14/t104 column 1,
            // t44/t134 column 2, t24/t114 column 4, t54/t143 column 5, t34/t124 column 7, and
            // t64/t154 column 8. Columns 0, 3 and 6 use only the shared six.
            double t14 = constants[0];
            double t24 = constants[1];
            double t34 = constants[2];
            double t44 = constants[3];
            double t54 = constants[4];
            double t64 = constants[5];
            double t74 = constants[6];
            double t84 = constants[7];
            double t94 = constants[8];
            double t104 = constants[9];
            double t114 = constants[10];
            double t124 = constants[11];
            double t134 = constants[12];
            double t143 = constants[13];
            double t154 = constants[14];
            double t164 = constants[15];
            double t174 = constants[16];
            double t184 = constants[17];

            // cp2 = e·b − a·f is twice the signed triangle area, positive for counter-clockwise
            // nodes; the example gives 0·0 − (−1)(1) = 1. The nodes must not be collinear, since
            // cp2 = 0 makes t25 and therefore every entry non-finite.
            double t25 = 1 / cp2;
            double t38 = L3 * e;
            // Reciprocal edge lengths scale the three edge terms: t41 = 1/l12 here, then t229 =
            // 1/l32 and t255 = 1/l22 further down.
            double t41 = 1 / l12;
            double t50 = c * t74;
            double t51 = 36 * t50 * l32;
            double t57 = b * l22;
            double t58 = 36 * t57 * t184;
            double t66 = f * l22;
            double t67 = 36 * t66 * t184;
            double t73 = l22 * a;
            double t74_ = 36 * t73 * t94;
            double t79 = e * t94;
            double t80 = 36 * t79 * l22;
            double t85 = t164 * d;
            double t86 = 36 * t85 * l32;
            double t88 = l22 * l32;
            double t89 = 24 * t88;
            double t91 = e * t74;
            double t94_ = t184 * d;
            double t97 = 54 * t91 * t94_;
            double t101 = t74 * t184;
            double t105 = c * f;
            double t106 = 54 * t101 * t105;
            double t110 = t74 * a;
            double t113 = 54 * t94_ * t110;
            double t116 = b * c;
            double t117 = 54 * t116 * t101;
            double t120 = t164 * b;
            double t122 = c * t94;
            double t123 = 54 * t120 * t122;
            double t125 = 54 * t164 * t94 * t105;
            double t130 = a * t94;
            double t133 = 54 * t85 * t130;
            double t200 = e * t164;
            double t201 = t94 * d;
            double t202 = 54 * t200 * t201;
            // t203, t251 and t274 are the column-0 numerators for the three edges. Columns 3 and 6
            // reuse many of the same products with changed signs: t409, t417, t429 and t510, t512,
            // t515.
            double t203 = t51 + t58 + t67 + t74_ + t80 + t86 + t89 - t97 + t106 - t113 + t117 - t123 - t125 + t133 + t202;
            double t204 = t94 * l12;
            double t205 = e * t84;
            double t206 = t174 * e;
            double t207 = t174 * f;
            double t208 = t207 * l32;
            double t209 = l22 * t174;
            double t210 = f * l32;
            double t211 = l22 * t184;
            double t212 = f * a;
            double t213 = t212 * t84;
            double t214 = l32 * l12;
            double t215 = t122 * l12;
            double t216 = l12 * a;
            double t217 = t216 * t74;
            double t218 = l32 * e * t84;
            double t219 = t130 * l12;
            double t220 = t164 * c;
            double t221 = t84 * f;
            double t222 = t221 * l32;
            double t223 = d * l32;
            double t224 = t91 * t174;
            double t225 = 6 * t73 * t204 + 9 * t57 * t184 * e * t84 + 6 * t88 * t205 - 9 * t57 * t206 * t94 + 9 * t50 * t208 + 6 * t209 * t210 - 9 * t211 * t213 + 6 * t85 * t214 - 9 * t120 * t215 + 4 * t88 * l12 - 9 * t94_ * t217 + 6 * t50 * t214 + 9 * t85 * t218 + 9 * t209 * t212 * t94 + 9 * t85 * t219 - 9 * t220 * t222 + 9 * t116 * t101 * l12 - 9 * t223 * t224 + 6 * t57 * t184 * l12;
            // t225 is the denominator shared by every column. It depends only on geometry and the
            // six shared constants, not on L1, L2 or L3, so it has the same value at every
            // sampling point. If it is zero, all entries become non-finite.
            double t226 = 1 / t225;
            // t227 = t203/(l12·t225) is the column-0 coefficient of edge node2–node0. t252 (edge
            // node0–node1) and t275 (edge node1–node2) are built the same way below.
            double t227 = t41 * t203 * t226;
            double t228 = L2 * a;
            double t229 = 1 / l32;
            double t230 = 36 * t50 * l12;
            double t231 = l22 * e;
            double t232 = 36 * t231 * t84;
            double t233 = d * e;
            double t234 = t74 * t174;
            double t235 = 54 * t233 * t234;
            double t236 = 54 * t50 * t207;
            double t237 = 24 * l22 * l12;
            double t238 = 36 * t57 * t174;
            double t239 = 54 * t116 * t234;
            double t240 = d * t174;
            double t241 = 54 * t240 * t110;
            double t242 = 54 * t85 * t205;
            double t243 = 54 * t220 * t221;
            double t244 = a * t84;
            double t245 = 54 * t85 * t244;
            double t246 = 36 * t85 * l12;
            double t247 = c * t84;
            double t248 = 54 * t120 * t247;
            double t249 = 36 * t209 * f;
            double t250 = 36 * t73 * t84;
            double t251 = t230 + t232 - t235 + t236 + t237 + t238 + t239 - t241 + t242 - t243 + t245 + t246 - t248 + t249 + t250;
            double t252 = t229 * t251 * t226;
            // The first field for column 0 is L1L3·e·t227 − L1L2·a·t252 − L2L3·c·t275. t253, t277
            // and t280 are its partial derivatives with respect to L1, L2 and L3; for example,
            // differentiating by L1 leaves L3·e·t227 − L2·a·t252.
            double t253 = t38 * t227 - t228 * t252;
            double t254 = L3 * c;
            double t255 = 1 / l22;
            double t256 = 36 * t240 * l32;
            double t257 = l32 * c;
            double t258 = 36 * t257 * t84;
            double t259 = 36 * t215;
            double t260 = 36 * t94_ * l12;
            double t261 = b * t174;
            double t262 = 54 * t261 * t122;
            double t263 = b * t184;
            double t264 = 54 * t263 * t247;
            double t265 = 54 * t206 * t201;
            double t266 = t174 * t94;
            double t267 = d * a;
            double t268 = 54 * t266 * t267;
            double t269 = 54 * t94_ * t205;
            double t270 = 54 * t94_ * t244;
            double t271 = t184 * c;
            double t272 = 54 * t271 * t221;
            double t273 = 54 * t266 * t105;
            double t274 = t256 + t258 - t259 - t260 - t262 + t264 + t265 + t268 - t269 - t270 + t272 - t273;
            double t275 = t255 * t274 * t226;
            double t276 = L1 * a;
            double t277 = -t254 * t275 - t276 * t252;
            double t278 = L2 * c;
            double t279 = L1 * e;
            double t280 = -t278 * t275 + t279 * t227;
            double t281 = 4 * L1;
            double t282 = f * f;
            double t283 = l12 * l12;
            double t284 = 1 / t283;
            double t285 = 2 * L3 * t282 * t284;
            double t286 = b * b;
            double t287 = l32 * l32;
            double t288 = 1 / t287;
            double t289 = 2 * L2 * t286 * t288;
            double t290 = 4 * t231 * l32;
            double t291 = b * t94;
            double t292 = 9 * t200 * t291 * c;
            double t293 = 6 * t91 * t257;
            double t294 = t104 * d;
            double t295 = e * b;
            double t296 = 9 * t295 * t101 * c;
            double t297 = t14 * l22;
            double t298 = t94 * l22;
            double t299 = t298 * t104;
            double t300 = t14 * d * l32;
            double t301 = 6 * t200 * t223;
            double t302 = t105 * l32;
            double t303 = t164 * f;
            double t304 = t130 * c;
            double t305 = 9 * t303 * t304;
            double t306 = t184 * f;
            double t307 = 6 * t212 * t211;
            double t308 = t74 * t104;
            double t309 = l22 * t104;
            double t310 = 9 * t101 * t105 * a;
            double t311 = 6 * t295 * t211;
            double t312 = -t290 + t292 - t293 - 36 * t91 * t294 * l32 - t296 + 36 * t295 * t297 * t184 - 36 * t295 * t299 + 36 * t200 * t300 - t301 - 36 * t164 * t14 * t302 - t305 - 36 * t297 * t306 * a + t307 + 36 * t212 * t299 + 36 * t308 * t302 + 24 * t210 * t309 + t310 - t311 + 24 * e * t14 * t88;
            double t313 = t41 * t312 * t226;
            double t314 = 6 * t209 * t212;
            double t315 = 9 * t50 * t207 * a;
            double t316 = t14 * l12;
            double t317 = 4 * t73 * l12;
            double t318 = 6 * t50 * t216;
            double t319 = 9 * t116 * t224;
            double t320 = 6 * t85 * t216;
            double t321 = 9 * t220 * t213;
            double t322 = t247 * e;
            double t323 = 9 * t120 * t322;
            double t324 = c * t14 * l12;
            double t325 = a * t14 * l12;
            double t326 = 6 * t57 * t206;
            double t327 = 36 * t294 * t217 + t314 + t315 + 36 * t309 * t213 - 24 * t73 * t316 + t317 - 24 * t57 * t104 * l12 - 36 * t116 * t308 * l12 - 36 * t209 * t212 * t14 + t318 - 36 * t57 * t104 * e * t84 - t319 + 36 * t57 * t206 * t14 + t320 - t321 + t323 + 36 * t120 * t324 - 36 * t85 * t325 - t326;
            double t328 = t229 * t327 * t226;
            // Column 1's first field adds the corner function L1(2L1−1), whose L1-derivative is
            // 4L1−1 (3 at node 0, −1 at the other corners). It also adds 2L·f²/l12² and
            // 2L·b²/l32², one for each edge meeting node 0, and then the edge-term pattern of
            // column 0 with the column-1 numerators t312, t327 and t339.
            double t329 = t281 - 1 + t285 + t289 + t38 * t313 - t228 * t328;
            double t330 = 2 * L1 * t286 * t288;
            double t331 = 6 * a * c * t204;
            double t332 = 9 * t263 * t322;
            double t333 = 9 * t271 * t213;
            double t334 = 9 * t261 * t79 * c;
            double t335 = 6 * t94_ * t216;
            double t336 = 6 * t257 * t205;
            double t337 = 6 * t206 * t223;
            double t338 = 9 * t207 * t304;
            double t339 = 36 * t104 * c * t222 - 24 * t294 * t214 - 24 * t257 * t316 - t331 - 36 * t263 * t324 - t332 + 36 * b * t104 * t215 + 36 * t94_ * t325 + t333 + t334 - t335 - 36 * t294 * t219 - 36 * t294 * t218 - t336 - t337 + 36 * t206 * t300 - 36 * t174 * t14 * t302 - t338;
            double t340 = t255 * t339 * t226;
            // The L2- and L3-derivatives of column 1 keep only the matching 2L1·b²/l32² or
            // 2L1·f²/l12² edge part and no corner term.
            double t341 = t330 - t254 * t340 - t276 * t328;
            double t342 = 2 * L1 * t282 * t284;
            double t343 = t342 - t278 * t340 + t279 * t313;
            double t344 = L3 * f;
            double t345 = t284 * e;
            double t346 = 2 * t344 * t345;
            double t347 = L2 * b;
            double t348 = t288 * a;
            double t349 = 2 * t347 * t348;
            double t350 = 4 * t210 * l22;
            double t351 = t134 * d;
            double t352 = t44 * l22 * t184;
            double t353 = 9 * t295 * t101 * d;
            double t354 = t298 * t134;
            double t355 = t44 * d * l32;
            double t356 = 6 * t66 * t130;
            double t357 = 6 * t50 * t210;
            double t358 = d * f;
            double t359 = 9 * t101 * t358 * a;
            double t360 = t74 * t134;
            double t361 = l22 * t134;
            double t362 = 6 * t303 * t223;
            double t363 = t130 * d;
            double t364 = 9 * t303 * t363;
            double t365 = 9 * t200 * t291 * d;
            double t366 = 6 * t295 * t298;
            double t367 = -t350 - 36 * t91 * t351 * l32 + 24 * e * t44 * t88 + 36 * t295 * t352 - t353 - 36 * t295 * t354 + 36 * t200 * t355 - 36 * t164 * t44 * t302 - t356 - 36 * t212 * t352 - t357 + 36 * t212 * t354 + t359 + 36 * t360 * t302 + 24 * t210 * t361 - t362 - t364 + t365 + t366;
            double t368 = t41 * t367 * t226;
            double t369 = 6 * t66 * t244;
            double t370 = t44 * l12;
            double t371 = 6 * t57 * t205;
            double t372 = 9 * t358 * t174 * a * t74;
            double t373 = t74 * l12;
            double t374 = 6 * t116 * t373;
            double t375 = 4 * t57 * l12;
            double t376 = 9 * b * d * t224;
            double t377 = d * l12;
            double t378 = 6 * t120 * t377;
            double t379 = 9 * t85 * t213;
            double t380 = t233 * t84;
            double t381 = 9 * t120 * t380;
            double t382 = a * t44 * l12;
            double t383 = c * t44 * l12;
            double t384 = -t369 + 36 * t351 * t217 + 36 * t361 * t213 - 24 * t73 * t370 - 36 * t209 * t212 * t44 - 24 * t57 * t134 * l12 + 36 * t57 * t206 * t44 + t371 + t372 + t374 - 36 * t57 * t134 * e * t84 - 36 * t116 * t360 * l12 + t375 - t376 + t378 - t379 + t381 - 36 * t85 * t382 + 36 * t120 * t383;
            double t385 = t229 * t384 * t226;
            // Column 2 has no 4L−1 term in its first field. It carries mixed edge terms
            // −2L·f·e/l12² and −2L·b·a/l32² instead, and its own 4L1−1 appears in the second field
            // (t566).
            double t386 = -t346 - t349 + t38 * t368 - t228 * t385;
            double t387 = L1 * b;
            double t388 = 2 * t387 * t348;
            double t389 = 9 * t261 * t79 * d;
            double t390 = 9 * t263 * t380;
            double t391 = 6 * t207 * t223;
            double t392 = 9 * t94_ * t213;
            double t393 = 6 * t263 * t377;
            double t394 = 6 * t116 * t204;
            double t395 = 6 * t247 * t210;
            double t396 = 9 * t207 * t363;
            double t397 = -24 * t257 * t370 + 36 * t94_ * t382 - 36 * t263 * t383 + t389 - t390 - 36 * t174 * t44 * t302 - t391 + t392 - t393 - t394 + 36 * b * t134 * t215 - t395 - 36 * t351 * t218 + 36 * t134 * c * t222 - 24 * t351 * t214 - t396 + 36 * t206 * t355 - 36 * t351 * t219;
            double t398 = t255 * t397 * t226;
            double t399 = -t388 - t254 * t398 - t276 * t385;
            double t400 = L1 * f;
            double t401 = 2 * t400 * t345;
            double t402 = -t401 - t278 * t398 + t279 * t368;
            double t403 = 36 * t303 * l32;
            double t404 = 36 * t91 * l32;
            double t405 = 54 * t79 * t120;
            double t406 = 54 * t306 * t110;
            double t407 = 54 * t303 * t130;
            double t408 = 54 * t91 * t263;
            double t409 = -t67 + t403 + t404 + t97 - t405 - t202 + t125 - t106 - t406 + t407 - t80 + t408;
            double t410 = t41 * t409 * t226;
            double t411 = 36 * t217;
            double t412 = 54 * t207 * t110;
            double t413 = 54 * t91 * t261;
            double t414 = 54 * t303 * t244;
            double t415 = 54 * t205 * t120;
            double t416 = 36 * l12 * b * t164;
            double t417 = -t230 - t411 - t232 - t412 + t235 - t236 - t237 + t413 + t414 - t246 - t242 - t415 + t243 - t416 - t249;
            double t418 = t229 * t417 * t226;
            // Column 3 repeats the column-0 pattern for node 1, using the numerators t409, t417
            // and t429 with the same t225 denominator.
            double t419 = t38 * t410 - t228 * t418;
            double t420 = 24 * t214;
            double t421 = 54 * t263 * t205;
            double t422 = 36 * t208;
            double t423 = 54 * t207 * t130;
            double t424 = 54 * t306 * t244;
            double t425 = 36 * t263 * l12;
            double t426 = 36 * t218;
            double t427 = 36 * t219;
            double t428 = 54 * t261 * t79;
            double t429 = t420 + t421 + t422 + t423 - t265 - t424 + t269 + t425 + t260 + t259 + t426 + t427 - t272 + t273 - t428;
            double t430 = t255 * t429 * t226;
            double t431 = -t254 * t430 - t276 * t418;
            double t432 = -t278 * t430 + t279 * t410;
            double t433 = 9 * t91 * t94_ * a;
            double t434 = t114 * d;
            double t435 = t298 * t114;
            double t436 = t24 * l22 * t184;
            double t437 = 9 * t200 * t363;
            double t438 = t24 * d * l32;
            double t439 = l22 * t114;
            double t440 = t74 * t114;
            double t441 = 6 * t303 * t257;
            double t442 = 6 * t79 * t73;
            double t443 = -t292 + t293 - t433 + 24 * e * t24 * t88 - 36 * t91 * t434 * l32 - 36 * t295 * t435 + t296 + 36 * t295 * t436 + t437 + 36 * t200 * t438 - 36 * t164 * t24 * t302 - 36 * t212 * t436 + 36 * t212 * t435 + 24 * t210 * t439 + t307 + 36 * t440 * t302 + t441 + t442;
            double t444 = t41 * t443 * t226;
            double t445 = 6 * t73 * t205;
            double t446 = t24 * l12;
            double t447 = 9 * t267 * t224;
            double t448 = c * l12;
            double t449 = 6 * t120 * t448;
            double t450 = a * t24 * l12;
            double t451 = a * e * t84;
            double t452 = 9 * t85 * t451;
            double t453 = c * t24 * l12;
            double t454 = 36 * t434 * t217 + t445 + t314 + 36 * t439 * t213 - 24 * t73 * t446 + 36 * t57 * t206 * t24 - 24 * t57 * t114 * l12 - 36 * t209 * t212 * t24 - t447 + t317 + t319 - 36 * t57 * t114 * e * t84 - 36 * t116 * t440 * l12 - t449 + t320 - 36 * t85 * t450 + t452 - t323 + 36 * t120 * t453;
            double t455 = t229 * t454 * t226;
            double t456 = t289 + t38 * t444 - t228 * t455;
            double t457 = 4 * L2;
            double t458 = d * d;
            double t459 = l22 * l22;
            double t460 = 1 / t459;
            double t461 = 2 * L3 * t458 * t460;
            double t462 = 9 * t94_ * t451;
            double t463 = 6 * t263 * t448;
            double t464 = 6 * t207 * t257;
            double t465 = 4 * t257 * l12;
            double t466 = 9 * t206 * t363;
            double t467 = t336 - t462 - 36 * t263 * t453 + t332 + t463 + t464 + 36 * t94_ * t450 - t334 + 36 * b * t114 * t215 + t465 - 36 * t434 * t219 + 36 * t114 * c * t222 - 36 * t434 * t218 - 24 * t257 * t446 - 24 * t434 * t214 + t466 + 36 * t206 * t438 - 36 * t174 * t24 * t302 - t335;
            double t468 = t255 * t467 * t226;
            // 4L2−1 appears in the L2-derivative of column 4's first field, just as 4L1−1 does for
            // column 1, which places columns 3–5 on node 1.
            double t469 = t457 - 1 + t330 + t461 - t254 * t468 - t276 * t455;
            double t470 = 2 * L2 * t458 * t460;
            double t471 = t470 - t278 * t468 + t279 * t444;
            double t472 = t143 * d;
            double t473 = 6 * t91 * t223;
            double t474 = t54 * l22 * t184;
            double t475 = t298 * t143;
            double t476 = t54 * d * l32;
            double t477 = t122 * f;
            double t478 = 9 * t120 * t477;
            double t479 = 6 * b * f * t211;
            double t480 = 9 * b * t74 * t271 * f;
            double t481 = t74 * t143;
            double t482 = l22 * t143;
            double t483 = 24 * e * t54 * t88 - 36 * t91 * t472 * l32 + t473 + 36 * t295 * t474 - 36 * t295 * t475 + 36 * t200 * t476 - t478 + t479 + t480 + 36 * t212 * t475 - t359 + 36 * t481 * t302 - 36 * t212 * t474 + 24 * t210 * t482 + t362 + t364 - 36 * t164 * t54 * t302 + t366;
            double t484 = t41 * t483 * t226;
            double t485 = t54 * l12;
            double t486 = 6 * t267 * t373;
            double t487 = 6 * t57 * t207;
            double t488 = 9 * t116 * t234 * f;
            double t489 = a * t54 * l12;
            double t490 = c * t54 * l12;
            double t491 = t247 * f;
            double t492 = 9 * t120 * t491;
            double t493 = 36 * t472 * t217 + 36 * t482 * t213 - 24 * t73 * t485 + 36 * t57 * t206 * t54 - 36 * t57 * t143 * e * t84 - 24 * t57 * t143 * l12 - t372 - t486 - 36 * t209 * t212 * t54 + t487 + t375 - 36 * t116 * t481 * l12 + t374 + t371 + t488 + t379 - 36 * t85 * t489 + 36 * t120 * t490 - t492;
            double t494 = t229 * t493 * t226;
            double t495 = -t349 + t38 * t484 - t228 * t494;
            double t496 = L3 * d;
            double t497 = t460 * c;
            double t498 = 2 * t496 * t497;
            double t499 = 4 * t223 * l12;
            double t500 = 9 * t263 * t491;
            double t501 = 9 * t261 * t477;
            double t502 = 6 * t223 * t205;
            double t503 = 6 * t267 * t204;
            double t504 = t499 + 36 * t143 * c * t222 - 24 * t472 * t214 - 36 * t472 * t219 - 36 * t263 * t490 + t500 - t394 + 36 * b * t143 * t215 - 24 * t257 * t485 - 36 * t174 * t54 * t302 + t396 + t391 + 36 * t206 * t476 + 36 * t94_ * t489 - t501 - t392 + t502 + t503 - 36 * t472 * t218;
            double t505 = t255 * t504 * t226;
            double t506 = -t388 - t498 - t254 * t505 - t276 * t494;
            double t507 = L2 * d;
            double t508 = 2 * t507 * t497;
            double t509 = -t508 - t278 * t505 + t279 * t484;
            double t510 = -t51 - t74_ - t86 - t403 - t89 + t405 - t404 - t133 - t117 + t406 - t58 + t113 + t123 - t407 - t408;
            double t511 = t41 * t510 * t226;
            double t512 = -t238 + t412 + t411 + t241 - t239 - t413 - t414 + t415 - t245 + t416 + t248 - t250;
            double t513 = t229 * t512 * t226;
            double t514 = t38 * t511 - t228 * t513;
            double t515 = -t256 - t422 - t258 - t420 + t262 - t425 - t423 + t424 - t421 - t264 + t428 - t426 - t427 - t268 + t270;
            double t516 = t255 * t515 * t226;
            double t517 = -t254 * t516 - t276 * t513;
            double t518 = -t278 * t516 + t279 * t511;
            double t519 = t298 * t124;
            double t520 = t124 * d;
            double t521 = t34 * l22 * t184;
            double t522 = t34 * d * l32;
            double t523 = t74 * t124;
            double t524 = l22 * t124;
            double t525 = -t290 - 36 * t295 * t519 + t433 - t442 - 36 * t91 * t520 * l32 + 36 * t295 * t521 - t437 + 36 * t200 * t522 - t301 + t441 + t305 - 36 * t212 * t521 - t310 + 36 * t212 * t519 + 36 * t523 * t302 + 24 * t210 * t524 - 36 * t164 * t34 * t302 - t311 + 24 * e * t34 * t88;
            double t526 = t41 * t525 * t226;
            double t527 = t34 * l12;
            double t528 = c * t34 * l12;
            double t529 = a * t34 * l12;
            double t530 = 36 * t520 * t217 - 36 * t209 * t212 * t34 - 24 * t73 * t527 - t318 + 36 * t524 * t213 + 36 * t57 * t206 * t34 - 24 * t57 * t124 * l12 - t445 + t447 - t315 - t326 - 36 * t57 * t124 * e * t84 - 36 * t116 * t523 * l12 - t452 - t449 + t321 + 36 * t120 * t528 - 36 * t85 * t529;
            double t531 = t229 * t530 * t226;
            double t532 = t285 + t38 * t526 - t228 * t531;
            double t533 = t465 - 24 * t257 * t527 - 36 * t263 * t528 + t331 - 36 * t174 * t34 * t302 - t333 + t463 + 36 * b * t124 * t215 + t462 + 36 * t124 * c * t222 + 36 * t94_ * t529 - 24 * t520 * t214 - 36 * t520 * t219 - 36 * t520 * t218 - t337 + t464 + 36 * t206 * t522 - t466 + t338;
            double t534 = t255 * t533 * t226;
            double t535 = t461 - t254 * t534 - t276 * t531;
            // For node 2 the corner term 4L3−1 enters the L3-derivative: here for column 7 and, in
            // t591, for column 8.
            double t536 = 4 * L3;
            double t537 = t536 - 1 + t470 + t342 - t278 * t534 + t279 * t526;
            double t538 = t154 * d;
            double t539 = t64 * l22 * t184;
            double t540 = t64 * d * l32;
            double t541 = t298 * t154;
            double t542 = t74 * t154;
            double t543 = l22 * t154;
            double t544 = -t350 - t365 + t473 - 36 * t91 * t538 * l32 + 36 * t295 * t539 + t353 + 36 * t200 * t540 + 36 * t212 * t541 - t357 - 36 * t212 * t539 + 36 * t542 * t302 - t479 - t480 + 24 * t210 * t543 - t356 + t478 + 24 * e * t64 * t88 - 36 * t164 * t64 * t302 - 36 * t295 * t541;
            double t545 = t41 * t544 * t226;
            double t546 = t64 * l12;
            double t547 = a * t64 * l12;
            double t548 = c * t64 * l12;
            double t549 = -36 * t209 * t212 * t64 - t369 - t486 + 36 * t543 * t213 + 36 * t538 * t217 - 24 * t73 * t546 + 36 * t57 * t206 * t64 - 24 * t57 * t154 * l12 - 36 * t57 * t154 * e * t84 - t488 - t487 - 36 * t116 * t542 * l12 + t376 - t378 - 36 * t85 * t547 - t381 + t492 + 36 * t120 * t548;
            double t550 = t229 * t549 * t226;
            double t551 = -t346 + t38 * t545 - t228 * t550;
            double t552 = -36 * t538 * t218 - 36 * t538 * t219 + 36 * t154 * c * t222 - 24 * t538 * t214 - t395 + t393 + 36 * b * t154 * t215 - t500 - 36 * t174 * t64 * t302 + t503 + t502 - t389 + t390 - 36 * t263 * t548 + t501 + t499 + 36 * t94_ * t547 - 24 * t257 * t546 + 36 * t206 * t540;
            double t553 = t255 * t552 * t226;
            double t554 = -t498 - t254 * t553 - t276 * t550;
            double t555 = -t508 - t401 - t278 * t553 + t279 * t545;
            // From here on the second field is built like the first, with the differences f, b, d
            // in place of e, a, c. For column 0 it is L1L3·f·t227 − L1L2·b·t252 − L2L3·d·t275, and
            // t556, t557 and t558 are its derivatives with respect to L1, L2 and L3.
            double t556 = t344 * t227 - t347 * t252;
            double t557 = -t496 * t275 - t387 * t252;
            double t558 = -t507 * t275 + t400 * t227;
            double t559 = -t346 - t349 + t344 * t313 - t347 * t328;
            double t560 = -t388 - t496 * t340 - t387 * t328;
            double t561 = -t401 - t507 * t340 + t400 * t313;
            double t562 = e * e;
            double t563 = 2 * L3 * t562 * t284;
            double t564 = a * a;
            double t565 = 2 * L2 * t564 * t288;
            double t566 = t281 - 1 + t563 + t565 + t344 * t368 - t347 * t385;
            double t567 = 2 * L1 * t564 * t288;
            double t568 = t567 - t496 * t398 - t387 * t385;
            double t569 = 2 * L1 * t562 * t284;
            double t570 = t569 - t507 * t398 + t400 * t368;
            double t571 = t344 * t410 - t347 * t418;
            double t572 = -t496 * t430 - t387 * t418;
            double t573 = -t507 * t430 + t400 * t410;
            double t574 = -t349 + t344 * t444 - t347 * t455;
            double t575 = -t498 - t388 - t496 * t468 - t387 * t455;
            double t576 = -t508 - t507 * t468 + t400 * t444;
            double t577 = t565 + t344 * t484 - t347 * t494;
            double t578 = c * c;
            double t579 = 2 * L3 * t578 * t460;
            double t580 = t457 - 1 + t579 + t567 - t496 * t505 - t387 * t494;
            double t581 = 2 * L2 * t578 * t460;
            double t582 = t581 - t507 * t505 + t400 * t484;
            double t583 = t344 * t511 - t347 * t513;
            double t584 = -t496 * t516 - t387 * t513;
            double t585 = -t507 * t516 + t400 * t511;
            double t586 = -t346 + t344 * t526 - t347 * t531;
            double t587 = -t498 - t496 * t534 - t387 * t531;
            double t588 = -t508 - t401 - t507 * t534 + t400 * t526;
            double t589 = t563 + t344 * t545 - t347 * t550;
            double t590 = t579 - t496 * t553 - t387 * t550;
            double t591 = t536 - 1 + t581 + t569 - t507 * t553 + t400 * t545;

            // Chain rule: ∂L1/∂x = d/cp2, ∂L2/∂x = f/cp2 and ∂L3/∂x = b/cp2, so row 0 is the
            // x-derivative of the first field. In the example L1 = 1−x−y, and indeed d/cp2 = −1.
            dstBb[0, 0] = t25 * (d * t253 + f * t277 + b * t280);
            dstBb[0, 1] = t25 * (d * t329 + f * t341 + b * t343);
            dstBb[0, 2] = t25 * (d * t386 + f * t399 + b * t402);
            dstBb[0, 3] = t25 * (d * t419 + f * t431 + b * t432);
            dstBb[0, 4] = t25 * (d * t456 + f * t469 + b * t471);
            dstBb[0, 5] = t25 * (d * t495 + f * t506 + b * t509);
            dstBb[0, 6] = t25 * (d * t514 + f * t517 + b * t518);
            dstBb[0, 7] = t25 * (d * t532 + f * t535 + b * t537);
            dstBb[0, 8] = t25 * (d * t551 + f * t554 + b * t555);
            // ∂L1/∂y = −c/cp2, ∂L2/∂y = −e/cp2 and ∂L3/∂y = −a/cp2, so row 1 is the y-derivative
            // of the second field. In the example −a/cp2 = 1, which matches L3 = y.
            dstBb[1, 0] = t25 * (-c * t556 - e * t557 - a * t558);
            dstBb[1, 1] = t25 * (-c * t559 - e * t560 - a * t561);
            dstBb[1, 2] = t25 * (-c * t566 - e * t568 - a * t570);
            dstBb[1, 3] = t25 * (-c * t571 - e * t572 - a * t573);
            dstBb[1, 4] = t25 * (-c * t574 - e * t575 - a * t576);
            dstBb[1, 5] = t25 * (-c * t577 - e * t580 - a * t582);
            dstBb[1, 6] = t25 * (-c * t583 - e * t584 - a * t585);
            dstBb[1, 7] = t25 * (-c * t586 - e * t587 - a * t588);
            dstBb[1, 8] = t25 * (-c * t589 - e * t590 - a * t591);
            // Row 2 adds the y-derivative of the first field to the x-derivative of the second,
            // reusing the L-derivatives already formed for rows 0 and 1.
            dstBb[2, 0] = t25 * (-c * t253 - e * t277 - a * t280 + d * t556 + f * t557 + b * t558);
            dstBb[2, 1] = t25 * (-c * t329 - e * t341 - a * t343 + d * t559 + f * t560 + b * t561);
            dstBb[2, 2] = t25 * (-c * t386 - e * t399 - a * t402 + d * t566 + f * t568 + b * t570);
            dstBb[2, 3] = t25 * (-c * t419 - e * t431 - a * t432 + d * t571 + f * t572 + b * t573);
            dstBb[2, 4] = t25 * (-c * t456 - e * t469 - a * t471 + d * t574 + f * t575 + b * t576);
            dstBb[2, 5] = t25 * (-c * t495 - e * t506 - a * t509 + d * t577 + f * t580 + b * t582);
            dstBb[2, 6] = t25 * (-c * t514 - e * t517 - a * t518 + d * t583 + f * t584 + b * t585);
            dstBb[2, 7] = t25 * (-c * t532 - e * t535 - a * t537 + d * t586 + f * t587 + b * t588);
            dstBb[2, 8] = t25 * (-c * t551 - e * t554 - a * t555 + d * t589 + f * t590 + b * t591);
        }

        /// <summary>
        /// Writes nine values into moments, three per sampling point, with point i at indices 3i to
        /// 3i+2 in the row order of the strain matrix. xt, yt and tt need three node values each,
        /// and disp at least nine. kXu is read only for THICK_XU and then needs two rows and at
        /// least eleven columns. Here e is used as the elastic modulus in the rigidity formula; it
        /// is not an edge difference as in DSTBbMatrix.
        /// </summary>
        private void ShellMoments(double[] xt, double[] yt, double[] tt, double e, double nu, double[] disp, double[] moments, ETPlateBendingFormulation bendingType, double[,] kXu)
        {
            int i, k;
            double pd;

            // These are fresh zero arrays: sb and sbh/sbs are the 9- and 11-column strain
            // matrices, and d is the displacement vector with two extra slots. The += accumulation
            // into m relies on m starting at zero.
            double[,] pb = new double[3, 3];
            double[,] sb = new double[3, 9];
            double[,] sbh = new double[3, 11];
            double[,] sbs = new double[2, 11];
            double[] constants = new double[18];
            double[] m = new double[9];
            double[] d = new double[11];
            double[,] dbi = new double[3, 11];

            // Three interior sampling points, point i lying near node i: it weights that node by
            // 0.797… and the other two by 0.101… each. Each triple sums to one within rounding.
            double[] areaCoordinatesL1 = new double[] { 0.7974269853, 0.1012865703, 0.1012865703 };
            double[] areaCoordinatesL2 = new double[] { 0.1012865703, 0.7974269853, 0.1012865703 };
            double[] areaCoordinatesL3 = new double[] { 0.1012865703, 0.1012865703, 0.7974269853 };

            // One thickness serves the whole element, the mean of the nodal values; for example
            // 0.1, 0.12 and 0.14 give 0.12.
            double thickness = (tt[0] + tt[1] + tt[2]) / 3;

            for (i = 0; i < 9; i++) d[i] = disp[i];

            // Slots 9 and 10 are filled only by the THICK_XU solve. They stay zero for the other
            // formulations, and also for THICK_XU when its 2×2 solve is skipped.
            d[9] = d[10] = 0;
            if (bendingType == ETPlateBendingFormulation.THICK_DST) // DST
            {
                double aux;

                // For THICK_DST each node's two rotations swap places and the new third entry is
                // the negated old second, so (0.01, 0.02) becomes (0.02, −0.01). Only the local
                // copy d changes, not disp, and it has to be done before the products below.
                aux = -d[1]; d[1] = d[2]; d[2] = aux;
                aux = -d[4]; d[4] = d[5]; d[5] = aux;
                aux = -d[7]; d[7] = d[8]; d[8] = aux;
                // Runs once per call, before the loop; the resulting constants are reused by
                // DSTBbMatrix at all three points.
                DSTConstants(xt, yt, out constants, e, nu, thickness);
            }
            for (i = 0; i < 3; i++)
            {
                // Isotropic constitutive matrix
                pd = Math.Pow(thickness, 3) / 12 * e / (1 - Math.Pow(nu, 2));
                // pd = t³E/(12(1−ν²)); for t = 0.1, E = 2e11 and ν = 0.3 this is
                // 8.333e-5·2e11/0.91 ≈ 1.83e7, and pb[2,2] = pd(1−ν)/2 ≈ 6.41e6. ν = ±1 divides by
                // zero. The matrix is identical at all three points.
                pb[0, 0] = pd;
                pb[0, 1] = nu * pd;
                pb[0, 2] = 0;
                pb[1, 0] = pb[0, 1];
                pb[1, 1] = pb[0, 0];
                pb[1, 2] = 0;
                pb[2, 0] = 0;
                pb[2, 1] = 0;
                pb[2, 2] = pd * (1 - nu) / 2;

                // Each formulation fills its strain matrix for the current point. A bendingType
                // that matches none of the three branches leaves sb all zero, which yields zero
                // moments.
                if (bendingType == ETPlateBendingFormulation.THICK_XU)
                {
                    ShellB(sbh, sbs, 0, xt, yt,
                        areaCoordinatesL1[i], areaCoordinatesL2[i], areaCoordinatesL3[i], false);
                }
                else if (bendingType == 0) ShellB(sb, xt, yt, areaCoordinatesL1[i], areaCoordinatesL2[i], areaCoordinatesL3[i]);
                else if (bendingType == ETPlateBendingFormulation.THICK_DST)
                {

                    // All of sb is overwritten at each point, so nothing from the previous point
                    // carries over.
                    DSTBbMatrix(sb, xt, yt, areaCoordinatesL1[i], areaCoordinatesL2[i], areaCoordinatesL3[i], constants, nu, thickness);
                }

                if (bendingType != ETPlateBendingFormulation.THICK_XU)
                {
                    // dbi = pb·sb, a 3×9 product, is applied to the nine nodal values; each point
                    // adds into its own three slots of m.
                    for (k = 0; k < 9; k++)
                    {
                        dbi[0, k] = pb[0, 0] * sb[0, k] + pb[0, 1] * sb[1, k] + pb[0, 2] * sb[2, k];
                        dbi[1, k] = pb[1, 0] * sb[0, k] + pb[1, 1] * sb[1, k] + pb[1, 2] * sb[2, k];
                        dbi[2, k] = pb[2, 0] * sb[0, k] + pb[2, 1] * sb[1, k] + pb[2, 2] * sb[2, k];
                    }
                    for (k = 0; k < 9; k++)
                    {
                        m[i * 3] += dbi[0, k] * d[k];
                        m[i * 3 + 1] += dbi[1, k] * d[k];
                        m[i * 3 + 2] += dbi[2, k] * d[k];
                    }
                }
                else
                {
                    // Solve for translational enhancement DOFs w = a4*r + a5*s
                    double rhs1 = 0, rhs2 = 0;
                    for (int jj = 0; jj < 9; jj++)
                    {
                        // rhs1 and rhs2 are the first two kXu rows applied to the nine nodal
                        // values; columns 9 and 10 of those rows are the coefficients of the
                        // unknowns.
                        rhs1 += kXu[0, jj] * d[jj];
                        rhs2 += kXu[1, jj] * d[jj];
                    }
                    double xw = kXu[0, 9];
                    double xr = kXu[0, 10];
                    double yw = kXu[1, 9];
                    double yr = kXu[1, 10];
                    // Solves xw·a4 + xr·a5 + rhs1 = 0 and yw·a4 + yr·a5 + rhs2 = 0 by eliminating
                    // a4. For example, xw = 2, xr = 1, yw = 1, yr = 3, rhs1 = 4 and rhs2 = 5 give
                    // a pivot of 3 − 0.5 = 2.5, then a5 = −1.2 and a4 = −1.4. When xw ≤ 0 or the
                    // pivot is zero, the slots stay zero. The result is the same at every point,
                    // since neither kXu nor d[0..8] change inside the loop.
                    if (xw > 0 && (yr - yw * xr / xw != 0))
                    {
                        double a5 = (-rhs2 + yw / xw * rhs1) / (yr - yw * xr / xw);
                        double a4 = (-rhs1 - xr * a5) / xw;
                        d[9] = a4;
                        d[10] = a5;
                    }
                    for (k = 0; k < 11; k++)
                    {
                        // Same product as the 9-column branch but over eleven columns, so the
                        // enhancement values in d[9] and d[10] contribute to the moments.
                        dbi[0, k] = pb[0, 0] * sbh[0, k] + pb[0, 1] * sbh[1, k] + pb[0, 2] * sbh[2, k];
                        dbi[1, k] = pb[1, 0] * sbh[0, k] + pb[1, 1] * sbh[1, k] + pb[1, 2] * sbh[2, k];
                        dbi[2, k] = pb[2, 0] * sbh[0, k] + pb[2, 1] * sbh[1, k] + pb[2, 2] * sbh[2, k];
                    }
                    for (k = 0; k < 11; k++)
                    {
                        m[i * 3] += dbi[0, k] * d[k];
                        m[i * 3 + 1] += dbi[1, k] * d[k];
                        m[i * 3 + 2] += dbi[2, k] * d[k];
                    }
                }
            }

            // Copies the nine accumulated values, so moments must hold at least nine entries.
            for (k = 0; k < 9; k++)
            {
                moments[k] = m[k];
            }
        }
    }
    
}
