/*
 * Builds the "Plate Loads, Thermal Gradient" report table, with one row for each plate load of
 * type ThermalGradient in each case the report lists as loaded. Each row has three cells: the
 * plate, the case and the gradient value, which are added in column order by a running cell index.
 * With testOnly set, GenerateTable only reports whether such a load exists. IsAvailableForProject
 * runs the same test over the project's load manager.
 */
using IXRARIX.Core.Units;
using IXRARIX.Data.Report;
using IXRARIX.VisualAnalysis.Data.Loads;
using System;
using System.Linq;

namespace IXRARIX.VisualAnalysis.Data.Reporting
{
    class PlateTemperatureGradientLoadTable : VAReportTable
    {
        public PlateTemperatureGradientLoadTable() : base("Plate Loads, Thermal Gradient", TableGroup.Loads, true)
        {
            AddTableColumn("Plate", true);
            AddTableColumn("Service Case", true);
            AddTableColumn("T Gradient", ETUnit.TEMPERATURE_GRADIENT_UNIT, true);
            ResetTableDefaults();
        }

        public override string Description
        {
            get { return "Displays one row per plate thermal gradient load in each reported load case, with input information."; }
        }

        public override ReportTable CloneDefault()
        {
            // Returns a new instance with the constructor's three default columns.
            return new PlateTemperatureGradientLoadTable();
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
                // Only ThermalGradient loads pass, so temperature change loads on the same plates
                // appear in the "Plate Loads, Temperature Change" table instead.
                var sCaseLoads = report.PlateLoads(sCase).Where(l => (l.LoadType == FEA.Load.PlateLoadType.ThermalGradient));
                foreach (var l in sCaseLoads)
                {
                    hadAny = true;
                    // Returns at the first match, before AddRow, so no rows are added. With no
                    // matches, the loops finish and hadAny stays false.
                    if (testOnly)
                        return true; // just wanted to know if any data was there!

                    var row = AddRow(l);
                    int cellNo = 0;
                    row.AddCell(cellNo++, l.Plate.Name, "");
                    row.AddCell(cellNo++, sCase.Name, "");
                    // The gradient goes into the third column, which was declared with the
                    // temperature gradient unit.
                    row.AddCell(cellNo++, l.ThermalGradient, "");
                }
            }

            return hadAny;
        }

        public override bool IsAvailableForProject(IReadOnlyVAProject project)
        {
            // Checks every loaded case in the project's load manager rather than the report's
            // list, with the same type test.
            return project.LoadManager.LoadedCases.SelectMany(lc => lc.PlateLoads).Any(l => l.LoadType == FEA.Load.PlateLoadType.ThermalGradient);
        }
    }
}
