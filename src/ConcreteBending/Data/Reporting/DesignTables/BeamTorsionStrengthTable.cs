/*
 * Reports beam torsional strength checks, one row per check, setting the demand Tu against the
 * capacity ϕTn in moment units. BeamDesignTable provides the shared helpers. This class limits the
 * base check filter to CheckType.Torsion and fills each row from the check's unity result in the
 * constructor's eight-column order.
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
    public class BeamTorsionStrengthTable : BeamDesignTable
    {
        public const string TitleString = "Beam Torsional Strength";

        // --------------------------------------------------------
        #region Constructors

        public BeamTorsionStrengthTable()
            : base(TitleString, false)
        {
            // AddRow relies on this order when it writes cells by index: Unity.Demand goes to Tu,
            // Unity.Capacity to ϕTn and Unity.Ratio to Unity.
            AddTableColumn("Beam", true, false);
            AddTableColumn("Result Case", true, false);
            AddTableColumn("Offset", ETUnit.LENGTH_LARGE_UNIT, true, false);
            AddTableColumn("Reference", true, false);
            AddTableColumn("Tu", ETUnit.MOMENT_UNIT, true, false);
            AddTableColumn("ϕTn", ETUnit.MOMENT_UNIT, true, false);
            AddTableColumn("Unity", ETUnit.UNITLESS_UNIT, true, true);
            AddTableColumn("Details", true, false);

            ResetTableDefaults();
            ExtremeFilter = ExtremeFilter.UnityDefault;
        }

        #endregion

        #region Public Properties

        public override string Description
        {
            get { return "Displays beam trosional (ϕTn vs. Tu) design checks."; }
        }

        #endregion

        #region Public Methods

        public override ReportTable CloneDefault()
        {
            return new BeamTorsionStrengthTable();
        }

        #endregion

        // --------------------------------------------------------
        #region Protected Methods

        protected override IEnumerable<CheckResult> FilteredChecks(DesignMember beam, HashSet<int> filteredCases)
        {
            // Hands the beam and filtered case set to the base overload with CheckType.Torsion, so
            // no other check type reaches AddRow.
            return FilteredChecks(beam, filteredCases, CheckType.Torsion);
        }

        protected override void AddRow(DesignMember beam, CheckResult check)
        {
            // Each torsion check gets its own row under the beam. Cells 0 to 7 line up with the
            // columns declared above.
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
