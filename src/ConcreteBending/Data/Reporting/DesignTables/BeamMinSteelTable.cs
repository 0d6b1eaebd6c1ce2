/*
 * Reports beam flexural minimum-steel design checks, one row per check, setting the minimum steel
 * area against the area provided. The base BeamDesignTable supplies the shared helpers. This class
 * narrows the base check filter to CheckType.MinLongSteel and lays out each check's unity result
 * in the eight columns set up in the constructor.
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
    public class BeamMinSteelTable : BeamDesignTable
    {
        public const string TitleString = "Beam Flexural Minimum Steel";

        // --------------------------------------------------------
        #region Constructors

        public BeamMinSteelTable()
            : base(TitleString, false)
        {
            // AddRow fills cells by index in this column order, so Demand lands under As Minimum,
            // Capacity under As Provided and Ratio under Unity. Any column change must be mirrored
            // there.
            AddTableColumn("Beam", true, false);
            AddTableColumn("Result Case", true, false);
            AddTableColumn("Offset", ETUnit.LENGTH_LARGE_UNIT, true, false);
            AddTableColumn("Reference", true, false);
            AddTableColumn("As Minimum", ETUnit.AREA_SMALL_UNIT, true, false);
            AddTableColumn("As Provided", ETUnit.AREA_SMALL_UNIT, true, false);
            AddTableColumn("Unity", ETUnit.UNITLESS_UNIT, true, true);
            AddTableColumn("Details", true, false);
            
            ResetTableDefaults();
            ExtremeFilter = ExtremeFilter.UnityDefault;
        }

        #endregion

        // --------------------------------------------------------
        #region Public Methods

        public override ReportTable CloneDefault()
        {
            return new BeamMinSteelTable();
        }

        #endregion

        #region Public Properties

        public override string Description
        {
            get { return "Displays beam minimum flexural steel (As minimum vs As provided) design checks."; }
        }

        #endregion

        // --------------------------------------------------------
        #region Protected Methods

        protected override IEnumerable<CheckResult> FilteredChecks(DesignMember beam, HashSet<int> filteredCases)
        {
            // Passes the same beam and filtered case set to the base overload and fixes the check
            // type, so only MinLongSteel checks reach AddRow.
            return FilteredChecks(beam, filteredCases, CheckType.MinLongSteel);
        }

        protected override void AddRow(DesignMember beam, CheckResult check)
        {
            // Each check becomes its own row attached to the beam, with cells 0 to 7 filled in the
            // constructor's column order.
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
