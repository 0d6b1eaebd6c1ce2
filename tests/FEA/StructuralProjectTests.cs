using System;
using System.Collections.Generic;
using System.Linq;
using IXRARIX.Core.Engineering;
using IXRARIX.Core.Engineering.Plate;
using IXRARIX.Core.Engineering.Results;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Mesher;
using IXRARIX.Core.Utility;
using IXRARIX.FEA;
using IXRARIX.FEA.Load;
using IXRARIX.FEA.LoadGeneration;
using IXRARIX.FEA.Model;
using IXRARIX.FEA.Results.Engine;
using Xunit;

namespace ConcreteBending.Tests.FEA
{
	/// <summary>
	/// The analysis as ConcreteBending's FEAController builds and runs it: a space-frame project
	/// with compression-only lift-off, nodes added to theModel, one static case per combination.
	/// </summary>
	public class StructuralProjectTests
	{
		private const double E = 29000.0;
		private const double I = 100.0;

		private static StructuralProject NewProject()
		{
			var criteria = new AnalysisCriteria(StaticAnalysisMethod.FirstOrder, PerformanceOption.Auto, AnalysisPerformance.Default, 0.001,
				0.1, 0.01, 0.5, 15, Cartesian.Z, 31);
			return new StructuralProject(criteria, StructureType.SpaceFrame, new TaskProgress(), () => { }, false, OneWayAction.CompressionOnly);
		}

		private static Member Beam(string name, Node a, Node b)
		{
			var steel = new Material("Steel", E, 0.3, 6.5e-6, 0.0);
			var shape = new MemberShape(10.0, I, I, 50.0, null, 10, 10, 10, 10);
			return new Member(name, a, b, steel, shape, EndReleases.None, OneWayAction.Normal, 0, 0, 0, 1, 1, 1, 1, 1, SemiRigidSet.None);
		}

		private static LinearStaticResultCase Solve(StructuralProject project, StaticLoadCase lc)
		{
			project.Add(lc);
			project.PerformTheAnalysis();
			return project.Results.OfType<LinearStaticResultCase>().Single(r => r.Owner == lc);
		}

		// A square slab in triangles, as ConcreteBending meshes it: nodes held in plane, corners fixed.
		private static List<Plate> TriangleSlab(StructuralProject project, double size, double thickness, double z = 0)
		{
			const int n = 2;
			var nodes = new Node[n + 1, n + 1];
			for (int i = 0; i <= n; i++)
				for (int j = 0; j <= n; j++)
				{
					bool corner = (i == 0 || i == n) && (j == 0 || j == n);
					nodes[i, j] = new Node($"N{i}{j}", new Point3D(i * size / n, j * size / n, z), corner ? SupportDOFs.Fixed : SupportDOFs.DX | SupportDOFs.DY | SupportDOFs.RZ);
					project.theModel.Add(nodes[i, j]);
				}
			var concrete = new Material("Concrete", 3600.0, 0.2, 5.5e-6, 8.68e-5);
			var plates = new List<Plate>();
			for (int i = 0; i < n; i++)
				for (int j = 0; j < n; j++)
					foreach (var tri in new[] { new[] { nodes[i, j], nodes[i + 1, j], nodes[i + 1, j + 1] }, new[] { nodes[i, j], nodes[i + 1, j + 1], nodes[i, j + 1] } })
					{
						var plate = new Plate(new ImmutablePlate("P" + plates.Count, thickness, tri), tri, concrete, false, null);
						project.theModel.Add(plate);
						plates.Add(plate);
					}
			return plates;
		}

		[Fact]
		public void CantileverTipDeflectionIsPL3Over3EI()
		{
			const double L = 120.0, P = -5.0;
			var project = NewProject();
			var fixedEnd = new Node("A", new Point3D(0, 0, 0), SupportDOFs.Fixed);
			var tip = new Node("B", new Point3D(L, 0, 0), SupportDOFs.None);
			project.theModel.Add(fixedEnd);
			project.theModel.Add(tip);
			project.theModel.Add(Beam("M1", fixedEnd, tip));
			var lc = new StaticLoadCase("P", project.theModel);
			lc.AddNodalLoad(new NodalLoad("P", tip, P, GlobalDOF.DZ, false));

			var result = Solve(project, lc);

			Assert.Equal(P * L * L * L / (3 * E * I), result.Result(tip).Displacement(GlobalDOF.DZ), 6);
			Assert.Equal(-P, result.Result(fixedEnd).Reaction(GlobalDOF.DZ), 6);
		}

