/*
 * Bundles the area loads, model and criteria that AreaLoadController.Generate reads. The loads are
 * copied to an immutable list on construction, so later changes to the caller's collection do not
 * reach the run. Members and Plates are read from the model on every access.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using IXRARIX.Core.Utility;
using IXRARIX.VisualAnalysis.Data.Loads;
using IXRARIX.VisualAnalysis.Data.Structure;

namespace IXRARIX.VisualAnalysis.Data.LoadGeneration
{
	internal class LoadGenerationInput
	{
		private readonly IEnumerable<AreaLoad> mLoads;
		private readonly IReadonlyModel mModel;
		private readonly VACriteria mCriteria;

		internal LoadGenerationInput(IEnumerable<AreaLoad> loads, IReadonlyModel model, VACriteria criteria)
		{
			Debugging.AssertObject(loads, "loads sent to LoadGenerationInput");
			Debugging.AssertObject(model, "model sent to LoadGenerationInput");
			Debugging.AssertObject(criteria, "criteria sent to LoadGenerationInput");

			mLoads = loads.ToImmutableList();
			mModel = model;
			mCriteria = criteria;
		}

		public IEnumerable<AreaLoad> Loads
		{
			get { return mLoads; }
		}

		public IEnumerable<Member> Members
		{
			get { return Model.Members; }
		}
	
		/// <summary>
		/// Uses AllPlates, so every plate the model lists there is offered, and the controller
		/// drops the membrane-only ones.
		/// </summary>
		public IEnumerable<Plate> Plates
		{
			get { return Model.AllPlates; }
		}

		public IReadonlyModel Model
		{
			get { return mModel; }
		}
	
		public VACriteria Criteria
		{
			get { return mCriteria; }
		}
	}
}
