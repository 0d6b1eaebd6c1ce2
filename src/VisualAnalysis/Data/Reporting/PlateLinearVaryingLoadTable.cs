/*
 * Builds the "Plate Loads, Linear (across mesh)" report table, with one row for each LinearMesh
 * plate load in each case the report lists as loaded. The constructor declares fifteen columns.
 * GenerateTable fills each row by position with a running cell index, so the AddCell calls must
 * stay in column order. The axis, start and end coordinates, and start and end pressures describe
 * the load's linear definition. They are added as text formatted through Unit.report, while the
 * per-node pressures are added as numbers. Setting testOnly turns GenerateTable into a presence
 * check that adds no rows, and IsAvailableForProject runs the same check against the project's
 * load manager.
 */
using IXRARIX.Core.Units;
using IXRARIX.Data.Report;
using IXRARIX.VisualAnalysis.Data.Loads;
using System;
using System.Linq;

namespace IXRARIX.VisualAnalysis.Data.Reporting
{
    class PlateLinearVaryingLoadTable : VAReportTable
    {
        public PlateLinearVaryingLoadTable() : base("Plate Loads, Linear (across mesh)", TableGroup.Loads, true)
        {
            AddTableColumn("Plate", true);
            AddTableColumn("Service Case", true);
            AddTableColumn("Axis", true);
            AddTableColumn("Start At", ETUnit.LENGTH_LARGE_UNIT, true);
            AddTableColumn("End At", ETUnit.LENGTH_LARGE_UNIT, true);
            AddTableColumn("Start Pressure", ETUnit.PRESSURE_UNIT, true);
            AddTableColumn("End Pressure", ETUnit.PRESSURE_UNIT, true);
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
            get { return "Displays one row per plate linear (across mesh) load in each reported load case, with input information."; }
        }

        public override ReportTable CloneDefault()
        {
            // Returns a new instance from the constructor, so the result has the default fifteen
            // columns.
            return new PlateLinearVaryingLoadTable();
        }

        public override Type DataType
        {
            get { return typeof(PlateLoad); }
        }

        protected override bool GenerateTable(IVATextReport report, bool testOnly)
        {
            bool hadAny = false;

            foreach (var sCase in report.LoadedCases)
            {
                // Keeps only LinearMesh loads, so plain Linear loads go to the "Plate Loads,
                // Linear" table instead.
                var sCaseLoads = report.PlateLoads(sCase).Where(l => (l.LoadType == FEA.Load.PlateLoadType.LinearMesh));
                foreach (var l in sCaseLoads)
                {
                    hadAny = true;
                    // Returns before any AddRow, so a test run leaves the table without rows.
                    if (testOnly)
                        return true; // just wanted to know if any data was there!

                    var row = AddRow(l);
                    int cellNo = 0;
                    row.AddCell(cellNo++, l.Plate.Name, "");
                    row.AddCell(cellNo++, sCase.Name, "");
                    // The axis cell holds the enum's name as text from ToString.
                    row.AddCell(cellNo++, l.HydrostaticAxis.ToString(), "");
                    // The large-length unit for the two coordinates and the pressure unit for the
                    // two pressures match the unit each column was given. ETShowUnit.NO_UNIT keeps
                    // the unit label out of the formatted text.
                    row.AddCell(cellNo++, Unit.report(ETUnit.LENGTH_LARGE_UNIT, l.LinearStartCoordinate, 0, ETUnitFormat.FIXED_UNIT, -1, ETShowUnit.NO_UNIT), "");
                    row.AddCell(cellNo++, Unit.report(ETUnit.LENGTH_LARGE_UNIT, l.LinearEndCoordinate, 0, ETUnitFormat.FIXED_UNIT, -1, ETShowUnit.NO_UNIT), "");
                    row.AddCell(cellNo++, Unit.report(ETUnit.PRESSURE_UNIT, l.LinearStartPressure, 0, ETUnitFormat.FIXED_UNIT, -1, ETShowUnit.NO_UNIT), "");
                    row.AddCell(cellNo++, Unit.report(ETUnit.PRESSURE_UNIT, l.LinearEndPressure, 0, ETUnitFormat.FIXED_UNIT, -1, ETShowUnit.NO_UNIT), "");
                    // The computed pressures at each plate node fill indices 7 to 10, after the
                    // seven cells that describe the load's input.
                    row.AddCell(cellNo++, l.GetNodePressure(0), "");
                    row.AddCell(cellNo++, l.GetNodePressure(1), "");
                    row.AddCell(cellNo++, l.GetNodePressure(2), "");

                    // Both branches add a cell, so the node names stay at indices 11 to 14. A
                    // triangle shows 0 for Pressure 4, and GetNodePressure(3) is not called for
                    // it.
                    if (l.Plate.IsATriangle)
                        row.AddCell(cellNo++, 0.0, "");
                    else
                        row.AddCell(cellNo++, l.GetNodePressure(3), "");

                    row.AddCell(cellNo++, l.Plate.ReferencedNode(0).Name, "");
                    row.AddCell(cellNo++, l.Plate.ReferencedNode(1).Name, "");
                    row.AddCell(cellNo++, l.Plate.ReferencedNode(2).Name, "");

                    // Triangles have no fourth node to name, so they get the text "-NA-" instead
                    // of a call to ReferencedNode(3).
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
            // Uses the project's loaded cases, not the report's, with the same LinearMesh test as
            // GenerateTable.
            return project.LoadManager.LoadedCases.SelectMany(lc => lc.PlateLoads).Any(l => l.LoadType == FEA.Load.PlateLoadType.LinearMesh);
        }
    }
}
