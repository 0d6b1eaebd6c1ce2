/*
 * Builds a report table of hydrostatic plate loads, with one row per load in each loaded case of
 * the report. Each row shows the plate, case, axis, fluid density and fluid level, then a pressure
 * and a node name for up to four plate corners. Triangular plates get placeholder values in the
 * fourth corner cells so the columns stay aligned. The running cell index must follow the
 * constructor's column order, and IsAvailableForProject checks the project's loaded cases for any
 * hydrostatic plate load.
 */
using IXRARIX.Core.Units;
using IXRARIX.Data.Report;
using IXRARIX.VisualAnalysis.Data.Loads;
using System;
using System.Linq;

namespace IXRARIX.VisualAnalysis.Data.Reporting
{
    class PlateHydrostaticLoadTable : VAReportTable
    {
        public PlateHydrostaticLoadTable() : base("Plate Loads, Hydrostatic", TableGroup.Loads)
        {
            AddTableColumn("Plate");
            AddTableColumn("Service Case");
            AddTableColumn("Axis");
            AddTableColumn("Fluid Density");
            AddTableColumn("Fluid Level");
            AddTableColumn("Pressure 1", ETUnit.PRESSURE_UNIT);
            AddTableColumn("Pressure 2", ETUnit.PRESSURE_UNIT);
            AddTableColumn("Pressure 3", ETUnit.PRESSURE_UNIT);
            AddTableColumn("Pressure 4", ETUnit.PRESSURE_UNIT);
            AddTableColumn("Node 1", false);
            AddTableColumn("Node 2", false);
            AddTableColumn("Node 3", false);
            AddTableColumn("Node 4", false);

            ResetTableDefaults();
        }
        public override string Description => "Displays one row per plate hydrostatic load in each reported load case, with input information.";
        public override ReportTable CloneDefault()
        {
            return new PlateHydrostaticLoadTable();
        }
        public override Type DataType => typeof(IVAPlateLoadsTable);
        protected override bool GenerateTable(IVATextReport report, bool testOnly)
        {
            // Stays false when no loaded case holds a hydrostatic plate load, which tells the
            // caller the table is empty.
            bool any = false;
            foreach (LoadCase lc in report.LoadedCases)
            {
                var pLoads = report.PlateLoads(lc).Where(l => l.LoadType == FEA.Load.PlateLoadType.Hydrostatic);
                foreach (var item in pLoads)
                {
                    any = true;
                    // A probe call returns true at the first hydrostatic load, before any row is
                    // built.
                    if (testOnly) return true;

                    TableRow row = AddRow(item);

                    int i = 0;

                    row.AddCell(i++, item.Plate.Name);
                    row.AddCell(i++, lc.Name);
                    row.AddCell(i++, item.HydrostaticAxis.ToString());

                    // Density and fluid level are formatted as text with their units shown, so
                    // their columns are declared without a unit. The corner pressures below stay
                    // numeric under the pressure-unit columns.
                    row.AddCell(i++, Unit.report(ETUnit.DENSITY_UNIT, item.HydrostaticDensity, 0, ETUnitFormat.FIXED_UNIT, -1, ETShowUnit.SHOW_UNIT));
                    row.AddCell(i++, Unit.report(ETUnit.LENGTH_LARGE_UNIT, item.FluidLevel, 0, ETUnitFormat.FIXED_UNIT, -1, ETShowUnit.SHOW_UNIT));

                    // Pressures for corner indices 0 to 2 are read for every plate. Index 3 is
                    // read only for plates that are not triangles.
                    row.AddCell(i++, item.GetNodePressure(0));
                    row.AddCell(i++, item.GetNodePressure(1));
                    row.AddCell(i++, item.GetNodePressure(2));
                    // A triangle gets 0 in the fourth pressure cell, and GetNodePressure(3) is not
                    // called for it.
                    if (item.Plate.IsATriangle)
                    {
                        row.AddCell(i++, 0d);
                    }
                    else
                    {
                        row.AddCell(i++, item.GetNodePressure(3));
                    }

                    // Node names use the same corner indices 0 to 3 as the pressure cells above.
                    row.AddCell(i++, item.Plate.ReferencedNode(0).Name);
                    row.AddCell(i++, item.Plate.ReferencedNode(1).Name);
                    row.AddCell(i++, item.Plate.ReferencedNode(2).Name);
                    // For a triangle the fourth node cell holds the text -NA-, and
                    // ReferencedNode(3) is never called, so the row still has four node cells.
                    if (item.Plate.IsATriangle)
                    {
                        row.AddCell(i++, "-NA-");
                    }
                    else
                    {
                        row.AddCell(i++, item.Plate.ReferencedNode(3).Name);
                    }
                }
            }
            return any;
        }

        public override bool IsAvailableForProject(IReadOnlyVAProject project)
        {
            // True when any loaded case in the project holds a plate load of the hydrostatic type.
            return project.LoadManager.LoadedCases.SelectMany(lc => lc.PlateLoads).Any(l => l.LoadType == FEA.Load.PlateLoadType.Hydrostatic);
        }
    }
}
