/*
 * Runs the structure mesher as one shared pipeline worker, then reconnects the mesh to the live
 * model. Work passes cancellation to MeshController as an action and checks it once more
 * afterwards. FixReferences is asserted to run on the main thread and, for successful meshes only,
 * swaps the plates' node references for the model's own node objects.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using IXRARIX.Core.Pipeline;
using IXRARIX.Core.Utility;
using IXRARIX.VisualAnalysis.Data.Meshing;
using IXRARIX.VisualAnalysis.Data.Structure;

namespace IXRARIX.VisualAnalysis.Data.Pipeline
{
	internal class MeshingThread : IXRARIX.Core.Pipeline.BaseThread<MeshingInput, MeshingResult>
	{
		private static MeshingThread mInstance;
		public static MeshingThread Instance
		{
			get
			{
				if (mInstance == null)
					mInstance = new MeshingThread();
				return mInstance;
			}
		}
		private MeshingThread() { }

		protected override MeshingResult Work(MeshingInput copy, EventTaskProgress progress, CancellationToken token)
		{
			Debugging.AssertObject(copy, "copy sent to DoMeshingWork");
			Action checkCancel = () => token.ThrowIfCancellationRequested();
			var result = MeshController.RunMesher(copy, progress, checkCancel);
			checkCancel();
			return result;
		}
		protected override void FixReferences(MeshingResult result, MeshingInput data)
		{
			AssertMainThread();
			if (result != null && result.TaskInfo.Error == null && result.Mesh != null)
			{
				// Model node IDs must be unique or ToDictionary throws; plates are then updated in
				// parallel, and the dictionary is only read inside the loop.
				var nodeSource = data.Model.Nodes.ToDictionary(n => n.ID);
				Parallel.ForEach<MeshedPlate>(result.Mesh.DataPlates, plate =>
				{
					for (int i = 0; i < plate.NodeCount; i++)
					{
						var node = plate.ReferencedNode(i);
						// References with ID -1 or lower are left unchanged, and any other ID must
						// exist in the model or the lookup throws.
						if (node.ID > -1)
						{
							var source = nodeSource[node.ID];
							plate.ReferencedNode(i, source);
						}
					}
				});
			}
		}
		protected override MeshingResult MakeFaultedTask(PipelineError error)
		{
			return new MeshingResult(error);
		}
	}
}
