/*
 * Builds the "Area Uniform Loads" report table, with one row for each area load whose magnitude
 * data is AreaLoad.Uniform in each case the report lists as loaded. Area loads with any other
 * magnitude data are skipped. Each row gives the area, the case, whether plates or members are
 * loaded, the direction, the field and corridor pressures, and the predefined load text, placed in
 * column order by a running cell index. With testOnly set, GenerateTable returns at the first
 * uniform load and adds no rows. IsAvailableForProject runs the same test over the project's load
 * manager.
 */
using IXRARIX.Core.Units;
using IXRARIX.Data.Report;
using IXRARIX.FEA.LoadGeneration;
using IXRARIX.VisualAnalysis.Data.Loads;
using System;
using System.Linq;

namespace IXRARIX.VisualAnalysis.Data.Reporting
{
    class UniformAreaLoadTable : VAReportTable
    {
        public UniformAreaLoadTable() : base("Area Uniform Loads", TableGroup.Loads, true)
        {
            AddTableColumn("Area", true);
            AddTableColumn("Service Case", true);
            AddTableColumn("Applied To", true);
            AddTableColumn("Direction", true);
            AddTableColumn("Uniform Pressure", ETUnit.PRESSURE_UNIT, true);
            AddTableColumn("Corridor Pressure", ETUnit.PRESSURE_UNIT, true);
            AddTableColumn("Predefined Load", true);
            ResetTableDefaults();
        }

        public override string Description
        {
            get { return "Displays one row area uniform load in each reported load case, with input information."; }
        }

        public override ReportTable CloneDefault()
        {
            // Returns a new instance with the constructor's seven default columns.
            return new UniformAreaLoadTable();
        }

        public override Type DataType
        {
            get { return typeof(AreaLoad); }
        }

        protected override bool GenerateTable(IVATextReport report, bool testOnly)
        {
            bool hadAny = false;

            foreach (var sCase in report.LoadedCases)
            {
                // generate report for all area loads in this case
                var sCaseLoads = report.AreaLoads(sCase);
                foreach (var l in sCaseLoads)
                {
                    // The type test comes before hadAny is set, so a case that holds only
                    // non-uniform area loads leaves hadAny false.
                    if(l.MagnitudeData is AreaLoad.Uniform)
                    {
                        hadAny = true;
                        if (testOnly)
                            return true; // just wanted to know if any data was there!

                        // The type test above guarantees u is not null here.
                        var u = (l.MagnitudeData as AreaLoad.Uniform);

                        var row = AddRow(l);
                        int cellNo = 0;
                        row.AddCell(cellNo++, l.Area.Name, "");
                        row.AddCell(cellNo++, sCase.Name, "");
                        // LoadPlates chooses the "Applied To" text. A value of false is reported
                        // as "Members".
                        if (l.LoadPlates)
                            row.AddCell(cellNo++, "Plates", "");
                        else
                            row.AddCell(cellNo++, "Members", "");
                        // The direction is printed together with the area's normal direction,
                        // which AreaLoadDirectionHelpers.Print takes as a second input.
                        row.AddCell(cellNo++, AreaLoadDirectionHelpers.Print(l.Direction, l.Area.NormalDirection), "");
                        row.AddCell(cellNo++, u.Field, "");
                        // When the area's corridor area is zero or negative, the Corridor Pressure
                        // cell gets NaN instead of u.Corridor. Both branches add a cell, so the
                        // last column stays at index 6.
                        if (l.Area.CorridorArea > 0.0)
                            row.AddCell(cellNo++, u.Corridor, "");
                        else
                            row.AddCell(cellNo++, double.NaN, "");

                        // Loads flagged as user loads show UserLoadHelper's formatted text. All
                        // other loads show "N.A.".
                        if (l.IsUserLoad)
                            row.AddCell(cellNo++, l.UserLoadHelper.Formatted(false, false), "");
                        else
                            row.AddCell(cellNo++, "N.A.", "");
                    }
                }
            }

            return hadAny;
        }

        public override bool IsAvailableForProject(IReadOnlyVAProject project)
        {
            // Only area loads whose magnitude data is AreaLoad.Uniform count, matching the filter
            // in GenerateTable. The check covers every loaded case in the project rather than the
            // report's list.
            return project.LoadManager.LoadedCases.SelectMany(lc => lc.AreaLoads).Select(al => al.MagnitudeData).OfType<AreaLoad.Uniform>().Any();
        }
    }
}
