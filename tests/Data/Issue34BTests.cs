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
	}
}
