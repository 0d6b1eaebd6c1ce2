/*
 * Builds the foundations report table with three columns: name, thickness and gross area.
 * GenerateTable adds one row per foundation in the report, fills the cells by position, and
 * returns whether any row was added. With testOnly it returns true at the first foundation without
 * adding rows.
 */
using System.Linq;
using IXRARIX.Core.Units;
using IXRARIX.Data.Report;
using IXRARIX.VisualAnalysis.Data.Structure;

namespace IXRARIX.VisualAnalysis.Data.Reporting
{
    class FoundationTable: VAReportTable
    {
        public FoundationTable()
            : base("Foundations", TableGroup.Model, onlyShowWhenThereIsData: true)
        {
            AddTableColumn("Name", ensurePresence: true);
            AddTableColumn("Thickness", ETUnit.LENGTH_SMALL_UNIT);
            AddTableColumn("Gross Area", ETUnit.AREA_LARGE_UNIT);
            ResetTableDefaults();
        }

        public override string Description => "Displays one row per foundation object with worthless properties."; // summary that describes the report's usage/purpose

        public override ReportTable CloneDefault()
        {
            return new FoundationTable(); // return a newly-created object
        }

        public override System.Type DataType
        {
            get { return typeof(Foundation); } // return the data type of the items displayed in this table
        }

        protected override bool GenerateTable(IVATextReport report, bool testOnly) // add required data to the table
        {
            bool tableHasData = false;
            // The cell order of name, thickness and gross area must match the three columns
            // declared in the constructor. An empty foundation list leaves tableHasData false, and
            // false is returned.
            foreach (Foundation f in report.Foundations)
            {
                if (testOnly == true)
                    return true;

                var row = AddRow(f);
                int col = 0;
                row.AddCell(col++, f.Name);
                row.AddCell(col++, f.Thickness);
                row.AddCell(col++, f.GrossArea);
                tableHasData = true;
            }

            return tableHasData;
        }

        public override bool IsAvailableForProject(IReadOnlyVAProject project)
        {
            return project.Model.Foundations.Any();
        }
    }
}
