/*
 * Solves the warping-torsion equation for a member under a sampled torsional moment diagram, using
 * the shooting method. It returns phi and its first three derivatives at 201 evenly spaced points.
 * SolveODE samples Mx, moves any Free end to the far side, and passes a Member holding section and
 * material data to Solve. Solve guesses a start value, integrates with RungeK, measures the
 * far-end residual and corrects the guess. A second unit-load solution is then superposed to bring
 * the end rotation to zero. All stages work on shared arrays in place, so those arrays hold the
 * most recent shot.
 */
using IXRARIX.Core.Utility;
using System;
using System.Linq;
using IXRARIX.Design.Members.Model;
using IXRARIX.Core.Engineering.Results;
namespace IXRARIX.Design.Members.Steel
{ //Must call this static method to create a new solution.

    public class TorsionSolver
    {
        #region Public Method

        /// <summary>
        /// Each solution has Member.PlaceHolderNumberOfSteps points, the first at the member's
        /// start and the last at its end.
        /// </summary>
        public static TorsionSolution SolveODE(MemberDemands result, double j, double cw, double e, double g, TorsionBC start, TorsionBC end)
        {
            Debugging.AssertObject(result, "result sent to SolveODE");

            // An ExtremeMx within the utility's zero tolerance means there is no torsion to solve,
            // so an all-zero 201-point solution is returned without building a Member.
            if (!DoubleUtility.NotZero(result.ExtremeMx))
                return TorsionSolution.AllZeros(TorsionSolver.Member.PlaceHolderNumberOfSteps, result.MemberLength);

            //assume the load is a distribution of torsional moments
            double[] tmom = SetupTorsionDistribution(result);

            bool flippedX = false;
            // SetupShot handles only Pinned and Fixed starts, so a Free start is mirrored: the
            // loads are reversed, the far condition becomes the start, and the end becomes Free.
            // E.g. Free–Fixed is solved as Fixed–Free and reversed back below.
            if (start == TorsionBC.Free)
            {
                //in StructurePoint, left end is always fixed if the right is free, they change the load application so the left end is fixed
                tmom = tmom.Reverse().ToArray();
                //same with the BCs
                start = end;
                end = TorsionBC.Free;
                flippedX = true;
            }

            TorsionSolver.Member    m = new TorsionSolver.Member(result.MemberLength, j, cw, e, g, start, end);
            TorsionSolution    s = Solve(m, tmom);
            if (flippedX)
            {
                s = s.Reversed();
            }
            return s;
        }


        #endregion

        #region Private Helpers

        /// <summary>
        /// Samples interpolated Mx at i*step for i = 0..200, so both ends are included. E.g. a
        /// length of 6000 gives step 30 and samples at 0, 30, …, 6000.
        /// </summary>
        private static double[] SetupTorsionDistribution(MemberDemands result)
        {
            double step = result.MemberLength/(TorsionSolver.Member.PlaceHolderNumberOfSteps - 1);
            double[] tmom = new double[TorsionSolver.Member.PlaceHolderNumberOfSteps];
            for(int i = 0; i < TorsionSolver.Member.PlaceHolderNumberOfSteps; i++)
            {
                tmom[i] = result.InterpolatedForce(i*step, MemberForce.Mx);
            }
            return tmom;
        }

        /// <summary>
        /// Converts the moment samples into the right-hand side -T/(E*Cw), then solves for phi,
        /// phi', phi'' and phi'''.
        /// </summary>
        private static TorsionSolution Solve(TorsionSolver.Member m, double[] tmom)
        {
            double[]    rhs = new double[ TorsionSolver.Member.PlaceHolderNumberOfSteps];
            for(int i = 1; i <= TorsionSolver.Member.PlaceHolderNumberOfSteps; i++)
            {
                rhs[i-1] = -tmom[i-1]/(m.E*m.Cw);
            }

            double[][]  res1 = BuildPhiArray();

            Solve(m, res1[0], res1[1], res1[2], res1[3], rhs);

            //  The following is Boresi 4.14, not done if the end is free.
            if (m.EndBC != TorsionBC.Free && res1[0][TorsionSolver.Member.PlaceHolderNumberOfSteps-1] != 0.0)
            {
                for (int i = 1; i <= TorsionSolver.Member.PlaceHolderNumberOfSteps; i++)
                    rhs[i-1] = -1.0/(m.E*m.Cw);

                double[][] res2 = BuildPhiArray();

                Solve(m, res2[0], res2[1], res2[2], res2[3], rhs);

                // E.g. an end phi of 0.02 in the first solution and 0.01 in the second gives fac =
                // -2, and 0.02 + (-2)(0.01) = 0.
                double fac = -res1[0][TorsionSolver.Member.PlaceHolderNumberOfSteps-1]/res2[0][TorsionSolver.Member.PlaceHolderNumberOfSteps-1];
                for(int i = 1; i <= TorsionSolver.Member.PlaceHolderNumberOfSteps; i++)
                {
                    res1[0][i-1] = res1[0][i-1]+fac*res2[0][i-1];
                    res1[1][i-1] = res1[1][i-1]+fac*res2[1][i-1];
                    res1[2][i-1] = res1[2][i-1]+fac*res2[2][i-1];
                    res1[3][i-1] = res1[3][i-1]+fac*res2[3][i-1];
                }
            }
            return new TorsionSolution(res1, TorsionSolver.Member.PlaceHolderNumberOfSteps, m.Length);
        }

