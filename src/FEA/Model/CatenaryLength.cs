/*
 * Finds points along a hanging cable between two end points using the elastic catenary equations,
 * where the cable has a given length, an axial stiffness of E times Area and a weight per length
 * of Gamma times Area. A private solver uses Newton's method on two force unknowns until the
 * computed horizontal and vertical spans match those between the end points, then packs the answer
 * into Results. CatenaryLocation runs that solver only when the caller passes a null Results, and
 * hands the answer back through the ref so later calls on the same cable can reuse it. IsValid
 * runs the solver only to see whether it succeeds. Input Y is treated as vertical throughout, with
 * X and Z forming the plan.
 */
using System;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;

namespace IXRARIX.FEA.Model
{
    public static class CatenaryLength
    {
        /// <summary>
        /// Immutable description of one cable; the end points are stored as new Point3D objects
        /// built from the caller's points.
        /// </summary>
        public class Input
        {
            public readonly IPoint3D Start;
            public readonly IPoint3D End;
            public readonly double CatenaryLength;
            public readonly double E;
            public readonly double Gamma;
            public readonly double Area;
            public Input(IPoint3D pt1, IPoint3D pt2, double catLength, double e, double gamma, double area)
            {
                Debugging.AssertObject(pt1, "pt1 sent to CatenaryInput");
                Debugging.AssertObject(pt2, "pt2 sent to CatenaryInput");
                // Only positivity is asserted. A length at or below the chord is not rejected; it
                // takes the straight-line path in both the solver and CatenaryLocation.
                Debugging.AssertCondition(catLength > 0, "Catenary length must be positive");

                Start = new Point3D(pt1);
                End = new Point3D(pt2);
                CatenaryLength = catLength;
                E = e;
                Gamma = gamma;
                Area = area;
            }
        }

        /// <summary>
        /// Solved state of one cable, produced by calculate and reusable for any fraction along
        /// that cable.
        /// </summary>
        public class Results
        {
            /// <summary>
            /// Weight per length
            /// </summary>
            public readonly double W;

            /// <summary>
            /// horizontal distance between the end points
            /// </summary>
            public readonly double Lx;

            /// <summary>
            /// vertical distance between the end points
            /// </summary>
            public readonly double Ly;

            /// <summary>
            /// The two unknowns solved by the Newton iteration in calculate; CatenaryLocation feeds
            /// them into the same span formulas with a partial length.
            /// </summary>
            public readonly double P1;
            public readonly double P2;

            public Results(double w, double h, double v, double p1, double p2)
            {
                W = w;
                Lx = h;
                Ly = v;
                P1 = p1;
                P2 = p2;
            }
        }

