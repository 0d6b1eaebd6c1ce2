/*
 * Reports beam transverse minimum steel spacing checks, one row per check, setting the spacing
 * used against the maximum permitted spacing. BeamDesignTable supplies the shared helpers. This
 * class restricts the base check filter to CheckType.MinTransSpacing and lays out each check's
 * unity values in the eight columns built in the constructor.
 */
using System.Collections.Generic;
using IXRARIX.ConcreteBending.Data.Design.Beams;
using IXRARIX.ConcreteBending.Data.Reporting;
using IXRARIX.ConcreteBending.Data.Results;
using IXRARIX.Core.Units;
using IXRARIX.Data.Report;
using IXRARIX.Design.Members.Results;

namespace IXRARIX.ConcreteBending.Data.Reporting.DesignTables
{
    public class BeamTransverseMinSteelSpacingTable : BeamDesignTable
    {
        public const string TitleString = "Beam Transverse Min. Steel Spacing";

        // --------------------------------------------------------
        #region Constructors

        public BeamTransverseMinSteelSpacingTable()
            : base(TitleString, false)
        {
            AddTableColumn("Beam", true, false);
            AddTableColumn("Result Case", true, false);
            AddTableColumn("Offset", ETUnit.LENGTH_LARGE_UNIT, true, false);
            AddTableColumn("Reference", true, false);
            // Here the spacing is the unity Demand and the maximum permitted spacing is the unity
            // Capacity. AddRow writes them by index in this order, then the Ratio under Unity.
            AddTableColumn("Spacing", ETUnit.LENGTH_SMALL_UNIT, true, false);
            AddTableColumn("Maximum Permitted Spacing", ETUnit.LENGTH_SMALL_UNIT, true, false);
            AddTableColumn("Unity", ETUnit.UNITLESS_UNIT, true, true);
            AddTableColumn("Details", true, false);

            ResetTableDefaults();
            ExtremeFilter = ExtremeFilter.UnityDefault;
        }

        #endregion

        // --------------------------------------------------------
        #region Public Properties

        public override string Description
        {
            get { return "Displays beam transverse minimum steel spacing design checks."; }
        }

        #endregion

        #region Public Methods

        public override ReportTable CloneDefault()
        {
            return new BeamTransverseMinSteelSpacingTable();
        }

        #endregion
        
        // --------------------------------------------------------
        #region Protected Methods

        protected override IEnumerable<CheckResult> FilteredChecks(DesignMember beam, HashSet<int> filteredCases)
        {
            // Routes to the base overload with CheckType.MinTransSpacing, so only spacing checks
            // for this beam and the filtered cases are listed.
            return FilteredChecks(beam, filteredCases, CheckType.MinTransSpacing);
        }

        protected override void AddRow(DesignMember beam, CheckResult check)
        {
            // Each spacing check becomes its own row under the beam, with cells 0 to 7 filled in
            // the same order as the columns.
            var row = AddRow(beam);

            int cell = 0;
            row.AddCell(cell++, beam.Name);
            row.AddCell(cell++, ResultCase(check));
            row.AddCell(cell++, Offset(check));
            row.AddCell(cell++, check.Unity.SpecReference);
            row.AddCell(cell++, check.Unity.Demand);
            row.AddCell(cell++, check.Unity.Capacity);
            row.AddCell(cell++, check.Unity.Ratio);
            row.AddCell(cell++, Details(check));
        }

        #endregion
    }
}
