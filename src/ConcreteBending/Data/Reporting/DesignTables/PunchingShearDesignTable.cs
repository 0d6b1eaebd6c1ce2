/*
 * Builds a report table of punching shear results. It adds one row for each check of each design
 * punching group whose combination matches a selected result case. It then adds a placeholder row
 * for each point support, load point or line support that no single-object group covers. Every row
 * is keyed by a small PunchingData whose ID keeps counting up across both passes. In test mode the
 * method returns true at the first row it would add, which reports whether any data exists without
 * building the table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IXRARIX.ConcreteBending.Data.Design;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Units;
using IXRARIX.Data;
using IXRARIX.Data.Report;
using IXRARIX.Design;
using IXRARIX.Design.Plates.Concrete.SlabDesign.Punching;

namespace IXRARIX.ConcreteBending.Data.Reporting.DesignTables
{
	public class PunchingShearDesignTable : BaseReportTable
	{
		public const string TitleString = "Punching Shear Capacity";

		public PunchingShearDesignTable()
		  : base(TitleString, TableGroup.Design, true)
		{
			// There are twelve columns in this order, and GenerateTable and AddSkipRow each add
			// twelve cells in the same order; all three must change together.
			AddTableColumn("Name", true, false);
			AddTableColumn("Location", true, false);
			AddTableColumn("Combination Name", true, false);
			AddTableColumn("Effective Equation", false, false);
			AddTableColumn("Applied Load", ETUnit.FORCE_UNIT, false, false);
			AddTableColumn("Support Reaction", ETUnit.FORCE_UNIT, false, false);
			AddTableColumn("Concrete Weight", ETUnit.FORCE_UNIT, false, false);
			AddTableColumn("Vu", ETUnit.FORCE_UNIT, true, false);
			AddTableColumn("ϕVn", ETUnit.FORCE_UNIT, true, false);
			AddTableColumn("Unity", ETUnit.UNITLESS_UNIT, true, true);
			AddTableColumn("Reinforcement", false, false);
			AddTableColumn("Details", true, false);
			ResetTableDefaults();
			ExtremeFilter = ExtremeFilter.UnityDefault;
		}

		public override string Description
		{
			get
			{
                return "Displays one row per punching shear group check location per result case with capacity design results.";
			}
		}

		public override ReportTable CloneDefault()
		{
			return new PunchingShearDesignTable();
		}

		public override Type DataType
		{
			get { return typeof(object); }
		}

		protected override bool GenerateTable(IProgramTextReport report, bool testOnly)
		{

			bool anyData = false;

			int idCount = 0;
			IEnumerable<Design.DesignPunchingGroup> items = report.Project.Design.DesignPunchingGroups;
			foreach (DesignPunchingGroup t in items)
			{
				// One PunchingData is made per group and shared by all that group's rows; idCount
				// goes up even when no check matches, so groups A and B get IDs 1 and 2.
				PunchingData data = new PunchingData(t.Name, ++idCount);
				foreach (var check in t.Check.Checks)
				{
					// A check is listed only if some selected result case's parent has the same
					// name as the check's combination.
					if (report.ResultCases.Any(rc => rc.Parent.Name == check.Demand.Info.CombinationName))
					{
						if (testOnly)
							return true;

						TableRow row = AddRow(data);

						int ic = 0;
						row.AddCell(ic++, t.Name, "");

						row.AddCell(ic++, t.Boundary.Centroid.PrintXY() ?? "", "");
						row.AddCell(ic++, check.Demand.Info.CombinationName, "");
						row.AddCell(ic++, check.Demand.Info.EffectiveEquation, "");
						row.AddCell(ic++, check.Demand.AppliedLoadResultant, "");
						row.AddCell(ic++, check.Demand.PileForceResultant, "");
						row.AddCell(ic++, check.Demand.FootingWeight, "");
						row.AddCell(ic++, check.Demand.Vu, "");
						row.AddCell(ic++, check.Unity.Capacity, "");
						row.AddCell(ic++, check.Unity.Ratio, "");
						row.AddCell(ic++, t.Check.ReinfDisplay, "");
						// Joins the detail messages and puts the unity error, when there is one,
						// last.
						List<string> messages = check.Unity.Details.Select(d => d.Display).ToList();

						if (check.Unity.Error != null)
							messages.Add(check.Unity.Error);

						row.AddCell(ic++, DisplayDetails.Display(messages), "");
						anyData = true;
					}
				}
			}

			var allData = report.Project.Model.PointSupports.Concat<BaseData>(report.Project.Model.LoadPoints).Concat(report.Project.Model.LineSupports);

			// Only groups with exactly one object mark it as used; for example, a group over
			// support 5 alone marks 5, but a group over supports 6 and 7 marks neither, so both
			// get skip rows.
			var usedIds = items.Where(g => g.Check.Objects.Count == 1).SelectMany(g => g.Check.Objects).ToHashSet();

			foreach (var data in allData)
			{
				if (!usedIds.Contains(data.ID))
				{

					if (testOnly)
						return true;

					// idCount carries on from the group pass, so skip rows do not reuse a group's
					// ID.
					AddSkipRow(new PunchingData(data.Name, ++idCount));
					anyData = true;
				}
			}

			return anyData;
		}

		/// <summary>
		/// Minimal row key that carries only a name and an ID; it is never selected, IsValid
		/// returns null, and project assignment does nothing.
		/// </summary>
		private class PunchingData : IBaseData, IID
		{
			private readonly string mName;
			private readonly int mID;

			public PunchingData(string name, int id)
			{
				mName = name;
				mID = id;
			}

			public string Name { get { return mName; } }

			public bool IsSelected
			{
				get { return false; }
			}

			public int ID
			{
				get { return mID; }
			}

			public string IsValid()
			{
				return null;
			}

			public void PrivateProjectAssignment(IBaseData data)
			{
			}
		}

		private void AddSkipRow(PunchingData data)
		{
			TableRow row = AddRow(data);

			int ic = 0;
			row.AddCell(ic++, data.Name, "");
			row.AddCell(ic++, "Intersects Other Perimeters", "");
			row.AddCell(ic++, "N.A.", "");
			row.AddCell(ic++, "N.A.", "");
			// The five force columns get NaN; the unity column is 0.0.
			row.AddCell(ic++, double.NaN, "");
			row.AddCell(ic++, double.NaN, "");
			row.AddCell(ic++, double.NaN, "");
			row.AddCell(ic++, double.NaN, "");
			row.AddCell(ic++, double.NaN, "");
			row.AddCell(ic++, 0.0, "");
			row.AddCell(ic++, "N.A.", "");
			row.AddCell(ic++, "N.A.", "");
		}

		public override bool IsAvailableForProject(IReadOnlyProject project)
		{
			// The table is offered only when the project has at least one design punching group.
			return project.Design.DesignPunchingGroups.Any();
		}

		public override bool IsAvailableDesignTable(DesignViewResult designType, ReinforcingPatternBoundary pattern)
		{
			// Shown only for the ShearFactor design view; the pattern argument is not used.
			return (designType == DesignViewResult.ShearFactor);
		}
	}
}
