using System.Collections.Generic;
using System.Linq;
using IXRARIX.Core.Engineering.Results;
using IXRARIX.Core.Geometry;
using IXRARIX.FEA.Load;
using IXRARIX.FEA.Model;

namespace IXRARIX.FEA.Results.Engine
{
	/// <summary>
	/// The combined modal response of a response-spectrum load case; its values have no sign.
	/// </summary>
	public class ResponseResultCase : ResultCase
	{
		private readonly StringWhen mWhen;

		private readonly List<ImmutablePoint3D> mResponseFactors;

		/// <summary>
		/// responseFactors: per mode, in mode order, the spectral factor of each global direction.
		/// </summary>
		public ResponseResultCase(ResponseLoadCase owner, StructuralModel model, IEnumerable<ImmutablePoint3D> responseFactors)
			: base(owner, model)
		{
			mWhen = new StringWhen(owner.ProductID);
			mResponseFactors = responseFactors.ToList();
		}

		/// <summary>
		/// Per mode, in mode order: the case's direction factor times the mode's participation in
		/// that direction times the spectral value at the mode's period, in X, Y and Z.
		/// </summary>
		public IReadOnlyList<ImmutablePoint3D> ResponseFactors => mResponseFactors;

		public override bool IncludesGeometricK => false;

		public override bool HasNonlinearElements => false;

		public override ResultCaseType ResultsType => ResultCaseType.DynamicResponse;

		public override string FullName => mWhen.ToString();

		public override IWhen CaseWhen => mWhen;
	}
}
