/*
 * Meshes a 120 by 96 slab with rectangular openings through Mesher3D. The first test checks that
 * the elements cover the net area, that a node sits on the column point and that no element lies
 * in the opening. The second checks that overlapping openings raise a warning.
 */
using System.Linq;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Mesher;
using Xunit;

namespace ConcreteBending.Tests.Core
{
	public class Mesher3DTests
	{
		[Fact]
		public void ASlabWithAnOpeningAndAColumnMeshesToItsNetArea()
		{
			var slab = new MeshArea(1, "Slab", Polygon3D.TryConstructRectangle(0, 120, 0, 96), null, 8.0) { MeshElementMaximumArea = 100.0 };
			slab.AddHole(Polygon3D.TryConstructRectangle(40, 60, 30, 50));
			var column = new Point3D(90, 70);

			var mesher = new Mesher3D(new[] { slab }, new IPoint3D[] { column }, new IPoint3D[0], new ILine3D[0], 0.01, Cartesian.Z, 120, false)
			{
				// no progress: its log shows element sizes in units that need the unit data files
				ProgressReporter = null
			};

			Assert.True(mesher.MeshIt(null, out Mesh mesh));
			// 120 by 96 less the 20 by 20 opening gives 11520 - 400 = 11120, matched to three
			// decimals.
			Assert.Equal(120 * 96 - 20 * 20, mesh.Elements.Sum(e => e.Area), 3);
			Assert.Contains(mesh.Nodes, n => n.IsSameLocation(column, 0.01));
			Assert.DoesNotContain(mesh.Elements, e => slab.Holes[0].IsPointContained(new Polygon3D(e.CornerPoints).Centroid, false));
		}

		[Fact]
		public void OverlappingOpeningsGiveAMeshAreaWarning()
		{
			// the net area takes the overlap off twice, so the elements' area differs from it by over 1%
			var slab = new MeshArea(1, "Slab", Polygon3D.TryConstructRectangle(0, 120, 0, 96), null, 8.0) { MeshElementMaximumArea = 100.0 };
			slab.AddHole(Polygon3D.TryConstructRectangle(40, 60, 30, 50));
			// The openings share a 10 by 20 strip, so the elements cover 11520 - 600 = 10920 while
			// the net area is 11520 - 800 = 10720, about 1.9% apart.
			slab.AddHole(Polygon3D.TryConstructRectangle(50, 70, 30, 50));

			var mesher = new Mesher3D(new[] { slab }, new IPoint3D[0], new IPoint3D[0], new ILine3D[0], 0.01, Cartesian.Z, 120, false) { ProgressReporter = null };

			Assert.True(mesher.MeshIt(null, out _));
			Assert.Contains(mesher.Warnings, w => w.Contains("different from Slab's area"));
		}
	}
}
