/*
 * Builds result tables for a structural analysis report: mode participation and response factors
 * for response spectrum cases, response spectrum base shear, statics checks, and average and total
 * area side forces. Each table class derives from VAReportTable. Its constructor declares the
 * columns in order, CloneDefault returns a fresh instance, and IsAvailableForProject decides from
 * the project's results whether the table is offered. GenerateTable walks the report's result
 * cases and adds rows whose cells must follow the constructor's column order. It returns whether
 * data was found, and with testOnly set it returns true at the first match instead of going on.
 */
using IXRARIX.FEA.Results;
using System;
using System.Linq;
using IXRARIX.Core;
using IXRARIX.Core.Engineering;
using IXRARIX.Core.Engineering.Results;
using IXRARIX.Core.Units;
using IXRARIX.Data.Report;
using IXRARIX.FEA;
using IXRARIX.VisualAnalysis.Data.Results;
using IXRARIX.VisualAnalysis.Data.Structure;
using IXRARIX.Core.Interfaces;

namespace IXRARIX.VisualAnalysis.Data.Reporting
{
    #region Response Case Tables

    /// <summary>
    /// Lists every mode of the modal case behind each response spectrum case, then adds a totals
    /// row for that response case.
    /// </summary>
    class ResponseCaseFactorTable : VAReportTable
    {
        public ResponseCaseFactorTable()
            : base("Response Case Factors", TableGroup.Results, true)
        {

            AddTableColumn("Response Case", true);

            AddTableColumn("Modal Case", true);

            AddTableColumn("%X Mass Participation", true );
            AddTableColumn("%Y Mass Participation", true );
            AddTableColumn("%Z Mass Participation", true );

            AddTableColumn("X Response Factor", true );
            AddTableColumn("Y Response Factor", true );
            AddTableColumn("Z Response Factor", true );

            // Called only after every column is added, as in the other tables here.
            ResetTableDefaults();
        }

        public override string Description =>
            "Displays each mode shapes participation in this response case.";

        public override ReportTable CloneDefault()
        {
            return new ResponseCaseFactorTable();
        }

        public override Type DataType => typeof(ResponseSpectrumResultCase);

