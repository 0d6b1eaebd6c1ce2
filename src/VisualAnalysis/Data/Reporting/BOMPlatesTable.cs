/*
 * Builds two bill-of-materials report tables, one for plates and one for members. Each constructor
 * declares its columns in a fixed order and then calls ResetTableDefaults. GenerateTable later
 * builds a MaterialTakeOff from the report and adds one row per grouped take-off entry, filling
 * cells by index in that same column order. In test-only mode each table only checks whether the
 * report holds any plates or members, without building the take-off. The members table also keeps
 * a footnote string, set during generation, that gives the total member weight.
 */
using System.Windows.Controls;
using IXRARIX.Data.Report;
using IXRARIX.VisualAnalysis.Data.Structure;
using System.Linq;
using IXRARIX.Core.Units;
using System;

namespace IXRARIX.VisualAnalysis.Data.Reporting
{
	internal class BOMPlatesTable : VAReportTable
	{
		public BOMPlatesTable()
			: base("Bill of Materials: Plates", TableGroup.Project, false)
		{
			AddTableColumn("Material", true, false);
			AddTableColumn("Thickness", ETUnit.LENGTH_SMALL_UNIT, true, false);
			AddTableColumn("Count", true, true);
			AddTableColumn("Surface Area", ETUnit.AREA_LARGE_UNIT, true, false);
			AddTableColumn("Total Volume", ETUnit.VOLUME_UNIT, true, false);
			AddTableColumn("Total Weight", ETUnit.FORCE_UNIT, true, false);

			ResetTableDefaults();
		}

		protected override bool GenerateTable(IVATextReport report, bool testOnly)
		{
			// Test mode only checks whether the report holds any plates. The full run instead
			// returns whether the take-off produced any grouped plate rows.
			if (testOnly) return report.AllPlates.Any();

			MaterialTakeOff bom = new MaterialTakeOff(report);

			foreach (var plate in bom.Plates)
			{
				TableRow row = this.AddRow(null);

				// Cell indexes rise from 0 in step with the column order declared in the
				// constructor, so adding or reordering a column means changing both places.
				int i = 0;
				row.AddCell(i++, plate.Material.ShortName);
				row.AddCell(i++, plate.Thickness);
				row.AddCell(i++, plate.Count);
				row.AddCell(i++, plate.Area);
				row.AddCell(i++, plate.Volume);
				row.AddCell(i++, plate.Weight);
			}

			return bom.Plates.Any();
		}

		public override string Description
		{
			get { return "Provides quantities, lengths, volumes, and weights by material and element type, for cost-estimation"; }
		}

		public override ReportTable CloneDefault()
		{
			return new BOMPlatesTable();
		}

		public override Type DataType
		{
			get { return typeof(Plate); }
		}

		public override bool IsAvailableForProject(IReadOnlyVAProject project)
		{
			return project.Model.AllPlates.Any();
		}
	}

	internal class BOMMembersTable : VAReportTable
	{
		private string mFootnote = null;

		public BOMMembersTable()
			: base("Bill of Materials: Members", TableGroup.Project, false)
		{
			AddTableColumn("Material", true, false);
			AddTableColumn("Section", true, false);
			AddTableColumn("Count", true, true);
			AddTableColumn("Total Length", ETUnit.LENGTH_LARGE_UNIT, true, false);
			AddTableColumn("Total Volume", ETUnit.VOLUME_UNIT, true, false);
			AddTableColumn("Total Weight", ETUnit.FORCE_UNIT, true, false);
			AddTableColumn("Unit Weight", ETUnit.LINEAR_FORCE_UNIT, false, false);

			ResetTableDefaults();
		}

		protected override bool GenerateTable(IVATextReport report, bool testOnly)
		{
			// Test mode only checks the report's members. The full run returns whether the
			// take-off produced any member rows.
			if (testOnly) return report.Members.Any();

			MaterialTakeOff bom = new MaterialTakeOff(report);

			foreach (var mem in bom.Members)
			{
				TableRow row = this.AddRow(null);

				int i = 0;
				row.AddCell(i++, mem.Material.ShortName);
				row.AddCell(i++, mem.Section.SectionName);
				row.AddCell(i++, mem.Count);
				row.AddCell(i++, mem.Length);
				row.AddCell(i++, mem.Volume);
				row.AddCell(i++, mem.Weight);
				// Unit weight is weight per length, found as section area times material Gamma;
				// for example, 0.01 m² × 77 kN/m³ = 0.77 kN/m.
				row.AddCell(i++, mem.Section.Area * mem.Material.Gamma);
			}

			// add member weight footnote
			double total_member_weight = report.Members.Sum(m => m.Weight);
			mFootnote = "Total Member Weight = " + Unit.show(ETUnit.FORCE_UNIT, total_member_weight, ETUnitFormat.NICE_UNIT, -1, ETShowUnit.SHOW_UNIT);

			return bom.Members.Any();
		}

		public override string Description
		{
			get { return "Provides quantities, lengths, volumes, and weights by material and element type, for cost-estimation"; }
		}

		public override ReportTable CloneDefault()
		{
			return new BOMMembersTable();
		}

		public override Type DataType
		{
			get { return typeof(Plate); }
		}

		public override bool IsAvailableForProject(IReadOnlyVAProject project)
		{
			return project.Model.Members.Any();
		}

		public override string Footnote
		{
			get { return mFootnote; }
		}
	}
}
