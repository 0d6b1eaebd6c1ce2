/*
 * Builds the spring supports report table, with one row per spring in the report. Each row shows
 * the spring's node, type, direction, vector, stiffness and action as text. GenerateTable fills
 * cells by position in the constructor's column order. It returns whether any spring was found, or
 * true at the first spring in test mode.
 */
using System.Linq;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Units;
using IXRARIX.Core.Utility;
using IXRARIX.Data.Report;
using IXRARIX.VisualAnalysis.Data.Structure;

namespace IXRARIX.VisualAnalysis.Data.Reporting
{
    class SpringSupportTable : VAReportTable
    {
        public SpringSupportTable()
            : base("Spring Supports", TableGroup.Model, onlyShowWhenThereIsData: true)
        {
            AddTableColumn("Name", ensurePresence: true);
            AddTableColumn("Node", ensurePresence: true);
            AddTableColumn("Type", ensurePresence: true);
            AddTableColumn("Direction", ensurePresence: true);
            AddTableColumn("Vector", ensurePresence: true);
            AddTableColumn("Stiffness", ensurePresence: true);
            AddTableColumn("Action", ensurePresence: true);
            ResetTableDefaults();
        }

        public override string Description => "Displays one row per elastic spring support with input properties."; // summary that describes the report's usage/purpose

        public override ReportTable CloneDefault()
        {
            return new SpringSupportTable(); // return a newly-created object
        }

        public override System.Type DataType
        {
            get { return typeof(Spring); } // return the data type of the items displayed in this table
        }

        protected override bool GenerateTable(IVATextReport report, bool testOnly) // add required data to the table
        {
            bool tableHasData = false;
            foreach (Spring spring in report.Springs)
            {
                if (testOnly == true)
                    return true;

                var row = AddRow(spring);
                int col = 0;
                row.AddCell(col++, spring.Name);
                row.AddCell(col++, spring.Node.Name);
                row.AddCell(col++, spring.SpringType.ToString());
                // Two different values are shown here: SpringDirection printed as a direction,
                // then Direction printed as a vector.
                row.AddCell(col++, spring.SpringDirection.PrintDirection());
                row.AddCell(col++, spring.Direction.PrintVector());
                // Stiffness reads "Infinite" for springs that are infinitely stiff. Otherwise the
                // unit follows the type: FORCE_LINEAR for a LINEAR spring and MOMENT_LINEAR for
                // any other type.
                string stiffness = "Infinite";
                if (spring.InfinitelyStiff == false)
                    stiffness = Unit.show(spring.SpringType == ESpringType.LINEAR ? ETUnit.FORCE_LINEAR : ETUnit.MOMENT_LINEAR, spring.Stiffness);
                row.AddCell(col++, stiffness);
                row.AddCell(col++, spring.Action.GetNiceName());
                tableHasData = true;
            }

            return tableHasData;
        }

        public override bool IsAvailableForProject(IReadOnlyVAProject project)
        {
            // Availability reads the model's Springs, while the rows come from the report's
            // Springs.
            return project.Model.Springs.Any();
        }
    }
}
