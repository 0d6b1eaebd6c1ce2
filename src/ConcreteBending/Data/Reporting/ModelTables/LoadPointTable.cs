/*
 * Lists each load point in the report with its location, shape and size, blanking any size values
 * the shape does not use. The shape decides which of Dimension X, Dimension Y and Radius hold
 * numbers; the rest are set to NaN. Theta and mesh refinement are reported for every point.
 */
using System;
using System.Linq;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Units;
using IXRARIX.Core.Utility;
using IXRARIX.Data;
using IXRARIX.Data.Report;
using IXRARIX.ConcreteBending.Data.Structure;
using IXRARIX.ConcreteBending.Data.Loads;

namespace IXRARIX.ConcreteBending.Data.Reporting.ModelTables
{
    internal class LoadPointTable : BaseReportTable
    {
        public const string TitleString = "Load Points";

        public LoadPointTable()
            : base(TitleString, TableGroup.Model, true)
        {
            AddTableColumn("Name", true);
            AddTableColumn("Location", true);
            AddTableColumn("Shape", true);
            AddTableColumn("Dimension X", ETUnit.LENGTH_SMALL_UNIT, true);
            AddTableColumn("Dimension Y", ETUnit.LENGTH_SMALL_UNIT, true);
            AddTableColumn("Radius", ETUnit.LENGTH_SMALL_UNIT, true);
            AddTableColumn("Theta", ETUnit.ANGLE_UNIT, true);
            AddTableColumn("Mesh Refinement", true);
            ResetTableDefaults();
        }

        public override string Description
        {
            get { return "Displays one row per load point, with input information."; }
        }


        public override ReportTable CloneDefault()
        {
            return new LoadPointTable();
        }

        public override Type DataType
        {
            get { return typeof (LoadPoint); }
        }

        protected override bool GenerateTable(IProgramTextReport report, bool testOnly)
        {
            bool retval = false;
            foreach (var lp in report.LoadPoints)
            {
                if (testOnly) return true;

                var tr = AddRow(lp);
                int column = 0;

                tr.AddCell(column++, lp.Name);
                tr.AddCell(column++, lp.PrintXY());
                tr.AddCell(column++, lp.Shape.Name());

                var dimX = lp.Width;
                var dimY = lp.Height;
                var radius = lp.Radius;

                // Circles and octagons are described by radius alone, so both dimensions are
                // blanked.
                if (lp.Shape == LoadPointShape.Circle || lp.Shape == LoadPointShape.Octagon)
                {
                    dimX = double.NaN;
                    dimY = double.NaN;
                }

                else if (lp.Shape == LoadPointShape.Square)
                {
                    // A square needs only one side, so only Dimension X (from Width) is kept.
                    radius = double.NaN;
                    dimY = double.NaN;
                }
                else
                {
                    // Any other shape keeps Width and Height and drops the radius.
                    radius = double.NaN;
                }

                // These three cells go in X, Y, Radius order to match the constructor's columns.
                tr.AddCell(column++, dimX);
                tr.AddCell(column++, dimY);
                tr.AddCell(column++, radius);
                tr.AddCell(column++, lp.Theta);
                // A point with no refinement shows "-NA-" instead of calling Report on null.
                tr.AddCell(column++, lp.Refinement == null ? "-NA-" : lp.Refinement.Report());
                retval = true;
            }
            return retval;
        }

        public override bool IsAvailableForProject(IReadOnlyProject project)
        {
            return project.LoadPoints.Any();
        }
    }
}
