/*
 * Builds the power-model semi-rigid end table: each report member with a PowerModel connection on
 * RY or RZ at either end gets one row per qualifying end, giving the member, that end's node, and
 * for each of RY and RZ the initial stiffness, Mu and N values written by SemiReportHelper. Those
 * three cells per axis land in the Stiffness, Moment and Power columns in that order.
 * IsAvailableForProject applies the same member test to the whole model.
 */
using IXRARIX.Core.Engineering;
using IXRARIX.Core.Units;
using IXRARIX.Data.Report;
using IXRARIX.FEA.Model;
using IXRARIX.VisualAnalysis.Data.Structure;
using System;
using System.Linq;
using Member = IXRARIX.VisualAnalysis.Data.Structure.Member;

namespace IXRARIX.VisualAnalysis.Data.Reporting
{
	public class MemberPowerModelSemiRigidEndsTable : VAReportTable
	{
		public MemberPowerModelSemiRigidEndsTable()
				: base("Member Semi-Rigid Ends, Power Model", TableGroup.Model, true)
		{
			AddTableColumn("Member", true);
			AddTableColumn("Node", true);
			AddTableColumn("Ry Stiffness", ETUnit.ROTATIONAL_STIFFNESS_UNIT, true);
			AddTableColumn("Ry Moment", ETUnit.MOMENT_UNIT, true);
			AddTableColumn("Ry Power", ETUnit.UNITLESS_UNIT, false);
			AddTableColumn("Rz Stiffness", ETUnit.ROTATIONAL_STIFFNESS_UNIT, true);
			AddTableColumn("Rz Moment", ETUnit.MOMENT_UNIT, true);
			AddTableColumn("Rz Power", ETUnit.UNITLESS_UNIT, false);

			ResetTableDefaults();
		}

		protected override bool NeedsAdvanced { get { return true; } }

		public override string Description
		{
			get { return "Displays one row per member element specifying power model semi-rigid end connections."; }
		}

		public override ReportTable CloneDefault()
		{
			return new MemberPowerModelSemiRigidEndsTable();
		}

		public override Type DataType
		{
			get { return typeof(IVAElement); }
		}

		protected override bool GenerateTable(IVATextReport report, bool testOnly)
		{
			var result = false;
			foreach (var mem in report.Members.Where(mem =>
							SemiReportHelper.HasPowerModel(mem, 0, SemiRigid.PowerModel)
							|| SemiReportHelper.HasPowerModel(mem, 1, SemiRigid.PowerModel)))
			{
				if (testOnly)
					return true;
				// Set before the rows are added; the filter ensures at least one end of this
				// member will add a row.
				result = true;
				ReportEnd(mem, 0);
				ReportEnd(mem, 1);
			}
			return result;
		}

		private void ReportEnd(Member m, int end)
		{
			SemiRigidConnection ry, rz;
			SemiReportHelper.GetConnections(m, end, SemiRigid.PowerModel, out ry, out rz);
			// Only ends carrying a power-model connection on some axis add a row; an axis without
			// one gets three NaN cells so the Rz values stay in their columns.
			if (ry != null || rz != null)
			{
				var i = 0;
				var r = AddRow(m);
				r.AddCell(i++, m.Name);
				// End 0 maps to Node1 and any other value to Node2.
				r.AddCell(i++, end == 0 ? m.Node1.Name : m.Node2.Name);
				SemiReportHelper.reportSR(r, SemiRigid.PowerModel, ry, ref i);
				SemiReportHelper.reportSR(r, SemiRigid.PowerModel, rz, ref i);
			}
		}

		public override bool IsAvailableForProject(IReadOnlyVAProject project)
		{
			return project.Model.Members.Any(m =>
							SemiReportHelper.HasPowerModel(m, 0, SemiRigid.PowerModel)
							|| SemiReportHelper.HasPowerModel(m, 1, SemiRigid.PowerModel));

		}
	}
}
