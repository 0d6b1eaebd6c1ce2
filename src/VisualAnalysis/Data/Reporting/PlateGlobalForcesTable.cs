/*
 * Builds the detailed plate global forces report table, writing one row for each result location
 * of each plate for each result case with real results. GenerateTable pairs every plate result
 * with a report plate of the same name and passes it to GenerateRow, which loops over the plate's
 * result locations and reads four moments and three shears at each one. With testOnly set, the
 * first match returns true before any row is written.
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
    class PlateGlobalForcesTable : VAReportTable
    {
        public PlateGlobalForcesTable() : base("Plate Global Forces, Detailed", TableGroup.Results, true)
        {
            AddTableColumn("Plate",    true, false);
            AddTableColumn("Result Case", true, false);
            AddTableColumn("Location",    true, false);
            // Cells in GenerateRow fill these columns by index in this exact order, so any column
            // change here needs the same change there.
            AddTableColumn("MX",    ETUnit.LINEAR_MOMENT_UNIT, true, true);
            AddTableColumn("MY",    ETUnit.LINEAR_MOMENT_UNIT, true, true);
            AddTableColumn("MZ",    ETUnit.LINEAR_MOMENT_UNIT, true, true);
            AddTableColumn("MXY",    ETUnit.LINEAR_MOMENT_UNIT, true, true);
            AddTableColumn("VX",    ETUnit.LINEAR_FORCE_UNIT, true, true);
            AddTableColumn("VY",    ETUnit.LINEAR_FORCE_UNIT, true, true);
            AddTableColumn("VZ",    ETUnit.LINEAR_FORCE_UNIT, true, true);
            ResetTableDefaults();
        }

        public override string Description
        {
            get
            {
                return "Displays multiple rows per plate per result case showing the global forces at plate corners and centroid.";
            }
        }

        public override ReportTable CloneDefault()
        {
            return new PlateGlobalForcesTable();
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
                foreach (var result in rcase.PlateResults)
                {
                    // The result's model object name is looked up among the report's plates. The
                    // first plate with that name is used, and results without a matching plate are
                    // skipped.
                    var p = plates.Where(x => x.Name == result.ModelObject.Name).FirstOrDefault();
                    if (p != null)
                    {
                        if (testOnly)
                        {
                            return true;
                        }

                        // rv becomes true only after rows are written for a matched result, so a
                        // report with no matching plates returns false.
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
                var row = AddRow(plate);
                int i = 0;
                // Each location yields one row: the plate, case and location labels, then the
                // seven global moment and shear components read from that location's result.
                row.AddCell(i++, plate.Name, "");
                row.AddCell(i++, rcname, "");
                
                // The centroid is labelled by a fixed text because it has no node; corner
                // locations use the name of the node their index refers to.
                row.AddCell(i++, location == PlanarLocation.Centroid ? "Centroid" : plate.ReferencedNode(location.NodeIndex()).Name, "");
                row.AddCell(i++, result[location][PlateGlobalForce.MomentX], "");
                row.AddCell(i++, result[location][PlateGlobalForce.MomentY], "");
                row.AddCell(i++, result[location][PlateGlobalForce.MomentZ], "");
                row.AddCell(i++, result[location][PlateGlobalForce.MomentXY], "");
                row.AddCell(i++, result[location][PlateGlobalForce.ShearX], "");
                row.AddCell(i++, result[location][PlateGlobalForce.ShearY], "");
                row.AddCell(i++, result[location][PlateGlobalForce.ShearZ], "");
            }
            return;
        }

        public override bool IsAvailableForProject(IReadOnlyVAProject project)
        {
            return project.Results.Any(r => r.Results.Any(res => res is PlateResult));
        }

    }
}
