/*
 * Runs area load generation as one shared pipeline worker whose instance is created on first
 * access. Work hands the copied input to an AreaLoadController that holds the cancel token and
 * progress sink. Faults become a LoadGenerationResult built from the error, and results need no
 * reference fixing.
 */
using System.Threading;
using IXRARIX.VisualAnalysis.Data;
using IXRARIX.VisualAnalysis.Data.LoadGeneration;
using IXRARIX.VisualAnalysis.Data.Structure;
using IXRARIX.Core.Utility;

namespace IXRARIX.VisualAnalysis.Data.Pipeline
{
	//
	// Manage Loads 
	//
	internal class LoadGenerationThread : IXRARIX.Core.Pipeline.BaseThread<LoadGenerationInput,LoadGenerationResult>
	{
		private static LoadGenerationThread mInstance;
		public static LoadGenerationThread Instance
		{
			get
			{
				if (mInstance == null)
					mInstance = new LoadGenerationThread();
				return mInstance;
			}
		}
		private LoadGenerationThread() { }

		protected override LoadGenerationResult Work(LoadGenerationInput copy,EventTaskProgress progress, CancellationToken checkCancel)
		{
			Debugging.AssertObject(copy, "copy sent to LoadGenerationResult.DoWork");
			var generator = new AreaLoadController(checkCancel,progress);
			var result = generator.Generate(copy);
			// A cancellation requested while generating discards the result by throwing here.
			checkCancel.ThrowIfCancellationRequested();
			return result;
		}
		protected override void FixReferences(LoadGenerationResult result, LoadGenerationInput data)
		{ 
		}
		protected override LoadGenerationResult MakeFaultedTask(Core.Pipeline.PipelineError error)
		{
			return new LoadGenerationResult(error);
		}
	}
}
