/*
 * Builds a report table of thermal-gradient member loads, with one row per load in each loaded
 * case of the report, showing member, case, direction and magnitude. GenerateTable fills the cells
 * in column order through a running index. A testOnly call returns true at the first matching load
 * without adding rows. IsAvailableForProject checks every loaded case of the project for such a
 * load.
 */
using IXRARIX.Core.Units;
using IXRARIX.Data.Report;
using IXRARIX.VisualAnalysis.Data.Loads;
using System;
using System.Linq;

namespace IXRARIX.VisualAnalysis.Data.Reporting
{
    class MemberTemperatureGradientLoadTable : VAReportTable
    {
        public MemberTemperatureGradientLoadTable() : base("Member Loads, Thermal Gradient", TableGroup.Loads)
        {
            AddTableColumn("Member");
            AddTableColumn("Service Case");
            AddTableColumn("Direction");
            AddTableColumn("Magnitude");

            ResetTableDefaults();
        }

        public override string Description => "Displays one row per member thermal gradient load in each reported load case, with input information.";
        public override ReportTable CloneDefault()
        {
            return new MemberTemperatureGradientLoadTable();
        }
        public override Type DataType => typeof(IVAMemberLoadsTable);
        protected override bool GenerateTable(IVATextReport report, bool testOnly)
        {
            // Stays false when no loaded case holds a thermal-gradient load, which tells the
            // caller the table is empty.
            bool any = false;
            foreach (LoadCase lc in report.LoadedCases)
            {
                var tempLoads = report.MemberLoads(lc).Where(l => l.LoadType == MemberLoadType.TempGradient);
                foreach (var item in tempLoads)
                {
                    any = true;
                    if (testOnly) return true;

                    TableRow row = AddRow(item);

                    int i = 0;

                    row.AddCell(i++, item.MemberName);
                    row.AddCell(i++, lc.Name);
                    row.AddCell(i++, item.Direction.Name());
                    // Only the start magnitude is reported. It is formatted as text with the
                    // load's own unit shown, and the Magnitude column declares no unit of its own.
                    row.AddCell(i++, Unit.report(item.Unit, item.StartMagnitude, 0, ETUnitFormat.FIXED_UNIT, -1, ETShowUnit.SHOW_UNIT));
                }
            }
            return any;
        }

        public override bool IsAvailableForProject(IReadOnlyVAProject project)
        {
            return project.LoadManager.LoadedCases.SelectMany(lc => lc.MemberLoads).Any(l => l.LoadType == MemberLoadType.TempGradient);
        }
    }
}
