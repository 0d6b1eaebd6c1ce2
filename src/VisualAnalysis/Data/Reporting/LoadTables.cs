/*
 * Defines five report tables: four list load input (linear and wind area loads, uniform plate
 * loads, uniform member loads) and one lists member ends with constant-stiffness semi-rigid
 * connections. Each constructor declares the columns in order, and GenerateTable fills each row by
 * calling AddCell with a column index that goes up by one per cell, so the order of cells must
 * match the order of columns. When testOnly is set, GenerateTable returns true at the first
 * matching item and adds no rows, so the same method can be used as a quick check for content.
 * IsAvailableForProject asks the same question of the whole project rather than of the report.
 */
using System.Linq;
using IXRARIX.Core.Units;
using IXRARIX.Core.Utility;
using IXRARIX.Data.Report;
using IXRARIX.Data.Load;
using IXRARIX.FEA.LoadGeneration;
using IXRARIX.VisualAnalysis.Data.Loads;
using IXRARIX.VisualAnalysis.Data.Structure;

namespace IXRARIX.VisualAnalysis.Data.Reporting
{
	/// <summary>
	/// Reports only area loads whose magnitude data is the linear variant, so a case holding only
	/// other kinds of area load produces no rows here.
	/// </summary>
	internal class LinearAreaLoadTable : VAReportTable
	{
		public LinearAreaLoadTable()
			: base("Area Linear Loads", TableGroup.Loads, true)
		{
			AddTableColumn("Area", true, false);
			AddTableColumn("Service Case", true, false);
			AddTableColumn("Applied To", true, false);
			AddTableColumn("Direction", true, false);
			AddTableColumn("Linear Axis", true, false);
			AddTableColumn("Start At", ETUnit.LENGTH_LARGE_UNIT, true, false);
			AddTableColumn("Start Pressure", ETUnit.PRESSURE_UNIT, true, false);
			AddTableColumn("End At", ETUnit.LENGTH_LARGE_UNIT, true, false);
			AddTableColumn("End Pressure", ETUnit.PRESSURE_UNIT, true, false);
			AddTableColumn("Limit Between Ends", true, false);
			ResetTableDefaults();
		}

		public override string Description
		{
			get { return "Displays one row per area linear-load in each reported load case, with input information."; }
		}

		public override ReportTable CloneDefault()
		{
			return new LinearAreaLoadTable();
		}

		public override System.Type DataType
		{
			get { return typeof(AreaLoad); }
		}

		/// <summary>
		/// Walks every loaded case in the report and every area load in it, and skips loads that
		/// are not linear; returns whether at least one linear load was found.
		/// </summary>
		protected override bool GenerateTable(IVATextReport report, bool testOnly)
		{
			var retval = false;
			foreach (var lcs in report.LoadedCases)
			{
				foreach (var areaLoad in report.AreaLoads(lcs))
				{
					var lin = areaLoad.MagnitudeData as AreaLoad.Linear;
					if (lin != null)
					{
						retval = true;
						if (testOnly)
							return true;

						var row = AddRow(areaLoad);
						// i is the column index; each AddCell uses it and then moves it on to the
						// next column.
						int i = 0;
						row.AddCell(i++, areaLoad.Area.Name);
						row.AddCell(i++, lcs.Name);
						// Fills the Applied To column, which shows whether the area load is
						// carried by plates or by members.
						if (areaLoad.LoadPlates)
							row.AddCell(i++, "Plates");
						else
							row.AddCell(i++, "Members");
						row.AddCell(i++, AreaLoadDirectionHelpers.Print(areaLoad.Direction, areaLoad.Area.NormalDirection));
						// Turns the linear axis into a global axis label for the Linear Axis
						// column.
						switch (lin.LinearAxis)
						{
							case Core.Interfaces.Cartesian.X:
								row.AddCell(i++, "Global X");
								break;
							case Core.Interfaces.Cartesian.Y:
								row.AddCell(i++, "Global Y");
								break;
							case Core.Interfaces.Cartesian.Z:
								row.AddCell(i++, "Global Z");
								break;
						}
						// Positions along the axis and the pressures at them go in as raw numbers,
						// under columns declared with large length and pressure units.
						row.AddCell(i++, lin.Start);
						row.AddCell(i++, lin.StartPressure);
						row.AddCell(i++, lin.End);
						row.AddCell(i++, lin.EndPressure);
						row.AddCell(i++, lin.BetweenEnds ? "Yes" : "No");
					}
				}
			}
			return retval;
		}

