/*
 * Lists the design check results for one member: the highest-ratio check for each check type, then
 * one row per error and per warning from the member's design check. GenerateTable finds the
 * member's design entry by searching every design group in the report. It produces rows only when
 * the member is in the report and that entry has a check, and the same condition is what test mode
 * reports. GenerateRow formats one check into the seven columns declared in the constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using IXRARIX.Data.Report;
using IXRARIX.VisualAnalysis.Data.Structure;
using IXRARIX.Core.Units;
using IXRARIX.VisualAnalysis.Data;
using IXRARIX.VisualAnalysis.Data.Design;

using IXRARIXCheckType = IXRARIX.Design.Members.Results.CheckType;
using IXRARIXCheckResult = IXRARIX.Design.Members.Results.CheckResult;
using IXRARIXMemberCheck = IXRARIX.Design.Members.Results.MemberCheck;
using IXRARIX.Design.Members;

namespace IXRARIX.VisualAnalysis.Data.Reporting
{
	internal class SingleMemberDesignCheckTable : BaseSingleMemberPlanCheck
	{
		public SingleMemberDesignCheckTable(IXRARIX.VisualAnalysis.Data.Structure.Member m, IXRARIX.Data.Report.IReportTable parent) :
			base("Member Design Checks:", m, parent, IXRARIX.Data.Report.TableGroup.Design)
		{
			WhiteColumnHeaders = true;

			AddTableColumn("Type", true, false);
			AddTableColumn("Unity Check", ETUnit.UNITLESS_UNIT, true, false);
			AddTableColumn("Status", true, false);
			AddTableColumn("Demand", true, false);
			AddTableColumn("Capacity", true, false);
			AddTableColumn("Result Case", true, false);
			AddTableColumn("Code Reference", true, false);

			ResetTableDefaults();
		}

		protected override bool NeedsDesign
		{
			get
			{ 
				return true;
			}
		}

		public override string Description
		{
			get
			{
                return "Displays unity checks.";
			}
		}

		public override IXRARIX.Data.Report.ReportTable CloneDefault()
		{
			return new SingleMemberDesignCheckTable(Member, this);
		}

		public override Type DataType
		{
			get
			{
				return typeof(DesignMember);
			}
		}

		public override bool AreSame(BaseSingleMemberPlanCheck table)
		{
			if (!(table is SingleMemberDesignCheckTable)) return false;

			SingleMemberDesignCheckTable cst = (SingleMemberDesignCheckTable)table;

			// Two tables match only when both are design-check tables whose members compare equal
			// with ==.
			return (table.Member == this.Member);
		}

		protected override bool GenerateTable(IVATextReport report, bool testOnly)
		{
			bool generated = false;
			if (report.Members.Contains(Member))
			{
				// Design groups are enumerated as DesignMember sequences and the first entry whose
				// Member equals this table's member is used; null means the member has no design
				// entry.
				var dMem = report.DesignGroups
					.SelectMany(dg => (IEnumerable<DesignMember>) dg)
					.FirstOrDefault(m => m.Member == Member);

				if (dMem != null)
				{
					var check = dMem.Check;
					if (check != null)
					{
						generated = true;
						
						// Test mode stops here, after confirming a check exists, without adding
						// any rows.
						if (testOnly) return true;

						#region All checks of the same type only
						var checkGroups = check.Checks.GroupBy(x => x.Type);

						foreach (var checkGroup in checkGroups)
						{
							// Within each type group, the first check whose ratio equals the
							// group's maximum is shown; ratios 0.4, 0.9, 0.9 show the first 0.9
							// entry. The maximum is recomputed for each candidate.
							var ck = checkGroup.FirstOrDefault(g => g.Unity.Ratio == checkGroup.Max(c => c.Unity.Ratio));
							if (ck != null) GenerateRow(dMem, ck, null);
						}
						#endregion

						if (check.Errors != null && check.Errors.Count() > 0)
						{
							foreach (var e in check.Errors)
							{
								var row = AddRow(dMem);
								int c = 0;
								row.AddCell(c++, "*Error");
								// Error rows get a fixed unity of 10.0, with the error text placed
								// in the Code Reference column.
								row.AddCell(c++, 10.0);
								row.AddCell(c++, "");
								row.AddCell(c++, "");
								row.AddCell(c++, "");
								row.AddCell(c++, "");
								row.AddCell(c++, e);
							}
						}

						if (check.Warnings != null && check.Warnings.Count() > 0)
						{
							foreach (var e in check.Warnings)
							{
								var row = AddRow(dMem);
								int c = 0;
								row.AddCell(c++, "*Warning");
								// Warnings get NaN in the Unity Check column instead of the 10.0
								// used for errors.
								row.AddCell(c++, double.NaN);
								row.AddCell(c++, "");
								row.AddCell(c++, "");
								row.AddCell(c++, "");
								row.AddCell(c++, "");
								row.AddCell(c++, e);
							}
						}
					}
				}
			}
			return generated;
		}

		private void GenerateRow(DesignMember dm, IXRARIXCheckResult ck, string error)
		{
			var row = AddRow(dm);

			int c = 0;

			if (ck != null)
			{
				row.AddCell(c++, ck.CheckTitle);
				row.AddCell(c++, ck.Unity.Ratio);

				// A check passes when its ratio is at or below the preferred success limit; with a
				// limit of 1.0, a ratio of 1.0 passes and 1.01 fails. A non-empty Unity.Error
				// overrides either result to Error.
				string status = ck.Unity.Ratio <= DesignParameters.GetPreferedSuccessLimit() ? "Pass" : "Fail";
				if (!string.IsNullOrEmpty(ck.Unity.Error))
					status = "Error";
				row.AddCell(c++, status);

				// Demand and capacity are written as formatted text in the check's own unit, not
				// as numbers in a unit column.
				row.AddCell(c++, Unit.report(ck.Unity.Unit, ck.Unity.Demand, 0, ETUnitFormat.NICE_UNIT, -1, ETShowUnit.SHOW_UNIT));
				row.AddCell(c++, Unit.report(ck.Unity.Unit, ck.Unity.Capacity, 0, ETUnitFormat.NICE_UNIT, -1, ETShowUnit.SHOW_UNIT));
				// Without a point the Result Case column reads None; otherwise it names the parent
				// of the point's result.
				row.AddCell(c++, ck.Point?.Result.Parent.Name ?? "None");
				row.AddCell(c++, ck.Unity.SpecReference ?? "None");
			}
			else
			{
				// Placeholder row with no check: unity 10.0, Fail, and the error text or -NA- in
				// the last column.
				row.AddCell(c++, "-NA-");
				row.AddCell(c++, 10.0);
				row.AddCell(c++, "Fail");
				row.AddCell(c++, "-NA-");
				row.AddCell(c++, "-NA-");
				row.AddCell(c++, "-NA-");
				row.AddCell(c++, (error ?? "-NA-"));
			}
		}

		public override bool IsAvailableForProject(IReadOnlyVAProject project)
		{
			// The table is offered whenever any design member in the project has a check, not only
			// this table's own member.
			return project.Design.DesignMembers.Any(m => m.Check != null);
		}
	}
}
