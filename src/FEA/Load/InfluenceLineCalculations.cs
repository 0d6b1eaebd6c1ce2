/*
 * Computes influence-line values and their signed areas from a list of unit-load result cases.
 * Each case carries one concentrated member load at one of
 * MovingLoadManager.InfluencePointsPerMember evenly spaced points along a loaded member.
 * influenceLineCase(member, point, list) finds the case for a point, first by member and step,
 * then by comparing the point's coordinate with each load's offset. The private helpers read one
 * force or displacement of a member, node, spring or plate from that case, giving 0 when the case
 * or result is missing. The public area methods sample adjacent point pairs and pass them to
 * accumulateArea, which integrates by the trapezium rule and keeps positive and negative parts
 * apart.
 */
using IXRARIX.Core.Engineering;
using IXRARIX.Core.Engineering.Results;
using IXRARIX.Core.Utility;
using IXRARIX.FEA.Model;
using IXRARIX.FEA.Results.Engine;
using System;
using System.Collections.Generic;
using System.Linq;

namespace IXRARIX.FEA.Load
{
    public static class InfluenceLineCalculations
    {
        /// <summary>
        /// Finds the result case for influence point iPoint on member pM. An iPoint outside
        /// 0..InfluencePointsPerMember-1 or an empty list gives null rather than an assertion, and
        /// the helpers below turn that null into a value of 0. A case is found either by the fast
        /// match on Member and Step or, failing that, by position, so a case whose Step differs can
        /// still match if its load sits where this point would be.
        /// </summary>
        public static InfluenceLineResultCase influenceLineCase(Member pM, int iPoint, List<InfluenceLineResultCase> mInfluenceLineValues)
        {
            // ASSUMPTION non-NULL pM and mInfluenceLineValues.Count > 0

            /* As the influence points are calculated lazily, no changes will be required for-
             * * Point Deletion
             * * Point Addition
             * * Member Deletion
             * * Member Addition
             * * Member Changes
             * * Point Changes
             * 
             * Invalid  cases will be filterer out at display.
             * */
            if (iPoint < 0 || iPoint > MovingLoadManager.InfluencePointsPerMember - 1)
            {
                return null;
            }
            // Guards the stated precondition of a non-empty list, so an empty list returns null
            // without scanning.
            if (mInfluenceLineValues.Count < 1)
            {
                return null;
            }
            // first check if we can get it right away
            foreach (InfluenceLineResultCase cse in mInfluenceLineValues)
            {
                // Member is compared by reference and Step as an exact integer; the first matching
                // case in list order wins.
                if (cse.Member == pM && cse.Step == iPoint)
                {
                    return cse;
                }
            }

            // okay- now check in offset
            double ox = influenceLineCoordinate(pM, iPoint);

            // Fallback by position: each entry's single concentrated load gives its member and
            // offset. For example, with 11 points on a 10 m member, iPoint 3 gives ox = 3.0 and
            // matches a case whose load sits at offset 3.0 on the same member.
            for (int i = 0; i < mInfluenceLineValues.Count; i++)
            {
                Member pTmpMem = null;
                double ox1 = 0;
                influenceLineCaseMemberAndOffset(i, out pTmpMem, out ox1, mInfluenceLineValues);
                // The offsets are floating point, so they are compared through
                // DoubleUtility.Equals rather than ==. Stored offsets must agree with
                // influenceLineCoordinate, including its end adjustments, for this match to
                // succeed.
                if (pTmpMem == pM && DoubleUtility.Equals(ox1, ox))
                {
                    return mInfluenceLineValues[i];
                }
            }
            // Neither step nor position matched, so callers see no case for this point.
            return null;
        }

        /// <summary>
        /// Indexes by list position, not by member and point, and returns that entry's parent
        /// StaticLoadCase.
        /// </summary>
        public static StaticLoadCase influenceLineCase(int index, List<InfluenceLineResultCase> mInfluenceLineValues)
        {
            Debugging.AssertCondition(index >= 0 && index < mInfluenceLineValues.Count, "Bad influenceLineCase index");
            StaticLoadCase pLCase = null;
            // The range check is repeated here so an out-of-range index gives null instead of an
            // exception from the list indexer.
            if (index >= 0 && index < mInfluenceLineValues.Count)
            {
                pLCase = mInfluenceLineValues[index].Parent;
            }

            return pLCase;
        }

