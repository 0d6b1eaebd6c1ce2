/*
 * Builds the plate bearing pressure report table, writing one row for each result location of each
 * plate for each result case with real results. GenerateTable matches every plate result to a
 * plate in the report by name and hands it to GenerateRow, which walks that plate's result
 * locations. With testOnly set, the first match returns true before any row is added.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IXRARIX.Core.Utility;
using IXRARIX.VisualAnalysis.Data.Loads;
using IXRARIX.Data.Report;
using IXRARIX.Core.Units;
using IXRARIX.VisualAnalysis.Data.Structure;
using IXRARIX.VisualAnalysis.Data.Results;
using IXRARIX.Core.Engineering.Plate;
using IXRARIX.VisualAnalysis.Data.Analysis;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Engineering.Results;

namespace IXRARIX.VisualAnalysis.Data.Reporting
{
    class PlateBearingPressuresTable : VAReportTable
    {
        public PlateBearingPressuresTable() : base("Plate Bearing Pressures", TableGroup.Results, false)
        {
            AddTableColumn("Plate",    true, false);
            AddTableColumn("Result Case", true, false);
            AddTableColumn("Location",    true, false);
            AddTableColumn("Bearing Pressure",  ETUnit.PRESSURE_UNIT, true, true);
            ResetTableDefaults();
        }

        public override string Description
        {
            get
            {
                return "Displays multiple rows per plate per result case showing the local forces at plate corners and centroid.";
            }
        }

        public override ReportTable CloneDefault()
        {
            return new PlateBearingPressuresTable();
        }

        public override Type DataType
        {
            get
            {
                return typeof(PlateResult);
            }
        }

        protected override bool GenerateTable(IVATextReport report, bool testOnly)
        {
            bool rv = false;
            List<Plate> plates = report.AllPlates.ToList();

            foreach (ResultCase rcase in report.ResultCasesWithRealResults)
            {
                foreach (PlateResult result in rcase.PlateResults)
                {
                    // Matching compares the result's model object name against the report's
                    // plates. The first plate with that name is used, and unmatched results are
                    // skipped.
                    var p = plates.Where(x => x.Name == result.ModelObject.Name).FirstOrDefault();
                    if (p != null)
                    {
                        if (testOnly)
                        {
                            return true;
                        }

                        GenerateRow(p, rcase.FullName, result);
                        rv = true;
                    }
                }
            }

            return rv;
        }

        private void GenerateRow(Plate plate, string rcname, PlateResult result)
        {
            foreach (PlanarLocation location in plate.ResultLocations())
            {
                // Each location gets its own row, tied to the plate, and its cells follow the
                // constructor's column order.
                var row = AddRow(plate);
                int i = 0;
                row.AddCell(i++, plate.Name, "");
                row.AddCell(i++, rcname, "");
                
                // The centroid has no node, so it gets a fixed label; any other location is
                // labelled with the name of the plate node its index refers to.
                row.AddCell(i++, location == PlanarLocation.Centroid ? "Centroid" : plate.ReferencedNode(location.NodeIndex()).Name, "");
                row.AddCell(i++, result.BearingPressure(location), "");
            }
            return;
        }

        public override bool IsAvailableForProject(IReadOnlyVAProject project)
        {
            // Checks the whole project for any plate result, so the table can be offered even when
            // the report's plates or cases produce no rows.
            return project.Results.Any(r => r.Results.Any(res => res is PlateResult));
        }

    }
}
