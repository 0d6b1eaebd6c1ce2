/*
 * Tests the material database once Databases.LoadMaterials has run. A concrete is fetched by its
 * full path and its stored properties are checked. FindMaterial resolves a short name or a partial
 * path, and gives null for a name it cannot match.
 */
using IXRARIX.Data.Materials;
using Xunit;

namespace ConcreteBending.Tests.Data
{
	public class MaterialDatabaseTests
	{
		[Fact]
		public void SlabConcreteComesFromTheDatabaseByItsPath()
		{
			// Each test loads the materials itself because xUnit runs facts in no fixed order.
			Databases.LoadMaterials();

			// The path a new slab model asks for (Model.AreaModel).
			var concrete = MaterialDatabase.DB.MaterialFromPath("IXRARIX\\Concrete\\Concrete (F'c = 4 ksi)") as Concrete;

			Assert.NotNull(concrete);
			Assert.Equal(4.0, concrete.Fc);
			// ACI 318: Ec = 57000 sqrt(f'c psi) = 3605 ksi
			Assert.Equal(3605.0, concrete.E, 0);
			Assert.False(concrete.IsCustom);
		}

		[Fact]
		public void FindMaterialFallsBackFromShortNameToPathParts()
		{
			Databases.LoadMaterials();

			Assert.Equal(50.0, (MaterialDatabase.DB.FindMaterial("ASTM A992 Grade 50") as Steel)?.Fy);
			Assert.Equal("IXRARIX\\Steel\\ASTM A36", MaterialDatabase.DB.FindMaterial("Steel\\ASTM A36")?.Path);
			// No 9 ksi concrete is stored, so the lookup gives null.
			Assert.Null(MaterialDatabase.DB.FindMaterial("Concrete (F'c = 9 ksi)"));
		}
	}
}