        /// <summary>
        /// Reports the member and the start-relative offset of the one concentrated member load on
        /// the parent case of entry index. The influenceLineCase fallback above relies on this to
        /// match cases by position.
        /// </summary>
        public static void influenceLineCaseMemberAndOffset(int index, out Member pM, out double x, List<InfluenceLineResultCase> mInfluenceLineValues)
        {
            Debugging.AssertCondition(index >= 0 && index < mInfluenceLineValues.Count, "Bad index influenceLineCaseMembersAndOffset");
            // ASSUMPTION: 
            /* Each LoadingCase has 1 memberload of type CONCENTRATED with member non NULL and offsets
             * counting from start of the member- its clear that mass matrix etc will not make use of
             * this accessor */
            StaticLoadCase pLCase = mInfluenceLineValues[index].Parent;
            // Defaults stay in place when the parent is null, so pM comes back null and x comes
            // back 0.
            pM = null;
            x = 0;
            if (pLCase != null)
            {
                // ElementAt(0) on an empty collection would throw, so the single-load rule must
                // hold before the next line runs.
                Debugging.AssertCondition(pLCase.MemberLoads.Count == 1, "Member load count != 1");
                // its safe to access 1st element after AssertCondition
                MemberLoad pML = pLCase.MemberLoads.ElementAt(0);
                Debugging.AssertCondition(pML.LoadType == MemberLoadType.MEMBER_CONCENTRATED, "Member load not concentrated");
                pM = pML.Member;
                x = pML.Offset;
            }
        }


        /// <summary>
        /// Get offset on the member where influnce case has been applied
        /// </summary>
        /// <param name="pM"></param>
        /// <param name="iPoint"></param>
        /// <returns></returns>
        public static double influenceLineCoordinate(Member pM, int iPoint)
        {
            Debugging.AssertCondition(pM != null, "Null member");
            Debugging.AssertCondition(MovingLoadManager.InfluencePointsPerMember > 1, "Influence points per member < 2");
            Debugging.AssertCondition(iPoint >= 0 && iPoint < MovingLoadManager.InfluencePointsPerMember, "Bad iPoint in influrnceLineCoordinate");
            // Length is a double, so the product stays fractional before the division. For
            // example, Length 10 with 11 points and iPoint 4 gives 10 * 4 / 10 = 4.0.
            double ox = pM.Length * iPoint / (MovingLoadManager.InfluencePointsPerMember - 1);
            // adjust zero case and end
            if (ox <= 0)
            {
                // Point 0 is moved just inside the start, for example to 0.001 on a 10 m member,
                // so the load never sits exactly on the start node.
                ox = pM.Length / 10000;
            }

            if (ox >= pM.Length)
            {
                // The last point (ox = Length) is pulled to 0.99999 of the length, for example to
                // 9.9999 on a 10 m member, so the load never sits exactly on the end node either.
                ox = pM.Length * 0.99999;
            }

            return ox;
        }

        /// <summary>
        /// Value of force component d at offset xo1 on member pM when the unit load sits at point
        /// iLoadPointIndex of pLoadedMember. Returns 0 when no case exists for that point or the
        /// case holds no result for pM.
        /// </summary>
        private static double memberForceInfluence(Member pM, double xo1, MemberForce d, Member pLoadedMember, int iLoadPointIndex, List<InfluenceLineResultCase> mInfluenceLineValues)
        {

            Debugging.AssertCondition(pM != null, "Null member");
            Debugging.AssertCondition(pLoadedMember != null, "Null member load");
            Debugging.AssertCondition(iLoadPointIndex >= 0 && iLoadPointIndex < MovingLoadManager.InfluencePointsPerMember, "bad loadPointIndex in memberforceinfluence");

            // Clamps the offset into [0, Length]. For example, -0.5 becomes 0, and Length + 1
            // becomes Length.
            double x = xo1;
            if (x < 0)
            {
                x = 0;
            }
            else if (x > pM.Length)
            {
                x = pM.Length;
            }

            double value = 0;
            InfluenceLineResultCase pLCase = influenceLineCase(pLoadedMember, iLoadPointIndex, mInfluenceLineValues);
            if (pLCase != null)
            {
                // pM can be a different member from the loaded one, because the influence line is
                // read where the response is wanted, not where the load is.
                MemberResult pRes = pLCase.Result(pM);
                if (pRes != null)
                {
                    value = pRes.ValueAtOffset(d, x);
                }
            }
            return value;
        }

