/*
 * Holds the outcome of checking one member: its ID, the check results, and lists of warnings and
 * errors. Instances are immutable; ReplaceResults, WithError and WithWarning return new instances,
 * and the last two return the same instance for a blank or duplicate message. The Errors and
 * Warnings properties pass the stored lists through ConcatErrors and ConcatWarnings.
 * DemandLocation names a point on a member by an optional index and an offset, and compares on
 * both.
 */
using IXRARIX.Core.Units;
using IXRARIX.Core.Utility;
using IXRARIX.Data.Shapes;
using IXRARIX.Design.Members.Model;
using IXRARIX.Design.Results;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;

namespace IXRARIX.Design.Members.Results
{
    public class MemberCheck : IDesignCheck<CheckResult>
    {
        public MemberCheck(int memberID, IEnumerable<CheckResult> results)
            : this(memberID, results, null, null)
        { }

        /// <summary>
        /// A member that could not be checked, with the reason.
        /// </summary>
        public MemberCheck(int memberID, string error)
            : this(memberID, null, null, new[] { error })
        { }

        private MemberCheck(int memberID, IEnumerable<CheckResult> results,
            IEnumerable<string> warnings, IEnumerable<string> errors)
        {
            MemberID = memberID;
            // Both public constructors pass null for some sequences, and these become empty
            // immutable arrays.
            Checks = results.ToImmutableArrayOrEmpty();
            mWarnings = warnings.ToImmutableArrayOrEmpty();
            mErrors = errors.ToImmutableArrayOrEmpty();
        }

        // Query
        public int MemberID { get; }
        public IReadOnlyList<CheckResult> Checks { get; }

        /// <summary>
        /// The new instance keeps this one's warnings and errors and replaces only the results.
        /// </summary>
        public MemberCheck ReplaceResults(IEnumerable<CheckResult> results)
            => new MemberCheck(MemberID, results, mWarnings, mErrors);

        public double WorstUnity
            => this.WorstUnity();

        public CheckResult WorstCheckByType(CheckType type)
            => this.WorstCheck(cr => cr.Type == type);

        public IReadOnlyList<string> Errors
            => this.ConcatErrors(mErrors);

        public MemberCheck WithError(string error)
        {
            // A blank message, or one already recorded, leaves the check unchanged and returns
            // this same instance.
            if (!NewMessage(mErrors, error))
                return this;
            return new MemberCheck(MemberID, Checks, mWarnings,
                mErrors.Add(error));
        }

        public IReadOnlyList<string> Warnings
            => this.ConcatWarnings(mWarnings);

        public MemberCheck WithWarning(string warning)
        {
            if (!NewMessage(mWarnings, warning))
                return this;
            return new MemberCheck(MemberID, Checks, mWarnings.Add(warning),
                mErrors);
        }

        // Private
        private readonly ImmutableArray<string> mWarnings;

        private readonly ImmutableArray<string> mErrors;

        /// <summary>
        /// For example, proposing "Bad section" when the list already holds "Bad section" returns
        /// false, as does "   ".
        /// </summary>
        private static bool NewMessage(IEnumerable<string> current, string proposed)
            => !string.IsNullOrWhiteSpace(proposed)
                && !current.Contains(proposed);
    }

    // Represents an unique location on the member at which to calculate unity check.
    public class DemandLocation
    {
        /// <summary>
        /// The index is null for locations made by FromOffset.
        /// </summary>
        private readonly int? mIndex;
        private readonly double mOffset;
        public static DemandLocation FromIndex(int index, double offset)
        {
            return new DemandLocation(index, offset);
        }

        public static DemandLocation FromOffset(double offset)
        {
            return new DemandLocation(null, offset);
        }

        private DemandLocation(int? index, double offset)
        {
            // Both index and offset must be non-negative.
            Debugging.AssertCondition(index == null || index >= 0, "bad index in DemandLocation");
            Debugging.AssertCondition(offset >= 0, "bad offset in DemandLocation");

            this.mIndex = index;
            this.mOffset = offset;
        }

        public int? Index
        {
            get { return mIndex; }
        }

        public double Offset
        {
            get { return mOffset; }
        }

        // Equality
        public override int GetHashCode()
        {
            // Only Index is hashed, so all offset-only locations share hash 0; this stays
            // consistent with Equals because equal locations always have equal indexes.
            return !this.Index.HasValue ? 0 : this.Index.Value.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            return this.Equals(obj as DemandLocation);
        }

        public bool Equals(DemandLocation other)
        {
            // Nullable comparison makes a null index equal only another null index, so
            // FromIndex(2, 1.5) never equals FromOffset(1.5).
            return other != null 
                && this.Index == other.Index
                && DoubleUtility.Equals(this.Offset, other.Offset);
        }

        public static bool operator ==(DemandLocation a, DemandLocation b)
        {
            if (ReferenceEquals(a, b))
                return true;

            if (((object)a == null) || ((object)b == null))
                return false;

            return a.Equals(b);
        }

        public static bool operator !=(DemandLocation a, DemandLocation b)
        {
            return !(a == b);
        }
    }
}
