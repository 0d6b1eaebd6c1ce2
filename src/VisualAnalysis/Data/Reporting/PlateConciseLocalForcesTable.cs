/*
 * Builds the plate local force table: one row per reported plate, summarising local moments and
 * shears across every reported result case. GenerateTable pools the plate results of all result
 * cases and groups them by plate. For each plate in the report's list, it builds a
 * PlateLocalForceSummary and passes it to GenerateRow.
 */
using System;
using System.Linq;
using IXRARIX.Core.Engineering.Results;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Units;
using IXRARIX.Data.Report;
using IXRARIX.VisualAnalysis.Data.Results;
using IXRARIX.VisualAnalysis.Data.Structure;

namespace IXRARIX.VisualAnalysis.Data.Reporting
{
    internal class PlateConciseLocalForcesTable : VAReportTable
    {
        public PlateConciseLocalForcesTable()
            : base("Plate Local Forces", TableGroup.Results, false)
        {
            AddTableColumn("Plate", true, false);
            // Mx and My each get a min and a max column; Mxy, Vx and Vy each get a single
            // most-extreme column.
            AddTableColumn("Mx Min", ETUnit.LINEAR_MOMENT_UNIT, true, true);
            AddTableColumn("Mx Max", ETUnit.LINEAR_MOMENT_UNIT, true, true);
            AddTableColumn("My Min", ETUnit.LINEAR_MOMENT_UNIT, true, true);
            AddTableColumn("My Max", ETUnit.LINEAR_MOMENT_UNIT, true, true);
            AddTableColumn("Mxy", ETUnit.LINEAR_MOMENT_UNIT, false, true);
            AddTableColumn("Vx", ETUnit.LINEAR_FORCE_UNIT, true, true);
            AddTableColumn("Vy", ETUnit.LINEAR_FORCE_UNIT, true, true);

            this.ResetTableDefaults();
        }

        public override string Description => "Displays one row per plate showing the range of local forces across all reported result cases.";
        public override ReportTable CloneDefault()
        {
            return new PlateConciseLocalForcesTable();
        }

        public override Type DataType => typeof(HasResults);

        /// <summary>
        /// With testOnly, returns true at the first plate that is in the report and has results,
        /// without adding rows or building a summary.
        /// </summary>
        protected override bool GenerateTable(IVATextReport report, bool testOnly)
        {
            var rowCreated = false;
            var plates = report.AllPlates.ToList();
            // Grouping the pooled results by plate means each summary covers all reported result
            // cases for that plate.
            foreach (var set in report.ResultCases.SelectMany(r => r.PlateResults).GroupBy(mr => mr.ModelObject))
            {
                if (plates.Contains(set.Key) && set.Any())
                {
                    if (testOnly) return true;

                    // The callback maps each plate result to its result case ID, so every
                    // summarised value can name the case it came from.
                    var summary = new PlateLocalForceSummary(set, (IPlateResult pr) => report.GetResultCaseID(pr as Result));
                    GenerateRow(set.Key, summary);
                    rowCreated = true;
                }
            }

            return rowCreated;
        }

        private void GenerateRow(Plate plate, PlateLocalForceSummary summary)
        {
            // Passing the plate to AddRow ties the row to that model object.
            var row = AddRow(plate);
            var col = 0;

            row.AddCell(col++, plate.Name, "");
            // The cells follow the constructor's column order; each value goes with the ID of the
            // case that produced it.
            row.AddCell(col++, summary.Moment_x.Min, summary.Moment_x.MinID);
            row.AddCell(col++, summary.Moment_x.Max, summary.Moment_x.MaxID);
            row.AddCell(col++, summary.Moment_y.Min, summary.Moment_y.MinID);
            row.AddCell(col++, summary.Moment_y.Max, summary.Moment_y.MaxID);
            row.AddCell(col++, summary.Moment_xy.MostExtreme, summary.Moment_xy.MostExtremeID);
            row.AddCell(col++, summary.Shear_x.MostExtreme, summary.Shear_x.MostExtremeID);
            row.AddCell(col++, summary.Shear_y.MostExtreme, summary.Shear_y.MostExtremeID);
        }

        public override bool IsAvailableForProject(IReadOnlyVAProject project)
        {
            return project.Results.Any(r => r.PlateResults.Any());
        }
    }
}
