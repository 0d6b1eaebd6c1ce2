/*
 * Lists, for every result case with real results, two rows per member result whose name matches a
 * report member: one at ratio 0 for Node1 and one at ratio 1 for Node2. Each row shows the member,
 * the case, the node, the offset (member length times the ratio) and six force components read
 * with ValueAtRatio.
 */
using System;
using System.Linq;
using IXRARIX.Core.Engineering.Results;
using IXRARIX.Core.Units;
using IXRARIX.Data.Report;
using IXRARIX.VisualAnalysis.Data.Results;
using IXRARIX.VisualAnalysis.Data.Structure;
using ET = IXRARIX.Core.Units.ETUnit;

namespace IXRARIX.VisualAnalysis.Data.Reporting
{
    internal class MemberEndReactionsTable : VAReportTable
    {
        #region Constructors

        public MemberEndReactionsTable()
            : base("Member End Reactions", TableGroup.Results, false)
        {
            AddTableColumn("Member");
            AddTableColumn("Result Case");
            AddTableColumn("Node");
            AddTableColumn("Offset", ET.LENGTH_LARGE_UNIT, false, false);
            AddTableColumn("Fx", ET.FORCE_UNIT);
            AddTableColumn("Vy", ET.FORCE_UNIT);
            // Vz, Torsion and My start hidden, and the user can show them.
            AddTableColumn("Vz", ET.FORCE_UNIT, showByDefault: false);
            AddTableColumn("Torsion", ET.MOMENT_UNIT, showByDefault: false);
            AddTableColumn("My", ET.MOMENT_UNIT, showByDefault: false);
            AddTableColumn("Mz", ET.MOMENT_UNIT);

            ResetTableDefaults();

            ExtremeFilter = ExtremeFilter.ShowAllDefault;
        }

        #endregion

        #region Properties


        public override string Description
        {
            get { return "Displays two rows per member (one for each end), per result case, with member connection forces."; }
        }

        public override ReportTable CloneDefault() => new MemberEndReactionsTable();
        public override Type DataType => typeof(MemberResult);


        #endregion

        #region Private Methods        

        protected override bool GenerateTable(IVATextReport report, bool testOnly)
        {
            var resultFound = false;
            // Materialised once, because a name search runs against it for every member result.
            var members = report.Members.ToList();

            foreach (var rc in report.ResultCasesWithRealResults)
            {
                foreach (var result in rc.MemberResults)
                {
                    // Matched by name, so the first report member with that name is used.
                    var member = members.Where(x => x.Name == result.MemberName).FirstOrDefault();

                    if (member != null)
                    {
                        // Returns before any row is added, so a test run leaves the table empty.
                        if (testOnly) return true;

                        // Node1 pairs with ratio 0 and Node2 with ratio 1, so each node's name
                        // appears beside that end's forces.
                        GenerateRow(rc.FullName, result, member.Node1.Name, 0.0);
                        GenerateRow(rc.FullName, result, member.Node2.Name, 1.0);

                        resultFound = true;
                    }
                }

            }

            // False when no member result matched a report member by name.
            return resultFound;
        }

        private void GenerateRow(string rcName, MemberResult result, string nodeName, double ratio)
        {

            TableRow tableRow = AddRow(result);
            var col = 0;

            tableRow.AddCell(col++, result.MemberName);
            tableRow.AddCell(col++, rcName);
            tableRow.AddCell(col++, nodeName);

            // A 12 m member gives an offset of 0 at Node1 and 12 at Node2.
            var offset = result.ModelObject.Length * ratio;

            tableRow.AddCell(col++, offset);
            // Cells are written in header order, with the Mx value going under the Torsion header.
            tableRow.AddCell(col++, result.ValueAtRatio(MemberForce.Fx, ratio));
            tableRow.AddCell(col++, result.ValueAtRatio(MemberForce.Vy, ratio));
            tableRow.AddCell(col++, result.ValueAtRatio(MemberForce.Vz, ratio));
            tableRow.AddCell(col++, result.ValueAtRatio(MemberForce.Mx, ratio));
            tableRow.AddCell(col++, result.ValueAtRatio(MemberForce.My, ratio));
            tableRow.AddCell(col++, result.ValueAtRatio(MemberForce.Mz, ratio));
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
