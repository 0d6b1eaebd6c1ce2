using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using IXRARIX.Core.Utility;
using IXRARIX.Data.Shapes;
using IXRARIX.Design.Members.Results;

namespace IXRARIX.Design.Members
{
	/// <summary>
	/// A section tried by the member optimization, with the member checks made on it. The checks
	/// stop at the first member that fails, so the last check is the failing one.
	/// </summary>
	public class OptimizationResult
	{
		public OptimizationResult(ISection section, ImmutableList<MemberCheck> checks)
		{
			Debugging.AssertObject(section, "section sent to OptimizationResult");
			Debugging.AssertObject(checks, "checks sent to OptimizationResult");
			Section = section;
			Checks = checks;
		}

		public ISection Section { get; }

		public IReadOnlyList<MemberCheck> Checks { get; }

		/// <summary>
		/// The worst unity over all the members checked, or 0 when none were.
		/// </summary>
		public double Unity => Checks.Select(c => c.WorstUnity).DefaultIfEmpty(0).Max();
	}
}
