using System.Collections.Generic;
using System.Linq;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Interfaces;
using Xunit;

namespace ConcreteBending.Tests.Core
{
	public class VisualAnalysisGeometryTests
	{
		static Polygon3D Square(double x0, double y0, double size)
		{
			return new Polygon3D(new Point3D(x0, y0), new Point3D(x0 + size, y0), new Point3D(x0 + size, y0 + size), new Point3D(x0, y0 + size));
		}

		[Fact]
		public void AnOpenChainJoinsEndToStartInItsOrderAndDoesNotClose()
		{
			var a = new Point3D(0, 0);
			var b = new Point3D(1, 0);
			var c = new Point3D(1, 1);
			Assert.True(new List<ILine3D> { new Line3D(a, b), new Line3D(b, c) }.IsOpenChain());
			Assert.False(new List<ILine3D> { new Line3D(b, c), new Line3D(a, b) }.IsOpenChain());
			Assert.False(new List<ILine3D> { new Line3D(a, b), new Line3D(b, c), new Line3D(c, a) }.IsOpenChain());
			Assert.False(new List<ILine3D>().IsOpenChain());
		}

		[Fact]
		public void OverlapsCountsOnlySharedAreaAboveTheTolerance()
		{
			var plate = Square(0, 0, 2);
			// shares a 0.5 x 2 strip
			Assert.True(plate.Overlaps(Square(1.5, 0, 2), 0.001));
			Assert.False(plate.Overlaps(Square(1.5, 0, 2), 1.5));
			// only touches along a side
			Assert.False(plate.Overlaps(Square(2, 0, 2), 0.001));
		}

		[Fact]
		public void GlobalClipKeepsTheBandBetweenTheEndsOfATiltedArea()
		{
			// a 4 x 2 area tilted about the global X axis, rising 1 in Z for 1 in Y
			var area = new Polygon3D(new Point3D(0, 0, 0), new Point3D(4, 0, 0), new Point3D(4, 2, 2), new Point3D(0, 2, 2));

			var parts = area.GlobalClip(Cartesian.X, 1, 3).ToList();

			Assert.Single(parts);
			Assert.Equal(2.0 * System.Math.Sqrt(8.0), parts[0].Area, 6);
			Assert.All(parts[0].CornerPoints, p => Assert.InRange(p.X, 1 - 1e-6, 3 + 1e-6));
			Assert.Empty(area.GlobalClip(Cartesian.X, 5, 6));

			// squashed onto the area's own plane and back, the part keeps its place
			var plane = area.GetNicePlane();
			var back = parts[0].SquashOnPlane(plane).ToGlobal(plane);
			Assert.True(back.CornerPoints.Zip(parts[0].CornerPoints).All(z => z.First.IsSameLocation(z.Second, 1e-6)));
		}

		[Fact]
		public void TheHullOfACubeWithAnInnerPointHasTwelveTrianglesOnItsCorners()
		{
			var points = new List<Point3D>();
			for (int i = 0; i < 8; i++)
				points.Add(new Point3D(i & 1, (i >> 1) & 1, (i >> 2) & 1));
			points.Insert(3, new Point3D(0.5, 0.5, 0.5));
			var hull = new Convex3DHull();
			hull.CreateVertices(points);

			Assert.True(hull.DoubleTriangle());
			hull.ConstructHull();
			hull.EdgeOrderOnFaces();

			Assert.Equal(12, hull.faceCount());
			var face = hull.faces;
			do
			{
				Assert.All(face.vertex, v => Assert.NotEqual(3, v.vnum));
				// counterclockwise from outside: the normal points away from the centre
				var a = points[face.vertex[0].vnum];
				var n = new Vector3D(points[face.vertex[1].vnum], a).Cross(new Vector3D(points[face.vertex[2].vnum], a));
				Assert.True(n.Dot(new Vector3D(a, new Point3D(0.5, 0.5, 0.5))) > 0);
				for (int i = 0; i < 3; i++)
					Assert.Contains(face.vertex[i], face.edge[i].endpts);
				face = face.next;
			} while (face != hull.faces);

			var flat = new Convex3DHull();
			flat.CreateVertices(new[] { new Point3D(0, 0), new Point3D(1, 0), new Point3D(1, 1), new Point3D(0, 1) });
			Assert.False(flat.DoubleTriangle());
		}
	}
}
