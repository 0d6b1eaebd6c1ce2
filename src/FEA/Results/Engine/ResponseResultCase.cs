using IXRARIX.Core.Engineering.Results;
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

		public ResponseResultCase(ResponseLoadCase owner, StructuralModel model)
			: base(owner, model)
		{
			mWhen = new StringWhen(owner.ProductID);
		}

		public override bool IncludesGeometricK => false;

		public override bool HasNonlinearElements => false;

		public override ResultCaseType ResultsType => ResultCaseType.DynamicResponse;

		public override string FullName => mWhen.ToString();

		public override IWhen CaseWhen => mWhen;
	}
}
