/*
 * Builds the detailed member stress table, with one row per sampling point along a member for each
 * result case that has real results. A member result is used only if its member is found by name
 * in the report and is not a rigid link. GenerateTable walks the cases and results and turns each
 * sampling index into a length ratio. GenerateRow reads axial, bending and combined stresses at
 * that ratio and writes them in column order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IXRARIX.Data.Report;
using IXRARIX.VisualAnalysis.Data.Results;
using IXRARIX.VisualAnalysis.Data.Structure;
using IXRARIX.Core.Engineering.Results;

namespace IXRARIX.VisualAnalysis.Data.Reporting
{
    internal class MemberStressTable : VAReportTable
    {
        // constructors

        public MemberStressTable()
            : base("Member Stresses, Detailed", TableGroup.Results, true)
        {
            // set columns
            AddTableColumn("Member", true, false);
            // Cells are filled by position in GenerateRow, so the order of the columns added here
            // must match the order of its AddCell calls.
            AddTableColumn("Result Case", true, false);
            AddTableColumn("Offset", Core.Units.ETUnit.LENGTH_LARGE_UNIT, true, false);
            AddTableColumn("fa", Core.Units.ETUnit.STRESS_UNIT, true, true);
            AddTableColumn("fby minus z", Core.Units.ETUnit.STRESS_UNIT, false, true);
            AddTableColumn("fby plus z", Core.Units.ETUnit.STRESS_UNIT, false, true);
            AddTableColumn("fbz minus y", Core.Units.ETUnit.STRESS_UNIT, true, true);
            AddTableColumn("fbz plus y", Core.Units.ETUnit.STRESS_UNIT, true, true);
            AddTableColumn("fc combined, max", Core.Units.ETUnit.STRESS_UNIT, true, true);
            AddTableColumn("fc combined, min", Core.Units.ETUnit.STRESS_UNIT, true, true);

            //Defaults.  Always last in all the tables!
            ResetTableDefaults();

			ExtremeFilter = ExtremeFilter.ShowAllDefault;
		}

        // properties

        public override string Description
        {
            get { return "Displays one row per member per offset per result case, with input information."; }
        }

        // methods

        public override ReportTable CloneDefault()
        {
            return new MemberStressTable();
        }

        public override Type DataType
        {
            get { return typeof(Member); }
        }

        protected override bool GenerateTable(IVATextReport report, bool testOnly)
        {
            // Stays false when no case has a qualifying member result, so the caller learns the
            // table is empty.
            bool retReduce = false;
            List<Member> members = report.Members.ToList();

            foreach (var set in report.ResultCasesWithRealResults)
            {
                foreach (MemberResult result in set.MemberResults)
                {
                    // A name match takes the first report member with that name, and a result
                    // whose member is not in the report's member list is skipped.
                    Member member = members.FirstOrDefault(x => x.Name == result.MemberName); // need to grab member object any way depending on string.
                    if (member != null && !member.IsARigidLink)
                    {
                        for (int i = 0; i < MemberResultLocations; i++)
                        {
                            // Test mode returns at the first row that would be written, before any
                            // row is added.
                            if (testOnly) return true;

                            // Spreads the sampling points evenly from the start to the end of the
                            // member: with 5 locations the ratios are 0, 0.25, 0.5, 0.75 and 1.
                            double ratio = i / (double)(MemberResultLocations - 1);
                            GenerateRow(set.FullName, result, ratio);
                            retReduce = true;
                        }                        
                    }
                }
            }

            return retReduce;
        }


        private void GenerateRow(string rcName, MemberResult result, double ratio)
        {
            // The row, section and length come from the result's own model object, not from the
            // member found by name in GenerateTable.
            TableRow row = AddRow(result.ModelObject);
            double area = result.ModelObject.Section.Area;

            int i = 0;
            row.AddCell(i++, result.MemberName);
            row.AddCell(i++, rcName);
            // The offset is the distance from the member start, so a member of length 10 at ratio
            // 0.25 gives 2.5.
            double dist = result.ModelObject.Length * ratio;
            row.AddCell(i++, dist);

            double avgFa = result.ValueAtRatio(MemberStress.Fa, ratio); //fa;
            row.AddCell(i++, avgFa); // "Fa"

            // fbz and fby are reused as scratch holders for each pair below, so the column a value
            // lands in is set by the order of the AddCell calls, not by the variable name.
            double fbz = result.ValueAtRatio(MemberStress.Fbmz, ratio);
            double fby = result.ValueAtRatio(MemberStress.Fbpz, ratio);
            row.AddCell(i++, fbz); //"fby minus z"
            row.AddCell(i++, fby); //"fby plus z"
            
            fby = result.ValueAtRatio(MemberStress.Fbpy, ratio);
            fbz = result.ValueAtRatio(MemberStress.Fbmy, ratio);
            row.AddCell(i++, fbz); //"fbz minus y"
            row.AddCell(i++, fby); //"fbz plus y"

            fby = result.ValueAtRatio(MemberStress.Fcmax, ratio);
            fbz = result.ValueAtRatio(MemberStress.Fcmin, ratio);
            row.AddCell(i++, fby); //"fc combined, max"
            row.AddCell(i++, fbz); //"fc combined, min"

        }

        /// <summary>
        /// Offers the table when any result set has a member result on a member that is not a rigid
        /// link, checking project results rather than the report's cases with real results.
        /// </summary>
        public override bool IsAvailableForProject(IReadOnlyVAProject project)
        {
            return project.Results.Any(r => r.MemberResults.Any(mr => !mr.ModelObject.IsARigidLink));
        }
    }
}
