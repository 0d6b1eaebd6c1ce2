/*
 * Produces the primary beam summary: one row per checked beam with its governing unity, result
 * case, offset, code reference, limit-state title and first error and warning. BeamDesignTable
 * calls FilteredChecks for each beam that has a check and AddRow for each result it returns; here
 * that is at most one result per beam. A beam whose check has errors but no check results still
 * gets a row, through a placeholder result titled "None" with zero unity that carries the first
 * error.
 */
using System.Collections.Generic;
using System.Linq;
using IXRARIX.ConcreteBending.Data.Design.Beams;
using IXRARIX.ConcreteBending.Data.Reporting;
using IXRARIX.Core.Units;
using IXRARIX.Core.Utility;
using IXRARIX.Data.Report;
using IXRARIX.Design.Members.Results;
using IXRARIX.Design.Results;

namespace IXRARIX.ConcreteBending.Data.Reporting.DesignTables
{
    public class BeamDesignSummaryTable : BeamDesignTable
    {
        public const string TitleString = "Beam Design Summary";

        /// <summary>
        /// true marks this table as primary in the base constructor.
        /// </summary>
        public BeamDesignSummaryTable() : base(TitleString, true)
        {
            AddTableColumn("Beam", true);
            AddTableColumn("Unity", ETUnit.UNITLESS_UNIT, true, true);
            AddTableColumn("Result Case");
            AddTableColumn("Offset", ETUnit.LENGTH_LARGE_UNIT);
            AddTableColumn("Reference");
            AddTableColumn("Controlling Limit State", true);
            AddTableColumn("Error", true);
            AddTableColumn("Warning", true);

            ResetTableDefaults();
            ExtremeFilter = ExtremeFilter.ShowAllDefault;
        }

        public override ReportTable CloneDefault()
        {
            return new BeamDesignSummaryTable();
        }

        public override string Description
        {
            get { return "Displays a summary of concrete beam design checks.";}
        }

        protected override IEnumerable<CheckResult> FilteredChecks(DesignMember beam, HashSet<int> filteredCases)
        {
            if (beam.Check != null && !beam.Check.Checks.Any() && beam.Check.HasError())
            {
                // The placeholder has a null point, so the shared helpers show its result case as
                // "None" and its offset as 0.
                return new CheckResult(CheckType.StrongDeflection, null, new CheckUnity(0, ETUnit.UNITLESS_UNIT, "N/A", beam.Check.Errors.FirstOrDefault())).WithTitle("None").SequenceOne();
            }
            // WorstCheck only considers the report's selected cases; a null check or a null worst
            // result yields an empty sequence, and the beam gets no row.
            return beam.Check?.WorstCheck(CaseFilter(filteredCases))?.SequenceOne() ?? Enumerable.Empty<CheckResult>();
        }

        protected override void AddRow(DesignMember beam, CheckResult worst)
        {
            var row = AddRow(beam);
            var col = 0;
            row.AddCell(col++, beam.Name);
            row.AddCell(col++, worst.Unity.Ratio);
            row.AddCell(col++, ResultCase(worst));
            row.AddCell(col++, Offset(worst));
            row.AddCell(col++, worst.Unity.SpecReference);
            row.AddCell(col++, worst.CheckTitle);
            // Only the first error and the first warning are shown, and "None" appears when the
            // list is empty.
            row.AddCell(col++, beam.Check.Errors.FirstOrDefault() ?? "None");
            row.AddCell(col, beam.Check.Warnings.FirstOrDefault() ?? "None");
        }
    }
}
