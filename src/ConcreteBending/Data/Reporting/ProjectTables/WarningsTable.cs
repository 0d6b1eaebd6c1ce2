/*
 * Collects the project's model errors and warnings into one text cell, errors first and then
 * warnings, with each line prefixed by its kind. The table is offered only when the project's
 * problem check reports that the model is not free of problems.
 */
using System;
using System.Collections.Generic;
using IXRARIX.ConcreteBending.Data.Loads;
using IXRARIX.Data;
using IXRARIX.Data.Report;

namespace IXRARIX.ConcreteBending.Data.Reporting.ProjectTables
{
    public class WarningsTable : BaseReportTable
    {
        public const string TitleString = "Warnings/Errors";

        public WarningsTable()
            : base(TitleString, TableGroup.Project, false)
        {
            AddTableColumn(TitleString, true, false);
            ResetTableDefaults();
            ShowColumnHeaders = false;
        }

        public override string Description
        {
            get { return "Displays a list of warning information."; }
        }

        public override ReportTable CloneDefault()
        {
            return new WarningsTable();
        }

        public override Type DataType
        {
            get { return typeof(IReadOnlyProject); }
        }

        protected override bool GenerateTable(IProgramTextReport report, bool testOnly)
        {
            bool lSuccess = false;
            if (report.Project != null)
            {
                var lProj = report.Project;
                var lErrors = new List<string>();
                var lWarnings = new List<string>();
                // The check fills the two lists, and its return value is not used here, so whether
                // there is content is judged by the list counts.
                lProj.IsModelFreeFromProblems(lErrors, lWarnings);
                // In test mode the table is worth building only when at least one error or warning
                // was found.
                if ((lErrors.Count > 0 || lWarnings.Count > 0) && testOnly)
                    return true;
                else if (testOnly)
                    return false;
                var lRow = AddRow(null);
                var i = 0;
                string lCheck = "Check Information:\n";
                foreach (var lErrorStr in lErrors)
                {
                    lCheck += "Error: " + lErrorStr + "\n";
                }
                foreach (var lErrorStr in lWarnings)
                {
                    lCheck += "Warning: " + lErrorStr + "\n";
                }
                lRow.AddCell(i++, lCheck);
                lSuccess = true;
            }
            return lSuccess;
        }

        public override bool IsAvailableForProject(IReadOnlyProject project)
        {
            List<string> lE = new List<string>();
            List<string> lW = new List<string>();
            // Fresh lists are passed only because the check needs somewhere to write, and their
            // contents are discarded.
            return !project.IsModelFreeFromProblems(lE,lW);
        }
    }
}
