/*
 * Builds a report table of temperature-change member loads, with one row per load in each loaded
 * case of the report, showing member, case and magnitude. Cells are added in column order through
 * a running index. A testOnly call returns true at the first matching load. IsAvailableForProject
 * reads the project's loaded cases rather than the report's.
 */
using IXRARIX.Core.Units;
using IXRARIX.Data.Report;
using IXRARIX.VisualAnalysis.Data.Loads;
using System;
using System.Linq;

namespace IXRARIX.VisualAnalysis.Data.Reporting
{
    class MemberTemperatureLoadTable : VAReportTable
    {
        public MemberTemperatureLoadTable() : base("Member Loads, Temperature Change", TableGroup.Loads)
        {
            AddTableColumn("Member");
            AddTableColumn("Service Case");
            AddTableColumn("Magnitude");

            ResetTableDefaults();
        }
        public override string Description => "Displays one row per member temperature change load in each reported load case, with input information.";
        public override ReportTable CloneDefault()
        {
            return new MemberTemperatureLoadTable();
        }
        public override Type DataType => typeof(IVAMemberLoadsTable);
        protected override bool GenerateTable(IVATextReport report, bool testOnly)
        {
            // Stays false when no loaded case holds a temperature-change load, so the caller sees
            // an empty table.
            bool any = false;
            foreach (LoadCase lc in report.LoadedCases)
            {
                var tempLoads = report.MemberLoads(lc).Where(l => l.LoadType == MemberLoadType.TempChange);
                foreach (var item in tempLoads)
                {
                    any = true;
                    if (testOnly) return true;

                    TableRow row = AddRow(item);

                    int i = 0;

                    row.AddCell(i++, item.MemberName);
                    row.AddCell(i++, lc.Name);
                    // The start magnitude is written as text in the load's own unit with the unit
                    // shown, which matches the unitless Magnitude column.
                    row.AddCell(i++, Unit.report(item.Unit, item.StartMagnitude, 0, ETUnitFormat.FIXED_UNIT, -1, ETShowUnit.SHOW_UNIT));
                }
            }
            return any;
        }

        public override bool IsAvailableForProject(IReadOnlyVAProject project)
        {
            return project.LoadManager.LoadedCases.SelectMany(lc => lc.MemberLoads).Any(l => l.LoadType == MemberLoadType.TempChange);
        }
    }
}
