using System.IO;
using System.Linq;
using IXRARIX.Core.Units;
using IXRARIX.Core.Utility;
using IXRARIX.Data.Shapes;
using IXRARIX.Data.Shapes.Database;
using IXRARIX.Data.Shapes.Database.Builders;
using IXRARIX.Data.Shapes.Parametric;
using IXRARIX.Data.Shapes.Parametric.ParametricCalculators;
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

		[Fact]
		public void ZeeWarpingConstantUsesTheFlangeThicknessWhereItDiffersFromTheWeb()
		{
			// d 11, b 8, tf 1, tw 0.5: h = d - tf = 10 between flange centrelines, flange b' = 4 from the
			// web centreline. Cw = tf b'^3 h^2 / 12 (b' tf + 2 h tw) / (2 b' tf + h tw)
			// = 1 * 64 * 100 / 12 * 14 / 13 = 574.36.
			Assert.Equal(574.36, ZeeCalculator.Cw(11, 8, 1, 0.5), 2);
		}

		[Fact]
		public void QuarterCircleProductOfInertiaIsPositiveForItsLeftAndUpOrientation()
		{
			// The disc lies left of and above its right-angle corner: Ixy about the corner is -r^4/8, the
			// centroid sits at (-4r/3pi, +4r/3pi) from it, so Ixy = -r^4/8 + (pi r^2/4)(4r/3pi)^2
			// = r^4 (4/(9 pi) - 1/8) = 10.294 for r = 5 (the outline's own integration gives +10.19).
			Assert.Equal(10.294, new QuarterCircleShape(5).Ixy, 3);
		}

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

		[Fact]
		public void TextExportWritesNullSectionPropertiesAsZero()
		{
			Databases.InitializeUnits();

			var doubleAngle = new DB_DoubleAngleBuilder();
			Assert.Null(doubleAngle.CalculateProperties());
			Assert.EndsWith("\t0.0000\t0.0000\t0.0000", doubleAngle.StringFromBuilder());

			// J read back as null from a binary stream.
			var written = new DB_AnalysisBlobBuilder { J = null };
			var stream = new MemoryStream();
			written.Write(new BinaryWriter(stream));
			stream.Position = 0;
			var blob = new DB_AnalysisBlobBuilder();
			blob.Read(new BinaryReader(stream));
			Assert.Null(blob.J);
			Assert.Contains("\t0.0000\t", blob.StringFromBuilder());

			Assert.Contains("\t0.0000", new DB_RectangleBuilder { J = null }.StringFromBuilder());
			Assert.Contains("\t0.0000", new DB_GlulamBuilder { J = null, Cw = null }.StringFromBuilder());
			Assert.Contains("\t0.0000", new DB_SawnLumberBuilder { J = null, Cw = null }.StringFromBuilder());
			Assert.Contains("\t0.0000", new DB_SCLBuilder { J = null, Cw = null }.StringFromBuilder());
		}

		[Fact]
		public void PipeDiameterToThicknessRatioIsUnitless()
		{
			Assert.Equal(ETUnit.UNITLESS_UNIT, ReflectionUtility.GetETUnit(typeof(PipeShape).GetProperty(nameof(PipeShape.D_t))));
		}

		[Fact]
		public void RemovingACustomDatabaseDeletesTheFileItWasSavedIn()
		{
			Databases.LoadShapes();
			const string name = "Removed Database";
			var folder = DataFolders.GetUserFolder("Shapes");
			folder.Create();
			// A file of that name is already there, so the database is saved under a fallback name.
			var other = Path.Combine(folder.FullName, name + ".xml");
			File.WriteAllText(other, "not a shape database");
			string saved = null;
			try
			{
				Assert.Null(ShapeDatabase.DB.AddDatabase(name, null));
				var db = ShapeDatabase.DB.ShapeTree().Single(d => d.IsCustom && d.DatabaseName == name);
				saved = db.FilePath;
				Assert.NotEqual(other, saved);
				Assert.True(File.Exists(saved));

				Assert.Null(ShapeDatabase.DB.RemoveSubDatabase(db));

				Assert.False(File.Exists(saved));
				Assert.True(File.Exists(other));
			}
			finally
			{
				File.Delete(other);
				if (saved != null)
					File.Delete(saved);
			}
		}
	}
}