		[Fact]
		public void PlateOnPointSupportsCarriesTheWholeUniformLoad()
		{
			const double span = 96.0, q = -0.05;
			var project = NewProject();
			var nodes = new Node[3, 3];
			for (int i = 0; i < 3; i++)
				for (int j = 0; j < 3; j++)
				{
					// As Node.ToFEA makes slab nodes: held in plane.
					nodes[i, j] = new Node($"N{i}{j}", new Point3D(i * span / 2, j * span / 2, 0), SupportDOFs.DX | SupportDOFs.DY | SupportDOFs.RZ);
					project.theModel.Add(nodes[i, j]);
				}
			var concrete = new Material("Concrete", 3600.0, 0.2, 5.5e-6, 0.0);
			var lc = new StaticLoadCase("Uniform", project.theModel);
			for (int i = 0; i < 2; i++)
				for (int j = 0; j < 2; j++)
				{
					var corners = new[] { nodes[i, j], nodes[i + 1, j], nodes[i + 1, j + 1], nodes[i, j + 1] };
					var plate = new Plate(new ImmutablePlate($"P{i}{j}", 8.0, corners), corners, concrete, false, null);
					project.theModel.Add(plate);
					lc.AddPlateLoad(new PlateLoad($"q{i}{j}", plate, PlateLoadType.Uniform, q, q, q, q));
				}
			// Point supports at the four corners, as PointSupport.ToFEA builds them.
			foreach (Node corner in new[] { nodes[0, 0], nodes[2, 0], nodes[2, 2], nodes[0, 2] })
				project.theModel.Add(Spring.BuildInfinite("S" + corner.ProductID, corner, ImmutableVector.MinusGlobalZ, DOFType.Translation, OneWayAction.Normal));

			var result = Solve(project, lc);

			double load = q * span * span;
			double reactions = result.SpringResults.Sum(r => r.LocalForce * r.Spring.Direction.Z);
			Assert.Equal(load, result.StaticsCheck.Applied(GlobalDOF.DZ), 6);
			Assert.Equal(-load, reactions, 4);
			Assert.Equal(0.0, result.StaticsCheck.Balance(GlobalDOF.DZ), 4);
			// The four corners are alike, so each takes a quarter.
			Assert.All(result.SpringResults, r => Assert.Equal(-load / 4, r.LocalForce * r.Spring.Direction.Z, 4));
		}

		// A short axial load inside one recovery step: the member carries it up to the load and nothing past it.
		[Fact]
		public void ShortAxialLoadLeavesNoForceAtTheFreeEnd()
		{
			const double L = 120.0, p = 1.0;
			var project = NewProject();
			var fixedEnd = new Node("A", new Point3D(0, 0, 0), SupportDOFs.Fixed);
			var tip = new Node("B", new Point3D(L, 0, 0), SupportDOFs.None);
			project.theModel.Add(fixedEnd);
			project.theModel.Add(tip);
			Member beam = Beam("M1", fixedEnd, tip);
			project.theModel.Add(beam);
			var lc = new StaticLoadCase("Axial", project.theModel);
			lc.AddMemberLoad(new MemberLoad("w", beam, MemberLoadType.MEMBER_UNIFORM, p, p, 10.2, 11.0, GlobalDOF.DX, true, false));

			MemberResult result = Solve(project, lc).Result(beam);

			Assert.Equal(0.8 * p, Math.Abs(result[MemberForce.Fx, 0]), 6);
			Assert.Equal(0.0, result[MemberForce.Fx, result.Locations - 1], 6);
		}

