/*
 * Runs design checks as one shared pipeline worker. Work builds a DesignController over the copied
 * input and returns its CheckAll result, faults are wrapped in a DesignResult, and results need no
 * reference fixing.
 */
using System.Threading;
using IXRARIX.Core.Utility;
using IXRARIX.Core.Pipeline;

using IXRARIX.VisualAnalysis.Data.Design;

namespace IXRARIX.VisualAnalysis.Data.Pipeline
{
	internal class DesignThread : IXRARIX.Core.Pipeline.BaseThread<DesignInput,DesignResult>
	{
		private static DesignThread mInstance;
		public static DesignThread Instance
		{
			get
			{
				if (mInstance == null)
					mInstance = new DesignThread();
				return mInstance;
			}
		}
		private DesignThread() { }

		protected override DesignResult Work(DesignInput copy, EventTaskProgress progress, CancellationToken token)
		{
			var controller = new DesignController(copy, progress, token);
			var result = controller.CheckAll();
			// A cancellation requested during checking throws here instead of returning the
			// result.
			token.ThrowIfCancellationRequested();
			return result;			
		}
		protected override void FixReferences(DesignResult result, DesignInput data)
		{ 
		}
		protected override DesignResult MakeFaultedTask(PipelineError error)
		{
			return new DesignResult(error);
		}
	}
}
