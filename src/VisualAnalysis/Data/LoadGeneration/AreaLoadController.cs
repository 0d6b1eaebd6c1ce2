/*
 * Turns each area load in a model into member and plate loads by running one generator per area
 * load in parallel. Generate validates the areas and checks the license level. It then filters
 * members and plates and runs the generators under a shared cancellation token and progress
 * reporter. An error from any generator makes the whole result a failure; otherwise every
 * generator's loads and warnings are merged into one result. StartProgress resets the progress
 * counters at the start of each run.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using IXRARIX.VisualAnalysis.Data.Loads;
using System.Windows;
using IXRARIX.VisualAnalysis.Data.Structure;
using IXRARIX.Core.Engineering;
using IXRARIX.FEA;
using IXRARIX.FEA.LoadGeneration;
using IXRARIX.Core.Licensing;
using IXRARIX.Core.Pipeline;
using IXRARIX.Core.Utility;

namespace IXRARIX.VisualAnalysis.Data.LoadGeneration
{
	// License: Two-D pricing level is not authorized to have area loads generated
	internal class AreaLoadController
	{
		/// <summary>
		/// Checked before each area and passed into each generator, so cancellation surfaces as an
		/// OperationCanceledException, not as an error result.
		/// </summary>
		private CancellationToken mCheckCancel;
		private EventTaskProgress mProgress;
		/// <summary>
		/// Counts finished generators and changes only under the lock in Generate's loop finaliser,
		/// so threads never race on it.
		/// </summary>
		private int mLoadsFinished;
		private int mTotalLoads;

		internal AreaLoadController(CancellationToken cancel, EventTaskProgress progress)
		{
			mCheckCancel = cancel;
			mProgress = progress;
			mLoadsFinished = 0;
			mTotalLoads = 0;
		}

		internal LoadGenerationResult Generate(LoadGenerationInput input)
		{
			// A non-null string means the model's areas are invalid, and no loads are attempted.
			string errors = input.Model.ValidateAreas();
			if (errors != null)
			{
				return new LoadGenerationResult(new PipelineError(errors));
			}

			Performance level = PerformanceLevel(input.Criteria);

			List<AreaLoadGenerator<AreaLoad, IDLine, IDPlate>> generators =
 input.Loads.Select(a => new AreaLoadGenerator<AreaLoad, IDLine, IDPlate>(a, input.Criteria.NodalTolerance, input.Criteria)).ToList();

			// Progress starts before the license check, so a refused run has already reported
			// "Calculating Area Loads" at zero.
			StartProgress(generators.Count);

			// Refusal happens only when there is at least one area load, so an empty load list
			// passes at any license level.
			if (generators.Any() && LicenseeInformation.VALevel == ProductLevel.TwoDDesign)
				return new LoadGenerationResult(new PipelineError("Load generation is not available at your license level."));

			// Only members with normal one-way action and plates that are not membrane-only take
			// area load; the bracing flag lets HandleBraces drop braces per area.
			var safeMembers = input.Members.Where(m => m.Action == OneWayAction.Normal).Select(l => new IDLine(l, l.ID, l.Name, l.FramingType == Framing.Bracing)).ToImmutableList();
			var safePlates = input.Plates.Where(p => !p.MembraneOnly).Select(p => new IDPlate(p, p.ID)).ToImmutableList();

			ParallelOptions options = new ParallelOptions();
			options.CancellationToken = mCheckCancel;
			// Uses about two thirds of the cores and never fewer than one thread: 4 cores give 8/3
			// = 2 threads, while 1 core gives 2/3 = 0, which is raised to 1.
			options.MaxDegreeOfParallelism = Math.Max(1, 2 * Environment.ProcessorCount / 3);

			var locker = new object();
			// Each thread counts its finished areas in a local subtotal and adds it to progress
			// once, when its share of the loop ends, so progress advances in chunks.
			Parallel.ForEach
			(
				generators,
				options,
				() => 0,
				(worker, loop, subtotal) =>
				{
					CheckCancel();

					ImmutableList<IDLine> safeMembersPerArea = HandleBraces(safeMembers, worker.Load.Area);

					// A false return stops further areas from starting, and that generator's
					// Errors are read after the loop.
					if (!worker.GenerateLoads(safePlates, safeMembersPerArea, level, CheckCancel))
						loop.Stop();
					return subtotal + 1;
				},
				finalResult => { lock (locker) IncrementProgress(finalResult); }
			);

			// Errors are pooled across all generators, so one failing area fails the whole run and
			// no partial loads are returned.
			var finalResults = generators.SelectMany(w => w.Errors).Where(e => e != null).ToList();
			if (finalResults.Any())
				return new LoadGenerationResult(new PipelineError("Load Generation Failed", finalResults, null));

			var gMemberLoads = generators.SelectMany(g => g.MemberLoads).ToImmutableArray();
			var gPlateLoads = generators.SelectMany(g => g.PlateLoads).ToImmutableArray();
			SummaryLogMessage(gMemberLoads.Length, gPlateLoads.Length);
			// Carries the largest MaxMissing over all generators, or zero when there are none.
			return new LoadGenerationResult(gMemberLoads, gPlateLoads, generators.SelectMany(g => g.Warnings), generators.MaxOrZero(g => g.MaxMissing));
		}

		/// <summary>
		/// Any option other than Fast, Normal or Academic falls back to Auto.
		/// </summary>
		private static Performance PerformanceLevel(VACriteria criteria)
		{
			switch (criteria.Performance)
			{
				case IXRARIX.FEA.PerformanceOption.Fast:
					return Performance.Fast;
				case IXRARIX.FEA.PerformanceOption.Normal:
					return Performance.Normal;
				case IXRARIX.FEA.PerformanceOption.Academic:
					return Performance.Academic;
			}

			return Performance.Auto;
		}

		/// <summary>
		/// The shared list is returned as-is when the area loads braces or no member is a brace;
		/// only otherwise is a filtered copy built.
		/// </summary>
		private static ImmutableList<IDLine> HandleBraces(ImmutableList<IDLine> safeMembers, Area area)
		{
			if (area.LoadBraces || !safeMembers.Any(m => m.IsBrace))
				return safeMembers;

			return safeMembers.Where(m => !m.IsBrace).ToImmutableList();
		}

		private void StartProgress(int totalToGenerate)
		{
			mLoadsFinished = 0;
			mTotalLoads = totalToGenerate;
			if (mProgress != null)
			{
				mProgress.ReportProgress("Calculating Area Loads", 0);
			}
		}

		private void IncrementProgress(int done)
		{
			mLoadsFinished += done;
			// The zero-total guard avoids dividing by zero; for example, 3 of 12 done reports
			// 0.25.
			if (mProgress != null && mTotalLoads > 0)
			{
				double newValue = mLoadsFinished / (double)mTotalLoads;
				string message = string.Format("Calculating Area Loads: {0} of {1}", mLoadsFinished, mTotalLoads);
				mProgress.ReportProgress(message, newValue);
			}
		}

		private void SummaryLogMessage(int gMemberLoads, int gPlateLoads)
		{
			if (mProgress != null)
			{
				// Logs the number of area loads started, then logs the member and plate load
				// counts as a second message.
				string message = string.Format("Finished generating {0} area loads", mTotalLoads);
				mProgress.LogMessage = message;
				message = string.Format("Generated {0} member loads and {1} plate loads", gMemberLoads, gPlateLoads);
				mProgress.LogMessage = message;
			}
		}

		private void CheckCancel()
		{
			mCheckCancel.ThrowIfCancellationRequested();
		}
	}
}
