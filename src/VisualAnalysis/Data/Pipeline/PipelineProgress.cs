using System.Collections.Generic;
using IXRARIX.Core.Pipeline;
using IXRARIX.Core.Utility;

namespace IXRARIX.VisualAnalysis.Data.Pipeline
{
	/// <summary>
	/// Connects backgrounds threads to the GUI controls.
	/// To use: Set progress property for the running backgound threads.
	/// </summary>
	public class PipelineProgress : EventTaskProgress, IPipelineProgress
	{
		public PipelineProgress()
		{
			mLogLock = new object();
			ClearLog();
		}

		public IEnumerable<LogEntry> GetLog()
		{
			// The log is replaced on each write rather than changed, so callers keep a snapshot
			// that later writes don't alter.
			lock (mLogLock) return mLog;
		}
		public void AddHeading(string heading)
		{
			UpdateLog(heading, true);
		}

		protected override void OnLogMessage()
		{
			// Records the message before the base class raises its event, so handlers already see
			// it in the log.
			UpdateLog(LogMessage, false); 

			base.OnLogMessage();
		}
		public void ClearLog()
		{
			lock (mLogLock)
				mLog = PipelineLog.Empty;
		}
		private void UpdateLog(string message, bool isHeading)
		{
			// Swapped under the lock so two threads logging at once don't lose an entry.
			lock (mLogLock)
				mLog = mLog.Log(message, isHeading);
		}

		/// <summary> Assumes objects accessed from this instance are locked within their implementation.</summary>
		private PipelineLog mLog;
		private object mLogLock;
	}
}
