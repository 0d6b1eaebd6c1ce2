using System;
using System.Linq;
using IXRARIX.Core.Engineering;
using IXRARIX.Core.Engineering.Plate;
using IXRARIX.Core.Engineering.Results;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;
using IXRARIX.FEA;
using IXRARIX.FEA.Load;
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
	}
}
