/*
 * Runs a finite-element analysis on a copy of the input and then reconnects the result to the live
 * data. Work builds an FEAController from the copy's model, load manager and criteria, and runs it
 * for the criteria's project type. FixReferences must run on the main thread. It swaps every line
 * support, plate, beam and point support reference in the result cases for the object with the
 * same ID in data.Model, and rebinds each case's Parent to the factored combination of the same
 * name.
 */
using IXRARIX.ConcreteBending.Data.Analysis;
using IXRARIX.ConcreteBending.Data.Loads;
using IXRARIX.ConcreteBending.Data.Results;
using IXRARIX.ConcreteBending.Data.Structure;
using IXRARIX.ConcreteBending.Data.Structure.Model;
using IXRARIX.Core.Pipeline;
using IXRARIX.Core.Utility;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace IXRARIX.ConcreteBending.Data.Pipeline
{
    /// <summary>
    /// Does the analysis
    /// </summary>
    class AnalysisThread : BaseThread<AnalysisInput, AnalysisResult>
    {
        /// <summary>
        /// Created once when the type is initialized; the private constructor keeps this the only
        /// instance.
        /// </summary>
        private static readonly AnalysisThread gInstance = new AnalysisThread(); // singleton
        public static AnalysisThread Instance => gInstance;

        private AnalysisThread() { }


        protected override AnalysisResult Work(AnalysisInput copy, 
            EventTaskProgress progress, CancellationToken token)
        {
            // Wrapped as an Action so the controller can poll for cancellation through a plain
            // callback.
            Action cancelCheck = () => token.ThrowIfCancellationRequested();

            Debugging.AssertObject(copy, "copy sent to AnalysisThread.DoWork");

            var controller = new FEAController(copy.Model, copy.LoadManager, copy.Criteria,
                progress, cancelCheck);

            var result = controller.RunAnalysis(copy.Criteria.ProjectType);

            // A cancellation that arrives after the controller finishes still throws here, so no
            // result is returned.
            cancelCheck();
            return result;
        }


        protected override void FixReferences(AnalysisResult result, AnalysisInput data)
        {
            AssertMainThread();

            // Null or faulted results are left untouched.
            if (result != null && result.TaskInfo.Error == null)
            {
                var cases = result.Results;

                var model = data.Model;

                SetModelObjects(cases, c => c.LineSupportResults, model.LineSupports);
                SetModelObjects(cases, c => c.PlateResults, model.Plates);
                SetModelObjects(cases, c => c.MemberResults, model.Beams);
                SetModelObjects(cases, c => c.PointSupportResults, model.PointSupports);

                foreach (var rc in result.Results)
                {
                    // Matched by name; if no factored combination has that name, Parent becomes
                    // null.
                    var testCase = data.LoadManager.FactoredCombinations.FirstOrDefault(c => c.Name == rc.Parent.Name);
                    rc.Parent = testCase;
                } // foreach testcase
            } // if
        } // method


        private void SetModelObjects<ModelType>(IEnumerable<ResultCase> cases,
            Func<ResultCase, IEnumerable<Result<ModelType>>> selector,
            IEnumerable<ModelType> modelObjects)
            where ModelType : StructureObject
        {
            var results = cases.SelectMany(selector).ToList();
            SetModelObjects(results, modelObjects);
        } // method

        private void SetModelObjects<ModelType>(IEnumerable<Result<ModelType>> results, IEnumerable<ModelType> modelObjects)
            where ModelType : StructureObject
        {
            // ToDictionary throws on duplicate IDs, and the lookup below throws if a result refers
            // to an ID absent from the model objects.
            var objectByID = modelObjects.ToDictionary(o => o.ID);

            // Each result is assigned on its own and the dictionary is only read, so the loop can
            // run in parallel.
            Parallel.ForEach(results, result =>
            {
                result.ModelObject = objectByID[result.ModelObject.ID];
            });
        } // method

        protected override AnalysisResult MakeFaultedTask(PipelineError error)
        {
            return new AnalysisResult(error);
        }

    } // class
} // namespace
