/*
 * Meshes the model from a copy of the input and then rebinds mesh plates to the live model nodes.
 * Work runs MeshController.RunMesher with progress and a cancellation callback. FixReferences is
 * asserted to run on the main thread. It walks each plate's referenced nodes and replaces every
 * one that has a non-negative ID with the node of that ID from data.Model.
 */
using IXRARIX.ConcreteBending.Data.LoadGeneration;
using IXRARIX.ConcreteBending.Data.Loads;
using IXRARIX.ConcreteBending.Data.Meshing;
using IXRARIX.ConcreteBending.Data.Results;
using IXRARIX.ConcreteBending.Data.Structure;
using IXRARIX.ConcreteBending.Data.Structure.Model;
using IXRARIX.Core.Pipeline;
using IXRARIX.Core.Utility;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace IXRARIX.ConcreteBending.Data.Pipeline
{
    class MeshingThread : BaseThread<MeshingInput, MeshingResult>
    {
        private static readonly MeshingThread gInstance = new MeshingThread();
        public static MeshingThread Instance => gInstance;

        private MeshingThread()
        {
        }


        protected override MeshingResult Work(MeshingInput copy,
            EventTaskProgress progress, CancellationToken token)
        {
            Action cancelCheck = () => token.ThrowIfCancellationRequested();
            Debugging.AssertObject(copy, "copy sent to MeshingThread.Work");

            var result = MeshController.RunMesher(copy, progress,  // mesher throws events
                cancelCheck);
            cancelCheck();
            return result;
        }

        protected override void FixReferences(MeshingResult result, MeshingInput data)
        {
            AssertMainThread();

            // Also skipped when the mesher produced no mesh.
            if (result != null && result.TaskInfo.Error == null && result.Mesh != null)
            {
                var nodeSource = data.Model.Nodes.ToDictionary(n => n.ID);
                // Plates are handled in parallel; each iteration writes only to its own plate and
                // only reads the node dictionary.
                Parallel.ForEach(result.Mesh.DataPlates, plate =>
                {
                    for (int iNode = 0; iNode < plate.NodeCount; iNode++)
                    {
                        var node = plate.ReferencedNode(iNode);

                        // Nodes with a negative ID keep their current reference. A node with ID 7
                        // is swapped for nodeSource[7], which throws if the model has no node 7.
                        if (node.ID > -1)
                        {
                            var memberNode = nodeSource[node.ID];
                            plate.ReferencedNode(iNode, memberNode);
                        }
                    }
                });
            }// if
        } // method

        protected override MeshingResult MakeFaultedTask(PipelineError error)
        {
            return new MeshingResult(error);
        } // method
    } //class
} // namespace
