using System.IO;
using IXRARIX.Data.Shapes.Database;
using IXRARIX.Data.Shapes.Database.Builders;
using IXRARIX.Data.Shapes.Parametric;
using Xunit;

namespace ConcreteBending.Tests.Data
{
	public class Issue34BTests
	{
		[Fact]
		public void DoubleAngleFromDimensionsHasItsCentroidAndShearCenter()
		{
			// Two 5 x 5 x 1/2 angles back to back; the shear centre is where the legs meet.
			var shape = new DB_DoubleAngle("2L5X5X1/2", true, "user", "2L", "ASTM A36", 0, 0, 5, 10, 0.5, 0);
			double centroidY = new RolledDoubleAngleShape(5, 10, 0.5, 0, 0, 0).CentroidY;

			Assert.True(centroidY > 0);
			Assert.Equal(centroidY, shape.CentroidY);
			Assert.Equal(-centroidY + 0.25, shape.ShearCenterY);
		}
	}
}
