/*
 * Builds one tab-separated text dump of a project's model and loads as a series of titled
 * sections. ExportText calls the section writers in a fixed order, and each appends to one shared
 * StringBuilder. Each writer after the unit style is gated by an Options flag, and when
 * OnlySelected is set the writers for nodes, members, blobs, springs, plates and loads skip
 * unselected items. A titled section is written only when at least one row qualifies. Numbers go
 * through Unit.show, and the constructor chooses once whether unit labels are included.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using IXRARIX.Core.Engineering;
using IXRARIX.Core.Units;
using IXRARIX.Core.Utility;
using IXRARIX.Data.Shapes;
using IXRARIX.Data.Shapes.Database;
using IXRARIX.FEA.Load;
using IXRARIX.VisualAnalysis.Data.Loads;
using IXRARIX.VisualAnalysis.Data.Structure;
using MemberLoadType = IXRARIX.VisualAnalysis.Data.Loads.MemberLoadType;
using PlateLoad = IXRARIX.VisualAnalysis.Data.Loads.PlateLoad;
using MemberLoad = IXRARIX.VisualAnalysis.Data.Loads.MemberLoad;
using LoadCase = IXRARIX.VisualAnalysis.Data.Loads.LoadCase;

namespace IXRARIX.VisualAnalysis.Data
{
	// MoreLinq's MaxBy, MinBy and DistinctBy rather than System.Linq's
	using IXRARIX.Core.Utility;
	public class TextExport
	{
		/// <summary>
		/// Immutable export choices read by every section writer; the constructor's parameters map
		/// onto the properties in the same order.
		/// </summary>
		public class Options
		{
			public Options(bool onlySelected, bool nodes, bool members, bool springs, bool plates, LoadCase selCase, bool nodalLoads, bool memberLoads, bool plateLoads, bool customCombinations, bool withUnits)
			{
				this.OnlySelected = onlySelected;
				this.Nodes = nodes;
				this.Members = members;
				this.Springs = springs;
				this.Plates = plates;
				this.SelectedCase = selCase;
				this.NodalLoads = nodalLoads;
				this.MemberLoads = memberLoads;
				this.PlateLoads = plateLoads;
				this.CustomCombinations = customCombinations;
				this.WithUnits = withUnits;
			}

			/// <summary>
			/// When true, items and loads without IsSelected are skipped; custom combinations
			/// ignore this flag, and the unit style block is written regardless.
			/// </summary>
			public bool OnlySelected { get; }

			public bool Nodes { get; }

			public bool Members { get; }

			public bool Springs { get; }

			public bool Plates { get; }

			/// <summary>
			/// When non-null, each load section exports only this case's loads instead of looping
			/// over every service case that has loads of that kind.
			/// </summary>
			public LoadCase SelectedCase { get; }

			public bool NodalLoads { get; }

			public bool MemberLoads { get; }

			public bool PlateLoads { get; }

			public bool CustomCombinations { get; }

			public bool WithUnits { get; }
		}

		public TextExport(IReadOnlyVAProject project, TextExport.Options options)
		{
			this.mProject = project;
			this.mOptions = options;
			// Fixed here so every Show call in the export uses the same display mode.
			this.mShow = (this.mOptions.WithUnits ? ETShowUnit.SHOW_UNIT : ETShowUnit.SHOW_VALUE);
		}

		/// <summary>
		/// The call order is the section order in the output, so BLOBS lands between NODES and
		/// MEMBERS.
		/// </summary>
		public string ExportText()
		{
			StringBuilder stringBuilder = new StringBuilder();
			this.ExportUnitStyle(stringBuilder);
			this.ExportNodes(stringBuilder);
			this.ExportBlobs(stringBuilder);
			this.ExportMembers(stringBuilder);
			this.ExportPlates(stringBuilder);
			this.ExportSprings(stringBuilder);
			this.ExportNodalLoads(stringBuilder);
			this.ExportMemberLoads(stringBuilder);
			this.ExportPlateLoads(stringBuilder);
			this.ExportCustomCombinations(stringBuilder);
			return stringBuilder.ToString();
		}

		/// <summary>
		/// The trailing tab lets fields be appended back to back; the last field of a row is
		/// written by AppendLine instead, so it gets no tab.
		/// </summary>
		private string Physical(double value, ETUnit unit)
		{
			return this.Show(value, unit) + "\t";
		}

		/// <summary>
		/// A missing value prints as "?", the same text as the NULL constant, instead of a number.
		/// </summary>
		private string Show(double? value, ETUnit unit)
		{
			if (value == null)
			{
				return "?";
			}
			return this.Show(value.Value, unit);
		}

		private string Show(double value, ETUnit unit)
		{
			return Unit.show(unit, value, ETUnitFormat.NICE_UNIT, -1, this.mShow);
		}

		/// <summary>
		/// Unlike Physical, this puts tabs only between terms, so the joined row has no trailing
		/// tab.
		/// </summary>
		private string Join(IEnumerable<string> terms)
		{
			return string.Join("\t", terms);
		}

		/// <summary>
		/// Written unconditionally, so even an export with every option off contains this block.
		/// </summary>
		private void ExportUnitStyle(StringBuilder b)
		{
			b.AppendLine("UNITS");
			b.AppendLine("Style");
			b.AppendLine(Unit.UnitStyle);
		}

		private void ExportNodes(StringBuilder b)
		{
			if (!this.mOptions.Nodes)
			{
				return;
			}
			// Set after the first written row so the title and header appear once, and not at all
			// if nothing qualifies.
			bool flag = false;
			foreach (Node node in this.mProject.Model.Nodes)
			{
				if (!this.mOptions.OnlySelected || node.IsSelected)
				{
					if (!flag)
					{
						// The leading newline leaves a blank line between this section and the one
						// before it.
						b.AppendLine("\nNODES");
						b.AppendLine("Name\tX\tY\tZ\tFix DX\tFix DY\tFix DZ\tFix RX\tFix RY\tFix RZ\tMass\tScissor");
					}
					b.Append(node.Name + "\t");
					b.Append(this.Physical(node.X, ETUnit.LENGTH_LARGE_UNIT));
					b.Append(this.Physical(node.Y, ETUnit.LENGTH_LARGE_UNIT));
					b.Append(this.Physical(node.Z, ETUnit.LENGTH_LARGE_UNIT));
					// One 0 or 1 per GlobalDOF value in enum order; that count and order must
					// match the six Fix columns in the header.
					foreach (object obj in Enum.GetValues(typeof(GlobalDOF)))
					{
						GlobalDOF dof = (GlobalDOF)obj;
						b.Append(node.IsFixed(dof) ? "1\t" : "0\t");
					}
					b.Append(this.Physical(node.TranslationalMass, ETUnit.MASS_UNIT));
					b.AppendLine(node.IsScissor ? "Yes" : "No");
					flag = true;
				}
			}
		}

		private void ExportBlobs(StringBuilder b)
		{
			// Collects the ProjectBlob base shapes of the included members, keeping the first per
			// SectionName, so members that share a section produce one row. Because it goes
			// through IncludedMembers, turning off Members also drops this section.
			List<ProjectBlob> list = (from blob in this.IncludedMembers().Select((Member m) => m.Section.BaseShape).OfType<ProjectBlob>()
			select blob).DistinctBy((ProjectBlob blob) => blob.SectionName).ToList<ProjectBlob>();
			if (!list.Any<ProjectBlob>())
			{
				return;
			}
			b.AppendLine("\nBLOBS");
			b.AppendLine(this.Join(new string[]
			{
				"Name",
				"A",
				"I1",
				"I2",
				"J",
				"Cw",
				"S1+",
				"S1-",
				"S2+",
				"S2-",
				"SA1",
				"SA2",
				"Alpha"
			}.Enumerate<string>()));
			foreach (ProjectBlob blob2 in list)
			{
				IEnumerable<string> second = new string[]
				{
					this.Show(blob2.Area, ETUnit.AREA_SMALL_UNIT),
					this.Show(blob2.I1, ETUnit.INERTIA_UNIT),
					this.Show(blob2.I2, ETUnit.INERTIA_UNIT),
					this.Show(blob2.J, ETUnit.INERTIA_UNIT),
					this.Show(blob2.Cw, ETUnit.WARPING_CONSTANT_UNIT),
					this.Show(blob2.S1Plus, ETUnit.SECTION_MODULUS_UNIT),
					this.Show(blob2.S1Minus, ETUnit.SECTION_MODULUS_UNIT),
					this.Show(blob2.S2Plus, ETUnit.SECTION_MODULUS_UNIT),
					this.Show(blob2.S2Minus, ETUnit.SECTION_MODULUS_UNIT),
					this.Show(blob2.ShearArea1, ETUnit.AREA_SMALL_UNIT),
					this.Show(blob2.ShearArea2, ETUnit.AREA_SMALL_UNIT),
					this.Show(blob2.PrincipalAngle, ETUnit.ANGLE_UNIT)
				}.Enumerate<string>();
				// Row is the section name followed by the twelve property values, matching the
				// thirteen header columns.
				b.AppendLine(this.Join(blob2.SectionName.cons(second)));
			}
		}

		private void ExportMembers(StringBuilder b)
		{
			// Materialized once so the emptiness check and the loop do not enumerate the query
			// twice.
			List<Member> list = this.IncludedMembers().ToList<Member>();
			if (!list.Any<Member>())
			{
				return;
			}
			b.AppendLine("\nMEMBERS");
			b.AppendLine("Name\tShape\tMaterial\tNode 1\tNode 2\tConnection\tConnect Crossing\tBeta Angle\tAction\tOffset z\tOffset y\tFraming");
			foreach (Member member in list)
			{
				b.Append(member.Name + "\t");
				// Database shapes are written by stripped path, other sections by name; both
				// branches end the field with a tab.
				DB_Base db_Base = member.Section.BaseShape as DB_Base;
				if (db_Base != null)
				{
					b.Append(this.StripIXRARIX(db_Base.Path));
				}
				else
				{
					b.Append(member.Section.SectionName + "\t");
				}
				b.Append(this.StripIXRARIX(member.Material.Path));
				b.Append(member.Node1.Name + "\t");
				b.Append(member.Node2.Name + "\t");
				// A named connection type prints its nice name; Other prints the release text in
				// square brackets instead.
				if (member.Connection != Member.ConnectionType.Other)
				{
					b.Append(member.Connection.GetNiceName() + "\t");
				}
				else
				{
					b.Append("[" + member.Releases.ToText() + "]\t");
				}
				b.Append(member.ConnectCrossings ? "Yes\t" : "No\t");
				b.Append(this.Physical(member.Beta, ETUnit.ANGLE_UNIT));
				b.Append(member.Action.GetNiceName() + "\t");
				b.Append(this.Physical(member.OffsetZ, ETUnit.LENGTH_SMALL_UNIT));
				b.Append(this.Physical(member.OffsetY, ETUnit.LENGTH_SMALL_UNIT));
				b.Append(member.FramingType.GetNiceName() + "\t");
				// Every field above already ends with a tab, so member rows carry a trailing tab
				// before the newline.
				b.AppendLine();
			}
		}

		/// <summary>
		/// Yields nothing when Members is off; otherwise a lazy query that is re-evaluated on every
		/// enumeration, with the selection filter applied.
		/// </summary>
		private IEnumerable<Member> IncludedMembers()
		{
			if (!this.mOptions.Members)
			{
				return Enumerable.Empty<Member>();
			}
			return from m in this.mProject.Model.Members
			where !this.mOptions.OnlySelected || m.IsSelected
			select m;
		}

		/// <summary>
		/// Removes every "IXRARIX\" occurrence and appends the field tab, e.g.
		/// "IXRARIX\Folder\Item" becomes "Folder\Item" plus a tab.
		/// </summary>
		private string StripIXRARIX(string path)
		{
			return path.Replace("IXRARIX\\", "") + "\t";
		}

		private void ExportSprings(StringBuilder b)
		{
			if (!this.mOptions.Springs)
			{
				return;
			}
			bool flag = false;
			foreach (Spring spring in this.mProject.Model.Springs)
			{
				if (!this.mOptions.OnlySelected || spring.IsSelected)
				{
					if (!flag)
					{
						b.AppendLine("\nSPRINGS");
						b.AppendLine("Name\tNode\tX Comp\tY Comp\tZ Comp\tType\tStiffness\tAction");
					}
					b.Append(spring.Name + "\t");
					b.Append(spring.Node.Name + "\t");
					// Direction components are written as plain unitless numbers.
					b.Append(this.Physical(spring.DirectionX, ETUnit.UNITLESS_UNIT));
					b.Append(this.Physical(spring.DirectionY, ETUnit.UNITLESS_UNIT));
					b.Append(this.Physical(spring.DirectionZ, ETUnit.UNITLESS_UNIT));
					b.Append((spring.SpringType == DOFType.Translation) ? "Translation\t" : "Rotation\t");
					// An infinitely stiff spring prints "Infinite" instead of a number; otherwise
					// the stiffness unit follows the spring type, rotational or translational.
					b.Append(spring.InfinitelyStiff ? "Infinite\t" : this.Physical(spring.Stiffness, (spring.SpringType == DOFType.Rotation) ? ETUnit.ROTATIONAL_SPRING_STIFFNESS_UNIT : ETUnit.SPRING_STIFFNESS_UNIT));
					b.AppendLine(spring.Action.GetNiceName());
					flag = true;
				}
			}
		}

		private void ExportPlates(StringBuilder b)
		{
			if (!this.mOptions.Plates)
			{
				return;
			}
			bool flag = false;
			foreach (Plate plate in this.mProject.Model.Plates)
			{
				if (!this.mOptions.OnlySelected || plate.IsSelected)
				{
					if (!flag)
					{
						b.AppendLine("\nPLATES");
						b.AppendLine("Name\tMaterial\tThickness\tMembrane Only\tNode1\tNode2\tNode3\tNode4");
					}
					b.Append(plate.Name + "\t");
					b.Append(this.StripIXRARIX(plate.Material.Path));
					b.Append(this.Physical(plate.Thickness, ETUnit.LENGTH_SMALL_UNIT));
					b.Append(plate.MembraneOnly ? "Membrane\t" : "Normal\t");
					// Plates have three or four nodes; for a triangle the Node4 column reads
					// "(none)" and ReferencedNode(3) is never called.
					b.Append(plate.ReferencedNode(0).Name + "\t");
					b.Append(plate.ReferencedNode(1).Name + "\t");
					b.Append(plate.ReferencedNode(2).Name + "\t");
					b.AppendLine(plate.IsATriangle ? "(none)" : plate.ReferencedNode(3).Name);
					flag = true;
				}
			}
		}

		private void ExportNodalLoads(StringBuilder b)
		{
			if (!this.mOptions.NodalLoads)
			{
				return;
			}
			bool flag = false;
			// Rows go to a scratch builder so the title and header are appended to the output only
			// if some load was written.
			StringBuilder stringBuilder = new StringBuilder();
			stringBuilder.AppendLine("\nNODAL LOADS");
			stringBuilder.AppendLine("Loaded Node\tType\tMagnitude\tCase");
			// Without a selected case, only service cases with at least one nodal load are
			// visited; selection filtering happens per load inside AddCaseNodalLoads.
			if (this.mOptions.SelectedCase != null)
			{
				flag |= this.AddCaseNodalLoads(stringBuilder, this.mOptions.SelectedCase);
			}
			else
			{
				foreach (ServiceCase sc in from c in this.mProject.LoadManager.ServiceCases
				where c.NodeLoads.Any<NodeLoad>()
				select c)
				{
					flag |= this.AddCaseNodalLoads(stringBuilder, sc);
				}
			}
			if (flag)
			{
				b.Append(stringBuilder.ToString());
			}
		}

		/// <summary>
		/// Returns true when at least one row was written; callers OR the results across cases to
		/// decide whether the section appears.
		/// </summary>
		private bool AddCaseNodalLoads(StringBuilder b, LoadCase sc)
		{
			bool result = false;
			foreach (NodeLoad nl in sc.NodeLoads)
			{
				if (!this.mOptions.OnlySelected || nl.IsSelected)
				{
					this.AddNodalLoad(b, nl, sc.Name);
					result = true;
				}
			}
			return result;
		}

		private void AddNodalLoad(StringBuilder b, NodeLoad nl, string caseName)
		{
			b.Append(nl.Node.Name + "\t");
			b.Append(nl.Type.GetNiceName() + "\t");
			// The magnitude's unit is derived from the nodal load type.
			b.Append(this.Physical(nl.Magnitude, BaseNodeLoad<Node>.Unit(nl.Type)));
			b.AppendLine(caseName);
		}

		private void ExportMemberLoads(StringBuilder b)
		{
			if (!this.mOptions.MemberLoads)
			{
				return;
			}
			bool flag = false;
			StringBuilder stringBuilder = new StringBuilder();
			stringBuilder.AppendLine("\nMEMBER LOADS");
			stringBuilder.AppendLine("Loaded Member\tType\tDirection\tProjected\tMag 1\tMag 2\tStart at\tEnd at\tCase");
			if (this.mOptions.SelectedCase != null)
			{
				flag |= this.AddCaseMemberLoads(stringBuilder, this.mOptions.SelectedCase);
			}
			else
			{
				foreach (ServiceCase sc in from c in this.mProject.LoadManager.ServiceCases
				where c.MemberLoads.Any<MemberLoad>()
				select c)
				{
					flag |= this.AddCaseMemberLoads(stringBuilder, sc);
				}
			}
			if (flag)
			{
				b.Append(stringBuilder.ToString());
			}
		}

		private bool AddCaseMemberLoads(StringBuilder b, LoadCase sc)
		{
			bool result = false;
			foreach (MemberLoad ml in sc.MemberLoads)
			{
				if (!this.mOptions.OnlySelected || ml.IsSelected)
				{
					this.AddMemberLoad(b, ml, sc.Name);
					result = true;
				}
			}
			return result;
		}

		private void AddMemberLoad(StringBuilder b, MemberLoad ml, string caseName)
		{
			b.Append(ml.Member.Name + "\t");
			b.Append(ml.LoadType.GetNiceName() + "\t");
			b.Append(ml.Direction.GetNiceName() + "\t");
			b.Append(ml.IsProjected ? "Projected\t" : "Normal\t");
			// The unit for both magnitudes comes from the load itself; offsets always use large
			// length units.
			ETUnit unit = ml.Unit;
			b.Append(this.Physical(ml.StartMagnitude, unit));
			b.Append(this.Physical(TextExport.EndMagnitude(ml), unit));
			b.Append(this.Physical(ml.StartOffset, ETUnit.LENGTH_LARGE_UNIT));
			b.Append(this.Physical(TextExport.EndOffset(ml), ETUnit.LENGTH_LARGE_UNIT));
			b.AppendLine(caseName);
		}

		/// <summary>
		/// For point, uniform and both temperature load types, the Mag 2 column repeats the start
		/// magnitude, so a uniform load of 5 exports as 5 in both columns.
		/// </summary>
		private static double EndMagnitude(MemberLoad ml)
		{
			if (ml.LoadType == MemberLoadType.SinglePoint || ml.LoadType == MemberLoadType.Uniform || ml.LoadType == MemberLoadType.TempChange || ml.LoadType == MemberLoadType.TempGradient)
			{
				return ml.StartMagnitude;
			}
			return ml.EndMagnitude;
		}

		/// <summary>
		/// Only a single point load copies its start offset into End at, so a point at 3 shows 3 in
		/// both columns.
		/// </summary>
		private static double EndOffset(MemberLoad ml)
		{
			if (ml.LoadType == MemberLoadType.SinglePoint)
			{
				return ml.StartOffset;
			}
			return ml.EndOffset;
		}

		private void ExportPlateLoads(StringBuilder b)
		{
			if (!this.mOptions.PlateLoads)
			{
				return;
			}
			bool flag = false;
			StringBuilder stringBuilder = new StringBuilder();
			stringBuilder.AppendLine("\nPLATE LOADS");
			stringBuilder.AppendLine("Loaded Plate\tType\tMagnitude 1\tPressure 2\tPressure 3\tPressure 4\tCase");
			if (this.mOptions.SelectedCase != null)
			{
				flag |= this.AddCasePlateLoads(stringBuilder, this.mOptions.SelectedCase);
			}
			else
			{
				foreach (ServiceCase sc in from c in this.mProject.LoadManager.ServiceCases
				where c.PlateLoads.Any<PlateLoad>()
				select c)
				{
					flag |= this.AddCasePlateLoads(stringBuilder, sc);
				}
			}
			if (flag)
			{
				b.Append(stringBuilder.ToString());
			}
		}

		private bool AddCasePlateLoads(StringBuilder b, LoadCase sc)
		{
			bool result = false;
			foreach (PlateLoad pl in sc.PlateLoads)
			{
				if (!this.mOptions.OnlySelected || pl.IsSelected)
				{
					this.AddPlateLoad(b, pl, sc.Name);
					result = true;
				}
			}
			return result;
		}

		private void AddPlateLoad(StringBuilder b, PlateLoad pl, string caseName)
		{
			b.Append(pl.Plate.Name + "\t");
			PlateLoadType loadType = pl.LoadType;
			// Hydrostatic and LinearMesh loads are labelled as Linear; their node pressures are
			// still read from the load.
			if (pl.LoadType == PlateLoadType.Hydrostatic || pl.LoadType == PlateLoadType.LinearMesh)
			{
				loadType = PlateLoadType.Linear;
			}
			b.Append(loadType.GetNiceName() + "\t");
			// Pressures at node indexes 1 to 3 fill the Pressure 2 to 4 columns, index 0 goes to
			// Magnitude 1, and a triangle's fourth column is 0.
			double nodePressure = pl.GetNodePressure(1);
			double nodePressure2 = pl.GetNodePressure(2);
			double nodePressure3 = pl.Plate.IsATriangle ? 0.0 : pl.GetNodePressure(3);
			// Thermal loads put the temperature value in Magnitude 1 and zero all three pressure
			// columns.
			if (pl.LoadType == PlateLoadType.TemperatureChange)
			{
				b.Append(this.Physical(pl.ThermalIncrease, ETUnit.TEMPERATURE_UNIT));
				double num = 0.0;
				nodePressure3 = num;
				nodePressure2 = num;
				nodePressure = num;
			}
			else if (pl.LoadType == PlateLoadType.ThermalGradient)
			{
				b.Append(this.Physical(pl.ThermalGradient, ETUnit.TEMPERATURE_GRADIENT_UNIT));
				double num2 = 0.0;
				nodePressure3 = num2;
				nodePressure2 = num2;
				nodePressure = num2;
			}
			else
			{
				b.Append(this.Physical(pl.GetNodePressure(0), ETUnit.PRESSURE_UNIT));
			}
			b.Append(this.Physical(nodePressure, ETUnit.PRESSURE_UNIT));
			b.Append(this.Physical(nodePressure2, ETUnit.PRESSURE_UNIT));
			b.Append(this.Physical(nodePressure3, ETUnit.PRESSURE_UNIT));
			b.AppendLine(caseName);
		}

		private void ExportCustomCombinations(StringBuilder b)
		{
			if (!this.mOptions.CustomCombinations)
			{
				return;
			}
			bool flag = false;
			// Only combinations marked IsCustom are listed, and OnlySelected does not filter them.
			foreach (FactoredCombination factoredCombination in from x in this.mProject.LoadManager.FactoredCombinations
			where x.IsCustom
			select x)
			{
				if (!flag)
				{
					b.AppendLine("\nCUSTOM COMBINATIONS");
					// Bracketed columns mark the repeating factor and case pair, so rows vary in
					// length with the number of cases in the combination.
					b.Append("Name\tDesign Type\tFactor\tCase\t[Factor]\t[Case]");
					b.AppendLine();
				}
				b.Append(factoredCombination.Name + "\t");
				b.Append(factoredCombination.CombinationType.GetNiceName() + "\t");
				// Each pair is written factor first, then case name, each field ending in a tab.
				foreach (KeyValuePair<ServiceCase, double> keyValuePair in factoredCombination.CasesAndFactors)
				{
					b.Append(this.Physical(keyValuePair.Value, ETUnit.UNITLESS_UNIT));
					b.Append(keyValuePair.Key.Name + "\t");
				}
				b.AppendLine();
				flag = true;
			}
		}

		/// <summary>
		/// Read-only source of the model and load manager; this class only reads from it.
		/// </summary>
		private readonly IReadOnlyVAProject mProject;

		private readonly TextExport.Options mOptions;

		/// <summary>
		/// Display mode for Unit.show, derived from WithUnits in the constructor.
		/// </summary>
		private readonly ETShowUnit mShow;

		/// <summary>
		/// Same text that Show(double?) returns for a missing value.
		/// </summary>
		public const string NULL = "?";
	}
}
