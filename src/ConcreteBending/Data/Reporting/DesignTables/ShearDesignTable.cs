/*
 * Reports, for each design plate, the single shear check with the highest unity among the result
 * cases the report shows. Checks builds lazily one Check pairing per plate from VisibleShearChecks
 * and MaxOrNull, dropping plates without a visible shear check. GenerateTable adds a nine-cell row
 * per pair unless only testing, and the table is offered just for the shear-factor design view.
 */
using IXRARIX.ConcreteBending.Data.Design.Plates;
using IXRARIX.ConcreteBending.Data.Structure;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;
using IXRARIX.Data.Report;
using System;
using System.Collections.Generic;
using System.Linq;

namespace IXRARIX.ConcreteBending.Data.Reporting.DesignTables
{
    /// <summary>
    /// Design Table that gives shear design at each plate with
    /// a shear check.
    /// </summary>
    public class ShearDesignTable : BaseReportTable
    {
        public const string TitleString = "Shear Design";

        public ShearDesignTable()
            : base(TitleString, IXRARIX.Data.Report.TableGroup.Design, true)
        {
            AddTableColumn("Plate", true, false);
            AddTableColumn("Location", false, false);
            AddTableColumn("Result Case", true, false);
            AddTableColumn("Direction", true, false);            

            AddTableColumn("d", IXRARIX.Core.Units.ETUnit.LENGTH_SMALL_UNIT, false, false);
            AddTableColumn("Vu", IXRARIX.Core.Units.ETUnit.LINEAR_FORCE_UNIT, true, false);
            AddTableColumn("ϕVc", IXRARIX.Core.Units.ETUnit.LINEAR_FORCE_UNIT, true, false);           

            // Index 7 of the nine cells, filled with the governing check's unity by AddRow.
            AddTableColumn("Unity Check", IXRARIX.Core.Units.ETUnit.UNITLESS_UNIT, true, true);
            AddTableColumn("Details", true, false);

            ResetTableDefaults();

            // Set after ResetTableDefaults so this filter replaces whatever the reset applied.
            ExtremeFilter = ExtremeFilter.UnityDefault;
        }

        /// <summary>
        /// Gets the description for this table.
        /// </summary>
        public override string Description
        {
            get { return "Displays one row per plate with shear design results."; }
        }

        public override ReportTable CloneDefault()
        {
            return new ShearDesignTable();
        }
        /// <summary>
        /// Gets the data type that this table operates on.
        /// </summary>
        public override Type DataType
        {
            get { return typeof(DesignPlate); }
        }

        /// <summary>
        /// Pairs a plate with its governing shear check; Checks never yields one whose Max is null.
        /// </summary>
        class Check
        {
            private readonly DesignPlate mPlate;
            private readonly PlateShearCheck mMax;

            public DesignPlate Plate { get { return mPlate; } }
            public PlateShearCheck Max { get { return mMax; } }

            public Check(DesignPlate plate, PlateShearCheck max)
            {
                mPlate = plate;
                mMax = max;
            }
        }

        /// <summary>
        /// Generates the shear design data.
        /// </summary>
        /// <param name="report"></param>
        /// <returns></returns>
        protected override bool GenerateTable(IProgramTextReport report, bool testOnly)
        {
            // Checks is a lazy sequence, so both the row loop and the final Any evaluate it again
            // over the report's plates.
            var checks = Checks(report);

            if (!testOnly)
                foreach (var c in checks)
                    AddRow(c.Plate, c.Max);

            return checks.Any();
        }

        /// <summary>
        /// Cells follow the constructor's column order; the direction is written as "X" or "Y" from
        /// the check's IsXDirection flag.
        /// </summary>
        private void AddRow(DesignPlate plate, PlateShearCheck sc)
        {
            var row = AddRow(plate);

            int i = 0;
            row.AddCell(i++, plate.Plate.Name);
            row.AddCell(i++, sc.Point.PrintXY());
            row.AddCell(i++, sc.Combination);
            row.AddCell(i++, sc.IsXDirection ? "X" : "Y");            
            row.AddCell(i++, sc.Depth);
            row.AddCell(i++, sc.Vu);
            row.AddCell(i++, sc.PhiVn);           
            row.AddCell(i++, sc.Unity);
            row.AddCell(i++, DisplayDetails.Display(sc.Details.Select(d => d.Display)));
        }

        static IEnumerable<Check> Checks(IProgramTextReport report)
        {
            // Plates whose shear checks all belong to hidden result cases get a null Max and are
            // dropped by the Where.
            return report.DesignPlates
                .Select(plate => new Check(plate, MaxOrNull(plate, report)))
                .Where(pair => pair.Max != null);
        }

        static PlateShearCheck MaxOrNull(DesignPlate plate, IProgramTextReport report)
        {
            return MaxOrNull(VisibleShearChecks(plate, report));
        }

        /// <summary>
        /// An empty set gives null, which Checks filters out; otherwise the highest unity wins, so
        /// checks with unity 0.4 in X and 0.9 in Y give the Y row.
        /// </summary>
        static PlateShearCheck MaxOrNull(IEnumerable<PlateShearCheck> checks)
        {
            if (!checks.Any())
                return null;

            return Enumerable.MaxBy(checks, c => c.Unity);
        }

        static IEnumerable<PlateShearCheck> VisibleShearChecks(DesignPlate plate, IProgramTextReport report)
        {
            return plate.Check.ShearChecks.Where(c => CaseIsVisible(c, report));
        }

        /// <summary>
        /// Visibility here comes from the report by result case tag, unlike the flexure table,
        /// which compares combination names.
        /// </summary>
        static bool CaseIsVisible(PlateShearCheck check, IProgramTextReport report)
        {
            return report.ShowResultCase(check.ResultCaseTag);
        }

        /// <summary>
        /// Gets whether this report table is available for the given project.
        /// </summary>
        /// <param name="project"></param>
        /// <returns></returns>
        public override bool IsAvailableForProject(IReadOnlyProject project)
        {
            // Available as soon as the design has any plate, whether or not any shear check
            // exists.
            return project.Design.DesignPlates.Any();
        }

        public override bool IsAvailableDesignTable(DesignViewResult designType, ReinforcingPatternBoundary pattern)
        {
            return designType == DesignViewResult.ShearFactor;
        }
    }
}
