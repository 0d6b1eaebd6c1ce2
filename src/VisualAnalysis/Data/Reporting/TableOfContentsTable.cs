/*
 * Builds a single-cell report table that lists, one indented title per line, every other table
 * included in the report, or "None" when there are no others. It is offered for every project, and
 * a test-only generation pass succeeds without building any rows.
 */
using System;
using System.Text;

using IXRARIX.Data.Report;

namespace IXRARIX.VisualAnalysis.Data.Reporting
{
    /// <summary>
    /// A specialized <see cref="VAReportTable"/> that lists the other tables included in the report.
    /// </summary>
    public class TableOfContentsTable : VAReportTable
    {
        /// <summary>
        /// Creates a new <see cref="TableOfContentsTable"/>.
        /// </summary>
        public TableOfContentsTable() : base("Table of Contents", TableGroup.Project, false)
        {
            // One column with headers hidden, so only the list text appears.
            AddTableColumn("Table of Contents", true, false);
            ResetTableDefaults();
            ShowColumnHeaders = false;
        }
        /// <inheritdoc/>
        public override string Description 
        { 
            get { return "Provides a list of the tables currently in the report."; }
        }

        /// <inheritdoc/>
        public override ReportTable CloneDefault()
        {
            return new TableOfContentsTable();
        }

        /// <inheritdoc/>
        public override Type DataType
        {
            get { return typeof(string); }
        }

        /// <inheritdoc/>
        protected override bool GenerateTable(IVATextReport report, bool testOnly)
        {
            // Confirms the table can be generated but adds no row.
            if (testOnly)
                return true;

            var list = new StringBuilder();
            // Skips this table itself by reference, so the contents never list themselves.
            foreach (var table in report.IncludedTables)
                if (table != this)
                    list.AppendLine("     " + table.Title);
            // Still empty when this is the only included table, which yields "     None".
            if (list.Length == 0)
                list.AppendLine("     None");
            // The whole list goes into column 0 of one new row.
            AddRow().AddCell(0, list.ToString());
            return true;
        }

        /// <inheritdoc/>
        public override bool IsAvailableForProject(IReadOnlyVAProject project)
        {
            return true;
        }
    }
}
