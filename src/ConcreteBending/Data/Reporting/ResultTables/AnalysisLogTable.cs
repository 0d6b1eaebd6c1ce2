/*
 * Renders a results-group report table holding a project's analysis log as one headerless text
 * cell. GenerateTable adds a single row only when the project has a log. Content builds the cell
 * text from two parts separated by a blank line. The first part is a heading: error details if the
 * analysis failed, otherwise the warnings, otherwise a success line. The second part is the log
 * entries in reverse order.
 */
namespace IXRARIX.ConcreteBending.Data.Reporting.ResultTables {
    using IXRARIX.Data.Report;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using IXRARIX.Core.Utility;
    using IXRARIX.Core.Pipeline;
    using IXRARIX.Data;
    using System.Runtime.CompilerServices;

    class AnalysisLogTable : BaseReportTable {
        public const string TitleString = "Analysis Log";

        /// <summary>
        /// One column, and false passed to the base as isPrimary.
        /// </summary>
        public AnalysisLogTable() : base(TitleString, TableGroup.Results, false) {
            AddTableColumn(TitleString, true, false);
            ResetTableDefaults();
            // Set after ResetTableDefaults so the defaults do not turn the column headers back on.
            ShowColumnHeaders = false;
        }

        public override string Description => "Message log created during analysis.";

        public override ReportTable CloneDefault() => new AnalysisLogTable();

        public override Type DataType => typeof(IReadOnlyProject);

        protected override bool GenerateTable(IProgramTextReport report, bool testOnly) {
            bool generated = false;
            // With testOnly the method only reports availability and adds no row.
            if (IsAvailableForProject(report.Project)) {
                generated = true;
                if (!testOnly) {
                    // Everything goes into cell 0 of a single row.
                    AddRow().AddCell(0, Content(report.Project.AnalysisInfo));
                }
            }
            return generated;
        }

        private static string Content(TaskInfo info) {
            var builder = new StringBuilder();
            foreach (var line in Heading(info)) {
                builder.AppendLine(line);
            }
            builder.AppendLine();
            foreach (var line in Log(info)) {
                builder.AppendLine(line);
            }
            return builder.ToString();
        }

        private static IEnumerable<string> Heading(TaskInfo info) {
            // An error is checked first, so a failed run never shows the warnings heading even if
            // warnings exist.
            if (info.Error is PipelineError error) {
                return ErrorHeading(error);
            } else if (!info.Warnings.Any()) {
                return SuccessHeading(info);
            } else {
                return WarningHeading(info);
            }
        }

        private static IEnumerable<string> ErrorHeading(PipelineError error) {
            return error.Heading.cons(error.Details);
        }

        private static IEnumerable<string> WarningHeading(TaskInfo info) {
            return "Analysis Finished with Warnings".cons(info.Warnings);
        }

        private static IEnumerable<string> SuccessHeading(TaskInfo info) {
            return "Analysis Succeeded.".SequenceOne();
        }

        private static IEnumerable<string> Log(TaskInfo info) {
            // Reverse() emits the entries from last to first, e.g. entries A, B, C appear as C, B,
            // A under "Log:".
            return "Log:".cons(info.Log.Select(entry => entry.Text).Reverse());
        }

        public override bool IsAvailableForProject(IReadOnlyProject project) {
            // The null-conditional chain returns false for a null project, null AnalysisInfo or
            // null Log, rather than throwing.
            var log = project?.AnalysisInfo?.Log;
            return log != null;
        }
    }

    
}
