using System;
using System.Collections.Generic;
using System.Linq;

// Data structures 
using IXRARIX.Core.Interfaces;
using IXRARIX.VisualAnalysis.Data.Structure;
using IXRARIX.Core.Licensing;
using IXRARIX.VisualAnalysis.Data.Design;
using IXRARIX.VisualAnalysis.Data.Design.Connections;

// Unit conversions
using IXRARIX.Core.Units;

// Utility
using IXRARIX.Core.Utility;
using System.Xml.Linq;
using System.Security;
using System.Collections;


// Report tables
using IXRARIX.Data.Report;
using IXRARIX.VisualAnalysis.Data.Reporting;

namespace IXRARIX.VisualAnalysis.Data.Structure
{
    /// <summary>
    /// This is a report table that is specific to VA structure
    /// model types, specifically a Node
    /// </summary>
    internal class NodeTable : VAReportTable
    {
        /// <summary>
        /// Default constructor: NodeTable currently has no parameters
        /// since it always generates the same output
        /// </summary>
        public NodeTable( )
           
            : base("Nodes", TableGroup.Model, true)
        {
            // Add the table columns and their descriptions
            // Add columns to report
            AddTableColumn("Name", isDefault: true);

            // Cells are added by position, so this order must match the order GenerateTable writes
            // values, including the six values from ReportXYZRTP.
            AddTableColumn("X", ETUnit.LENGTH_LARGE_UNIT, isDefault: true);
            AddTableColumn("Y", ETUnit.LENGTH_LARGE_UNIT, isDefault: true);
            AddTableColumn("Z", ETUnit.LENGTH_LARGE_UNIT, isDefault: true);
            // Spherical coordinates are off by default but still need their slots so later column
            // indices stay aligned.
            AddTableColumn("R", ETUnit.LENGTH_LARGE_UNIT, isDefault: false);
            AddTableColumn("Theta", ETUnit.ANGLE_UNIT, isDefault: false);
            AddTableColumn("Phi", ETUnit.ANGLE_UNIT, isDefault: false);
            

            AddTableColumn("Support", isDefault: true);
            AddTableColumn("Fix DX", isDefault: false);
            AddTableColumn("Fix DY", isDefault: false);
            AddTableColumn("Fix DZ", isDefault: false);
            AddTableColumn("Fix RX", isDefault: false);
            AddTableColumn("Fix RY", isDefault: false);
            AddTableColumn("Fix RZ", isDefault: false);
            AddTableColumn("Mass", ETUnit.FORCE_UNIT, isDefault: true);
            AddTableColumn("Scissor", isDefault: true);
            AddTableColumn("Used By", isDefault: true);

           
            // Applies the isDefault flags above as the initial included set; it must run after
            // every column is added.
            ResetTableDefaults();
           
        }


        public override string Description
        {
            get { return "Displays one row per node, with input information."; }
        }

        public override ReportTable CloneDefault()
        {
            // Returns a fresh table with default columns, discarding any column choices made on
            // this instance.
            return new NodeTable( );
        }

        /// <summary>
        /// Used for scripting to provide an idea of data types in a column
        /// </summary>
        public override Type DataType
        {
            get { return typeof(Node); }
        }

        /// <summary>
        /// A model with no nodes hides this table entirely.
        /// </summary>
        public override bool IsAvailableForProject(IReadOnlyVAProject project)
        {
            return project.Model.AllNodes.Any();
        }

        protected override bool GenerateTable(IVATextReport report, bool testOnly)
        {
            bool flag = false;

            // Add one row per node
            foreach (var node in report.AllNodes)
            {
                // For a test run the first node proves the table is non-empty, so no rows are
                // built.
                if (testOnly)
                    return true;

                // Each cell index must track the constructor's column order; adding or removing a
                // cell here shifts every later column.
                int columnCount = 0;
                var row = this.AddRow(node);

                // Add table column values
                row.AddCell(columnCount++, node.Name);

                // Expected to yield exactly six values, X, Y, Z, R, Theta and Phi, in the
                // project's coordinate system.
                foreach (var val in node.ReportXYZRTP(report.Project.Criteria.CoordinateSystem))
                    row.AddCell(columnCount++, val);

                row.AddCell(columnCount++, node.Support.ConciseSupportText);
                row.AddCell(columnCount++, node.Support.FixDX ? "Yes" : "No");
                row.AddCell(columnCount++, node.Support.FixDY ? "Yes" : "No");
                row.AddCell(columnCount++, node.Support.FixDZ ? "Yes" : "No");
                row.AddCell(columnCount++, node.Support.FixRX ? "Yes" : "No");
                row.AddCell(columnCount++, node.Support.FixRY ? "Yes" : "No");
                row.AddCell(columnCount++, node.Support.FixRZ ? "Yes" : "No");
                row.AddCell(columnCount++, node.TranslationalMass);
                row.AddCell(columnCount++, node.IsScissor ? "Yes" : "No");

                // Lists the user-facing elements attached to this node for the Used By column.
                IEnumerable<StructureObject> usedIn = report.Project.Model.UIElementsConnectedTo(node);

                if (usedIn.Any())
                {
                    var used = usedIn.Select(a => a.Name);
                    string output = string.Join(",", used);
                    // Keeps the cell to at most 26 characters: a 30-character list becomes its
                    // first 23 characters plus "...".
                    if (output.Length > 25)
                        output = output.Substring(0, 23) + "...";
                    row.AddCell(columnCount++, output);
                }
                else
                    row.AddCell(columnCount++, "-NA-");

                flag = true;
            }

            // False when the report has no nodes, meaning no rows were added.
            return flag;

        }

        /// <summary>
        /// Headers must match the constructor's names exactly, since filtering compares against
        /// column headers.
        /// </summary>
        private static readonly IReadOnlyList<string> PlaneStructureColumns =
            new List<string>() {
                "Name", "X", "Y", "Support", "Mass", "Scissor"
            };

        /// <summary>
        /// Called in the nodes table to include specific columns for plane structures and to
        /// leave all columns in the table for non-planar structures
        /// </summary>
        /// <param name="isPlaneStructure">True if the macro curve is the plane structure type</param>
        public override void SetPlaneStructureIncludedColumns(bool isPlaneStructure) {
            SetColumnsForStructureType(isPlaneStructure, PlaneStructureColumns);
        }

    }

}
