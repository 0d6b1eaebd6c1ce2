/*
 * Builds the project-level report table of factored load combinations, one row per combination.
 * The constructor declares eight columns: the first five are shown by default and the last three
 * are optional. GenerateTable fills each row through a running column index, so its cells must
 * follow that same column order. When testOnly is set, GenerateTable only checks whether any rows
 * exist, while IsAvailableForProject reads the project's load manager directly.
 */
using IXRARIX.Core.Utility;
using IXRARIX.Data.Load;
using IXRARIX.Data.Report;
using IXRARIX.VisualAnalysis.Data.Loads;

using System;
using System.Linq;

namespace IXRARIX.VisualAnalysis.Data.Reporting
{
	internal class FactoredCombinationTable : VAReportTable
	{
		public FactoredCombinationTable() : base("Factored Load Combinations", TableGroup.Project, true)
		{
			AddTableColumn("Name", true); //Name

			AddTableColumn("Code", true); //Code

			AddTableColumn("Effective Equation", true); //Effective

			AddTableColumn("Design", true); //Design

			AddTableColumn("Deflection", true); //Deflections

			AddTableColumn("Analyze", false); //Analyze

			AddTableColumn("Seismic OS", false); //Seismic OS

			AddTableColumn("Construction", false); //Construction

			ResetTableDefaults();
		}

		public override string Description { get { return "Displays one row per factored load combination with input information."; } }

		public override ReportTable CloneDefault()
		{
			return new FactoredCombinationTable();
		}

		public override Type DataType
		{
			get { return typeof(FactoredCombination); }
		}

		protected override bool GenerateTable(IVATextReport report, bool testOnly)
		{
			bool addedRows = false;

			foreach (FactoredCombination combination in report.FactoredCombinations)
			{
				// In test mode the first combination is enough to answer true and no rows are
				// added; an empty collection falls through and returns false.
				if (testOnly)
					return true;

				var row = AddRow(combination);

				var col = 0;

				row.AddCell(col++, combination.Name); //Name

				row.AddCell(col++, combination.CodeName); //Code

				row.AddCell(col++, combination.EffectiveEquation);  //Effective

				row.AddCell(col++, combination.CombinationType.GetNiceName());  //Design

				// A combination of type NoDesign shows -NA- for deflection instead of its
				// deflection type.
				row.AddCell(col++, CombinationType.NoDesign == combination.CombinationType ? "-NA-" : combination.DeflectionType.GetNiceName()); //Deflection

				row.AddCell(col++, combination.IncludeInAnalysis ? "Yes" : "No"); //Analyze

				row.AddCell(col++, combination.IsSeismicOS ? "Yes" : "No"); //Seismic OS

				row.AddCell(col++, combination.IsConstruction ? "Yes" : "No");//Construction

				addedRows = true;
			}

			return addedRows;
		}



		public override bool IsAvailableForProject(IReadOnlyVAProject project)
		{
			if (project.LoadManager.FactoredCombinations.Any())
				return true;

			return false;
		}

	}
}
