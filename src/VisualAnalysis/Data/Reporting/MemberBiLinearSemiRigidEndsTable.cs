/*
 * Builds the bilinear semi-rigid end table: each report member with a bilinear connection on RY or
 * RZ at either end gets one row per qualifying end, listing the member, that end's node, and three
 * bilinear values for each of RY and RZ. SemiReportHelper selects the matching connections and
 * writes the values, advancing the shared column index. IsAvailableForProject applies the same
 * member test to the whole model.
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
	public class MemberBiLinearSemiRigidEndsTable : VAReportTable
	{
		public MemberBiLinearSemiRigidEndsTable()
				: base("Member Semi-Rigid Ends, Bilinear Stiffness", TableGroup.Model, true)
		{
			AddTableColumn("Member", true);
			AddTableColumn("Node", true);
			AddTableColumn("Ry Stiffness 1", ETUnit.ROTATIONAL_STIFFNESS_UNIT, true);
			AddTableColumn("Ry Stiffness 2", ETUnit.ROTATIONAL_STIFFNESS_UNIT, true);
			AddTableColumn("Ry Moment", ETUnit.MOMENT_UNIT, true);
			AddTableColumn("Rz Stiffness 1", ETUnit.ROTATIONAL_STIFFNESS_UNIT, true);
			AddTableColumn("Rz Stiffness 2", ETUnit.ROTATIONAL_STIFFNESS_UNIT, true);
			AddTableColumn("Rz Moment", ETUnit.MOMENT_UNIT, true);

			ResetTableDefaults();
		}

		protected override bool NeedsAdvanced { get { return true; } }

		public override string Description
		{
			get { return "Displays one row per member element specifying bilinear stiffness semi-rigid end connections."; }
		}

		public override ReportTable CloneDefault()
		{
			return new MemberBiLinearSemiRigidEndsTable();
		}

		public override Type DataType
		{
			get { return typeof(IVAElement); }
		}

		protected override bool GenerateTable(IVATextReport report, bool testOnly)
		{
			var result = false;
			foreach (var mem in report.Members.Where(mem =>
							SemiReportHelper.HasPowerModel(mem, 0, SemiRigid.Bilinear)
							|| SemiReportHelper.HasPowerModel(mem, 1, SemiRigid.Bilinear)))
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
			SemiReportHelper.GetConnections(m, end, SemiRigid.Bilinear, out ry, out rz);
			// An end with neither axis bilinear adds no row, so a member gives one or two rows; an
			// axis without a bilinear connection is filled with three NaN cells, e.g. bilinear RY
			// only at Node1 gives one row with the Rz cells empty.
			if (ry != null || rz != null)
			{
				var i = 0;
				var r = AddRow(m);
				r.AddCell(i++, m.Name);
				r.AddCell(i++, end == 0 ? m.Node1.Name : m.Node2.Name);
				SemiReportHelper.reportSR(r, SemiRigid.Bilinear, ry, ref i);
				SemiReportHelper.reportSR(r, SemiRigid.Bilinear, rz, ref i);
			}
		}

		public override bool IsAvailableForProject(IReadOnlyVAProject project)
		{
			return project.Model.Members.Any(m =>
							SemiReportHelper.HasPowerModel(m, 0, SemiRigid.Bilinear)
							|| SemiReportHelper.HasPowerModel(m, 1, SemiRigid.Bilinear));

		}
	}
}
