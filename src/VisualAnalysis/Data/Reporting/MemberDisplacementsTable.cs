/*
 * Builds the "Member Displacements" report table, with one row per member that is not a rigid
 * link. Each row gives minimum and maximum displacements in local x, y, z and global X, Y, Z over
 * the result cases the report flags as having real results. GenerateTable groups member results by
 * member, drops rigid links in the query and keeps members the report lists. It passes each group
 * to MemberDisplacementSummary with a selector that maps each result to its report result case ID.
 * GenerateRow then writes each minimum and maximum with that ID beside it.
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
    /// A report table that displays the local displacements for all members. One row for each member is displayed.
    /// </summary>
    /// <remarks>
    /// This objects exists as a model from which generated report tables are cloned
    /// </remarks>
    class MemberDisplacementsTable : VAReportTable
    {
        public MemberDisplacementsTable() : base("Member Displacements", TableGroup.Results, false)
        {
            // Lowercase Dx, Dy, Dz headings take local values and uppercase DX, DY, DZ take global
            // ones, as GenerateRow maps them. Local Dx and all global columns pass false as the
            // third argument, where Dy and Dz pass true.
            AddTableColumn("Member", true, false);
            AddTableColumn("Dx Min", ETUnit.LENGTH_SMALL_UNIT, false, true);
            AddTableColumn("Dx Max", ETUnit.LENGTH_SMALL_UNIT, false, true);
            AddTableColumn("Dy Min", ETUnit.LENGTH_SMALL_UNIT, true, true);
            AddTableColumn("Dy Max", ETUnit.LENGTH_SMALL_UNIT, true, true);
            AddTableColumn("Dz Min", ETUnit.LENGTH_SMALL_UNIT, true, true);
            AddTableColumn("Dz Max", ETUnit.LENGTH_SMALL_UNIT, true, true);
            AddTableColumn("DX Min", ETUnit.LENGTH_SMALL_UNIT, false, true);
            AddTableColumn("DX Max", ETUnit.LENGTH_SMALL_UNIT, false, true);
            AddTableColumn("DY Min", ETUnit.LENGTH_SMALL_UNIT, false, true);
            AddTableColumn("DY Max", ETUnit.LENGTH_SMALL_UNIT, false, true);
            AddTableColumn("DZ Min", ETUnit.LENGTH_SMALL_UNIT, false, true);
            AddTableColumn("DZ Max", ETUnit.LENGTH_SMALL_UNIT, false, true);

            ResetTableDefaults();
        }

        public override string Description
        {
            get
            {
                return "Displays one row per member showing the range of local displacements across all reported result cases.";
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
            return new MemberDisplacementsTable();
        }

        public override Type DataType
        {
            get
            {
                return typeof(Member);
            }
        }

        /// <summary>
        /// Rigid links are filtered out after grouping and before the loop, so they never reach the
        /// testOnly check. A true return with testOnly means at least one listed member that is not
        /// a rigid link has results.
        /// </summary>
        protected override bool GenerateTable(IVATextReport report, bool testOnly)
        {
            var memberList = report.Members.ToList();
            bool output = false;

            //foreach member
            foreach (var rgMember in report.ResultCasesWithRealResults.SelectMany(r => r.MemberResults).GroupBy(mr => mr.ModelObject).Where(r => !r.Key.IsARigidLink))
            {
                if (memberList.Contains(rgMember.Key) && rgMember.Any())
                {
                    if (testOnly)
                    {
                        return true;
                    }

                    //generate clean summary list for statistics
                    var memberDisplacements = new MemberDisplacementSummary(
                            rgMember,
                            item => report.GetResultCaseID(item as Result)
                        );

                    //Generate row
                    GenerateRow(rgMember.Key, memberDisplacements);

                    output = true;
                }
            }

            return output;
        }

        /// <summary>
        /// Each Min/Max pair sits in adjacent cells: for example, Dy Min goes to cell 3 and Dy Max
        /// to cell 4, matching the fourth and fifth columns added in the constructor.
        /// </summary>
        private void GenerateRow(Member member, MemberDisplacementSummary summary)
        {
            var row = AddRow(member);
            int cellId = 0;

            row.AddCell(cellId++, member.Name);
            row.AddCell(cellId++, summary.Dx.Min, summary.Dx.MinID);
            row.AddCell(cellId++, summary.Dx.Max, summary.Dx.MaxID);
            row.AddCell(cellId++, summary.Dy.Min, summary.Dy.MinID);
            row.AddCell(cellId++, summary.Dy.Max, summary.Dy.MaxID);
            row.AddCell(cellId++, summary.Dz.Min, summary.Dz.MinID);
            row.AddCell(cellId++, summary.Dz.Max, summary.Dz.MaxID);
            row.AddCell(cellId++, summary.GlobalX.Min, summary.GlobalX.MinID);
            row.AddCell(cellId++, summary.GlobalX.Max, summary.GlobalX.MaxID);
            row.AddCell(cellId++, summary.GlobalY.Min, summary.GlobalY.MinID);
            row.AddCell(cellId++, summary.GlobalY.Max, summary.GlobalY.MaxID);
            row.AddCell(cellId++, summary.GlobalZ.Min, summary.GlobalZ.MinID);
            row.AddCell(cellId++, summary.GlobalZ.Max, summary.GlobalZ.MaxID);
        }

        public override bool IsAvailableForProject(IReadOnlyVAProject project)
        {
            // Uses all project results, not the report's selected cases and members, so a table
            // offered here may still generate no rows for a given report.
            return project.Results.Any(r => r.MemberResults.Any(mr => !mr.ModelObject.IsARigidLink));
        }
        #endregion
    }
}
