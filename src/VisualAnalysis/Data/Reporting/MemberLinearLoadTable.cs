/*
 * Builds a report table of linear member loads, with one row per load in each loaded case of the
 * report. The constructor declares the columns, and GenerateTable fills them in the same order
 * through a running cell index. Start and end magnitudes are written as text in each load's own
 * unit, so those two columns carry no table-level unit. IsAvailableForProject reads the project's
 * load manager rather than the report.
 */
using IXRARIX.Core.Units;
using IXRARIX.Data.Report;
using IXRARIX.VisualAnalysis.Data.Loads;
using System;
using System.Linq;

namespace IXRARIX.VisualAnalysis.Data.Reporting
{
    class MemberLinearLoadTable : VAReportTable
    {
        public MemberLinearLoadTable() : base("Member Loads, Linear", TableGroup.Loads)
        {
            AddTableColumn("Member");
            AddTableColumn("Service Case");
            AddTableColumn("Direction");
            AddTableColumn("Start Magnitude");
            AddTableColumn("End Magnitude");
            AddTableColumn("Full Length?");
            AddTableColumn("Start Offset", ETUnit.LENGTH_LARGE_UNIT);
            AddTableColumn("End Offset", ETUnit.LENGTH_LARGE_UNIT);
            AddTableColumn("Projected?");

            ResetTableDefaults();
        }

        public override string Description => "Displays one row per member linear load in each reported load case, with input information.";
        public override ReportTable CloneDefault()
        {
            return new MemberLinearLoadTable();
        }
        public override Type DataType => typeof(IVAMemberLoadsTable);
        protected override bool GenerateTable(IVATextReport report, bool testOnly)
        {
            // Stays false when no loaded case holds a linear load, which tells the caller the
            // table is empty.
            bool any = false;
            foreach (LoadCase lc in report.LoadedCases)
            {
                var linLoads = report.MemberLoads(lc).Where(l => l.LoadType == MemberLoadType.Linear);
                foreach (var item in linLoads)
                {
                    any = true;
                    // A probe call stops at the first linear load and returns true without adding
                    // rows.
                    if (testOnly) return true;

                    TableRow row = AddRow(item);

                    int i = 0;

                    row.AddCell(i++, item.MemberName);
                    row.AddCell(i++, lc.Name);
                    row.AddCell(i++, item.Direction.Name());
                    // Each magnitude becomes a string in the load's own Unit with the unit shown,
                    // rather than a number in a column unit.
                    row.AddCell(i++, Unit.report(item.Unit, item.StartMagnitude, 0, ETUnitFormat.FIXED_UNIT, -1, ETShowUnit.SHOW_UNIT));
                    row.AddCell(i++, Unit.report(item.Unit, item.EndMagnitude, 0, ETUnitFormat.FIXED_UNIT, -1, ETShowUnit.SHOW_UNIT));
                    row.AddCell(i++, item.IsFullLength ? "Yes" : "No");
                    // A full-length load is shown as running from offset 0 to the member's length
                    // instead of its stored offsets. For example, a member of length 20 gives 0
                    // and 20.
                    if (item.IsFullLength)
                    {
                        row.AddCell(i++, 0d);
                        row.AddCell(i++, item.Member.Length);
                    }
                    else
                    {
                        row.AddCell(i++, item.StartOffset);
                        row.AddCell(i++, item.EndOffset);
                    }

                    row.AddCell(i++, item.IsProjected ? "Yes" : "No");
                }
            }
            return any;
        }
        public override bool IsAvailableForProject(IReadOnlyVAProject project)
        {
            // True when any loaded case in the project holds a linear member load.
            return project.LoadManager.LoadedCases.SelectMany(lc => lc.MemberLoads).Any(l => l.LoadType == MemberLoadType.Linear);
        }
    }
}
