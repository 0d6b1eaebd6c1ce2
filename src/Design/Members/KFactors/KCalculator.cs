using System;
using System.Collections.Generic;
using IXRARIX.Core.Utility;


namespace IXRARIX.Design.Members.KFactors
{
    /// <summary>
    /// Methods to calculate the K factor from a <see cref="GPair"/>
    /// </summary>
    public static class KCalculator
    {
        /// <summary>
        /// Fudge factor for twisting (currently just 1)
        /// </summary>
        public static double Ktorsion
        {
            // Always 1 at present; it is passed as the torsion factor of every KPair.
            get { return 1; }
        }

        /// <summary>
        /// Calculate the K factor for a given member
        /// </summary>
        /// <param name="member">Member for which to calculate K</param>
        /// <param name="isWeak">True if buckling in weak direction, false otherwise</param>
        /// <param name="isSway">True if should consider the structure to sway (no permenant bracing), false otherwise</param>
        /// <param name="allMembers">All the members at that level of the structure</param>
        /// <returns>The K factor for the specified member</returns>
        public static double Calculate(KMember member, bool isWeak, bool isSway, IEnumerable<KMember> allMembers)
        {
            return GCalculator.Calculate(member,isWeak,allMembers).Map(gs=>Calculate(gs.GStart,gs.GEnd,isSway));
        }

        /// <summary>
        /// Calculate K given the G factors
        /// </summary>
        /// <param name="gStart">G at the start</param>
        /// <param name="gEnd">G at the end</param>
        /// <param name="isSway">True if should consider the structure to sway (no permenant bracing), false otherwise</param>
        /// <returns>K factor based on the G inputs and sway bool</returns>
        public static double Calculate(double gStart, double gEnd, bool isSway)
        {
            Debugging.AssertCondition(gStart >= 0, "gStart sent to Calculate");
            Debugging.AssertCondition(gEnd >= 0, "gEnd sent to Calculate");
            if (!isSway)
            {
                return K_NoSideSway(gStart, gEnd);
            }
            return K_SideSway(gStart, gEnd);
        }

        private static double K_NoSideSway(double GA, double GB)
        {
            // Both ends effectively fixed: the braced limit is 0.5, which is also the lower bound
            // used by the solver.
            if (GA <= 0.01 && GB <= 0.01)
            {
                return 0.5;
            }
            // Both ends pinned (G of 50 or more): the braced limit of 1.0, the solver's upper
            // bound.
            if (GA >= 50.0 && GB >= 50.0)
            {
                return 1.0;
            }
            return IntHalfSolve(x => NoSwayKEqu(x, GA, GB), 0.5, 1.0);
        }

        private static double K_SideSway(double GA, double GB)
        {
            // Both ends fixed in a swaying frame gives K = 1.
            if (GA <= 0.01 && GB <= 0.01)
            {
                return 1;
            }
            // Both ends near pinned in a swaying frame: K is capped at 99 rather than solved,
            // because the sway root grows without bound.
            if (GA > 100 && GB > 100)
            {
                return 99;
            }

            // The search is confined to K between 1 and 20; any root beyond 20 is clamped near
            // that bound.
            return IntHalfSolve(x => SwayKEqu(x, GA, GB), 1.0, 20.0);
        }

        private static double NoSwayKEqu(double K, double GA, double GB)
        {
            return (GA * GB) / 4 * Math.Pow(Math.PI / K, 2) + (GA + GB) / 2 * (1 - Math.PI / K / Math.Tan(Math.PI / K)) + 2 * Math.Tan(Math.PI / (2 * K)) / (Math.PI / K) - 1;
        }

        private static double SwayKEqu(double K, double GA, double GB)
        {
            // The sway equation: (GA·GB·(π/K)² − 36) / (6(GA+GB)) − (π/K)/tan(π/K) = 0.
            return (((GA * GB) * Math.Pow(Math.PI / K, 2)) - 36) / (6 * (GA + GB)) - Math.PI / K / Math.Tan(Math.PI / K);
        }

        /// <summary>
        /// Bisection with a width tolerance of 0.001; it assumes a single sign change between start
        /// and stop, otherwise it converges toward one end.
        /// </summary>
        private static double IntHalfSolve(Func<double, double> func, double start, double stop)
        {
            //Start at the beginning and stop at the end. When equations cross zero, then
            //increment is cut in half.
            double a = start, b = func(a), c = stop, e = func(c);
            var d = (a + c) / 2.0;
            double err = c - a;
            double func_d = func(d);

            while (true)
            {
                // A sign change between a and d keeps the root in the left half.
                if (b * func_d < 0)
                {
                    c = d;
                    d = (a + d) / 2.0;
                    err = d - a;
                }
                else
                {
                    b = func_d;
                    a = d;
                    d = (d + c) / 2.0;
                    err = c - d;
                }

                func_d = func(d);
                if (func_d.IsZero())
                {
                    return d;
                }

                if (Math.Abs(err) <= 0.001)
                {
                    break;
                }
            }
            return d;
        }
    }
}
