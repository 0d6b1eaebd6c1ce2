/*
 * Builds the "Point Supports" model table, with one row per point support in the report. Each row
 * shows the support's position, its shape and size, a restraint for each of the three degrees of
 * freedom, and mesh refinement. GetSize and GetSupportString turn the shape and restraint enums
 * into text. Each throws ArgumentOutOfRangeException for an enum value it has no case for, which
 * stops generation of the table.
 */
using System;
using System.Linq;
using IXRARIX.ConcreteBending.Data.Loads;
using IXRARIX.ConcreteBending.Data.Structure;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Units;
using IXRARIX.Data.Report;

namespace IXRARIX.ConcreteBending.Data.Reporting.ModelTables
{
    internal class PointSupportTable : BaseReportTable
    {
        #region Constants

        public const string TitleString = "Point Supports";

        #endregion Constants

        #region Initialization

        public PointSupportTable()
            : base(TitleString, TableGroup.Model, true)
        {
            AddTableColumn("Name", true, false);
            AddTableColumn("Location", true, false);
            AddTableColumn("Shape", true, false);
            AddTableColumn("Size", true, false);
            AddTableColumn("Support-FZ", true, false);
            AddTableColumn("Support-MX", true, false);
            AddTableColumn("Support-MY", true, false);
            AddTableColumn("Mesh Refinement", true, false);
            ResetTableDefaults();
        }

        #endregion Initialization

        #region Properties

        public override String Description
        {
            get { return "Displays one row per point support, with input information."; }
        }

        #endregion Properties

        #region Methods

        public override ReportTable CloneDefault()
        {
            return new PointSupportTable();
        }

        public override Type DataType
        {
            get { return typeof(PointSupport); }
        }

        /// <summary>
        /// Availability depends only on whether the project has any point supports.
        /// </summary>
        public override Boolean IsAvailableForProject(IReadOnlyProject project)
        {
            return project.PointSupports.Any();
        }

        protected override Boolean GenerateTable(IProgramTextReport report, Boolean testOnly)
        {
            Boolean hasData = false;
            foreach (var ps in report.PointSupports)
            {
                // Test mode returns true on the first support without adding a row.
                if (testOnly) return true;

                hasData = true;
                TableRow r = AddRow(ps);
                int cell = 0;
                r.AddCell(cell++, ps.Name);
                r.AddCell(cell++, ps.PrintXY());
                r.AddCell(cell++, ps.Shape.Name());
                // Size text depends on the shape; see GetSize.
                r.AddCell(cell++, GetSize(ps));
                // Vertical restraint stiffness is shown in linear-force units, and the two
                // rotational restraints use rotational-stiffness units.
                r.AddCell(cell++, GetSupportString(ps.DZ, ETUnit.LINEAR_FORCE_UNIT));
                r.AddCell(cell++, GetSupportString(ps.RX, ETUnit.ROTATIONAL_STIFFNESS_UNIT));
                r.AddCell(cell++, GetSupportString(ps.RY, ETUnit.ROTATIONAL_STIFFNESS_UNIT));
                // A null Refinement prints "-NA-" instead of calling Report.
                r.AddCell(cell++, ps.Refinement == null ? "-NA-" : ps.Refinement.Report());
            }
            return hasData;
        }

        /// <summary>
        /// Height, width and radius are all formatted first, whatever the shape. The switch then
        /// picks the text: a Square shows width only, a Rectangle or IShape shows the formatted
        /// height, " x ", then the formatted width, and a Circle shows radius.
        /// </summary>
        private static string GetSize(PointSupport p)
        {
            var height = Unit.show(ETUnit.LENGTH_SMALL_UNIT, p.Height);
            var width = Unit.show(ETUnit.LENGTH_SMALL_UNIT, p.Width);
            var radius = Unit.show(ETUnit.LENGTH_SMALL_UNIT, p.Radius);

            switch (p.Shape)
            {
                case PointSupportShape.Square: 
                    return width;
                case PointSupportShape.Rectangle:
                case PointSupportShape.IShape:
                    return height + " x " + width;
                case PointSupportShape.Circle:
                    return radius;
                // An unlisted PointSupportShape throws, so a new shape needs a case here.
                default: throw new ArgumentOutOfRangeException("Shape",
                    String.Format(Core.Properties.Resources.AddedANewEnumValue, "PointSupportShape"));
            }
        }

        /// <summary>
        /// Fixed and Free print as words, while SpecifiedK prints the stiffness K in the unit
        /// passed by the caller.
        /// </summary>
        private static string GetSupportString(PointSupport.Support support, ETUnit unit)
        {
            switch (support.Type)
            {
                case PointSupportType.Fixed:
                    return "Fixed";

                case PointSupportType.Free:
                    return "Free";

                case PointSupportType.SpecifiedK:
                    return Unit.show(unit, support.K);

                // An unlisted PointSupportType throws, so a new type needs a case here.
                default: throw new ArgumentOutOfRangeException("type",
                    String.Format(Core.Properties.Resources.AddedANewEnumValue, "PointSupportType"));
            }
        }
        #endregion Methods
    }
}
