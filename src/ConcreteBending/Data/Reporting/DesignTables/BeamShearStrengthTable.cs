/*
 * Reports beam shear strength checks, one row per check, setting the demand Vu against the
 * capacity ϕVn. The class inherits its helpers from BeamDesignTable. It restricts the base check
 * filter to CheckType.StrongShear and writes each check's unity values into the eight columns
 * declared in the constructor.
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
    public class BeamShearStrengthTable : BeamDesignTable
    {
        public const string TitleString = "Beam Shear Strength";

        // --------------------------------------------------------
        #region Constructors

        public BeamShearStrengthTable()
            : base(TitleString, false)
        {
            // Order matters: AddRow writes cells by index, putting Unity.Demand under Vu,
            // Unity.Capacity under ϕVn and Unity.Ratio under Unity.
            AddTableColumn("Beam", true, false);
            AddTableColumn("Result Case", true, false);
            AddTableColumn("Offset", ETUnit.LENGTH_LARGE_UNIT, true, false);
            AddTableColumn("Reference", true, false);
            AddTableColumn("Vu", ETUnit.FORCE_UNIT, true, false);
            AddTableColumn("ϕVn", ETUnit.FORCE_UNIT, true, false);
            AddTableColumn("Unity", ETUnit.UNITLESS_UNIT, true, true);
            AddTableColumn("Details", true, false);

            ResetTableDefaults();
            ExtremeFilter = ExtremeFilter.UnityDefault;
        }

        #endregion

        #region Public Methods

        public override ReportTable CloneDefault()
        {
            return new BeamShearStrengthTable();
        }

        #endregion

        #region Public Properties

        public override string Description
        {
            get { return "Displays beam shear strength (ϕVn vs Vu) design checks."; }
        }

        #endregion

        // --------------------------------------------------------
        #region Protected Methods

        protected override IEnumerable<CheckResult> FilteredChecks(DesignMember beam, HashSet<int> filteredCases)
        {
            // Delegates to the base overload with CheckType.StrongShear, so this table sees only
            // those checks for the given beam and cases.
            return FilteredChecks(beam, filteredCases, CheckType.StrongShear);
        }

        protected override void AddRow(DesignMember beam, CheckResult check)
        {
            // One row per check, parented to the beam. The cell indices 0 to 7 must keep matching
            // the column list.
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
