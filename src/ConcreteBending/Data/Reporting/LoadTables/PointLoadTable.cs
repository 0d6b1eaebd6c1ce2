/*
 * Builds the "Point Loads" table, with one row per node load for each service case in the report.
 * GenerateTable applies no filtering: every load from report.NodeLoads(sc) becomes a row, with
 * cells in the constructor's column order. IsAvailableForProject reports true as soon as any
 * project service case holds a node load.
 */
using System;
using System.Linq;
using IXRARIX.ConcreteBending.Data.Loads;
using IXRARIX.ConcreteBending.Data.Structure;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Units;
using IXRARIX.Data.Report;

namespace IXRARIX.ConcreteBending.Data.Reporting.LoadTables
{
    internal class PointLoadTable : BaseReportTable
    {
        #region Constants

        public const string TitleString = "Point Loads";

        #endregion Constants

        #region Initialization

        public PointLoadTable()
            : base(TitleString, TableGroup.Loads, true)
        {
            // Five columns are addressed positionally by the cell counter in GenerateTable.
            AddTableColumn("Load Point", true, false);
            AddTableColumn("Service Case", true, false);
            AddTableColumn("Axial", ETUnit.FORCE_UNIT, true, false);
            AddTableColumn("Moment X", ETUnit.MOMENT_UNIT, true, false);
            AddTableColumn("Moment Y", ETUnit.MOMENT_UNIT, true, false);
            ResetTableDefaults();
        }

        #endregion Initialization

        #region Properties

        public override String Description
        {
            get { return "Displays one row per nodal load in each reported load case, with input information."; }
        }

        #endregion Properties

        #region Methods

        public override ReportTable CloneDefault()
        {
            return new PointLoadTable();
        }

        public override Type DataType
        {
            get { return typeof(PointLoad); }
        }

        protected override Boolean GenerateTable(IProgramTextReport report, Boolean testOnly)
        {
            Boolean hasData = false;
            foreach (var sc in report.ServiceCases)
            {
                // Every node load counts; nothing is skipped by type or element.
                foreach (var pl in report.NodeLoads(sc))
                {
                    hasData = true;
                    // Test mode returns true on the first node load without adding rows.
                    if (testOnly) return true;

                    TableRow r = AddRow(pl);
                    int cell = 0;
                    // The "Load Point" column shows the name of the element the load is attached
                    // to.
                    r.AddCell(cell++, pl.Element.Name);
                    r.AddCell(cell++, sc.Name);
                    // Fz fills the "Axial" column in force units, and Mx and My fill the two
                    // moment columns.
                    r.AddCell(cell++, pl.Fz);
                    r.AddCell(cell++, pl.Mx);
                    r.AddCell(cell, pl.My);
                }
            }
            return hasData;
        }

        public override Boolean IsAvailableForProject(IReadOnlyProject project)
        {
            // This checks the project's service cases, while GenerateTable reads the report's.
            return project.ServiceCases.Any(sc => sc.NodeLoads.Any());
        }
        #endregion Methods
    }
}
