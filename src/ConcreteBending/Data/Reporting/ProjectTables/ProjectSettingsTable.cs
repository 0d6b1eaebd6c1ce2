/*
 * Produces a single-cell table with headers hidden that gathers the project's settings into one
 * block of text. The text lists the enabled building-code load combinations, then either the
 * seismic data or a note that there is none, then the concrete E factor, and finally any project
 * notes. It reads from the project's criteria and load manager and is available for every project.
 */
using System;
using System.Linq;
using IXRARIX.Core.Engineering;
using IXRARIX.Core.Units;
using IXRARIX.Data;
using IXRARIX.Data.Report;
using IXRARIX.ConcreteBending.Data.Loads;

namespace IXRARIX.ConcreteBending.Data.Reporting.ProjectTables
{
    class ProjectSettingsTable : BaseReportTable
    {
        public const string TitleString = "Project Settings";

        public ProjectSettingsTable()
            : base(TitleString, TableGroup.Project, false)
        {
            AddTableColumn(TitleString, true, false);
            ResetTableDefaults();
            ShowColumnHeaders = false;
        }

        public override string Description
        {
            get { return "Displays a list of input information for the project."; }
        }

        public override ReportTable CloneDefault()
        {
            return new ProjectSettingsTable();
        }

        public override System.Type DataType
        {
            get { return typeof(IReadOnlyProject); }
        }

        protected override bool GenerateTable(IProgramTextReport report, bool testOnly)
        {
            bool lSuccess = false;
            if (report.Project != null)
            {
                var lCriteria = report.Project.Criteria;
                var lLoads = report.Project.LoadManager;
                // In test mode the table reports that it can be built as soon as a project exists,
                // without building any text.
                if (testOnly)
                    return true;
                var lRow = AddRow(null);
                var i = 0;
                string lStr = @"Building Code Load Combinations:" + "\n";
                foreach (string lStr0 in lLoads.BuildingCodeNames)
                {
                    // Only codes enabled in the load manager are listed, each indented on its own
                    // line.
                    if (lLoads.IsCodeEnabled(lStr0))
                        lStr += @"     " + lStr0 + "\n";
                }

                // The seismic block appears only when at least one factored combination contains
                // seismic load; otherwise a single line says there is none.
                if (lLoads.FactoredCombinations.Any(fc => fc.ContainsSeismic))
                {
                    lStr += @"Seismic Data:" + "\n";
                    lStr += "     Occupancy Risk Category: " + lCriteria.RiskCategory.ToString() + "\n";
                    lStr += "     Seismic Design Category: " + lCriteria.SeismicDesignCategory.ToString() + "\n";
                    lStr += "     Spectral Acceleration SDS: " + lCriteria.SDS.ToString() + "\n";
                    lStr += "     Overstrength (Omega) X: " + lCriteria.OmegaX.ToString() + ", Y: " +
                        lCriteria.OmegaY.ToString() +  ", Z: " + lCriteria.OmegaZ.ToString() + "\n";
                    lStr += "     Redundancy (Rho) X:" + lCriteria.RhoX.ToString() + ", Y: " + lCriteria.RhoY.ToString() +
                        ", Z: " + lCriteria.RhoZ.ToString() + "\n";
                }
                else
                {
                    lStr += "No seismic loading\n";
                }

                lStr += @"Analysis Information:" + "\n";
                lStr += "     Concrete E Factor: " + lCriteria.ConcreteEFactor.ToString() + "\n";

                // Notes are appended as they are, with no trailing newline, and the heading is
                // skipped when the notes are null or empty.
                if (!string.IsNullOrEmpty(lCriteria.ProjectNotes))
                {
                    lStr += @"Project Notes:" + "\n";
                    lStr += lCriteria.ProjectNotes;
                }

                // The whole text goes into the one column as a single cell.
                lRow.AddCell(i++, lStr);
                lSuccess = true;
            }
            // Returns false when the report has no project, and in that case no row is added.
            return lSuccess;
        }

        public override bool IsAvailableForProject(IReadOnlyProject project)
        {
            return true;
        }
    }
}
