/*
 * Builds the "Member Stresses" report table, with one row per member that is not a rigid link.
 * Each row lists minimum and maximum axial, bending and combined stresses over the result cases
 * the report flags as having real results. GenerateTable groups member results by member and keeps
 * listed members. It builds a MemberStressSummary whose extremes carry result case IDs from the
 * report, and GenerateRow writes them in column order. Rigid links are excluded both when rows are
 * generated and when IsAvailableForProject decides whether the table is offered.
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
    /// A report table that displays the local stresses for all members, showing the max and min values for key stresses.
    /// </summary>
    /// <remarks>
    /// This objects exists as a model from which generated report tables are cloned
    /// </remarks>
    class MemberConciseStressTable : VAReportTable
    {
        /// <summary>
        /// Column order sets the cell indices GenerateRow assigns, from the member name at 0 to "fc
        /// comb. Max" at 8, so both lists must change together.
        /// </summary>
        public MemberConciseStressTable() : base("Member Stresses", TableGroup.Results, false)
        {
            AddTableColumn("Member", true, false);
            AddTableColumn("fa Min", ETUnit.STRESS_UNIT, true, true);
            AddTableColumn("fa Max", ETUnit.STRESS_UNIT, true, true);
            AddTableColumn("fby Min", ETUnit.STRESS_UNIT, true, true);
            AddTableColumn("fby Max", ETUnit.STRESS_UNIT, true, true);
            AddTableColumn("fbz Min", ETUnit.STRESS_UNIT, true, true);
            AddTableColumn("fbz Max", ETUnit.STRESS_UNIT, true, true);
            AddTableColumn("fc comb. Min", ETUnit.STRESS_UNIT, true, true);
            AddTableColumn("fc comb. Max", ETUnit.STRESS_UNIT, true, true);

            ResetTableDefaults();
        }

        public override string Description
        {
            get
            {
                return "Displays one row per member showing the range of local stresses across all reported result cases.";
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
            return new MemberConciseStressTable();
        }

        public override Type DataType
        {
            get
            {
                return typeof(Member);
            }
        }

        /// <summary>
        /// A member needs results in an included case, a place in the report's member list and
        /// IsARigidLink false. With testOnly, the first such member returns true and no row is
        /// built; otherwise the result says whether any row was added.
        /// </summary>
        protected override bool GenerateTable(IVATextReport report, bool testOnly)
        {
            var memberList = report.Members.ToList();
            bool output = false;

            //foreach member
            foreach (var rgMember in report.ResultCasesWithRealResults.SelectMany(r => r.MemberResults).GroupBy(mr => mr.ModelObject))
            {
                if (memberList.Contains(rgMember.Key) && rgMember.Any() && !rgMember.Key.IsARigidLink)
                {
                    if (testOnly)
                    {
                        return true;
                    }

                    //generate clean summary list for statistics
                    var memberStresses = new MemberStressSummary(
                            rgMember,
                            mr => report.GetResultCaseID(mr as Result)
                        );

                    //Generate row
                    GenerateRow(rgMember.Key, memberStresses);

                    output = true;
                }
            }

            return output;
        }

        private void GenerateRow(Member member, MemberStressSummary summary)
        {
            var row = AddRow(member);
            int cellId = 0;

            row.AddCell(cellId++, member.Name);
            row.AddCell(cellId++, summary.Fa.Min, summary.Fa.MinID);
            row.AddCell(cellId++, summary.Fa.Max, summary.Fa.MaxID);
            row.AddCell(cellId++, summary.Fby.Min, summary.Fby.MinID);
            row.AddCell(cellId++, summary.Fby.Max, summary.Fby.MaxID);
            row.AddCell(cellId++, summary.Fbz.Min, summary.Fbz.MinID);
            row.AddCell(cellId++, summary.Fbz.Max, summary.Fbz.MaxID);
            // The combined-stress columns draw on two series: cell 7 takes the minimum of Fcmin
            // and cell 8 the maximum of Fcmax, each with its own result case ID.
            row.AddCell(cellId++, summary.Fcmin.Min, summary.Fcmin.MinID);
            row.AddCell(cellId++, summary.Fcmax.Max, summary.Fcmax.MaxID);
        }

        public override bool IsAvailableForProject(IReadOnlyVAProject project)
        {
            // Checks all project results rather than the report's cases and members, so the table
            // can be offered yet produce no rows for a given report. The cast requires each
            // DataObject to be a Member.
            return project.Results.Any(r => r.MemberResults.Any(mr => !((Member)mr.DataObject).IsARigidLink));
        }
        #endregion
    }
}
