using System;
using System.Threading;
using System.Threading.Tasks;
using IXRARIX.Core.Utility;

namespace IXRARIX.Core.Pipeline
{
	/// <summary>
	/// One stage of a pipeline: Work runs on a worker thread with its own copy of the input, and
	/// the result is then linked back to the live data (FixReferences) on the thread that started
	/// the stage. An exception in Work becomes a faulted result; a cancel gives no result (null).
	/// The log messages that Work reports are attached to the result.
	/// </summary>
	public abstract class BaseThread<TInput, TResult> where TResult : class, IPipelineResult
	{
		private int mCallingThread = -1;

		/// <summary>
		/// The stage's work, on the worker thread, with the copied input.
		/// </summary>
		protected abstract TResult Work(TInput copy, EventTaskProgress progress, CancellationToken token);

		/// <summary>
		/// Links a result made from the copy to the live data, on the starting thread.
		/// </summary>
		protected abstract void FixReferences(TResult result, TInput data);

		/// <summary>
		/// The result to give when the work failed.
		/// </summary>
		protected abstract TResult MakeFaultedTask(PipelineError error);

		/// <summary>
		/// Asserts that the caller runs on the thread that started the stage.
		/// </summary>
		protected void AssertMainThread()
		{
			Debugging.AssertCondition(mCallingThread < 0 || Thread.CurrentThread.ManagedThreadId == mCallingThread, "not on the thread that started the stage");
		}

		/// <summary>
		/// Runs the stage. input(true) gives the copy the work runs on, input(false) the live data
		/// that the result is linked to. With runOnCallingThread the work runs on this thread
		/// instead of a worker thread.
		/// </summary>
		public async Task<TResult> Run(Func<bool, TInput> input, bool runOnCallingThread, CancellationTokenSource source, EventTaskProgress progress)
		{
			Debugging.AssertObject(input, "input sent to BaseThread.Run");
			Debugging.AssertObject(source, "source sent to BaseThread.Run");
			mCallingThread = Thread.CurrentThread.ManagedThreadId;
			progress = progress ?? new EventTaskProgress();

			var log = PipelineLog.Empty;
			var logLock = new object();
			EventHandler<string> onLog = (sender, message) =>
			{
				lock (logLock)
					log = log.Log(message, false);
			};
			progress.LogMessageEvent += onLog;

			TResult result;
			try
			{
				var copy = input(true);
				var token = source.Token;
				result = runOnCallingThread
					? Work(copy, progress, token)
					: await Task.Run(() => Work(copy, progress, token), token);
			}
			catch (OperationCanceledException)
			{
				return null;
			}
			catch (Exception ex)
			{
				result = MakeFaultedTask(new PipelineError(ex.Message, IXRARIXException.GetExceptionMessages(ex)));
			}
			finally
			{
				progress.LogMessageEvent -= onLog;
			}

			if (source.IsCancellationRequested || result == null)
				return null;

			FixReferences(result, input(false));

			PipelineLog finalLog;
			lock (logLock)
				finalLog = log;
			return finalLog.Count > 0 ? (result.WithLog(finalLog) as TResult ?? result) : result;
		}
	}
}
