/*
 * Meshes members as one shared pipeline worker, whose instance the static constructor creates
 * before first use. Work passes straight through to MemberMesher.DoWork with no cancellation check
 * of its own, faults become a MemberMeshResult carrying the error, and results need no reference
 * fixing.
 */
using System.Threading;
using IXRARIX.Core.Engineering.MemberMesh;
using IXRARIX.Core.Utility;
using IXRARIX.Core.Pipeline;

namespace IXRARIX.VisualAnalysis.Data.Pipeline
{
	internal class MemberMeshingThread : IXRARIX.Core.Pipeline.BaseThread<MemberMeshInput,MemberMeshResult>
	{
		static MemberMeshingThread() { mInstance = new MemberMeshingThread(); }
		private static MemberMeshingThread mInstance;
		public static MemberMeshingThread Instance { get { return mInstance; } }
		private MemberMeshingThread() { }
		protected override MemberMeshResult Work(MemberMeshInput copy, EventTaskProgress taskProgress, CancellationToken checkCancel)
		{
			return MemberMesher.DoWork(copy, taskProgress, checkCancel);
		}
		protected override MemberMeshResult MakeFaultedTask(PipelineError error)
		{
			return new MemberMeshResult(error);
		}
		protected override void FixReferences(MemberMeshResult result, MemberMeshInput data)
		{
		}
	}
}