        protected override bool GenerateTable(IVATextReport report, bool testOnly)
        {
            bool newData = false;
            // One group of rows per response spectrum case found among the report's result cases.
            foreach (var rsrc in report.ResultCases.OfType<ResponseSpectrumResultCase>())
            {
                // Participation factors are summed as fractions and only scaled to percent when
                // shown.
                double sumPartFactorX = 0, sumPartfactorY = 0, sumPartfactorZ = 0;
                // Keeps only mode shape cases whose Parent is this response case's ModeShapeCase,
                // so modes from other modal cases are left out.
                foreach (var mc in report.ResultCases.OfType<ModeShapeResultCase>().Where(mc => mc.Parent == rsrc.ModeShapeCase))
                {
                    // In test mode this returns on the first matching mode, before any row is
                    // added.
                    if (testOnly) return true;

                    var row = AddRow(null);

                    int col = 0;
                    row.AddCell(col++, rsrc.FullName);
                    row.AddCell(col++, "Mode Shape " + mc.Mode);

                    // The factor is a fraction, so it is multiplied by 100 for the percent column;
                    // 0.253 shows as 25.3 at the display's decimal places, with no unit text.
                    row.AddCell(col++, Unit.show(ETUnit.UNITLESS_UNIT, mc.ParticipationFactor(Cartesian.X) * 100, ETUnitFormat.FIXED_UNIT, Unit.DisplayDecimalPlaces, ETShowUnit.NO_UNIT));
                    row.AddCell(col++, Unit.show(ETUnit.UNITLESS_UNIT, mc.ParticipationFactor(Cartesian.Y) * 100, ETUnitFormat.FIXED_UNIT, Unit.DisplayDecimalPlaces, ETShowUnit.NO_UNIT));
                    row.AddCell(col++, Unit.show(ETUnit.UNITLESS_UNIT, mc.ParticipationFactor(Cartesian.Z) * 100, ETUnitFormat.FIXED_UNIT, Unit.DisplayDecimalPlaces, ETShowUnit.NO_UNIT));

                    // ResponseFactor takes a zero-based index while Mode counts from one, so mode
                    // 1 reads index 0 and mode 3 reads index 2.
                    row.AddCell(col++, Unit.show(ETUnit.UNITLESS_UNIT, rsrc.ResponseFactor(mc.Mode - 1).X, ETUnitFormat.FIXED_UNIT, Unit.DisplayDecimalPlaces, ETShowUnit.NO_UNIT));
                    row.AddCell(col++, Unit.show(ETUnit.UNITLESS_UNIT, rsrc.ResponseFactor(mc.Mode - 1).Y, ETUnitFormat.FIXED_UNIT, Unit.DisplayDecimalPlaces, ETShowUnit.NO_UNIT));
                    row.AddCell(col++, Unit.show(ETUnit.UNITLESS_UNIT, rsrc.ResponseFactor(mc.Mode - 1).Z, ETUnitFormat.FIXED_UNIT, Unit.DisplayDecimalPlaces, ETShowUnit.NO_UNIT));
                    // Running totals for the totals row use the same unscaled factors shown above.
                    sumPartFactorX += mc.ParticipationFactor(Cartesian.X);
                    sumPartfactorY += mc.ParticipationFactor(Cartesian.Y);
                    sumPartfactorZ += mc.ParticipationFactor(Cartesian.Z);

                    newData = true;
                }

                // The totals row is added once per response case, after its modes. If no mode
                // matched, the sums stay 0 and the row shows 0.
                var rowT = AddRow(null);
                int coll = 0;
                rowT.AddCell(coll++, rsrc.FullName);
                rowT.AddCell(coll++, "Totals:");
                // Unlike the mode rows, totals carry a " %" suffix. Modes with X factors 0.6, 0.25
                // and 0.1 give 0.95 here, shown as 95 plus " %".
                rowT.AddCell(coll++, Unit.show(ETUnit.UNITLESS_UNIT, sumPartFactorX * 100, ETUnitFormat.FIXED_UNIT, Unit.DisplayDecimalPlaces, ETShowUnit.NO_UNIT) + " %");
                rowT.AddCell(coll++, Unit.show(ETUnit.UNITLESS_UNIT, sumPartfactorY * 100, ETUnitFormat.FIXED_UNIT, Unit.DisplayDecimalPlaces, ETShowUnit.NO_UNIT) + " %");
                rowT.AddCell(coll++, Unit.show(ETUnit.UNITLESS_UNIT, sumPartfactorZ * 100, ETUnitFormat.FIXED_UNIT, Unit.DisplayDecimalPlaces, ETShowUnit.NO_UNIT) + " %");
                // Blank cells fill the three response factor columns so the totals row has a cell
                // under all eight headings.
                rowT.AddCell(coll++, " ");
                rowT.AddCell(coll++, " ");
                rowT.AddCell(coll++, " ");
            }

            // Sorting is set after the rows are built. The sort uses column 0, the response case,
            // and ties go by column 1, so each case keeps its modes in mode number order with its
            // totals row after them.
            SortOrder = ColumnSortOrder.Ascending;
            SortColumn = 0;

            // Only mode rows set newData, so a report holding only totals rows still returns
            // false.
            return newData;
        }

        public override bool IsAvailableForProject(IReadOnlyVAProject project)
        {
            // Offered when any project result is a dynamic response case, whatever cases the
            // report itself selects.
            return project.Results.Any(rc => rc.ResultCaseType == ResultCaseType.DynamicResponse);
        }
    }
    #endregion

    /// <summary>
    /// Shows one row per dynamic response case with the X, Y and Z components of its base shear.
    /// </summary>
    class ModalBaseShearResultsTable : VAReportTable
    {
        public ModalBaseShearResultsTable()
            : base("Response Spectrum Base Shear Results", TableGroup.Results, true)
        {
            AddTableColumn("Response Case", true);
            AddTableColumn("FX", ETUnit.FORCE_UNIT, true, true);
            AddTableColumn("FY", ETUnit.FORCE_UNIT, true, true);
            AddTableColumn("FZ", ETUnit.FORCE_UNIT, true, true);

            ResetTableDefaults();
        }

        public override string Description =>
            "Displays one row per mode shape calculated.";

        public override ReportTable CloneDefault()
        {
            return new ModalBaseShearResultsTable();
        }

        public override Type DataType => typeof(ResponseSpectrumResultCase);

