/*
 * Holds the outcome of punching checks for one puncher or one group of punchers: a display name,
 * the result of each load case, the ids of the objects involved and the reinforcement text. Each
 * CheckResult pairs a critical perimeter with the demand on it and the resulting unity.
 * WorstCheck, WorstCaseUnity and Boundary are all recomputed on each read from the case with the
 * highest ratio.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;

using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;
using IXRARIX.Design.Results;

namespace IXRARIX.Design.Plates.Concrete.SlabDesign.Punching
{
    // MoreLinq's MaxBy, MinBy, Max and Min rather than System.Linq's
    using IXRARIX.Core.Utility;
    public class PunchingCheck
    {
        #region class CheckResult

        /// <summary>
        /// One result of a single load case on a single perimeter, fixed at construction.
        /// </summary>
        public class CheckResult
        {
            public CheckResult(
                IPolygon3D boundary,
                PunchingDemand demand,
                CheckUnity punchingCheck)
            {
                Demand = demand;
                Boundary = boundary;
                Unity = punchingCheck;
            }

            public IPolygon3D Boundary { get; }

            public PunchingDemand Demand { get; }

            public CheckUnity Unity { get; }
        }

        #endregion class CheckResult

        private readonly string m_groupName;
        private readonly IReadOnlyList<CheckResult> m_checks;

        public IReadOnlyList<int> Objects { get; }

        public string ReinfDisplay { get; }

        public PunchingCheck(
            string groupName,
            IEnumerable<CheckResult> checks,
            IEnumerable<int> objects,
            string reinfDisplay)
        {
            Debugging.AssertObject(checks, "checks sent to PunchingCheck");
            // WorstCheck picks from this list, so it relies on there being at least one entry.
            Debugging.AssertCondition(checks.Any(), "empty checks sent to PunchingCheck");
            Debugging.AssertString(reinfDisplay, "reinforcement sent to PunchingCheck");

            m_groupName = groupName;
            // Copying to immutable lists runs any lazy query once and keeps later changes to the
            // caller's collections out of this object.
            m_checks = checks.ToImmutableList();
            Objects = objects.ToImmutableList();

            ReinfDisplay = reinfDisplay;
        }

        public IReadOnlyList<CheckResult> Checks => m_checks;

        public string GroupName => m_groupName;

        /// <summary>
        /// For example, with case ratios 0.8, 1.2 and 0.95, the 1.2 result is returned, and its
        /// perimeter becomes Boundary.
        /// </summary>
        public CheckResult WorstCheck => Checks.MaxBy(cr => cr.Unity.Ratio);

        public double WorstCaseUnity => (double)WorstCheck.Unity;

        public IPolygon3D Boundary => WorstCheck.Boundary;
    }
}
