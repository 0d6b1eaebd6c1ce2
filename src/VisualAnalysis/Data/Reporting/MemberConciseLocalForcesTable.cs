/*
 * Builds the "Member Forces" report table, with one row per member, from the member results of
 * every result case the report flags as having real results. GenerateTable groups those results by
 * member and keeps only members the report lists. It wraps each group in a MemberForceSummary that
 * tags each extreme with its result case ID, and GenerateRow writes the cells in column order. Fx,
 * My and Mz get separate minimum and maximum columns, while Vy, Vz and torsion get one
 * most-extreme column each. IsAvailableForProject offers the table only when some project result
 * holds member results.
 */
using IXRARIX.Core.Engineering.Results;
using IXRARIX.Core.Units;
using IXRARIX.Data.Report;
using IXRARIX.VisualAnalysis.Data.Results;
using IXRARIX.VisualAnalysis.Data.Structure;
using System;
using System.Linq;

namespace IXRARIX.VisualAnalysis.Data.Reporting
{
    /// <summary>
    /// A report table that displays the local forces for all members, below the max, min and extreme values for key forces.
    /// </summary>
    /// <remarks>
    /// This objects exists as a model from which generated report tables are cloned
    /// </remarks>
    class MemberConciseLocalForcesTable : VAReportTable
    {
        /// <summary>
        /// Column order fixes cell positions: GenerateRow fills cell 0 with the member name, then
        /// cells 1 to 9 in this same sequence, so adding, removing or reordering a column needs the
        /// matching change there.
        /// </summary>
        public MemberConciseLocalForcesTable() : base("Member Forces", TableGroup.Results, false)
        {
            AddTableColumn("Member", true, false);
            AddTableColumn("Fx Min", ETUnit.FORCE_UNIT, true, true);
            AddTableColumn("Fx Max", ETUnit.FORCE_UNIT, true, true);
            AddTableColumn("Vy", ETUnit.FORCE_UNIT, true, true);
            AddTableColumn("Vz", ETUnit.FORCE_UNIT, true, true);
            AddTableColumn("Torsion", ETUnit.MOMENT_UNIT, true, true);
            AddTableColumn("My Min", ETUnit.MOMENT_UNIT, true, true);
            AddTableColumn("My Max", ETUnit.MOMENT_UNIT, true, true);
            AddTableColumn("Mz Min", ETUnit.MOMENT_UNIT, true, true);
            AddTableColumn("Mz Max", ETUnit.MOMENT_UNIT, true, true);

            ResetTableDefaults();
        }

        public override string Description
        {
            get
            {
                return "Displays one row per member showing the range of forces across all reported result cases.";
            }
        }

        #region overrides
        /// <summary>
        /// Creates and returns a copy of this table in its "Default" state. This is used to create many individual tables
        /// from the same source table.
        /// </summary>
        /// <returns></returns>
        public override ReportTable CloneDefault()
        {
            // The new instance runs the constructor, so the copy starts from the constructor's
            // column layout and the state ResetTableDefaults sets.
            return new MemberConciseLocalForcesTable();
        }

        public override Type DataType
        {
            get
            {
                return typeof(Member);
            }
        }

        /// <summary>
        /// With testOnly set, returns true at the first member that would get a row, without
        /// building it. Otherwise adds a row per qualifying member and returns whether any row was
        /// added, so false means no listed member had member results in the included cases.
        /// </summary>
        protected override bool GenerateTable(IVATextReport report, bool testOnly)
        {
            var memberList = report.Members.ToList();
            bool output = false;

            //foreach member
            foreach (var rgMember in report.ResultCasesWithRealResults.SelectMany(r => r.MemberResults).GroupBy(mr => mr.ModelObject))
            {
                // A member must be in the report's member list and also appear among the grouped
                // results; a member with no results in any included case never forms a group and
                // gets no row.
                if (memberList.Contains(rgMember.Key) && rgMember.Any())
                {
                    if (testOnly)
                    {
                        return true;
                    }

                    //generate clean summary list for statistics
                    var memberForces = new MemberForceSummary(
                            rgMember,
                            mr => report.GetResultCaseID(mr as Result)
                        );

                    //Generate row
                    GenerateRow(rgMember.Key, memberForces);

                    output = true;
                }
            }

            return output;
        }

        private void GenerateRow(Member member, MemberForceSummary summary)
        {
            var row = AddRow(member);
            int cellId = 0;

            row.AddCell(cellId++, member.Name);
            row.AddCell(cellId++, summary.Fx.Min, summary.Fx.MinID);
            row.AddCell(cellId++, summary.Fx.Max, summary.Fx.MaxID);
            row.AddCell(cellId++, summary.Vy.MostExtreme, summary.Vy.MostExtremeID);
            row.AddCell(cellId++, summary.Vz.MostExtreme, summary.Vz.MostExtremeID);
            // Counting from the name at 0, Fx takes cells 1 and 2 and Vy and Vz take 3 and 4, so
            // Mx fills the Torsion column at cell 5 with its single most extreme value and that
            // value's result case ID.
            row.AddCell(cellId++, summary.Mx.MostExtreme, summary.Mx.MostExtremeID);
            row.AddCell(cellId++, summary.My.Min, summary.My.MinID);
            row.AddCell(cellId++, summary.My.Max, summary.My.MaxID);
            row.AddCell(cellId++, summary.Mz.Min, summary.Mz.MinID);
            row.AddCell(cellId++, summary.Mz.Max, summary.Mz.MaxID);
        }

        public override bool IsAvailableForProject(IReadOnlyVAProject project)
        {
            return project.Results.Any(r => r.MemberResults.Any());
        }
        #endregion
    }
}
