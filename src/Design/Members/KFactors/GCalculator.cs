/*
 * Computes the end-restraint ratios G at both ends of a member for buckling about one local axis,
 * which are used to derive effective-length K factors. Calculate evaluates each end separately. A
 * released end gives 50 and a rotationally supported end gives 1. Otherwise every member in the
 * supplied set that touches that node is classed as a column (parallel to the member) or a beam
 * (perpendicular in the buckling plane). Each one adds EI/L, using its inertia rotated into the
 * buckling plane, and G is the column sum divided by the beam sum, accumulated through the
 * immutable GCalc value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IXRARIX.Core.Engineering;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;

namespace IXRARIX.Design.Members.KFactors
{
    /// <summary>
    /// Methods to calculate the G factors at each end of a member
    /// </summary>
    public class GCalculator
    {
        /// <summary>
        /// Calculate the G factors for a given member
        /// </summary>
        /// <param name="member">The member for which to calculate the G factors</param>
        /// <param name="isWeak">True if the member can only buckle in the weak direction, false if only strong direction</param>
        /// <param name="allMembers">All the members at the level of the specified member.</param>
        public static GPair Calculate(KMember member, bool isWeak, IEnumerable<KMember> allMembers)
        {
            Debugging.AssertObject(member, "member sent to GCalculator");
            Debugging.AssertObject(allMembers, "allMembers sent to GCalculator");
            return new GPair(FindG(member, isWeak, allMembers, true), FindG(member, isWeak, allMembers, false));
        }

        private static double FindG(KMember member, bool isWeak, IEnumerable<KMember> allMembers, bool isStartNode)
        {
            // The release check comes before the support check, so a released end reads 50 even
            // when its node is supported.
            if (IsReleased(member, isStartNode, isWeak))
            {
                return 50;
            }
            if (IsSupportedIn(member, isStartNode, isWeak))
            {
                return 1;
            }
            return CalculateG(member, isWeak, allMembers, isStartNode);
        }

        private static double CalculateG(KMember member, bool isWeak, IEnumerable<KMember> allMembers, bool isStartNode)
        {
            // The member itself shares the node and is parallel to itself, so it always counts as
            // a column. Example: columns 600 + 400 = 1000 and beams 400 give G = 2.5, while no
            // beam stiffness gives 50.
            return allMembers.Select(other => BraceContribution(member, other, isWeak, isStartNode))
                .Aggregate(GCalc.Empty, (calc, contribution) => calc.WithAdd(contribution))
                .Map(calc => calc.EI_L_Beams.IsZero() ? 50 : calc.EI_L_Columns / calc.EI_L_Beams);
        }

        private enum Contribution
        {
            Column,
            Beam
        }

        /// <summary>
        /// Returns value if a column or beam and amount to add, null otherwise
        /// </summary>
        static Tuple<Contribution, double> BraceContribution(KMember member, KMember brace, bool isWeak, bool isStartNode)
        {
            var atNode = isStartNode ? member.Node1 : member.Node2;
            // Members that do not touch this end return null, which GCalc.WithAdd skips.
            if (brace.Node1 != atNode && brace.Node2 != atNode)
            {
                return null;
            }
            Contribution? type = null;
            double theta = 0;
            if (member.IsParallel(brace, 0.0001))
            {
                type = Contribution.Column;
                theta = member.LocalY.Angle(brace.LocalY);
                if (isWeak)
                {
                    // Adding a quarter turn makes weak-axis buckling pick up the other principal
                    // inertia of the parallel column.
                    theta += Math.PI / 2;
                }
            }
            else if (isWeak)
            {
                // A beam must lie along the member's bending axis for the chosen direction, so
                // members meeting at any other angle are ignored.
                if (member.LocalZ.IsParallel(brace.LocalX, 0.0001))
                {
                    type = Contribution.Beam;
                    theta = member.LocalX.Angle(brace.LocalY);
                }
            }
            else if (member.LocalY.IsParallel(brace.LocalX, 0.0001))
            {
                type = Contribution.Beam;
                theta = member.LocalX.Angle(brace.LocalY);
            }
            if (type.HasValue)
            {
                // The stiffness uses the contributor's own E, length and inertia at the shared
                // end.
                return Tuple.Create(type.Value, RotatedI(brace, atNode, theta) * brace.E / brace.Length);
            }
            return null;
        }

        private static double RotatedI(KMember member, KNode node, double theta)
        {
            return node.TeeAssertCondition(n => n == member.Node1 || n == member.Node2, "Node should be start or end in RotatedI")
                .Map(n => RotatedI(member, n == member.Node1, theta));
        }

        private static double RotatedI(KMember member, bool isStartNode, double theta)
        {
            // Each value is zero if the contributor is released about that axis at this end, so a
            // pinned beam end adds nothing.
            var iWeak = I(member, isStartNode, isWeak: false);
            var iStrong = I(member, isStartNode, isWeak: true);
            return RotatedI(iWeak, iStrong, theta);
        }

        private static double RotatedI(double Iz, double Iy, double theta)
        {
            // Example: Iz = 100 and Iy = 20 give 100 at theta 0, 20 at theta pi/2 and 60 at theta
            // pi/4.
            return Math.Abs((Iz + Iy) / 2 + (Iz - Iy) / 2 * Math.Cos(2 * theta));
        }

        private static double I(KMember member, bool isStartNode, bool isWeak)
        {
            if (IsReleased(member, isStartNode, isWeak))
            {
                return 0;
            }
            return isWeak ? member.Iy : member.Iz;
        }

        private static bool IsSupportedIn(KMember member, bool isStart, bool isWeak)
        {
            // Checks rotational restraint about local Y for weak buckling or local Z for strong
            // buckling, with a tolerance of 1e-5.
            return (isStart ? member.Node1 : member.Node2)
                .Map(node => node.Support.IsSupportedIn(isWeak ? member.LocalY : member.LocalZ, DOFType.Rotation, 1e-5));
        }

        private static bool IsReleased(KMember member, bool isStart, bool isWeak)
        {
            // Release slot 0 is the start end and slot 1 the end. Weak maps to RY and strong to
            // RZ.
            return member.Releases.IsReleased(isStart ? 0 : 1, isWeak ? GlobalDOF.RY : GlobalDOF.RZ);
        }

        /// <summary>
        /// Immutable running totals. WithAdd returns a new instance, so the shared Empty value
        /// stays zero for reuse.
        /// </summary>
        private class GCalc
        {
            private readonly double mEI_L_Columns;
            private readonly double mEI_L_Beams;
            public static readonly GCalc Empty = new GCalc(0, 0);

            public double EI_L_Columns
            {
                get { return mEI_L_Columns; }
            }

            public double EI_L_Beams
            {
                get { return mEI_L_Beams; }
            }

            private GCalc(double colums, double beams)
            {
                mEI_L_Columns = colums;
                mEI_L_Beams = beams;
            }

            public GCalc WithAdd(Tuple<Contribution, double> toAdd)
            {
                if (toAdd == null)
                {
                    return this;
                }
                return toAdd.Item1 == Contribution.Column
                    ? new GCalc(EI_L_Columns + toAdd.Item2, EI_L_Beams)
                    : new GCalc(EI_L_Columns, EI_L_Beams + toAdd.Item2);
            }
        }
    }
}
