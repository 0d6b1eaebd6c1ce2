/*
 * Builds the node reaction table: one row for each supported node in each reported result case,
 * with forces FX–FZ and moments MX–MZ. GenerateTable walks the result cases and keeps node results
 * whose node is supported and whose name matches a node in the report. For plane structures,
 * SetPlaneStructureIncludedColumns narrows the visible columns to the in-plane set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IXRARIX.Core.Engineering.Results;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Units;
using IXRARIX.Data.Report;
using IXRARIX.VisualAnalysis.Data.Results;
using IXRARIX.VisualAnalysis.Data.Structure;

namespace IXRARIX.VisualAnalysis.Data.Reporting
{
    internal class NodeConciseReactionsTable : VAReportTable
    {
        /// <summary>
        /// The column subset kept for plane structures: the two identifying columns plus the
        /// in-plane components FX, FY and MZ.
        /// </summary>
        private static readonly IReadOnlyList<string> PlaneStructureColumns = new List<string>() { "Node", "Result Case", "FX", "FY", "MZ" };

        public NodeConciseReactionsTable()
            : base("Node Reactions", TableGroup.Results, false)
        {
            AddTableColumn("Node", true, false);
            AddTableColumn("Result Case", true, false);
            AddTableColumn("FX", ETUnit.FORCE_UNIT, true, true);
            AddTableColumn("FY", ETUnit.FORCE_UNIT, true, true);
            AddTableColumn("FZ", ETUnit.FORCE_UNIT, true, true);
            AddTableColumn("MX", ETUnit.MOMENT_UNIT, true, true);
            AddTableColumn("MY", ETUnit.MOMENT_UNIT, true, true);
            AddTableColumn("MZ", ETUnit.MOMENT_UNIT, true, true);

            this.ResetTableDefaults();
        }

        public override string Description => "Displays one row per node, per result case, showing reaction forces and moments.";
        public override ReportTable CloneDefault()
        {
            return new NodeConciseReactionsTable();
        }

        public override Type DataType => typeof(HasResults);

        public override bool IsAvailableForProject(IReadOnlyVAProject project)
        {
            // Available when any result set holds a node result whose data object is a supported
            // Node.
            return project.Results.Any(r => r.Results.Any(res => res is NodeResult && ((Node)res.DataObject).Support.IsSupported));
        }

        /// <summary>
        /// Returns true with testOnly at the first qualifying node result, before any row is added.
        /// Otherwise it reports whether any row was written.
        /// </summary>
        protected override bool GenerateTable(IVATextReport report, bool testOnly)
        {
            var rowCreated = false;
            // The report's nodes are listed once up front so each result can be checked against
            // them.
            var nodes = report.AllNodes.ToList();
            foreach (var rc in report.ResultCases)
            {
                foreach (NodeResult result in rc.NodeResults.Where(nr => nr.ModelObject.Support.IsSupported))
                {
                    // Matching is by node name, not by object reference; results for nodes outside
                    // the report are skipped.
                    if (nodes.FirstOrDefault(x => x.Name == result.NodeName) != null)
                    {
                        if (testOnly) return true;

                        GenerateRow(rc.FullName, result);
                        rowCreated = true;
                    }
                }
            }

            return rowCreated;
        }

        private void GenerateRow(string rcName, NodeResult result)
        {

            // Passing the node to AddRow ties the row to that model object.
            var row = AddRow(result.ModelObject);
            var col = 0;

            // The eight cells follow the constructor's column order.
            row.AddCell(col++, result.NodeName, "");
            row.AddCell(col++, rcName, "");
            row.AddCell(col++, result.FX(), "");
            row.AddCell(col++, result.FY(), "");
            row.AddCell(col++, result.FZ(), "");
            row.AddCell(col++, result.MX(), "");
            row.AddCell(col++, result.MY(), "");
            row.AddCell(col++, result.MZ(), "");
        }

        public override void SetPlaneStructureIncludedColumns(bool isPlaneStructure)
        {
            SetColumnsForStructureType(isPlaneStructure, PlaneStructureColumns);
        }
    }
}
