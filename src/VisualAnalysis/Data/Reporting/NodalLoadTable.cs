/*
 * Builds the nodal load table by walking each loaded case the report covers and adding one row per
 * nodal load in that case, so a node loaded in several cases appears once per case. Availability
 * is judged from all loaded cases in the project's load manager, not from the report's own
 * selection.
 */
using IXRARIX.Core.Units;
using IXRARIX.Core.Utility;
using IXRARIX.Data.Report;
using IXRARIX.VisualAnalysis.Data.Loads;

using System;
using System.Linq;

namespace IXRARIX.VisualAnalysis.Data.Reporting
{
	internal class NodalLoadTable : VAReportTable
	{
		public NodalLoadTable() : base("Nodal Loads", TableGroup.Loads, true)
		{
			AddTableColumn("Node", true); //Node

			AddTableColumn("Service Case", true); //LC

			AddTableColumn("Type & Direction", true); //Type

			AddTableColumn("Magnitude", true); //Magnitude;

			AddTableColumn("Predefined Load", true); //Predefined Load

			ResetTableDefaults();
		}

		public override string Description
		{
			get { return "Displays one row per nodal load in each reported load case, with input information."; }
		}

		public override ReportTable CloneDefault()
		{
			return new NodalLoadTable();
		}

		public override Type DataType
		{
			get { return typeof(NodeLoad); }
		}

		protected override bool GenerateTable(IVATextReport report, bool testOnly)
		{
			bool addedRows = false;

			foreach (var c in report.LoadedCases)
			{
				foreach (var load in report.NodeLoads(c))
				{
					addedRows = true;

					if (testOnly)
						return true;

					var row = AddRow(load);

					var col = 0;

					row.AddCell(col++, load.NodeName); //Node

					row.AddCell(col++, c.Name); //LC

					row.AddCell(col++, load.Type.GetNiceName()); //Type

					// The magnitude is formatted here with a unit chosen from the load type,
					// because the Magnitude column itself was declared without a unit.
					row.AddCell(col++, Unit.report(BaseNodeLoad<IXRARIX.VisualAnalysis.Data.Structure.Node>.Unit(load.Type), load.Magnitude, 0, ETUnitFormat.FIXED_UNIT, -1, ETShowUnit.SHOW_UNIT)); //Magnitude;

					// Loads built from a predefined user load show its formatted parameters; all
					// others show N.A.
					if (load.IsUserLoad)
						row.AddCell(col++, load.UserLoadHelper.Formatted(shortParameterNames: true, includeOperand: true)); //Predefined Load
					else
						row.AddCell(col++, "N.A."); //Predefined Load
				}
			}

			return addedRows;
		}


		public override bool IsAvailableForProject(IReadOnlyVAProject project)
		{
			return project.LoadManager.LoadedCases.SelectMany(lc => lc.NodeLoads).Any();
		}
	}
}
