/*
 * Builds the project-level table of result cases, one row per result case the report lists. Most
 * cells come from private helpers that inspect the case's Parent. A FactoredCombination parent
 * supplies the design type, seismic type and effective equation, a ResultSuperpositionCase parent
 * supplies only the design type, and any other parent falls back to NoDesign or N.A. Result type
 * and time come from the case's own type.
 */
using IXRARIX.Core.Units;
using IXRARIX.Core.Utility;
using IXRARIX.Data.Load;
using IXRARIX.Data.Report;
using IXRARIX.FEA;
using IXRARIX.VisualAnalysis.Data.Loads;
using IXRARIX.VisualAnalysis.Data.Results;

using System;
using System.Linq;

namespace IXRARIX.VisualAnalysis.Data.Reporting
{
	public class ResultCaseTable : VAReportTable
	{
		public ResultCaseTable() : base("Result Cases", TableGroup.Project, true)
        {
			AddTableColumn("Name", true); //Name

			AddTableColumn("ID", true); //ID

			AddTableColumn("Design Checks", true); //Checks

			AddTableColumn("Result Type", true); //Result Type

			AddTableColumn("P-Delta?", true); //P-Delta

			AddTableColumn("Seismic Type", true); //Seismic Type

			AddTableColumn("Effective Equation", false); //Effective equation

			AddTableColumn("Time", false); //Time

			AddTableColumn("Scale", ETUnit.UNITLESS_UNIT, false); //Scale

			ResetTableDefaults();
        }


		public override string Description { get {  return "Displays one row per result case."; } }

		public override ReportTable CloneDefault()
		{
			return new ResultCaseTable();
		}

		public override Type DataType
		{
			get { return typeof(ResultCase); }
		}

		protected override bool GenerateTable(IVATextReport report, bool testOnly)
		{
			bool addedRows = false;

			foreach (ResultCase rc in report.ResultCases)
			{
				if (testOnly)
					return true;

				var row = AddRow(null);

				var col = 0;

				row.AddCell(col++, rc.FullName); //Name

				// The ID is looked up through the report, not read from the case.
				row.AddCell(col++, report.GetResultCaseID(rc)); //ID

				row.AddCell(col++, DesignChecks(rc));

				row.AddCell(col++, ResultType(rc));

				row.AddCell(col++, rc.IncludesGeometricK ? "Yes" : "No");

				row.AddCell(col++, SeismicType(rc));

				row.AddCell(col++, EffectiveEquation(rc));

				row.AddCell(col++, Time(rc));

				row.AddCell(col++, rc.Scale);

				addedRows = true;
			}

			return addedRows;
		}

		/// <summary>
		/// Returns Normal or Over-Strength only when the parent is a factored combination
		/// containing seismic loads. For example, such a combination with IsSeismicOS set reports
		/// Over-Strength, while a non-seismic combination reports N.A.
		/// </summary>
		private string SeismicType(ResultCase rc)
		{
			var c = rc.Parent as FactoredCombination;
			if (c is not null && c.ContainsSeismic)
			{
				if (!c.IsSeismicOS)
					return "Normal";
				else
					return "Over-Strength";
			}

			return "N.A.";
		}

		/// <summary>
		/// Maps each ResultCaseType to display text and labels static cases that are DAMResultCase
		/// separately; any unlisted type throws, so a new result case type needs its own case here.
		/// </summary>
		private string ResultType(ResultCase rc)
		{
			switch (rc.ResultCaseType)
			{
				case ResultCaseType.Static:
					return rc is DAMResultCase ? "Static (D.A.M.)" : "Static";
				case ResultCaseType.ModeShape:
					return "Mode Shape";
				case ResultCaseType.DynamicResponse:
					return "Dynamic Response";
				case ResultCaseType.TimeStep:
					return "Time History";
				case ResultCaseType.InfluenceLine:
					return "Influence Line";
				case ResultCaseType.Envelope:
					return "Envelope";
				default:
					throw new IXRARIXException("new result case type?");
			}
		}


		/// <summary>
		/// Only time history result cases carry a time, shown with the time unit; all others show
		/// N.A.
		/// </summary>
		private string Time(ResultCase rc)
		{
			if (rc is not TimeHistoryResultCase thrc)
				return "N.A.";

			return Unit.show(ETUnit.TIME_UNIT, thrc.Time, ETUnitFormat.NICE_UNIT, -1, ETShowUnit.SHOW_UNIT);
		}

		/// <summary>
		/// Falls back to the NoDesign name when the parent is neither a factored combination nor a
		/// superposition case.
		/// </summary>
		private string DesignChecks(ResultCase rc)
		{
			if(rc.Parent is FactoredCombination c)
				return LoadUtilities.CombinationTypeName(c.CombinationType);

			if (rc.Parent is ResultSuperpositionCase rsp)
				return LoadUtilities.CombinationTypeName(rsp.DesignType);

			return LoadUtilities.CombinationTypeName(CombinationType.NoDesign);
		}

		private string EffectiveEquation(ResultCase rc)
		{
			if (rc.Parent is FactoredCombination c)
				return c.EffectiveEquation;

			return "N.A.";
		}


		public override bool IsAvailableForProject(IReadOnlyVAProject project)
		{
			return project.Results.Any();
		}
	}
}
