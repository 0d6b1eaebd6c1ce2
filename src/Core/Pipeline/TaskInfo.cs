using System.Collections.Generic;
using System.Linq;

namespace IXRARIX.Core.Pipeline
{
	/// <summary>
	/// What a pipeline step reports besides its result: its error (null when it worked), its
	/// warnings and its log.
	/// </summary>
	public class TaskInfo
	{
		public static readonly TaskInfo Default = new TaskInfo(Enumerable.Empty<string>());

		public TaskInfo(PipelineError error) : this(error, null, null)
		{
		}

		public TaskInfo(IEnumerable<string> warnings) : this(null, warnings, null)
		{
		}

		protected TaskInfo(PipelineError error, IEnumerable<string> warnings, PipelineLog log)
		{
			mError = error;
			mWarnings = (warnings ?? Enumerable.Empty<string>()).ToList();
			mLog = log ?? PipelineLog.Empty;
		}

		public PipelineError Error => mError;
		public IReadOnlyList<string> Warnings => mWarnings;
		public PipelineLog Log => mLog;
		public bool HasError => mError != null;
		public bool HasWarning => mWarnings.Count > 0;

		/// <summary>
		/// The same information with another log; this instance when the log is the same.
		/// </summary>
		public virtual TaskInfo WithLog(PipelineLog log)
		{
			return log == mLog ? this : new TaskInfo(mError, mWarnings, log);
		}

		public virtual TaskInfo WithError(string heading)
		{
			return new TaskInfo(new PipelineError(heading), mWarnings, mLog);
		}

		/// <summary>
		/// The warnings as one text, one to a line.
		/// </summary>
		public string CombinedWarning()
		{
			return string.Join("\n", mWarnings);
		}

		/// <summary>
		/// The same information with one more warning.
		/// </summary>
		public virtual TaskInfo WithWarning(string warning)
		{
			return new TaskInfo(mError, mWarnings.Concat(new[] { warning }), mLog);
		}

		readonly PipelineError mError;
		readonly IReadOnlyList<string> mWarnings;
		readonly PipelineLog mLog;
	}
}
