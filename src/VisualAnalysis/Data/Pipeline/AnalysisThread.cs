/*
 * Runs a finite element analysis on a copy of the input on the pipeline's worker, then maps the
 * results back onto the live input. Work drives an FEAController over the copy, so the result
 * cases it produces point at copied nodes, members, plates, load combinations and other objects.
 * FixReferences then replaces each of those references with the object in the passed-in input that
 * has the same ID. Lookups are dictionaries keyed by ID, so every ID referenced by a result must
 * exist exactly once in the input.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using IXRARIX.Core.Pipeline;
using IXRARIX.Core.Utility;
using IXRARIX.FEA.Results.Engine;
using IXRARIX.VisualAnalysis.Data.Loads;
using IXRARIX.VisualAnalysis.Data.Results;
using IXRARIX.VisualAnalysis.Data.Structure;
using TimeHistoryResultCase = IXRARIX.VisualAnalysis.Data.Results.TimeHistoryResultCase;
using ModeShapeResultCase = IXRARIX.VisualAnalysis.Data.Results.ModeShapeResultCase;
using EnvelopeResultCase = IXRARIX.VisualAnalysis.Data.Results.EnvelopeResultCase;
using LinearStaticResultCase = IXRARIX.VisualAnalysis.Data.Results.LinearStaticResultCase;
using InfluenceLineResultCase = IXRARIX.VisualAnalysis.Data.Results.InfluenceLineResultCase;
using ResultCase = IXRARIX.VisualAnalysis.Data.Results.ResultCase;

namespace IXRARIX.VisualAnalysis.Data.Pipeline
{
	class AnalysisThread : BaseThread<AnalysisInput, AnalysisResult>
	{
		/// <summary>
		/// Set on the first read of Instance; the private constructor makes that property the only
		/// way to get an instance.
		/// </summary>
		static AnalysisThread mInstance;
		public static AnalysisThread Instance {
			get {
				if (mInstance == null)
					mInstance = new AnalysisThread();
				return mInstance;
			}
		}

		AnalysisThread() { }

		/// <summary>
		/// The controller gets cancellation as a delegate so it can poll during long steps; the
		/// extra check after RunAnalysis throws rather than returning a result if cancellation
		/// arrived during the final step.
		/// </summary>
		protected override AnalysisResult Work(AnalysisInput copy, EventTaskProgress progress, CancellationToken token) {
			Debugging.AssertObject(copy, "copy sent to AnalysisThread.DoWork");
			Action checkCancel = () => token.ThrowIfCancellationRequested();
			var cont = new FEAController(copy, progress, checkCancel);
			AnalysisResult result = cont.RunAnalysis();
			checkCancel();
			return result;
		}

		/// <summary>
		/// Wraps the pipeline error in a result that has no result cases.
		/// </summary>
		protected override AnalysisResult MakeFaultedTask(PipelineError error) { return new AnalysisResult(error, null); }

		/// <summary>
		/// Skips the remapping when there is no result or the run reported an error, because there
		/// are no usable cases to remap.
		/// </summary>
		protected override void FixReferences(AnalysisResult result, AnalysisInput data) {
			AssertMainThread();
			if (result == null || result.TaskInfo.Error != null) return;
			FixResultObjects(result.Results, data.Model);
			FixResultCases(data, result.Results);
		}

		/// <summary>
		/// Remaps the model object behind each kind of result; area side results also hold an Area,
		/// which is remapped in its own pass afterward.
		/// </summary>
		void FixResultObjects(IEnumerable<ResultCase> cases, IReadonlyModel model) {
			SetModelObjects(cases, c => c.NodeResults, model.AllNodes);
			SetModelObjects(cases, c => c.MemberResults, model.Members);
			SetModelObjects(cases, c => c.PlateResults, model.AllPlates);
			SetModelObjects(cases, c => c.CableResults, model.Cables);
			SetModelObjects(cases, c => c.SpringResults, model.Springs);
			SetModelObjects(cases, c => c.AreaSideResults, model.AreaSides);
			// ToDictionary throws on duplicate area IDs, and the indexer below throws if a result
			// names an area ID the model lacks.
			Dictionary<int, Area> areaByID = model.Areas.ToDictionary(a => a.ID);
			foreach (AreaSideResult asr in cases.SelectMany(c => c.AreaSideResults)) {
				asr.Area = areaByID[asr.Area.ID];
			}
		}

		void SetModelObjects<ModelType>(IEnumerable<ResultCase> cases, Func<ResultCase, IEnumerable<Result<ModelType>>> selector, IEnumerable<ModelType> modelObjects) where ModelType : StructureObject {
			List<Result<ModelType>> results = cases.SelectMany(selector).ToList();
			SetModelObjects(results, modelObjects);
		}
		/// <summary>
		/// The dictionary is only read inside the parallel loop, and each iteration assigns to a
		/// different result object.
		/// </summary>
		void SetModelObjects<ModelType>(IEnumerable<Result<ModelType>> results, IEnumerable<ModelType> modelObjects) where ModelType : StructureObject {
			Dictionary<int, ModelType> objectByID = modelObjects.ToDictionary(o => o.ID);
			Parallel.ForEach(results, result => result.ModelObject = objectByID[result.ModelObject.ID]);
		}


		/// <summary>
		/// Gives each result case the live parent object, choosing the parent table by the case's
		/// concrete type.
		/// </summary>
		static void FixResultCases(AnalysisInput data, IEnumerable<ResultCase> cases) {
			Dictionary<int, IResultParent> factored = ToDictionary(FactoredParents(data)),
										   envelope = ToDictionary(EnvelopeParents(data)),
										   modeShape = ToDictionary(ModeShapeParents(data));
			// Mechanism results are looked up in the mode shape table, so the mechanism parent is
			// added there; Add throws if a mode shape case already has the same ID.
			var mechanism = data.LoadManager.MechanismParent;
			modeShape.Add(mechanism.ID, mechanism);

			Dictionary<int, IResultParent> respCase = ToDictionary(ResponseCaseParents(data));
			Dictionary<int, IResultParent> history = ToDictionary(TimeHistoryParents(data));
			// Influence line cases are excluded here because they use a different parent type and
			// are remapped in the loop below.
			foreach (ResultCase rc in cases.Where(r => !(r is InfluenceLineResultCase))) {
				Dictionary<int, IResultParent> lookup;
				if (rc is LinearStaticResultCase || rc is NonLinearStaticResultCase)
					lookup = factored;
				else if (rc is EnvelopeResultCase)
					lookup = envelope;
				else if (rc is ModeShapeResultCase)
					lookup = modeShape;
				else if (rc is ResponseSpectrumResultCase)
					lookup = respCase;
				else if (rc is TimeHistoryResultCase)
					lookup = history;
				else
					throw new IXRARIXException("Unknown result case type in AnalysisThread.FixReferences");

				// A case whose copied parent has ID 7 is given the live parent with ID 7 from the
				// chosen table.
				rc.SetParent(lookup[rc.Parent.ID]);
			}
			//fix any InfluenceLineResultCases separately
			Dictionary<int, MovingLoadCase> moving = ToDictionary(data.LoadManager.MovingLoadCases);
			Dictionary<int, Member> members = data.Model.Members.ToDictionary(m => m.ID);
			// An influence line case references a list of moving load cases and a member; both are
			// swapped for the live objects with matching IDs.
			foreach (ResultCase rc in cases.Where(r => r is InfluenceLineResultCase)) {
				var ilParent = rc.Parent as InfluenceLineParent;
				// The list is rebuilt in its original order as an immutable list holding the live
				// cases.
				ilParent.MovingLoadCases = ilParent.MovingLoadCases.Select(copy => moving[copy.ID]).ToImmutableList();
				var ilCase = rc as InfluenceLineResultCase;
				ilCase.Member = members[ilCase.Member.ID];
			}
		}
		static IEnumerable<IResultParent> FactoredParents(AnalysisInput data) { return data.LoadManager.FactoredCombinations; }
		static IEnumerable<IResultParent> EnvelopeParents(AnalysisInput data) { return data.LoadManager.PossibleEnvelopeParents; }
		static IEnumerable<IResultParent> ModeShapeParents(AnalysisInput data) { return data.LoadManager.ModeShapeCases; }
		static IEnumerable<IResultParent> ResponseCaseParents(AnalysisInput data) { return data.LoadManager.ResponseCases; }
		static IEnumerable<IResultParent> TimeHistoryParents(AnalysisInput data) { return data.LoadManager.TimeHistoryCases; }
		static Dictionary<int, TParent> ToDictionary<TParent>(IEnumerable<TParent> parents) where TParent : IResultParent { return parents.ToDictionary(p => p.ID); }
	}
}