        /// <summary>
        /// Displacement counterpart of memberForceInfluence: the same clamping and lookup, with a
        /// MemberDisplacement component read at the clamped offset.
        /// </summary>
        private static double memberDisplacementInfluence(Member pM, double xo1, MemberDisplacement d, Member pLoadedMember, int iLoadPointIndex, List<InfluenceLineResultCase> mInfluenceLineValues)
        {
            Debugging.AssertCondition(pM != null, "Null member");
            Debugging.AssertCondition(pLoadedMember != null, "Null member load");
            Debugging.AssertCondition(iLoadPointIndex >= 0 && iLoadPointIndex < MovingLoadManager.InfluencePointsPerMember, "bad iLoadPointIndex in memberDispacementinfluence");

            double x = xo1;
            if (x < 0)
            {
                x = 0;
            }
            else if (x > pM.Length)
            {
                x = pM.Length;
            }

            double value = 0;
            InfluenceLineResultCase pLCase = influenceLineCase(pLoadedMember, iLoadPointIndex, mInfluenceLineValues);
            if (pLCase != null)
            {
                MemberResult pRes = pLCase.Result(pM);
                if (pRes != null)
                {
                    value = pRes.ValueAtOffset(d, x);
                }
            }
            return value;
        }


        /// <summary>
        /// Integrates the influence line of force d at offset xo1 on pM as the unit load moves
        /// along pLoadedMember. negativeArea collects the sum of negative parts, so it is zero or
        /// negative, and positiveArea collects the positive parts. Both are reset to 0 first, so
        /// they hold only this call's totals.
        /// </summary>
        public static void memberForceInfluenceArea(Member pM, double xo1, MemberForce d, Member pLoadedMember, out double negativeArea, out double positiveArea, List<InfluenceLineResultCase> mInfluenceLineValues)
        {
            negativeArea = 0;
            positiveArea = 0;

            Debugging.AssertCondition(pM != null, "Null member");
            Debugging.AssertCondition(pLoadedMember != null, "Null member load");
            Debugging.AssertCondition(MovingLoadManager.InfluencePointsPerMember >= 2, "bad influence points per member in member force influence area");

            double x = xo1;
            if (x < 0)
            {
                x = 0;
            }
            else if (x > pM.Length)
            {
                x = pM.Length;
            }

            // The strip width uses the loaded member's length, not pM's. For example, a 10 m
            // loaded member with 11 points gives 1.0. The small end nudges made by
            // influenceLineCoordinate are not reflected in this width.
            double offset = pLoadedMember.Length / (MovingLoadManager.InfluencePointsPerMember - 1);
            // There are N-1 segments. Each interior point is evaluated twice, once as r2 of one
            // segment and once as r1 of the next.
            for (int i = 0; i < (MovingLoadManager.InfluencePointsPerMember - 1); i++)
            {
                int index1 = i;
                int index2 = i + 1;
                double r1 = memberForceInfluence(pM, x, d, pLoadedMember, index1, mInfluenceLineValues);
                double r2 = memberForceInfluence(pM, x, d, pLoadedMember, index2, mInfluenceLineValues);
                accumulateArea(offset, r1, r2, ref negativeArea, ref positiveArea);
            }
        }

        /// <summary>
        /// Same integration as memberForceInfluenceArea, but sampling a MemberDisplacement
        /// component at the clamped offset on pM.
        /// </summary>
        public static void memberDisplacementInfluenceArea(Member pM, double xo1, MemberDisplacement d, Member pLoadedMember, out double negativeArea, out double positiveArea, List<InfluenceLineResultCase> mInfluenceLineValues)
        {
            negativeArea = 0;
            positiveArea = 0;

            Debugging.AssertCondition(pM != null, "Null member");
            Debugging.AssertCondition(pLoadedMember != null, "Null member load");
            Debugging.AssertCondition(MovingLoadManager.InfluencePointsPerMember >= 2, "Bad MovingLoadManager.InfluencePointsPerMember in memberDispacementInflunceArea");

            double x = xo1;
            if (x < 0)
            {
                x = 0;
            }
            else if (x > pM.Length)
            {
                x = pM.Length;
            }
            double offset = pLoadedMember.Length / (MovingLoadManager.InfluencePointsPerMember - 1);
            for (int i = 0; i < (MovingLoadManager.InfluencePointsPerMember - 1); i++)
            {
                int index1 = i;
                int index2 = i + 1;
                double r1 = memberDisplacementInfluence(pM, x, d, pLoadedMember, index1, mInfluenceLineValues);
                double r2 = memberDisplacementInfluence(pM, x, d, pLoadedMember, index2, mInfluenceLineValues);
                accumulateArea(offset, r1, r2, ref negativeArea, ref positiveArea);
            }
        }


