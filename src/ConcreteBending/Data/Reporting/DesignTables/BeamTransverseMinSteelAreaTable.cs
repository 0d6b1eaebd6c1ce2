/*
 * Reports beam transverse minimum steel area checks, one row per check, setting the required Av/s
 * against the provided Av/s. Helpers come from BeamDesignTable. This class narrows the base check
 * filter to CheckType.MinTransArea and writes each check's unity result into the eight columns
 * from the constructor.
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
    public class BeamTransverseMinSteelAreaTable : BeamDesignTable
    {
        public const string TitleString = "Beam Transverse Min. Steel Area";

        // --------------------------------------------------------
        #region Constructors

        public BeamTransverseMinSteelAreaTable()
            : base(TitleString, false)
        {
            AddTableColumn("Beam", true, false);
            AddTableColumn("Result Case", true, false);
            AddTableColumn("Offset", ETUnit.LENGTH_LARGE_UNIT, true, false);
            AddTableColumn("Reference", true, false);
            // Av/s is an area divided by a spacing, so the result is a length, which is why both
            // columns use LENGTH_SMALL_UNIT rather than an area unit. AddRow puts Unity.Demand
            // here and Unity.Capacity in the next column.
            AddTableColumn("Av/s Required", ETUnit.LENGTH_SMALL_UNIT, true, false);
            AddTableColumn("Av/s Provided", ETUnit.LENGTH_SMALL_UNIT, true, false);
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
            get { return "Displays beam transverse minimum steel area design checks."; }
        }

        #endregion

        // --------------------------------------------------------
        #region Public Methods

        public override ReportTable CloneDefault()
        {
            return new BeamTransverseMinSteelAreaTable();
        }

        #endregion
        
        // --------------------------------------------------------
        #region Protected Methods
        
        protected override IEnumerable<CheckResult> FilteredChecks(DesignMember beam, HashSet<int> filteredCases)
        {
            // Calls the base overload with CheckType.MinTransArea, so the rows hold only those
            // checks for this beam and the filtered cases.
            return FilteredChecks(beam, filteredCases, CheckType.MinTransArea);
        }

        protected override void AddRow(DesignMember beam, CheckResult check)
        {
            // Each check is its own row attached to the beam. Cell indices 0 to 7 must stay in
            // step with the column order, or values land under the wrong headers.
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
