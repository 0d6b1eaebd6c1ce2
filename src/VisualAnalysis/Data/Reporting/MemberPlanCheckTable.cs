/*
 * Builds a composite report section from sub-tables: each reported member gets a plan-check table,
 * plus a design-check table when a design member with a check refers to it. The distinct result
 * cases holding results for those members are gathered along the way and handed to one shared
 * result-case table at the end. The sub-table list is regenerated and passed to UpdateSubTables
 * along with a matching rule.
 */
using IXRARIX.Data.Report;
using IXRARIX.VisualAnalysis.Data.Loads;
using IXRARIX.VisualAnalysis.Data.Reporting;
using IXRARIX.VisualAnalysis.Data.Structure;
using System;
using System.Collections.Generic;
using System.Linq;

namespace IXRARIX.VisualAnalysis.Data.Reporting
{
	public class MemberPlanCheckTable : VAReportTable
	{

		public MemberPlanCheckTable() : base("Member Plan Check", TableGroup.Project, true)
		{
			ResetTableDefaults();
		}

		public override string Description => @"Displays a complete set of available information for group of members.";
		public override ReportTable CloneDefault() => new MemberPlanCheckTable();
		public override Type DataType => typeof(LoadCase);

		protected override bool GenerateTable(IVATextReport report, bool testOnly) =>
			UpdateSubTables(report, testOnly, GetTables(report),
				(_a, _b) =>
				{
					// Only two BaseSingleMemberPlanCheck tables can be matched, via AreSame; any
					// other pair, including mixed types, counts as different.
					if (_a is BaseSingleMemberPlanCheck a
					 && _b is BaseSingleMemberPlanCheck b)
						return a.AreSame(b);
					return false;
				});

		private IEnumerable<ReportTable> GetTables(IVATextReport report)
		{
			var tables = new List<ReportTable>();
			bool oneTablePer = false;
			// Holds each result case once, in order of first appearance; Contains uses the list's
			// default equality.
			List<IXRARIX.VisualAnalysis.Data.Results.ResultCase> ResultCasesAdded = new List<IXRARIX.VisualAnalysis.Data.Results.ResultCase>();

			foreach (var m in report.Members)
			{
				tables.Add(new SingleMemberPlanCheckTable(m, this, oneTablePer));
				// Only design members whose Check is set count, so a member listed in design
				// without a check gets no design-check table.
				if (report.Project.Design.DesignMembers.Any(mm => mm.Check != null && mm.Member == m))
{
					tables.Add(new SingleMemberDesignCheckTable(m, this));
				}

				if (!oneTablePer) {
					// Flattens every result case into (case, member result) pairs for this member;
					// a case with several matching results yields repeated pairs, which the
					// Contains test collapses.
					foreach (var Results in
						report.Project.Results.SelectMany(x => x.MemberResults.Where<IXRARIX.VisualAnalysis.Data.Results.MemberResult>(mr => mr.DataObject == m), (Case, MemRes) => new Tuple<IXRARIX.VisualAnalysis.Data.Results.ResultCase, IXRARIX.VisualAnalysis.Data.Results.MemberResult> (Case, MemRes) ))
					{
						if (!ResultCasesAdded.Contains(Results.Item1))
							ResultCasesAdded.Add(Results.Item1);
					}
				}
			}

			// Skipped when no result case holds results for any reported member, so no empty
			// result-case table is added.
			if (!oneTablePer && ResultCasesAdded.Count > 0)
			{
				tables.Add(new ResultCasePlanCheckTable(this, ResultCasesAdded));
			}

			return tables;
		}

		public override bool IsAvailableForProject(IReadOnlyVAProject project)
		{
			return project.Model.Members.Any();
		}
	}
}
