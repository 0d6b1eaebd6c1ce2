using System.Collections.Generic;
using System.IO;
using System.Linq;
using IXRARIX.ConcreteBending.Data;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Interfaces;
using IXRARIX.Data.Load;
using IXRARIX.ConcreteBending.Data.Loads;
using ChangeType = IXRARIX.Data.Management.ChangeType;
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
			var project = ProgramSetup.NewProject(done);
			Assert.Null(project.AddArea(new IPoint3D[] { new Point3D(0, 0), new Point3D(480, 0), new Point3D(480, 240), new Point3D(240, 240), new Point3D(240, 480), new Point3D(0, 480) }).ErrorMsg);
			foreach (var (x, y) in new[] { (0, 0), (240, 0), (480, 0), (0, 240), (240, 240), (480, 240), (0, 480), (240, 480) })
				Assert.Null(project.AddPointSupport(new Point3D(x, y)).ErrorMsg);
			Assert.Null(project.SetFullBoundaryLoad(Live(project), true, -0.05 / 144, 0, 0).ErrorMsg);
			return project;
		}

		private static ServiceCase Live(Project project) => project.LoadManager.ServiceCases.First(sc => sc.LoadSource == LoadSource.Live_Loads);

		[Fact]
		public void LShapedSlabOnColumnsRunsToDesignAndItsReactionsCarryTheLoad()
		{
			using var ui = new UIThread();
			var done = new List<Change>();
			var project = LShapedSlab(done);
			var cases = project.LoadManager.ServiceCases.Where(sc => sc.LoadSource == LoadSource.Dead_Loads || sc.LoadSource == LoadSource.Live_Loads).ToList();
			Assert.Null(project.ModifyServiceCases(cases, true).ErrorMsg);

			Assert.Null(ui.PumpUntil(done, ChangeType.DesignDone).ErrorMsg);
			// the dead case carries the slab's self-weight, the live case 50 psf on 1200 sq ft
			var dead = project.Results.Single(rc => rc.FullName == cases.Single(sc => sc.LoadSource == LoadSource.Dead_Loads).Name);
			Assert.Equal(-dead.SelfWeight.Z, dead.PointSupportResults.Sum(r => r.ForceZ), 3);
			Assert.Equal(60, project.Results.Single(rc => rc.FullName == Live(project).Name).PointSupportResults.Sum(r => r.ForceZ), 3);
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

			var file = new MemoryStream();
			project.Write(new BinaryWriter(file));
			file.Position = 0;
			var opened = new Project(c => { });
			Assert.Null(opened.Read(new BinaryReader(file)));

			Assert.Equal(Counts(project), Counts(opened));
		}

		private static string Counts(Project project) =>
			string.Join(", ", project.AllSelectableObjects.GroupBy(o => o.GetType().Name).OrderBy(g => g.Key).Select(g => $"{g.Count()} {g.Key}")) + "; " +
			string.Join(", ", project.LoadManager.ServiceCases.Select(sc => $"{sc.Name} {sc.LoadCount}"));
	}
}
