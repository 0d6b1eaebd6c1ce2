/*
 * Pipeline result for meshing that holds either an error with no mesh, or a mesh together with
 * warnings; both are wrapped in TaskInfo. WithLog builds a new result that shares the mesh and
 * carries a TaskInfo with the log attached, and leaves this instance unchanged.
 */
using System.Collections.Generic;
using IXRARIX.Core.Pipeline;
using IXRARIX.Core.Utility;

namespace IXRARIX.ConcreteBending.Data.Meshing
{
	public class MeshingResult : IPipelineResult
	{
		private readonly TaskInfo mTaskInfo;
		private readonly MeshData mMesh;

		public TaskInfo TaskInfo => mTaskInfo;

		public MeshData Mesh => mMesh;

		public MeshingResult(PipelineError error)
		{
			Debugging.AssertObject(error, "error sent to MeshingResult");
			mTaskInfo = new TaskInfo(error);
			// Mesh stays null on every error result, so only results built from a MeshData carry a
			// mesh.
			mMesh = null;
		}

		public MeshingResult(string error) : this(new PipelineError(error))
		{
		}

		public MeshingResult(MeshData mesh, IEnumerable<string> warnings)
		{
			Debugging.AssertObject(mesh, "mesh sent to MeshingResult");
			mTaskInfo = new TaskInfo(warnings);
			mMesh = mesh;
		}

		private MeshingResult(MeshingResult other, PipelineLog log)
		{
			mTaskInfo = other.TaskInfo.WithLog(log);
			mMesh = other.Mesh;
		}

		IPipelineResult IPipelineResult.WithLog(PipelineLog log)
		{
			return new MeshingResult(this, log);
		}
	}
}
