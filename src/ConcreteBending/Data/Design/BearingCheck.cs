using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using IXRARIX.Core.Utility;

namespace IXRARIX.ConcreteBending.Data.Design
{
    /// <summary>
    ///     A bearing check at one end of a wall. Each checks that the applied bearing pressure does not exceed the capacity.
    /// </summary>
    public class BearingCheck
    {
        /// <param name="nodeID">The node supported by the bearing affected.</param>
        /// <param name="checks">
        ///     Any bearing check case.
        /// </param>
        public BearingCheck(int nodeID, IEnumerable<CheckResult> checks)
        {
            // Checks are snapshotted into an immutable list, so later changes to the caller's
            // sequence do not affect this result.
            Debugging.AssertObject(checks, "checks sent to BearingCheck");
            NodeID = nodeID;
            Error = null;
            Warning = null;
            Checks = checks.ToImmutableList();
        }

        /// <summary>
        ///     Report an error that prevented a design from being performed.
        /// </summary>
        public BearingCheck(int nodeID, string error)
        {
            // An error result always carries no checks, so WorstCheck is null and WorstCaseUnity
            // reports 10.
            Debugging.AssertString(error, "don't use the BearingCheck error ctor without an error");
            NodeID = nodeID;
            Error = error;
            Warning = null;
            Checks = ImmutableList<CheckResult>.Empty;
        }

        /// <summary>
        /// Used by WithWarning to carry an existing error and checks alongside a new warning.
        /// </summary>
        private BearingCheck(int nodeID, string error, string warning, ImmutableList<CheckResult> checks)
        {
            NodeID = nodeID;
            Error = error;
            Warning = warning;
            Checks = checks;
        }

        /// <summary>
        ///     The node supported.
        /// </summary>
        public int NodeID { get; }

        /// <summary>
        ///     Any error (preventing a design).
        /// </summary>
        public string Error { get; }

        /// <summary>
        ///     Any warning generated during the design.
        /// </summary>
        public string Warning { get; }

        /// <summary>
        ///     Bearing checks for each design.
        /// </summary>
        public IReadOnlyList<CheckResult> Checks { get; }


        /// <summary>
        /// Falls back to 10 when an error stopped the design, so errored supports rank as failing;
        /// a result with no checks and no error reports 0.
        /// </summary>
        public double WorstCaseUnity => WorstCheck?.Unity ?? (Error != null ? 10 : 0);


        /// <summary>
        /// Returns null on an empty list, since MaxBy is only reached when at least one check
        /// exists.
        /// </summary>
        public CheckResult WorstCheck => Checks.Any() ? Enumerable.MaxBy(Checks, cr => cr.Unity) : null;

        /// <summary>
        ///     Augment with an warning message. Useful for responding to a past error.
        /// </summary>
        public BearingCheck WithWarning(string warning)
        {
            // A null warning returns the same instance; otherwise a new copy replaces any earlier
            // warning rather than appending to it.
            return warning == null
                ? this
                : new BearingCheck(NodeID, Error, warning, Checks.ToImmutableList());
        }

        /// <summary>
        ///     Details of a bearing check that passed or failed.
        /// </summary>
        public class CheckResult
        {
            /// <param name="pressure">
            ///     The pressure applied (kPa).
            /// </param>
            /// <param name="capacity">
            ///     The calculated capacity (kPa).
            /// </param>
            /// <param name="caseID">
            ///     The load case this is for.
            /// </param>
            public CheckResult(
                double pressure,
                double capacity,
                string effectiveEquation,
                int caseID,
                double averagePressure)
            {
                Pressure = pressure;
                Capacity = capacity;
                EffectiveEquation = effectiveEquation;
                CaseID = caseID;
                AveragePressure = averagePressure;
            }

            /// <summary>
            ///     The pressure applied (kPa).
            /// </summary>
            public double Pressure { get; }

            /// <summary>
            ///     The calculated capacity (kPa).
            /// </summary>
            public double Capacity { get; }

            /// <summary>
            ///     The equation used to calculate the capacity.
            /// </summary>
            public string EffectiveEquation { get; }

            /// <summary>
            ///     The load case this is for.
            /// </summary>
            public int CaseID { get; }

            /// <summary>
            ///     Average pressure from two Pressure variables
            /// </summary>
            public double AveragePressure { get; }

            /// <summary>
            /// Uses the magnitude of the pressure, so a negative pressure of -300 kPa against a 200
            /// kPa capacity gives 1.5. A zero or negative capacity yields 10, marking the check as
            /// failed.
            /// </summary>
            public double Unity => Capacity > 0 ? Math.Abs(Pressure) / Capacity : 10;

            /// <summary>
            /// Returns a copy with only the average replaced; the original result is left
            /// unchanged.
            /// </summary>
            public CheckResult WithAverage(double averagePressure)
            {
                return new CheckResult(
                    Pressure,
                    Capacity,
                    EffectiveEquation,
                    CaseID,
                    averagePressure);
            }
        }
    }
}
