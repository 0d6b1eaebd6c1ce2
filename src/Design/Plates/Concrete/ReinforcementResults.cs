namespace IXRARIX.Design.Plates.Concrete
{
   using System;
   using System.Collections.Generic;
   using System.Collections.Immutable;
   using System.Linq;
   using Core.Utility;
   using Results;
   using IXRARIX.Design.Results;

   /// <summary>
   /// Determination of resulting reinforcement at a single bar spacing interval.  BarSpacing instances are untouchable during analysis in parallel.  Thus, this class can exist.
   /// </summary>
   public class ReinforcementTrial
   {
      /// <summary>
      /// The reinforcement trial.
      /// </summary>
      private readonly ISlabReinforcement mReinforcement;

      /// <summary>
      /// The strength at that spacing.
      /// </summary>
      private readonly PlateCheck mWorstCheck;

      /// <summary>
      /// Pass if all checks below this unity.
      /// </summary>
      private readonly double mUnityLimit;

      /// <summary>
      /// Get the reinforcement.
      /// </summary>
      public ISlabReinforcement Reinforcement
      {
         get { return mReinforcement; }
      }

      /// <summary>
      /// Return the worst check.
      /// </summary>
      public PlateCheck WorstCheck
      {
         get { return mWorstCheck; }
      }

      /// <summary>
      /// Constructor
      /// </summary>
      /// <param name="reinforcement">The reinforcement to use.</param>
      /// <param name="worst">The worst unity.</param>
      /// <param name="unityLimit">Pass if all checks below this unity.</param>
      public ReinforcementTrial(ISlabReinforcement reinforcement, PlateCheck worst, double unityLimit)
      {
         // The worst check is required, because Acceptable, Message and HasError all read it
         // without checking for null.
         worst.AssertObject("worst sent to ReinforcementTrial");
         mReinforcement = reinforcement;
         mWorstCheck = worst;
         mUnityLimit = unityLimit;
      }

      /// <summary>
      /// Does this pass?
      /// </summary>
      public bool Acceptable
      {
         // The limit is strict, so a worst unity exactly equal to the limit counts as a failure.
         get { return WorstCheck.WorstUnity < mUnityLimit; }
      }

      /// <summary>
      /// Message to put in a report.
      /// </summary>
      public string Message
      {
         // A recorded error takes priority over the unity message. The message can be null when
         // there is no controlling check.
         get { return WorstCheck.Errors.Any() ? WorstCheck.Errors[0] ?? "" : UnityMsg(WorstCheck.WorstCheck()); }
      }

      /// <summary>
      /// Has an error.
      /// </summary>
      public bool HasError
      {
         get { return WorstCheck.HasError(); }
      }

      /// <summary>
      /// Standard printout.
      /// </summary>
      /// <returns>Printout.</returns>
      public override string ToString()
      {
         return $"{Reinforcement}\n{Message}";
      }

      /// <summary>
      /// Create message about unity.
      /// </summary>
      /// <param name="result">Controlling result.</param>
      /// <returns>Message.</returns>
      private static string UnityMsg(CheckResult result)
      {
         if (result != null)
         {
            return $"Max Unity = {result.Unity.Ratio:f2}, {result.CheckTitle}";
         }

         return null;
      }
   }

   /// <summary>
   /// The result of the slab reinforcement design, or null if it didn't work.
   /// </summary>
   public class SlabDesignResult
   {
      /// <summary>
      /// Reinforcement
      /// </summary>
      private readonly ISlabReinforcement mReinforcement;

      /// <summary>
      /// All single mat details.
      /// </summary>
      private readonly IReadOnlyList<ReinforcementTrial> mSingleMatDetails;

      /// <summary>
      /// Results of top mat trials.
      /// </summary>
      private readonly IReadOnlyList<ReinforcementTrial> mTopMatDetails;

      /// <summary>
      /// Results of bottom mat trials.
      /// </summary>
      private readonly IReadOnlyList<ReinforcementTrial> mBottomMatDetails;

      /// <summary>
      /// The reinforcement provided - null if reinforcement fail.
      /// </summary>
      public ISlabReinforcement Reinforcement
      {
         get { return mReinforcement; }
      }

      /// <summary>
      /// Results of single mat trials.
      /// </summary>
      public IReadOnlyList<ReinforcementTrial> SingleMatDetails
      {
         get { return mSingleMatDetails; }
      }

      /// <summary>
      /// Detailed results of top mat.
      /// </summary>
      public IReadOnlyList<ReinforcementTrial> TopMatDetails
      {
         get { return mTopMatDetails; }
      }

      /// <summary>
      /// Detailed results of bottom mat.
      /// </summary>
      public IReadOnlyList<ReinforcementTrial> BottomMatDetails
      {
         get { return mBottomMatDetails; }
      }

      /// <summary>
      /// Constructor
      /// </summary>
      /// <param name="reinforcement">The reinforcement provided - null if reinforcement fail.</param>
      /// <param name="single">Single mat details.</param>
      /// <param name="top">Top mat details.</param>
      /// <param name="bottom">Bottom mat details.</param>
      public SlabDesignResult(ISlabReinforcement reinforcement, IEnumerable<ReinforcementTrial> single, IEnumerable<ReinforcementTrial> top, IEnumerable<ReinforcementTrial> bottom)
      {
         mReinforcement = reinforcement;
         // Null trial lists stay null rather than becoming empty, so HasItems and AllDetails have
         // to handle null.
         mSingleMatDetails = single == null ? null : single.ToImmutableList();
         mTopMatDetails = top == null ? null : top.ToImmutableList();
         mBottomMatDetails = bottom == null ? null : bottom.ToImmutableList();
      }

      /// <summary>
      /// Print the log of each interation.
      /// </summary>
      /// <param name="specified">If the reinforcement was specified by user to begin with, or chosen by the iterator.</param>
      /// <returns>Log as a string.</returns>
      public string PrintLog(bool specified)
      {
         // Print the message for the one that worked.
         if (Reinforcement == null)
         {
                // Check for a repeated error.
                var repeat = RepeatedError();
                if (repeat != null)
                {
                    return Answer(new[] { repeat }, specified);
                }
                // Single-mat reinforcement.
                if (HasItems(SingleMatDetails))
            {
                var single = ClosestReinf(SingleMatDetails);
                var mat = (single.Reinforcement as SingleMatReinforcement)?.Mat;
               return Answer(new[] { Msg("Bar Pattern:", mat, single.Message, specified) }, specified);
            }
            // Two-mat designs report top and bottom separately, since each mat was tried on its
            // own.
            var s = new List<string>();
            if (HasItems(TopMatDetails))
            {
               var top = ClosestReinf(TopMatDetails);
               var mat = (top.Reinforcement as TwoMatReinforcement)?.Top;
               s.Add(Msg("Top Mat:", mat, top.Message, specified));
            }
            if (HasItems(BottomMatDetails))
            {
               var bottom = ClosestReinf(BottomMatDetails);
               var mat = (bottom.Reinforcement as TwoMatReinforcement)?.Bottom;
               s.Add(Msg("Bottom Mat:", mat, bottom.Message, specified));
            }

            // When every list is empty this falls through to the general log, which is then empty
            // too.
            if (s.Any())
            {
               return Answer(s.ToArray(), specified);
            }
         }

         // Print the little message everywhere.
         return Bigger(AllDetails().Select(t => t.ToString()));
      }

      /// <summary>
      /// Check for a repeated error for a majority of the reinforcement concept.
      /// </summary>
      /// <returns>Repeated error text or null.</returns>
      public string RepeatedError()
      {
          var all = AllDetails().ToList();
          // Trials are grouped by message. A group wins only when every trial in it has an error
          // and it makes up more than a quarter of all trials. For example, 3 of 10 trials is 0.3,
          // which counts, but 2 of 8 is exactly 0.25, which does not.
          foreach (var errors in all.GroupBy(g => g.Message))
          {
              // If all is empty, GroupBy yields no groups, so the division by zero is never
              // reached.
              if (errors.All(d => d.HasError) && ((double)errors.Count()) / all.Count > 0.25)
              {
                  return errors.Key;
              }
          }

          return null;
      }

      /// <summary>
      /// All possible reinforcement locations and trials attempted.
      /// </summary>
      private IEnumerable<ReinforcementTrial> AllDetails()
      {
         return new[] { SingleMatDetails, TopMatDetails, BottomMatDetails }.Where(x => x != null).SelectMany(x => x);
      }

      /// <summary>
      /// Returns the closest reinforcement pattern / spacing whether it is acceptable or not.
      /// </summary>
      /// <returns>ISlabReinforcement or null.</returns>
      public ISlabReinforcement Closest()
      {
         if (Reinforcement != null)
         {
            return Reinforcement;
         }

         if (HasItems(SingleMatDetails))
         {
            return ClosestReinf(SingleMatDetails)?.Reinforcement;
         }

         // The closest top and closest bottom are chosen separately and may come from different
         // trials. The result takes the top trial's reinforcement and puts the bottom trial's
         // bottom mat into it.
         if (HasItems(TopMatDetails) && HasItems(BottomMatDetails))
         {
            var top = ClosestReinf(TopMatDetails).Reinforcement as TwoMatReinforcement;
            if (top == null)
            {
               return null;
            }

            var bottomMat = (ClosestReinf(BottomMatDetails).Reinforcement as TwoMatReinforcement)?.Bottom;
            if (bottomMat == null)
            {
               return null;
            }
            return top.WithBottomMat(bottomMat);
         }

         return null;
      }

      /// <summary>
      /// Are there any items in a possibly null sequence?
      /// </summary>
      /// <param name="items">Items to check.</param>
      /// <returns>True if not null and not empty.</returns>
      internal static bool HasItems<T>(IEnumerable<T> items)
      {
         return items != null && items.Any();
      }

      /// <summary>
      /// Find the closest-to-passing reinforcement pattern.
      /// </summary>
      /// <param name="trials">Trials to check.</param>
      /// <returns>Closest reinforcement.</returns>
      internal static ReinforcementTrial ClosestReinf(IEnumerable<ReinforcementTrial> trials)
      {
         // The ordering comes from DesignCheckComparer applied to each trial's worst check.
         // Callers make sure the list is not empty first.
         return MoreLinq.MinBy<ReinforcementTrial, IDesignCheck>(trials, t => t.WorstCheck, DesignCheckComparer.Instance);
      }

      /// <summary>
      /// Create a message for printing e.g. "Closest Bottom Mat: [value].  Load ratio = [unity]".
      /// </summary>
      /// <param name="loc">The mat location.</param>
      /// <param name="mat">The mat details.</param>
      /// <param name="msg">The message about the unity.</param>
      /// <param name="specified">Was this provided by the user (true) or was it calculated (false).</param>
      /// <returns>A string.</returns>
      private static string Msg(string loc, ReinforcingMat mat, string msg, bool specified)
      {
         // User-specified patterns are labelled plainly, while patterns the iterator chose get the
         // prefix "Closest". A missing mat prints as "?".
         return Bigger(new[] { $"{(specified ? loc : "Closest " + loc)}", $"{mat?.PrintBars() ?? "?"}", msg });
      }

      /// <summary>
      /// Create a long answer log.
      /// </summary>
      /// <param name="values">Values - a different value for each.</param>
      /// <param name="specified">Was the rebar provided, or chosen by the iterator.</param>
      /// <returns>A formatted string for each value.</returns>
      private static string Answer(string[] values, bool specified)
      {
         // The header line is placed ahead of the per-mat lines.
         return Bigger(MoreLinq.cons(specified ? "The specified reinforcement pattern failed." : "All included rebar patterns failed.", values));
      }

      /// <summary>
      /// Put values together with \n's.
      /// </summary>
      /// <param name="values">Some text.</param>
      /// <returns>Large string.</returns>
      internal static string Bigger(params string[] values)
      {
         return Bigger((IEnumerable<string>)values);
      }

      /// <summary>
      /// Put values together with \n's.
      /// </summary>
      /// <param name="values">Some text.</param>
      /// <returns>Large string.</returns>
      internal static string Bigger(IEnumerable<string> values)
      {
         return string.Join(Environment.NewLine, values);
      }
   }
}
