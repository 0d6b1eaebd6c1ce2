/*
 * Computes the wood load-duration factor for a load combination: Cd for ASD and lambda for LRFD.
 * Each combination case becomes a Term of load factor and load source, and each Term maps to a
 * Duration. A method-specific rule then reduces the Terms to one Duration for the whole
 * combination, and a table turns that Duration into the factor. Both methods pass their rule and
 * table as delegates into DurationFactor, the single shared path. A parent that is not a
 * ParentCombination gives UnKnown, which maps to the table's lowest factor.
 */
using IXRARIX.Core.Utility;
using IXRARIX.Data.Load;
using IXRARIX.Design.Model;
using System;
using System.Collections.Generic;
using System.Linq;

namespace IXRARIX.Design.Members.Wood
{
	// MoreLinq's MaxBy, MinBy, Max and Min rather than System.Linq's
	using IXRARIX.Core.Utility;
	public class LoadDuration
	{
		private class Term
		{
			public double Factor { get; }
			public LoadSource Source { get; }

			public Term(double factor, LoadSource source)
			{
				// A negative load factor is rejected; zero is allowed, and a term with factor 0
				// is treated as permanent when finding the duration.
				if (factor < 0) { throw new ArgumentOutOfRangeException(nameof(factor)); }
				Factor = factor;
				Source = source;
			}
		}

#region Public Methods
		/// <summary>
		/// Returns 0.90 when the parent is not a ParentCombination, because no terms can be built
		/// from it.
		/// </summary>
		public static double Cd(DemandParent parent)
		{
			return DurationFactor(parent, ASD_CombinationDuration, CdTable);
		}

		/// <summary>
		/// Throws when the sequence is null, empty or holds a null case.
		/// </summary>
		public static double Cd(IEnumerable<CombinationCase> caseAndFactors)
		{
			return DurationFactor(MakeEquation(caseAndFactors), ASD_CombinationDuration, CdTable);
		}
#endregion

#region ASD
		/// <summary>
		/// ASD takes the shortest duration of any term, since the enum values rise with length. For
		/// 1.0 Dead + 1.0 Live + 1.0 Snow the durations are Permanent, TenYears and TwoMonths, so
		/// TwoMonths wins and Cd is 1.15.
		/// </summary>
		private static Duration ASD_CombinationDuration(IEnumerable<Term> equation)
		{
			return equation.Select(term => TermDuration(term)).MinBy(duration => (int)duration);
		}

		private static double CdTable(Duration duration)
		{
			switch (duration)
			{
				case Duration.Impact:
					return 2.0;
				case Duration.TenMinutes:
					return 1.6;
				case Duration.SevenDays:
					return 1.25;
				case Duration.TwoMonths:
					return 1.15;
				case Duration.TenYears:
					return 1.0;
				// Permanent has no case here, so an all-dead combination also falls through to
				// 0.90.
				case Duration.UnKnown:
				default:
					return 0.90;
			}
		}
#endregion

#region LRFD
		public static double Lambda(DemandParent parent)
		{
			return DurationFactor(parent, LRFD_CombinationDuration, LambdaTable);
		}

		private static Duration LRFD_CombinationDuration(IEnumerable<Term> equation)
		{
			// An all-permanent combination, such as 1.4 Dead, gives Permanent, and LambdaTable
			// maps that to 0.6 through its default.
			if (AllPermanent(equation))
			{
				return Duration.Permanent;
			}
			return FromImpermanent(equation);
		}

		private static bool AllPermanent(IEnumerable<Term> equation)
		{
			return equation.Select(t => TermDuration(t))
					.All(duration => duration == Duration.Permanent);
		}
				
		/// <summary>
		/// Picks the non-permanent term with the largest load factor and breaks ties by the shorter
		/// duration. For 1.2 Dead + 1.6 Live + 0.5 Snow, Live wins, giving TenYears and lambda 0.8.
		/// For 1.2 Dead + 1.0 Wind + 1.0 Live, Wind wins the tie, giving TenMinutes and 1.0. First
		/// cannot fail, because this is only reached when at least one term is not permanent.
		/// </summary>
		private static Duration FromImpermanent(IEnumerable<Term> equation)
		{
			return equation
				.Where(t => TermDuration(t) != Duration.Permanent)
				.OrderByDescending(t => t.Factor)
				.ThenBy(t => (int)GetDuration(t.Source))
				.Select(term => term.Source)
				.First()
				.Map(GetDuration);
		}

		private static double LambdaTable(Duration duration)
		{
			switch (duration)
			{
				case Duration.Impact:
					return 1.25;
				case Duration.TenMinutes:
					return 1.00;
				case Duration.SevenDays:
				case Duration.TwoMonths:
				case Duration.TenYears:
					return 0.8;
				case Duration.UnKnown:
				default:
					return 0.6;
			}
		}
#endregion

#region Duration members
		/// <summary>
		/// The declaration order runs from shortest to longest duration. MinBy and ThenBy compare
		/// the integer values, so reordering the members changes the results.
		/// </summary>
		enum Duration
		{
			Impact,
			TenMinutes,
			SevenDays,
			TwoMonths,
			TenYears,
			Permanent,
			UnKnown
		}
#endregion

