/*
 * Shows, for each checked beam, the worst result for each distinct limit-state title within the
 * selected result cases, one row per title. FilteredChecks gathers the beam's distinct check
 * titles, asks WorstCheck for each title under the case filter, and drops titles that come back
 * null. AddRow turns demand and capacity into text with each result's own unit, because one column
 * holds results of different limit states.
 */
using System;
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
    internal class BeamLimitStateSummaryTable : BeamDesignTable
    {
        public const string TitleString = "Beam Limit State Summary";

        /// <summary>
        /// false keeps this table from being primary.
        /// </summary>
        public BeamLimitStateSummaryTable() : base(TitleString, false)
        {
            AddTableColumn("Beam", true);
            AddTableColumn("Unity", ETUnit.UNITLESS_UNIT, true);
            AddTableColumn("Limit State", true);
            AddTableColumn("Result Case", true);
            AddTableColumn("Reference", true);
            AddTableColumn("Demand");
            AddTableColumn("Capacity");
            AddTableColumn("Details");
            ResetTableDefaults();
        }


        public override ReportTable CloneDefault()
        {
            return new BeamLimitStateSummaryTable();
        }

        public override string Description
        {
            get { return "Displays a summary of concrete beam limit states.";}
        }

        protected override IEnumerable<CheckResult> FilteredChecks(DesignMember beam, HashSet<int> filteredCases)
        {
            // Each distinct title yields at most one row, so a beam with three titles gives three
            // rows at most.
            return
                Titles(beam)
                    .Select(title => beam.Check?.WorstCheck(title, CaseFilter(filteredCases)))
                    .Where(c => c != null);
        }


        private static IEnumerable<string> Titles(DesignMember beam)
        {
            // Titles are taken from the check results without the case filter; a title whose
            // results all fall outside the selected cases drops out only after WorstCheck.
            return beam.Check?.Checks.Select(c => c.CheckTitle).Distinct() ?? Enumerable.Empty<string>();
        }

        protected override void AddRow(DesignMember beam, CheckResult cr)
        {
            // The unit comes from each result, and the label is shown, because the Demand and
            // Capacity columns have no unit of their own.
            Func<double, string> f = d => Unit.show(cr.Unity.Unit, d, ETUnitFormat.NICE_UNIT, -1, ETShowUnit.SHOW_UNIT);

            var row = AddRow(beam);
            var col = 0;
            row.AddCell(col++, beam.Name);
            row.AddCell(col++, cr.Unity.Ratio);
            row.AddCell(col++, cr.CheckTitle);
            row.AddCell(col++, ResultCase(cr));
            row.AddCell(col++, cr.Unity.SpecReference);
            row.AddCell(col++, f(cr.Unity.Demand));
            row.AddCell(col++, f(cr.Unity.Capacity));
            row.AddCell(col, Details(cr));
        }
    }
}
