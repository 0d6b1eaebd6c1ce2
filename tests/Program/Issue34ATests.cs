using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using IXRARIX.ConcreteBending.Data;
using IXRARIX.ConcreteBending.Data.Loads;
using IXRARIX.ConcreteBending.Data.Reporting;
using IXRARIX.ConcreteBending.Data.Structure;
using IXRARIX.ConcreteBending.Management;
using IXRARIX.Core.Engineering;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Interfaces;
using IXRARIX.Data.Load;
using IXRARIX.Data.Materials;
using IXRARIX.Data.Report;
using ChangeType = IXRARIX.Data.Management.ChangeType;
using Controller = IXRARIX.Data.Management.Controller<IXRARIX.ConcreteBending.Data.Project, IXRARIX.ConcreteBending.Data.Change>;
using Xunit;

namespace ConcreteBending.Tests.Program
{
	public class Issue34ATests
	{
		[Fact]
		public void PlateForcesTableHasACentroidRowBesideTheCornerRows()
		{
			using var ui = new UIThread();
			var done = new List<Change>();
			var project = ProgramSetup.NewProject(done);
			Assert.Null(project.AddArea(new IPoint3D[] { new Point3D(0, 0), new Point3D(240, 0), new Point3D(240, 240), new Point3D(0, 240) }).ErrorMsg);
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
			Assert.True(plate.Release(0, GlobalDOF.RX, true));
			Assert.True(plate.IsReleased(0, GlobalDOF.RX));
			Assert.True(plate.Release(0, GlobalDOF.RX, false));
			Assert.False(plate.IsReleased(0, GlobalDOF.RX));
		}

		[Fact]
		public void ScriptRenamesAPointSupportAndALoadPoint()
		{
			using var ui = new UIThread();
			var project = ProgramSetup.NewProject(new List<Change>());
			Assert.Null(project.AddArea(new IPoint3D[] { new Point3D(0, 0), new Point3D(240, 0), new Point3D(240, 240), new Point3D(0, 240) }).ErrorMsg);
			Assert.Null(project.AddPointSupport(new Point3D(0, 0)).ErrorMsg);
			Assert.Null(project.AddLoadPoint(new Point3D(120, 0)).ErrorMsg);
			// the project the controller holds, put there without the settings and UI of a running program
			typeof(Controller).GetField("mVeryPrivateProjectDontUse", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(CB.Controller, project);
			var script = new CBScript(null);

			Assert.Equal("Modified", script.NamePointSupport(project.PointSupports.Single().Name, "Column A"));
			Assert.Equal("Column A", project.PointSupports.Single().Name);
			Assert.Equal("Modified", script.NameLoadPoint(project.LoadPoints.Single().Name, "Post B"));
			Assert.Equal("Post B", project.LoadPoints.Single().Name);
		}
	}
}
