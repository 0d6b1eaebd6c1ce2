/*
 * Builds the spring support results table, with one row per matching spring result for each result
 * case with real results. GenerateTable matches results to the report's springs by model object
 * name and passes each match to GenerateRow. GenerateRow fills either the translational or the
 * rotational pair of columns and writes zeros in the other pair. With testOnly set, the first
 * match returns true without adding rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IXRARIX.Core.Utility;
using IXRARIX.VisualAnalysis.Data.Loads;
using IXRARIX.Data.Report;
using IXRARIX.Core.Units;
using IXRARIX.VisualAnalysis.Data.Structure;
using IXRARIX.VisualAnalysis.Data.Results;
using IXRARIX.Core.Interfaces;
using IXRARIX.VisualAnalysis.Data.Analysis;
using IXRARIX.Core.Engineering.Results;

namespace IXRARIX.VisualAnalysis.Data.Reporting
{
    class SpringResultTable : VAReportTable
    {
        public SpringResultTable() : base("Spring Support Results", TableGroup.Results, true)
        {
            AddTableColumn("Spring",           true, false);
            AddTableColumn("Result Case",      true, false);
            AddTableColumn("Force",            ETUnit.FORCE_UNIT, true, true);
            AddTableColumn("Elongation",       ETUnit.LENGTH_SMALL_UNIT, true, true);
            AddTableColumn("Moment",           ETUnit.MOMENT_UNIT, true, true);
            AddTableColumn("Twist",            ETUnit.ANGLE_UNIT, true, true);

            ResetTableDefaults();
        }

        public override string Description
        {
            get
            {
                return "Displays one row per spring per result case showing spring-support results";
            }
        }

        public override ReportTable CloneDefault()
        {
            return new SpringResultTable();
        }

        public override Type DataType
        {
            get
            {
                return typeof(SpringResult);
            }
        }

        protected override bool GenerateTable(IVATextReport report, bool testOnly)
        {
            bool rv = false;
            List<Spring> springs = report.Springs.ToList();

            foreach (ResultCase rcase in report.ResultCasesWithRealResults)
            {
                foreach (var result in rcase.SpringResults)
                {
                    // The first spring with the same name is used, and results with no matching
                    // spring add no row.
                    var s = springs.Where(x => x.Name == result.ModelObject.Name).FirstOrDefault();
                    if (s != null)
                    {
                        if (testOnly)
                        {
                            return true;
                        }

                        GenerateRow(rcase.FullName, result, s);
                        rv = true;
                    }
                }
            }

            return rv;
        }

        private void GenerateRow(string rcName, SpringResult result, Spring s)
        {
            var row = AddRow(result.ModelObject);
            int i = 0;
            row.AddCell(i++, s.Name, "");
            row.AddCell(i++, rcName, "");

            // Translational springs fill force and elongation and write zero moment and twist. Any
            // other spring type writes the zeros first and puts the same local force value in the
            // moment column.
            if (s.SpringType == SpringType.Translational)
            {
                row.AddCell(i++, result.LocalForce, "");
                // An infinitely stiff spring reports zero elongation instead of dividing by its
                // stiffness. Otherwise elongation is force over stiffness, so a force of 10 on a
                // stiffness of 4 gives 2.5.
                double elongation = 0;
                if (!s.InfinitelyStiff)
                {
                    elongation = result.LocalForce / s.Stiffness;
                }

                row.AddCell(i++, elongation, "");
                row.AddCell(i++, 0d, "");
                row.AddCell(i++, 0d, "");
            }
            else
            {
                row.AddCell(i++, 0d, "");
                row.AddCell(i++, 0d, "");
                row.AddCell(i++, result.LocalForce, "");
                // Twist follows the same rule as elongation: zero when the spring is infinitely
                // stiff, otherwise the local value divided by stiffness.
                double twist = 0;
                if (!s.InfinitelyStiff)
                {
                    twist = result.LocalForce / s.Stiffness;
                }

                row.AddCell(i++, twist, "");
            }
        }

        public override bool IsAvailableForProject(IReadOnlyVAProject project)
        {
            // Availability only asks whether any project result has spring results, so generation
            // can still find no matching spring.
            return project.Results.Any(r => r.SpringResults.Any());
        }

    }
}
