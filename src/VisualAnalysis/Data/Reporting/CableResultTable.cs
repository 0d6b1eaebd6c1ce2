/*
 * Builds the cable results report table. For each result case with real results, every cable
 * result whose cable name matches a cable in the report yields several rows, one per sampled
 * position along the cable. GenerateTable walks the cases and hands each match to GenerateRow,
 * which fills cells in the same order the constructor declares the columns. With testOnly set, a
 * caller learns whether any row would be produced without any rows being added.
 * IsAvailableForProject only checks whether any project result holds cable results.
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
    class CableResultTable : VAReportTable
    {
        public CableResultTable() : base("Cable Results", TableGroup.Results, true)
        {
            // Cell indexes in GenerateRow follow this column order, so adding, removing or moving
            // a column here needs the matching cell change there.
            AddTableColumn("Cable",           true, false);
            AddTableColumn("Result Case",      true, false);
            AddTableColumn("Offset",           ETUnit.LENGTH_LARGE_UNIT, true, false);
            AddTableColumn("Dx",               ETUnit.LENGTH_SMALL_UNIT, false, true);
            AddTableColumn("Dy",               ETUnit.LENGTH_SMALL_UNIT, true, true);
            AddTableColumn("Dz",               ETUnit.LENGTH_SMALL_UNIT, false, true);
            AddTableColumn("Fx",               ETUnit.FORCE_UNIT, true, true);
            AddTableColumn("fa",               ETUnit.STRESS_UNIT, true, true);

            ResetTableDefaults();
        }

        public override string Description
        {
            get
            {
                return "Displays one row per cable per result case with all cable results.";
            }
        }

        public override ReportTable CloneDefault()
        {
            return new CableResultTable();
        }

        public override Type DataType
        {
            get
            {
                return typeof(CableResult);
            }
        }

        protected override bool GenerateTable(IVATextReport report, bool testOnly)
        {
            bool rv = false;

            List<Cable> cables = report.Cables.ToList();

            foreach (ResultCase rcase in report.ResultCasesWithRealResults)
            {
                foreach (var result in rcase.CableResults)
                {
                    // Results are matched to cables by name. The first cable with that name is
                    // used, and results naming no cable in the report are skipped and add no rows.
                    var c = cables.Where(x => x.Name == result.CableName).FirstOrDefault();
                    if (c != null)
                    {
                        if (testOnly)
                        {
                            return true;
                        }

                        // Samples the cable at evenly spaced ratios from 0 to 1. For example, with
                        // five locations the ratios are 0, 0.25, 0.5, 0.75 and 1.
                        for (int i = 0; i < MemberResultLocations; i++)
                        {
                            GenerateRow(rcase.FullName, result, i / (double)(MemberResultLocations - 1), c);
                        }
                        rv = true;
                    }
                }
            }

            return rv;
        }

        private void GenerateRow(string rcName, CableResult result, double ratio, Cable c)
        {
            var row = AddRow(result);

            int i = 0;
            row.AddCell(i++, result.CableName, "");
            row.AddCell(i++, rcName, "");

            // Offset is the distance along the catenary length at this ratio, so a length of 20 at
            // ratio 0.25 gives 5.
            double offset = c.CatenaryLength * ratio;
            row.AddCell(i++, offset, "");
            row.AddCell(i++, result.ValueAtRatio(CableResults.GlobalDX , ratio), "");
            row.AddCell(i++, result.ValueAtRatio(CableResults.GlobalDY, ratio), "");
            row.AddCell(i++, result.ValueAtRatio(CableResults.GlobalDZ, ratio), "");
            row.AddCell(i++, result.ValueAtRatio(CableResults.Force, ratio), "");
            row.AddCell(i++, result.ValueAtRatio(CableResults.Stress, ratio), "");
        }

        public override bool IsAvailableForProject(IReadOnlyVAProject project)
        {
            return project.Results.Any(r => r.CableResults.Any());
        }
    }
}
