/*
 * Gathers the extreme global displacements, member displacements, forces and stresses for one set
 * of member results, building all four summaries from the same sequence at construction.
 */
using System.Collections.Generic;

using IXRARIX.Core.Utility;

namespace IXRARIX.Core.Engineering.Results
{
	public class MemberExtremes
	{

		public readonly GlobalDisplacementSummary GlobalDisplacements;
		public readonly MemberDisplacementSummary Displacements;
		public readonly MemberForceSummary		  Forces;
		public readonly MemberStressSummary		  Stresses;

		public MemberExtremes( IEnumerable<IMemberResult> forces )
		{
			GlobalDisplacements = new GlobalDisplacementSummary( forces );
			// These three summaries tag their ranges by MemberName; the global displacement
			// summary takes no id selector.
			Displacements = new MemberDisplacementSummary( forces, r => r.MemberName );
			Forces = new MemberForceSummary( forces, r => r.MemberName );
			Stresses = new MemberStressSummary( forces, r => r.MemberName );
		}
	}
}
