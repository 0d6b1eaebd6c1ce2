/*
 * Describes a nonlinear static result case whose settings are all fixed at construction: the load
 * scale, the AISC-direct and geometric-stiffness flags passed in, and whether the model had
 * nonlinear elements at that moment. The label is built once and serves both CaseWhen and
 * FullName.
 */
using IXRARIX.Core.Engineering.Results;

namespace IXRARIX.FEA.Results.Engine
{
    [System.Serializable]
    public class NonlinearStaticResultCase : ResultCase
    {
        private readonly double mScale;
        private readonly bool mIsDAM;
        private readonly bool mHasNonlinearElements;
        private readonly bool mHasKg;
        private readonly StringWhen mWhen;

        public NonlinearStaticResultCase(IXRARIX.FEA.Load.StaticLoadCase lc, bool includesGeometricK, bool isAISCDirect, double scale)
            : base(lc, lc.theModel)
        {
            // A scale of 0.5 on case LC1 gives the label "LC1 @ 50.00% load" under an en-US
            // culture. A scale that DoubleUtility.Equals treats as 1.0 uses the bare product ID.
            mScale = scale;
            mIsDAM = isAISCDirect;
            mHasKg = includesGeometricK;
            // Read from the model once, so later changes to the model do not change what
            // HasNonlinearElements reports.
            mHasNonlinearElements = lc.theModel.HaveNonlinearElements;
            // A case short of full load names the load fraction it reached.
            mWhen = new StringWhen(IXRARIX.Core.Utility.DoubleUtility.Equals(scale, 1.0) ? lc.ProductID : string.Format("{0} @ {1:P2} load", lc.ProductID, scale));
        }

        public override double Scale
        {
            get { return mScale; }
        }

        public override bool IsNonlinear => true;

        public bool IsAISCDirect
        {
            get { return mIsDAM; }
        }

        public override bool IncludesGeometricK
        {
            get { return mHasKg; }
        }

        public override bool HasNonlinearElements
        {
            get { return mHasNonlinearElements; }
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

    }
}
