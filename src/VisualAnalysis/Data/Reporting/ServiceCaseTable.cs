/*
 * Builds the service load case report table, writing one row of input settings for every service
 * case in the report, in the order the report lists them. Unlike the result tables, there is no
 * name matching. With testOnly set, the first service case returns true before any row is added,
 * and the result is false only when there are no service cases. IsAvailableForProject looks at the
 * project's load manager rather than at the report.
 */
using System;
using System.Linq;
using IXRARIX.Core.Utility;
using IXRARIX.VisualAnalysis.Data.Loads;
using IXRARIX.Data.Report;
using IXRARIX.Core.Units;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Engineering.Plate;
using IXRARIX.Core.Engineering.Results;

namespace IXRARIX.VisualAnalysis.Data.Reporting
{
    public class ServiceCaseTable : VAReportTable
    {
        public ServiceCaseTable() : base("Service Load Cases", TableGroup.Project, true)
        {
            // GenerateTable adds cells by an index counter in this same column order, so columns
            // and cells have to change together.
            AddTableColumn("Name",              true, false);
            AddTableColumn("Source",            true, false);
            AddTableColumn("SelfWeight",        true, false);
            AddTableColumn("Self X",            ETUnit.UNITLESS_UNIT, false, false);
            AddTableColumn("Self Y",            ETUnit.UNITLESS_UNIT, false, false);
            AddTableColumn("Self Z",            ETUnit.UNITLESS_UNIT, false, false);
            AddTableColumn("Loads",             true, true);
            AddTableColumn("Pattern",           true, true);
            AddTableColumn("In Codes",          false, false);
            AddTableColumn("Analyze",           false, false);

            ResetTableDefaults();
        }

        public override string Description
        {
            get
            {
                return "Displays one row per service load case, with input information.";
            }
        }

        public override ReportTable CloneDefault()
        {
            return new ServiceCaseTable();
        }

        public override Type DataType
        {
            get
            {
                return typeof(ServiceCase);
            }
        }

        protected override bool GenerateTable(IVATextReport report, bool testOnly)
        {
            bool rv = false;
            foreach (var sc in report.ServiceCases)
            {
                if (testOnly)
                {
                    return true;
                }

                var row = AddRow(sc);

                int i = 0;
                row.AddCell(i++, sc.Name, "");
                row.AddCell(i++, sc.LoadSource.GetNiceName(), "");
                row.AddCell(i++, sc.SelfWeightType.GetNiceName(), "");
                // Each axis factor is requested with the project's vertical direction passed in,
                // one call per global axis.
                row.AddCell(i++, sc.SelfWeightFactor(Cartesian.X, report.Project.Criteria.VerticalDirection), "");
                row.AddCell(i++, sc.SelfWeightFactor(Cartesian.Y, report.Project.Criteria.VerticalDirection), "");
                row.AddCell(i++, sc.SelfWeightFactor(Cartesian.Z, report.Project.Criteria.VerticalDirection), "");
                row.AddCell(i++, sc.LoadCount, "");
                row.AddCell(i++, sc.LoadPattern, "");
                // Booleans are written as Yes or No text rather than as values.
                row.AddCell(i++, sc.IncludeInBuildingCodes ? "Yes" : "No", "");
                row.AddCell(i++, sc.IncludeInAnalysis ? "Yes" : "No", "");
                rv = true;
            }
            return rv;
        }

        public override bool IsAvailableForProject(IReadOnlyVAProject project)
        {
            return project.LoadManager.ServiceCases.Any();
        }
    }
}
