/*
 * Builds the "Area Sides" model report table: the constructor declares nine columns, GenerateTable
 * writes one row per area side in the report with its name, direction, length and six support
 * fixity flags, and IsAvailableForProject offers the table only when the model has any area sides.
 * Cells are placed by a running index, so each AddCell call must follow the column order set in
 * the constructor.
 */
using IXRARIX.Core.Units;
using IXRARIX.Core.Interfaces;
using IXRARIX.Data.Report;
using IXRARIX.VisualAnalysis.Data.Structure;
using System;
using System.Collections.Generic;
using System.Linq;

namespace IXRARIX.VisualAnalysis.Data.Reporting
{
	class AreaSideTable : VAReportTable
	{
		public AreaSideTable()
				: base("Area Sides", TableGroup.Model, true)
		{
			AddTableColumn("Side", true);
			AddTableColumn("Direction", true);
			AddTableColumn("Length", ETUnit.LENGTH_LARGE_UNIT, true);
			AddTableColumn("Fix DX", true);
			AddTableColumn("Fix DY", true);
			AddTableColumn("Fix DZ", true);
			AddTableColumn("Fix RX", true);
			AddTableColumn("Fix RY", true);
			AddTableColumn("Fix RZ", true);

			ResetTableDefaults();
		}


		public override string Description
		{
			get
			{
				return "Displays one area side, with support information.";
			}
		}

		public override ReportTable CloneDefault()
		{
			return new AreaSideTable();
		}

		public override Type DataType
		{
			get { return typeof(AreaSide); }
		}

		public override bool IsAvailableForProject(IReadOnlyVAProject project)
		{
			return project.Model.AreaSides.Any();
		}

		protected override bool GenerateTable(IVATextReport report, bool testOnly)
		{
			var result = false;
			// With testOnly set, the first side returns true without adding rows, so a test call
			// only tells whether any side exists; an empty list returns false either way.
			foreach (var s in report.AreaSides)
			{
				if (testOnly)
					return true;

				var i = 0;
				var r = AddRow(s);
				r.AddCell(i++, s.Name);
				// Sides along a global direction print that direction; any other side prints its
				// vector.
				r.AddCell(i++, s.IsGlobalDirection() ? s.Direction().PrintDirection() : s.PrintVector());
				r.AddCell(i++, s.Length);
				r.AddCell(i++, s.Support.FixDX ? "Yes" : "No");
				r.AddCell(i++, s.Support.FixDY ? "Yes" : "No");
				r.AddCell(i++, s.Support.FixDZ ? "Yes" : "No");
				r.AddCell(i++, s.Support.FixRX ? "Yes" : "No");
				r.AddCell(i++, s.Support.FixRY ? "Yes" : "No");
				r.AddCell(i++, s.Support.FixRZ ? "Yes" : "No");
				result = true;
			}
			return result;
		}


		/// <summary>
		/// Five of the nine constructor column titles, repeated verbatim and handed to
		/// SetColumnsForStructureType; keep them in step with the titles above.
		/// </summary>
		private static readonly IReadOnlyList<string> PlaneStructureColumns = new List<string>
		{
			"Side",
			"Direction",
			"Fix DX",
			"Fix DY",
			"Fix RZ",
		};

		public override void SetPlaneStructureIncludedColumns(bool isPlaneStructure)
		{
			SetColumnsForStructureType(isPlaneStructure, PlaneStructureColumns);
		}
	}
}