        /// <summary>
        /// Returns the point at the given fraction (0 to 1) of the cable length from Start. lx_out
        /// is the plan distance from Start and ly_out is the vertical rise from Start at that
        /// point. If results is null, they are computed here and written back for the caller to
        /// reuse.
        /// </summary>
        public static Point3D CatenaryLocation(Input input, double fraction, ref Results results, out double lx_out, out double ly_out)
        {
            Debugging.AssertCondition(fraction + DoubleUtility.Tolerance >= 0, "fraction of catenary length cannot be negative");
            Debugging.AssertCondition(fraction - DoubleUtility.Tolerance <= 1.0, "fraction of catenary length cannot be greater than 1.0 (100%)");

            Point3D retval = new Point3D();

            double x0 = input.Start.X;
            // Input Y is the vertical axis, so the local y and z are swapped on read; the result
            // is swapped back when retval is filled.
            double z0 = input.Start.Y; // y and z flip because of Netcad plane
            double y0 = input.Start.Z;
            double x1 = input.End.X;
            double z1 = input.End.Y;
            double y1 = input.End.Z;
            double dx = x1 - x0;
            double dz = z1 - z0;
            double dy = y1 - y0;
            double catLength = input.CatenaryLength;

            // Solving is skipped when a cached Results is passed in, so the caller must pass null
            // or Results from this same Input.
            if (results == null)
                calculate(input, out results);

            // The ends return the exact input coordinates, so the curve formulas never run at zero
            // or full length.
            if (DoubleUtility.EqualsWithTolerance(fraction, 0, DoubleUtility.Tolerance))
            {
                retval.X = x0;
                retval.Y = z0;
                retval.Z = y0;
                lx_out = 0;
                ly_out = 0;
                return retval;
            }

            if (DoubleUtility.Equals(fraction, 1.0))
            {
                retval.X = x1;
                retval.Y = z1;
                retval.Z = y1;
                // At the far end the plan offset is the full horizontal span and the rise is the
                // full vertical difference.
                lx_out = Math.Sqrt(dx * dx + dy * dy);
                ly_out = dz;
                return retval;
            }

            // A cable within 1% of the chord length, or with no plan span (vertical), is treated as
            // having no catenary shape, so points are interpolated on the chord instead.
            if (catLength <= 1.01 * input.Start.DistanceTo(input.End) || DoubleUtility.EqualsWithTolerance(results.Lx, 0, DoubleUtility.Tolerance) || DoubleUtility.Equals(catLength, input.Start.DistanceTo(input.End)))
            {
                // straight line
                retval.X = x0 + fraction * dx;
                retval.Y = z0 + fraction * dz;
                retval.Z = y0 + fraction * dy;
                lx_out = (fraction * results.Lx);
                ly_out = (fraction * results.Ly);
                return retval;
            }
            // Curve branch: l is the length measured along the cable from Start. For example, with
            // length 102 over a chord of 100, 102 exceeds 101 and the curve is used; with length
            // 100.5 the straight branch above returns the chord midpoint for fraction 0.5.
            double l = fraction * catLength;
            double c1 = Math.Sqrt(results.P1 * results.P1 + results.P2 * results.P2);
            double t = results.W * l - results.P2;
            double w = -results.P1;
            double t1 = Math.Sqrt(w * w + t * t);
            Debugging.AssertCondition(c1 != results.P2, "ti must not be equal to mCableP2");
            double ea = input.E * input.Area;
            // dl and dv use the same formulas as the solver's horizontal and vertical spans, with
            // the partial length l in place of the full length, so at l equal to the full length
            // they reproduce the solved spans.
            double dl = -results.P1 * (l / ea + 1.0 / results.W * Math.Log((t + t1) / (c1 - results.P2)));
            double dv = 1.0 / (2.0 * ea * results.W) * (t1 * t1 - c1 * c1) + (t1 - c1) / results.W;
            // The plan offset dl is split along the plan direction from Start to End, and the rise
            // dv goes into the vertical output Y.
            double a = Math.Atan2(dy, dx);
            double cx = dl * Math.Cos(a);
            double cy = dv;
            double cz = dl * Math.Sin(a);
            retval.X = x0 + cx;
            retval.Y = z0 + cy;
            retval.Z = y0 + cz;
            lx_out = dl;
            ly_out = dv;
            return retval;
        }

        /// <summary>
        /// Returns false when the solver throws for any reason, including failure to converge; the
        /// solved Results are discarded.
        /// </summary>
        public static bool IsValid(Input input)
        {
            try
            {
                Results r; // ignored
                calculate(input, out r);
                return true;
            }
            catch
            {
                return false;
            }
        }