        protected override bool GenerateTable(IVATextReport report, bool testOnly)
        {
            bool newModel = false;
            // Cases are picked by ResultCaseType, and each one is then cast to
            // ResponseSpectrumResultCase to read its base shear.
            foreach (var rc in report.ResultCases.Where(rc => rc.ResultCaseType == ResultCaseType.DynamicResponse))
            {
                // Test mode stops at the first dynamic response case, before adding a row.
                if (testOnly) return true;
                var rsrc = rc as ResponseSpectrumResultCase;
                var row = AddRow(null);
                int col = 0;
                row.AddCell(col++, rc.FullName);
                // Raw numbers are passed; the FX, FY and FZ columns were declared with FORCE_UNIT.
                row.AddCell(col++, rsrc.BaseShear.X);
                row.AddCell(col++, rsrc.BaseShear.Y);
                row.AddCell(col++, rsrc.BaseShear.Z);
                newModel = true;
            }
            return newModel;
        }

        public override bool IsAvailableForProject(IReadOnlyVAProject project)
        {
            return project.Results.Any(rc => rc.ResultCaseType == ResultCaseType.DynamicResponse);
        }
    }

    /// <summary>
    /// Compares applied loads with support reactions for each degree of freedom and flags cases
    /// whose largest percent error reaches 5.
    /// </summary>
    class StaticsCheckTable : VAReportTable
    {
        public StaticsCheckTable()
            : base("Statics Check Information", TableGroup.Results, false)
        {
            AddTableColumn("Result Case Name", true);
            AddTableColumn("Status", true);
            // Loop over all degrees-of-freedom.
            foreach (GlobalDOF dof in DegreesOfFreedom.DOFs)
            {
                // Convert the DOF into a string.
                string s = dof.ToString();
                // Degrees of freedom ordered before DRX get force units and the rest get moment
                // units, so this depends on the GlobalDOF enum order.
                ETUnit unit = dof < GlobalDOF.DRX ? ETUnit.FORCE_UNIT : ETUnit.MOMENT_UNIT;
                // Add columns for this DOF.
                AddTableColumn("Applied " + s, unit);
                AddTableColumn("Reaction " + s, unit);
                AddTableColumn("Balance " + s, unit, true);
                // A %Error column exists only for the DOFs before DRX. GenerateTable must skip the
                // same cell, or later cells shift into the wrong columns.
                if (dof < GlobalDOF.DRX)
                    AddTableColumn("%Error " + s, ETUnit.UNITLESS_UNIT);
            }

            // Set these columns as the default.
            this.ResetTableDefaults();
        }

        public override Type DataType => typeof(StaticsCheck);

        public override string Description => "Displays information about the applied forces and moments versus the support reactions.";

        public override ReportTable CloneDefault()
        {
            return new StaticsCheckTable();
        }

        public override bool IsAvailableForProject(IReadOnlyVAProject project)
        {
            return project.Results.Any(r => r.StaticsCheck != null);
        }

        protected override bool GenerateTable(IVATextReport report, bool testOnly)
        {
            bool newData = false;

            // Only cases with real results are checked, and cases without a StaticsCheck are
            // skipped below.
            var rcs = report.ResultCasesWithRealResults;

            // Loop over all result cases.
            foreach (ResultCase rc in rcs)
            {
                // Get the statics check temporary result.
                StaticsCheck sc = rc.StaticsCheck;

                // If result exists, process it.
                if (sc != null)
                {
                    newData = true;

                    // newData is set first, so test mode returns true as soon as one statics check
                    // exists.
                    if (testOnly) return newData;

                    // Add a row to the table.
                    TableRow row = AddRow(null);

                    // Cells follow the constructor's layout: name, status, then Applied, Reaction,
                    // Balance and, for DOFs before DRX, %Error, in DegreesOfFreedom.DOFs order.
                    int col = 0;

                    // Name of result case
                    row.AddCell(col++, rc.FullName);
                    // Status string that shows if balance worked or not.
                    row.AddCell(col++, Status(sc));

                    // Loop over all degrees-of-freedom.
                    foreach (GlobalDOF dof in DegreesOfFreedom.DOFs)
                    {
                        // Applied force for this DOF.
                        row.AddCell(col++, sc.Applied(dof));
                        // Reaction force for this DOF.
                        row.AddCell(col++, sc.Reaction(dof));
                        // Balance force for this DOF.
                        row.AddCell(col++, sc.Balance(dof));
                        // Percent Error force for this DOF.
                        if (dof < GlobalDOF.DRX)
                            row.AddCell(col++, sc.PercentError(dof));
                    }
                }
            }

            return newData;
        }

