/*
 * Tabulates member local forces for beams. For every result case in the report and every member
 * result whose object is one of the report's beams, it writes one row at each of a fixed number of
 * evenly spaced locations along the member. Each row gives the offset from the start and the
 * axial, shear, moment and torsion values taken at that fraction of the length.
 */
using System;
using System.Linq;
using IXRARIX.ConcreteBending.Data.Results;
using IXRARIX.ConcreteBending.Data.Structure;
using IXRARIX.Data;
using IXRARIX.Data.Report;
using IXRARIX.Core.Engineering.Results;
using IXRARIX.Core.Units;

namespace IXRARIX.ConcreteBending.Data.Reporting.ResultTables
{
    class BeamForcesTable : BaseReportTable
    {
        public const string TitleString = "Beam Forces";

        public BeamForcesTable()
            : base(TitleString, TableGroup.Results, true)
        {
            AddTableColumn("Beam", true, false);
            AddTableColumn("Result Case", true, false);
            AddTableColumn("Offset", ETUnit.LENGTH_LARGE_UNIT, true, false);
            AddTableColumn("Axial", ETUnit.FORCE_UNIT, true, true);
            AddTableColumn("Shear", ETUnit.FORCE_UNIT, true, true);
            AddTableColumn("Moment", ETUnit.MOMENT_UNIT, true, true);
            AddTableColumn("Torsion", ETUnit.MOMENT_UNIT, false, true);
            ResetTableDefaults();
        }

        public override string Description
        {
            get { return "Displays many rows per beam (at offsets along length), per result case with member local forces."; }
        }

        public override ReportTable CloneDefault()
        {
            return new BeamForcesTable();
        }

        public override Type DataType
        {
            get { return typeof(Beam); }
        }

        public override bool UsesMemberResultLocations
        {
            get { return true; }
        }
        
        protected override bool GenerateTable(IProgramTextReport report, bool testOnly)
        {
            bool lSuccess = false;
            var lModel = report.Beams;
            foreach (var rc in report.ResultCases)
            {
                foreach (var result in rc.MemberResults)
                {
                    // Member results for objects outside the report's beam selection are skipped.
                    if (report.Beams.Contains(result.DataObject))
                    {
                        for (int i = 0; i < MemberResultLocations; i++)
                        {
                            // In test mode the first matching location is enough to report that
                            // the table has content.
                            if (testOnly)
                                return true;

                            // The location index becomes a fraction of the length from 0 to 1;
                            // with five locations the ratios are 0, 0.25, 0.5, 0.75 and 1, so both
                            // ends are included.
                            GenerateRow(rc.FullName, result, ((double)i) / (MemberResultLocations - 1));
                            lSuccess = true;
                        }
                    }
                }
            }
            return lSuccess;
        }

        private void GenerateRow(string rcName, MemberResult result, double ratio)
        {
            var lRow = AddRow(result.ModelObject);
            var i = 0;
            lRow.AddCell(i++, result.MemberName);
            lRow.AddCell(i++, rcName);
            // The offset is the member length scaled by the ratio, so a beam of length 10 at ratio
            // 0.25 shows 2.5.
            lRow.AddCell(i++, result.ModelObject.Length * ratio);
            // Fx, Vy, Mz and Mx fill the axial, shear, moment and torsion columns in that order.
            lRow.AddCell(i++, result.ValueAtRatio(MemberForce.Fx, ratio));
            lRow.AddCell(i++, result.ValueAtRatio(MemberForce.Vy, ratio));
            lRow.AddCell(i++, result.ValueAtRatio(MemberForce.Mz, ratio));
            lRow.AddCell(i++, result.ValueAtRatio(MemberForce.Mx, ratio));
        }

        public override bool IsAvailableForProject(IReadOnlyProject project)
        {
            // The table is offered when any of the project's result cases has at least one member
            // result; whether the member is a beam is checked only while generating.
            return project.Results.Any(rc => rc.MemberResults.Any());
        }
    }
}
