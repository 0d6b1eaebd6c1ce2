/*
 * Builds the "Beams" model table, with one row per beam in the report, listing geometry, material,
 * self weight and end coordinates. The constructor declares thirteen columns in the order
 * GenerateTable fills them. Total Depth and X1 to Y2 are created with false as the third argument,
 * while the others get true. SetSmallVersion can later cut the included columns down to the first
 * three. IsAvailableForProject requires only that the project has at least one beam.
 */
using System;
using System.Linq;
using IXRARIX.ConcreteBending.Data.Structure;

namespace IXRARIX.ConcreteBending.Data.Reporting.ModelTables
{
    public class BeamTable : BaseReportTable
    {
        #region Constants

        public const string TitleString = "Beams";

        #endregion Constants

        #region Initialization

        public BeamTable()
            : base(TitleString, IXRARIX.Data.Report.TableGroup.Model, true)
        {
            AddTableColumn("Name", true, false);
            AddTableColumn("Width", IXRARIX.Core.Units.ETUnit.LENGTH_SMALL_UNIT, true, false);
            AddTableColumn("Projection", IXRARIX.Core.Units.ETUnit.LENGTH_SMALL_UNIT, true, false);
            AddTableColumn("Total Depth", IXRARIX.Core.Units.ETUnit.LENGTH_SMALL_UNIT, false, false);
            AddTableColumn("Offset Type", true, false);
            AddTableColumn("Material", true, false);
            AddTableColumn("Self Weight", true, false);
            AddTableColumn("Length", IXRARIX.Core.Units.ETUnit.LENGTH_LARGE_UNIT, true, false);
            AddTableColumn("Weight", IXRARIX.Core.Units.ETUnit.FORCE_UNIT, true, false);
            AddTableColumn("X1", IXRARIX.Core.Units.ETUnit.LENGTH_LARGE_UNIT, false, false);
            AddTableColumn("Y1", IXRARIX.Core.Units.ETUnit.LENGTH_LARGE_UNIT, false, false);
            AddTableColumn("X2", IXRARIX.Core.Units.ETUnit.LENGTH_LARGE_UNIT, false, false);
            AddTableColumn("Y2", IXRARIX.Core.Units.ETUnit.LENGTH_LARGE_UNIT, false, false);
            ResetTableDefaults();
        }

        #endregion Initialization

        #region Properties

        public override String Description
        {
            get { return "Displays one row per beam with input properties."; }
        }

        #endregion Properties

        #region Methods

        public override IXRARIX.Data.Report.ReportTable CloneDefault()
        {
            return new BeamTable();
        }

        public override Type DataType
        {
            get { return typeof(IXRARIX.ConcreteBending.Data.Structure.Beam); }
        }

        protected override bool GenerateTable(IProgramTextReport report, bool testOnly)
        {
            var hasData = false;
            foreach (var b in report.Beams)
            {
                // Test mode returns true on the first beam, before hasData is set or a row is
                // added.
                if (testOnly) return true;

                var r = AddRow(b);
                var cell = 0;
                r.AddCell(cell++, b.Name);
                r.AddCell(cell++, b.Width);
                // The beam's Height fills the "Projection" column.
                r.AddCell(cell++, b.Height);
                // Total depth comes from AdjustedDepth, given the model thickness the project
                // reports for this beam.
                r.AddCell(cell++, b.AdjustedDepth(report.Project.Model.Thickness(b)));
                r.AddCell(cell++, b.BeamOffsetType.Name());
                // Every row shows the same material, the short name of the report's concrete.
                r.AddCell(cell++, report.Concrete.ShortName);
                // Self weight counts only when the beam asks for it and the project has self weight;
                // otherwise "No" is printed.
                r.AddCell(cell++, b.NeedSelfWeight && report.Project.Criteria.ProjectType == ETProjectType.UseSelfWeight ? "Yes" : "No");
                r.AddCell(cell++, b.Length);
                // The Weight column uses the same condition as Self Weight. It holds b.Weight
                // computed with the concrete's Gamma when that condition holds, and 0 otherwise.
                r.AddCell(cell++, b.NeedSelfWeight && report.Project.Criteria.ProjectType == ETProjectType.UseSelfWeight ? b.Weight(report.Concrete.Gamma) : 0);
                // The last four cells are the X and Y coordinates of Node1 then Node2.
                r.AddCell(cell++, b.Node1.X);
                r.AddCell(cell++, b.Node1.Y);
                r.AddCell(cell++, b.Node2.X);
                r.AddCell(cell, b.Node2.Y);
                hasData = true;
            }
            return hasData;
        }

        public override bool IsAvailableForProject(IReadOnlyProject project)
        {
            return project.Beams.Any();
        }

        /// <summary>
        /// Shrinks the table by replacing IncludedColumns with its first three entries, in their
        /// current order.
        /// </summary>
        public void SetSmallVersion()
        {
            // Take(3) keeps all entries when there are fewer than three.
            var smallColumnList = IncludedColumns.Take(3).ToList();
            IncludedColumns = smallColumnList;
        }
        #endregion Methods
    }
}
