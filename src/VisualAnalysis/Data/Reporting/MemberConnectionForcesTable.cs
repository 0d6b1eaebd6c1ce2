/*
 * Builds a results table that keeps, for each member, only the result-case rows holding an extreme
 * connection force at the member's start or end. ExtremeRows goes member by member and gathers the
 * member's result from each case that has one. It turns those results into start and end Row views
 * and, for each sign and each entry in Forces, yields the row with the extreme value.
 * GenerateTable merges rows that were picked more than once and writes member, case, location and
 * one cell per force.
 */
#region

using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using IXRARIX.Core.Engineering.Results;
using IXRARIX.Core.Utility;
using IXRARIX.Data.Report;
using IXRARIX.VisualAnalysis.Data.Results;
using IXRARIX.VisualAnalysis.Data.Structure;
using ET = IXRARIX.Core.Units.ETUnit;

#endregion

namespace IXRARIX.VisualAnalysis.Data.Reporting
{
    internal class MemberConnectionForcesTable : VAReportTable
    {
        #region Constructors

        public MemberConnectionForcesTable()
            : base("Member Connection Forces", TableGroup.Results, false)
        {
            AddTableColumn("Member");
            AddTableColumn("Result Case");
            AddTableColumn("Location");
            AddTableColumn("Fx", ET.FORCE_UNIT);
            AddTableColumn("Ry", ET.FORCE_UNIT);
            AddTableColumn("Rz", ET.FORCE_UNIT);
            AddTableColumn("Torsion", ET.MOMENT_UNIT);
            AddTableColumn("My", ET.MOMENT_UNIT);
            AddTableColumn("Mz", ET.MOMENT_UNIT);

            ResetTableDefaults();

            ExtremeFilter = ExtremeFilter.ShowAllDefault;
        }

        #endregion

        #region Properties        

        /// <summary>
        /// Drives both the extreme search and the force cells, so its order has to line up with the
        /// force column headers.
        /// </summary>
        private static IEnumerable<MemberForce> Forces => MemberResultExtensions.Forces;

        #endregion

        #region Public Overrides/Methods

        public override string Description
        {
            get
            {
                return "Displays up to 24 rows per member: \r\n" +
                    $"    (Fx, Ry, Rz, Torsion, My, Mz) \r\n" +
                    "    x (start/end)\r\n" +
                    "    x (+/-).";
            }
        }

        public override ReportTable CloneDefault() => new MemberConnectionForcesTable();

        public override Type DataType => typeof(MemberResult);

        public override bool IsAvailableForProject(IReadOnlyVAProject project)
        {
            return project.Model.Members.Any();
        }

        public override string Footnote =>
            @"Ry and Rz reactions are positive when in the direction of member local y and z (i.e. in typical situations uplift is negative).";

        #endregion

        #region Private Methods        

        protected override bool GenerateTable(IVATextReport report, bool testOnly)
        {
            // ExtremeRows is a lazy iterator, so the testOnly check stops at the first extreme
            // found instead of searching every member.
            var extremeRows = ExtremeRows(report);
            if (testOnly) return extremeRows.Any();

            // One row can be the extreme for several forces or both signs, for example the largest
            // Fx and the largest Mz in the same case. Distinct uses Row.Equals to keep it once.
            // Enumerating again here reruns the search from the start.
            var uniqueRows = extremeRows.Distinct().ToArray();

            foreach (var row in uniqueRows)
            {
                var tableRow = AddRow(row.Result);

                var col = 0;
                tableRow.AddCell(col++, row.Result.MemberName);
                tableRow.AddCell(col++, row.ParentCase);
                tableRow.AddCell(col++, row.IsStart ? "Start" : "End");

                // Force cells follow the order of Forces, starting after the three text columns.
                foreach (var force in Forces)
                {
                    tableRow.AddCell(col++, row.Force(force));
                }
            }

            return uniqueRows.Any();
        }