		public override bool IsAvailableForProject(IReadOnlyVAProject project)
		{
			// Checks every loaded case held by the project's load manager, not the cases the
			// report covers.
			return project.LoadManager.LoadedCases.SelectMany(sc => sc.AreaLoads).Select(al=>al.MagnitudeData).OfType<AreaLoad.Linear>().Any();
		}
	}

	/// <summary>
	/// Reports area loads whose magnitude data is the wind variant, looking only at service cases
	/// whose load source is wind.
	/// </summary>
	internal class AreaWindLoadTable : VAReportTable
	{
		public AreaWindLoadTable()
			: base("Area Wind Loads", TableGroup.Loads, true)
		{
			AddTableColumn("Area", true, false);
			AddTableColumn("Service Case", true, false);
			AddTableColumn("Applied To", true, false);
			AddTableColumn("Wind Surface", true, false);
			AddTableColumn("Outward Area Normal", true, false);
			AddTableColumn("Pressure", ETUnit.PRESSURE_UNIT, true, false);
			ResetTableDefaults();
		}

		public override string Description
		{
			get { return "Displays one row per area wind load in each reported load case, with input information."; }
		}

		public override ReportTable CloneDefault()
		{
			return new AreaWindLoadTable();
		}

		public override System.Type DataType
		{
			get { return typeof(AreaLoad); }
		}

		/// <summary>
		/// Unlike the linear table, this walks the report's service cases and skips any case that
		/// is not a wind case before it looks at that case's loads.
		/// </summary>
		protected override bool GenerateTable(IVATextReport report, bool testOnly)
		{
			var retval = false;
			foreach (var lcs in report.ServiceCases)
			{
				if (!lcs.LoadSource.IsWind())
					continue;
				// A wind case is expected to carry wind load parameters; the assert reports a null
				// value.
				Debugging.AssertObject(lcs.WindLoadParameters, "Null wind load parameters");
				foreach (var areaLoad in report.AreaLoads(lcs))
				{
					var wind = areaLoad.MagnitudeData as AreaLoad.Wind;
					if (wind != null)
					{
						retval = true;
						if (testOnly)
							return true;

						var row = AddRow(areaLoad);
						int i = 0;
						row.AddCell(i++, areaLoad.Area.Name);
						row.AddCell(i++, lcs.Name);
						row.AddCell(i++, areaLoad.LoadPlates ? "Plates" : "Members");
						row.AddCell(i++, wind.AreaTypeName);
						row.AddCell(i++, wind.OutwardAreaNormal ? "Yes" : "No");
						// The pressure is evaluated once, at the global origin with an area hit
						// and the project criteria, so each load shows one value taken at that
						// point.
						row.AddCell(i++, areaLoad.MagnitudeAtPoint(Core.Geometry.Point3D.Origin, Core.Geometry.ETAreaHit.AREA_HIT, (ILoadCriteria)report.Project.Criteria));
					}
				}
			}
			return retval;
		}

		public override bool IsAvailableForProject(IReadOnlyVAProject project)
		{
			// Looks through all service cases for wind magnitude data, without first filtering
			// them by load source as GenerateTable does.
			return project.LoadManager.ServiceCases.SelectMany(sc => sc.AreaLoads).Select(l => l.MagnitudeData).OfType<AreaLoad.Wind>().Any();
		}
	}

	/// <summary>
	/// Lists plate loads whose load type is Uniform, one row per load in each loaded case.
	/// </summary>
	internal class PlateUniformLoadTable : VAReportTable
	{
		public PlateUniformLoadTable()
			: base("Plate Loads, Uniform", TableGroup.Loads, true)
		{
			AddTableColumn("Plate", true, false);
			AddTableColumn("Service Case", true, false);
			AddTableColumn("Magnitude", true, false);
			AddTableColumn("Predefined Load", true, false);
			ResetTableDefaults();
		}

