using System.IO;
using System.Linq;
using IXRARIX.Core.Units;
using IXRARIX.Core.Utility;
using IXRARIX.Data.Shapes.Database;
using IXRARIX.Data.Shapes.Parametric;
using Xunit;

namespace ConcreteBending.Tests.Data
{
	public class Issue34CTests
	{
		[Fact]
		public void PipeDiameterToThicknessRatioIsUnitless()
		{
			Assert.Equal(ETUnit.UNITLESS_UNIT, ReflectionUtility.GetETUnit(typeof(PipeShape).GetProperty(nameof(PipeShape.D_t))));
		}

		[Fact]
		public void RemovingACustomDatabaseDeletesTheFileItWasSavedIn()
		{
			Databases.LoadShapes();
			const string name = "Issue34C Removed Database";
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
