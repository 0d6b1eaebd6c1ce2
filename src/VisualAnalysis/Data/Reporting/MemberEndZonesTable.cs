/*
 * Builds the "Member End Zones" table, one row per report member whose HasEndZone is set. Each end
 * contributes its node name, end zone kind, stiffness percent and width, then both nodes' X, Y and
 * Z coordinates fill the last six columns. Cells go by a running index in constructor column
 * order, so each end always writes four cells. IsAvailableForProject offers the table when any
 * model member has an end zone.
 */
using System;
using IXRARIX.Core.Engineering;
using IXRARIX.Core.Units;
using IXRARIX.Data.Report;
using IXRARIX.VisualAnalysis.Data.Loads;
using IXRARIX.VisualAnalysis.Data.Structure;
using System.Linq;

namespace IXRARIX.VisualAnalysis.Data.Reporting
{
	public class MemberEndZonesTable : VAReportTable
	{
		public MemberEndZonesTable()
				: base("Member End Zones", TableGroup.Model, false)
		{
			AddTableColumn("Name", true);

			AddTableColumn("Node 1", true);
			AddTableColumn("End Zone 1", true);
			// The EZ Stiffness columns receive EndZonePercent values and are declared unitless.
			AddTableColumn("EZ Stiffness 1", ETUnit.UNITLESS_UNIT, true);
			AddTableColumn("EZ Width 1", ETUnit.LENGTH_LARGE_UNIT, true);

			AddTableColumn("Node 2", true);
			AddTableColumn("End Zone 2", true);
			AddTableColumn("EZ Stiffness 2", ETUnit.UNITLESS_UNIT, true);
			AddTableColumn("EZ Width 2", ETUnit.LENGTH_LARGE_UNIT, true);

			AddTableColumn("X1", ETUnit.LENGTH_LARGE_UNIT, false);
			AddTableColumn("Y1", ETUnit.LENGTH_LARGE_UNIT, false);
			AddTableColumn("Z1", ETUnit.LENGTH_LARGE_UNIT, false);

			AddTableColumn("X2", ETUnit.LENGTH_LARGE_UNIT, false);
			AddTableColumn("Y2", ETUnit.LENGTH_LARGE_UNIT, false);
			AddTableColumn("Z2", ETUnit.LENGTH_LARGE_UNIT, false);

			ResetTableDefaults();
		}

		protected override bool NeedsAdvanced { get { return true; } }

		public override string Description
		{
			get { return "Displays one per member element specifying end zones."; }
		}

		public override ReportTable CloneDefault()
		{
			return new MemberEndZonesTable();
		}

		public override Type DataType
		{
			get { return typeof(IVAElement); }
		}

		protected override bool GenerateTable(IVATextReport report, bool testOnly)
		{
			var result = false;
			// With testOnly the first qualifying member returns true and no row is added.
			foreach (var m in report.Members.Where(x => x.HasEndZone))
			{
				if (testOnly)
					return true;
				result = true;
				var r = AddRow(m);
				var i = 0;
				r.AddCell(i++, m.Name);
				r.AddCell(i++, m.Node1.Name);
				r.AddCell(i++, m.EndZone1.ToString());
				// A rigid end zone has no stiffness percent or width to show, so both cells read
				// "-NA-"; other kinds show EndZonePercent and EndZoneWidth for that end.
				if (m.EndZone1 == EndOffset.Rigid)
				{
					r.AddCell(i++, "-NA-");
					r.AddCell(i++, "-NA-");
				}
				else
				{
					r.AddCell(i++, m.EndZonePercent1);
					r.AddCell(i++, m.EndZoneWidth1);
				}
				r.AddCell(i++, m.Node2.Name);
				r.AddCell(i++, m.EndZone2.ToString());
				if (m.EndZone2 == EndOffset.Rigid)
				{
					r.AddCell(i++, "-NA-");
					r.AddCell(i++, "-NA-");
				}
				else
				{
					r.AddCell(i++, m.EndZonePercent2);
					r.AddCell(i++, m.EndZoneWidth2);
				}
				r.AddCell(i++, m.Node1.X);
				r.AddCell(i++, m.Node1.Y);
				r.AddCell(i++, m.Node1.Z);
				r.AddCell(i++, m.Node2.X);
				r.AddCell(i++, m.Node2.Y);
				r.AddCell(i++, m.Node2.Z);
			}
			return result;
		}

		public override bool IsAvailableForProject(IReadOnlyVAProject project)
		{
			return project.Model.Members.Any(m => m.HasEndZone);
		}
	}
}
