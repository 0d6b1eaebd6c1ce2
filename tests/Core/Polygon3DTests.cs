/*
 * Checks Polygon3D measures and queries on an L outline: area, centroid, perimeter, winding,
 * containment with and without sides, crossings with a line, and rejection of collinear corners.
 * It also covers plate interpolation weights, overlap of edge-sharing rectangles, Polygon3DClipper
 * intersection and subtraction, and BoundaryCreator strips.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IXRARIX.Core.Engineering.Plate;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;
using Xunit;

namespace ConcreteBending.Tests.Core
{
	public class Polygon3DTests
	{
		// An L: 4 x 4 less the 2 x 2 square at its upper right, counterclockwise.
		static Polygon3D LShape()
		{
			// The corners run counterclockwise around the L and are given in the z = 0 plane.
			return new Polygon3D(new Point3D(0, 0), new Point3D(4, 0), new Point3D(4, 2), new Point3D(2, 2), new Point3D(2, 4), new Point3D(0, 4));
		}

		[Fact]
		public void AreaAndCentroidOfAConcaveOutline()
		{
			var l = LShape();

			Assert.True(l.IsWellDefined);
			// The area is 16 - 4 = 12, and the perimeter is 4 + 2 + 2 + 2 + 2 + 4 = 16.
			Assert.Equal(12.0, l.Area, 9);
			// (16 * (2, 2) - 4 * (3, 3)) / 12
			Assert.Equal(5.0 / 3.0, l.Centroid.X, 9);
			Assert.Equal(5.0 / 3.0, l.Centroid.Y, 9);
			Assert.Equal(16.0, l.Perimeter, 9);
		}

		[Fact]
		public void WindingDecidesClockwiseAndReversingFlipsIt()
		{
			var l = LShape();
			Assert.False(l.HasClockwiseOrdering);
			// Counterclockwise winding gives a normal of +Z.
			Assert.Equal(1.0, l.Normal.Z, 9);

			l.ReverseCorners();
			Assert.True(l.HasClockwiseOrdering);
			// Reversing the corners flips the winding but not the area's sign.
			Assert.Equal(12.0, l.Area, 9);
		}

		[Fact]
		public void ContainmentLeavesOutTheNotchAndCountsSidesOnlyWhenAsked()
		{
			var l = LShape();

			Assert.True(l.IsPointContained(new Point3D(1, 3), false));
			// (3,3) lies in the cut-out corner square, where x > 2 and y > 2.
			Assert.False(l.IsPointContained(new Point3D(3, 3), true));
			// z = 0.5 puts the point off the polygon's plane, so it is outside even though (1,1)
			// is inside in plan.
			Assert.False(l.IsPointContained(new Point3D(1, 1, 0.5), true));

			var onSide = new Point3D(3, 2);
			Assert.True(l.IsPointContained(onSide, true, out bool side, out bool corner, out int index, 1e-9));
			Assert.True(side);
			Assert.False(corner);
			// (3,2) lies on the side from (4,2) to (2,2), which starts at corner 2.
			Assert.Equal(2, index);
			// When sides are not counted, a point on a side is outside.
			Assert.False(l.IsPointContained(onSide, false));
		}

		[Fact]
		public void CornersInALineMakeNoPolygon()
		{
			// Three collinear corners give null.
			Assert.Null(Polygon3D.TryConstructPolygon(new IPoint3D[] { new Point3D(0, 0), new Point3D(1, 1), new Point3D(2, 2) }));
			Assert.NotNull(Polygon3D.TryConstructRectangle(0, 3, 0, 1));
		}

		[Fact]
		public void ALineThroughTheNotchLeavesTheOutlineAtTheNotch()
		{
			// Both lines run from x = -1 to x = 5, a length of 6, and crossings are returned as
			// fractions of that length. At y = 3 the line enters at x = 0 (1/6) and leaves at x =
			// 2 (3/6); at y = 1 it leaves at x = 4 (5/6).
			var through = LShape().GetAllBoundaryCrossings(new Line3D(new Point3D(-1, 3), new Point3D(5, 3)), true);
			var below = LShape().GetAllBoundaryCrossings(new Line3D(new Point3D(-1, 1), new Point3D(5, 1)), true);

			Assert.Equal(2, through.Count);
			Assert.Equal(1.0 / 6.0, through[0], 9);
			Assert.Equal(3.0 / 6.0, through[1], 9);
			Assert.Equal(5.0 / 6.0, below[1], 9);
		}

		[Fact]
		public void InterpolationWeightsOnAPlateAddToOneAndPickTheCorner()
		{
			var plate = new ImmutablePlate("P1", 0.5, new IPoint3D[] { new Point3D(0, 0), new Point3D(2, 0), new Point3D(2, 2), new Point3D(0, 2) });

			// (1.5, 0.5) lies inside the 2 x 2 plate.
			Assert.True(plate.SetupPlateInterpolation(1.5, 0.5, 0, out double[] weights, out PlanarLocation[] locations));
			Assert.Equal(1.0, weights.Sum(), 9);
			Assert.True(plate.SetupPlateInterpolation(2, 2, 0, out weights, out locations));
			// At (2,2), the plate's third corner, the largest weight falls on Node3.
			Assert.Equal(PlanarLocation.Node3, locations[Array.IndexOf(weights, weights.Max())]);
			// (3,1) is outside the plate, so the setup fails.
			Assert.False(plate.SetupPlateInterpolation(3, 1, 0, out weights, out locations));
		}

		[Fact]
		public void RectanglesSharingHalfAnEdgeOnlyTouchFromEitherSide()
		{
			// Two slabs of an L: the smaller one's left side is the lower half of the larger one's right side.
			var large = Polygon3D.TryConstructRectangle(0, 40, 0, 20);
			var small = Polygon3D.TryConstructRectangle(40, 60, 0, 10);

			// The two rectangles share only the segment x = 40, y 0 to 10, which counts as
			// touching, not overlapping.
			Assert.False(large.Overlaps(small));
			Assert.False(small.Overlaps(large));
			// Starting at x = 39, the rectangle overlaps the large one by a 1 x 10 strip.
			Assert.True(large.Overlaps(Polygon3D.TryConstructRectangle(39, 60, 0, 10)));
		}

		[Fact]
		public void ClipperIntersectsAndCutsOpeningsAsHoles()
		{
			var slab = Polygon3D.TryConstructRectangle(0, 4, 0, 4);
			var load = Polygon3D.TryConstructRectangle(2, 6, 2, 6);
			var opening = Polygon3D.TryConstructRectangle(1, 2, 1, 3);

			Assert.True(Polygon3DClipper.Default.Intersect(slab, load, out var common));
			// The common part is the square from 2 to 4, with area 4.
			Assert.Equal(4.0, common.Single().Area, 6);

			var pieces = Polygon3DClipper.Default.Subtract(new[] { slab }, new[] { opening });
			// The opening lies wholly inside the slab, so one piece results, with the opening as
			// its hole.
			var piece = pieces.Single();
			Assert.False(piece.Item1.HasClockwiseOrdering);
			// The outer ring keeps its full 16, counterclockwise, while the 1 x 2 hole comes back
			// clockwise.
			Assert.Equal(16.0, piece.Item1.Area, 6);
			Assert.True(piece.Item2.Single().HasClockwiseOrdering);
			Assert.Equal(2.0, piece.Item2.Single().Area, 6);

			// The opening spans x from 1 to 2 and the other rectangle starts at x = 3, so they do
			// not meet.
			Assert.False(Polygon3DClipper.Default.HaveIntersection(opening, Polygon3D.TryConstructRectangle(3, 4, 3, 4)));
		}

		[Fact]
		public void StripAlongASegmentIsTheThicknessWideAndCentredOnIt()
		{
			List<IPoint3D> strip = null;
			// The strip starts as null and is filled through the ref argument. A width of 4 along
			// the x axis puts its edges at y = -2 and y = 2.
			BoundaryCreator.CreateRectangle(new Point3D(0, 0), new Point3D(10, 0), 4, ref strip);
			Assert.Equal(-2.0, strip.Min(p => p.Y), 5);
			Assert.Equal(2.0, strip.Max(p => p.Y), 5);
		}
	}
}
