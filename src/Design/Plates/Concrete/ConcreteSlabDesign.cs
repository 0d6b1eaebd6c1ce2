/*
 * Searches for the lightest slab reinforcement that passes flexural checks for one or more plates.
 * Candidate layouts are built from every pairing of X and Y bar sets in the optimization sets,
 * sorted by total steel area, and checked in that order until one is acceptable. Two-mat slabs are
 * designed in two passes: first the top mat with negative bending checks removed, then the bottom
 * mat, starting from the chosen top mat, with positive bending checks removed. One progress
 * reporter and one cancellation token are passed through every pass. MinimumSteelCheckResult gives
 * the titles for a minimum-steel check, keyed by moment sign and bar direction.
 */
using IXRARIX.Core.Utility;
using IXRARIX.Design;
using IXRARIX.Design.Plates.Model;
using IXRARIX.Design.Plates.Results;
using IXRARIX.Design.Results;
using System;
using System.Linq;
using static IXRARIX.Core.Utility.FunctionalExtensions;
using System.Collections.Generic;
using System.Threading;

namespace IXRARIX.Design.Plates.Concrete
{
    // MoreLinq's MaxBy, MinBy, Max and Min rather than System.Linq's
    using IXRARIX.Core.Utility;
    public static class ConcreteSlabDesign
    {
        public static SlabDesignResult DesignReinforcement(
            DesignPlate plate, ConcreteSlabParameters parameters, PlateDemandSet analysisDemands,
            OptimizationSets possibleSets, TaskProgress progress, CancellationToken cancel, bool alwaysCheckBothMats)
        {
            // The plate and its demands are paired and passed as a one-element sequence, so both
            // overloads share the same search.
            return DesignReinforcement(MoreLinq.SequenceOne(Tuple.Create(plate, analysisDemands)), parameters,
                possibleSets, progress, cancel, alwaysCheckBothMats);
        }

        public static SlabDesignResult DesignReinforcement(
            IEnumerable<Tuple<DesignPlate, PlateDemandSet>> plates, ConcreteSlabParameters parameters,
            OptimizationSets possibleSets, TaskProgress progress, CancellationToken cancel, bool alwaysCheckBothMats)
        {
            // A single-mat slab needs only one pass; any other reinforcement goes through the
            // two-mat path.
            if (parameters.Reinforcement is SingleMatReinforcement)
                return SingleMatDesign(plates, parameters, possibleSets, progress, cancel);
            var top = TopMatDesign(plates, parameters, possibleSets, progress, cancel);
            // With no acceptable top mat there is no complete design, so the result carries no
            // reinforcement. The bottom pass runs only when alwaysCheckBothMats is set, so its
            // trials can still be reported, and it starts from the original parameters rather than
            // from a chosen top mat.
            if (top.Reinforcement == null)
            {
                var bottomTrials = alwaysCheckBothMats
                    ? BottomMatDesign(plates, parameters, possibleSets, progress, cancel).SingleMatDetails
                    : null;
                return new SlabDesignResult(null, null, top.SingleMatDetails, bottomTrials);
            }
            // The bottom pass starts from parameters that hold the chosen top mat, so each bottom
            // candidate keeps that top mat and the returned reinforcement has both mats.
            var bottom = BottomMatDesign(plates, parameters.WithReinforcement(top.Reinforcement), possibleSets, progress, cancel);
            return new SlabDesignResult(bottom.Reinforcement, null, top.SingleMatDetails, bottom.SingleMatDetails);
        }

        static SlabDesignResult SingleMatDesign(IEnumerable<Tuple<DesignPlate, PlateDemandSet>> plates, ConcreteSlabParameters parameters,
            OptimizationSets possibleSets, TaskProgress progress, CancellationToken cancel)
        {
            // The candidates are put in a list so their count can be shown in the progress
            // message.
            var sequence = SequenceOne(parameters.Reinforcement as SingleMatReinforcement, possibleSets).ToList();
            UpdateProgress(progress, "Optimizing single mat.", sequence.Count);
            return InternalDesignReinforcement(plates, parameters, sequence, (x, y, z) => GetProcess(x, y, z, cancel), cancel);
        }

