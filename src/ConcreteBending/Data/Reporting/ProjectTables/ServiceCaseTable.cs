/*
 * Lists each service load case the report carries as one row, with its name, load source,
 * self-weight use, load count, pattern, and whether it feeds building codes and analysis. Cells
 * are added in the same order as the columns declared in the constructor, so the two must change
 * together.
 */
using System;
using System.Linq;
using IXRARIX.ConcreteBending.Data.Loads;
using IXRARIX.Core.Utility;
using IXRARIX.Data;
using IXRARIX.Data.Report;

namespace IXRARIX.ConcreteBending.Data.Reporting.ProjectTables
{
    public class ServiceCaseTable : BaseReportTable
    {
        public const string TitleString = "Service Load Cases";

        public ServiceCaseTable()
            : base(TitleString, TableGroup.Project, false)
        {
            AddTableColumn("Name", true, false);
            AddTableColumn("Source", true, false);
            AddTableColumn("Uses Self Weight", true, false);
            AddTableColumn("Load Count", true, true);
            AddTableColumn("Pattern", false, true);
            AddTableColumn("In Codes", true, false);
            AddTableColumn("Analyze", true, false);
            ResetTableDefaults();
        }

        public override string Description
        {
            get { return "Displays one row per service load case, with input information."; }
        }

        public override ReportTable CloneDefault()
        {
            return new ServiceCaseTable();
        }

        public override Type DataType
        {
            get { return typeof(ServiceCase); }
        }
        
        protected override bool GenerateTable(IProgramTextReport report, bool testOnly)
        {
            bool lSuccess = false;
            foreach (var cs in report.ServiceCases)
            {
                // In test mode the first case is enough to show the table has content; with no
                // cases the method returns false.
                if (testOnly)
                    return true;
                AddCases(cs, cs.Name);
                lSuccess = true;
            }
            return lSuccess;
        }

        private void AddCases(ServiceCase serviceCase, string name)
        {
            var lRow = AddRow(serviceCase);
            var i = 0;
            lRow.AddCell(i++, name);
            // The load source enum name is split at its capital letters for display.
            lRow.AddCell(i++, serviceCase.LoadSource.ToString().SplitCamelCase());
            // Any self-weight setting other than Exclude is shown as Yes.
            lRow.AddCell(i++, serviceCase.SelfWeightType == ServiceCase.SelfWeight.Exclude ? "No" : "Yes");
            lRow.AddCell(i++, serviceCase.LoadCount);
            lRow.AddCell(i++, serviceCase.LoadPattern);
            lRow.AddCell(i++, serviceCase.IncludeInBuildingCodes ? "Yes" : "No");
            lRow.AddCell(i++, serviceCase.IncludeInAnalysis ? "Yes" : "No");
        }

        public override bool IsAvailableForProject(IReadOnlyProject project)
        {
            // The table is offered only when the project has at least one service case.
            return project.ServiceCases.Any();
        }
    }
}
