/*
 * Collects the punching check results for a group of objects under one name and derives summary
 * values from them: the boundary with the largest area, the check with the highest unity, and that
 * unity. The public constructor copies the checks and object indexes into immutable lists and
 * picks the boundary, leaving error and warning null. Instances are not modified after
 * construction; WithWarning builds a new instance that keeps every other value and replaces only
 * the warning. CheckResult pairs a boundary with a PunchingDemand and a CheckUnity and passes
 * their values through, while PunchingDemand holds a combination's load and concrete weight.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Runtime.CompilerServices;
using IXRARIX.ConcreteBending.Data.Loads;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;
using IXRARIX.Design.Results;

namespace IXRARIX.ConcreteBending.Data.Design
{
    public class PunchingCheck
    {
        private readonly string groupName;
        private readonly string error;
        private readonly string warning;
        private readonly IReadOnlyList<CheckResult> checks;
        private readonly IReadOnlyList<int> objects;
        private readonly IPolygon3D boundary;
        private readonly string reinfDisplay;

        public string GroupName
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return this.groupName; }
        }

        public string Error
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return this.error; }
        }

        public string Warning
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return this.warning; }
        }

        public IReadOnlyList<CheckResult> Checks
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return this.checks; }
        }

        /// <summary>
        /// Indexes to areas / load points / column support points selected together to form this check.
        /// </summary>
        public IReadOnlyList<int> Objects
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return this.objects; }
        }

        /// <summary>
        /// The largest of the boundaries of the checks.
        /// </summary>
        public IPolygon3D Boundary
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return this.boundary; }
        }

        public string ReinfDisplay
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return this.reinfDisplay; }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public PunchingCheck(
            string groupName,
            IEnumerable<CheckResult> checks,
            IEnumerable<int> objects,
            string reinfDisplay
        )
        {
            Debugging.AssertObject(checks, "checks sent to PunchingCheck");
            Debugging.AssertString(reinfDisplay, "reinforcement sent to PunchingCheck");
            this.groupName = groupName;
            this.error = null;
            this.warning = null;
            // Copied into an immutable list, so later changes to the caller's collection do not
            // reach this instance.
            this.checks = checks.ToImmutableList();
            this.objects = objects.ToImmutableList();
            // Compares the checks' boundaries by Area and keeps the largest, which is why each
            // CheckResult.Boundary is at most as big as this one.
            this.boundary = checks.Select(c => c.Boundary).MaxBy(b => b.Area);
            this.reinfDisplay = reinfDisplay;
        }

        /// <summary>
        /// Takes every field exactly as given, with no assertions and no recomputed boundary, so
        /// WithWarning can carry the existing boundary and error over unchanged.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private PunchingCheck(
            string groupName,
            string error,
            string warning,
            ImmutableList<CheckResult> checks,
            IEnumerable<int> objects,
            IPolygon3D boundary,
            string reinfDisplay
        )
        {
            this.groupName = groupName;
            this.error = error;
            this.warning = warning;
            this.checks = checks;
            this.objects = objects.ToImmutableList();
            this.boundary = boundary;
            this.reinfDisplay = reinfDisplay;
        }

        /// <summary>
        /// The maximum such unity as selected by <code>WorstCheck</code>.
        /// </summary>
        public double WorstCaseUnity
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                var worstCheck = this.WorstCheck;
                if (worstCheck != null)
                    return worstCheck.Unity;
                // Reached only when there are no checks: the result is 0 when Error is null and
                // the fixed value 10.0 otherwise. For example, an empty Checks list with a null
                // Error gives 0.
                return this.Error == null ? 0 : 10.0;
            }
        }

        public CheckResult WorstCheck
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // An empty list returns null here instead of reaching MaxBy, and WorstCaseUnity
                // checks for that null before reading Unity.
                if (!this.Checks.Any())
                    return null;
                // With check unities of 0.6, 0.9 and 0.8, the check holding 0.9 is returned.
                return this.Checks.MaxBy(cr => cr.Unity);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public PunchingCheck WithWarning(string warning)
        {
            // A null warning returns this same instance, so passing null never clears a warning
            // that is already set.
            if (warning != null)
                return new PunchingCheck(
                    this.GroupName,
                    this.Error,
                    warning,
                    this.Checks.ToImmutableList(),
                    this.Objects,
                    this.Boundary,
                    this.ReinfDisplay
                );
            return this;
        }

        /// <summary>
        /// Combines one demand with its check result: FCInfo, Load and ConcreteWeight are read from
        /// the PunchingDemand, while Vu, PhiVn, Unity, Details and Error are read from the
        /// CheckUnity.
        /// </summary>
        public class CheckResult
        {
            private readonly PunchingDemand mDemand;
            private readonly CheckUnity mCheck;

            private readonly IPolygon3D boundary;

            [MethodImpl(MethodImplOptions.NoInlining)]
            public CheckResult(IPolygon3D boundary, PunchingDemand demand, CheckUnity punchingCheck)
            {
                this.boundary = boundary;
                this.mDemand = demand;
                this.mCheck = punchingCheck;
            }

            public FactoredCombinationInfo FCInfo
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get { return this.mDemand.Info; }
            }

            public double Load
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get { return this.mDemand.Load; }
            }

            public double ConcreteWeight
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get { return this.mDemand.ConcreteWeight; }
            }

            /// <summary>
            /// A boundary which is at most as big, but possibly smaller,
            /// than the PunchingCheck Boundary.
            /// </summary>
            public IPolygon3D Boundary
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get { return this.boundary; }
            }

            /// <summary>
            /// Read from the CheckUnity's Demand rather than from PunchingDemand.Vu, because the
            /// two values come from separate objects.
            /// </summary>
            public double Vu
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get { return this.mCheck.Demand; }
            }

            public double PhiVn
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get { return this.mCheck.Capacity; }
            }

            /// <summary>
            /// This is the value that WorstCheck compares across the group, and through it the
            /// value that WorstCaseUnity reports.
            /// </summary>
            public double Unity
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get { return this.mCheck.Ratio; }
            }

            public IReadOnlyCollection<Detail> Details
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get { return this.mCheck.Details; }
            }

            /// <summary>
            /// This error belongs to this single check and is separate from PunchingCheck.Error.
            /// </summary>
            public string Error
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get { return this.mCheck.Error; }
            }
        }
    }

    /// <summary>
    /// Stores the combination info, load and concrete weight exactly as they are passed in, and
    /// derives Vu from the last two of these values.
    /// </summary>
    public class PunchingDemand : IXRARIX.Design.Plates.Concrete.IPunchingDemand
    {
        private readonly FactoredCombinationInfo mInfo;
        private readonly double load;
        private readonly double concWt;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public PunchingDemand(FactoredCombinationInfo info, double load, double concWt)
        {
            this.mInfo = info;
            this.load = load;
            this.concWt = concWt;
        }

        public FactoredCombinationInfo Info
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return this.mInfo; }
        }

        public double Load
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return this.load; }
        }

        public double ConcreteWeight
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return this.concWt; }
        }

        public double Vu
        {
            // Takes the absolute difference, so the sign of the result is dropped: Load 500 with
            // ConcreteWeight 120 gives 380, and Load −500 with 120 gives 620.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return Math.Abs(this.Load - this.ConcreteWeight); }
        }
    }
}
