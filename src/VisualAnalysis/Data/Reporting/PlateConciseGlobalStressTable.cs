/*
 * Builds the plate global stress table: for each reported plate, up to three rows, one per plate
 * plane, summarising stresses across every reported result case. GenerateTable pools the plate
 * results of all result cases and groups them by plate. It then calls GenerateRow for the bottom,
 * mid and top planes in turn. GenerateRow applies the plane filter and builds a
 * PlateGlobalStressSummary for that plane. Each value cell carries the ID of the result case that
 * produced it.
 */
using System;
using System.Linq;
using IXRARIX.Core.Engineering.Results;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Units;
using IXRARIX.Core.Utility;
using IXRARIX.Data.Report;
using IXRARIX.VisualAnalysis.Data.Results;
using IXRARIX.VisualAnalysis.Data.Structure;

namespace IXRARIX.VisualAnalysis.Data.Reporting
{
    internal class PlateConciseGlobalStressTable : VAReportTable
    {
        public PlateConciseGlobalStressTable()
            : base("Plate Global Stresses", TableGroup.Results, false)
        {
            AddTableColumn("Plate", true, false);
            AddTableColumn("Plane", true, false);
            AddTableColumn("Sigma X Min", ETUnit.STRESS_UNIT , true, true);
            AddTableColumn("Sigma X Max", ETUnit.STRESS_UNIT , true, true);
            AddTableColumn("Sigma Y Min", ETUnit.STRESS_UNIT , true, true);
            AddTableColumn("Sigma Y Max", ETUnit.STRESS_UNIT , true, true);
            AddTableColumn("Sigma Z Min", ETUnit.STRESS_UNIT , true, true);
            AddTableColumn("Sigma Z Max", ETUnit.STRESS_UNIT , true, true);
            AddTableColumn("Tau XY", ETUnit.STRESS_UNIT , true, true);
            AddTableColumn("Tau YZ", ETUnit.STRESS_UNIT , true, true);
            AddTableColumn("Tau ZX", ETUnit.STRESS_UNIT , true, true);

            this.ResetTableDefaults();
        }

        public override string Description => "Displays one row per plate, per selected plane(s), showing the range of global stresses across all reported result cases.";
        public override ReportTable CloneDefault()
        {
            return new PlateConciseGlobalStressTable();
        }

        public override Type DataType => typeof(HasResults);
        /// <summary>
        /// Declares that this table uses a plane filter; GenerateRow reads it through
        /// PlatePlaneFilter.
        /// </summary>
        public override bool NeedsPlaneFilter => true;

        /// <summary>
        /// With testOnly, returns true at the first plate that is in the report and has results,
        /// without adding rows.
        /// </summary>
        protected override bool GenerateTable(IVATextReport report, bool testOnly)
        {
            var rowCreated = false;
            var plates = report.AllPlates.ToList();
            // Pooling all result cases before grouping gives one group per plate, so each plate's
            // extremes are taken across all cases together.
            foreach (var set in report.ResultCases.SelectMany(r => r.PlateResults).GroupBy(mr => mr.ModelObject))
            {
                // Plates with results but not in the report's plate list are skipped.
                if (plates.Contains(set.Key) && set.Any())
                {
                    if (testOnly) return true;

                    // Rows are requested in the order bottom, mid, top; the plane filter decides
                    // which of them are actually added.
                    GenerateRow(report, set, PlatePlane.BottomPlane);
                    GenerateRow(report, set, PlatePlane.MidPlane);
                    GenerateRow(report, set, PlatePlane.TopPlane);
                    rowCreated = true;
                }
            }

            return rowCreated;
        }

        private void GenerateRow(IVATextReport report, IGrouping<Plate,PlateResult> set, PlatePlane plane)
        {        
            // The filter is compared as an integer with the plane, so a single-plane filter
            // matches only when its numeric value equals that plane's. AllPlanes lets all three
            // through.
            if (this.PlatePlaneFilter == PlaneFilter.AllPlanes || (int)this.PlatePlaneFilter == (int)plane)
            {
                // The callback maps each plate result to its result case ID through the report.
                // The summary uses this to tag each extreme with its source case.
                PlateGlobalStressSummary summary = new PlateGlobalStressSummary(set, plane, (IPlateResult pr) => report.GetResultCaseID(pr as Result));

                var plate = set.Key;
                var row = AddRow(plate);
                var col = 0;

                row.AddCell(col++, plate.Name, "");
                row.AddCell(col++, plane.GetNiceName(), "");
                // Normal stresses are shown as a min/max pair, each with the ID of the case that
                // produced it.
                row.AddCell(col++, summary.Sigma_X.Min, summary.Sigma_X.MinID);
                row.AddCell(col++, summary.Sigma_X.Max, summary.Sigma_X.MaxID);
                row.AddCell(col++, summary.Sigma_Y.Min, summary.Sigma_Y.MinID);
                row.AddCell(col++, summary.Sigma_Y.Max, summary.Sigma_Y.MaxID);
                row.AddCell(col++, summary.Sigma_Z.Min, summary.Sigma_Z.MinID);
                row.AddCell(col++, summary.Sigma_Z.Max, summary.Sigma_Z.MaxID);
                // Shear stresses get a single column holding the most extreme value and its case
                // ID.
                row.AddCell(col++, summary.Tau_XY.MostExtreme, summary.Tau_XY.MostExtremeID);
                row.AddCell(col++, summary.Tau_YZ.MostExtreme, summary.Tau_YZ.MostExtremeID);
                row.AddCell(col++, summary.Tau_ZX.MostExtreme, summary.Tau_ZX.MostExtremeID);
            }
        }

        public override bool IsAvailableForProject(IReadOnlyVAProject project)
        {
            return project.Results.Any(r => r.PlateResults.Any());
        }
    }
}