        /// <summary>
        /// Reaction at node pN in global direction d for the unit load at point iLoadPointIndex, or
        /// 0 when the case or the node result is missing.
        /// </summary>
        private static double nodalForceInfluence(Node pN, GlobalDOF d, Member pLoadedMember, int iLoadPointIndex, List<InfluenceLineResultCase> mInfluenceLineValues)
        {
            Debugging.AssertCondition(pN != null, "Null node");
            Debugging.AssertCondition(pLoadedMember != null, "Null member load");
            Debugging.AssertCondition(iLoadPointIndex >= 0 && iLoadPointIndex < MovingLoadManager.InfluencePointsPerMember, "Bad iLoadPointIndex in nodeForcInfluence");

            double value = 0;
            InfluenceLineResultCase pLCase = influenceLineCase(pLoadedMember, iLoadPointIndex, mInfluenceLineValues);
            if (pLCase != null)
            {
                NodalResult pRes = pLCase.Result(pN);
                if (pRes != null)
                {
                    value = pRes.Reaction(d);
                }
            }
            return value;
        }

        /// <summary>
        /// Displacement of node pN in global direction d for the unit load at point
        /// iLoadPointIndex, or 0 when the case or the node result is missing.
        /// </summary>
        private static double nodalDisplacementInfluence(Node pN, GlobalDOF d, Member pLoadedMember, int iLoadPointIndex, List<InfluenceLineResultCase> mInfluenceLineValues)
        {
            Debugging.AssertCondition(pN != null, "Null node");
            Debugging.AssertCondition(pLoadedMember != null, "Null member load");
            Debugging.AssertCondition(iLoadPointIndex >= 0 && iLoadPointIndex < MovingLoadManager.InfluencePointsPerMember, "bad iLoadPointIndex in nodalDisplacementInfluence");

            double value = 0;
            InfluenceLineResultCase pLCase = influenceLineCase(pLoadedMember, iLoadPointIndex, mInfluenceLineValues);
            if (pLCase != null)
            {
                NodalResult pRes = pLCase.Result(pN);
                if (pRes != null)
                {
                    value = pRes.Displacement(d);
                }
            }
            return value;
        }


        /// <summary>
        /// Node results have no position along a member, so unlike the member versions there is no
        /// offset to clamp; only the load point varies.
        /// </summary>
        public static void nodalForceInfluenceArea(Node pN, GlobalDOF d, Member pLoadedMember, out double negativeArea, out double positiveArea, List<InfluenceLineResultCase> mInfluenceLineValues)
        {
            negativeArea = 0;
            positiveArea = 0;

            Debugging.AssertCondition(pN != null, "Null node");
            Debugging.AssertCondition(pLoadedMember != null, "Null loaded member");
            Debugging.AssertCondition(MovingLoadManager.InfluencePointsPerMember >= 2, "bad MovingLoadManager.InfluencePointsPerMember in nodalForceInfluenceArea");

            double offset = pLoadedMember.Length / (MovingLoadManager.InfluencePointsPerMember - 1);
            for (int i = 0; i < (MovingLoadManager.InfluencePointsPerMember - 1); i++)
            {
                int index1 = i;
                int index2 = i + 1;
                double r1 = nodalForceInfluence(pN, d, pLoadedMember, index1, mInfluenceLineValues);
                double r2 = nodalForceInfluence(pN, d, pLoadedMember, index2, mInfluenceLineValues);
                accumulateArea(offset, r1, r2, ref negativeArea, ref positiveArea);
            }
        }

