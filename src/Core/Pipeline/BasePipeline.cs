using System;
using System.Threading;
using System.Threading.Tasks;
using IXRARIX.Core.Utility;

namespace IXRARIX.Core.Pipeline
{
	/// <summary>
	/// One line of background work: its stages run one after the other on their threads. A change
	/// cancels the running work, and a start cancels it and begins again at the stage the
	/// subclass picks. ProgressLevel counts the stages done, from Offset, and Status tells what the
	/// line is doing.
	/// </summary>
	public abstract class BasePipeline
	{
		/// <summary>
		/// The pause before work starts when WantDelay is true, so that quick edits in a row start
		/// the work only once.
		/// </summary>
		private const int StartDelay = 300;

		/// <summary>
		/// How often WaitForResults looks whether another line has made its results.
		/// </summary>
		private const int WaitInterval = 100;

		protected readonly EventTaskProgress mProgress;
		private CancellationTokenSource mCancelSource;
		private Task mTask;

		protected BasePipeline()
		{
			mProgress = new EventTaskProgress();
			mCancelSource = null;
			mTask = null;
			Status = string.Empty;
		}

		public double ProgressLevel { get; protected set; }

		public string Status { get; protected set; }

		public EventTaskProgress ProgressReporter => mProgress;

		protected abstract double Offset { get; }

		protected virtual bool WantDelay => false;

		protected bool Running => mTask != null && !mTask.IsCompleted;

		public virtual void OnAllLevelChange()
		{
			Cancel();
		}

		public virtual void OnModelChange()
		{
			OnAllLevelChange();
		}

		public virtual void OnLoadLevelChange()
		{
		}

		public virtual void OnDesignLevelChange()
		{
		}

		public virtual void StartAtBegining()
		{
		}

		public virtual void StartAtMesh()
		{
			StartAtBegining();
		}

		public virtual void StartAtLoads()
		{
		}

		public virtual void StartAtDesign()
		{
		}

		protected void Cancel()
		{
			mCancelSource?.Cancel();
		}

		/// <summary>
		/// Cancels the running work, waits for it to unwind, then calls starting and runs the work
		/// with a new cancel source. A later call cancels this one the same way.
		/// </summary>
		protected async void CancelThenStart(Func<CancellationTokenSource, Task> work, Action starting)
		{
			var previous = mCancelSource;
			var source = new CancellationTokenSource();
			mCancelSource = source;

			if (previous != null)
			{
				previous.Cancel();
				if (mTask != null)
				{
					await TaskHelpers.AwaitCatchCancel(mTask);
				}
			}

			if (source.IsCancellationRequested)
			{
				return;
			}

			starting();
			mTask = StartWork(work, source);
			await TaskHelpers.AwaitCatchCancel(mTask);
		}

		private async Task StartWork(Func<CancellationTokenSource, Task> work, CancellationTokenSource source)
		{
			if (WantDelay)
			{
				await Task.Delay(StartDelay, source.Token);
			}
			await work(source);
		}

		protected static bool HasInfo(TaskInfo info)
		{
			return info != null && info.Error == null;
		}

		/// <summary>
		/// Runs one stage on its thread. The result goes to done whenever there is one, also with
		/// an error, and the stage counts as passed only without an error. A stage that passes
		/// moves ProgressLevel one step.
		/// </summary>
		protected async Task<bool> Run<TInput, TResult>(BaseThread<TInput, TResult> thread, string title,
			Func<bool, TInput> input, Action<TResult> done, CancellationTokenSource source) where TResult : class, IPipelineResult
		{
			Status = title;

			var result = await thread.Run(input, false, source, mProgress);

			source.Token.ThrowIfCancellationRequested();

			if (result != null)
			{
				done(result);
			}

			bool passed = result != null && result.TaskInfo.Error == null;
			if (passed)
			{
				ProgressLevel += 1;
			}
			else
			{
				Status = result == null ? title + " stopped" : result.TaskInfo.Error.Heading;
			}
			return passed;
		}

		/// <summary>
		/// Waits until ready tells that the results of another line are there, or until this work
		/// is canceled.
		/// </summary>
		protected async Task<bool> WaitForResults(CancellationTokenSource source, Func<bool> ready, string message)
		{
			Status = message;
			while (!ready())
			{
				await Task.Delay(WaitInterval, source.Token);
			}
			source.Token.ThrowIfCancellationRequested();
			return true;
		}
	}
}
