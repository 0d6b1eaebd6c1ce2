/*
 * Sets up a linear static result case from a static load case: it reports no geometric stiffness,
 * no nonlinear elements and the Static type. FullName and CaseWhen both come from a StringWhen
 * built from the load case's ProductID.
 */
using IXRARIX.Core.Engineering;
using IXRARIX.Core.Engineering.Results;
using IXRARIX.Core.Utility;
using IXRARIX.FEA.Model;


namespace IXRARIX.FEA.Results.Engine
{
	public class LinearStaticResultCase : ResultCase
	{
		/// <summary>
		/// Made once in the constructor and shared by FullName and CaseWhen.
		/// </summary>
		readonly StringWhen mWhen;

		public LinearStaticResultCase(IXRARIX.FEA.Load.StaticLoadCase lc)
			: base(lc, lc.theModel)
		{
			mWhen = new StringWhen(lc.ProductID);
		}

		public override bool IncludesGeometricK
		{
			get	{ return false; }
		}

		public override bool HasNonlinearElements
		{
			get { return false; }
		}

		public override ResultCaseType ResultsType
		{
			get { return ResultCaseType.Static; }
		}

		public override string FullName
		{
			get { return mWhen.ToString(); }
		}

		public override IWhen CaseWhen
		{
			get { return mWhen; }
		}
	} // class
} // namespace