        /*
        Returns 4 arrays in this order phi, phi', phi'', phi'''
         */

        private static double[][] BuildPhiArray( )
        {
            double[][]  phi = new double[4][];
            for(int i = 0; i < phi.Length; i++)
            {
                phi[i] = new double[TorsionSolver.Member.PlaceHolderNumberOfSteps];
            }
            return phi;
        }

        /// <summary>
        /// The landing residual is affine in the factor, because SetupShot scales the start value
        /// linearly and RK4 on this equation is linear. So one secant step between factors 1 and 2
        /// normally suffices. If the residual is still not zero, interval halving over [-100, 100]
        /// finds a factor, a secant around 0.95 and 1.05 of it refines that factor, and a residual
        /// above 0.005 throws.
        /// </summary>
        private static void Solve(TorsionSolver.Member m, double[] phi, double[] phi1, double[] phi2, double[] phi3, double[] rhs)
        {
            const double    zero = 1e-7;
            const double    maximumRootGuess = 100.0;
            double  sol1 = Solve(m, phi, phi1, phi2, phi3, rhs, 1.0, 2.0); //first guess at a solution
            if (!DoubleUtility.IsZero(sol1))
            {
                double  lowGuess = DoubleUtility.IntervalHalving(-maximumRootGuess, maximumRootGuess, x => Shoot(m, phi, phi1, phi2, phi3, rhs, x), zero);

                //one last chance of error
                double  sol2 = Solve(m, phi, phi1, phi2, phi3, rhs, 0.95*lowGuess, 1.05*lowGuess);
                if (!DoubleUtility.IsZeroWithTolerance(sol2, 0.005))
                    throw new IXRARIXException("Torsion solution was unable to converge");
            }
        }

        /// <summary>
        /// Fires two shots and interpolates between (sol1, fac1) and (sol2, fac2) for zero
        /// residual. It then fires a third shot at that factor, leaving its arrays behind, and
        /// returns its residual. E.g. residuals 0.4 at 1 and 0.2 at 2 give factor 3.
        /// </summary>
        private static double Solve(TorsionSolver.Member m, double[] phi, double[] phi1, double[] phi2, double[] phi3, double[] rhs, double fac1, double fac2)
        {
            double sol1 = Shoot(m, phi, phi1, phi2, phi3, rhs, fac1);
            double sol2 = Shoot(m, phi, phi1, phi2, phi3, rhs, fac2);
            double fac = DoubleUtility.LinearInterpolateY3(sol1, fac1, sol2, fac2, 0);
            return Shoot(m, phi, phi1, phi2, phi3, rhs, fac);
        }

        /// <summary>
        /// A single shot: sets the start values from fac, integrates along the whole member, and
        /// returns the far-end value that should vanish.
        /// </summary>
        private static double Shoot(TorsionSolver.Member m, double[] phi, double[] phi1, double[] phi2, double[] phi3, double[] rhs, double fac)
        {
            SetupShot(m, phi, phi1, phi2, fac);
            RungeK(phi, phi1, phi2, phi3, rhs, m.Coef, m.Step);
            return MeasureLanding(m, phi1, phi2);
        }

        private static void SetupShot(TorsionSolver.Member m, double[] phi, double[] phi1, double[] phi2, double fac)
        {
            // A Pinned start holds phi and phi'' at zero and shoots on phi'; a Fixed start holds
            // phi and phi' at zero and shoots on phi''. The 100 and 10 only scale the guess: the
            // root factor changes with them, but the converged solution does not.
            if (m.StartBC == TorsionBC.Pinned)
            {
                phi[0] = 0.0;
                phi2[0] = 0.0;
                phi1[0] = (100.0/(m.G*m.J))*fac;
            }
            else if (m.StartBC == TorsionBC.Fixed)
            {
                phi[0] = 0.0;
                phi1[0] = 0.0;
                phi2[0] = (10.0/(m.E*m.a))*fac;
            }
        }

        private static double MeasureLanding(TorsionSolver.Member m, double[] phi1, double[] phi2)
        {
            // Pinned and Free ends aim for phi'' = 0 and a Fixed end aims for phi' = 0. End
            // rotation phi is handled afterwards by superposition in Solve.
            if (m.EndBC == TorsionBC.Pinned || m.EndBC == TorsionBC.Free)
                return phi2[TorsionSolver.Member.PlaceHolderNumberOfSteps-1]; //index one less because of zero indexing
            else
                return phi1[TorsionSolver.Member.PlaceHolderNumberOfSteps-1]; //index one less because of zero indexing
        }

