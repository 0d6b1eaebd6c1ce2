using System;
using System.Collections.Generic;
using System.Linq;
using IXRARIX.Core.TriangleNet;
using IXRARIX.Core.TriangleNet.Data;
using IXRARIX.Core.TriangleNet.Geometry;
using Xunit;

namespace ConcreteBending.Tests.Core
{
	/// <summary>
	/// The triangulator driven the way Mesher2D drives it: outline mark 1, constraint points mark 2,
	/// openings mark 3 with a hole point, embeds mark 4 with a region point.
	/// </summary>
	public class MesherTests
	{
		private static readonly double[,] Slab = { { 0, 0 }, { 10, 0 }, { 10, 6 }, { 0, 6 } };
		private static readonly double[,] Opening = { { 2, 2 }, { 4, 2 }, { 4, 3.5 }, { 2, 3.5 } };
		private static readonly double[,] Embed = { { 6, 0 }, { 9, 0 }, { 9, 2 }, { 6, 2 } };

		private static void AddLoop(InputGeometry input, double[,] corners, int mark)
		{
			var start = input.Points.Count();
			var count = corners.GetLength(0);
			for (int i = 0; i < count; i++)
			{
				input.AddPoint(corners[i, 0], corners[i, 1], mark);
			}
			for (int i = 0; i < count; i++)
			{
				input.AddSegment(start + i, start + (i + 1) % count, mark);
			}
		}

		private static double Area(Triangle t)
		{
			Vertex a = t.GetVertex(0), b = t.GetVertex(1), c = t.GetVertex(2);
			return 0.5 * ((b.X - a.X) * (c.Y - a.Y) - (b.Y - a.Y) * (c.X - a.X));
		}

		private static double SmallestAngle(Triangle t)
		{
			var smallest = 180.0;
			for (int i = 0; i < 3; i++)
			{
				Vertex p = t.GetVertex(i), q = t.GetVertex((i + 1) % 3), r = t.GetVertex((i + 2) % 3);
				double ux = q.X - p.X, uy = q.Y - p.Y, vx = r.X - p.X, vy = r.Y - p.Y;
				var cosine = (ux * vx + uy * vy) / Math.Sqrt((ux * ux + uy * uy) * (vx * vx + vy * vy));
				smallest = Math.Min(smallest, Math.Acos(cosine) * 180.0 / Math.PI);
			}
			return smallest;
		}

		private static bool Inside(double[,] corners, double x, double y)
		{
			return x > corners[0, 0] && x < corners[1, 0] && y > corners[0, 1] && y < corners[2, 1];
		}

		[Fact]
		public void SlabWithOpeningIsMeshedInsideOutlineOutsideOpeningToTheMinimumAngleAndMaximumArea()
		{
			var input = new InputGeometry();
			AddLoop(input, Slab, 1);
			input.AddPoint(7, 4, 2);
			AddLoop(input, Opening, 3);
			input.AddHole(3, 3);

			var mesh = new Mesh();
			mesh.Triangulate(input);
			mesh.Behavior.Quality = true;
			mesh.Behavior.MinAngle = 28;
			mesh.Behavior.MaxArea = 0.4;
			mesh.Refine();
			mesh.Renumber();

			var triangles = mesh.Triangles.ToList();
			Assert.All(triangles, t =>
			{
				var x = (t.GetVertex(0).X + t.GetVertex(1).X + t.GetVertex(2).X) / 3;
				var y = (t.GetVertex(0).Y + t.GetVertex(1).Y + t.GetVertex(2).Y) / 3;
				Assert.True(Inside(Slab, x, y) && !Inside(Opening, x, y));
				Assert.True(Area(t) > 0 && Area(t) <= 0.4);
				Assert.True(SmallestAngle(t) >= 28 - 1e-9);
			});
			Assert.Equal(60 - 3, triangles.Sum(Area), 9);
			Assert.Contains(mesh.Vertices, v => v.X == 7 && v.Y == 4 && v.Boundary == 2);
			// IDs are contiguous and every vertex is used, as MapToExternal relies on.
			var used = triangles.SelectMany(t => new[] { t.P0, t.P1, t.P2 }).Distinct().OrderBy(i => i);
			Assert.Equal(Enumerable.Range(0, mesh.Vertices.Count()), used);
		}

		[Fact]
		public void EmbedKeepsItsRegionAndItsOwnAreaLimit()
		{
			var input = new InputGeometry();
			AddLoop(input, Slab, 1);
			AddLoop(input, Embed, 4);
			input.AddRegion(7.5, 1, 1);

			var mesh = new Mesh();
			mesh.Triangulate(input);
			mesh.Behavior.Quality = true;
			mesh.Behavior.VarArea = true;
			foreach (var t in mesh.Triangles)
			{
				t.Area = t.Region == 1 ? 0.05 : 1.0;
			}
			mesh.Refine();

			var byRegion = mesh.Triangles.GroupBy(t => t.Region).ToDictionary(g => g.Key, g => g.ToList());
			Assert.Equal(6, byRegion[1].Sum(Area), 9);
			Assert.Equal(54, byRegion[0].Sum(Area), 9);
			Assert.All(byRegion[1], t => Assert.True(Area(t) <= 0.05));
			Assert.All(byRegion[0], t => Assert.True(Area(t) <= 1.0));
		}

		[Fact]
		public void PlainTriangulationUsesOnlyTheInputPointsAndRecoversEverySegment()
		{
			// A long thin slab: its Delaunay triangulation would not hold the opening's sides.
			var input = new InputGeometry();
			AddLoop(input, new double[,] { { 0, 0 }, { 40, 0 }, { 40, 1 }, { 0, 1 } }, 1);
			AddLoop(input, new double[,] { { 5, 0.2 }, { 35, 0.2 }, { 35, 0.8 }, { 5, 0.8 } }, 3);
			input.AddHole(20, 0.5);

			var mesh = new Mesh();
			mesh.Triangulate(input);
			mesh.Renumber();

			Assert.Equal(8, mesh.Vertices.Count());
			Assert.Equal(40 - 18, mesh.Triangles.Sum(Area), 9);
		}
	}
}
