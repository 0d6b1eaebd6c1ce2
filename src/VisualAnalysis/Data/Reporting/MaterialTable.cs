/*
 * Builds the model-level report table of the materials the report lists, one row per material with
 * its analysis properties. The constructor adds the columns and GenerateTable fills them through
 * one running index, so inserting or moving a column means changing both places. Properties that
 * only some kinds of material carry are filled with NaN for the others.
 */
using IXRARIX.Core.Engineering;
using IXRARIX.Core.Units;
using IXRARIX.VisualAnalysis.Data.Structure;
using IXRARIX.Data.Report;
using IXRARIX.Data.Materials;

using System;
using System.Linq;

namespace IXRARIX.VisualAnalysis.Data.Reporting
{
    internal class MaterialTable : VAReportTable
    {
		public MaterialTable() : base("Materials", TableGroup.Model, false)
		{
			AddTableColumn("Name", true); //Name

			AddTableColumn("Path", false); //Path

			AddTableColumn("Elasticity, E", ETUnit.STRESS_UNIT, true); //Young's Modulus

			AddTableColumn("Poisson, ν", ETUnit.UNITLESS_UNIT, true); //Poisson

			AddTableColumn("Density, γ", ETUnit.DENSITY_UNIT, true); //Density (gamma)

			AddTableColumn("Thermal, α", ETUnit.THERMAL_COEFFICIENT_UNIT, true); //Alpha

			AddTableColumn("Shear\nModulus, G", ETUnit.STRESS_UNIT, true); //Shear Modulus

			AddTableColumn("Concrete f'c", ETUnit.STRESS_UNIT, false); //f'c

			AddTableColumn("Fy", ETUnit.STRESS_UNIT, false); //Fy

			ResetTableDefaults();
		}

		public override string Description { get { return "Displays one row per material (used in project) with analysis properties."; } }

		public override ReportTable CloneDefault()
		{
			return new MaterialTable();
		}

		public override Type DataType
		{
			get { return typeof(Material); }
		}

		protected override bool GenerateTable(IVATextReport report, bool testOnly)
		{
			bool addedRows = false;

			foreach (Material mat in report.Materials)
			{
				if (testOnly)
					return true;

				// Rows here are added with a null source object.
				var row = AddRow(null);

				var col = 0;

				row.AddCell(col++, mat.ShortName); //Name

				row.AddCell(col++, mat.Path); //path

				row.AddCell(col++, mat.E); //E

				row.AddCell(col++, mat.Nu); //nu

				row.AddCell(col++, mat.Gamma); //Gamma

				row.AddCell(col++, mat.Alpha); //Alpha

				row.AddCell(col++, mat.G()); //G

				// f'c comes only from Concrete materials and Fy only from materials implementing
				// IYield, using its minimum value; any other material gets NaN in these cells.
				row.AddCell(col++, (mat as Concrete)?.Fc ?? double.NaN); //f'c

				row.AddCell(col++, (mat as IYield)?.FyMin ?? double.NaN); //Fy

				addedRows = true;
			}

			return addedRows;
		}

		/// <summary>
		/// The table is offered when the model has members, plates, areas that auto-mesh plates, or
		/// cables; areas without auto-meshing do not count.
		/// </summary>
		public override bool IsAvailableForProject(IReadOnlyVAProject project)
		{
			if (project.Model.Members.Any()) return true;
			if (project.Model.Plates.Any()) return true;
			if (project.Model.Areas.Any(a=>a.AutoMeshPlates)) return true;
			if (project.Model.Cables.Any()) return true;

			return false;
		}
	}
}