        /// <summary>
        /// Integrates nodal displacement in direction d over the load points of pLoadedMember, with
        /// the same spacing and sign split as the other area methods.
        /// </summary>
        public static void nodalDisplacementInfluenceArea(Node pN, GlobalDOF d, Member pLoadedMember, out double negativeArea, out double positiveArea, List<InfluenceLineResultCase> mInfluenceLineValues)
        {
            negativeArea = 0;
            positiveArea = 0;
            Debugging.AssertCondition(pN != null, "Null node");
            Debugging.AssertCondition(pLoadedMember != null, "Null loaded member");
            Debugging.AssertCondition(MovingLoadManager.InfluencePointsPerMember >= 2, "bad MovingLoadManager.InfluencePointsPerMember in nodalDisplacementInfluenceArea");

            double offset = pLoadedMember.Length / (MovingLoadManager.InfluencePointsPerMember - 1);
            for (int i = 0; i < (MovingLoadManager.InfluencePointsPerMember - 1); i++)
            {
                int index1 = i;
                int index2 = i + 1;
                double r1 = nodalDisplacementInfluence(pN, d, pLoadedMember, index1, mInfluenceLineValues);
                double r2 = nodalDisplacementInfluence(pN, d, pLoadedMember, index2, mInfluenceLineValues);
                accumulateArea(offset, r1, r2, ref negativeArea, ref positiveArea);
            }
        }

        /// <summary>
        /// Spring force in global direction d for the unit load at point iLoadPointIndex, or 0 when
        /// the case or the spring result is missing.
        /// </summary>
        private static double springForceInfluence(Spring pS, GlobalDOF d, Member pLoadedMember, int iLoadPointIndex, List<InfluenceLineResultCase> mInfluenceLineValues)
        {
            Debugging.AssertCondition(pS != null, "Null spring");
            Debugging.AssertCondition(pLoadedMember != null, "Null member load");
            Debugging.AssertCondition(iLoadPointIndex >= 0 && iLoadPointIndex < MovingLoadManager.InfluencePointsPerMember, "Bad iLoadPointIndex in nodeForcInfluence");

            double value = 0;
            InfluenceLineResultCase pLCase = influenceLineCase(pLoadedMember, iLoadPointIndex, mInfluenceLineValues);
            if (pLCase != null)
            {
                SpringResult pRes = pLCase.Result(pS);
                if (pRes != null)
                {
                    value = pRes.Force(d);
                }
            }
            return value;
        }

        /// <summary>
        /// Spring displacement in global direction d for the unit load at point iLoadPointIndex, or
        /// 0 when the case or the spring result is missing.
        /// </summary>
        private static double springDisplacementInfluence(Spring pS, GlobalDOF d, Member pLoadedMember, int iLoadPointIndex, List<InfluenceLineResultCase> mInfluenceLineValues)
        {
            Debugging.AssertCondition(pS != null, "Null spring");
            Debugging.AssertCondition(pLoadedMember != null, "Null member load");
            Debugging.AssertCondition(iLoadPointIndex >= 0 && iLoadPointIndex < MovingLoadManager.InfluencePointsPerMember, "bad iLoadPointIndex in nodalDisplacementInfluence");

            double value = 0;
            InfluenceLineResultCase pLCase = influenceLineCase(pLoadedMember, iLoadPointIndex, mInfluenceLineValues);
            if (pLCase != null)
            {
                SpringResult pRes = pLCase.Result(pS);
                if (pRes != null)
                {
                    value = pRes.Displacement(d);
                }
            }
            return value;
        }

        /// <summary>
        /// Integrates spring force in direction d as the unit load moves along pLoadedMember.
        /// </summary>
        public static void springForceInfluenceArea(Spring pS, GlobalDOF d, Member pLoadedMember, out double negativeArea, out double positiveArea, List<InfluenceLineResultCase> mInfluenceLineValues)
        {
            negativeArea = 0;
            positiveArea = 0;

            Debugging.AssertCondition(pS != null, "Null spring");
            Debugging.AssertCondition(pLoadedMember != null, "Null loaded member");
            Debugging.AssertCondition(MovingLoadManager.InfluencePointsPerMember >= 2, "bad MovingLoadManager.InfluencePointsPerMember in nodalForceInfluenceArea");

            double offset = pLoadedMember.Length / (MovingLoadManager.InfluencePointsPerMember - 1);
            for (int i = 0; i < (MovingLoadManager.InfluencePointsPerMember - 1); i++)
            {
                int index1 = i;
                int index2 = i + 1;
                double r1 = springForceInfluence(pS, d, pLoadedMember, index1, mInfluenceLineValues);
                double r2 = springForceInfluence(pS, d, pLoadedMember, index2, mInfluenceLineValues);
                accumulateArea(offset, r1, r2, ref negativeArea, ref positiveArea);
            }
        }