        static SlabDesignResult TopMatDesign(IEnumerable<Tuple<DesignPlate, PlateDemandSet>> plates, ConcreteSlabParameters parameters,
            OptimizationSets possibleSets, TaskProgress progress, CancellationToken cancel)
        {
            var sequence = SequenceTop(parameters.Reinforcement as TwoMatReinforcement, possibleSets).ToList();
            UpdateProgress(progress, "Optimizing top mat.", sequence.Count);
            // This pass removes negative bending checks from each check process; the bottom pass
            // removes positive bending checks instead.
            return InternalDesignReinforcement(plates, parameters, sequence,
                (x, y, z) => GetProcess(x, y, z, cancel).WithoutNegativeBending(), cancel);
        }

        static SlabDesignResult BottomMatDesign(IEnumerable<Tuple<DesignPlate, PlateDemandSet>> plates, ConcreteSlabParameters parameters,
            OptimizationSets possibleSets, TaskProgress progress, CancellationToken cancel)
        {
            var sequence = SequenceBottom(parameters.Reinforcement as TwoMatReinforcement, possibleSets).ToList();
            UpdateProgress(progress, "Optimizing bottom mat.", sequence.Count);
            return InternalDesignReinforcement(plates, parameters, sequence,
                (x, y, z) => GetProcess(x, y, z, cancel).WithoutPositiveBending(), cancel);
        }

        static SlabDesignResult InternalDesignReinforcement(
            IEnumerable<Tuple<DesignPlate, PlateDemandSet>> plates, ConcreteSlabParameters parameters,
            IEnumerable<ISlabReinforcement> sequence,
            Func<DesignPlate, ConcreteSlabParameters, PlateDemandSet, ConcreteSlabCheckProcess> getProcess,
            CancellationToken cancel)
        {
            // The pipeline is lazy. OrderBy computes TotalArea for every candidate, but the plate
            // checks run only for candidates reached up to the first acceptable trial. For
            // example, with candidates of area 0.6, 0.8 and 1.0 where 0.8 is the first to pass,
            // the 1.0 candidate is never checked and trials holds two entries.
            var trials = sequence.Select(reinf => parameters.WithReinforcement(reinf))
                .OrderBy(param => TotalArea(param.Reinforcement))
                .Select(current =>
                {
                    // Every plate is checked against the same candidate. Cancellation is tested as
                    // each plate's result passes through, null results are skipped, and the
                    // governing check is the maximum by DesignCheckComparer.
                    var check = plates.Select(plate => getProcess(plate.Item1, current, plate.Item2)
                                                        .CalculateUnityChecks())
                                        .TeeSequence(cancel.ThrowIfCancellationRequested)
                                        .Where(r => r != null)
                                        .Max<PlateCheck>(DesignCheckComparer.Instance);
                    return new ReinforcementTrial(current.Reinforcement, check, current.UnitySuccessLimit);
                })
                .TakeUntilInclusive(trial => trial.Acceptable)
                .ToArray();
            // Only the final trial can be acceptable, so this is the smallest-area passing
            // candidate, or null when none passed.
            var best = trials.LastOrDefault(t => t.Acceptable);
            return new SlabDesignResult(best?.Reinforcement, trials, null, null);
        }

        static void UpdateProgress(TaskProgress progress, string preface, int count)
        {
            // A task is started only if none is open, so the top and bottom passes share one
            // progress task.
            if (!progress.IsOpen)
                progress.StartNew("optimizing reinforcement");
            progress.Cycle = true;
            // For example, a top pass with 12 candidates shows "Optimizing top mat. Searching
            // through 12 cross-sections."
            progress.ProgressMessage = string.Format("{0} Searching through {1} cross-sections.", preface, count);
        }

