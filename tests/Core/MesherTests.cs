/*
 * Meshes slab outlines with Mesher2D and Mesher3D and checks each mesh's area, node count and
 * element properties. Slab builds a 10 x 6 area with owner ID 7 and a 2 x 1.5 opening, so its
 * meshed area must be 60 - 3 = 57. SmallestAngle measures element quality against the
 * minimum-angle option. Later tests add an embed with its own maximum area, ask for a quad mesh,
 * and join two adjacent slabs on shared nodes.
 */
using System;
using System.Linq;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Mesher;
using Xunit;

namespace ConcreteBending.Tests.Core
{
	/// <summary>
	/// Mesher2D on slab outlines, through the triangulator under IXRARIX.Core.TriangleNet.
	/// </summary>
	public class MesherTests
	{
		private static MeshArea Slab(double maximumArea)
		{
			// The first argument, 7, reappears as every element's OwnerID.
			var area = new MeshArea(7, "Slab", Polygon3D.TryConstructRectangle(0, 10, 0, 6), null, 0.2);
			area.MeshElementMaximumArea = maximumArea;
			area.AddHole(Polygon3D.TryConstructRectangle(2, 4, 2, 3.5));
			return area;
		}

		/// <summary>
		/// The inequalities are strict, so a centroid exactly on the opening's edge does not count
		/// as inside it.
		/// </summary>
		private static bool InOpening(double x, double y) => x > 2 && x < 4 && y > 2 && y < 3.5;

		/// <summary>
		/// For each corner p, the angle between the vectors to the next corner q and the previous
		/// corner r is the arccosine of their normalized dot product, converted to degrees. 180
		/// serves as the starting upper bound.
		/// </summary>
		private static double SmallestAngle(MeshElement element)
		{
			var corners = element.CornerPoints.ToArray();
			var smallest = 180.0;
			for (int i = 0; i < corners.Length; i++)
			{
				var p = corners[i];
				var q = corners[(i + 1) % corners.Length];
				var r = corners[(i + corners.Length - 1) % corners.Length];
				double ux = q.X - p.X, uy = q.Y - p.Y, vx = r.X - p.X, vy = r.Y - p.Y;
				var cosine = (ux * vx + uy * vy) / Math.Sqrt((ux * ux + uy * uy) * (vx * vx + vy * vy));
				smallest = Math.Min(smallest, Math.Acos(cosine) * 180.0 / Math.PI);
			}
			return smallest;
		}

		[Fact]
		public void SlabWithOpeningMeshesInsideTheOutlineOutsideTheOpeningToTheMinimumAngle()
		{
			var area = Slab(0.4);
			// WithMinAngle takes radians, so 28 degrees is converted before the call.
			area.SetOptions(MesherOptions.Default.WithMinAngle(28 * Math.PI / 180));

			Assert.True(Mesher2D.MeshArea(area, false, null, null, out Mesh mesh));

			Assert.All(mesh.Elements, e =>
			{
				var x = e.CornerPoints.Average(p => p.X);
				var y = e.CornerPoints.Average(p => p.Y);
				Assert.True(x > 0 && x < 10 && y > 0 && y < 6 && !InOpening(x, y));
				Assert.Equal(3, e.NodeCount);
				Assert.Equal(7, e.OwnerID);
				Assert.True(e.Area <= 0.4);
				// The 1e-9 tolerance allows for round-off in the arccosine.
				Assert.True(SmallestAngle(e) >= 28 - 1e-9);
			});
			Assert.Equal(60 - 3, mesh.Elements.Sum(e => e.Area), 9);
			// Every node is a corner of some element.
			Assert.Equal(mesh.NodeCount, mesh.Elements.SelectMany(e => e.CornerPoints).Distinct().Count());
		}

