/*
 * Produces a single-cell table without headers that states the model-check outcome. When check
 * information exists, the error and warning messages are turned into text, falling back to a
 * no-errors line. Otherwise the error from an earlier task is reported, falling back to a
 * not-yet-available line. GenerateTable always returns true, so the table counts as having data in
 * both modes.
 */
using System.Linq;
using IXRARIX.Data.Report;

namespace IXRARIX.VisualAnalysis.Data.Reporting
{
    public class ModelCheckTable : VAReportTable
    {
        public const string TITLE = "Model Check Information";
        public ModelCheckTable()
            : base(TITLE, TableGroup.Project, onlyShowWhenThereIsData: true)
        {
            AddTableColumn("Model Check", ensurePresence: true);
            ResetTableDefaults();
            ShowColumnHeaders = false;
        }

        public override string Description => "Displays information about sanity-checks performed on your model and loads."; // summary that describes the report's usage/purpose

        public override ReportTable CloneDefault()
        {
            return new ModelCheckTable();
        }

        public override System.Type DataType
        {
            get { return typeof(ModelCheckInformation); }
        }

        public override bool IsAvailableForProject(IReadOnlyVAProject project)
        {
            return true;
        }

        protected override bool GenerateTable(IVATextReport report, bool testOnly)
        {
            if (!testOnly)
            {
                string verdict;
                // The branch is chosen on CheckModelInfo, while the text is built from ModelCheck.
                // If ModelCheck is null, Text returns null and the no-errors message is shown.
                if (report.Project.CheckModelInfo != null)
                    verdict = Text(report.Project.ModelCheck)
                        ?? "No errors were found in your model.";
                else
                    verdict = Error(report.Project)
                        ?? "Model check information is not available yet.";

                var row = AddRow(null);
                row.AddCell(0, verdict);
            }

            return true;
        }

        private static string Error(IReadOnlyVAProject project)
        {
            // Each task pairs a project info object with a display name, listed from meshing
            // through model check. When PriorError returns null, the caller shows the
            // not-available message instead.
            return CheckReportUtilities.PriorError(
                new CheckReportUtilities.Task(project.MeshingInfo, "Meshing"),
                new CheckReportUtilities.Task(project.MemberMeshInfo, "Member Discretization"),
                new CheckReportUtilities.Task(project.LoadGenerationInfo, "Load Generation"),
                new CheckReportUtilities.Task(project.CheckModelInfo, "Model Check"));
        }

        private static string Text(ModelCheckInformation check)
        {
            if (check == null)
                return null;
            // Errors come before warnings in the sequence passed on. A null result from CheckText
            // selects the no-errors message.
            return CheckReportUtilities.CheckText(check.ErrorMessages.Concat(check.WarningMessages));
        }
    }
}
