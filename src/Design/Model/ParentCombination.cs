/*
 * Represents a named combination whose seismic and live flags are derived from its list of
 * factored load cases rather than passed in. The case list is copied on construction. Equality
 * adds an ordered comparison of the cases to the base field checks.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using IXRARIX.Core.Utility;
using IXRARIX.Data.Load;

namespace IXRARIX.Design.Model
{
   public sealed class ParentCombination: DemandParent
   {
      private readonly IReadOnlyList<CombinationCase> mCasesAndFactors;
      public IReadOnlyList<CombinationCase> CasesAndFactors
      {
         get { return mCasesAndFactors; }
      }
      /// <summary>
      /// Seismic and live content come from the load sources of the cases; a null case list means
      /// no cases.
      /// </summary>
      public ParentCombination(string name, int resultTag, bool isSeismicOS, double? liveLoadReduction = null,
         DeflectionCaseType deflectionType = DeflectionCaseType.Other, CombinationType combinationType = CombinationType.Strength,
         bool constructionStage = false, IEnumerable<CombinationCase> cases = null)
         : base(name, resultTag, AnySeismic(cases), isSeismicOS, AnyLive(cases), liveLoadReduction, deflectionType, combinationType, constructionStage)
      {
         // AnySeismic and AnyLive have already run in the base call, so the cases may be
         // enumerated three times. ToList copies them, so later changes to the caller's collection
         // do not reach this object.
         mCasesAndFactors = cases?.ToList() ?? new List<CombinationCase>();
      }
      private static bool AnySeismic(IEnumerable<CombinationCase> casesAndFactors)
      {
         return Any(casesAndFactors, LoadUtilities.IsSeismic);
      }
      private static bool AnyLive(IEnumerable<CombinationCase> casesAndFactors)
      {
         return Any(casesAndFactors, source => source == LoadSource.Live_Loads);
      }
      private static bool Any(IEnumerable<CombinationCase> casesAndFactors, Func<LoadSource, bool> test)
      {
         // A null sequence counts as containing nothing, so both derived flags are then false.
         return casesAndFactors != null && casesAndFactors.Any(pair => test(pair.Source));
      }
      public override bool Equals(object obj)
      {
         return base.Equals(obj) && Equals(obj as ParentCombination);
      }
      public override int GetHashCode()
      {
         // The count works as a hash because equal objects have equal case sequences, and so equal
         // counts.
         return CasesAndFactors.Count;
      }
      public bool Equals(ParentCombination other)
      {
         return other != null && GetType() == other.GetType() && CasesAndFactors.SequenceEqual(other.CasesAndFactors);
      }
   }
}
