/*
 * Lists member forces at evenly spaced points along each reported member, per result case, with
 * shears and bending moments turned into the member's geometric axes. GenerateTable walks each
 * case's member results, keeps those whose model object is in the report, and writes
 * MemberResultLocations rows for each. GenerateRow turns the ratio into an offset along the
 * length. It reads axial force and torsion directly and converts the shears and moments using the
 * section's principal angle.
 */
using System;
using System.Linq;
using IXRARIX.Core.Engineering.Results;
using IXRARIX.Core.Units;
using IXRARIX.Data.Report;
using IXRARIX.VisualAnalysis.Data.Results;
using ET = IXRARIX.Core.Units.ETUnit;

namespace IXRARIX.VisualAnalysis.Data.Reporting
{
    internal class MemberGeometricForcesTable : VAReportTable
    {
        #region Constructors

        public MemberGeometricForcesTable()
            : base("Member Geometric Forces", TableGroup.Results, true)
        {
            AddTableColumn("Member");
            AddTableColumn("Result Case");
            AddTableColumn("Offset", ET.LENGTH_SMALL_UNIT, true, false);
            // Axial holds Fx and Torsion holds Mx. The Vx, Vy, Mx and My headers hold the
            // geometric shears and moments, not the local components.
            AddTableColumn("Axial", ET.FORCE_UNIT, showByDefault: false);
            AddTableColumn("Vx", ET.FORCE_UNIT);
            AddTableColumn("Vy", ET.FORCE_UNIT);
            AddTableColumn("Torsion", ET.MOMENT_UNIT, showByDefault: false);
            AddTableColumn("Mx", ET.MOMENT_UNIT);
            AddTableColumn("My", ET.MOMENT_UNIT);

            ResetTableDefaults();

            ExtremeFilter = ExtremeFilter.ShowAllDefault;
        }

        #endregion

        #region Properties


        public override string Description
        {
            get { return "Displays many rows per member (at offsets along length), per result case with forces in the member's geometric coordinate system."; }
        }

        public override ReportTable CloneDefault() => new MemberGeometricForcesTable();
        public override Type DataType => typeof(MemberResult);


        #endregion

        #region Private Methods        

        protected override bool GenerateTable(IVATextReport report, bool testOnly)
        {
            var resultFound = false;
            // A set so each member result is checked against the report members by its
            // ModelObject.
            var members = report.Members.ToHashSet();

            foreach (var rc in report.ResultCasesWithRealResults)
            {
                foreach (var result in rc.MemberResults)
                {
                    if (members.Contains(result.ModelObject))
                    {
                        // With 5 locations, the ratios are 0, 0.25, 0.5, 0.75 and 1.
                        for (var i = 0; i < MemberResultLocations; i++)
                        {
                            // Checked inside the loop, so a test run reports true only when at
                            // least one row would be written.
                            if (testOnly) return true;

                            resultFound = true;

                            // The 1.0 forces floating division, so the last index gives a ratio of
                            // exactly 1.
                            GenerateRow(rc.FullName, result, i / (MemberResultLocations - 1.0));
                        }
                    }
                }
            }



            return resultFound;
        }

        private void GenerateRow(string rcName, MemberResult result, double ratio)
        {

            TableRow tableRow = AddRow(result);
            var col = 0;

            tableRow.AddCell(col++, result.MemberName);
            tableRow.AddCell(col++, rcName);

            // Unlike the end reactions table, the values below are read by offset along the length
            // rather than by ratio.
            var offset = result.ModelObject.Length * ratio;

            tableRow.AddCell(col++, offset);

            // The same angle feeds all four geometric conversions in this row.
            var angle = result.ModelObject.Section.PrincipalAngle;

            tableRow.AddCell(col++, result.ValueAtOffset(MemberForce.Fx, offset));
            tableRow.AddCell(col++, result.GeometricVx(offset, angle));
            tableRow.AddCell(col++, result.GeometricVy(offset, angle));
            tableRow.AddCell(col++, result.ValueAtOffset(MemberForce.Mx, offset));
            tableRow.AddCell(col++, result.GeometricMx(offset, angle));
            tableRow.AddCell(col++, result.GeometricMy(offset, angle));
        }

        #endregion

        /// <summary>
        /// Offered only when the model has at least one member.
        /// </summary>
        public override bool IsAvailableForProject(IReadOnlyVAProject project)
        {
            return project.Model.Members.Any();
        }

    }
}
