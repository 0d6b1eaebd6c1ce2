/*
 * Builds a report table with one row per moving load case in the report, showing its truck,
 * reversibility, axis-match setting, member chain and truck description. There is no inner filter,
 * so each moving load case yields exactly one row. A testOnly call returns true as soon as any
 * case exists. IsAvailableForProject is true whenever the project's load manager holds any moving
 * load case.
 */
using IXRARIX.Core.Units;
using IXRARIX.Data.Report;
using IXRARIX.VisualAnalysis.Data.Loads;
using System;
using System.Linq;

namespace IXRARIX.VisualAnalysis.Data.Reporting
{
    class MovingLoadTable : VAReportTable
    {
        public MovingLoadTable() : base("Moving Loads", TableGroup.Loads)
        {
            AddTableColumn("Name");
            AddTableColumn("Truck");
            AddTableColumn("Reversible");
            AddTableColumn("Require Axis Match", false);
            AddTableColumn("Members");
            AddTableColumn("Truck Details");

            ResetTableDefaults();
        }
        public override string Description => "Displays one row per moving load in each reported load case, with input information.";
        public override ReportTable CloneDefault()
        {
            return new MovingLoadTable();
        }
        public override Type DataType => typeof(IVAMovingLoadsTable);
        protected override bool GenerateTable(IVATextReport report, bool testOnly)
        {
            bool any = false;
            foreach (MovingLoadCase mlc in report.MovingLoadCases)
            {
                // Any moving load case means the table has content, so a probe call stops before
                // building a row.
                if (testOnly) return true;

                TableRow row = AddRow(mlc);

                int i = 0;

                row.AddCell(i++, mlc.Name);
                row.AddCell(i++, mlc.Truck.Name);
                row.AddCell(i++, mlc.IsReversible ? "Yes" : "No");
                row.AddCell(i++, mlc.RequireMatchingLocalAxes ? "Yes" : "No");
                // The member list starts with "Invalid Chain: " when the members do not form a
                // valid chain. Each name is then appended with a comma and space after it, so
                // members A and B give "A, B, ".
                string memberList = mlc.IsAValidChain ? "" : "Invalid Chain: ";
                foreach (var item in mlc.MovingLoadMembers)
                {
                    memberList += item.Name + ", ";
                }
                row.AddCell(i++, memberList);
                row.AddCell(i++, mlc.Truck.Description());
                // This is set only after a row is built. With no moving load cases the loop never
                // runs and false is returned.
                any = true;
            }
            return any;
        }

        public override bool IsAvailableForProject(IReadOnlyVAProject project)
        {
            return project.LoadManager.MovingLoadCases.Any();
        }
    }
}
