/*
 * Builds a concise plate force table with one row per plate, summarizing global moments and shears
 * across every result case in the report. GenerateTable gathers the plate results from all the
 * report's result cases, groups them by plate and keeps only plates the report lists. GenerateRow
 * hands each group to PlateGlobalForceSummary and writes its extremes. Each value cell carries the
 * ID of the result case that produced it, obtained through the report.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IXRARIX.Core.Engineering.Results;
using IXRARIX.Core.Utility;
using IXRARIX.Data.Report;
using IXRARIX.VisualAnalysis.Data.Results;
using IXRARIX.VisualAnalysis.Data.Structure;

namespace IXRARIX.VisualAnalysis.Data.Reporting
{
	internal class PlateConciseGlobalForcesTable : VAReportTable
	{
		// constructors

		public PlateConciseGlobalForcesTable()
			: base("Plate Global Forces", TableGroup.Results, false)
		{
			// set columns
			AddTableColumn("Plate", true, false);
			// MX, MY and MZ get separate Min and Max columns, while MXY and the shears get one
			// most-extreme column each, matching the pairs and single values written in
			// GenerateRow.
			AddTableColumn("MX Min", Core.Units.ETUnit.LINEAR_MOMENT_UNIT, true, true);
			AddTableColumn("MX Max", Core.Units.ETUnit.LINEAR_MOMENT_UNIT, true, true);
			AddTableColumn("MY Min", Core.Units.ETUnit.LINEAR_MOMENT_UNIT, true, true);
			AddTableColumn("MY Max", Core.Units.ETUnit.LINEAR_MOMENT_UNIT, true, true);
			AddTableColumn("MZ Min", Core.Units.ETUnit.LINEAR_MOMENT_UNIT, true, true);
			AddTableColumn("MZ Max", Core.Units.ETUnit.LINEAR_MOMENT_UNIT, true, true);
			AddTableColumn("MXY", Core.Units.ETUnit.LINEAR_MOMENT_UNIT, false, true);
			AddTableColumn("VX", Core.Units.ETUnit.LINEAR_FORCE_UNIT, true, true);
			AddTableColumn("VY", Core.Units.ETUnit.LINEAR_FORCE_UNIT, true, true);
			AddTableColumn("VZ", Core.Units.ETUnit.LINEAR_FORCE_UNIT, true, true);

			//Defaults.  Always last in all the tables!
			ResetTableDefaults();
		}

		// properties

		public override string Description
		{
			get { return "Displays one row per plate showing the range of global forces across all reported result cases."; }
		}

		// methods

		public override ReportTable CloneDefault()
		{
			return new PlateConciseGlobalForcesTable();
		}

		public override Type DataType
		{
			get { return typeof(Plate); }
		}

		protected override bool GenerateTable(IVATextReport report, bool testOnly)
		{
			bool retReduce = false;
			List<Plate> plates = report.AllPlates.ToList();

			// Group the Generator Results by Plate Object
			var resultSets = report.ResultCases.SelectMany(r => r.PlateResults).GroupBy(mr => mr.ModelObject);
			foreach (var set in resultSets)
			{
				// Plates missing from the report's plate list are skipped even when they have
				// results.
				if (plates.Contains(set.Key) && set.Any())
				{
					if (testOnly) return true;

					// The delegate maps each plate result to its result case ID, so the summary
					// can record which case gave each extreme.
					var summary = new PlateGlobalForceSummary(set, pr => report.GetResultCaseID(pr as Result));

					GenerateRow(set.Key, summary);

					retReduce = true;
				}
			}

			return retReduce;
		}


		private void GenerateRow(Plate plate, PlateGlobalForceSummary summary)
		{
			TableRow row = AddRow(plate);
			int i = 0;

			row.AddCell(i++, plate.Name);

			// Each cell takes the value and its case ID together, so the table can show which case
			// the extreme came from.
			row.AddCell(i++, summary.MomentX.Min, summary.MomentX.MinID);
			row.AddCell(i++, summary.MomentX.Max, summary.MomentX.MaxID);

			row.AddCell(i++, summary.MomentY.Min, summary.MomentY.MinID);
			row.AddCell(i++, summary.MomentY.Max, summary.MomentY.MaxID);

			row.AddCell(i++, summary.MomentZ.Min, summary.MomentZ.MinID);
			row.AddCell(i++, summary.MomentZ.Max, summary.MomentZ.MaxID);

			row.AddCell(i++, summary.MomentXY.MostExtreme, summary.MomentXY.MostExtremeID);

			row.AddCell(i++, summary.ShearX.MostExtreme, summary.ShearX.MostExtremeID);
			row.AddCell(i++, summary.ShearY.MostExtreme, summary.ShearY.MostExtremeID);
			row.AddCell(i++, summary.ShearZ.MostExtreme, summary.ShearZ.MostExtremeID);
		}

		public override bool IsAvailableForProject(IReadOnlyVAProject project)
		{
			// Available whenever any result set holds plate results, whichever plates a report
			// later includes.
			return project.Results.Any(r => r.PlateResults.Any());
		}
	}
}
