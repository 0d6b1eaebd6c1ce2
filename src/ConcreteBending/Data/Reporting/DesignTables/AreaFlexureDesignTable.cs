/*
 * Builds a report table of slab flexure design results for each non-hole area's outside boundary.
 * GenerateTable first renames the steel-area headers with the report's width text. It then turns
 * each area into a FlexureByRegion.Input holding its boundary, the plate design checks parented to
 * it, the report's result-case names and its one-layer flag. FlexureByRegion.GenerateRows expands
 * the inputs that have checks into rows, and AddRow attaches each row to its parent Area and fills
 * its cells in column order. The table is offered only for projects with design plates, and only
 * for the outside pattern in Demand or SteelSuggested views.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IXRARIX.ConcreteBending.Data.Design.Plates;
using IXRARIX.ConcreteBending.Data.Reporting;
using IXRARIX.ConcreteBending.Data.Results;
using IXRARIX.ConcreteBending.Data.Structure;
using IXRARIX.Core.Units;
using IXRARIX.Core.Utility;
using IXRARIX.Data.Report;

namespace IXRARIX.ConcreteBending.Data.Reporting.DesignTables
{
    internal class AreaFlexureDesignTable : BaseReportTable
    {
        public const string TitleString = "Flexure Design: by Boundary";

        public AreaFlexureDesignTable()
            : base(TitleString, TableGroup.Design, false)
        {
            // Column names and order are relied on twice: ModifyHeaders finds the four As columns
            // by these exact names, and AddRow fills cells by index 0 to 11 in this order. Adding,
            // removing or moving a column needs a matching change in both places.
            AddTableColumn("Boundary", true, false);
            AddTableColumn("Result Case", true, false);
            AddTableColumn("Location", true, false);
            AddTableColumn("Mu", ETUnit.LINEAR_MOMENT_UNIT, true, false);
            AddTableColumn("ϕ", ETUnit.UNITLESS_UNIT, false, false);
            AddTableColumn("d", ETUnit.LENGTH_SMALL_UNIT);
            AddTableColumn("As Flexure", ETUnit.AREA_SMALL_UNIT, false,false);
            AddTableColumn("As Min", ETUnit.AREA_SMALL_UNIT, false,false);
            AddTableColumn("As Reqd", ETUnit.AREA_SMALL_UNIT, true, true);
            AddTableColumn("As Provd", ETUnit.AREA_SMALL_UNIT,false,false);
            AddTableColumn("Unity Check", ETUnit.UNITLESS_UNIT);
            AddTableColumn("Reinforcement", true, false);
            
            ResetTableDefaults();
            ExtremeFilter = ExtremeFilter.ShowAllDefault;
        }

        // --------------------------------------------------------
        #region Public Properties

        public override string Description
        {
            get { return "Displays controlling slab flexure results for each boundary"; }
        }

        #endregion

        // --------------------------------------------------------
        #region Overridable Methods

        public override ReportTable CloneDefault()
        {
            return new AreaFlexureDesignTable();
        }
        // --------------------------------------------------------

        public override Type DataType
        {
            // Rows are tied to Area objects, which AddRow passes as each row's parent.
            get { return typeof (Area); }
        }
        
        #endregion

        // --------------------------------------------------------
        #region Protected Methods

        protected override bool GenerateTable(IProgramTextReport report, bool testOnly)
        {
            // Headers are renamed first, so they carry the width text even when testOnly skips
            // writing rows.
            ModifyHeaders(report);
            IEnumerable<FlexureByRegion.Input> input = Input(report);
            if (!testOnly)
            {
                // Inputs without design checks are skipped. Each remaining input can give several
                // rows, and the nested from flattens them into one sequence.
                var rows = from i in input
                           where i.DesignChecks.Any()
                           from r in FlexureByRegion.GenerateRows(i)
                           select r;
                foreach (FlexureByRegion.Row row in rows)
                {
                    AddRow(row, report);
                }
            }
            // Input is a deferred LINQ query, so this Any evaluates it again from the report. The
            // result reports whether any input has data, even when testOnly added no rows.
            return input.Any(FlexureByRegion.HasData);
        }
        // --------------------------------------------------------

        public override bool IsAvailableForProject(IReadOnlyProject project)
        {
            return project.Design.DesignPlates.Any();
        }
        // --------------------------------------------------------

        public override bool IsAvailableDesignTable(DesignViewResult designType, ReinforcingPatternBoundary pattern)
        {
            // Any other reinforcing pattern, or any view other than these two, hides the table.
            return pattern == ReinforcingPatternBoundary.Outside
                && (designType == DesignViewResult.Demand || designType == DesignViewResult.SteelSuggested);
        }

        #endregion
        
        // --------------------------------------------------------
        #region Private Methods
        // --------------------------------------------------------

        private void ModifyHeaders(IProgramTextReport report)
        {
            // With width text w, the headers become for example "As Reqd/w", matching the
            // per-width values that AddRow writes through PerProjectWidth.
            string ppw = report.ProjectWidthText();
            ModifyTableColumnHeader("As Flexure", "As Flexure/" + ppw);
            ModifyTableColumnHeader("As Min", "As Min/" + ppw);
            ModifyTableColumnHeader("As Reqd", "As Reqd/" + ppw);
            ModifyTableColumnHeader("As Provd", "As Provd/" + ppw);
        }

        // --------------------------------------------------------

        private void AddRow(FlexureByRegion.Row row, IProgramTextReport report)
        {
            // A row's ID is the area ID stored on its NamedBoundary in Input, so the lookup
            // expects a non-hole area with that ID. First throws InvalidOperationException if none
            // matches.
            var parentArea = Areas(report).First(a => a.ID == row.ID);
            var tableRow = AddRow(parentArea);

            int cell = 0;
            // Cells follow the constructor's column order. The four steel areas are converted per
            // project width so they agree with the renamed headers.
            tableRow.AddCell(cell++, row.Region);
            tableRow.AddCell(cell++, row.Check.Combination);
            tableRow.AddCell(cell++, row.Location);
            tableRow.AddCell(cell++, row.Check.Mu);
            tableRow.AddCell(cell++, row.Check.Phi);
            tableRow.AddCell(cell++, row.Check.d);
            tableRow.AddCell(cell++, report.PerProjectWidth(row.Check.AsFlexRequired));
            tableRow.AddCell(cell++, report.PerProjectWidth(row.Check.AsMinRequired));
            tableRow.AddCell(cell++, report.PerProjectWidth(row.Check.AsRequired));
            tableRow.AddCell(cell++, report.PerProjectWidth(row.Check.AsProvided));
            tableRow.AddCell(cell++, row.Check.Unity);
            tableRow.AddCell(cell++, row.Info.RebarDisplay);
        }

        // --------------------------------------------------------

        private static IEnumerable<FlexureByRegion.Input> Input(IProgramTextReport report)
        {
            return from a in Areas(report)
                   let boundaries = MoreLinq.SequenceOne(new FlexureByRegion.NamedBoundary(a.Name, a.OutsideBoundary, a.ID))
                   let checks = Checks(report.Project.Design.DesignPlates, a)
                   let rcNames = from rc in report.ResultCases select rc.FullName
                   select new FlexureByRegion.Input(boundaries, checks, rcNames, a.SlabReinforcement.UseOneLayer);
        }

        // --------------------------------------------------------

        private static IEnumerable<Area> Areas(IProgramTextReport report)
        {
            // Holes are left out both when building inputs and when AddRow looks up a row's parent
            // area.
            return from a in report.Areas where !a.IsHole select a;
        }
        // --------------------------------------------------------

        private static IEnumerable<PlateDesign> Checks(IEnumerable<DesignPlate> designPlates, Area area)
        {
            // A plate belongs to the area when its check's Parent equals the area ID. The
            // null-conditional keeps a plate without a Check from throwing here.
            return from dp in designPlates where dp.Check?.Parent == area.ID select dp.Check;
        }
        // --------------------------------------------------------

        #endregion

    }
}
