/*
 * Builds the vertices report table, with one row per vertex. Each row holds the vertex name
 * followed by the coordinate values from ReportXYZRTP in the project's coordinate system. The R,
 * Theta and Phi columns are declared with a false third argument. SetPlaneStructureIncludedColumns
 * narrows the columns to name, X and Y for plane structures.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Units;
using IXRARIX.Data.Report;
using IXRARIX.VisualAnalysis.Data.Structure;

namespace IXRARIX.VisualAnalysis.Data.Reporting
{
    // Displays info about all of the vertices
    class VertexTable: VAReportTable
    {
        /// <summary>
        /// These are column titles exactly as given in the constructor. They are passed to
        /// SetColumnsForStructureType when the structure is planar.
        /// </summary>
        private static readonly IReadOnlyList<string> PlaneStructureColumns = new List<string>
        {
            "Name", "X", "Y"
        };

        public VertexTable()
            : base("Vertices", TableGroup.Model, onlyShowWhenThereIsData: true)
        {
            AddTableColumn("Name", ensurePresence: true);
            AddTableColumn("X", ETUnit.LENGTH_LARGE_UNIT);
            AddTableColumn("Y", ETUnit.LENGTH_LARGE_UNIT);
            AddTableColumn("Z", ETUnit.LENGTH_LARGE_UNIT);
            AddTableColumn("R", ETUnit.LENGTH_LARGE_UNIT, false);
            AddTableColumn("Theta", ETUnit.ANGLE_UNIT, false);
            AddTableColumn("Phi", ETUnit.ANGLE_UNIT, false);
            ResetTableDefaults();
        }

        public override string Description => "Displays one vertex per row, with input information."; // summary that describes the report's usage/purpose

        public override ReportTable CloneDefault()
        {
            return new VertexTable(); // return a newly-created object
        }

        public override Type DataType
        {
            get { return typeof(Vertex); } // return the data type of the items displayed in this table
        }

        public override bool IsAvailableForProject(IReadOnlyVAProject project)
        {
            return project.Model.Vertices.Any();
        }
        protected override bool GenerateTable(IVATextReport report, bool testOnly) // add required data to the table
        {
            bool tableHasData = false;
            foreach (Vertex v in report.Vertices)
            {
                if (testOnly == true)
                    return true;

                int col = 0;
                var row = AddRow(v);
                row.AddCell(col++, v.Name);
                // Values are written from column 1 onward in the order they are returned. That
                // sequence must line up with X, Y, Z, R, Theta, Phi as declared in the
                // constructor.
                foreach (double d in v.ReportXYZRTP(report.Project.Criteria.CoordinateSystem))
                {
                    row.AddCell(col++, d);
                }
                tableHasData = true;
            }

            return tableHasData;
        }

        public override void SetPlaneStructureIncludedColumns(bool isPlaneStructure)
        {
            SetColumnsForStructureType(isPlaneStructure, PlaneStructureColumns);
        }
    }
}
