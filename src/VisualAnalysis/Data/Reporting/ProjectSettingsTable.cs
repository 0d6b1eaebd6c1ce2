/*
 * Renders the project's settings as one block of text in a single cell without headers.
 * GenerateTable builds the text with a StringBuilder in sections: enabled building-code load
 * combinations, general settings, seismic data, wind data, analysis data, and project notes when
 * present. It returns true only when the report has a project, and in test mode it returns before
 * building anything. IsAvailableForProject always returns true, so availability does not depend on
 * model content.
 */
using System.Linq;
using System.Text;
using IXRARIX.Core.Units;
using IXRARIX.Data.Report;

namespace IXRARIX.VisualAnalysis.Data.Reporting
{
    internal class ProjectSettingsTable : VAReportTable
    {
        public ProjectSettingsTable()
            : base("Project Settings", TableGroup.Project, onlyShowWhenThereIsData: false)
        {
            AddTableColumn("Project Settings", ensurePresence: true);
            ResetTableDefaults();
            ShowColumnHeaders = false;
        }

        public override string Description => "Displays a list of input information for the project.";

        public override ReportTable CloneDefault()
        {
            return new ProjectSettingsTable();
        }

        public override System.Type DataType
        {
            get { return typeof(VACriteria); }
        }

        protected override bool GenerateTable(IVATextReport report, bool testOnly)
        {
            bool tableHasData = false;
            // With no project there is nothing to print, so false is returned and no row is added.
            if (report.Project != null)
            {
                if (testOnly == true)
                    return true;
                tableHasData = true;

                StringBuilder s = new StringBuilder();
                var loads = report.Project.LoadManager;
                s.AppendLine("Building Code Load Combinations:");
                // Only codes the load manager reports as enabled are listed, one per tab-indented
                // line. With none enabled, the heading is followed directly by General Settings.
                foreach (var code in loads.BuildingCodeNames.Where(x => loads.IsCodeEnabled(x)))
                {
                    s.AppendLine("\t" + code);
                }

                var criteria = report.Project.Criteria;
                s.AppendLine("General Settings:");
                s.AppendLine("\tVertical Direction: " + criteria.VerticalDirection.ToString());
                // Ground elevation is read from the wind criteria here and printed again under
                // Wind Data.
                s.AppendLine("\tGround Elevation: " + Unit.ShowWithUnit(criteria.WindCriteria.GroundElevation, ETUnit.LENGTH_LARGE_UNIT));
                s.AppendLine("\tOccupancy Risk Category: " + criteria.RiskCategory.ToString());
                s.AppendLine("Seismic Data:");
                s.AppendLine($"\tSeismic Design Category: {criteria.SeismicDesignCategory}");
                // Dimensionless factors go through ShowNoUnit with UNITLESS_UNIT. Lengths and the
                // absolute force tolerance go through ShowWithUnit with their own unit.
                s.AppendLine("\tSpectral Acceleration SDs: " + Unit.ShowNoUnit(criteria.SDS, ETUnit.UNITLESS_UNIT));
                s.AppendLine("\tOverstrength (Omega) X: " + Unit.ShowNoUnit(criteria.OmegaX, ETUnit.UNITLESS_UNIT) + ", Y: " + Unit.ShowNoUnit(criteria.OmegaY, ETUnit.UNITLESS_UNIT) + ", Z: " + Unit.ShowNoUnit(criteria.OmegaZ, ETUnit.UNITLESS_UNIT));
                s.AppendLine("\tRedundancy (Rho) X: " + Unit.ShowNoUnit(criteria.RhoX, ETUnit.UNITLESS_UNIT) + " , Y: " + Unit.ShowNoUnit(criteria.RhoY, ETUnit.UNITLESS_UNIT) + ", Z: " + Unit.ShowNoUnit(criteria.RhoZ, ETUnit.UNITLESS_UNIT));
                s.AppendLine("Wind Data:");
                // Wind speed and gust factor are printed with ToString rather than through the
                // unit system, so the wind speed label states its unit.
                s.AppendLine("\tWind Speed (mph): " + criteria.WindCriteria.WindSpeed.ToString());
                s.AppendLine("\tMean Roof Height: " + Unit.ShowWithUnit(criteria.WindCriteria.MeanRoofHeight, ETUnit.LENGTH_LARGE_UNIT));
                s.AppendLine("\tGround Elevation: " + Unit.ShowWithUnit(criteria.WindCriteria.GroundElevation, ETUnit.LENGTH_LARGE_UNIT));
                s.AppendLine("\tGust Factor: " + criteria.WindCriteria.GustFactor.ToString());
                s.AppendLine("Analysis Data:");
                s.AppendLine("\tAnalysis Method: " + criteria.StaticAnalysisMethod.ToString());
                s.AppendLine("\tPerformance: " + criteria.Performance.ToString());
                s.AppendLine("\tForce Tolerance: " + Unit.ShowNoUnit(criteria.ForceTolerance, ETUnit.UNITLESS_UNIT));
                s.AppendLine("\tAbsolute Force Tolerance: " + Unit.ShowWithUnit(criteria.AbsoluteForceTolerance, ETUnit.FORCE_UNIT));
                s.AppendLine("\tDisplacement Tolerance: " + Unit.ShowNoUnit(criteria.DisplacementTolerance, ETUnit.UNITLESS_UNIT));
                s.AppendLine("\tLoad Stepping Points: " + criteria.LoadSteppingPoints);
                // Notes are added after a blank line only when not empty. A null or empty note
                // adds nothing.
                if (!string.IsNullOrEmpty(criteria.ProjectNotes)) {
                    s.AppendLine("");
                    s.AppendLine("Additional Note:");
                    s.AppendLine(criteria.ProjectNotes);
                }
                // The whole text goes into cell 0 of a single row that is tied to no object.
                var row = AddRow(null);

                row.AddCell(0, s.ToString());
            }
            return tableHasData;
        }

        public override bool IsAvailableForProject(IReadOnlyVAProject project)
        {
            return true;
        }
    }
}