        /// <summary>
        /// Integrates spring displacement in direction d as the unit load moves along
        /// pLoadedMember.
        /// </summary>
        public static void springDisplacementInfluenceArea(Spring pS, GlobalDOF d, Member pLoadedMember, out double negativeArea, out double positiveArea, List<InfluenceLineResultCase> mInfluenceLineValues)
        {
            negativeArea = 0;
            positiveArea = 0;
            Debugging.AssertCondition(pS != null, "Null node");
            Debugging.AssertCondition(pLoadedMember != null, "Null loaded member");
            Debugging.AssertCondition(MovingLoadManager.InfluencePointsPerMember >= 2, "bad MovingLoadManager.InfluencePointsPerMember in nodalDisplacementInfluenceArea");

            double offset = pLoadedMember.Length / (MovingLoadManager.InfluencePointsPerMember - 1);
            for (int i = 0; i < (MovingLoadManager.InfluencePointsPerMember - 1); i++)
            {
                int index1 = i;
                int index2 = i + 1;
                double r1 = springDisplacementInfluence(pS, d, pLoadedMember, index1, mInfluenceLineValues);
                double r2 = springDisplacementInfluence(pS, d, pLoadedMember, index2, mInfluenceLineValues);
                accumulateArea(offset, r1, r2, ref negativeArea, ref positiveArea);
            }
        }

        /// <summary>
        /// Plate counterpart of the force helpers. Here index selects one entry of the plate
        /// result's raw force list instead of a typed direction, and it is checked against that
        /// list's Count once the result exists.
        /// </summary>
        private static double plateForceInfluence(Plate pP, int index, Member pLoadedMember, int iLoadPointIndex, List<InfluenceLineResultCase> mInfluenceLineValues)
        {
            Debugging.AssertCondition(pP != null, "Null plate");
            Debugging.AssertCondition(pLoadedMember != null, "Null member load");
            Debugging.AssertCondition(iLoadPointIndex >= 0 && iLoadPointIndex < MovingLoadManager.InfluencePointsPerMember, "bad loadPointIndex in memberforceinfluence");

            double value = 0;
            InfluenceLineResultCase pLCase = influenceLineCase(pLoadedMember, iLoadPointIndex, mInfluenceLineValues);
            if (pLCase != null)
            {
                PlateResult pRes = pLCase.Result(pP);
                if (pRes != null)
                {
                    IReadOnlyList<double> forcesInequivalentDirectionsRaw = pRes.GetAllRawForces();
                    Debugging.AssertCondition(index >= 0 && index < forcesInequivalentDirectionsRaw.Count, "Bad index in plateForceInfluence");
                    value = forcesInequivalentDirectionsRaw[index];
                }
            }
            return value;
        }

        private static double plateDisplacementInfluence(Plate pP, int index, Member pLoadedMember, int iLoadPointIndex, List<InfluenceLineResultCase> mInfluenceLineValues)
        {
            Debugging.AssertCondition(pP != null, "Null plate");
            Debugging.AssertCondition(pLoadedMember != null, "Null member load");
            Debugging.AssertCondition(iLoadPointIndex >= 0 && iLoadPointIndex < MovingLoadManager.InfluencePointsPerMember, "bad iLoadPointIndex in memberDispacementinfluence");

            double value = 0;
            InfluenceLineResultCase pLCase = influenceLineCase(pLoadedMember, iLoadPointIndex, mInfluenceLineValues);
            if (pLCase != null)
            {
                PlateResult pRes = pLCase.Result(pP);
                if (pRes != null)
                {
                    // Displacements come back as an array, so the bound check uses Length where
                    // the force version uses Count.
                    double[] displacementInequivalentDirectionsRaw = pRes.GetAllRawDisplacements();
                    Debugging.AssertCondition(index >= 0 && index < displacementInequivalentDirectionsRaw.Length, "bad index in plateDisplacementInfluence");
                    value = displacementInequivalentDirectionsRaw[index];
                }
            }
            return value;
        }


