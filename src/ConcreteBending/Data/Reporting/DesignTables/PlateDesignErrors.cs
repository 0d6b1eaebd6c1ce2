/*
 * Lists one row per design plate whose check carries an error message, with the plate name and the
 * full message. GenerateTable filters the report's design plates first, adds rows only when not
 * testing, and reports whether any plate had an error.
 */
using IXRARIX.ConcreteBending.Data.Design.Plates;
using IXRARIX.ConcreteBending.Data.Structure;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;
using IXRARIX.Data.Report;
using System;
using System.Linq;

namespace IXRARIX.ConcreteBending.Data.Reporting.DesignTables
{
    public class PlateDesignErrors : BaseReportTable
    {
        public const string TITLE = "Plate Design Errors";

        public PlateDesignErrors()
            : base(TITLE, IXRARIX.Data.Report.TableGroup.Design, false)
        {
            AddTableColumn("Plate", true, false);
            AddTableColumn("Error", true, false);

            ResetTableDefaults();


            // Set after ResetTableDefaults so this filter replaces whatever the reset applied.
            ExtremeFilter = ExtremeFilter.ShowAllDefault;
        }

        public override ReportTable CloneDefault()
        {
            return new PlateDesignErrors();
        }

        public override string Description
        {
            get { return "Displays one row for each plate with a design error."; }
        }

        public override Type DataType
        {
            get { return typeof(DesignPlate); }
        }

        public override bool IsAvailableForProject(IReadOnlyProject project)
        {
            // Available whenever the design holds plate checks, independent of reinforcement
            // layout.
            return project.Design.HavePlateChecks;
        }

        public override bool IsAvailableDesignTable(DesignViewResult designType, ReinforcingPatternBoundary pattern)
            => true;

        protected override bool GenerateTable(IProgramTextReport report, bool testOnly)
        {
            // The null-conditional chain skips plates with no check, no error or no full message
            // instead of throwing.
            var plates = report.DesignPlates
                .Where(p => p.Check?.Error?.FullMessage != null).ToArray();

            // In testOnly mode no rows are added, but the return value still tells whether any
            // error rows would exist.
            if (!testOnly)
                foreach (var plate in plates)
                {
                    var row = AddRow(plate);

                    int j = 0;
                    //"Plate"
                    row.AddCell(j++, plate.Name);
                    //"Error"
                    row.AddCell(j++, plate.Check.Error.FullMessage);
                }

            // Generated a row if and only if there are plates with errors!
            return plates.Any();
        }
    }
}
