/*
 * Builds the "Area Uniform Loads" table, with one row per area load whose PressureLoadType is
 * Uniform in each service case of the report. It is the counterpart of LinearAreaLoadTable, which
 * takes every other pressure type, so each area load appears in only one of the two. GenerateTable
 * fills the constructor's eight columns in order. Its placeholder text covers loads with no
 * specific slab or no center.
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
    internal class UniformAreaLoadTable : BaseReportTable
    {
        #region Constants

        public const string TitleString = "Area Uniform Loads";

        #endregion

        #region Initialization

        public UniformAreaLoadTable()
            : base(TitleString, TableGroup.Loads, true)
        {
            // Cell indices 0 to 7 in GenerateTable follow this column order.
            AddTableColumn("Slab", true, false);
            AddTableColumn("Service Case", true, false);
            AddTableColumn("Uniform Pressure", ETUnit.PRESSURE_UNIT, true, false);
            AddTableColumn("Moment-X", ETUnit.MOMENT_UNIT, true, false);
            AddTableColumn("Moment-Y", ETUnit.MOMENT_UNIT, true, false);
            AddTableColumn("Center", true, false);            
            AddTableColumn("Type", true, false);
            AddTableColumn("Load Area", ETUnit.AREA_LARGE_UNIT, true, false);
            ResetTableDefaults();
        }
        #endregion

        #region Properties

        public override String Description
        {
            get { return "Displays one row area uniform load in each reported load case, with input information."; }
        }
        #endregion

        #region Methods

        public override ReportTable CloneDefault()
        {
            return new UniformAreaLoadTable();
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
                    // Non-uniform loads are left to LinearAreaLoadTable.
                    if (al.PressureLoadType != AreaLoad.PressureType.Uniform) continue;

                    hasData = true;
                    // Test mode returns true at the first uniform load and adds no rows.
                    if (testOnly) return true;

                    TableRow r = AddRow(al);
                    int cell = 0;
                    // A slab name is shown only for an AreaSpecificLoad with a non-null Area. For
                    // example, a load of any other type prints "N.A." even if Area is set.
                    if (al.Type == AreaLoad.AreaLoadType.AreaSpecificLoad && al.Area != null)
                    {
                        r.AddCell(cell++, al.Area.Name);
                    }
                    else
                    {
                        r.AddCell(cell++, "N.A.");
                    }
                    r.AddCell(cell++, sc.Name);
                    // A uniform load's single pressure is read from StartPressure.
                    r.AddCell(cell++, al.StartPressure);
                    r.AddCell(cell++, al.Mx);
                    r.AddCell(cell++, al.My);
                    // A null Center prints "N.A." instead of calling Print.
                    if (al.Center != null)
                    {
                        r.AddCell(cell++, al.Center.Print());
                    }
                    else
                    {
                        r.AddCell(cell++, "N.A.");
                    }
                    // The type is shown through the AreaLoadTypeName lookup keyed by al.Type.
                    r.AddCell(cell++, al.AreaLoadTypeName[al.Type]);
                    r.AddCell(cell, al.LoadArea);
                }
            }
            return hasData;
        }

        public override bool IsAvailableForProject(IReadOnlyProject project)
        {
            // The Uniform test matches GenerateTable's filter, applied to the project's service
            // cases.
            return project.ServiceCases.Any(sc => sc.AreaLoads.Any(al => al.PressureLoadType == AreaLoad.PressureType.Uniform));
        }
        #endregion Methods
    }
}
