/*
 * Groups design plates into meshes on the pipeline's worker, using a copy of the input, then
 * restates the outcome in terms of the live plates and meshes. Work calls AutoMesh.Group with a
 * cancellation delegate. FixReferences builds a fresh history from the live objects and has the
 * returned history adopt it, or clears the results if the run failed.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using IXRARIX.Core.Pipeline;
using IXRARIX.VisualAnalysis.Data.Design;
using IXRARIX.Core.Utility;
using System.Linq;

namespace IXRARIX.VisualAnalysis.Data.Pipeline
{
	class AutoMeshThread : BaseThread<AutoMesh.Input, AutoMesh.History>
	{
		static readonly AutoMeshThread mInstance;
		public static AutoMeshThread Instance => mInstance;

		/// <summary>
		/// The static constructor creates the single instance before Instance can first be read.
		/// </summary>
		static AutoMeshThread() { mInstance = new AutoMeshThread(); }
		AutoMeshThread() { }

		protected override AutoMesh.History Work(AutoMesh.Input copy, EventTaskProgress taskProgress, CancellationToken token) {
			Debugging.AssertObject(copy, "copy sent to AutoGroupThread.Work");
			Debugging.AssertObject(taskProgress, "taskProgress sent to AutoGroupThread.Work");
			Debugging.AssertObject(token, "cancel token sent to AutoGroupThread.Work");
			Action checkCancel = () => token.ThrowIfCancellationRequested();
			// Checking before grouping lets a cancel that is already pending stop the task without
			// doing any work.
			checkCancel();
			AutoMesh.History groups = AutoMesh.Group(copy, taskProgress, checkCancel);
			checkCancel();
			return groups;
		}

		/// <summary>
		/// Every mesh and plate in the returned history refers to the copy, so each one is
		/// re-resolved by ID against data; a missing ID throws.
		/// </summary>
		protected override void FixReferences(AutoMesh.History history, AutoMesh.Input data) {
			if (history != null)
				if (history.TaskInfo.Error == null) {
					var projPlates = data.Plates.ToDictionary(m => m.ID);
					Dictionary<int, DesignMesh> projMeshes = data.Meshes.ToDictionary(m => m.ID);
					var newHist = new AutoMesh.History();
					foreach (DesignMesh mesh in history.NewMeshes) {
						// New meshes have no live counterpart yet, so each is rebuilt from its
						// name, parameters, area parent and auto-group flag, then filled with the
						// live plates.
						var toAdd = new DesignMesh(mesh.Name, mesh.Parameters, mesh.AreaParent, mesh.IsAutoGroup);
						newHist.RecordAdd(toAdd);
						foreach (DesignPlate plate in mesh.Select(p => projPlates[p.ID]))
							toAdd.Add(plate);
					}

					foreach (DesignMesh m in history.EmptyMeshes) {
						DesignMesh projMesh = projMeshes[m.ID];
						newHist.RecordRemove(projMesh);
					}

					foreach (Tuple<DesignPlate, DesignMesh> assignment in history.ToRemove) {
						DesignMesh m = projMeshes[assignment.Item2.ID];
						DesignPlate p = projPlates[assignment.Item1.ID];
						newHist.RecordRemove(m, p);
					}

					foreach (Tuple<DesignPlate, DesignMesh> assignment in history.ToAdd) {
						DesignMesh m = projMeshes[assignment.Item2.ID];
						DesignPlate p = projPlates[assignment.Item1.ID];
						newHist.RecordAdd(m, p);
					}

					// The incoming history adopts the remapped records, so callers keep using the
					// same history object.
					history.Replace(newHist);
				} else
					history.ClearResults();
		}

		protected override AutoMesh.History MakeFaultedTask(PipelineError error) { return new AutoMesh.History(error); }
	}
}