        private static IEnumerable<Row> ExtremeRows(IVATextReport report)
        {
            foreach (var member in report.Members)
            {
                // Cases without a result for this member are already dropped, and ToArray keeps
                // the per-case lookup from running again in each loop below.
                var results = GetResults(report.ResultCasesWithRealResults, member).ToArray();


                foreach (var isStart in TrueFalse)
                {
                    // The same row array serves both signs and every force.
                    var rows = GetRows(results, isStart).ToArray();
                    foreach (var pos in TrueFalse)
                    {
                        foreach (var force in Forces)
                        {
                            var extreme = Extreme(rows, force, pos);
                            // Extreme gives null when the member has no results at all, and such a
                            // null is skipped.
                            if (extreme == null) continue;
                            yield return extreme;
                        }
                    }
                }
            }
        }

        private static IEnumerable<Row> GetRows(IEnumerable<Result> results, bool isStart) =>
            results.Select(r => new Row(r.Parent, r.MR, isStart));

        private static IEnumerable<Result> GetResults(IEnumerable<ResultCase> cases, Member member) =>
            cases.Select(rc => new Result(rc.FullName, GetResult(rc, member))).Where(x => x.MR != null);

        /// <summary>
        /// Matches on object identity, so a member result only counts when its ModelObject is this
        /// exact member instance.
        /// </summary>
        private static MemberResult GetResult(ResultCase rc, Member m) =>
            rc.MemberResults.FirstOrDefault(mr => ReferenceEquals(mr.ModelObject, m));

        [SuppressMessage("ReSharper", "CompareOfFloatsByEqualityOperator")]
        private static Row Extreme(IReadOnlyList<Row> rows, MemberForce force, bool wantPositive)
        {
            if (!rows.Any()) return null;

            const double unitConv = 1e-5;
            // Each row is measured by its value for the requested force component.
            return wantPositive
                ? rows.PositiveExtreme(r => r.Force(force), unitConv)
                : rows.NegativeExtreme(r => r.Force(force), unitConv);
        }

        #endregion

        #region Private Properties

        /// <summary>
        /// Yields true before false, so start comes before end and positive before negative.
        /// </summary>
        private static IEnumerable<bool> TrueFalse => MoreLinq.Enumerate(new[] { true, false });

        #endregion

        #region Private Helper Classes

        private class Result
        {
            public Result(string parent, MemberResult mr)
            {
                Parent = parent;
                MR = mr;
            }

            public string Parent { get; }
            public MemberResult MR { get; }
        }

        /// <summary>
        /// The forces at one end of one member in one result case.
        /// </summary>
        private class Row
        {
            public Row(string parent, MemberResult result, bool isStart)
            {
                ParentCase = parent;
                Result = result;
                IsStart = isStart;
            }

            public string ParentCase { get; }
            public MemberResult Result { get; }
            public bool IsStart { get; }

            public double Force(MemberForce force)
            {
                // The indexer gets 0 for the start and Locations - 1 for the end; with 21
                // locations, that is 0 and 20.
                var ratio = IsStart ? 0 : Result.Locations - 1;
                // Only the Vy and Vz shears at the end change sign. An end Vy of 5 reports as -5,
                // while start values and all other components keep their sign.
                var sign = !IsStart && (force == MemberForce.Vy || force == MemberForce.Vz) ? -1 : 1;
                return sign * Result[force, ratio];
            }


            /// <summary>
            /// Rows match when they share the end, the case name and the same MemberResult
            /// instance.
            /// </summary>
            public override bool Equals(object obj) =>
                obj is Row r && IsStart == r.IsStart && ParentCase == r.ParentCase && ReferenceEquals(Result, r.Result);


            /// <summary>
            /// Equal rows always share IsStart, so this hash agrees with Equals, although it sorts
            /// rows into only two buckets.
            /// </summary>
            public override int GetHashCode() => IsStart ? 0 : 1;
        }

        #endregion
    }
}
