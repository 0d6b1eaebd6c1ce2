/*
 * Drives the program's data layer end to end on real projects: each test builds a project through
 * ProgramSetup.NewProject, edits it with Project calls whose result carries an ErrorMsg that is
 * null on success, then reads results, reports, saved files, DXF and VisualAnalysis files or
 * script calls. Tests that run the pipeline first install a UIThread, then pump it until the
 * change they wait for appears in the done list that the project appends to. The one-time setup in
 * ProgramSetup is shared by all tests through its Lazy. DxfExport and DxfImport stand in for the
 * export and import dialogs, and Counts and Shapes turn a project into strings so that two
 * projects compare with one Assert.Equal.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using IXRARIX.ConcreteBending.Data;
using IXRARIX.Core.Engineering;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;
using IXRARIX.Data;
using IXRARIX.ConcreteBending.Data.Structure;
using IXRARIX.Data.Load;
using IXRARIX.Data.Materials;
using IXRARIX.ConcreteBending.Data.Loads;
using IXRARIX.ConcreteBending.Data.Reporting;
using IXRARIX.Data.Report;
using IXRARIX.ConcreteBending.Data.Stability;
using IXRARIX.ConcreteBending.Management;
using ChangeType = IXRARIX.Data.Management.ChangeType;
using Controller = IXRARIX.Data.Management.Controller<IXRARIX.ConcreteBending.Data.Project, IXRARIX.ConcreteBending.Data.Change>;
using VAProject = IXRARIX.VisualAnalysis.Data.VAProject;
using VAServiceCase = IXRARIX.VisualAnalysis.Data.Loads.ServiceCase;
using Xunit;

namespace ConcreteBending.Tests.Program
{
	public class ProjectJobTests
	{
		/// <summary>
		/// An L-shaped slab, 40 x 20 ft and 20 x 20 ft in inches, drawn as Add Area draws it, on columns at its corners,
		/// with a 50 psf full-boundary live load.
		/// </summary>
		private static Project LShapedSlab(List<Change> done)
		{
			// One-time program setup runs here, and every change the project reports from now on
			// is appended to done.
			var project = ProgramSetup.NewProject(done);
			// The outline encloses a 480 x 240 rectangle plus a 240 x 240 square, so 115200 +
			// 57600 = 172800 sq in, which is 1200 sq ft.
			Assert.Null(project.AddArea(new IPoint3D[] { new Point3D(0, 0), new Point3D(480, 0), new Point3D(480, 240), new Point3D(240, 240), new Point3D(240, 480), new Point3D(0, 480) }).ErrorMsg);
			// Six columns sit at the outline's corners and two more at the midpoints (240, 0) and
			// (0, 240), eight in all. The Point Supports table is later expected to hold exactly
			// eight rows.
			foreach (var (x, y) in new[] { (0, 0), (240, 0), (480, 0), (0, 240), (240, 240), (480, 240), (0, 480), (240, 480) })
				Assert.Null(project.AddPointSupport(new Point3D(x, y)).ErrorMsg);
			// 0.05 ksf divided by 144 gives kip per square inch, a downward 50 psf in the
			// project's inch units.
			Assert.Null(project.SetFullBoundaryLoad(Live(project), true, -0.05 / 144, 0, 0).ErrorMsg);
			return project;
		}

		/// <summary>
		/// First throws if the project has no live-load service case, so every caller can rely on
		/// getting one.
		/// </summary>
		private static ServiceCase Live(Project project) => project.LoadManager.ServiceCases.First(sc => sc.LoadSource == LoadSource.Live_Loads);

		[Fact]
		public void LShapedSlabOnColumnsRunsToDesignAndItsReactionsCarryTheLoad()
		{
			// The context is installed before the project is built, so continuations the pipeline
			// posts queue here and run only inside PumpUntil. Dispose restores the previous
			// context.
			using var ui = new UIThread();
			var done = new List<Change>();
			var project = LShapedSlab(done);
			var cases = project.LoadManager.ServiceCases.Where(sc => sc.LoadSource == LoadSource.Dead_Loads || sc.LoadSource == LoadSource.Live_Loads).ToList();
			Assert.Null(project.ModifyServiceCases(cases, true).ErrorMsg);

			// PumpUntil fails the test after 40 s without DesignDone. The returned change's
			// ErrorMsg must be null for the design to count as clean.
			Assert.Null(ui.PumpUntil(done, ChangeType.DesignDone).ErrorMsg);
			// the dead case carries the slab's self-weight, the live case 50 psf on 1200 sq ft
			var dead = project.Results.Single(rc => rc.FullName == cases.Single(sc => sc.LoadSource == LoadSource.Dead_Loads).Name);
			// Self-weight is a downward (negative Z) force, so the upward support reactions must
			// add up to its negation.
			Assert.Equal(-dead.SelfWeight.Z, dead.PointSupportResults.Sum(r => r.ForceZ), 3);
			// 50 psf times 1200 sq ft is 60000 lb, or 60 kips, carried by the eight columns.
			Assert.Equal(60, project.Results.Single(rc => rc.FullName == Live(project).Name).PointSupportResults.Sum(r => r.ForceZ), 3);
		}

		[Fact]
		public void ReportsFillTheirTablesFromTheDesignedProject()
		{
			using var ui = new UIThread();
			var done = new List<Change>();
			var project = LShapedSlab(done);
			Assert.Null(ui.PumpUntil(done, ChangeType.DesignDone).ErrorMsg);

			// a model table and the design summary added to the report, as the available-tables list adds them
			foreach (var title in new[] { "Point Supports", "Design Summary" })
				Assert.Null(project.ActiveReportAddTable(TableFactory.Instance.Tables.Single(t => t.Title == title), -1).ErrorMsg);
			// Tables are generated from the project as it stands after design, so their row counts
			// reflect its results.
			var tables = ((TextReport)project.ActiveTextReport).GetGeneratedReportTables();
			Assert.Equal(8, tables.Single(t => t.Title == "Point Supports").GeneratedRowCount);
			Assert.NotEqual(0, tables.Single(t => t.Title == "Design Summary").GeneratedRowCount);

			// selected plates in the Steel Required design view find the plate flexure tables
			Assert.Null(project.ChangeSelection(project.Design.DesignPlates, false).ErrorMsg);
			// With the design plates selected, a steel-required report is created by plates and
			// replaces the active report checked below.
			Assert.Null(project.CreateSelectedDesignReport(DesignViewResult.SteelRequired, ReinforcingPatternBoundary.ByPlates).ErrorMsg);
			Assert.Contains(((TextReport)project.ActiveTextReport).GetGeneratedReportTables(), t => t.Title.StartsWith("Flexure Design Table"));
		}

		[Fact]
		public void ModificationRefusedByTheCollectionLeavesTheOriginalsAsTheyWere()
		{
			using var ui = new UIThread();
			// The names are captured before the edit, so the later comparison shows whether the
			// refused change touched the originals.
			var project = LShapedSlab(new List<Change>());
			var supports = project.PointSupports.Take(2).ToList();
			var names = supports.Select(s => s.Name).ToList();
			// the second support renamed to the first's name, as the inspector sends it
			var renamed = new PointSupport(supports[1]) { Name = names[0] };
			// A copy carries the new name, and the collection is expected to reject a duplicate
			// name by returning an error.
			Assert.NotNull(project.ModifyPointSupports(ModificationSet.Create(supports[1], renamed)).ErrorMsg);
			Assert.Equal(names, supports.Select(s => s.Name));
		}

		// a 20 ft square slab
		private static IPoint3D[] Square() => new IPoint3D[] { new Point3D(0, 0), new Point3D(240, 0), new Point3D(240, 240), new Point3D(0, 240) };

		[Fact]
		public void SlabWithoutSupportsStopsAtStabilityWithNoSupports()
		{
			using var ui = new UIThread();
			var done = new List<Change>();
			var project = ProgramSetup.NewProject(done);
			Assert.Null(project.AddArea(Square()).ErrorMsg);

			// Without supports the pipeline stops at stability, so this waits for StabilityDone
			// rather than a design or analysis change.
			ui.PumpUntil(done, ChangeType.StabilityDone);
			var failed = project.Stability.Single(s => s.Status == CurrentStatus.FAILED);
			Assert.Equal("Model Errors", failed.Text);
			Assert.Contains("No Supports", failed.FlyOverText);
			Assert.False(project.IsAnalysisDone);
			Assert.True(project.StabilityInfo.HasError);
			// the stop is the pipeline's until the work is redone: a script waiting on the analysis reads it
			Assert.Null(project.AddPointSupport(new Point3D(0, 0)).ErrorMsg);
			Assert.Null(project.StabilityInfo);
		}

		[Fact]
		public void SavedProjectOpensWithEveryObjectAndLoad()
		{
			using var ui = new UIThread();
			var project = LShapedSlab(new List<Change>());
			Assert.Null(project.AddBeam(new Point3D(0, 120), new Point3D(480, 120)).ErrorMsg);
			Assert.Null(project.AddLineSupport(new Point3D(0, 360), new Point3D(240, 360)).ErrorMsg);
			Assert.Null(project.AddLoadPoint(new Point3D(120, 360)).ErrorMsg);
			Assert.Null(project.AddLoad(new PointLoad(project.LoadPoints.Single()) { Fz = -5 }, Live(project)).ErrorMsg);

			// The project is written to memory and the stream is rewound to position 0, so the
			// read starts from the first byte written.
			var file = new MemoryStream();
			project.Write(new BinaryWriter(file));
			file.Position = 0;
			var opened = new Project(c => { });
			// Read returns null when the stream was read without error.
			Assert.Null(opened.Read(new BinaryReader(file)));

			Assert.Equal(Counts(project), Counts(opened));
		}

		/// <summary>
		/// Lists object counts grouped by type name in alphabetical order, then each service case
		/// with its load count. Two projects match only if every type's count and every case's load
		/// count match.
		/// </summary>
		private static string Counts(Project project) =>
			string.Join(", ", project.AllSelectableObjects.GroupBy(o => o.GetType().Name).OrderBy(g => g.Key).Select(g => $"{g.Count()} {g.Key}")) + "; " +
			string.Join(", ", project.LoadManager.ServiceCases.Select(sc => $"{sc.Name} {sc.LoadCount}"));

		[Fact]
		public void ExportedDxfImportsLayerByLayerIntoTheSameObjects()
		{
			using var ui = new UIThread();
			var project = LShapedSlab(new List<Change>());
			Assert.Null(project.AddBeam(new Point3D(0, 120), new Point3D(240, 120)).ErrorMsg);
			Assert.Null(project.AddLineSupport(new Point3D(0, 360), new Point3D(240, 360)).ErrorMsg);
			Assert.Null(project.AddLoadPoint(new Point3D(120, 360)).ErrorMsg);
			// A unique temp name keeps parallel runs apart, and the finally block deletes the file
			// even when an assertion fails.
			var path = Path.Combine(Path.GetTempPath(), $"cb-{System.Guid.NewGuid():N}.dxf");
			try
			{
				Assert.True(project.ExportDxf(path, new DxfExport()));
				var imported = ProgramSetup.NewProject(new List<Change>());
				// Each import pass ticks only one layer, so each layer's entities are read as the
				// single kind of object that layer holds.
				foreach (var layer in new[] { "A", "LP", "PS", "B", "LS" })
					Assert.Null(imported.ImportDxf(path, new DxfImport(imported, layer)).ErrorMsg);
				// Geometry is compared as text rounded to three decimals, so small round-off from
				// the DXF round trip does not fail the test.
				Assert.Equal(Shapes(project), Shapes(imported));
				// objects take their layer's name after their template's
				Assert.All(imported.LineSupports, m => Assert.Contains("LS", m.Name));
			}
			finally
			{
				File.Delete(path);
			}
		}

		[Fact]
		public void SavedAsVisualAnalysisKeepsTheDeadCaseSelfWeight()
		{
			using var ui = new UIThread();
			var done = new List<Change>();
			var project = LShapedSlab(done);
			var dead = project.LoadManager.ServiceCases.First(sc => sc.LoadSource == LoadSource.Dead_Loads);
			Assert.Null(project.ModifyServiceCases(new[] { dead }, true).ErrorMsg);
			// Only analysis results are needed before exporting, so this waits for AnalysisDone
			// instead of DesignDone.
			Assert.Null(ui.PumpUntil(done, ChangeType.AnalysisDone).ErrorMsg);
			var path = Path.Combine(Path.GetTempPath(), $"cb-{System.Guid.NewGuid():N}.vap");
			try
			{
				Assert.Null(project.ExportToVA(path, CancelTaskProgress.Build("Save as VisualAnalysis", "")));
				var va = new VAProject(c => { }, () => false);
				using (var file = new BinaryReader(File.OpenRead(path)))
				{
					// The header is read first, so Read starts at the project data that follows
					// it.
					VAProject.ReadHeader(file);
					Assert.Null(va.Read(file));
				}
				// The dead case in the VisualAnalysis file must still include self-weight rather
				// than exclude it.
				Assert.NotEqual(VAServiceCase.SelfWeight.Exclude, va.LoadManager.ServiceCases.Single(sc => sc.Name == dead.Name).SelfWeightType);
			}
			finally
			{
				File.Delete(path);
			}
		}

		/// <summary>
		/// Each line joins a kind prefix with coordinates in the 0.### format, so 120 prints as 120
		/// and 0.5 as 0.5.
		/// </summary>
		private static string Shapes(Project project) => string.Join("; ",
			project.Areas.Select(a => "A " + string.Join(" ", a.Vertices.Select(v => $"{v.X:0.###},{v.Y:0.###}")))
			.Concat(project.LoadPoints.Select(p => $"LP {p.X:0.###},{p.Y:0.###}"))
			.Concat(project.PointSupports.Select(p => $"PS {p.X:0.###},{p.Y:0.###}"))
			.Concat(project.Beams.Select(m => $"B {m.Node1.X:0.###},{m.Node1.Y:0.###} {m.Node2.X:0.###},{m.Node2.Y:0.###}"))
			.Concat(project.LineSupports.Select(m => $"LS {m.Node1.X:0.###},{m.Node1.Y:0.###} {m.Node2.X:0.###},{m.Node2.Y:0.###}")));

		/// <summary>
		/// The export dialog: every object, each kind on its own layer.
		/// </summary>
		private sealed class DxfExport : IDXFExportControl
		{
			/// <summary>
			/// The dialog's counts are ignored, because the settings below are fixed.
			/// </summary>
			public void SetInitialCounts(int loadPoints, int pointsupports, int vertices, int beams, int linrSupports, int areas,
				int selLoadPoints, int selPointSupports, int selVertices, int selBeams, int seLineSupports, int selAreas) { }
			public bool CollectInput() => true;
			public bool UseSelectedItems => false;
			public bool ExportLoadPoints => true;
			public bool ExportPointSupports => true;
			/// <summary>
			/// Vertices are left out, so the file holds only the five kinds that DxfImport reads
			/// back.
			/// </summary>
			public bool ExportVertices => false;
			public bool ExportBeams => true;
			public bool ExportLineSupports => true;
			public bool ExportAreas => true;
			public string LoadPointLayer => "LP";
			public string PointSupporsLayer => "PS";
			public string VertexLayer => "V";
			public string BeamLayer => "B";
			public string LineSUpportLayer => "LS";
			public string AreaLayer => "A";
			/// <summary>
			/// A factor of 1 with no Y-Z swap keeps coordinates in inches, matching the import's
			/// unit factor.
			/// </summary>
			public double UnitFactor => 1;
			public bool SwapYandZ => false;
		}

		/// <summary>
		/// The import dialog with one layer ticked, its entities read as the objects that layer holds.
		/// </summary>
		private sealed class DxfImport : IDXFImportControl
		{
			private readonly Project mProject;
			private readonly string mLayer;
			public DxfImport(Project project, string layer) { mProject = project; mLayer = layer; }
			public void SetInitialCounts(IReadOnlyList<DXFSupport.CadFileInformation> information, Point3D min, Point3D max) { }
			public bool CollectInput() => true;
			public bool ImportLoadPoints => mLayer == "LP";
			public bool ImportPointSupportsPoints => mLayer == "PS";
			public bool ImportVertices => false;
			public bool ImporLineSupportLines => mLayer == "LS";
			public bool ImportBeamLines => mLayer == "B";
			public bool ImporLineSupportArcs => false;
			public bool ImportBeamArcs => false;
			/// <summary>
			/// Both circles and polylines on the area layer become slabs, and any circle would be
			/// cut into 24 segments.
			/// </summary>
			public bool ImportSlabCircles => mLayer == "A";
			public bool ImportSlabEllipse => false;
			public bool ImportSlabPolylines => mLayer == "A";
			public bool ImportSlabSolids => false;
			public List<string> ImportLayers => new List<string> { mLayer };
			public bool UserLayerNames => true;
			public int ArcCircleSegments => 24;
			public double UnitFactor => 1;
			public bool SwapYandZ => false;
			public IPoint3D InsertionPoint => new Point3D(0, 0, 0);
			/// <summary>
			/// New slabs, line supports and beams copy the importing project's next templates,
			/// which is why line supports carry LS in their names after import.
			/// </summary>
			public Area Slab => mProject.NextAreaTemplate;
			public LoadPoint PointLoadPoint => new LoadPoint("LP", new Point3D(0, 0, 0));
			public PointSupport PointSupport => new PointSupport("P", new Point3D(0, 0, 0));
			public Member LineSupport => mProject.NextLineSupportTemplate;
			public Member Beam => mProject.NextBeamTemplate;
		}

		[Fact]
		public void PlateForcesTableHasACentroidRowBesideTheCornerRows()
		{
			using var ui = new UIThread();
			var done = new List<Change>();
			var project = ProgramSetup.NewProject(done);
			Assert.Null(project.AddArea(Square()).ErrorMsg);
			foreach (var (x, y) in new[] { (0, 0), (240, 0), (240, 240), (0, 240) })
				Assert.Null(project.AddPointSupport(new Point3D(x, y)).ErrorMsg);
			var live = project.LoadManager.ServiceCases.First(sc => sc.LoadSource == LoadSource.Live_Loads);
			Assert.Null(project.SetFullBoundaryLoad(live, true, -0.05 / 144, 0, 0).ErrorMsg);
			Assert.Null(ui.PumpUntil(done, ChangeType.AnalysisDone).ErrorMsg);

			Assert.Null(project.ActiveReportAddTable(TableFactory.Instance.Tables.Single(t => t.Title == "Plate Forces"), -1).ErrorMsg);
			var report = (TextReport)project.ActiveTextReport;
			var table = report.GetGeneratedReportTables().Single(t => t.Title == "Plate Forces");
			// a row for each corner and one for the centroid, per plate and result case
			Assert.Equal(report.ResultCases.Sum(rc => rc.PlateResults.Sum(r => r.ModelObject.NodeCount + 1)), table.GeneratedRowCount);
		}

		[Fact]
		public void ReleasingAnAlreadyReleasedPlateCornerKeepsItReleased()
		{
			var plate = new Plate("P1", new[] { new Node(0, 0, "N1"), new Node(10, 0, "N2"), new Node(10, 10, "N3"), new Node(0, 10, "N4") }, 6, false, Concrete.Default);
			Assert.True(plate.Release(0, GlobalDOF.RX, true));
			// Releasing a corner that is already released still reports success and leaves it
			// released.
			Assert.True(plate.Release(0, GlobalDOF.RX, true));
			Assert.True(plate.IsReleased(0, GlobalDOF.RX));
			// Passing false undoes the release for that corner and degree of freedom.
			Assert.True(plate.Release(0, GlobalDOF.RX, false));
			Assert.False(plate.IsReleased(0, GlobalDOF.RX));
		}

		[Fact]
		public void ScriptRenamesAPointSupportAndALoadPoint()
		{
			using var ui = new UIThread();
			var project = ProgramSetup.NewProject(new List<Change>());
			Assert.Null(project.AddArea(Square()).ErrorMsg);
			Assert.Null(project.AddPointSupport(new Point3D(0, 0)).ErrorMsg);
			Assert.Null(project.AddLoadPoint(new Point3D(120, 0)).ErrorMsg);
			// the project the controller holds, put there without the settings and UI of a running program
			typeof(Controller).GetField("mVeryPrivateProjectDontUse", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(CB.Controller, project);
			var script = new CBScript(null);

			// Each rename returns "Modified" when it is applied, and the object then carries the
			// new name.
			Assert.Equal("Modified", script.NamePointSupport(project.PointSupports.Single().Name, "Column A"));
			Assert.Equal("Column A", project.PointSupports.Single().Name);
			Assert.Equal("Modified", script.NameLoadPoint(project.LoadPoints.Single().Name, "Post B"));
			Assert.Equal("Post B", project.LoadPoints.Single().Name);
		}
	}
}
