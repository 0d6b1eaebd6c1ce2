/*
 * Sorts design plates into design meshes and records every change in a History. Group builds a
 * Worker, which copies the input lists. It first groups the plates that are not MeshedPlate into
 * connected sets of plates that share nodes. AutoMeshPlates then runs three passes in a fixed
 * order. It removes plates that no longer fit their auto-group mesh, puts each unmeshed plate into
 * the first auto-group mesh that accepts it or into a new mesh, and drops auto-group meshes left
 * empty. Plates are moved through the meshes' own Add and Remove calls.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using IXRARIX.Core.Pipeline;
using IXRARIX.Core.Utility;
using IXRARIX.Data;
using IXRARIX.Design.Plates.Concrete;
using IXRARIX.VisualAnalysis.Data.Meshing;

namespace IXRARIX.VisualAnalysis.Data.Design
{
    public class AutoMesh
    {
        /// <summary>
        /// Takes a snapshot of the plates and existing meshes. ToList copies both sequences, so
        /// later changes to the caller's enumerables are not seen.
        /// </summary>
        public class Input
        {
            private readonly IReadOnlyList<DesignPlate> mPlates;
            private readonly IReadOnlyList<DesignMesh> mMeshes;

            public Input(IEnumerable<DesignPlate> plates, IEnumerable<DesignMesh> meshes)
            {
                Debugging.AssertObject(plates, "plates sent to AutoMesh.Input");
                Debugging.AssertObject(meshes, "existing meshes sent to AutoMesh.Input");

                mPlates = plates.ToList();
                mMeshes = meshes.ToList();
            }

            public IReadOnlyList<DesignPlate> Plates => mPlates;
            public IReadOnlyList<DesignMesh> Meshes => mMeshes;
        }

        /// <summary>
        /// Change log returned by Group. Plate moves within meshes that existed before the run go
        /// to ToRemove and ToAdd as (plate, mesh) pairs. Whole meshes created or emptied go to
        /// NewMeshes and EmptyMeshes.
        /// </summary>
        public class History : IPipelineResult
        {
            /// <summary>
            /// One shared instance. Replace and the Record methods mutate it like any other
            /// History.
            /// </summary>
            public static History Empty { get; } = new History();

            public History()
            {
                TaskInfo = TaskInfo.Default;

                EmptyMeshes = ImmutableList<DesignMesh>.Empty;
                NewMeshes = ImmutableList<DesignMesh>.Empty;
                ToRemove = ImmutableList<Tuple<DesignPlate, DesignMesh>>.Empty;
                ToAdd = ImmutableList<Tuple<DesignPlate, DesignMesh>>.Empty;
            }

            /// <summary>
            /// Starts with empty result lists and a TaskInfo built from the error.
            /// </summary>
            public History(PipelineError error) : this()
            {
                Debugging.AssertObject(error, "error sent to AutoMesh.History");
                TaskInfo = new TaskInfo(error);
            }

            /// <summary>
            /// Copies all five properties by reference. The immutable lists can be shared safely
            /// because Add returns a new list.
            /// </summary>
            public void Replace(History source)
            {
                Debugging.AssertObject(source, "source sent to AutoGroup.History.Replace");

                TaskInfo = source.TaskInfo;
                EmptyMeshes = source.EmptyMeshes;
                NewMeshes = source.NewMeshes;
                ToRemove = source.ToRemove;
                ToAdd = source.ToAdd;
            }

            /// <summary>
            /// Used only by WithLog. It copies toCopy and replaces the TaskInfo with one carrying
            /// the log, so the original History is left unchanged.
            /// </summary>
            private History(History toCopy, PipelineLog log) : this()
            {
                Replace(toCopy);
                TaskInfo = toCopy.TaskInfo.WithLog(log);
            }

            public void RecordRemove(DesignMesh mesh, DesignPlate plate)
            {
                Debugging.AssertObject(mesh, "mesh sent to AutoMesh.History.RecordRemove");
                Debugging.AssertObject(plate, "plate sent to AutoMesh.History.RecordRemove");

                ToRemove = ToRemove.Add(Tuple.Create(plate, mesh));
            }

            public void RecordAdd(DesignMesh mesh, DesignPlate plate)
            {
                Debugging.AssertObject(mesh, "mesh sent to AutoMesh.History.RecordAdd");
                Debugging.AssertObject(plate, "plate sent to AutoMesh.History.RecordAdd");

                ToAdd = ToAdd.Add(Tuple.Create(plate, mesh));
            }

            /// <summary>
            /// This overload and the one below log whole meshes rather than (plate, mesh) pairs.
            /// </summary>
            public void RecordRemove(DesignMesh mesh)
            {
                Debugging.AssertObject(mesh, "mesh sent to AutoMesh.History.RecordRemove");

                EmptyMeshes = EmptyMeshes.Add(mesh);
            }

            public void RecordAdd(DesignMesh mesh)
            {
                Debugging.AssertObject(mesh, "mesh sent to AutoMesh.History.RecordAdd");

                NewMeshes = NewMeshes.Add(mesh);
            }

            /// <summary>
            /// Empties the four result lists but keeps TaskInfo, including any error.
            /// </summary>
            public void ClearResults()
            {
                EmptyMeshes = ImmutableList<DesignMesh>.Empty;
                NewMeshes = ImmutableList<DesignMesh>.Empty;
                ToRemove = ImmutableList<Tuple<DesignPlate, DesignMesh>>.Empty;
                ToAdd = ImmutableList<Tuple<DesignPlate, DesignMesh>>.Empty;
            }

            public ImmutableList<DesignMesh> EmptyMeshes { get; private set; }
            public ImmutableList<DesignMesh> NewMeshes { get; private set; }
            public ImmutableList<Tuple<DesignPlate, DesignMesh>> ToRemove { get; private set; }
            public ImmutableList<Tuple<DesignPlate, DesignMesh>> ToAdd { get; private set; }
            public TaskInfo TaskInfo { get; private set; }

            IPipelineResult IPipelineResult.WithLog(PipelineLog log)
            {
                return new History(this, log);
            }
        }

        public static History Group(Input input, TaskProgress progress, Action checkCancel)
        {
            var worker = new Worker(input, progress, checkCancel);
            return worker.AutoMeshPlates();
        }

        /// <summary>
        /// Holds the mutable state of one Group call. It must not be reused, because the
        /// constructor fixes the connection data and the History.
        /// </summary>
        private class Worker
        {
            private readonly IReadOnlyList<DesignPlate> mPlates;
            private readonly List<DesignMesh> mMeshes;
            /// <summary>
            /// Connected sets of non-MeshedPlate plates. Each plate appears in exactly one set,
            /// because BuildConnections removes every found set from the remaining plates.
            /// </summary>
            private readonly List<HashSet<DesignPlate>> mConnectionInfo;

            private readonly History mHistory;
            private readonly Action mCheckCancel;
            private readonly TaskProgress mProgress;

            /// <summary>
            /// A plate change to a mesh made in this run is not logged. That mesh already shows up
            /// whole in NewMeshes.
            /// </summary>
            private void RemovePlate(DesignMesh mesh, DesignPlate plate)
            {
                if (!mHistory.NewMeshes.Contains(mesh))
                    mHistory.RecordRemove(mesh, plate);

                mesh.Remove(plate);
            }

            private void AddPlate(DesignMesh mesh, DesignPlate plate)
            {
                if (!mHistory.NewMeshes.Contains(mesh))
                    mHistory.RecordAdd(mesh, plate);

                mesh.Add(plate);
            }

            /// <summary>
            /// Logs the mesh in EmptyMeshes and drops it from the working list, so later name
            /// generation no longer counts it.
            /// </summary>
            private void RemoveMesh(DesignMesh mesh)
            {
                mHistory.RecordRemove(mesh);
                mMeshes.Remove(mesh);
            }
            private void AddMesh(DesignMesh mesh)
            {
                mHistory.RecordAdd(mesh);
                mMeshes.Add(mesh);
            }

            public Worker(Input input, TaskProgress progress, Action checkCancel)
            {
                Debugging.AssertObject(input, "input sent to AutoMesh.Worker");
                Debugging.AssertObject(checkCancel, "checkCancel sent to AutoMesh.Worker");
                Debugging.AssertObject(progress, "progress sent to AutoMesh.Worker");

                mPlates = input.Plates.ToList();
                mMeshes = input.Meshes.ToList();

                mHistory = new History();

                mCheckCancel = checkCancel;
                mProgress = progress;

                // Only non-MeshedPlate plates are linked. They are sorted by their smallest node
                // X, which Adjacents relies on to stop scanning early.
                mConnectionInfo = BuildConnections(mPlates.Where(p => !(p.Plate is MeshedPlate))
                    .OrderBy(p => p.Plate.ReferencedNodes.Min(n => n.X)).ToList());
            }

            public History AutoMeshPlates()
            {
                mProgress.ProgressMessage = "Creating design meshes";
                mProgress.Cycle = true;

                // This runs first so that plates removed here are unmeshed in the loop below and
                // can be placed again.
                RemovePlatesFromWrongMeshes();

                foreach (DesignPlate plate in mPlates)
                {
                    // The checks short-circuit. A new mesh is made only when the plate is unmeshed
                    // and no existing mesh accepts it.
                    if (plate != null && !IsPlateMeshed(plate) && !AddPlateToExisting(plate))
                        CreateNewMesh(plate);

                    mCheckCancel();
                }

                RemoveEmptyMeshes();

                mCheckCancel();

                mProgress.LogMessage = $"{mHistory.NewMeshes.Count} plate design meshes were created.";
                mProgress.LogMessage = $"{mHistory.ToRemove.Count} plate design meshes were removed.";
                mProgress.LogMessage = $"{mHistory.ToAdd.Count} plates were added to existing meshes.";

                return mHistory;
            }

            private void RemovePlatesFromWrongMeshes()
            {
                foreach (var mesh in mMeshes)
                {
                    if (mesh.IsAutoGroup)
                    {
                        // Walks backward so that removing plate i does not shift the plates still
                        // to be visited.
                        for (var i = mesh.Count - 1; i >= 0; i--)
                        {
                            var p = mesh[i];

                            // The plate is judged against all the other plates in its mesh, as if
                            // it were being added fresh.
                            if (!MakesGoodMesh(mesh.AreaParent, mesh.Parameters, mesh.Where(p2 => p2 != p).ToList(), p))
                                RemovePlate(mesh, p);

                            mCheckCancel();
                        }
                    }
                }
            }

            private bool AddPlateToExisting(DesignPlate plate)
            {
                Debugging.AssertObject(plate, "plate in AddPlateToExisting");
                Debugging.AssertCondition(FindMesh(plate) == null, "plate shouldn't be grouped in AddPlateToExisting");

                // Takes the first accepting auto-group mesh in list order, not the best one. A
                // mesh created earlier in this run can accept later plates.
                foreach (var mesh in mMeshes)
                {
                    if (mesh != null && mesh.IsAutoGroup && MakesGoodMesh(mesh.AreaParent, mesh.Parameters, mesh, plate))
                    {
                        AddPlate(mesh, plate);
                        return true;
                    }
                }

                return false;
            }

            private bool CreateNewMesh(DesignPlate plate)
            {
                Debugging.AssertObject(plate, "plate sent to CreateNewMesh");
                Debugging.AssertCondition(FindMesh(plate) == null, "plate shouldn't be grouped in CreateNewMesh");

                // TryConstruct may return null. In that case the plate stays unmeshed and nothing
                // is logged.
                var mesh = DesignMesh.TryConstruct(NextMeshName(), plate, true);

                if (mesh != null)
                {
                    // AddMesh must run before AddPlate. Then NewMeshes already holds the mesh, and
                    // the plate is not also logged in ToAdd.
                    AddMesh(mesh);
                    AddPlate(mesh, plate);
                    return true;
                }

                return false;
            }

            private void RemoveEmptyMeshes()
            {
                // Goes backward because RemoveMesh deletes from mMeshes while the loop indexes it.
                for (var i = mMeshes.Count() - 1; i >= 0; i--)
                {
                    var mesh = mMeshes[i];
                    if (mesh.IsAutoGroup && mesh.Count == 0)
                        RemoveMesh(mesh);
                }
            }

            private DesignMesh FindMesh(DesignPlate plate)
            {
                return mMeshes.FirstOrDefault(g => g.Contains(plate));
            }

            /// <summary>
            /// searches mMeshes to see if this plated is already in a mesh
            /// </summary>
            private bool IsPlateMeshed(DesignPlate plate)
            {
                return FindMesh(plate) != null;
            }

            /// <summary>
            /// The name is checked against the meshes currently in mMeshes, including ones created
            /// earlier in this run.
            /// </summary>
            private string NextMeshName()
            {
                return NameGenerator.Generate("Design Mesh", mMeshes.Select(d => d.Name), false, true);
            }

            /// <summary>
            /// Tests whether plate would make good addition to mesh created with parameters (in area AreaParent).
            /// </summary>
            private bool MakesGoodMesh(int? areaParent, ConcreteSlabParameterBuilder parameters, IReadOnlyList<DesignPlate> mesh, DesignPlate plate)
            {
                // An empty mesh accepts any plate that fits, because there is nothing to be
                // connected to.
                return AreGoodFit(areaParent, parameters, mesh, plate) && (mesh.Count == 0 || AreConnected(areaParent, mesh, plate));
            }

            public static bool AreGoodFit(int? areaParent, ConcreteSlabParameterBuilder parameters, IReadOnlyList<DesignPlate> mesh, DesignPlate plate)
            {
                // A plate that is not MeshedPlate has a null AreaID, so it fits only a mesh whose
                // areaParent is null. Thickness, compared with DoubleUtility.Equals, and material
                // must match every plate already present, which is true for an empty list.
                return (plate.Plate as MeshedPlate)?.AreaID == areaParent && mesh.All(p => DoubleUtility.Equals(plate.Plate.Thickness, p.Plate.Thickness) && p.Material.IsSameMaterial(plate.Material))
                    && DesignController.CouldCheckPlate(parameters, plate);
            }
            private bool AreConnected(int? areaParent, IReadOnlyList<DesignPlate> mesh, DesignPlate plate)
            {
                // A MeshedPlate counts as connected only through its area ID. It has no entry in
                // mConnectionInfo.
                if (plate.Plate is MeshedPlate m) return m.AreaID == areaParent;
                // First throws if no set holds the plate. So any non-MeshedPlate plate tested here
                // must be one of the input plates.
                return mesh.Any(existingPlate => mConnectionInfo.First(graph => graph.Contains(plate)).Contains(existingPlate));
            }

            /// <summary>
            /// Takes the first remaining plate, floods out from it, stores that set and repeats on
            /// the rest. Except keeps the X order for the next Search.
            /// </summary>
            private static List<HashSet<DesignPlate>> BuildConnections(IEnumerable<DesignPlate> plates)
            {
                var graphs = new List<HashSet<DesignPlate>>();
                var remainingPlates = plates;

                while (remainingPlates.Any())
                {
                    var connectedPlates = Search(remainingPlates.First(), remainingPlates);
                    graphs.Add(connectedPlates);
                    remainingPlates = remainingPlates.Except(connectedPlates).ToList();
                }
                return graphs;
            }

            private static HashSet<DesignPlate> Search(DesignPlate root, IEnumerable<DesignPlate> plates)
            {
                var connectedPlates = new HashSet<DesignPlate>();

                var toExplore = new Queue<DesignPlate>();

                connectedPlates.Add(root);
                toExplore.Enqueue(root);

                while (toExplore.Count > 0)
                {
                    // Breadth-first search. HashSet.Add returns false for a plate already found,
                    // so each plate is queued at most once.
                    foreach (var adjacent in Adjacents(toExplore.Dequeue(), plates))
                    {
                        if (connectedPlates.Add(adjacent))
                            toExplore.Enqueue(adjacent);
                    }
                }

                return connectedPlates;
            }

            private static IEnumerable<DesignPlate> Adjacents(DesignPlate current, IEnumerable<DesignPlate> plates)
            {
                // Plates are sorted by smallest X. A plate whose smallest X is beyond current's
                // largest X cannot share a node with current, and neither can any plate after it.
                // For example, with A at X 0..2, B at 2..4 and C at 5..6, Adjacents(B) stops at C.
                return plates.TakeWhile(designPlate => designPlate.Plate.ReferencedNodes.Min(x => x.X) <= current.Plate.ReferencedNodes.Max(x => x.X))
                    .Where(designPlate => designPlate != current && Adjacent(current, designPlate)).ToList();
            }

            /// <summary>
            /// Two plates are adjacent when any node of one equals, by ==, any node of the other.
            /// </summary>
            private static bool Adjacent(DesignPlate p1, DesignPlate p2)
            {
                foreach (var node1 in p1.Plate.ReferencedNodes)
                foreach (var node2 in p2.Plate.ReferencedNodes)
                    if (node1 == node2) return true;
                return false;
            }
        }
    }
}