        /// <summary>
        /// Returns "OK" when the largest percent error is below 5. Otherwise it gives the error as
        /// formatted by Unit.show and the DOF where it occurs, so 4.9 reads OK while 5.0 is
        /// reported as an error.
        /// </summary>
        private string Status(StaticsCheck sc)
        {
            GlobalDOF maxDOF;
            double err = GetMaxError(sc, out maxDOF);
            if (err < 5.0)
                return "OK";
            return string.Format("Error: {0}% ({1})",
                Unit.show(ETUnit.UNITLESS_UNIT, err, ETUnitFormat.NICE_UNIT, -1, ETShowUnit.NO_UNIT),
                maxDOF);
        }

        /// <summary>
        /// Scans every DOF in DegreesOfFreedom.DOFs, including those with no %Error column. It
        /// starts from 0 and DX, so if no error is above 0 it returns 0 with DX. The strict
        /// comparison keeps the first DOF when two errors tie.
        /// </summary>
        private static double GetMaxError(StaticsCheck sc, out GlobalDOF maxDOF)
        {
            double maxError = 0.0;
            maxDOF = GlobalDOF.DX;

            // Check each error to determine which one is the max.
            foreach (GlobalDOF fx in DegreesOfFreedom.DOFs)
            {
                double e = sc.PercentError(fx);
                if (e > maxError)
                {
                    maxError = e;
                    maxDOF = fx;
                }
            }
            return maxError;
        }

    }

    #region Area Side Results

    /// <summary>
    /// Shows one row per area side per result case with averaged side forces, limited to the sides
    /// the report selects.
    /// </summary>
    class AreaSideAverageResultTable : VAReportTable
    {
        public AreaSideAverageResultTable()
            : base("Area Side Average Results", TableGroup.Results, true)
        {
            AddTableColumn("Area", true);
            AddTableColumn("Side", true);
            AddTableColumn("Result Case", true);
            // Averages are per unit length, so these columns use linear force and linear moment
            // units, unlike the total table.
            AddTableColumn(AreaSideNotationOption.InPlaneShear, ETUnit.LINEAR_FORCE_UNIT, true, true);
            AddTableColumn(AreaSideNotationOption.InPlaneAxial, ETUnit.LINEAR_FORCE_UNIT, true, true);
            AddTableColumn(AreaSideNotationOption.FlexuralShear, ETUnit.LINEAR_FORCE_UNIT, true, true);
            AddTableColumn(AreaSideNotationOption.FlexuralMoment, ETUnit.LINEAR_MOMENT_UNIT, true, true);
            ResetTableDefaults();
            // Set after ResetTableDefaults, so this filter choice is applied on top of the
            // defaults.
            ExtremeFilter = ExtremeFilter.ShowAllDefault;
        }

        public override string Description =>
            "Displays one row per area-side per result case with average side-forces.";

        public override ReportTable CloneDefault()
        {
            return new AreaSideAverageResultTable();
        }

        public override Type DataType => typeof(AreaSideResult);

        protected override bool GenerateTable(IVATextReport report, bool testOnly)
        {
            bool newData = false;

            // Materialized once so the name lookup below does not enumerate the report's sides
            // again for each result.
            var areaSides = report.AreaSides.ToList();

            foreach (var resultCase in report.ResultCasesWithRealResults)
            {
                foreach (var result in resultCase.AreaSideResults)
                {
                    // Results are matched to the report's sides by name; results for other sides
                    // are skipped.
                    if (areaSides.Any(s => s.Name == result.SideName))
                    {
                        if (testOnly) return true;

                        GenerateRow(resultCase.FullName, result);
                        newData = true;
                    }

                }
            }

            return newData;
        }

        private void GenerateRow(string rcName, AreaSideResult result)
        {
            // The row is tied to the side result itself, while the total table ties its rows to
            // the side's ModelObject.
            var row = AddRow(result);

            int col = 0;
            row.AddCell(col++, result.Area.Name);
            row.AddCell(col++, result.ModelObject.Name);
            row.AddCell(col++, rcName);
            // Cell order must match the constructor: area, side, case, then in-plane shear, axial,
            // flexural shear and flexural moment averages.
            row.AddCell(col++, result.Average(SideUnitResult.InplaneShear));
            row.AddCell(col++, result.Average(SideUnitResult.Axial));
            row.AddCell(col++, result.Average(SideUnitResult.FlexuralShear));
            row.AddCell(col++, result.Average(SideUnitResult.FlexuralMoment));
        }

