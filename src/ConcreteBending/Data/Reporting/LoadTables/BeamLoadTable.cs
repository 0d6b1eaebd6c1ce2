/*
 * Builds the "Beam Loads" report table, with one row for each member load that sits on a beam,
 * repeated for each service case the report covers. The constructor fixes five columns, and
 * GenerateTable must fill its cells in that same order. GenerateTable walks report.ServiceCases
 * and keeps only the loads from report.MemberLoads(sc) whose Element is in report.Beams.
 * IsAvailableForProject answers from the project rather than the report, so the two can disagree.
 */
using System;
using System.Linq;
using IXRARIX.ConcreteBending.Data.Loads;
using IXRARIX.ConcreteBending.Data.Structure;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Units;
using IXRARIX.Core.Engineering;
using IXRARIX.Data.Report;

namespace IXRARIX.ConcreteBending.Data.Reporting.LoadTables
{
    internal class BeamLoadTable : BaseReportTable
    {
        #region Constants

        public const string TitleString = "Beam Loads";

        #endregion Constants

        #region Initialization

        public BeamLoadTable()
            : base(TitleString, TableGroup.Loads, true)
        {
            // Columns are addressed by position, so this order must match the cell index sequence
            // in GenerateTable.
            AddTableColumn("Beam", true, false);
            AddTableColumn("Service Case", true, false);
            AddTableColumn("Force Z", ETUnit.FORCE_UNIT, true, false);
            AddTableColumn("Moment X", ETUnit.MOMENT_UNIT, true, false);
            AddTableColumn("Moment Y", ETUnit.MOMENT_UNIT, true, false);
            ResetTableDefaults();
        }

        #endregion Initialization

        #region Properties

        public override String Description
        {
            get { return "Displays one row per beam load in each reported load case, with input information."; }
        }

        #endregion Properties

        #region Methods

        public override ReportTable CloneDefault()
        {
            return new BeamLoadTable();
        }

        public override Type DataType
        {
            get { return typeof(MemberLoad); }
        }

        protected override Boolean GenerateTable(IProgramTextReport report, Boolean testOnly)
        {
            Boolean hasData = false;
            foreach (var sc in report.ServiceCases)
            {
                // Loads qualify only by membership in report.Beams, so a load on a member the
                // report does not list is skipped.
                foreach (var ml in (from ml in report.MemberLoads(sc) where report.Beams.Contains(ml.Element) select ml))
                {
                    hasData = true;
                    // In test mode the first qualifying load ends the scan with true, and no rows
                    // are added.
                    if (testOnly) return true;
                    TableRow r = AddRow(ml);
                    int cell = 0;
                    // A second lookup fetches the beam's name; "Undef." is printed when no beam
                    // matches with ==.
                    Member c = report.Beams.FirstOrDefault(b => b == ml.Element);
                    r.AddCell(cell++, (c != null) ? c.Name : "Undef.");
                    r.AddCell(cell++, sc.Name);
                    // The resultants about DZ, RX and RY fill the Force Z, Moment X and Moment Y
                    // columns; the last cell leaves the index unincremented.
                    r.AddCell(cell++, ml.Resultant(GlobalDOF.DZ));
                    r.AddCell(cell++, ml.Resultant(GlobalDOF.RX));
                    r.AddCell(cell, ml.Resultant(GlobalDOF.RY));
                }
            }
            return hasData;
        }

        public override Boolean IsAvailableForProject(IReadOnlyProject project)
        {
            if (project.ServiceCases.Any())
            {
                foreach (ServiceCase sc in project.ServiceCases)
                {
                    // This checks Element.Source rather than report membership, so the table can
                    // be offered while a report's beam list yields no rows.
                    if (sc.MemberLoads.Any(ml => ml.Element.Source == MemberSource.Beam)) return true;
                }
            }
            return false;
        }
        #endregion Methods
    }
}
