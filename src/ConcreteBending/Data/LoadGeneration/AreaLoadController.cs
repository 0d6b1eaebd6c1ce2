/*
 * Turns a set of area loads into plate loads by running one AreaLoadGenerator per load in parallel
 * over a shared plate list. It reports progress, warnings and a summary through an optional
 * EventTaskProgress. A caller creates an AreaLoadController, may call SetProgress and SetCancel,
 * and then calls Generate with a LoadGenerationInput. Both setters must come before Generate,
 * because it reads the progress object and the token while it runs. Generate returns a
 * LoadGenerationResult that holds either the first generator error or every generated plate load,
 * each paired with its source Plate found by ID. The progress counters are instance fields that
 * Generate resets at the start of each call.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using IXRARIX.ConcreteBending.Data.Loads;
using IXRARIX.ConcreteBending.Data.Structure;
using IXRARIX.Core.Pipeline;
using IXRARIX.Core.Utility;
using IXRARIX.FEA.LoadGeneration;

namespace IXRARIX.ConcreteBending.Data.LoadGeneration
{
    internal class AreaLoadController
    {
        /// <summary>
        /// Null means no token was supplied, so CheckCancel does nothing and the parallel loop runs
        /// without a cancellation token.
        /// </summary>
        private CancellationToken? mCheckCancel;

        private EventTaskProgress mProgress;

        /// <summary>
        /// Running count of finished generators; IncrementProgress divides it by mTotalLoads, which
        /// StartProgress sets, to get the fraction shown.
        /// </summary>
        private int mLoadsFinished;
        private int mTotalLoads;

        internal AreaLoadController()
        {
            mCheckCancel = default( CancellationToken? );
            mProgress = null;
            mLoadsFinished = 0;
            mTotalLoads = 0;
        }

        /// <summary>
        /// If cancellation is requested, OperationCanceledException propagates out of this method.
        /// Errors are checked only after the loop ends, so the result carries the first error in
        /// input order, not the first one to happen in time.
        /// </summary>
        internal LoadGenerationResult Generate( LoadGenerationInput input )
        {
            // There is one generator per area load, with no in-plane tolerance and the input
            // criteria. The list follows the order of input.Loads, which fixes the order of errors
            // and of the resulting plate loads.
            var analyzers = input.Loads
                                 .Select( a => new AreaLoadGenerator<AreaLoad, IDLine, IDPlate>( a, inPlaneTolerance: null, criteria: input.Criteria ) )
                                 .ToList();

            StartProgress( analyzers.Count );

            // Plates are wrapped once as IDPlate carrying each plate's ID, and this one immutable
            // list is shared by all generators running at the same time.
            var safePlates = input.Plates.Select( p => new IDPlate( p, p.ID ) ).ToImmutableList();
            var locker = new object();

            var options = new ParallelOptions();

            if ( mCheckCancel.HasValue )
                options.CancellationToken = mCheckCancel.Value;

            // The localInit gives each worker thread a counter starting at 0. The body adds one
            // for each generator the thread finishes, and the localFinally adds the thread's total
            // to the progress. For example, 4 loads split 3 and 1 across two threads report 3 of 4
            // (0.75) and then 4 of 4 (1.0), in whichever order the threads finish.
            Parallel.ForEach( analyzers, options, () => 0, ( worker, loop,
                                                          subtotal ) =>
            {
                // Throws before a generator starts if cancellation was requested, which ends the
                // whole loop.
                CheckCancel();

                // checkStopFlag lets the generator poll the same token while it works. A false
                // return calls Stop, so no more generators are started, although ones already
                // running finish.
                if ( !worker.GenerateLoads( safePlates,
                                      Enumerable.Empty<IDLine>(),
                                      Performance.Normal,
                                      checkStopFlag: () => CheckCancel() ) )
                    loop.Stop();

                return subtotal + 1;
            }, finalResult =>
            {
                // Several threads can finish at once, and the counter update in IncrementProgress
                // is a read and a write, so the lock serializes it.
                lock ( locker )
                {
                    IncrementProgress( finalResult );
                }
            } );

            // Only the first generator in list order that has errors is used, and only its first
            // recorded error.
            var firstError = analyzers.FirstOrDefault( w => w.Errors.Count() > 0 );
            if ( firstError != null )
            {
                return new LoadGenerationResult( firstError.Errors[0] );
            }


            // ToDictionary throws if two plates share an ID, and BuildFinalLoads throws if a
            // generated load names a PlateID that is not in this map.
            var plateLookup = input.Plates.ToDictionary( p => p.ID );

            // Plate loads are flattened in generator order, with each generator's loads kept in
            // the order it produced them.
            var pLoads = analyzers.SelectMany( g => BuildFinalLoads( g, plateLookup ) ).ToList();

            // log warnings
            LogWarnings( analyzers.SelectMany( g => g.Warnings ) );

            // results to log
            SummaryLogMessage( pLoads.Count );

            CloseProgress();

            return new LoadGenerationResult(pLoads);
        }

        /// <summary>
        /// Pairs each raw plate load with the original Plate rather than the IDPlate wrapper.
        /// ToList runs the lookups here instead of deferring them.
        /// </summary>
        private IEnumerable<GeneratedPlateLoad> BuildFinalLoads( AreaLoadGenerator<AreaLoad, IDLine, IDPlate> generator,
                                                                 Dictionary<int, Plate> plateLookup )
        {
            return generator.PlateLoads.Select( l => new GeneratedPlateLoad( plateLookup[l.PlateID], l ) ).ToList();
        }

        private string NextLoadName( AreaLoad load, int count )
        {
            return string.Format( "{0}Load{1}", load.Name, count );
        }

        internal void SetProgress( EventTaskProgress progress )
        {
            mProgress = progress;
        }

        internal void SetCancel( CancellationToken cancel )
        {
            mCheckCancel = cancel;
        }


        /// <summary>
        /// Resets the counters for this run before any worker reports, and starts the progress task
        /// at 0 even when there are no loads.
        /// </summary>
        private void StartProgress( int totalToGenerate )
        {
            mLoadsFinished = 0;
            mTotalLoads = totalToGenerate;

            if ( mProgress != null )
            {
                const string task = "Calculating Area Loads";

                mProgress.StartNew( task );
                mProgress.ReportProgress( task, 0.0 );
            }
        }

        private void CloseProgress()
        {
            if ( mProgress != null )
            {
                mProgress.Reset();
            }
        }

        private void IncrementProgress( int done )
        {
            mLoadsFinished += done;

            if ( mProgress != null && mTotalLoads > 0 )
            {
                // The cast to double stops the fraction from truncating to 0, and the mTotalLoads
                // > 0 check above avoids dividing by zero when the input has no loads.
                var percent = (double) mLoadsFinished / mTotalLoads;
                var label = string.Format( "Calculating Area Loads: {0} of {1}", mLoadsFinished,
                                           mTotalLoads );

                mProgress.ReportProgress( label, percent );
            }
        }

        private void LogWarnings( IEnumerable<string> warnings )
        {
            if ( mProgress != null )
            {
                foreach ( var warning in warnings )
                {
                    // LogMessage is set once for each warning, in generator order.
                    mProgress.LogMessage = warning;
                }
            }
        }

        private void SummaryLogMessage( int gPlateLoads )
        {
            if ( mProgress != null )
            {
                // The area load count reported is mTotalLoads, the number set in StartProgress,
                // not the running count built up by IncrementProgress.
                mProgress.LogMessage = String.Format( "Finished generating {0} area loads",
                                                      mTotalLoads );
                mProgress.LogMessage = String.Format( "Generated {0} plate loads", gPlateLoads );
            }
        }

        /// <summary>
        /// ThrowIfCancellationRequested raises OperationCanceledException. It is called both from
        /// the loop body and from inside each generator through checkStopFlag.
        /// </summary>
        private void CheckCancel()
        {
            if ( mCheckCancel.HasValue )
                mCheckCancel.Value.ThrowIfCancellationRequested();
        }
    }

    /// <summary>
    /// Bundle handed to Generate. The constructor copies loads and plates into lists, so lazy
    /// sequences are enumerated only once and later changes to the source collections do not change
    /// what is generated.
    /// </summary>
    internal class LoadGenerationInput
    {
        private readonly IEnumerable<AreaLoad> mLoads;
        private readonly IEnumerable<Plate> mPlates;

        private readonly Criteria mCriteria;

        internal LoadGenerationInput( IEnumerable<AreaLoad> loads, IEnumerable<Plate> plates, Criteria criteria )
        {
            Debugging.AssertObject( loads, "loads sent to LoadGenerationInput" );
            Debugging.AssertObject( plates, "plates to LoadGenerationInput" );

            mLoads = loads.ToList();
            mPlates = plates.ToList();

            mCriteria = criteria;
        }


        public IEnumerable<AreaLoad> Loads
        {
            get { return mLoads; }
        }

        public IEnumerable<Plate> Plates
        {
            get { return mPlates; }
        }

        public Criteria Criteria
        {
            get { return mCriteria; }
        }
    }

    /// <summary>
    /// Pipeline result for load generation: either an error with no plate loads, or a list of plate
    /// loads with the default TaskInfo.
    /// </summary>
    internal class LoadGenerationResult : IPipelineResult
    {
        private readonly TaskInfo mTaskInfo;
        private readonly IReadOnlyList<GeneratedPlateLoad> mPlateLoads;

        public TaskInfo TaskInfo
        {
            get { return mTaskInfo; }
        }


        public IReadOnlyList<GeneratedPlateLoad> PlateLoads
        {
            get { return mPlateLoads; }
        }

        /// <summary>
        /// A plain message is wrapped in a PipelineError; Generate uses this constructor for the
        /// first generator error.
        /// </summary>
        public LoadGenerationResult( string error ) : this( new PipelineError( error ) )
        {
        }

        public LoadGenerationResult( PipelineError error )
        {
            Debugging.AssertObject( error, "error sent to LoadGenerationResult" );

            mTaskInfo = new TaskInfo( error );
            mPlateLoads = ImmutableList<GeneratedPlateLoad>.Empty;
        }

        public LoadGenerationResult( IEnumerable<GeneratedPlateLoad> plateLoads )
        {
            Debugging.AssertObject( plateLoads, "plateLoads sent to LoadGenerationResult" );

            mTaskInfo = TaskInfo.Default;
            mPlateLoads = plateLoads.ToImmutableList();
        }

        /// <summary>
        /// WithLog uses this to return a copy with the log attached, sharing the same immutable
        /// plate load list.
        /// </summary>
        private LoadGenerationResult( LoadGenerationResult other, PipelineLog log )
        {
            mTaskInfo = other.TaskInfo.WithLog( log );
            mPlateLoads = other.PlateLoads;
        }
        IPipelineResult IPipelineResult.WithLog( PipelineLog log )
        {
            return new LoadGenerationResult( this, log );
        }
    }
}