		public override string Description
		{
			get { return "Displays one row per plate uniform load in each reported load case, with input information."; }
		}

		public override ReportTable CloneDefault()
		{
			return new PlateUniformLoadTable();
		}

		public override System.Type DataType
		{
			get { return typeof(PlateLoad); }
		}

		protected override bool GenerateTable(IVATextReport report, bool testOnly)
		{
			var retval = false;
			foreach (var lcs in report.LoadedCases)
			{
				foreach (var load in report.PlateLoads(lcs).Where(l => l.LoadType == FEA.Load.PlateLoadType.Uniform))
				{
					retval = true;
					if (testOnly)
						return true;

					var row = AddRow(load);
					int i = 0;
					row.AddCell(i++, load.Plate.Name);
					row.AddCell(i++, lcs.Name);
					// The Magnitude column has no unit, so the pressure is formatted to text here
					// with its unit shown; the pressure at node 0 stands for the whole plate,
					// since the load is uniform.
					row.AddCell(i++, Unit.report(ETUnit.PRESSURE_UNIT, load.GetNodePressure(0), 0, ETUnitFormat.FIXED_UNIT, -1, ETShowUnit.SHOW_UNIT));
					// Loads made from a predefined user load show its formatted text, and all
					// other loads show N.A.
					if (load.IsUserLoad)
						row.AddCell(i++, load.UserLoadHelper.Formatted(false));
					else
						row.AddCell(i++, "N.A.");
				}
			}
			return retval;
		}

		public override bool IsAvailableForProject(IReadOnlyVAProject project)
		{
			return project.LoadManager.LoadedCases.SelectMany(lc => lc.PlateLoads).Any(l => l.LoadType == FEA.Load.PlateLoadType.Uniform);
		}
	}

	/// <summary>
	/// Lists member loads whose load type is Uniform, one row per load in each loaded case.
	/// </summary>
	internal class MemberUniformLoadTable : VAReportTable
	{
		public MemberUniformLoadTable()
			: base("Member Loads, Uniform", TableGroup.Loads, true)
		{
			AddTableColumn("Member", true, false);
			AddTableColumn("Service Case", true, false);
			AddTableColumn("Direction", true, false);
			AddTableColumn("Magnitude", true, false);
			AddTableColumn("Full Length?", true, false);
			AddTableColumn("Start Offset", ETUnit.LENGTH_LARGE_UNIT, true, false);
			AddTableColumn("End Offset", ETUnit.LENGTH_LARGE_UNIT, true, false);
			AddTableColumn("Projected?", true, false);
			AddTableColumn("Predefined Load", true, false);
			ResetTableDefaults();
		}

		public override string Description
		{
			get { return "Displays one row per member uniform load in each reported load case, with input information."; }
		}

		public override ReportTable CloneDefault()
		{
			return new MemberUniformLoadTable();
		}

		public override System.Type DataType
		{
			get { return typeof(MemberLoad); }
		}

		protected override bool GenerateTable(IVATextReport report, bool testOnly)
		{
			var retval = false;
			foreach (var lcs in report.LoadedCases)
			{
				foreach (var load in report.MemberLoads(lcs).Where(l => l.LoadType == MemberLoadType.Uniform))
				{
					retval = true;
					if (testOnly)
						return true;

					var row = AddRow(load);
					int i = 0;
					row.AddCell(i++, load.MemberName);
					row.AddCell(i++, lcs.Name);
					row.AddCell(i++, load.Direction.Name());
					// The magnitude is formatted with the load's own unit and not a column unit,
					// so loads with different units can share the Magnitude column.
					row.AddCell(i++, Unit.report(load.Unit, load.StartMagnitude, 0, ETUnitFormat.FIXED_UNIT, -1, ETShowUnit.SHOW_UNIT));
					row.AddCell(i++, load.IsFullLength ? "Yes" : "No");
					// Full-length loads report offsets of 0 and the member's length; a full-length
					// load on a member 6 long shows Start Offset 0 and End Offset 6.
					if (load.IsFullLength)
					{
						row.AddCell(i++, 0.0);
						row.AddCell(i++, load.Member.Length);
					}
					else
					{
						row.AddCell(i++, load.StartOffset);
						row.AddCell(i++, load.EndOffset);
					}
					row.AddCell(i++, load.IsProjected ? "Yes" : "No");
					if (load.IsUserLoad)
						row.AddCell(i++, load.UserLoadHelper.Formatted(true));
					else
						row.AddCell(i++, "N.A.");
				}
			}
			return retval;
		}

