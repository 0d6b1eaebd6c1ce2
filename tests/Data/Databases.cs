using IXRARIX.Core.Units;
using IXRARIX.Data.Load;
using IXRARIX.Data.Materials;
using IXRARIX.Data.Shapes.Database;
using Xunit;

namespace ConcreteBending.Tests.Data
{
	/// <summary>
	/// The program loads each database once at start-up (CB.Initialize); the tests share that load.
	/// </summary>
	internal static class Databases
	{
		private static readonly object mLock = new object();

		public static void LoadMaterials()
		{
			lock (mLock)
			{
				if (!MaterialDatabase.HasBeenLoaded)
					Assert.Empty(MaterialDatabase.LoadDatabase());
			}
		}

		/// <summary>
		/// Units come first, as in CB.Initialize: every value shown or read goes through them.
		/// </summary>
		public static void InitializeUnits()
		{
			lock (mLock)
			{
				if (!Unit.SystemIsInitialized)
					Assert.DoesNotContain(Unit.InitializeUnitsStystem(), e => e.ProgramNeedsToClose);
			}
		}

		public static void LoadShapes()
		{
			lock (mLock)
			{
				if (!ShapeDatabase.HasBeenLoaded)
					Assert.Empty(ShapeDatabase.LoadDatabase());
			}
		}

		public static void LoadCombinations()
		{
			lock (mLock)
			{
				if (BuildingCodes.Combos.IsEmpty)
					Assert.Empty(BuildingCodes.LoadDatabase());
			}
		}
	}
}
