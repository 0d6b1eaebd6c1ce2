/*
 * Builds a results report table with one row for each pair of result case and node result, keeping
 * only results whose node name matches a node listed in the report. The constructor declares
 * fourteen columns in a fixed order: two identifying columns, then displacements, rotations,
 * forces and moments. GenerateRow fills the cells by position in that same order, so the two must
 * change together. A test-only pass stops at the first matching result without adding rows. For
 * plane structures, a fixed list of seven column names is passed to the base class.
 */
using IXRARIX.Core.Units;
using System;
using System.Collections.Generic;
using System.Linq;
using IXRARIX.Core.Engineering.Results;
using IXRARIX.Data.Report;
using IXRARIX.VisualAnalysis.Data.Results;

namespace IXRARIX.VisualAnalysis.Data.Reporting
{
    public class NodeResultTable : VAReportTable
    {
        public const string TITLE = "Node Results";

        public NodeResultTable() : base(TITLE, TableGroup.Results, true)
        {
            AddTableColumn("Node", isFixed: true);
            AddTableColumn("Result Case", isFixed: true);

            AddTableColumn("DX", ETUnit.LENGTH_SMALL_UNIT, isClearExtra: true);
            AddTableColumn("DY", ETUnit.LENGTH_SMALL_UNIT, isClearExtra: true);
            AddTableColumn("DZ", ETUnit.LENGTH_SMALL_UNIT, isClearExtra: true);

            AddTableColumn("RX", ETUnit.ANGLE_UNIT);
            AddTableColumn("RY", ETUnit.ANGLE_UNIT);
            AddTableColumn("RZ", ETUnit.ANGLE_UNIT);

            AddTableColumn("FX", ETUnit.FORCE_UNIT, isClearExtra: true);
            AddTableColumn("FY", ETUnit.FORCE_UNIT, isClearExtra: true);
            AddTableColumn("FZ", ETUnit.FORCE_UNIT, isClearExtra: true);

            AddTableColumn("MX", ETUnit.MOMENT_UNIT, isClearExtra: true);
            AddTableColumn("MY", ETUnit.MOMENT_UNIT, isClearExtra: true);
            AddTableColumn("MZ", ETUnit.MOMENT_UNIT, isClearExtra: true);

            ResetTableDefaults();
        }

        public override string Description
        {
            get
            {
                return "Displays one row per node, per result case showing displacement and " +
                    "reaction details.";
            }
        }

        public override ReportTable CloneDefault()
        {
            return new NodeResultTable();
        }

        public override Type DataType => typeof(NodeResult);

        /// <summary>
        /// True when any result set in the project holds at least one NodeResult; a project with no
        /// results gives false.
        /// </summary>
        public override bool IsAvailableForProject(IReadOnlyVAProject project)
        {
            //Only support regular node results
            return project.Results.Any(r => r.Results.Any(res => res is NodeResult));
        }

        protected override bool GenerateTable(IVATextReport report, bool testOnly)
        {
            bool generated = false;

            // Copied into a list once, so the lookup inside the inner loop does not enumerate
            // report.AllNodes again for every result.
            var structNodes = report.AllNodes.ToList();

            foreach (var rc in report.ResultCases)
            {
                //Add one row per node/node result/resultcase
                foreach (NodeResult result in rc.NodeResults)
                {
                    // A linear scan by name for each result, so 100 nodes and 3 cases of 100
                    // results each cost up to 30,000 comparisons; unmatched results are skipped.
                    if (structNodes.FirstOrDefault(x => x.Name == result.NodeName) != null)
                    {
                        // The check returns on the first match, before any row is added.
                        if (testOnly)
                            return true;

                        GenerateRow(rc.FullName, result);
                        generated = true;
                    }
                }
            }

            // False when no case has a matching node result, including when there are no result
            // cases.
            return generated;
        }

        private void GenerateRow(string rcName, NodeResult result)
        {
            TableRow row = AddRow(result.ModelObject);

            // Column index shared with the constructor's order: index 2 is DX and index 13 is MZ.
            int i = 0;

            row.AddCell(i++, result.NodeName);
            row.AddCell(i++, rcName);
            row.AddCell(i++, result.DX());
            row.AddCell(i++, result.DY());
            row.AddCell(i++, result.DZ());
            row.AddCell(i++, result.RX());
            row.AddCell(i++, result.RY());
            row.AddCell(i++, result.RZ());
            row.AddCell(i++, result.FX());
            row.AddCell(i++, result.FY());
            row.AddCell(i++, result.FZ());
            row.AddCell(i++, result.MX());
            row.AddCell(i++, result.MY());
            row.AddCell(i++, result.MZ());
        }

        /// <summary>
        /// The plane subset keeps DX, DY, FX, FY and MZ, and leaves out all three rotation columns.
        /// </summary>
        private static readonly IReadOnlyList<string> PlaneStructureColumns = 
            new List<string> { "Node", "Result Case", "DX", "DY", "FX", "FY", "MZ" };

        public override void SetPlaneStructureIncludedColumns(bool isPlaneStructure)
        {
            SetColumnsForStructureType(isPlaneStructure, PlaneStructureColumns);
        }
    }
}
