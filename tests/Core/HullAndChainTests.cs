/*
 * Tests three geometry helpers. Convex2DHull builds a polygon from loose points and gives null for
 * points on a line. ChainUtilities orders line pieces into one open chain, measures positions
 * along it, and rejects branches, gaps and reversed pieces. CompoundPolygon reports which side or
 * corner of the outline or of a hole a point lands on.
 */
using System.Linq;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Interfaces;
using Xunit;

namespace ConcreteBending.Tests.Core
{
	public class HullAndChainTests
	{
		[Fact]
		public void HullOfTwoColumnOutlinesBridgesTheGapAndDropsInnerAndEdgePoints()
		{
			// Two 1 x 1 squares 3 apart, a point inside and one on the bottom edge: the punching
			// group outline is the 4 x 1 rectangle around both.
			var hull = new Convex2DHull(0.0);
			foreach (var p in new[] { (0, 0), (1, 0), (1, 1), (0, 1), (3, 0), (4, 0), (4, 1), (3, 1), (2, 0.5), (2, 0) })
				hull.AddPoint(p.Item1, p.Item2);

			Polygon3D polygon = hull.TryGetHull();

			Assert.NotNull(polygon);
			// Only the four outer corners (0,0), (4,0), (4,1) and (0,1) remain. The points (1,0),
			// (3,0) and (2,0) lie on the bottom edge and (2,0.5) lies inside, so none of them
			// stays.
			Assert.Equal(4, hull.HPtArray.Count);
			Assert.Equal(4, polygon.CornerCount);
			Assert.Equal(4.0, polygon.Area, 9);
			// The hull comes back counterclockwise.
			Assert.False(polygon.HasClockwiseOrdering);
		}

		[Fact]
		public void HullOfPointsOnALineIsNull()
		{
			var hull = new Convex2DHull(0.0);
			for (int i = 0; i < 4; i++)
				hull.AddPoint(i, 2 * i);
			// The points (0,0), (1,2), (2,4) and (3,6) all lie on y = 2x and enclose no area.
			Assert.Null(hull.TryGetHull());
		}

		[Fact]
		public void OpenChainIsSortedEndToStartAndRejectsBranchesAndGaps()
		{
			var a = new Line3D(new Point3D(0, 0), new Point3D(2, 0));
			var b = new Line3D(new Point3D(2, 0), new Point3D(5, 0));
			var c = new Line3D(new Point3D(5, 0), new Point3D(5, 4));

			var chain = ChainUtilities.GetOpenChain(new[] { c, a, b });
			Assert.Equal(new[] { a, b, c }, chain);
			// Piece c starts 5 along the chain, after a (length 2) and b (length 3).
			Assert.Equal(5.0, ChainUtilities.Start(c, chain), 9);
			// a shared node lies on both pieces
			Assert.True(ChainUtilities.IsOn(2.0, a, chain) && ChainUtilities.IsOn(2.0, b, chain));

			var branch = new Line3D(new Point3D(2, 0), new Point3D(2, 3));
			Assert.Null(ChainUtilities.GetOpenChain(new[] { a, b, branch }));
			// Piece a ends at x = 2 and c starts at x = 5, so the two pieces leave a gap.
			Assert.Null(ChainUtilities.GetOpenChain(new[] { a, c }));
			// a reversed piece breaks the chain
			Assert.Null(ChainUtilities.GetOpenChain(new[] { a, new Line3D(b.EndPoint, b.StartPoint) }));
		}

		[Fact]
		public void PointInAreaReportsTheSideOrCornerItHits()
		{
			var area = new CompoundPolygon<Polygon3D, IPolygon3D>(Polygon3D.TryConstructRectangle(0, 10, 0, 10));
			area.AddHole(Polygon3D.TryConstructRectangle(4, 6, 4, 6));

			Assert.True(area.IsPointInArea(new Point3D(10, 5), true, 1e-6, out HitDetails side));
			Assert.True(side.HitBoundary && !side.HitCorner);
			// The point (10,5) lies on the x = 10 side of the outline, which the test expects to
			// be side 1.
			Assert.Equal(1, side.SideIndex);
			// With the boundary not counted, a point on the side is outside.
			Assert.False(area.IsPointInArea(new Point3D(10, 5), false, 1e-6, out _));

			Assert.True(area.IsPointInHole(new Point3D(6, 6), true, 1e-6, out HitDetails corner));
			Assert.True(corner.HitCorner);
			Assert.Equal(0, corner.ItemIndex);
			// (6,6) is a corner of hole 0, and the hit is reported against that hole's side 2.
			Assert.Equal(2, corner.SideIndex);
			Assert.False(area.IsPointInHole(new Point3D(2, 2), true));
		}
	}
}