        public override bool IsAvailableForProject(IReadOnlyVAProject project)
        {
            // Offered when any project result case has at least one area side result.
            if (project.Results.Any(rc => rc.AreaSideResults.Any()))
                return true;
            return false;
        }
    }

    /// <summary>
    /// Column headings for the area side tables, switching between short and full names on the
    /// global UseAbbreviations setting. The setting is read on each access, so a table's headings
    /// reflect it at the time the table is constructed.
    /// </summary>
    static class AreaSideNotationOption
    {
        public static string InPlaneShear => VAReportTypeDefinitions.UseAbbreviations ? "Vp" : "In-plane Shear";
        public static string InPlaneAxial => VAReportTypeDefinitions.UseAbbreviations ? "Fp" : "In-plane Axial";
        public static string FlexuralShear => VAReportTypeDefinitions.UseAbbreviations ? "Vf" : "Flexural Shear";
        public static string FlexuralMoment => VAReportTypeDefinitions.UseAbbreviations ? "Mf" : "Flexural Moment";
        public static string OverturningMoment => VAReportTypeDefinitions.UseAbbreviations ? "Mot" : "Overturning Moment";
    }

    /// <summary>
    /// Shows one row per area side per result case with resultant side forces and the overturning
    /// moment, limited to the sides the report selects.
    /// </summary>
    class AreaSideTotalResultTable : VAReportTable
    {
        public AreaSideTotalResultTable()
            : base("Area Side Total Results", TableGroup.Results, true)
        {
            AddTableColumn("Area", true);
            AddTableColumn("Side", true);
            AddTableColumn("Result Case", true);
            // Resultants are totals over the side, so force and moment units are used here instead
            // of linear units.
            AddTableColumn(AreaSideNotationOption.InPlaneShear, ETUnit.FORCE_UNIT, true, true);
            AddTableColumn(AreaSideNotationOption.InPlaneAxial, ETUnit.FORCE_UNIT, true, true);
            AddTableColumn(AreaSideNotationOption.FlexuralShear, ETUnit.FORCE_UNIT, true, true);
            AddTableColumn(AreaSideNotationOption.FlexuralMoment, ETUnit.MOMENT_UNIT, true, true);
            AddTableColumn(AreaSideNotationOption.OverturningMoment, ETUnit.MOMENT_UNIT, true, true);
            ResetTableDefaults();
            ExtremeFilter = ExtremeFilter.ShowAllDefault;
        }

        public override string Description =>
            "Displays one row per area-side per result case with total side-forces.";

        public override ReportTable CloneDefault()
        {
            return new AreaSideTotalResultTable();
        }

        public override Type DataType => typeof(AreaSideResult);

        protected override bool GenerateTable(IVATextReport report, bool testOnly)
        {
            bool newData = false;

            // Materialized once so each name lookup below works on the same list.
            var areaSides = report.AreaSides.ToList();

            foreach (var resultCase in report.ResultCasesWithRealResults)
            {
                foreach (var result in resultCase.AreaSideResults)
                {
                    // Name matching and test mode behave as in the average table.
                    if (areaSides.Any(s => s.Name == result.SideName))
                    {
                        if (testOnly) return true;

                        GenerateRow(resultCase.FullName, result);
                        newData = true;
                    }

                }
            }

            return newData;
        }

        private void GenerateRow(string rcName, AreaSideResult result)
        {
            // The row is tied to the side's ModelObject, not to the result as in the average
            // table.
            var row = AddRow(result.ModelObject);

            int col = 0;
            row.AddCell(col++, result.Area.Name);
            row.AddCell(col++, result.ModelObject.Name);
            row.AddCell(col++, rcName);
            // Cell order must match the constructor's five result columns, ending with the
            // overturning moment.
            row.AddCell(col++, result.Resultant(SideUnitResult.InplaneShear));
            row.AddCell(col++, result.Resultant(SideUnitResult.Axial));
            row.AddCell(col++, result.Resultant(SideUnitResult.FlexuralShear));
            row.AddCell(col++, result.Resultant(SideUnitResult.FlexuralMoment));
            row.AddCell(col++, result.OverturningMoment);
        }

        public override bool IsAvailableForProject(IReadOnlyVAProject project)
        {
            // Offered whenever any project result case has area side results, the same test as the
            // average table.
            if (project.Results.Any(rc => rc.AreaSideResults.Any()))
                return true;
            return false;
        }
    }

    #endregion

}
