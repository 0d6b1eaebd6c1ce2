/*
 * Builds a report table of ice-weight member loads, with one row per load in each service case the
 * report covers. The constructor fixes the column layout. GenerateTable then fills each row
 * through a running cell index, so the order of its cells must match the column order exactly.
 * Rows come from the report's service cases, while IsAvailableForProject checks the project's
 * loaded cases for any ice-weight load.
 */
using IXRARIX.Core.Units;
using IXRARIX.Core.Utility;
using IXRARIX.Data.Report;
using IXRARIX.VisualAnalysis.Data.Loads;
using System;
using System.Linq;

namespace IXRARIX.VisualAnalysis.Data.Reporting
{
    class MemberIceLoadTable : VAReportTable
    {
        public MemberIceLoadTable() : base("Member Loads, Ice Weight", TableGroup.Loads)
        {
            AddTableColumn("Member");
            AddTableColumn("Service Case");
            AddTableColumn("ASCE7?");
            AddTableColumn("Average Height", ETUnit.LENGTH_LARGE_UNIT);
            AddTableColumn("Nominal Ice Thickness", ETUnit.LENGTH_SMALL_UNIT);
            AddTableColumn("Design Ice Thickness", ETUnit.LENGTH_SMALL_UNIT);
            AddTableColumn("Ice Area", ETUnit.AREA_SMALL_UNIT);
            AddTableColumn("Direction");
            AddTableColumn("Magnitude", ETUnit.LINEAR_FORCE_UNIT);

            ResetTableDefaults();
        }

        public override string Description => "Displays one row per member ice load for each reported load case, with input information.";
        public override ReportTable CloneDefault()
        {
            return new MemberIceLoadTable();
        }

        public override Type DataType => typeof(IVAMemberLoadsTable);
        protected override bool GenerateTable(IVATextReport report, bool testOnly)
        {
            // Stays false when no service case holds an ice-weight load, which tells the caller
            // the table is empty.
            bool any = false;
            foreach (ServiceCase lc in report.ServiceCases)
            {
                var iceLoads = report.MemberLoads(lc).Where(l => l.LoadType == MemberLoadType.IceWeight);
                foreach (var item in iceLoads)
                {
                    any = true;
                    // In a probe call (testOnly) the first matching load already answers the
                    // question, so the method returns before any row is built.
                    if (testOnly) return true;

                    TableRow row = AddRow(item);

                    // Every AddCell call below shares this index. Both branches of the ASCE7 test
                    // must add the same number of cells, or the later columns would shift under
                    // the wrong headers.
                    int i = 0;

                    row.AddCell(i++, item.MemberName);
                    row.AddCell(i++, lc.Name);
                    row.AddCell(i++, StringHelpers.YesNoText(item.UseASCE7IceWind));
                    // Average height and nominal thickness are reported only for loads that use
                    // the ASCE7 ice-wind option. Other loads get NaN in both cells so the row
                    // still fills those two columns.
                    if (item.UseASCE7IceWind)
                    {
                        row.AddCell(i++, item.AverageHeight(report.Project.Criteria));
                        row.AddCell(i++, item.IceThickness);
                    }
                    else
                    {
                        row.AddCell(i++, double.NaN);
                        row.AddCell(i++, double.NaN);
                    }

                    // Design thickness and ice area are computed from the service case and the
                    // project criteria for each row, not read from a stored value on the load.
                    row.AddCell(i++, item.DesignIceThickness(lc, report.Project.Criteria));
                    row.AddCell(i++, item.IceArea(lc, report.Project.Criteria));
                    row.AddCell(i++, item.Direction.Name());
                    row.AddCell(i++, item.StartMagnitude);
                }
            }
            return any;
        }

        public override bool IsAvailableForProject(IReadOnlyVAProject project)
        {
            return project.LoadManager.LoadedCases.SelectMany(lc => lc.MemberLoads).Any(l => l.LoadType == MemberLoadType.IceWeight);
        }
    }
}
