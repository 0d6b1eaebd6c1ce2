/*
 * Builds a concise plate stress table with up to three rows per plate, one each for the bottom,
 * mid and top planes, summarizing local stresses across all result cases in the report.
 * GenerateTable groups the plate results by plate and keeps only plates the report lists.
 * GenerateRow applies the plane filter to each plane. For each plane that passes, it builds a
 * PlateLocalStressSummary and writes the min and max normal stresses and the most extreme shear
 * stress, each tagged with its result case ID.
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
	internal class PlateConciseLocalStressTable : VAReportTable
	{   
		// constructors

		public PlateConciseLocalStressTable()
			: base("Plate Local Stresses", TableGroup.Results, false)
		{
			// set columns
			AddTableColumn("Plate", true, false);
			AddTableColumn("Plane", true, false);
			AddTableColumn("Sigma x Min", Core.Units.ETUnit.STRESS_UNIT, true, true);
			AddTableColumn("Sigma x Max", Core.Units.ETUnit.STRESS_UNIT, true, true);
			AddTableColumn("Sigma y Min", Core.Units.ETUnit.STRESS_UNIT, true, true);
			AddTableColumn("Sigma y Max", Core.Units.ETUnit.STRESS_UNIT, true, true);
			AddTableColumn("Tau xy", Core.Units.ETUnit.STRESS_UNIT, true, true);

			//Defaults.  Always last in all the tables!
			ResetTableDefaults();
		}

		// properties

		public override string Description
		{
			get { return "Displays one row per plate per selected plane(s), showing the range of local stresses across all reported result cases."; }
		}

		// methods

		public override ReportTable CloneDefault()
		{
			return new PlateConciseLocalStressTable();
		}

		public override Type DataType
		{
			get { return typeof(Plate); }
		}

		public override bool NeedsPlaneFilter
		{
			// Returns true so that this table takes a plane filter, which GenerateRow reads
			// through PlatePlaneFilter.
			get { return true; }
		}

		protected override bool GenerateTable(IVATextReport report, bool testOnly)
		{
			bool retReduce = false;
			List<Plate> plates = report.AllPlates.ToList();

			// Group the Generator Results by Plate Object
			var resultSets = report.ResultCases.SelectMany(r => r.PlateResults).GroupBy(mr => mr.ModelObject);
			foreach (var set in resultSets)
			{
				if (plates.Contains(set.Key) && set.Any())
				{
					// Test mode returns before the plane filter is applied, so it reports true for
					// any listed plate that has results.
					if (testOnly) return true;

					// Rows are attempted in bottom, mid, top order, and the filter in GenerateRow
					// decides which of them are added.
					GenerateRow(report, set, PlatePlane.BottomPlane);
					GenerateRow(report, set, PlatePlane.MidPlane);
					GenerateRow(report, set, PlatePlane.TopPlane);

					retReduce = true;
				}
			}

			return retReduce;
		}

		private void GenerateRow(IVATextReport report, IGrouping<Plate, PlateResult> set, PlatePlane plane)
		{
			// The cast compares the two enums by underlying value, so each PlatePlane value must
			// equal the matching PlaneFilter value for a single-plane filter to select its row.
			if (PlatePlaneFilter == PlaneFilter.AllPlanes || PlatePlaneFilter == (PlaneFilter)plane)
			{
				// The summary is built per plane, so the same results are scanned again for each
				// plane that passes the filter.
				var summary = new PlateLocalStressSummary(set, plane, pr => report.GetResultCaseID(pr as Result));

				Plate plate = set.Key;
				TableRow row = AddRow(plate);
				int i = 0;

				row.AddCell(i++, plate.Name);
				row.AddCell(i++, EnumHelpers.GetNiceName(plane));

				row.AddCell(i++, summary.Sigma_x.Min, summary.Sigma_x.MinID);
				row.AddCell(i++, summary.Sigma_x.Max, summary.Sigma_x.MaxID);

				row.AddCell(i++, summary.Sigma_y.Min, summary.Sigma_y.MinID);
				row.AddCell(i++, summary.Sigma_y.Max, summary.Sigma_y.MaxID);

				row.AddCell(i++, summary.Tau_xy.MostExtreme, summary.Tau_xy.MostExtremeID);
			}
		}

		public override bool IsAvailableForProject(IReadOnlyVAProject project)
		{
			return project.Results.Any(r => r.PlateResults.Any());
		}
	}
}