		[Fact]
		public void EmbedKeepsItsRegionMarkAndItsOwnMaximumArea()
		{
			var area = Slab(0.4);
			// The embed rectangle is 3 x 1.5 = 4.5 and is given a maximum element area of 0.05,
			// much finer than the slab's 0.4.
			area.AddEmbed(new SubMeshArea(Polygon3D.TryConstructRectangle(6, 9, 1, 2.5), 7, "Beam", null, 0.3, false, 0.05));

			Assert.True(Mesher2D.MeshArea(area, false, null, null, out Mesh mesh));

			// Embed elements carry region mark 1 and the rest of the slab mark 0; no other marks
			// occur.
			var embed = mesh.Elements.Where(e => e.Mark == 1).ToList();
			var rest = mesh.Elements.Where(e => e.Mark == 0).ToList();
			Assert.Equal(mesh.ElementCount, embed.Count + rest.Count);
			Assert.Equal(4.5, embed.Sum(e => e.Area), 9);
			Assert.Equal(60 - 3 - 4.5, rest.Sum(e => e.Area), 9);
			Assert.All(embed, e => Assert.True(e.Area <= 0.05));
			Assert.All(rest, e => Assert.True(e.Area <= 0.4));
		}

		[Fact]
		public void PlainMeshKeepsTheInputCornersAndQuadsShareTheirEdgeMidpoints()
		{
			// A long thin slab: its unconstrained Delaunay triangulation would cut across the
			// opening's long sides, so they must be recovered.
			var area = new MeshArea(3, "Strip", Polygon3D.TryConstructRectangle(0, 40, 0, 1), null, 0.2);
			// The opening is 30 x 0.6 = 18, leaving 40 - 18 = 22 of meshed area.
			area.AddHole(Polygon3D.TryConstructRectangle(5, 35, 0.2, 0.8));
			area.MeshElementMaximumArea = 100;

			Assert.True(Mesher2D.Mesh(area, out Mesh plain));
			// With a maximum area of 100, larger than the whole strip, no points are added: only
			// the 4 outline corners and the 4 opening corners remain.
			Assert.Equal(8, plain.NodeCount);
			Assert.Equal(40 - 18, plain.Elements.Sum(e => e.Area), 9);

			Assert.True(Mesher2D.MeshArea(area, true, null, null, out Mesh quads));
			// The test assumes each triangle is split into three quads.
			var triangles = quads.ElementCount / 3;
			Assert.All(quads.Elements, e => Assert.Equal(4, e.NodeCount));
			Assert.Equal(40 - 18, quads.Elements.Sum(e => e.Area), 9);
			// Corners, one midpoint per edge (V + T edges for a mesh with one hole) and one
			// centroid per triangle: a midpoint made twice would show as extra nodes.
			var corners = quads.Nodes.Count(n => n.Mark != -1 && quads.Elements.Any(e => e.Node(2) == n));
			// With one hole, V - E + T = 0, so E = V + T. The quad mesh then has V corners, V + T
			// edge midpoints and T centroids.
			Assert.Equal(corners + (corners + triangles) + triangles, quads.NodeCount);
		}

		[Fact]
		public void Mesher3DJoinsAdjacentSlabsOnSharedNodes()
		{
			var left = Slab(0.5);
			var right = new MeshArea(8, "Right", Polygon3D.TryConstructRectangle(10, 16, 0, 6), null, 0.2);
			right.MeshElementMaximumArea = 0.5;
			// The left slab has owner 7 and the right slab, 6 x 6, has owner 8; both have a
			// maximum element area of 0.5.
			var mesher = new Mesher3D(new[] { left, right }, new IPoint3D[0], new IPoint3D[0], new ILine3D[0], 1e-4, Cartesian.Z, 100, false);
			mesher.ProgressReporter = null;

			Assert.True(mesher.MeshIt(null, out Mesh mesh));

			// The left slab meshes to 60 - 3 = 57 and the right slab to 6 x 6 = 36.
			Assert.Equal(57, mesh.Elements.Where(e => e.OwnerID == 7).Sum(e => e.Area), 9);
			Assert.Equal(36, mesh.Elements.Where(e => e.OwnerID == 8).Sum(e => e.Area), 9);
			// Each node on the common side is one node that elements of both slabs use.
			var joint = mesh.Nodes.Where(n => Math.Abs(n.X - 10) < 1e-9).ToList();
			// More than the two end corners lie on x = 10, so the shared side was subdivided.
			Assert.True(joint.Count > 2);
			// Each node on x = 10 is used by elements of both owners, 7 and 8.
			Assert.All(joint, n => Assert.Equal(2, mesh.Elements.Where(e => e.CornerPoints.Contains(n)).Select(e => e.OwnerID).Distinct().Count()));
		}
	}
}
