/*
 * Builds a legend table that lists each result case with its report ID, two entries per row,
 * ordered by ID. The case list passed to the constructor is kept in a static field. Every
 * instance, and each clone made by CloneDefault, therefore reads whichever list the most recent
 * constructor stored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IXRARIX.Data.Report;
using IXRARIX.VisualAnalysis.Data.Structure;
using IXRARIX.Core.Units;
using IXRARIX.VisualAnalysis.Data;
using IXRARIX.VisualAnalysis.Data.Results;
using IXRARIX.Core.Utility.Reporting;
using IXRARIX.VisualAnalysis.Data.Design;

namespace IXRARIX.VisualAnalysis.Data.Reporting
{
	internal class ResultCasePlanCheckTable : BaseSingleMemberPlanCheck
	{
		private static List<ResultCase> mResultCases;

		public ResultCasePlanCheckTable(IXRARIX.Data.Report.IReportTable parent, List<ResultCase> cases) :
			base("Result Case Legend", null, parent, IXRARIX.Data.Report.TableGroup.Project)
		{
			ShowColumnHeaders = false;
			SortOrder = IXRARIX.Data.Report.ColumnSortOrder.Ascending;

			AddTableColumn("Parameters", true, false);
			AddTableColumn("Parameters2", true, false);
			

			ResetTableDefaults();

			DataAlignTop = true;
			PageBreakBefore = true;

			mResultCases = cases;
		}

		public override string Description
		{
			get
			{
				return "Displays a legend for result case IDs used in the plan check tables.";
			}
		}

		public override IXRARIX.Data.Report.ReportTable CloneDefault()
		{
			return new ResultCasePlanCheckTable(this, mResultCases);
		}

		public override Type DataType
		{
			get { return typeof(IXRARIX.VisualAnalysis.Data.Structure.Member); }
		}

		public override bool AreSame(BaseSingleMemberPlanCheck table)
		{
			// Any two legend tables count as the same, whatever cases they hold.
			if (!(table is ResultCasePlanCheckTable)) return false;
			return true;
		}

		protected override bool GenerateTable(IVATextReport report, bool testOnly)
		{
			if (testOnly) return mResultCases.Count() > 0;

			IXRARIX.Data.Report.TableRow row = null;

			// Starting at 2 makes the first pass exceed 1 and open a row. After that the counter
			// alternates 0, 1, so cases fill columns 0 and 1 and every third case starts a new
			// row; three cases give rows [A, B] and [C, blank].
			int displayCnt = 2;
			foreach (ResultCase c in mResultCases.OrderBy(c=>report.GetResultCaseID(c)))
			{
				displayCnt++;
				if (displayCnt > 1)
				{
					row = AddRow(null);
					displayCnt = 0;
				}
				string resultId = report.GetResultCaseID(c);
				string cellData = "(" + resultId + ")" + " " + c.FullName;
				row.AddCell(displayCnt, cellData);
			}
			// Pads an unfilled last column with spaces when the final case landed in column 0.
			// With no cases the counter stays 2, no row exists and this loop does not run.
			for (int i = displayCnt + 1; i < 2; i++)
			{
				row.AddCell(i, "   ");
			}

			return true;
		}

		public override bool IsAvailableForProject(IReadOnlyVAProject project)
		{
			return project.Model.Members.Any();
		}
	}

}