		[Fact]
		public void CompressionOnlySupportLiftsOffAndCarriesNothing()
		{
			const double L = 120.0, P = 5.0;
			var project = NewProject();
			var fixedEnd = new Node("A", new Point3D(0, 0, 0), SupportDOFs.Fixed);
			var tip = new Node("B", new Point3D(L, 0, 0), SupportDOFs.None);
			project.theModel.Add(fixedEnd);
			project.theModel.Add(tip);
			project.theModel.Add(Beam("M1", fixedEnd, tip));
			// A bearing under the tip that can only push up.
			var bearing = Spring.BuildInfinite("Bearing", tip, ImmutableVector.MinusGlobalZ, DOFType.Translation, OneWayAction.CompressionOnly);
			project.theModel.Add(bearing);
			var lc = new StaticLoadCase("Uplift", project.theModel);
			lc.AddNodalLoad(new NodalLoad("P", tip, P, GlobalDOF.DZ, false));

			var result = Solve(project, lc);

			SpringResult r = result.Result(bearing);
			Assert.True(r.IsRemoved);
			Assert.Equal(0.0, r.LocalForce);
			// The tip rises as the free cantilever does.
			Assert.Equal(P * L * L * L / (3 * E * I), result.Result(tip).Displacement(GlobalDOF.DZ), 6);
		}

		// A uniform pressure on part of the slab, as AreaLoadController generates it, carries pressure x loaded area into the analysis.
		[Fact]
		public void AreaLoadOnPartOfTheSlabAppliesPressureTimesLoadedArea()
		{
			const double size = 96.0, q = -0.05, edge = 72.0;
			var project = NewProject();
			List<Plate> plates = TriangleSlab(project, size, 8.0);
			// The load's edge at x = 72 cuts through the second column of triangles.
			var load = new UniformAreaLoad(new Polygon3D(new Point3D(0, 0, 0), new Point3D(edge, 0, 0), new Point3D(edge, size, 0), new Point3D(0, size, 0)), q);
			var generator = new AreaLoadGenerator<UniformAreaLoad, IDLine, IDPlate>(load, null, load);

			Assert.True(generator.GenerateLoads(plates.Select(p => new IDPlate(p, p.ID)), Enumerable.Empty<IDLine>(), Performance.Normal, () => { }));
			Assert.Empty(generator.Errors);
			// The cut plates are integrated on a grid of about 1000 points each: within 3 % of the whole.
			double generated = generator.PlateLoads.Sum(l => l.Resultant(GlobalDOF.DZ));
			Assert.InRange(generated / (q * edge * size), 0.97, 1.03);

			var lc = new StaticLoadCase("Area", project.theModel);
			foreach (AreaPlateLoad l in generator.PlateLoads)
				lc.AddPlateLoad(l.ToFEA("PL" + l.PlateID, plates.Single(p => p.ID == l.PlateID), 1.0));
			var result = Solve(project, lc);

			Assert.Equal(generated, result.StaticsCheck.Applied(GlobalDOF.DZ), 6);
			Assert.Equal(0.0, result.StaticsCheck.Balance(GlobalDOF.DZ), 4);
		}

		// On a slab above the origin the plates the load's edge cuts get their share too.
		[Fact]
		public void AreaLoadOnARaisedSlabLoadsThePlatesItsEdgeCuts()
		{
			const double size = 96.0, q = -0.05, edge = 72.0, z = 120.0;
			List<Plate> plates = TriangleSlab(NewProject(), size, 8.0, z);
			var load = new UniformAreaLoad(new Polygon3D(new Point3D(0, 0, z), new Point3D(edge, 0, z), new Point3D(edge, size, z), new Point3D(0, size, z)), q);
			var generator = new AreaLoadGenerator<UniformAreaLoad, IDLine, IDPlate>(load, null, load);

			Assert.True(generator.GenerateLoads(plates.Select(p => new IDPlate(p, p.ID)), Enumerable.Empty<IDLine>(), Performance.Normal, () => { }));
			Assert.InRange(generator.PlateLoads.Sum(l => l.Resultant(GlobalDOF.DZ)) / (q * edge * size), 0.97, 1.03);
		}

