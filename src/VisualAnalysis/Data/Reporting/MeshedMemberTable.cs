/*
 * Lists where members cross other objects, with one row per entry in the report's member mesh
 * results. Each entry carries a member ID and a crossing-object ID. GenerateTable resolves the
 * member ID to the member that owns the row, and looks up the crossing ID among members, then
 * plates, then nodes. IsAvailableForProject offers the table only when mesh results exist and
 * report crossings.
 */
using System.Linq;
using System;
using IXRARIX.Core.Engineering.MemberMesh;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;
using IXRARIX.Data.Report;
using IXRARIX.VisualAnalysis.Data.Structure;

namespace IXRARIX.VisualAnalysis.Data.Reporting
{
    // Displays information about where members cross other members, plates or nodes
    public class MeshedMemberTable : VAReportTable
    {
        public MeshedMemberTable()
            : base("Member Crossings", TableGroup.Model, onlyShowWhenThereIsData: false)
        {
            AddTableColumn("Member", ensurePresence: true);
            AddTableColumn("Location", ensurePresence: true);
            AddTableColumn("Crossing Type", ensurePresence: true);
            AddTableColumn("Crossing Item", ensurePresence: true);
            ResetTableDefaults();
        }

        public override string Description => "Displays one row per member crossing with properties.";

        public override ReportTable CloneDefault()
        {
            return new MeshedMemberTable();
        }

        public override Type DataType
        {
            get { return typeof(MemberMeshResult.MemberMeshItem); }
        }

        protected override bool GenerateTable(IVATextReport report, bool testOnly)
        {
            bool tableHasData = false;

            foreach (MemberMeshResult.MemberMeshItem item in report.MemberMeshResults)
            {
                // Test mode returns true at the first mesh entry, before the member lookup. It can
                // therefore report data even when every entry would later be skipped.
                if (testOnly)
                    return true;

                // An entry whose member ID matches no report member is skipped without a row and
                // does not count toward tableHasData. Each lookup is a linear search made once per
                // entry.
                Member m = report.Members.FirstOrDefault(mem => mem.ID == item.MemberID);
                if (m == null)
                    continue;

                var row = AddRow(m);
                int col = 0;

                row.AddCell(col++, m.Name);
                row.AddCell(col++, item.Location.Print());

                // determine crossing object type/name
                string crossType = "Invalid";
                string crossItemName = "Invalid";

                // The crossing ID is tried against members first, then plates, then nodes, and the
                // first match wins. If nothing matches, both cells keep "Invalid" and the row is
                // still added.
                var crossedMember = report.Members.FirstOrDefault(mem => mem.ID == item.CrossingObjectID);
                if (crossedMember != null)
                {
                    crossType = "Member";
                    crossItemName = crossedMember.Name;
                }
                else
                {
                    var plate = report.AllPlates.FirstOrDefault(p => p.ID == item.CrossingObjectID);
                    if (plate != null)
                    {
                        crossType = "Plate";
                        crossItemName = plate.Name;
                    }
                    else
                    {
                        var node = report.AllNodes.FirstOrDefault(n => n.ID == item.CrossingObjectID);
                        if (node != null)
                        {
                            crossType = "Node";
                            crossItemName = node.Name;
                        }
                    }
                }

                row.AddCell(col++, crossType);
                row.AddCell(col++, crossItemName);

                tableHasData = true;
            }

            return tableHasData;
        }

        public override bool IsAvailableForProject(IReadOnlyVAProject project)
        {
            return project.MemberMeshResults != null && project.MemberMeshResults.HasCrossings;
        }
    }
}
