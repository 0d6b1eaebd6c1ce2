using System.Collections.Generic;
using System.Linq;

namespace IXRARIX.Core.Pipeline
{
	/// <summary>
	/// Why a pipeline step failed: a heading, the details below it and, where known, the id of the
	/// object at fault.
	/// </summary>
	public class PipelineError
	{
		public PipelineError(string heading) : this(heading, null, null)
		{
		}

		public PipelineError(string heading, IEnumerable<string> details, int? itemID = null)
		{
			Heading = heading ?? string.Empty;
			Details = (details ?? Enumerable.Empty<string>()).Where(d => d != null).ToList();
			ItemID = itemID;
		}

		public string Heading { get; }
		public IReadOnlyList<string> Details { get; }
		public int? ItemID { get; }

		/// <summary>
		/// The heading and each detail on its own line.
		/// </summary>
		public string FullMessage => string.Join("\n", new[] { Heading }.Concat(Details));

		public override string ToString()
		{
			return FullMessage;
		}
	}
}