		// The slab's self-weight (gravity factor -1 in Z) is unit weight x thickness x area.
		[Fact]
		public void SelfWeightOfTheSlabIsUnitWeightTimesVolume()
		{
			const double size = 96.0, t = 8.0;
			var project = NewProject();
			TriangleSlab(project, size, t);
			var lc = new StaticLoadCase("Dead", project.theModel);
			lc.GravityFactors(new[] { 0.0, 0.0, -1.0 });

			var result = Solve(project, lc);

			Assert.Equal(-8.68e-5 * t * size * size, result.StaticsCheck.Applied(GlobalDOF.DZ), 6);
			Assert.Equal(0.0, result.StaticsCheck.Balance(GlobalDOF.DZ), 6);
		}

		// A mechanism stops the analysis with the instability error that FEAController reports, not with results.
		[Fact]
		public void UnstableModelStopsTheAnalysis()
		{
			var project = NewProject();
			// A beam on one pin: free to spin about it.
			var pin = new Node("A", new Point3D(0, 0, 0), SupportDOFs.DX | SupportDOFs.DY | SupportDOFs.DZ);
			var tip = new Node("B", new Point3D(120.0, 0, 0), SupportDOFs.None);
			project.theModel.Add(pin);
			project.theModel.Add(tip);
			project.theModel.Add(Beam("M1", pin, tip));
			var lc = new StaticLoadCase("P", project.theModel);
			lc.AddNodalLoad(new NodalLoad("P", tip, -5.0, GlobalDOF.DZ, false));
			project.Add(lc);

			var error = Assert.Throws<FEAStopException>(() => project.PerformTheAnalysis());
			Assert.Equal(ETTaskError.NONPOSITIVE_DEFINITE_STIFFNESS, error.TaskError);
		}

		// A uniform pressure over a boundary, as ConcreteBending's AreaLoad gives it to the generator.
		private sealed class UniformAreaLoad : IAreaLoad, ILoadCriteria
		{
			private readonly double mQ;
			public UniformAreaLoad(IPolygon3D boundary, double q) { Boundary = boundary; mQ = q; }
			public IPolygon3D Boundary { get; }
			public bool LoadPlates => true;
			public bool IsTwoWaySpan => false;
			public IVector3D OneWaySpanDirection => ImmutableVector.GlobalX;
			public AreaLoadDirection Direction => AreaLoadDirection.PERPENDICULAR_TO_PLANE;
			public string AreaName => "Slab";
			public string LoadCaseName => "Live";
			public int ID => 1;
			public ETAreaHit HitTest(IPoint3D p, double? tolerance) => Boundary.IsPointContained(p, true, tolerance) ? ETAreaHit.AREA_HIT : ETAreaHit.NO_HIT;
			public double MagnitudeAtPoint(IPoint3D p, ILoadCriteria criteria) => MagnitudeAtPoint(p, HitTest(p, null), criteria);
			public double MagnitudeAtPoint(IPoint3D p, ETAreaHit hit, ILoadCriteria criteria) => hit == ETAreaHit.AREA_HIT ? mQ : 0.0;
			public double CalculateResultant(ILoadCriteria criteria) => mQ * Boundary.Area;
		}

		[Fact]
		public void SideInwardNormalPointsIntoTheArea()
		{
			// A 4 by 4 square wound counter-clockwise about +Z; its first side runs along the bottom.
			var square = new Polygon3D(new Point3D(0, 0, 0), new Point3D(4, 0, 0), new Point3D(4, 4, 0), new Point3D(0, 4, 0));
			var area = new MeshArea(square);
			var sides = area.Boundary.Sides.Select((s, i) => new AreaSide((Line3D)s, SupportDOFs.None, i)).ToArray();
			var model = new ModelArea(area, sides, new Material("Concrete", 3600.0, 0.2, 5.5e-6, 0.0));

			var bottom = model.SideInwardNormalDirection(0);
			Assert.Equal(0.0, bottom.X, 9);
			Assert.Equal(1.0, bottom.Y, 9);
			var right = model.SideInwardNormalDirection(1);
			Assert.Equal(-1.0, right.X, 9);
			Assert.Equal(0.0, right.Y, 9);
		}
	}
}
