/*
 * Meshes members by handing a copy of the input, the progress reporter and the cancellation token
 * to MemberMesher.DoWork. Its result is returned as is, with no reference rebinding, and a faulted
 * run yields a MemberMeshResult built from the error.
 */
using IXRARIX.Core.Engineering.MemberMesh;
using IXRARIX.Core.Pipeline;
using IXRARIX.Core.Utility;
using System.Threading;

namespace IXRARIX.ConcreteBending.Data.Pipeline
{
    class MemberMeshingThread : BaseThread<MemberMeshInput, MemberMeshResult>
    {
        private static readonly MemberMeshingThread mInstance = new MemberMeshingThread();
        public static MemberMeshingThread Instance => mInstance;


        private MemberMeshingThread() { }


        protected override MemberMeshResult Work(MemberMeshInput copy, 
            EventTaskProgress taskProgress, 
            CancellationToken checkCancel)
        {
            var result = MemberMesher.DoWork(copy, taskProgress, checkCancel);

            // Throws if cancellation came after meshing finished, so that result is not returned.
            checkCancel.ThrowIfCancellationRequested();
            return result;
        }

        protected override MemberMeshResult MakeFaultedTask(PipelineError error)
        {
            return new MemberMeshResult(error);
        }

        protected override void FixReferences(MemberMeshResult result, MemberMeshInput data)
        {
            // Do nothing
        }
    } // class
} // namespace
