/*
 * Builds the "Plate Loads, Linear" report table, with one row for each plate load of type Linear
 * in each case the report lists as loaded. The constructor declares ten columns. GenerateTable
 * then fills each row by position using a running cell index, so the order of the AddCell calls
 * has to match the order of the columns. With testOnly set, GenerateTable only answers whether any
 * such load exists and adds no rows. IsAvailableForProject asks the same question of the project's
 * load manager instead of the report.
 */
using IXRARIX.Core.Units;
using IXRARIX.Data.Report;
using IXRARIX.VisualAnalysis.Data.Loads;
using System;
using System.Linq;

namespace IXRARIX.VisualAnalysis.Data.Reporting
{
    class PlateLinearLoadTable : VAReportTable
    {
        public PlateLinearLoadTable() : base("Plate Loads, Linear", TableGroup.Loads, true)
        {
            AddTableColumn("Plate", true);
            AddTableColumn("Service Case", true);
            AddTableColumn("Pressure 1", ETUnit.PRESSURE_UNIT, true);
            AddTableColumn("Pressure 2", ETUnit.PRESSURE_UNIT, true);
            AddTableColumn("Pressure 3", ETUnit.PRESSURE_UNIT, true);
            AddTableColumn("Pressure 4", ETUnit.PRESSURE_UNIT, true);
            AddTableColumn("Node 1");
            AddTableColumn("Node 2");
            AddTableColumn("Node 3");
            AddTableColumn("Node 4");
            ResetTableDefaults();
        }

        public override string Description
        {
            get { return "Displays one row per plate linear load in each reported load case, with input information."; }
        }

        /// <summary>
        /// Returns a new instance built by the constructor, so the result has the default
        /// ten-column layout and no rows.
        /// </summary>
        public override ReportTable CloneDefault()
        {
            return new PlateLinearLoadTable();
        }

        public override Type DataType
        {
            get { return typeof(PlateLoad); }
        }

        protected override bool GenerateTable(IVATextReport report, bool testOnly)
        {
            // Stays false when no case holds a Linear plate load, so an empty report returns false
            // in both modes.
            bool hadAny = false;

            foreach (var sCase in report.LoadedCases)
            {
                // Keeps only loads of type Linear, so LinearMesh, thermal gradient and temperature
                // change loads on the same plates are left out of this table.
                var sCaseLoads = report.PlateLoads(sCase).Where(l => (l.LoadType == FEA.Load.PlateLoadType.Linear));
                foreach (var l in sCaseLoads)
                {
                    hadAny = true;
                    // Returns at the first matching load, before AddRow, so a test run never adds
                    // rows to the table.
                    if (testOnly)
                        return true; // just wanted to know if any data was there!

                    var row = AddRow(l);
                    // Each AddCell uses the index and then increments it, so the cells land at 0
                    // through 9, matching the constructor's column order.
                    int cellNo = 0;
                    row.AddCell(cellNo++, l.Plate.Name, "");
                    row.AddCell(cellNo++, sCase.Name, "");
                    row.AddCell(cellNo++, l.GetNodePressure(0), "");
                    row.AddCell(cellNo++, l.GetNodePressure(1), "");
                    row.AddCell(cellNo++, l.GetNodePressure(2), "");

                    // Both branches add a cell, so the node name cells stay at indices 6 to 9. For
                    // a triangle, GetNodePressure(3) is not called and the Pressure 4 column shows
                    // 0.
                    if (l.Plate.IsATriangle)
                        row.AddCell(cellNo++, 0.0, "");
                    else
                        row.AddCell(cellNo++, l.GetNodePressure(3), "");

                    row.AddCell(cellNo++, l.Plate.ReferencedNode(0).Name, "");
                    row.AddCell(cellNo++, l.Plate.ReferencedNode(1).Name, "");
                    row.AddCell(cellNo++, l.Plate.ReferencedNode(2).Name, "");

                    // Triangles have no fourth node to read, so ReferencedNode(3) is called only
                    // for plates that are not triangles.
                    if (l.Plate.IsATriangle)
                        row.AddCell(cellNo++, "-NA-", "");
                    else
                        row.AddCell(cellNo++, l.Plate.ReferencedNode(3).Name, "");
                }
            }

            return hadAny;
        }

        public override bool IsAvailableForProject(IReadOnlyVAProject project)
        {
            // Looks at every loaded case in the project's load manager rather than the report's
            // case list, with the same Linear type test as GenerateTable.
            return project.LoadManager.LoadedCases.SelectMany(lc => lc.PlateLoads).Any(l => l.LoadType == FEA.Load.PlateLoadType.Linear);
        }
    }
}
