/*
 * Emits one row per wind-on-ice member load in each reported service case, listing the inputs and
 * derived values behind the load's magnitude. A load appears once per service case that reports
 * it. Cells that apply only to ASCE7 ice-wind loads are filled with NaN otherwise, so every row
 * keeps the same column count.
 */
using IXRARIX.Data.Report;
using IXRARIX.Core.Units;
using IXRARIX.Core.Utility;
using IXRARIX.VisualAnalysis.Data.Loads;
using IXRARIX.VisualAnalysis.Data.Reporting;
using IXRARIX.VisualAnalysis.Data.Structure;
using System;
using System.Linq;

namespace IXRARIX.VisualAnalysis.Data.Reporting
{
	class MemberWindLoadTable : VAReportTable
	{

		public MemberWindLoadTable() : base("Member Loads, Wind on Ice", TableGroup.Loads, true)
		{
			// Cells are written by position through an incrementing index, so the order of these
			// eleven columns must match the order of AddCell calls in GenerateTable.
			AddTableColumn("Member", true);
			AddTableColumn("Service Case", true);
			AddTableColumn("ASCE7?", true);
			AddTableColumn("Average Height", ETUnit.LENGTH_LARGE_UNIT, true, false);
			AddTableColumn("Nominal Ice Thickness", ETUnit.LENGTH_SMALL_UNIT, true, false);
			AddTableColumn("Design Ice Thickness", ETUnit.LENGTH_SMALL_UNIT, true, false);
			AddTableColumn("Projected Depth", ETUnit.LENGTH_SMALL_UNIT, true, false);
			AddTableColumn("Cf", ETUnit.UNITLESS_UNIT, true, false);
			AddTableColumn("Design Wind Pressure", ETUnit.PRESSURE_UNIT, true, false);
			AddTableColumn("Direction", true);

			AddTableColumn("Magnitude", ETUnit.LINEAR_FORCE_UNIT, true, false);
			ResetTableDefaults();
		}
		public override string Description => @"Displays one row per member wind load for each reported load case, with input information.";
		public override ReportTable CloneDefault() => new MemberWindLoadTable();
		public override Type DataType => typeof(LoadCase);
		protected override bool GenerateTable(IVATextReport report, bool testOnly)
		{
			bool dataPresent = false;
			foreach (var sc in report.ServiceCases)
			{
				// Only member loads of type WindOnIce are reported; other member load types in the
				// same service case are ignored.
				foreach (var l in report.MemberLoads(sc).Where<MemberLoad>(l => l.LoadType == MemberLoadType.WindOnIce))
				{
					dataPresent = true;
					// In test mode the first matching load ends the scan with true and no rows are
					// added; with no match at all the method falls through and returns false.
					if (testOnly) return true;
					var r = AddRow(l);
					int cIdx = 0;
					r.AddCell(cIdx++, l.MemberName);
					r.AddCell(cIdx++, sc.Name);
					r.AddCell(cIdx++, l.UseASCE7IceWind.YesNoText());
					// For a non-ASCE7 load the average-height and nominal-ice cells get NaN, while
					// design ice thickness and projected depth are still computed for every load.
					if (l.UseASCE7IceWind)
					{
						r.AddCell(cIdx++, l.AverageHeight(report.Project.Criteria));
						r.AddCell(cIdx++, l.IceThickness);
					}
					else
					{
						r.AddCell(cIdx++, double.NaN);
						r.AddCell(cIdx++, double.NaN);
					}

					r.AddCell(cIdx++, l.DesignIceThickness(sc, report.Project.Criteria));
					r.AddCell(cIdx++, l.ProjectedDepth(sc, report.Project.Criteria));

					// Cf comes from the override when ASCE7 is used and OverrideCf is set,
					// otherwise from the service-case ASCE7 value, and is NaN for non-ASCE7 loads
					// even if an override exists.
					if (l.UseASCE7IceWind && l.OverrideCf)
						r.AddCell(cIdx++, l.OverrideCfValue);
					else if (l.UseASCE7IceWind)
						r.AddCell(cIdx++, l.ASCE7CfValue(sc));
					else
						r.AddCell(cIdx++, double.NaN);
					r.AddCell(cIdx++, l.DesignWindPressure(sc, report.Project.Criteria));
					r.AddCell(cIdx++, l.Direction.Name());
					r.AddCell(cIdx++, l.StartMagnitude);
				}
			}
			return dataPresent;
		}

		public override bool IsAvailableForProject(IReadOnlyVAProject project)
		{
			// Checks every loaded case in the project's load manager, not just the cases a report
			// selects, so the table can be offered yet produce no rows.
			return project.LoadManager.LoadedCases
				.SelectMany(lc=>lc.MemberLoads)
				.Any(l => l.LoadType == MemberLoadType.WindOnIce);
		}
	}
}
