/*
 * Lists each strong-flexure check result for every checked beam within the selected result cases,
 * one row per result, with demand Mu, capacity ϕMn, their unity ratio and details. The base class
 * supplies the beams, the case filter and the row loop. This class narrows the results to
 * CheckType.StrongFlexure and fills eight cells that match its eight columns in order.
 */
using System.Collections.Generic;
using IXRARIX.ConcreteBending.Data.Design.Beams;
using IXRARIX.ConcreteBending.Data.Reporting;
using IXRARIX.Core.Units;
using IXRARIX.Data.Report;
using IXRARIX.Design.Members.Results;

namespace IXRARIX.ConcreteBending.Data.Reporting.DesignTables
{
    public class BeamFlexureStrengthTable : BeamDesignTable
    {
        public const string TitleString = "Beam Flexural Strength";

        /// <summary>
        /// false keeps this table from being primary, unlike the summary table.
        /// </summary>
        public BeamFlexureStrengthTable() : base(TitleString, false)
        {
            AddTableColumn("Beam", true);
            AddTableColumn("Result Case", true);
            AddTableColumn("Offset", ETUnit.LENGTH_LARGE_UNIT, true);
            AddTableColumn("Reference", true);
            AddTableColumn("Mu", ETUnit.MOMENT_UNIT, true);
            AddTableColumn("ϕMn", ETUnit.MOMENT_UNIT, true);
            AddTableColumn("Unity", ETUnit.UNITLESS_UNIT, true, true);
            AddTableColumn("Details", true);

            ResetTableDefaults();
            ExtremeFilter = ExtremeFilter.UnityDefault;
        }

        public override ReportTable CloneDefault()
        {
            return new BeamFlexureStrengthTable();
        }

        public override string Description
        {
            get { return "Displays beam flexural strength (ϕMn vs Mu) design checks.";}
        }

        protected override IEnumerable<CheckResult> FilteredChecks(DesignMember beam, HashSet<int> filteredCases)
        {
            // This calls the base class's static three-argument overload, not this method, so
            // there is no recursion.
            return FilteredChecks(beam, filteredCases, CheckType.StrongFlexure);
        }

        protected override void AddRow(DesignMember beam, CheckResult check)
        {
            var row = AddRow(beam);
            var col = 0;
            row.AddCell(col++, beam.Name);
            row.AddCell(col++, ResultCase(check));
            row.AddCell(col++, Offset(check));
            row.AddCell(col++, check.Unity.SpecReference);
            // Demand and capacity go in as raw numbers; the MOMENT_UNIT given to these columns
            // sets how they are shown.
            row.AddCell(col++, check.Unity.Demand);
            row.AddCell(col++, check.Unity.Capacity);
            row.AddCell(col++, check.Unity.Ratio);
            row.AddCell(col++, Details(check));
        }
    }
}
