/*
 * Builds the plates report table, with one row per plate from the report's AllPlates. Each row
 * holds the four corner node names, material, elasticity, thickness, surface area, weight and two
 * Yes/No flags. Cells are filled by position in the column order set in the constructor.
 * GenerateTable returns whether any row was added, or true at the first plate in test mode.
 * IsAvailableForProject checks the model's Plates, which is a different collection from the
 * AllPlates that GenerateTable reads.
 */
using System.Linq;
using IXRARIX.Core.Units;
using IXRARIX.Data.Report;
using IXRARIX.VisualAnalysis.Data.Structure;

namespace IXRARIX.VisualAnalysis.Data.Reporting
{
    // Displays info about a manual plate element
    class PlateTable : VAReportTable
    {
        public PlateTable()
            : base("Plates", TableGroup.Model, onlyShowWhenThereIsData: true)
        {
            AddTableColumn("Name", ensurePresence: true);
            AddTableColumn("Node 1", ensurePresence: true);
            AddTableColumn("Node 2", ensurePresence: true);
            AddTableColumn("Node 3", ensurePresence: true);
            AddTableColumn("Node 4", ensurePresence: true);
            AddTableColumn("Material", ensurePresence: true);
            AddTableColumn("Elasticity, E", ETUnit.STRESS_UNIT, exposeByDefault: false);
            AddTableColumn("Thickness", ETUnit.LENGTH_SMALL_UNIT);
            AddTableColumn("Surface Area", ETUnit.AREA_SMALL_UNIT);
            AddTableColumn("Weight", ETUnit.FORCE_UNIT);
            AddTableColumn("Membrane Only", exposeByDefault: false);
            AddTableColumn("Has Rleases");
            ResetTableDefaults();
        }

        public override string Description => "Displays one row manual plate element, with input information."; // summary that describes the report's usage/purpose

        public override ReportTable CloneDefault()
        {
            return new PlateTable(); // return a newly-created object
        }

        public override System.Type DataType
        {
            get { return typeof(Plate); } // return the data type of the items displayed in this table
        }

        protected override bool GenerateTable(IVATextReport report, bool testOnly) // add required data to the table
        {
            bool tableHasData = false;
            foreach (Plate m in report.AllPlates)
            {
                if (testOnly == true)
                    return true;

                var row = AddRow(m);
                int col = 0;
                row.AddCell(col++, m.Name);
                // Node names are read by index 0 to 3. A triangular plate has only three nodes, so
                // its fourth cell shows "-NA-" and ReferencedNode(3) is never called for it.
                row.AddCell(col++, m.ReferencedNode(0).Name);
                row.AddCell(col++, m.ReferencedNode(1).Name);
                row.AddCell(col++, m.ReferencedNode(2).Name);
                row.AddCell(col++, m.IsATriangle ? "-NA-" : m.ReferencedNode(3).Name);
                row.AddCell(col++, m.Material.ShortName);
                row.AddCell(col++, m.Material.E);
                row.AddCell(col++, m.Thickness);
                row.AddCell(col++, m.SurfaceArea);
                row.AddCell(col++, m.Weight);
                // The two flags are written as Yes/No text rather than raw booleans, filling the
                // last two columns of the constructor list.
                row.AddCell(col++, m.MembraneOnly ? "Yes" : "No");
                row.AddCell(col++, m.HasReleases ? "Yes" : "No");
                tableHasData = true;
            }

            return tableHasData;
        }

        public override bool IsAvailableForProject(IReadOnlyVAProject project)
        {
            return project.Model.Plates.Any();
        }
    }
}
