/*
 * Builds the extreme global displacements, rotations and reactions for a set of node results. All
 * three summaries are created from the same sequence, with reactions tagged by NodeName.
 */
using System.Collections.Generic;

namespace IXRARIX.Core.Engineering.Results
{
	public class NodeExtremes
	{
		public readonly GlobalDisplacementSummary DisplacementResults;
		public readonly GlobalRotationSummary RotationResults;
		public readonly NodeReactionSummary ReactionResults;

		public NodeExtremes( IEnumerable<INodeResult> results )
		{
			DisplacementResults = new GlobalDisplacementSummary( results );
			RotationResults = new GlobalRotationSummary( results );
			ReactionResults = new NodeReactionSummary( results, r => r.NodeName );
		}
	}
}
