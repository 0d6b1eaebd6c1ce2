/*
 * A design check's errors, warnings and worst unity; the generic form adds its typed check
 * results.
 */
using System.Collections.Generic;

namespace IXRARIX.Design.Results
{
	public interface IDesignCheck
	{
		IReadOnlyList<string> Errors { get; }
		IReadOnlyList<string> Warnings { get; }

		double WorstUnity { get; }
	}

	public interface IDesignCheck<T> : IDesignCheck where T : ICheckResult
	{
		IReadOnlyList<T> Checks { get; }
	}
}