        /// <summary>
        /// This is a classical RK4 for phi''' = rhs - a*phi', applied to the states phi, phi', and
        /// phi''. The midpoint load is taken as the average of the neighbouring samples. The slope
        /// terms are unscaled, with h applied to the stage states and to the final update.
        /// </summary>
        private static void RungeK(double[] phi, double[] phi1, double[] phi2, double[] phi3, double[] rhs, double a, double h)
        {
            // Here a receives Member.Coef, not Member.a. phi''' is read back from the equation at
            // each point rather than integrated.
            phi3[0] = rhs[0] - a*phi1[0];
            // Each pass computes point i-1 from point i-2, so index 0 must already hold
            // SetupShot's values; 200 steps of h reach the far end.
            for (int i = 2; i <= TorsionSolver.Member.PlaceHolderNumberOfSteps; i++)
            {
                double  t1, t2, t3, t4;
                double  w1, w2, w3, w4;
                double  v1, v2, v3, v4;

                t1 = phi1[i-2];
                w1 = phi2[i-2];
                v1 = rhs[i-2] - a*phi1[i-2];

                t2 = phi1[i-2]+0.5*h*w1;
                w2 = phi2[i-2]+0.5*h*v1;
                v2 = 0.5*(rhs[i-2]+rhs[i-1]) - a*t2;

                t3 = phi1[i-2]+0.5*h*w2;
                w3 = phi2[i-2]+0.5*h*v2;
                v3 = 0.5*(rhs[i-2]+rhs[i-1]) - a*t3;

                t4 = phi1[i-2]+h*w3;
                w4 = phi2[i-2]+h*v3;
                v4 = rhs[i-1] - a*t4;

                phi[i-1] = phi[i-2]+h*(t1+2.0*t2+2.0*t3+t4)/6.0;
                phi1[i-1] = phi1[i-2]+h*(w1+2.0*w2+2.0*w3+w4)/6.0;
                phi2[i-1] = phi2[i-2]+h*(v1+2.0*v2+2.0*v3+v4)/6.0;
                phi3[i-1] = rhs[i-1]-a*phi1[i-1];
            }
        }
        #endregion
        #region Nested Type

        /// <summary>
        /// Holds the section, material and boundary data for one solve and derives the constants
        /// shared by every shot. All inputs must be positive, and at most one end may be Free.
        /// </summary>
        private class Member
        {
            /// <summary>
            /// 201 points give 200 equal intervals; every solver array uses this length.
            /// </summary>
            public const int    PlaceHolderNumberOfSteps = 201;
            private double m_Length;
            private double m_j;
            private double m_cw;
            private double m_e;
            private double m_g;
            private TorsionBC   m_start;
            private TorsionBC   m_end;
            private double m_coef;
            private double m_a;
            private double m_step;

            public Member(double length, double j, double cw, double e, double g, TorsionBC start, TorsionBC end)
            {
				Debugging.AssertCondition(length > 0.0, "length must be greater than zero in TorsionSolver");
				Debugging.AssertCondition(j > 0.0, "bad j sent to TorsionSolver");
				Debugging.AssertCondition(cw > 0.0, "bad cw sent to TorsionSolver");
				Debugging.AssertCondition(e > 0.0, "bad e sent to TorsionSolver");
				Debugging.AssertCondition(g > 0.0, "bad g sent to TorsionSolver");
				Debugging.AssertCondition(start!=TorsionBC.Free || end!=TorsionBC.Free, "both start and end can't be free in TorsionSolver");

                m_Length = length;
                m_j = j;
                m_cw = cw;
                m_e = e;
                m_g = g;
                m_start = start;
                m_end = end;
                // Coef goes to RungeK as its a, while a is used only to scale the Fixed-start
                // guess. E.g. E*Cw = 400 and G*J = 100 give Coef = -0.25 and a = 2.
                m_coef =-G*J/(E*Cw);
                m_a = System.Math.Sqrt(E*Cw/(G*J));
                // E.g. a length of 4000 gives step 20, so point 200 sits at 4000.
                m_step = Length/(Member.PlaceHolderNumberOfSteps-1); //-1 to account for zero indexing
            }

            public double Length
            {
                get{ return m_Length;}}

            public double J
            {
                get{ return m_j;}}

            public double Cw
            {
                get{ return m_cw;}}

            public double E
            {
                get{ return m_e;}}

            public double G
            {
                get{ return m_g;}}

            public TorsionBC StartBC
            {
                get{ return m_start;}}

            public TorsionBC EndBC
            {
                get{ return m_end;}}

            public double Coef
            {
                get{ return m_coef;}}

            public double a
            {
                get{ return m_a;}}

            //step between points, also the delta en the input diagram
            public double Step
            {
                get{ return m_step;}}
        }

        #endregion
    }
}
