/*
 * Lists each vertex in the report with its name and its X and Y coordinates in the large length
 * unit. In test mode it returns true at the first vertex without adding a row. The table is
 * offered only when the project has vertices.
 */
using System;
using System.Linq;
using IXRARIX.Data.Report;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Units;
using IXRARIX.Core.Utility;
using IXRARIX.ConcreteBending.Data.Structure;

namespace IXRARIX.ConcreteBending.Data.Reporting.ModelTables
{
    internal class VertexTable : BaseReportTable
    {
        public const string TitleString = "Vertices";

        public VertexTable()
            : base(TitleString,TableGroup.Model, true)
        {
            AddTableColumn("Name", true);
            AddTableColumn("X", ETUnit.LENGTH_LARGE_UNIT, true);
            AddTableColumn("Y", ETUnit.LENGTH_LARGE_UNIT, true);
            ResetTableDefaults();
        }

        public override string Description
        {
            get {return "Displays one vertex per row, with input information.";}
        }

        public override ReportTable CloneDefault()
        {
            return new VertexTable();
        }

        public override Type DataType
        {
            get { return typeof (Vertex); }
        }

        protected override bool GenerateTable(IProgramTextReport report, bool testOnly)
        {
            bool retval = false;

            foreach (var vertex in report.Vertices)
            {
                if (testOnly) return true;

                // Each row is tied to its vertex through AddRow, and cells go in Name, X, Y order
                // to match the constructor.
                var tr = AddRow(vertex);
                int column = 0;

                tr.AddCell(column++, vertex.Name);
                tr.AddCell(column++, vertex.X);
                tr.AddCell(column++, vertex.Y);

                retval = true;
            }
            return retval;
        }

        public override bool IsAvailableForProject(IReadOnlyProject project)
        {
            return project.Vertices.Any();
        }
    }
}
