using System.Collections.Generic;
using System.Linq;
using IXRARIX.Data.Load;
using Xunit;

namespace ConcreteBending.Tests.Data
{
	public class LoadCombinationTests
	{
		private class Case : IServiceCase
		{
			public Case(int id, string name, LoadSource source, int loads = 1) { ID = id; Name = name; LoadSource = source; LoadCount = loads; }
			public int ID { get; }
			public LoadSource LoadSource { get; }
			public bool IncludeInAnalysis => true;
			public bool IncludeInBuildingCodes => true;
			public bool IsLoadPattern => false;
			public int LoadPattern => 0;
			public bool IsEmpty => LoadCount == 0;
			public int LoadCount { get; }
			public string Name { get; }
			public bool IsDirectional => false;
			public string Information => "";
			public string LoadSourceName => LoadUtilities.LoadSourceNameShort(LoadSource);
		}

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

		private static List<string> Combinations(params Case[] cases)
		{
			Databases.LoadCombinations();
			var manager = new BuildingCodeManager<Case>(new Criteria(), false);
			// The program's default code preference.
			manager.EnablePreferredCombos(cases, Enumerable.Empty<double>());
			return manager.CodeCombinations.Select(c => c.EffectiveEquation).ToList();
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
			var combos = Combinations(new Case(1, "D", LoadSource.Dead_Loads), new Case(2, "S", LoadSource.Snow_Loads, loads: 0));

			Assert.Equal(new[] { "1.4D" }, combos);
		}
	}
}