        static double TotalArea(ISlabReinforcement reinf)
        {
            // Sums AreaPerInch of the bars for both moment signs, -1 and 1, in both X and Y, which
            // is four bar sets in all; four sets of 0.2 each give 0.8.
            return new[] { -1d, 1d }.Enumerate().SelectMany(mu => new[] { true, false }.Enumerate().Select(isX => reinf.GetBars(mu, isX))).Sum(bars => bars.AreaPerInch);
        }

        static ConcreteSlabCheckProcess GetProcess(DesignPlate plate, ConcreteSlabParameters parameters, PlateDemandSet demands,
            CancellationToken cancel)
        {
            // Shear checks and force warnings are turned off for every check run during the
            // search.
            return new ConcreteSlabCheckProcess(plate, parameters, demands, cancel).WithoutShear().WithoutForceWarning();
        }

        static IEnumerable<ISlabReinforcement> SequenceOne(SingleMatReinforcement initial, OptimizationSets possibleSets)
        {
            // Each candidate replaces both bar sets of the mat and keeps the rest of the initial
            // reinforcement.
            return SequenceMat(possibleSets.SingleX, possibleSets.SingleY, (xSet, ySet) => initial.WithMat(initial.Mat.WithXBars(xSet).WithYBars(ySet)));
        }

        static IEnumerable<ISlabReinforcement> SequenceTop(TwoMatReinforcement initial, OptimizationSets possibleSets)
        {
            return SequenceMat(possibleSets.TopX, possibleSets.TopY, (xSet, ySet) => initial.WithTopMat(initial.Top.WithXBars(xSet).WithYBars(ySet)));
        }

        static IEnumerable<ISlabReinforcement> SequenceBottom(TwoMatReinforcement initial, OptimizationSets possibleSets)
        {
            return SequenceMat(possibleSets.BottomX, possibleSets.BottomY, (xSet, ySet) => initial.WithBottomMat(initial.Bottom.WithXBars(xSet).WithYBars(ySet)));
        }

        static IEnumerable<ISlabReinforcement> SequenceMat(IEnumerable<SlabRebarSet> xBarSets, IEnumerable<SlabRebarSet> yBarSets,
            Func<SlabRebarSet, SlabRebarSet, ISlabReinforcement> setBars)
        {
            // Forms every X and Y pairing, with X as the outer loop: 3 X sets and 4 Y sets give 12
            // candidates. If either set is empty there are no candidates, so no trials and no
            // reinforcement.
            return xBarSets.SelectMany(xSet => yBarSets.Select(ySet => setBars(xSet, ySet)));
        }
    }

    /// <summary>
    /// Reports a minimum-steel check built with a null first base argument and the given unity; its
    /// three titles depend only on the moment sign and the bar direction.
    /// </summary>
    public class MinimumSteelCheckResult : CheckResult
    {
        private readonly bool isPositiveM;
        private readonly bool isXDirection;
        public bool IsPositiveM
        { get { return isPositiveM; } }
        public bool IsXDirection
        { get { return isXDirection; } }

        public MinimumSteelCheckResult(CheckUnity unity, bool isPositiveM, bool isXDirection) : base(null, unity)
        {
            this.isPositiveM = isPositiveM;
            this.isXDirection = isXDirection;
        }

        public override string CheckTitle
        {
            get
            {
                // For example, a negative moment in Y gives "-Y Minimum Steel".
                if (!IsPositiveM)
                    return IsXDirection ? "-X Minimum Steel" : "-Y Minimum Steel";
                else
                    return IsXDirection ? "+X Minimum Steel" : "+Y Minimum Steel";
            }
        }
        public override string DemandTitle
        {
            get
            {
                if (!IsPositiveM)
                    return IsXDirection ? "-X As Min. Req'd" : "-Y As Min. Req'd";
                else
                    return IsXDirection ? "+X As Min. Req'd" : "+Y As Min. Req'd";
            }
        }
        public override string CapacityTitle
        {
            get
            {
                if (!IsPositiveM)
                    return IsXDirection ? "-X As Provided" : "-Y As Provided";
                else
                    return IsXDirection ? "+X As Provided" : "+Y As Provided";
            }
        }
    }
}
