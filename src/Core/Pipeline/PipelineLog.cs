using System.Collections;
using System.Collections.Generic;

namespace IXRARIX.Core.Pipeline
{
	public class LogEntry
	{
		public LogEntry(string text, bool isHeading)
		{
			Text = text;
			IsHeading = isHeading;
		}

		public string Text { get; }
		public bool IsHeading { get; }

		public override string ToString()
		{
			return Text;
		}
	}

	/// <summary>
	/// An immutable log of a pipeline step, newest entry first. Log returns a new log with one more
	/// entry and shares the older entries, so it is cheap to keep every version.
	/// </summary>
	public sealed class PipelineLog : IEnumerable<LogEntry>
	{
		public static readonly PipelineLog Empty = new PipelineLog(null, null, 0);

		readonly LogEntry mEntry;
		readonly PipelineLog mOlder;
		readonly int mCount;

		PipelineLog(LogEntry entry, PipelineLog older, int count)
		{
			mEntry = entry;
			mOlder = older;
			mCount = count;
		}

		public int Count => mCount;

		public PipelineLog Log(string message, bool isHeading)
		{
			return new PipelineLog(new LogEntry(message, isHeading), this, mCount + 1);
		}

		public IEnumerator<LogEntry> GetEnumerator()
		{
			for (var log = this; log.mCount > 0; log = log.mOlder)
				yield return log.mEntry;
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
