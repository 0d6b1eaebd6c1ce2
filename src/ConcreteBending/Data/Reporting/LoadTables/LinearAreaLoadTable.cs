/*
 * Builds the "Area Linear Loads" table, with one row per non-uniform area load in each service
 * case of the report. It and UniformAreaLoadTable both report AreaLoad data and split the loads on
 * PressureLoadType: this table takes every value other than Uniform, and the other takes Uniform.
 * Each area load therefore appears in exactly one of the two. The constructor's eleven columns are
 * filled positionally by GenerateTable, and IsAvailableForProject applies the same filter across
 * the project's service cases.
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
    internal class LinearAreaLoadTable : BaseReportTable
    {
        #region Constants

        public const string TitleString = "Area Linear Loads";

        #endregion Constants

        #region Initialization

        public LinearAreaLoadTable()
            : base(TitleString, TableGroup.Loads, true)
        {
            // Column order here defines the cell indices 0 to 10 used in GenerateTable.
            AddTableColumn("Service Case", true, false);
            AddTableColumn("Center", true, false);
            AddTableColumn("Type", true, false);
            AddTableColumn("Direction", true, false);            
            AddTableColumn("Start", ETUnit.LENGTH_LARGE_UNIT, true, false);
            AddTableColumn("End", ETUnit.LENGTH_LARGE_UNIT, true, false);
            AddTableColumn("Start Pressure", ETUnit.PRESSURE_UNIT, true, false);
            AddTableColumn("End Pressure", ETUnit.PRESSURE_UNIT, true, false);
            AddTableColumn("Moment X", ETUnit.MOMENT_UNIT, true, false);
            AddTableColumn("Moment Y", ETUnit.MOMENT_UNIT, true, false);
            AddTableColumn("Load Area", ETUnit.AREA_LARGE_UNIT, true, false);
            ResetTableDefaults();
        }

        #endregion Initialization

        #region Properties

        public override String Description
        {
            get { return "Displays one row area linear load in each reported load case, with input information."; }
        }

        #endregion Properties

        #region Methods

        public override ReportTable CloneDefault()
        {
            return new LinearAreaLoadTable();
        }

        public override Type DataType
        {
            get { return typeof(AreaLoad); }
        }

        protected override Boolean GenerateTable(IProgramTextReport report, Boolean testOnly)
        {
            Boolean hasData = false;
            foreach (var sc in report.ServiceCases)
            {
                foreach (var al in report.AreaLoads(sc))
                {
                    // Uniform loads are left to UniformAreaLoadTable.
                    if (al.PressureLoadType == AreaLoad.PressureType.Uniform) continue;

                    hasData = true;
                    // Test mode returns true on the first non-uniform load, before any row is
                    // added.
                    if (testOnly) return true;

                    TableRow r = AddRow(al);
                    int cell = 0;
                    r.AddCell(cell++, sc.Name);
                    r.AddCell(cell++, al.Center.Print());
                    r.AddCell(cell++, al.Type.ToString());
                    // Only LinearX is labelled "Linear in X"; every other non-uniform
                    // PressureLoadType, LinearY included, is labelled "Linear in Y".
                    if (al.PressureLoadType == AreaLoad.PressureType.LinearX)
                    {
                        r.AddCell(cell++, "Linear in X");
                    }
                    else
                    {
                        r.AddCell(cell++, "Linear in Y");
                    }
                    // These four cells line up with the Start, End, Start Pressure and End
                    // Pressure columns and take the units declared in the constructor.
                    r.AddCell(cell++, al.Start);
                    r.AddCell(cell++, al.End);
                    r.AddCell(cell++, al.StartPressure);
                    r.AddCell(cell++, al.EndPressure);
                    r.AddCell(cell++, al.Mx);
                    r.AddCell(cell++, al.My);
                    // The last cell, at index 10, uses cell without incrementing it.
                    r.AddCell(cell, al.LoadArea);
                }
            }
            return hasData;
        }

        public override Boolean IsAvailableForProject(IReadOnlyProject project)
        {
            // This is the same non-Uniform test GenerateTable uses, so availability matches
            // whether any row could be produced from the project's cases.
            return project.ServiceCases.Any(sc => sc.AreaLoads.Any(al => al.PressureLoadType != AreaLoad.PressureType.Uniform));
        }
        #endregion Methods
    }
}
