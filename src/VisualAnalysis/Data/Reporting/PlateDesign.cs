/*
 * Builds the subtables that report plate design for one design mesh. These are per-plate unity
 * check rows for one check title, a summary of the worst check on each plate, and an echo of the
 * design parameters. When testOnly is set, each GenerateTable returns true and adds no rows.
 * Otherwise rows come only from plates that pass the report's plate filter. Check results must
 * also pass its design case filter.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using IXRARIX.Core.Utility;
using IXRARIX.Data.Report;
using IXRARIX.Design.Plates.Results;
using IXRARIX.Design.Results;
using IXRARIX.VisualAnalysis.Data.Design;

namespace IXRARIX.VisualAnalysis.Data.Reporting
{
    #region Subtables

    /// <summary>
    /// Table showing the results of the mesh plate design checks for each plate
    /// </summary>
    internal class DMUnityCheck : DMSubTable
    {
        /// <summary>
        /// The check title passed to WorstCheck and Checks to choose which results this table
        /// lists.
        /// </summary>
        string mDerivedPlateCheckTitle;

        protected override bool GenerateTable(IVATextReport report, bool testOnly)
        {
            if (testOnly) return true;

            var filter = report.DesignCaseFilter();
            bool generated = false;
            foreach (var dp in Plates(report))
            {
                foreach (var result in Results(dp.Check, filter))
                {
                    AddRow(dp, result);
                    generated = true;
                }
            }
            // This is false when no plate gave a result, which tells the caller the table stayed
            // empty.
            return generated;
        }

        /// <summary>
        /// Plates that the report excludes or that have no check are left out.
        /// </summary>
        IEnumerable<IXRARIX.VisualAnalysis.Data.Design.DesignPlate> Plates(IVATextReport report)
            => DesignMesh.Where(report.IncludePlateFunc()).Where(plate => plate?.Check != null);

        /// <summary>
        /// Typical gives only the worst result per plate, and any other level gives every result
        /// for the title. Null results, such as a missing worst check, are dropped.
        /// </summary>
        IEnumerable<CheckResult> Results(PlateCheck check, Func<IXRARIX.Design.Model.DemandParent, bool> filter)
            => (ParentTable.ConcisenessLevel == Conciseness.Typical
                    ? MoreLinq.SequenceOne(check.WorstCheck(mDerivedPlateCheckTitle, filter))
                    : check.Checks(mDerivedPlateCheckTitle, filter))
                .Where(result => result != null);

        void AddRow(IXRARIX.VisualAnalysis.Data.Design.DesignPlate dp, CheckResult ck)
        {
            var row = AddRow(DesignMesh);
            int cellIndex = 0;
            row.AddCell(cellIndex++, dp.Plate.Name);
            // A missing point or index shows "-NA-", and a missing parent shows "None".
            row.AddCell(cellIndex++, ck.Point?.Location.Index?.ToString() ?? "-NA-");
            row.AddCell(cellIndex++, ck.Point?.Result.Parent.Name ?? "None");
            row.AddCell(cellIndex++, ck.Unity.Demand);
            row.AddCell(cellIndex++, ck.Unity.Capacity);
            row.AddCell(cellIndex++, ck.Unity.SpecReference);
            row.AddCell(cellIndex++, ck.Unity.Ratio);
            // Error and warning lines are appended only when non-blank. TrimStart drops the
            // leading newline when the details text is empty, so "" with error X becomes "Error =
            // X".
            var detail = DisplayDetails.Display(ck.Unity.Details.Select(d => d.Display))
                .MapIf(!string.IsNullOrWhiteSpace(ck.Unity.Error), s => $"{s}\nError = {ck.Unity.Error}")
                .MapIf(!string.IsNullOrWhiteSpace(ck.Unity.Warning), s => $"{s}\nWarning = {ck.Unity.Warning}");
            row.AddCell(cellIndex++, detail.TrimStart('\n'));
        }

        protected override IXRARIX.Data.Report.ITableColumn MapColumn(IXRARIX.Data.Report.ITableColumn myColumn)
            => MapColumn(myColumn, 0, 2, 3, 4, 5, 6, 7, 8);
    }

    /// <summary>
    /// Table showing a summary of the mesh plate design check for each plate
    /// </summary>
    internal class DMUnitySummary : DMSubTable
    {
        protected override bool GenerateTable(IVATextReport report, bool testOnly)
        {
            if (testOnly)
            {
                return true;
            }

            var filter = report.DesignCaseFilter();
            bool generated = false;
            foreach (var dp in DesignMesh.Where(report.IncludePlateFunc()))
            {
                // The worst check is taken across all check titles. Plates with no check or no
                // result under the filter get no row.
                var result = dp.Check?.WorstCheck(filter);
                if (result != null)
                {
                    var row = AddRow(DesignMesh);
                    int cellIndex = 0;
                    row.AddCell(cellIndex++, dp.Plate.Name);
                    row.AddCell(cellIndex++, result.Point?.Result.Parent.Name ?? "None");
                    // Demand and capacity are written here as text with their unit.
                    row.AddCell(cellIndex++, Report(result.Unity.Unit, result.Unity.Demand));
                    row.AddCell(cellIndex++, Report(result.Unity.Unit, result.Unity.Capacity));
                    row.AddCell(cellIndex++, result.Unity.SpecReference);
                    row.AddCell(cellIndex++, result.CheckTitle);
                    row.AddCell(cellIndex++, result.Unity.Ratio);
                    generated = true;
                }
            }
            return generated;
        }

        static string Report(Core.Units.ETUnit unit, double value) 
            => Core.Units.Unit.report(unit, value, 0, Core.Units.ETUnitFormat.FIXED_UNIT, -1, Core.Units.ETShowUnit.SHOW_UNIT);

        protected override IXRARIX.Data.Report.ITableColumn MapColumn(IXRARIX.Data.Report.ITableColumn myColumn)
            => MapColumn(myColumn, 0, 3, 4, 5, 6, -1, 7);
    }

    /// <summary>
    /// Table showing the parameters used in the mesh plate design checks
    /// </summary>
    internal class DMParameters : DMSubTable
    {
        protected override bool GenerateTable(IVATextReport report, bool testOnly)
        {
            if (testOnly) return true;

            TableRow row = null;
            // The full echo needs EchoInput and at least one plate. Otherwise a single row gives
            // the specification name and two blank cells.
            if (ParentTable.EchoInput && DesignMesh.Any())
            {
                // The parameters are reported against the first plate's thickness.
                var cats = DesignMesh.Parameters.Report(DesignMesh.First().Thickness);
                // Categories fill three cells per row. Starting ix at 3 makes the first category
                // open a row, so categories A, B, C, D put A, B, C in cells 0 to 2 and D at cell 0
                // of a second row.
                int ix = 3;
                foreach (var cat in cats.SubCategories)
                {
                    ix++;
                    if (ix > 2)
                    {
                        row = AddRow(DesignMesh);
                        ix = 0;
                    }
                    List<string> results = new List<string>();
                    results.Add(cat.Heading);
                    if(cat.Heading == "Concrete")
                    {
                        // The plates' material short names are combined into the single value
                        // shown under the concrete category.
                        var mat = StringHelpers.EmptyVariesFirst(DesignMesh.Select(p => p.Material?.ShortName));
                        results.Add($"   Material: {mat}");
                    }
                    foreach (var result in cat.Results)
                    {
                        results.Add("   " + result.Name.Trim() + ": " + result.Value);
                    }
                    string value = string.Join(Environment.NewLine, results);
                    row.AddCell(ix, value);
                }
                // This pads the last row with blank cells; if it ended at cell 0, cells 1 and 2
                // are filled.
                for(int i=ix+1; i<3; i++)
                {
                    row.AddCell(i, "   ");
                }
            }
            else
            {
                row = AddRow(DesignMesh);
                row.AddCell(0, DesignMesh.Parameters.SpecificationName);
                row.AddCell(1, "");
                row.AddCell(2, "");
            }
            // This returns true whichever branch ran, so the parameters table is always reported
            // as generated.
            return true;
        }
    }

    #endregion Subtables
}
