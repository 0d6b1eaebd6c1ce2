/*
 * Lays out a full information sheet for one member as a three-column grid of text blocks.
 * GenerateTable gathers three things: this member's results in each result case, the design
 * members that share its name, and the loads on it. It hands these to UIPlanCheck to build a
 * report category, then turns each subcategory into one cell holding its heading and indented
 * lines. Test mode always reports true, and IsAvailableForProject only needs the project to have
 * any member.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IXRARIX.Data.Report;
using IXRARIX.VisualAnalysis.Data.Structure;
using IXRARIX.VisualAnalysis.Data.Results;
using IXRARIX.Core.Utility.Reporting;
using IXRARIX.VisualAnalysis.Data.Design;
using IXRARIX.VisualAnalysis.Data.Loads;

namespace IXRARIX.VisualAnalysis.Data.Reporting
{
	internal class SingleMemberPlanCheckTable : BaseSingleMemberPlanCheck
	{
		private bool mOneMember;

		public SingleMemberPlanCheckTable(IXRARIX.VisualAnalysis.Data.Structure.Member m, IXRARIX.Data.Report.IReportTable parent, bool oneMember) :
			base("Member:", m, parent, IXRARIX.Data.Report.TableGroup.Project)
		{
			ShowColumnHeaders = false;
			SortOrder = IXRARIX.Data.Report.ColumnSortOrder.Ascending;

			AddTableColumn("Parameters", true, false);
			AddTableColumn("Parameters1", true, false);
			AddTableColumn("Parameters2", true, false);

			ResetTableDefaults();

			DataAlignTop = true;
			PageBreakBefore = true;

			mOneMember = oneMember;
		}

		public override string Description
		{
			get
			{
				return "Displays a complete set of available information for a member.";
			}
		}

		public override IXRARIX.Data.Report.ReportTable CloneDefault()
		{
			return new SingleMemberPlanCheckTable(Member, this, mOneMember);
		}

		public override Type DataType
		{
			get { return typeof(IXRARIX.VisualAnalysis.Data.Structure.Member); }
		}

		public override bool AreSame(BaseSingleMemberPlanCheck table)
		{
			if (!(table is SingleMemberPlanCheckTable)) return false;

			SingleMemberPlanCheckTable cst = (SingleMemberPlanCheckTable)table;

			return table.Member == this.Member;
		}

		protected override bool GenerateTable(IVATextReport report, bool testOnly)
		{
			if (testOnly) return true;

			IXRARIX.Data.Report.TableRow row = null;

			// Pairs each result case with this member's result in it; cases without a result for
			// the member are left out.
			var resultCases = from cs in report.Project.Results
							  from memRes in cs.MemberResults
							  where memRes.DataObject == Member
							  select new Tuple<ResultCase, MemberResult>(cs, memRes);

			// Design members are matched by name, while results and loads are matched by the
			// member object.
			var mDesignMembers = from m in report.Project.Design.DesignMembers
								 where m.Name == Member.Name
								 select m;

			var mLoads = from l in report.Project.LoadManager.Loads
						 where l.DataElement == Member
						 select l;

			ReportCategory cat = new UIPlanCheck(Member, resultCases, mDesignMembers, mLoads, mOneMember, report).BuildReport();

			// Starting at 3 forces a new row for the first subcategory. The counter then runs 0,
			// 1, 2, so every fourth subcategory starts a row; five subcategories give rows [1, 2,
			// 3] and [4, 5, blank].
			int displayCnt = 3;
			foreach (ReportCategory planDM in cat.SubCategories)
			{
				displayCnt++;
				if (displayCnt > 2)
				{
					row = AddRow(Member);
					displayCnt = 0;
				}
				List<string> lines = new List<string>();
				lines.Add(planDM.Heading);
				foreach (ReportResult result in planDM.Results)
				{
					// Named results become "Name: Value" under a three-space indent, while unnamed
					// ones get a five-space indent and the value alone.
					if(result.Name != null) lines.Add("   " + result.Name.Trim() + ": " + result.Value);
					else lines.Add("     " + result.Value);
				}
				string cellData = String.Join(Environment.NewLine, lines);
				row.AddCell(displayCnt, cellData);
			}
			// Fills the remaining columns of the last row with spaces. With no subcategories the
			// counter stays 3 and nothing is added.
			for(int i = displayCnt + 1; i < 3; i++)
			{
				row.AddCell(i, "   ");
			}

			return true;
		}

		public override bool IsAvailableForProject(IReadOnlyVAProject project)
		{
			if (project.Model.Members.Any()) return true;

			return false;
		}
	}
}
