/*
 * Builds the "Plate Loads, Temperature Change" report table, with one row for each
 * TemperatureChange plate load in each case the report lists as loaded. The three cells (plate,
 * case and temperature change) are placed in column order by a running index. Setting testOnly
 * makes GenerateTable a presence check that adds no rows. IsAvailableForProject runs the same test
 * against the project's load manager.
 */
using IXRARIX.Core.Units;
using IXRARIX.Data.Report;
using IXRARIX.VisualAnalysis.Data.Loads;
using System;
using System.Linq;

namespace IXRARIX.VisualAnalysis.Data.Reporting
{
    class PlateTemperatureLoadTable : VAReportTable
    {
        public PlateTemperatureLoadTable() : base("Plate Loads, Temperature Change", TableGroup.Loads, true)
        {
            AddTableColumn("Plate", true);
            AddTableColumn("Service Case", true);
            AddTableColumn("T Delta", ETUnit.TEMPERATURE_UNIT, true);
            ResetTableDefaults();
        }

        public override string Description
        {
            get { return "Displays one row per plate temperature change load in each reported load case, with input information."; }
        }

        public override ReportTable CloneDefault()
        {
            // Returns a new instance with the three default columns.
            return new PlateTemperatureLoadTable();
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
                // Only TemperatureChange loads pass, so thermal gradient loads are left to the
                // "Plate Loads, Thermal Gradient" table.
                var sCaseLoads = report.PlateLoads(sCase).Where(l => (l.LoadType == FEA.Load.PlateLoadType.TemperatureChange));
                foreach (var l in sCaseLoads)
                {
                    hadAny = true;
                    // Exits at the first matching load without adding a row. An empty result
                    // leaves hadAny false.
                    if (testOnly)
                        return true; // just wanted to know if any data was there!

                    var row = AddRow(l);
                    int cellNo = 0;
                    row.AddCell(cellNo++, l.Plate.Name, "");
                    row.AddCell(cellNo++, sCase.Name, "");
                    // ThermalIncrease fills the "T Delta" column, which was declared with the
                    // temperature unit.
                    row.AddCell(cellNo++, l.ThermalIncrease, "");
                }
            }

            return hadAny;
        }

        public override bool IsAvailableForProject(IReadOnlyVAProject project)
        {
            // Looks at the project's loaded cases, not the report's, with the same type test.
            return project.LoadManager.LoadedCases.SelectMany(lc => lc.PlateLoads).Any(l => l.LoadType == FEA.Load.PlateLoadType.TemperatureChange);
        }
    }
}
