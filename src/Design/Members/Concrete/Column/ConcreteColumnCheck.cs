using System.Collections.Generic;
using System.Linq;
using IXRARIX.Design.Members.Results;

namespace IXRARIX.Design.Members.Concrete.Column
{
	/// <summary>
	/// A concrete column's member check, with the interaction diagrams it was checked against.
	/// </summary>
	public class ConcreteColumnCheck : MemberCheck
	{
		public ConcreteColumnCheck(int memberID, IEnumerable<CheckResult> results, InteractionDiagramPair interaction)
			: base(memberID, results)
		{
			Interaction = interaction;
		}

		public InteractionDiagramPair Interaction { get; }

		/// <summary>
		/// The axial and moment demands that were checked against the diagrams.
		/// </summary>
		public IEnumerable<InteractionDemand> Demands() => Checks.OfType<InteractionCheckResult>().Select(c => c.Demand);
	}
}