		public override bool IsAvailableForProject(IReadOnlyVAProject project)
		{
			return project.LoadManager.LoadedCases.SelectMany(lc => lc.MemberLoads).Any(l => l.LoadType == MemberLoadType.Uniform);
		}
	}

	/// <summary>
	/// Model table: it lists members that have a constant semi-rigid connection at end 0 or end 1,
	/// one row per end that has one, and it requires the advanced setting.
	/// </summary>
	public class MemberConstantSemiRigidEndsTable : VAReportTable
	{
		public MemberConstantSemiRigidEndsTable()
			: base("Member Semi-Rigid Ends, Constant Stiffness", TableGroup.Model, true)
		{
			AddTableColumn("Member", true, false);
			AddTableColumn("Node", true, false);
			AddTableColumn("Ry Stiffness", ETUnit.ROTATIONAL_STIFFNESS_UNIT, true, false);
			AddTableColumn("Rz Stiffness", ETUnit.ROTATIONAL_STIFFNESS_UNIT, true, false);
			ResetTableDefaults();
		}

		protected override bool NeedsAdvanced
		{
			get { return true; }
		}

		public override string Description
		{
			get { return "Displays one row per member element specifying constant stiffness semi-rigid end connections."; }
		}

		public override ReportTable CloneDefault()
		{
			return new MemberConstantSemiRigidEndsTable();
		}

		public override System.Type DataType
		{
			get { return typeof(Member); }
		}

		protected override bool GenerateTable(IVATextReport report, bool testOnly)
		{
			var any = false;
			// A member qualifies if either end has the constant model; `any` is set only after the
			// testOnly check, because that path returns at once.
			foreach (var mem in report.Members.Where(mem => SemiReportHelper.HasPowerModel(mem, 0, FEA.Model.SemiRigid.Constant) || SemiReportHelper.HasPowerModel(mem, 1, FEA.Model.SemiRigid.Constant)))
			{
				if (testOnly)
					return true;
				any = true;
				// Both ends are passed to ReportEnd, which adds no row for an end without constant
				// connections, so a member with only end 0 semi-rigid gives one row.
				ReportEnd(mem, 0);
				ReportEnd(mem, 1);
			}
			return any;
		}

		/// <summary>
		/// Adds one row for a member end when GetConnections returns a constant connection for Ry,
		/// Rz or both; end 0 names Node1 and end 1 names Node2.
		/// </summary>
		private void ReportEnd(Member m, int end)
		{
			FEA.Model.SemiRigidConnection theRy;
			FEA.Model.SemiRigidConnection theRz;
			SemiReportHelper.GetConnections(m, end, FEA.Model.SemiRigid.Constant, out theRy, out theRz);
			if (theRy != null || theRz != null)
			{
				int i = 0;
				var row = AddRow(m);
				row.AddCell(i++, m.Name);
				row.AddCell(i++, end == 0 ? m.Node1.Name : m.Node2.Name);
				// reportSR takes i by ref so that it can write its cells and move the column index
				// on, which places the Ry cells before the Rz cells.
				SemiReportHelper.reportSR(row, FEA.Model.SemiRigid.Constant, theRy, ref i);
				SemiReportHelper.reportSR(row, FEA.Model.SemiRigid.Constant, theRz, ref i);
			}
		}

		/// <summary>
		/// Reads the project model's members, while GenerateTable reads the report's members.
		/// </summary>
		public override bool IsAvailableForProject(IReadOnlyVAProject project)
		{
			// model only table, no project dependence
			return project.Model.Members.Any(m => SemiReportHelper.HasPowerModel(m, 0, FEA.Model.SemiRigid.Constant) || SemiReportHelper.HasPowerModel(m, 1, FEA.Model.SemiRigid.Constant));
		}
	}
}
