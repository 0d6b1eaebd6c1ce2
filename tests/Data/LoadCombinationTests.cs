/*
 * Builds building code load combinations for minimal test cases with BuildingCodeManager and
 * compares the effective equations with the expected list. Manager loads the combination database
 * once, then enables the preferred combos for the given cases. The cases cover dead and live
 * loads, an empty case, and live load patterns.
 */
using System.Collections.Generic;
using System.Linq;
using IXRARIX.Data.Load;
using Xunit;

namespace ConcreteBending.Tests.Data
{
	public class LoadCombinationTests
	{
		/// <summary>
		/// A minimal service case: it is empty when LoadCount is 0 and a load pattern when
		/// LoadPattern is not 0.
		/// </summary>
		private class Case : IServiceCase
		{
			public Case(int id, string name, LoadSource source, int loads = 1, int pattern = 0) { ID = id; Name = name; LoadSource = source; LoadCount = loads; LoadPattern = pattern; }
			public int ID { get; }
			public LoadSource LoadSource { get; }
			public bool IncludeInAnalysis => true;
			public bool IncludeInBuildingCodes => true;
			public bool IsLoadPattern => LoadPattern != 0;
			public int LoadPattern { get; }
			public bool IsEmpty => LoadCount == 0;
			public int LoadCount { get; }
			public string Name { get; }
			public bool IsDirectional => false;
			public string Information => "";
			public string LoadSourceName => LoadUtilities.LoadSourceNameShort(LoadSource);
		}

		/// <summary>
		/// Fixed criteria with every factor 1 and SDS 0.
		/// </summary>
		private class Criteria : ICodeCombinationCriteria
		{
			public double RhoX => 1;
			public double RhoY => 1;
			public double RhoZ => 1;
			public double OmegaX => 1;
			public double OmegaY => 1;
			public double OmegaZ => 1;
			public IXRARIX.Core.Interfaces.Cartesian VerticalDirection => IXRARIX.Core.Interfaces.Cartesian.Z;
			public double SDS => 0;
			public SeismicDesignCategory SeismicDesignCategory => default;
			public bool Type5Irregularity => false;
			public bool NeedNotionalLoadCases => false;
		}

		/// <summary>
		/// Returns the effective equations in the order the manager lists its code combinations.
		/// </summary>
		private static List<string> Combinations(params Case[] cases)
		{
			return Manager(cases).CodeCombinations.Select(c => c.EffectiveEquation).ToList();
		}

		private static BuildingCodeManager<Case> Manager(params Case[] cases)
		{
			// The database load is shared and happens only once across all tests.
			Databases.LoadCombinations();
			var manager = new BuildingCodeManager<Case>(new Criteria(), false);
			// The program's default code preference.
			manager.EnablePreferredCombos(cases, Enumerable.Empty<double>());
			return manager;
		}

		[Fact]
		public void Asce7StrengthCombinationsOfDeadAndLive()
		{
			var combos = Combinations(new Case(1, "D", LoadSource.Dead_Loads), new Case(2, "L", LoadSource.Live_Loads));

			// 2.3.1-1, -2 (Lr, S and R absent) and -3/-4/2.3.6-6 (1.0L); duplicates are dropped, and
			// 0.9D of -5 and 2.3.6-7 gives way to the larger single-case 1.4D.
			Assert.Equal(new[] { "1.4D", "1.2D + 1.6L", "1.2D + L" }, combos);
		}

		[Fact]
		public void EmptyCasesTakeNoPartInTheCombinations()
		{
			// The snow case has no loads, so every combination that would include it drops it,
			// leaving only 1.4D.
			var combos = Combinations(new Case(1, "D", LoadSource.Dead_Loads), new Case(2, "S", LoadSource.Snow_Loads, loads: 0));

			Assert.Equal(new[] { "1.4D" }, combos);
		}

		[Fact]
		public void LivePatternsGiveOneCombinationPerPatternAndOneWithout()
		{
			var combos = Manager(new Case(1, "D", LoadSource.Dead_Loads), new Case(2, "L", LoadSource.Live_Loads),
				new Case(3, "L #1", LoadSource.Live_Loads, pattern: 1), new Case(4, "L #2", LoadSource.Live_Loads, pattern: 2))
				.CodeCombinations.Where(c => c.Name.StartsWith("2.3.1-2")).Select(c => c.Name + ": " + c.EffectiveEquation);

			// Each pattern equation keeps the unpatterned live case and only its own pattern case.
			Assert.Equal(new[] { "2.3.1-2a(#1): 1.2D + 1.6L + 1.6L #1", "2.3.1-2a(#2): 1.2D + 1.6L + 1.6L #2", "2.3.1-2a: 1.2D + 1.6L" }, combos);
		}
	}
}