        /// <summary>
        /// Newton-Raphson solve for P1 and P2 so that the computed spans of a cable of the given
        /// length equal the actual horizontal span h and vertical span v. Throws if 100 iterations
        /// do not converge.
        /// </summary>
        private static void calculate(Input input, out Results results)
        {
            double w = input.Gamma * input.Area;
            double x0 = input.Start.X;
            double z0 = input.Start.Y; // y and z flip because of Netcad plane
            double y0 = input.Start.Z;
            double x1 = input.End.X;
            double z1 = input.End.Y;
            double y1 = input.End.Z;
            double dx = x1 - x0;
            double dz = z1 - z0;
            double dy = y1 - y0;
            double catLength = input.CatenaryLength;

            // h is the plan distance in X and input Z; v is the signed vertical difference in
            // input Y.
            double h = Math.Sqrt(dx * dx + dy * dy);
            double v = dz;

            double ea = input.E * input.Area;
            double straightLineDistance = Math.Sqrt(h * h + v * v);

            // Shape parameter for the starting guess, taken from how much the length exceeds the
            // chord. It keeps 0.001 when that excess is not positive, so the Sinh in the p2 guess
            // is not zero.
            double mK = 0.001; // must be initialized
            if (3.0 * ((catLength * catLength - v * v) / (h * h) - 1.0) > 0)
                mK = Math.Sqrt(3.0 * ((catLength * catLength - v * v) / (h * h) - 1.0));

            // initial guesses
            double p1 = -w * h / (2.0 * mK);
            double p2 = w / 2.0 * (-v * Math.Cosh(mK) / Math.Sinh(mK) + catLength);
            int count = 0;
            bool converged = false;
            // Within 1% of the chord, or with no plan span, the cable is treated as straight and
            // the initial guesses are kept unrefined; CatenaryLocation then interpolates on the
            // chord, so these guesses are not used in the curve formulas.
            if (DoubleUtility.EqualsWithTolerance(h, 0, DoubleUtility.Tolerance) || catLength / straightLineDistance <= 1.01)
            {
                converged = true; // straight line so no convergence
            }
            else
            {
                // Each pass computes the spans fi and fii for the current P1 and P2, takes their
                // misfit against h and v, and applies a 2x2 correction built from the stiffness
                // terms.
                while (count < 100)
                {
                    double c1 = Math.Sqrt(p1 * p1 + p2 * p2);
                    double t = w * catLength - p2;
                    double w1 = -p1;
                    double t1 = Math.Sqrt(w1 * w1 + t * t);
                    double fi = -p1 * (catLength / ea + 1.0 / w * Math.Log((t + t1) / (c1 - p2)));  // this is also "d" but in the X direction                        
                    double fii = 1.0 / (2.0 * ea * w) * (t1 * t1 - c1 * c1) + (t1 - c1) / w;        // this is also "v"
                    // Residuals: how far the computed horizontal and vertical spans are from the
                    // real ones.
                    double dfi = h - fi;
                    double dfii = v - fii;

                    double k00 = -catLength / ea - (1.0 / w) * (t / t1 + p2 / c1);
                    double k11 = h / p1 + (1.0 / w) * (t / t1 + p2 / c1);
                    // denom is the determinant of the 2x2 stiffness matrix; the correction terms
                    // below are divided by it.
                    double denom = k00 * k11 - Math.Pow(p1 / w * (1.0 / t1 - 1.0 / c1), 2.0);
                    Debugging.AssertCondition(!DoubleUtility.EqualsWithTolerance(denom, 0, DoubleUtility.Tolerance), "stiffness matrix must not be zero");
                    double k00_1 = -1.0 / denom * (catLength / ea + 1 / w * (t / t1 + p2 / c1));
                    double k01_1 = -1.0 / denom * (p1 / w * (1 / t1 - 1 / c1));
                    double k11_1 = 1.0 / denom * (h / p1 + (1.0 / w) * (t / t1 + p2 / c1));

                    double u0 = k00_1 * dfi + k01_1 * dfii;
                    double u1 = k01_1 * dfi + k11_1 * dfii;

                    p1 = p1 + u0;
                    p2 = p2 + u1;

                    // Convergence uses the size of the step relative to the larger unknown. For
                    // example, a step of (0.05, 0.02) with P1 = -100 gives about 0.054 / 100 =
                    // 0.00054, which is below 0.001 and stops the loop.
                    if (Math.Sqrt(u0 * u0 + u1 * u1) / Math.Max(Math.Abs(p1), Math.Abs(p2)) < 0.001)
                    {
                        converged = true;
                        break;
                    }
                    count++;
                }
            }
            // Reached only when all 100 iterations pass without meeting the tolerance.
            if (!converged)
                throw new IXRARIXException("must have solution");
            results = new Results(w, h, v, p1, p2);
        }

    }
}