        /// <summary>
        /// Integrates the raw plate force entry index over the load points of pLoadedMember.
        /// </summary>
        public static void plateForceInfluenceArea(Plate pP, int index, Member pLoadedMember, out double negativeArea, out double positiveArea, List<InfluenceLineResultCase> mInfluenceLineValues)
        {
            negativeArea = 0;
            positiveArea = 0;

            Debugging.AssertCondition(pP != null, "Null plate");
            Debugging.AssertCondition(pLoadedMember != null, "Null member load");
            Debugging.AssertCondition(MovingLoadManager.InfluencePointsPerMember >= 2, "bad influence points per member in member force influence area");

            double offset = pLoadedMember.Length / (MovingLoadManager.InfluencePointsPerMember - 1);
            for (int i = 0; i < (MovingLoadManager.InfluencePointsPerMember - 1); i++)
            {
                int index1 = i;
                int index2 = i + 1;
                double r1 = plateForceInfluence(pP, index, pLoadedMember, index1, mInfluenceLineValues);
                double r2 = plateForceInfluence(pP, index, pLoadedMember, index2, mInfluenceLineValues);
                accumulateArea(offset, r1, r2, ref negativeArea, ref positiveArea);
            }
        }

        /// <summary>
        /// Integrates the raw plate displacement entry index over the load points of pLoadedMember.
        /// </summary>
        public static void plateDisplacementInfluenceArea(Plate pP, int index, Member pLoadedMember, out double negativeArea, out double positiveArea, List<InfluenceLineResultCase> mInfluenceLineValues)
        {
            negativeArea = 0;
            positiveArea = 0;

            Debugging.AssertCondition(pP != null, "Null plate");
            Debugging.AssertCondition(pLoadedMember != null, "Null member load");
            Debugging.AssertCondition(MovingLoadManager.InfluencePointsPerMember >= 2, "Bad MovingLoadManager.InfluencePointsPerMember in memberDispacementInflunceArea");

            double offset = pLoadedMember.Length / (MovingLoadManager.InfluencePointsPerMember - 1);
            for (int i = 0; i < (MovingLoadManager.InfluencePointsPerMember - 1); i++)
            {
                int index1 = i;
                int index2 = i + 1;
                double r1 = plateDisplacementInfluence(pP, index, pLoadedMember, index1, mInfluenceLineValues);
                double r2 = plateDisplacementInfluence(pP, index, pLoadedMember, index2, mInfluenceLineValues);
                accumulateArea(offset, r1, r2, ref negativeArea, ref positiveArea);
            }
        }

        /// <summary>
        ///  Consider a segment (a vertical trapezium) of the influence chart/ by its area using the trapezium rule (it does not matter whether
        ///  the trapezium is vertical or horizontal)
        ///  
        ///  Key point: the area because negative inside the trapezium if and only if the iegment cuts the x-axis
        ///  this caclculated
        /// </summary>
        /// <param name="l"></param>
        /// <param name="r1"></param>
        /// <param name="r2"></param>
        /// <param name="negativeArea"></param>
        /// <param name="positiveArea"></param>
        private static void accumulateArea(double l, double r1, double r2, ref double negativeArea, ref double positiveArea)
        {
            double area = 0.0;
            // Same sign, or one end zero: the segment is one trapezium. For example, l = 1 with r1
            // = 2 and r2 = 4 adds 3 to positiveArea, and r1 = -2 with r2 = 0 adds -1 to
            // negativeArea.
            if (r1 * r2 >= 0)
            {
                // hardlinear trapezium case without the axis cut
                // positive or negative
                area = (r1 + r2) / 2 * l;

                // An area of exactly 0 falls to the else branch and adds nothing to negativeArea.
                if (area > 0)
                {
                    positiveArea += area;
                }
                else
                {
                    negativeArea += area;
                }
            }
            else
            {
                // trapezium cuts the axis
                // SPLIT INTO TWO RIGHT-ANGLE TRIANGLES
                // the length of the triangle the spans the axis
                double l1 = l * r1 / (r1 - r2);

                // the two positive or negative areas
                double a1 = l1 * r1 / 2.0;
                // The signs differ here, so r1 - r2 is never zero. l1 is where the line crosses
                // zero. For example, l = 1, r1 = 2 and r2 = -2 give l1 = 0.5, a1 = 0.5 and a2 =
                // -0.5.
                double a2 = (l - l1) * r2 / 2.0;
                // a1 has the sign of r1 and a2 the sign of r2, so one triangle goes to each total.
                if (a1 > 0)
                {
                    positiveArea += a1;
                }
                else
                {
                    negativeArea += a1;
                }
                if (a2 > 0)
                {
                    positiveArea += a2;
                }
                else
                {
                    negativeArea += a2;
                }
            }
        }
    }
}
