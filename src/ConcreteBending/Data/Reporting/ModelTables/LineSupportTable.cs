/*
 * Produces the "Line Supports" table, one row per line support in the report. Geometry comes from
 * the two end nodes, and stiffness is filled only for springs. Cells are placed by a running index
 * that must follow the constructor's column order. SetSmallVersion can trim the included columns
 * after construction.
 */
using System;
using IXRARIX.Core.Units;
using IXRARIX.Core.Utility;
using IXRARIX.Data;
using IXRARIX.Data.Load;
using IXRARIX.Data.Report;
using IXRARIX.ConcreteBending.Data.Loads;
using IXRARIX.ConcreteBending.Data.Structure;
using System.Linq;
using IXRARIX.Core.Interfaces;

namespace IXRARIX.ConcreteBending.Data.Reporting.ModelTables
{
    public class LineSupportTable : BaseReportTable
    {
        public const string TitleString = "Line Supports";

        public LineSupportTable()
            : base(TitleString, TableGroup.Model, true)
        {
            AddTableColumn("Name", true);
            // GenerateTable fills the Thickness column from the support's Width.
            AddTableColumn("Thickness", ETUnit.LENGTH_SMALL_UNIT, true);
            AddTableColumn("Material", true);
            AddTableColumn("Support", true);
            AddTableColumn("Length", ETUnit.LENGTH_LARGE_UNIT, true);
            AddTableColumn("X1", ETUnit.LENGTH_LARGE_UNIT);
            AddTableColumn("Y1", ETUnit.LENGTH_LARGE_UNIT);
            AddTableColumn("X2", ETUnit.LENGTH_LARGE_UNIT);
            AddTableColumn("Y2", ETUnit.LENGTH_LARGE_UNIT);
            AddTableColumn("Stiffness", ETUnit.LINEAR_ROTATIONAL_STIFFNESS_UNIT);
            ResetTableDefaults();
        }

        public override string Description
        {
            get { return "Displays one row per line support element with input properties."; }
        }

        public override ReportTable CloneDefault()
        {
            return new LineSupportTable();
        }

        public override Type DataType
        {
            // Rows are Members; LineSupport is the type the report's selection and filter use.
            get { return typeof(LineSupport); }
        }

        public override bool IsAvailableForProject(IReadOnlyProject project)
        {
            return project.LineSupports.Any();
        }

        protected override bool GenerateTable(IProgramTextReport report, bool testOnly)
        {
            bool retval = false;
            foreach (var lineSupport in report.LineSupports)
            {
                // Test mode returns true at the first line support without adding a row; with
                // none, false is returned.
                if (testOnly) return true;
                retval = true;

                var tr = AddRow(lineSupport);
                int column = 0;

                tr.AddCell(column++, lineSupport.Name);
                tr.AddCell(column++, lineSupport.Width);

                // Every row shows the short name of the report's one concrete.
                tr.AddCell(column++, report.Concrete.ShortName);
                tr.AddCell(column++, lineSupport.LineSupportType.GetNiceName());
                tr.AddCell(column++, lineSupport.Length);
                tr.AddCell(column++, lineSupport.Node1.X);
                tr.AddCell(column++, lineSupport.Node1.Y);
                tr.AddCell(column++, lineSupport.Node2.X);
                tr.AddCell(column++, lineSupport.Node2.Y);
                // Non-spring supports give NaN here, so the Stiffness cell holds a number even
                // where stiffness does not apply.
                tr.AddCell(column++, GetStiffness(lineSupport));
            }

            return retval;
        }

        /// <summary>
        /// Returns the spring stiffness only when the support type is Spring. For example, a Spring
        /// support with stiffness 500 gives 500, and any other type gives double.NaN.
        /// </summary>
        private static double GetStiffness(Member member)
        {
            if (member.LineSupportType != LineSupportType.Spring) return double.NaN;
            return member.LineSupportSpringStiffness;  
        }

        public void SetSmallVersion()
        {
            // Keeps only the first three entries of IncludedColumns in their current order; a list
            // with fewer than three is kept whole. The copy is made with ToList before it is
            // assigned back.
            var tmpList = IncludedColumns.Take(3).ToList();
            IncludedColumns = tmpList;
        }
    }
}
