/*
 * Carries the outcome of a meshing step as task info plus an optional mesh. A success holds the
 * mesh with default task info; a failure holds no mesh and task info built from the error. The
 * parameterless constructor gives default task info and no mesh.
 */
using IXRARIX.Core.Pipeline;
using IXRARIX.Core.Utility;

namespace IXRARIX.VisualAnalysis.Data.Meshing
{
    public class MeshingResult : IPipelineResult
    {
		private readonly MeshData mMesh;
		private readonly TaskInfo mTaskInfo;

        public MeshData Mesh
        {
            get { return mMesh; }
        }

        public TaskInfo TaskInfo
        {
            get { return mTaskInfo; }
        }

        /// <summary>
        /// Returns a new result with the same mesh and the log added to its task info, leaving this
        /// one unchanged.
        /// </summary>
        IPipelineResult IPipelineResult.WithLog(PipelineLog log)
        {
			return new MeshingResult(this, log);
        }

        public MeshingResult()
        {
			mTaskInfo = TaskInfo.Default;
            mMesh = null;
        }

        public MeshingResult( PipelineError error )
        {
            Debugging.AssertObject( error, "error sent to MeshingResult" );
			mTaskInfo = new TaskInfo(error);
            mMesh = null;
        }

        /// <summary>
        /// A plain message is wrapped in a PipelineError and handled as an error result.
        /// </summary>
        public MeshingResult( string error ) : this( new PipelineError( error ) )
        {
        }

        public MeshingResult( MeshData mesh )
        {
            Debugging.AssertObject( mesh, "mesh sent to MeshingResult" );
			mTaskInfo = TaskInfo.Default;
            mMesh = mesh;
        }

        private MeshingResult( MeshingResult toCopy, PipelineLog log )
        {
			mTaskInfo = toCopy.TaskInfo.WithLog(log);
            mMesh = toCopy.Mesh;
        }
    }
}