		private static double DurationFactor(DemandParent parent, Func<IEnumerable<Term>, Duration> combinationDuration, Func<Duration, double> factorTable)
		{
			return DurationFactor(ParentToCombination(parent), combinationDuration, factorTable);
		}

		private static double DurationFactor(IEnumerable<Term> combination, Func<IEnumerable<Term>, Duration> combinationDuration, Func<Duration, double> factorTable)
		{
			// A null combination means the parent was not a combination, so UnKnown is used in
			// place of running the rule.
			return (combination == null ? Duration.UnKnown : combinationDuration(combination)).Map(factorTable);
		}

		private static IEnumerable<Term> ParentToCombination(DemandParent parent)
		{
			return (parent as ParentCombination)
				?.Map(combo => MakeEquation(combo.CasesAndFactors));
		}

		private static IEnumerable<Term> MakeEquation(IEnumerable<CombinationCase> caseAndFactors)
		{
			if (caseAndFactors == null) { throw new ArgumentNullException(nameof(caseAndFactors)); }
			if (!caseAndFactors.Any()) { throw new InvalidOperationException("Sequence of cases and factors cannot be empty."); }
			// ToList materializes the terms, so the LRFD path, which enumerates them twice, builds
			// each Term only once.
			return caseAndFactors.Select(MakeTerm).ToList();
		}

		private static Term MakeTerm(CombinationCase lc)
		{
			if (lc == null) { throw new ArgumentNullException(nameof(lc)); }
			return new Term(lc.Factor, lc.Source);
		}

		private static Duration TermDuration(Term term)
		{
			// A zero-factor term counts as permanent whatever its source, so a 0.0 Wind case never
			// shortens the duration.
			return term.Factor == 0 ? Duration.Permanent : GetDuration(term.Source);
		}

		private static Duration GetDuration(LoadSource source)
		{
			switch (source)
			{
				case LoadSource.Dead_Loads:
				case LoadSource.Earth_Loads:
				case LoadSource.Fluid_Loads:
					return Duration.Permanent;
				case LoadSource.Live_Loads:
				case LoadSource.Live_Assembly_Loads:
					return Duration.TenYears;
				case LoadSource.Roof_Loads:
					return Duration.SevenDays;
				case LoadSource.Rain_Loads:
				case LoadSource.Snow_Loads:
				case LoadSource.Flood_Loads:
				case LoadSource.Ice_Weight_Loads:
					return Duration.TwoMonths;
				case LoadSource.Wind_PosX_Loads:
				case LoadSource.Wind_NegX_Loads:
				case LoadSource.Wind_PosY_Loads:
				case LoadSource.Wind_NegY_Loads:
				case LoadSource.Wind_PosZ_Loads:
				case LoadSource.Wind_NegZ_Loads:
				case LoadSource.Wind_PosXPosY_Loads:
				case LoadSource.Wind_PosXNegY_Loads:
				case LoadSource.Wind_NegXPosY_Loads:
				case LoadSource.Wind_NegXNegY_Loads:
				case LoadSource.Wind_PosYPosZ_Loads:
				case LoadSource.Wind_PosYNegZ_Loads:
				case LoadSource.Wind_NegYPosZ_Loads:
				case LoadSource.Wind_NegYNegZ_Loads:
				case LoadSource.Wind_PosZPosX_Loads:
				case LoadSource.Wind_PosZNegX_Loads:
				case LoadSource.Wind_NegZPosX_Loads:
				case LoadSource.Wind_NegZNegX_Loads:
				case LoadSource.Seismic_PosX_Loads:
				case LoadSource.Seismic_NegX_Loads:
				case LoadSource.Seismic_PosY_Loads:
				case LoadSource.Seismic_NegY_Loads:
				case LoadSource.Seismic_PosZ_Loads:
				case LoadSource.Seismic_NegZ_Loads:
				case LoadSource.Wind_On_Ice_PosX_Loads:
				case LoadSource.Wind_On_Ice_NegX_Loads:
				case LoadSource.Wind_On_Ice_PosY_Loads:
				case LoadSource.Wind_On_Ice_NegY_Loads:
				case LoadSource.Wind_On_Ice_PosZ_Loads:
				case LoadSource.Wind_On_Ice_NegZ_Loads:
					return Duration.TenMinutes;
				// Sources without a case count as permanent, so they never shorten the ASD
				// duration and are skipped by the LRFD rule.
				default:
					return Duration.Permanent;
			}
		}
	}
}
