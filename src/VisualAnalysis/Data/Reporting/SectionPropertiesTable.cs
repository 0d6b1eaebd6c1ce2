/*
 * Builds the model-level table of the member sections the report uses, one row per section. Each
 * row gives the section's source and analysis properties: area, inertias, torsion and warping
 * constants, principal angle, elastic section moduli on each side, and geometric plastic moduli.
 * The constructor declares the columns and GenerateTable fills them in the same order, writing NaN
 * for any property that may be absent.
 */
using IXRARIX.Data.Report;
using IXRARIX.VisualAnalysis.Data.Structure;

using System;
using System.Linq;
using IXRARIX.Core.Utility;
using IXRARIX.Core.Units;
using IXRARIX.Data.Shapes;

namespace IXRARIX.VisualAnalysis.Data.Reporting
{
    internal class SectionPropertiesTable : VAReportTable
    {
		public SectionPropertiesTable() : base("Section Properties", TableGroup.Model, false)
		{
			AddTableColumn("Section", true); //Name

			AddTableColumn("Source", true); //Source

			AddTableColumn("Area", ETUnit.AREA_SMALL_UNIT, true); //A

			AddTableColumn("Iz", ETUnit.INERTIA_UNIT, true); //Iz

			AddTableColumn("Iy", ETUnit.INERTIA_UNIT, true); //Iy

			AddTableColumn("J", ETUnit.INERTIA_UNIT, true); //J

			AddTableColumn("Cw", ETUnit.WARPING_CONSTANT_UNIT, false); //Cw

			AddTableColumn("α", ETUnit.ANGLE_UNIT, true); //α

			AddTableColumn("Sz plus", ETUnit.SECTION_MODULUS_UNIT, false); //Sz

			AddTableColumn("Sz minus", ETUnit.SECTION_MODULUS_UNIT, false); //Sz

			AddTableColumn("Sy plus", ETUnit.SECTION_MODULUS_UNIT, false); //Sy

			AddTableColumn("Sy minus", ETUnit.SECTION_MODULUS_UNIT, false); //Sy

			AddTableColumn("Zx (geo)", ETUnit.SECTION_MODULUS_UNIT, false); //Zx

			AddTableColumn("Zy (geo)", ETUnit.SECTION_MODULUS_UNIT, false); //Zy

			ResetTableDefaults();

		}

		public override string Description { get { return "Displays one row per member shape used, with source and analysis information."; } }

		public override ReportTable CloneDefault()
		{
			return new SectionPropertiesTable();
		}

		public override Type DataType
		{
			get { return typeof(MemberSection); }
		}

		protected override bool GenerateTable(IVATextReport report, bool testOnly)
		{
			bool addedRows = false;

			// In test mode the first used section returns true before any row is added.
			foreach (MemberSection ms in report.UsedMemberSections)
			{
				if (testOnly)
					return true;

				var row = AddRow(ms);

				var col = 0;

				row.AddCell(col++, ms.SectionName); //Name

				row.AddCell(col++, ms.Source.GetNiceName()); //Source

				row.AddCell(col++, ms.Area); //A

				row.AddCell(col++, ms.Iz); //Iz

				row.AddCell(col++, ms.Iy); //Iy

				// J and Cw may be null on the section; a missing value is written as NaN.
				row.AddCell(col++, ms.J ?? double.NaN); //J

				row.AddCell(col++, ms.Cw ?? double.NaN); //Iw

				row.AddCell(col++, ms.PrincipalAngle); //PrincipalAngle

				row.AddCell(col++, ms.SzPlus); //Sz+

				row.AddCell(col++, ms.SzMinus); //Sz-

				row.AddCell(col++, ms.SyPlus); //Sy+

				row.AddCell(col++, ms.SyMinus); //Sy-

				// Zx and Zy are read from the base shape only when it implements
				// ICrossSectionProperties; otherwise both cells are NaN.
				row.AddCell(col++, (ms.BaseShape as ICrossSectionProperties)?.Zx ?? double.NaN); //Zx (geo)

				row.AddCell(col++, (ms.BaseShape as ICrossSectionProperties)?.Zy ?? double.NaN); //Zy (geo)

				addedRows = true;
			}

			return addedRows;
		}

		/// <summary>
		/// The table is offered whenever the model has any member, whichever sections the report
		/// would list.
		/// </summary>
		public override bool IsAvailableForProject(IReadOnlyVAProject project)
		{
			return project.Model.Members.Any();
		}

	}
}
