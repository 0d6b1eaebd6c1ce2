/*
 * Report table that lists one row per connection design group, giving its name, type, design
 * status, count and whether seismic overstrength is used. The constructor defines the columns, and
 * GenerateTable fills the cells for each group in the report in that same column order.
 */
using System.Linq;
using IXRARIX.Data.Report;
using IXRARIX.VisualAnalysis.Data.Design.Connections;

namespace IXRARIX.VisualAnalysis.Data.Reporting
{
    internal class ConnectionGroupTable : VAReportTable
    {
        public const string TITLE = "Connection Groups";

        /// <summary>
        /// Constructor
        /// </summary>
        public ConnectionGroupTable() :
            base(TITLE, TableGroup.Design, true)
        {

            //Build Columns
            AddTableColumn("Name", true, false);
            AddTableColumn("Type", true, false);
            AddTableColumn("Design Status", true, false);
            AddTableColumn("Count", true, true);
            AddTableColumn("Overstrength", false, false);
            ResetTableDefaults();

        }

        protected override bool NeedsDesign => true;

        /// <summary>
        /// Description
        /// </summary>
        public override string Description => 
            "Displays one row for each connection design group in the project";

        /// <summary>
        /// Clones the default version of this Table
        /// </summary>
        /// <returns>Cloned Table</returns>
        public override ReportTable CloneDefault()
        {
            return new ConnectionGroupTable();
        }

        public override System.Type DataType
        {
            get { return typeof(int); }
        }

        protected override bool GenerateTable(IVATextReport report, bool testOnly)
        {
            bool result = false;
            foreach (ConnectionGroup group  in report.ConnectionGroups)
            {
                // In test mode the first group is enough to show the table has content, so it
                // returns before building any rows; with no groups both modes return false.
                if (testOnly) return true;
                result = true;

                TableRow row = AddRow(group);
                // Cells are placed by an incrementing index, so their order must match the
                // AddTableColumn order in the constructor; adding a column means adding a cell at
                // the same position here.
                int col = 0;
                row.AddCell(col++,group.Name, "");
                row.AddCell(col++,group.ConnectionType.Name(), "");
                row.AddCell(col++,group.DesignStatus, "");
                row.AddCell(col++,group.Count, "");
                row.AddCell(col++,group.UseSeismicOverstrength ? "Overstrength" : "Normal", "");
            }
            return result;
        }

        public override bool IsAvailableForProject(IReadOnlyVAProject project)
        {
            return project.Design.ConnectionGroups.Any();
        }


    }
}
