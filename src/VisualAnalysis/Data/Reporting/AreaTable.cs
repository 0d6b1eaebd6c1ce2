/*
 * Builds the "Areas" model report table, one row per area in the report, with eighteen columns
 * covering geometry, span, meshing, soil spring and weight input. GenerateTable fills cells by a
 * running index in constructor column order, so every branch writes exactly one cell per column,
 * using NaN for absent numbers and "-NA-" for absent text so later cells stay aligned.
 * IsAvailableForProject offers the table only when the model has any areas.
 */
using System;
using IXRARIX.Core.Units;
using IXRARIX.Core.Utility;
using IXRARIX.Core.Interfaces;
using IXRARIX.VisualAnalysis.Data.Structure;
using IXRARIX.Data.Report;
using System.Linq;

namespace IXRARIX.VisualAnalysis.Data.Reporting
{
	class AreaTable : VAReportTable
	{
		public AreaTable()
			:base("Areas", TableGroup.Model,true)
		{
			AddTableColumn("Name", true);

			AddTableColumn("Normal\nDirection", true);
			AddTableColumn("Area", ETUnit.AREA_LARGE_UNIT, true);
			AddTableColumn("Hole Area", ETUnit.AREA_LARGE_UNIT, true);
			AddTableColumn("Corridor\nArea", ETUnit.AREA_LARGE_UNIT, true);
			AddTableColumn("Span", false);
			AddTableColumn("Auto Mesh?", true);
			AddTableColumn("Centroid", false);

			AddTableColumn("Vertices", false);
			AddTableColumn("Holes", false);
			AddTableColumn("Corridors", false);

			AddTableColumn("Thickness", ETUnit.LENGTH_SMALL_UNIT, false);
			AddTableColumn("Material", false);
			AddTableColumn("Load Braces?", false);
			AddTableColumn("Soil Springs?", false);
			AddTableColumn("Soil Subgrade?", ETUnit.DENSITY_UNIT, false);
			AddTableColumn("Soil On Bottom?", false);
			AddTableColumn("Weight", ETUnit.FORCE_UNIT, false, true);
			ResetTableDefaults();
		}

		public override string Description
		{
			get
			{
				return "Displays one area element, with input information.";
			}
		}

		public override ReportTable CloneDefault()
		{
			return new AreaTable();
		}

		public override Type DataType
		{
			get { return typeof(Area); }
		}

		protected override bool GenerateTable(IVATextReport report, bool testOnly)
		{
			var result = false;
			foreach (var a in report.Areas)
			{
				// A test call returns true at the first area without adding rows; no areas gives
				// false.
				if (testOnly)
					return true;

				var r = AddRow(a);
				var i = 0;
				r.AddCell(i++, a.Name);
				r.AddCell(i++, a.NormalDirection.PrintVector());
				r.AddCell(i++, a.NetArea);
				r.AddCell(i++, a.HoleArea);
				r.AddCell(i++, a.CorridorArea);
				// Two-way spans replace the prefix with "2-Way"; one-way spans keep "1-way: " and
				// append the global span direction value when SpanType is OneWayGlobal, otherwise
				// the one-way direction vector.
				var span = "1-way: ";
				if (a.IsTwoWaySpan) span = "2-Way";
				else if (a.SpanType == SpanType.OneWayGlobal)
					span += a.GlobalSpanDirection.Value.ToString();
				else
					span += a.OneWaySpanDirection.PrintVector();
				r.AddCell(i++, span);
				r.AddCell(i++, a.AutoMeshPlates ? "Yes" : "No");
				r.AddCell(i++, a.Centroid.Print());

				r.AddCell(i++, a.Vertices.Count().ToString());
				r.AddCell(i++, a.HoleCount.ToString());
				r.AddCell(i++, a.CorridorCount.ToString());

				// Thickness, material and weight are read from the mesh only when plates are
				// auto-meshed; otherwise each cell gets its placeholder.
				if (a.AutoMeshPlates)
					r.AddCell(i++, a.Mesh.Thickness);
				else
					r.AddCell(i++, double.NaN);

				if (a.AutoMeshPlates)
					r.AddCell(i++, a.Mesh.Material.ShortName);
				else
					r.AddCell(i++, "-NA-");

				r.AddCell(i++, a.LoadBraces ? "Yes" : "No");

				// The soil-spring flag is written either way; the subgrade and bottom-face cells
				// take placeholders when no springs are created, so both branches add two cells.
				r.AddCell(i++, a.Mesh.CreateSoilSprings ? "Yes" : "No");
				if (a.Mesh.CreateSoilSprings)
				{
					r.AddCell(i++, a.Mesh.SoilSubgrade);
					r.AddCell(i++, a.Mesh.SoilSpringBottomFace ? "Yes" : "No");
				}
				else
				{
					r.AddCell(i++, double.NaN);
					r.AddCell(i++, "-NA-");
				}

				if (a.AutoMeshPlates)
					r.AddCell(i++, a.MeshedWeight);
				else
					r.AddCell(i++, double.NaN);
				result = true;
			}
			return result;
		}

		public override bool IsAvailableForProject(IReadOnlyVAProject project)
		{
			return project.Model.Areas.Any();
		}
	}
}
