using System.Linq;
using IXRARIX.Core.Engineering;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Mesher;
using IXRARIX.FEA.Model;
using Xunit;

namespace ConcreteBending.Tests.FEA
{
	public class Issue34CTests
	{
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
