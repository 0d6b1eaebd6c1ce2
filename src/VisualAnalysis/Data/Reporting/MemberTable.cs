/*
 * Builds the model-level member table, one row per member element with connectivity, section,
 * material, orientation, offsets, framing and end-node coordinates. The constructor's twenty
 * columns and the cells GenerateTable adds share one running index, so their order must match.
 * Rigid links get special handling: material and framing cells show "Rigid Link", and the beta and
 * offset cells show NaN. SetSmallVersion trims the table to its leading columns.
 */
using IXRARIX.Core.Units;
using IXRARIX.Core.Utility;
using IXRARIX.VisualAnalysis.Data.Structure;
using IXRARIX.Data.Report;
using System;
using System.Linq;

namespace IXRARIX.VisualAnalysis.Data.Reporting
{
    public class MemberTable : VAReportTable
    {
		public MemberTable() : base("Members", TableGroup.Model, true)
        {
			AddTableColumn("Name", true); //Name

			AddTableColumn("Node 1", true); //N1

			AddTableColumn("Node 2", true); //N2

			AddTableColumn("Shape", true); //Shape

			AddTableColumn("Material", true); //Material

			AddTableColumn("End\nConnection", true); //Connection End

			AddTableColumn("Crossing\nConnection?", true); //Connection Typ

			AddTableColumn("Beta, Β", ETUnit.ANGLE_UNIT, true); //Beta Angle

			AddTableColumn("Length", ETUnit.LENGTH_LARGE_UNIT, true); //Length

			AddTableColumn("Weight", ETUnit.FORCE_UNIT, true); //Weight

			AddTableColumn("Offset y", ETUnit.LENGTH_SMALL_UNIT, true); //Offset Y

			AddTableColumn("Offset z", ETUnit.LENGTH_SMALL_UNIT, true); //Offset Z

			AddTableColumn("Framing", true); //Framing

			AddTableColumn("Action", true); //Action

			AddTableColumn("X1", ETUnit.LENGTH_LARGE_UNIT, false); //X1

			AddTableColumn("Y1", ETUnit.LENGTH_LARGE_UNIT, false); //Y1

			AddTableColumn("Z1", ETUnit.LENGTH_LARGE_UNIT, false); //Z1

			AddTableColumn("X2", ETUnit.LENGTH_LARGE_UNIT, false); //X2

			AddTableColumn("Y2", ETUnit.LENGTH_LARGE_UNIT, false); //Y2

			AddTableColumn("Z2", ETUnit.LENGTH_LARGE_UNIT, false); //Z2

			ResetTableDefaults();
		}

		public override string Description { get { return "Displays one row per member element with input properties."; } }

		public override ReportTable CloneDefault()
		{
			return new MemberTable();
		}

		public override Type DataType
		{
			get { return typeof(Member); }
		}

		protected override bool GenerateTable(IVATextReport report, bool testOnly)
		{
			bool addedRows = false;

			foreach (Member mem in report.Members)
			{
				if (testOnly)
					return true;

				// rigid_text is null for ordinary members, so the ?? operators below fall back to
				// the member's own material name and framing type.
				bool rigid = mem.IsARigidLink;
				string rigid_text = rigid ? "Rigid Link" : null;

				var row = AddRow(mem);

				var col = 0;

				row.AddCell(col++,mem.Name); //Name

				row.AddCell(col++, mem.Node1.Name); //N1

				row.AddCell(col++, mem.Node2.Name); //N2

				row.AddCell(col++, mem.Section.SectionName); //Shape

				row.AddCell(col++, rigid_text ?? mem.Material.ShortName); //Material

				row.AddCell(col++,mem.ConnectionText()); //Connection End

				row.AddCell(col++, mem.ConnectCrossings ? "Yes" : "No"); //Connection Type

				// Beta and the y and z offsets are written as NaN for rigid links instead of their
				// stored values.
				row.AddCell(col++, rigid ? double.NaN : mem.Beta); //Beta

				row.AddCell(col++, mem.Length); //Length

				row.AddCell(col++, mem.Weight); //Weight

				row.AddCell(col++, rigid ? double.NaN : mem.OffsetY); //offset Y

				row.AddCell(col++, rigid ? double.NaN : mem.OffsetZ); //offset Z

				row.AddCell(col++, rigid_text ?? mem.FramingType.ToString()); //Framing

				row.AddCell(col++, mem.Action.GetNiceName()); //Action

				// The last six columns repeat the end-node coordinates and are hidden by default.
				row.AddCell(col++, mem.Node1.X); //X1

				row.AddCell(col++, mem.Node1.Y); //Y1

				row.AddCell(col++, mem.Node1.Z); //Z1

				row.AddCell(col++, mem.Node2.X); //X2

				row.AddCell(col++, mem.Node2.Y); //Y2

				row.AddCell(col++, mem.Node2.Z); //Z2

				addedRows = true;
			}

			return addedRows;
		}

		public override bool IsAvailableForProject(IReadOnlyVAProject project)
		{
			return project.Model.Members.Any();
		}

		/// <summary>
		/// Keeps only the first three entries of IncludedColumns in their current order and assigns
		/// the shortened list back; a list with fewer than three entries is kept whole.
		/// </summary>
		public void SetSmallVersion()
		{
			var smallCols = IncludedColumns.Take(3).ToList();
			IncludedColumns = smallCols;
		}
	}
}
