/*
 * Builds the cables report table. The constructor declares nine columns in a fixed order.
 * IsAvailableForProject decides from the model whether the table can be offered. GenerateTable
 * walks the report's cables and adds one row per cable, with cells that line up with those columns
 * by position. When testOnly is set, GenerateTable also works as a cheap presence test, returning
 * as soon as one cable exists and adding no rows.
 */
using System.Linq;
using IXRARIX.Core.Units;
using IXRARIX.Core.Utility;
using IXRARIX.Data.Report;
using IXRARIX.VisualAnalysis.Data.Structure;

namespace IXRARIX.VisualAnalysis.Data.Reporting
{
    // Displays info about a cable element
    class CableTable : VAReportTable
    {
        public CableTable()
            : base("Cables", TableGroup.Model, onlyShowWhenThereIsData: true)
        {
            // Columns are matched to cells by index, so this order must stay in step with the
            // col++ sequence in GenerateTable. Adding a column here without adding a cell there
            // shifts every later value.
            AddTableColumn("Name", ensurePresence: true);
            AddTableColumn("Node 1", ensurePresence: true);
            AddTableColumn("Node 2", ensurePresence: true);
            AddTableColumn("Diameter", ETUnit.LENGTH_SMALL_UNIT);
            AddTableColumn("Material", ensurePresence: true);
            AddTableColumn("Elasticity, E", ETUnit.STRESS_UNIT, exposeByDefault: false);
            AddTableColumn("Straight Length", ETUnit.LENGTH_LARGE_UNIT);
            AddTableColumn("Catenary Length", ETUnit.LENGTH_LARGE_UNIT);
            AddTableColumn("Weight", ETUnit.FORCE_UNIT);
            ResetTableDefaults();
        }

        protected override bool NeedsAdvanced
        {
            get { return true; }
        }

        public override string Description => "Displays one row per cable element, with input information."; // summary that describes the report's usage/purpose

        public override ReportTable CloneDefault()
        {
            return new CableTable(); // return a newly-created object
        }

        public override System.Type DataType
        {
            get { return typeof(Cable); } // return the data type of the items displayed in this table
        }

        protected override bool GenerateTable(IVATextReport report, bool testOnly) // add required data to the table
        {
            bool tableHasData = false;
            foreach (Cable c in report.Cables)
            {
                // In test mode the first cable is enough to prove the table has data, so it
                // returns before any row is added. With no cables the loop never runs and false is
                // returned.
                if (testOnly == true)
                    return true;

                var row = AddRow(c);
                int col = 0;
                row.AddCell(col++, c.Name);
                row.AddCell(col++, c.Node1.Name);
                row.AddCell(col++, c.Node2.Name);
                row.AddCell(col++, c.SectionDiameter);
                row.AddCell(col++, c.Material.ShortName);
                row.AddCell(col++, c.Material.E);
                row.AddCell(col++, c.StraightLength);
                row.AddCell(col++, c.CatenaryLength);
                row.AddCell(col++, c.Weight);
                tableHasData = true;
            }

            return tableHasData;
        }

        public override bool IsAvailableForProject(IReadOnlyVAProject project)
        {
            return project.Model.Cables.Any();
        }
    }
}
