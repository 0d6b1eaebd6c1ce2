using IXRARIX.Data.Shapes;
using IXRARIX.Data.Shapes.Database;
using IXRARIX.Data.Shapes.Parametric;
using Xunit;

namespace ConcreteBending.Tests.Data
{
	public class ShapeDatabaseTests
	{
		[Fact]
		public void DefaultDatabaseShapeIsTheW16x31WithItsPublishedProperties()
		{
			Databases.LoadShapes();

			// The shape a new member starts from (ShapeSourceExtensions.CreateDefault).
			var w = Assert.IsType<DB_IShape>(ShapeSourceExtensions.CreateDefault(ShapeSource.DatabaseShape));

			Assert.Equal("IXRARIX\\AISC\\W\\W16X31", w.Path);
			Assert.Equal(9.13, w.Area);
			Assert.Equal(375.0, w.Ix);
			Assert.Equal(12.4, w.Iy);
			// Moduli are scaled from the outline's: S = I / c, AISC lists Sx = 47.2 in³.
			Assert.Equal(47.2, w.SxPlus, 1);
		}

		[Fact]
		public void HssIsFoundByItsFractionalWallName()
		{
			Databases.LoadShapes();

			var hss = ShapeDatabase.DB.FindShape<DB_RectangularTube>("HSS8X4X1/4", true, true);

			Assert.Equal("HSS8X4X.250", hss.Name);
			Assert.Equal(42.5, hss.Ix);
			Assert.Equal(0.233, hss.Thickness);
		}

		[Fact]
		public void BentHatAreaCountsItsClosedOutline()
		{
			Databases.InitializeUnits();

			// Sharp inside bends: the outline with chords across the four outer bends (radius t) encloses
			// 2.0; the bends add about 0.07.
			var hat = new BentHatShape(5.0, 2.0, 2.0, 0.25, 0.0);

			Assert.Equal(2.07, hat.Area, 2);
		}
	}
}
