/*
 * Builds one row per result case in the report. The design-check type, seismic type and effective
 * equation are read from the case's parent. A case with no parent falls back to the NoDesign
 * combination name and "N.A." text. The table is offered only when the project has results.
 */
using System;
using System.Linq;
using IXRARIX.Core.Units;
using IXRARIX.Data.Load;
using IXRARIX.Data.Report;
using IXRARIX.ConcreteBending.Data.Results;

namespace IXRARIX.ConcreteBending.Data.Reporting.ProjectTables
{
    public class ResultCaseTable : BaseReportTable
    {
        public const string TitleString = "Result Cases";

        public ResultCaseTable()
            : base(TitleString, TableGroup.Results, false)

        {
            AddTableColumn("Name", true);
            AddTableColumn("ID", true);
            AddTableColumn("Design Checks", true);
            AddTableColumn("Result Type", true);
            AddTableColumn("Seismic Type", true);
            AddTableColumn("Effective Equation");
            ResetTableDefaults();
        }

        public override string Description
        {
            get {return "Displays one row per result case.";}
        }

        public override ReportTable CloneDefault()
        {
            return new ResultCaseTable();
        }

        public override Type DataType
        {
            get { return typeof (ResultCase); }
        }

        protected override bool GenerateTable(IProgramTextReport report, bool testOnly)
        {
            bool retval = false;

            foreach (var rc in report.ResultCases)
            {
                if (testOnly) return true;

                // Rows carry no data object, and the ID comes from the report rather than from the
                // case.
                var tr = AddRow(null);
                int column = 0;

                tr.AddCell(column++, rc.FullName);
                tr.AddCell(column++, report.GetResultCaseID(rc));
                tr.AddCell(column++, DesignChecks(rc));
                // Result Type is the fixed text "Static" for every case.
                tr.AddCell(column++, "Static");
                tr.AddCell(column++, SeismicType(rc));
                tr.AddCell(column++, EffectiveEquation(rc));
                retval = true;
            }

            return retval;
        }

        /// <summary>
        /// Gives "Over-Strength" or "Normal" only when the parent contains seismic loads; no
        /// parent, or no seismic loads, gives "N.A.".
        /// </summary>
        private string SeismicType(ResultCase rc)
        {
            var fc = rc.Parent;
            if (fc != null && fc.ContainsSeismic)
            {
                return fc.IsSeismicOS ? "Over-Strength" : "Normal";
            }
            return "N.A.";
        }

        private string DesignChecks(ResultCase rc)
        {
            var fc = rc.Parent;
            // Without a parent, the name for CombinationType.NoDesign is shown, so the cell is
            // never left empty.
            return fc != null ? 
                LoadUtilities.CombinationTypeName(fc.CombinationType) : 
                LoadUtilities.CombinationTypeName(CombinationType.NoDesign);
        }

        private string EffectiveEquation(ResultCase rc)
        {
            var fc = rc.Parent;
            return fc != null ? fc.EffectiveEquation : "N.A.";
        }

        public override bool IsAvailableForProject(IReadOnlyProject project)
        {
            return project.Results.Any();
        }
    }
}
