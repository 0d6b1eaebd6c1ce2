using System.Collections.Generic;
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
	}
}
