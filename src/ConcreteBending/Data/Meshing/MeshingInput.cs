/*
 * Bundles a read-only model with criteria as two readonly fields and asserts that neither is null
 * when built.
 */
using IXRARIX.ConcreteBending.Data.Structure.Model;
using IXRARIX.Core.Utility;

namespace IXRARIX.ConcreteBending.Data.Meshing
{
	public class MeshingInput
	{
		public readonly IReadonlyModel Model;
		public readonly Criteria Criteria;

		public MeshingInput(IReadonlyModel model, Criteria criteria)
		{
			Debugging.AssertObject(model, "model sent to MeshingInput");
			Debugging.AssertObject(criteria, "criteria sent to MeshingInput");
			Model = model;
			this.Criteria = criteria;
		}
	}
}
