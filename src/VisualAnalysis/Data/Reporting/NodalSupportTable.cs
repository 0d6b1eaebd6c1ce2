/*
 * Builds the nodal support table, one row per node whose support state is anything other than
 * Unsupported, listing the six fixity flags, coordinates and a concise support text.
 * IsAvailableForProject applies the same Unsupported filter to the project's nodes that
 * GenerateTable applies to the report's nodes. For plane structures, the included columns can be
 * narrowed to the in-plane degrees of freedom.
 */
using IXRARIX.Core.Units;
using IXRARIX.Data.Report;
using IXRARIX.VisualAnalysis.Data.Structure;

using System;
using System.Linq;
using System.Collections.Generic;

namespace IXRARIX.VisualAnalysis.Data.Reporting
{
	internal class NodalSupportTable : VAReportTable
	{
		public NodalSupportTable() : base("Nodal Supports", TableGroup.Model, false)
		{
			AddTableColumn("Name", true);		//Name

			AddTableColumn("Fix DX", true);		//Node-X

			AddTableColumn("Fix DY", true);		//Node-Y

			AddTableColumn("Fix DZ", true);		//Node-Z

			AddTableColumn("Fix RX", true);		//Node-RX

			AddTableColumn("Fix RY", true);		//Node-RY

			AddTableColumn("Fix RZ", true);		//Node-RZ

			AddTableColumn("X", ETUnit.LENGTH_LARGE_UNIT, false);		//X

			AddTableColumn("Y", ETUnit.LENGTH_LARGE_UNIT, false);		//Y

			AddTableColumn("Z", ETUnit.LENGTH_LARGE_UNIT, false);		//Z

			AddTableColumn("Support", false);//Support

			ResetTableDefaults();
		}

		public override string Description { get { return "Displays one row per nodal support, with input information."; } }

		public override ReportTable CloneDefault()
		{
			return new NodalSupportTable();
		}

		public override Type DataType
		{
			get { return typeof(Node); }
		}


		public override bool IsAvailableForProject(IReadOnlyVAProject project)
		{
			return project.Model.AllNodes.Any(n=>n.Support.State != NodeSupportState.Unsupported);
		}

		protected override bool GenerateTable(IVATextReport report, bool testOnly)
		{
			bool addedRows = false;

			// An unsupported node produces no row even when the report includes it.
			foreach (Node n in report.AllNodes.Where(n => n.Support.State != NodeSupportState.Unsupported))
			{
				if (testOnly)
					return true;

				var row = AddRow(n);

				var col = 0;

				row.AddCell(col++, n.Name); //Name

				row.AddCell(col++, n.Support.FixDX ? "Yes" : "No"); //Node-X

				row.AddCell(col++, n.Support.FixDY ? "Yes" : "No"); //Node-Y

				row.AddCell(col++, n.Support.FixDZ ? "Yes" : "No"); //Node-Z

				row.AddCell(col++, n.Support.FixRX ? "Yes" : "No"); //Node-RX

				row.AddCell(col++, n.Support.FixRY ? "Yes" : "No"); //Node-RY

				row.AddCell(col++, n.Support.FixRZ ? "Yes" : "No"); //Node-RZ

				row.AddCell(col++, n.X); //X

				row.AddCell(col++, n.Y); //Y

				row.AddCell(col++, n.Z); //Z

				row.AddCell(col++, n.Support.ConciseSupportText);//Support

				addedRows = true;
			}

			return addedRows;
		}

		/// <summary>
		/// Titles of the columns kept for plane structures: the node name, translations in X and Y,
		/// and rotation about Z. These strings are the constructor's column titles.
		/// </summary>
		static readonly IReadOnlyList<string> PlaneStructureColumns = new System.Collections.Generic.List<string>
		{
			"Name", //Name
			"Fix DX", //Node-X
			"Fix DY", //Node-Y
			"Fix RZ", //Node-RZ

		};
		/// <summary>
		/// Passes the plane-structure column list and the flag to the base class helper, which
		/// decides the included columns for both values of the flag.
		/// </summary>
		public override void SetPlaneStructureIncludedColumns(bool isPlaneStructure)
		{
			SetColumnsForStructureType(isPlaneStructure, PlaneStructureColumns);
		}
	}
}
