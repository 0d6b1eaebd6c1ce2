/*
 * Builds the "Slabs" report table, one row per area in the report, writing cells in the same order
 * as the columns declared in the constructor. GenerateTable either reports whether any row would
 * exist (testOnly) or writes the rows. IsAvailableForProject hides the table when the project has
 * no areas.
 */
using System;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Units;
using IXRARIX.Core.Utility;
using IXRARIX.Data.Report;
using IXRARIX.ConcreteBending.Data.Structure;
using IXRARIX.ConcreteBending.Data.Loads;
using System.Linq;

namespace IXRARIX.ConcreteBending.Data.Reporting.ModelTables
{
    internal class AreaTable : BaseReportTable
    {
        public const string TitleString = "Slabs";

        public AreaTable()
            : base(TitleString, TableGroup.Model, true)
        {
            // GenerateTable places cells by a running index counted from zero in this declaration
            // order, so adding, removing or reordering a column here needs the same change there.
            AddTableColumn("Name", true);
            AddTableColumn("Gross Area", ETUnit.AREA_LARGE_UNIT, true);
            AddTableColumn("Centroid");
            AddTableColumn("Vertices");
            AddTableColumn("Hole?");
            AddTableColumn("Thickness", ETUnit.LENGTH_SMALL_UNIT,true);
            AddTableColumn("Self Weight", true);
            AddTableColumn("Material", true);
            AddTableColumn("Reinforcement", true);
            ResetTableDefaults();
        }

        public override string Description
        {
            get { return "Displays one slab boundary, with input information.";}
        }

        public override ReportTable CloneDefault()
        {
            return new AreaTable();
        }

        public override Type DataType
        {
            get { return typeof (Area); }
        }

        protected override bool GenerateTable(IProgramTextReport report, bool testOnly)
        {
            bool retval = false;
            foreach (var area in report.Areas)
            {
                // In test mode the first area proves the table is not empty, so it returns before
                // adding a row; with no areas the loop never runs and false comes back.
                if (testOnly) return true;

                var tr = AddRow(area);
                int column = 0;

                tr.AddCell(column++, area.Name);
                tr.AddCell(column++, area.GrossArea);
                tr.AddCell(column++, area.Centroid.PrintXY());
                tr.AddCell(column++, area.Vertices.Count().ToString());
                tr.AddCell(column++, area.IsHole ? "Yes" : "No");
                // Hole rows still fill the last four cells with NaN or "N.A.", so every row has as
                // many cells as the header.
                if (area.IsHole)
                {
                    tr.AddCell(column++, double.NaN);
                    tr.AddCell(column++, "N.A.");
                    tr.AddCell(column++, "N.A.");
                    tr.AddCell(column++, "N.A.");
                }
                else
                {
                    tr.AddCell(column++, area.Mesh.Thickness);
                    // Self weight reads "Yes" only when the slab's mesh includes it and the
                    // project type is UseSelfWeight; if either is false it reads "No".
                    tr.AddCell(column++, area.Mesh.IncludeSelfWeight && report.Project.Criteria.ProjectType == ETProjectType.UseSelfWeight ? "Yes" : "No");
                    // Material comes from the report's single concrete, so every slab row shows
                    // the same name.
                    tr.AddCell(column++, report.Concrete.ShortName);
                    tr.AddCell(column++, area.SlabReinforcement.ReportReinforcement());
                }
                retval = true;
            }
            return retval;
        }

        public override bool IsAvailableForProject(IReadOnlyProject project)
        {
            return project.Areas.Any();
        }
    }
}
