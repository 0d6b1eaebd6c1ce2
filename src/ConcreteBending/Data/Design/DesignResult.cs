/*
 * Holds the outcome of a design run, which is either an error kept in TaskInfo with empty result
 * lists or the beam, plate and punching checks frozen into immutable arrays. WithLog returns a
 * copy with a log attached that shares the same lists. The unity properties reduce each group of
 * checks to its largest ratio, and WorstUnity combines them into one value.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using IXRARIX.ConcreteBending.Data.Design.Plates;
using IXRARIX.Core.Pipeline;
using IXRARIX.Core.Utility;
using IXRARIX.Design.Members;
using IXRARIX.Design.Members.Results;
using IXRARIX.Design.Plates.Concrete.SlabDesign.Punching;

namespace IXRARIX.ConcreteBending.Data.Design
{
    internal class DesignResult : IPipelineResult
    {
        public TaskInfo TaskInfo { get; }
        public IReadOnlyList<MemberCheck> MemberResults { get; }
        public IReadOnlyList<PlateDesign> MeshResults { get; }
        public IReadOnlyList<PunchingCheck> PunchingResults { get; }

        /// <summary>
        /// Wraps the message in a PipelineError and uses the error constructor.
        /// </summary>
        public DesignResult( string error ) : this( new PipelineError( error ) )
        {
        }

        /// <summary>
        /// The lists are set to empty rather than null, so callers can enumerate them and the unity
        /// properties return 0.
        /// </summary>
        public DesignResult( PipelineError error )
        {
            Debugging.AssertObject( error, "error sent to DesignResult" );
            TaskInfo = new TaskInfo( error );
            MemberResults = ImmutableList<MemberCheck>.Empty;
            MeshResults = ImmutableList<PlateDesign>.Empty;
            PunchingResults = ImmutableList <PunchingCheck>.Empty;
        }

        /// <summary>
        /// ToImmutableArray enumerates each input once here, so a lazy sequence such as the
        /// punching results is evaluated at construction and never again.
        /// </summary>
        public DesignResult( IEnumerable<MemberCheck> beamResults, IEnumerable<PlateDesign> meshResults,
            IEnumerable<PunchingCheck> punchingResults )
        {
            Debugging.AssertObject( beamResults, "no error but null result cases in DesignResult" );
            Debugging.AssertObject( meshResults, "no error but null result cases in DesignResult" );
            Debugging.AssertObject( punchingResults, "no error but null punbching results in DesignResult" );
            TaskInfo = TaskInfo.Default;
            MemberResults = beamResults.ToImmutableArray( );
            MeshResults = meshResults.ToImmutableArray( );
            PunchingResults = punchingResults.ToImmutableArray( );
        }

        /// <summary>
        /// Used only by WithLog; the immutable lists are shared with the source instance and only
        /// TaskInfo changes.
        /// </summary>
        private DesignResult( DesignResult other, PipelineLog log )
        {
            TaskInfo = other.TaskInfo.WithLog( log );
            MemberResults = other.MemberResults;
            MeshResults = other.MeshResults;
            PunchingResults = other.PunchingResults;
        }

        IPipelineResult IPipelineResult.WithLog( PipelineLog log ) => new DesignResult( this, log );

        /// <summary>
        /// An error result always reports 10. Otherwise this is the largest of the plate, beam and
        /// punching unities, each 0 when its group has no checks.
        /// </summary>
        public double WorstUnity =>
            TaskInfo.Error != null
                ? 10
                : MoreLinq.Enumerate(
                        PlateUnity,
                        BeamUnity,
                        PunchingUnity )
                    .Max();

        /// <summary>
        /// Takes the larger of the plate flexure and plate shear maxima.
        /// </summary>
        public double PlateUnity => Math.Max( PlateFlexureUnity, PlateShearUnity );

        /// <summary>
        /// Pools the flexure checks of every plate, so plates with unities [0.8, 0.95] and [1.1]
        /// give 1.1.
        /// </summary>
        public double PlateFlexureUnity =>
            FlatUnity(MeshResults, p => p.FlexureChecks, c => c.Unity);

        public double PlateShearUnity =>
            FlatUnity( MeshResults, p => p.ShearChecks, c => c.Unity );

        public double BeamUnity => MaxUnity( MemberResults, r => r.WorstUnity );
        public double PunchingUnity => MaxUnity( PunchingResults, r => r.WorstCaseUnity );
        
        /// <summary>
        /// Null checks are skipped, and an empty or all-null sequence yields 0, the value passed to
        /// MaxOrValue.
        /// </summary>
        private static double MaxUnity<T>( IEnumerable<T> checks, Func<T, double> unitySelector )
            => checks
                .Where (r => r != null)
                .MaxOrValue( unitySelector, 0 );

        /// <summary>
        /// Null parents are removed and their children are flattened into one sequence. Map then
        /// hands that whole sequence to MaxUnity, which also drops null children.
        /// </summary>
        private static double FlatUnity<TP, TC>( IEnumerable<TP> parents, Func<TP, IEnumerable<TC>> flattener, Func<TC, double> unitySelector )
         =>  parents.Where(p => p != null)
            .SelectMany( flattener )
            .Map( checks => MaxUnity( checks, unitySelector ) );
    }
}
