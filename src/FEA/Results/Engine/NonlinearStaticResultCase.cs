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

        /// <summary>
        /// Overrides the base scale with the fixed factor stored for this case.
        /// </summary>
        public override double Scale
        {
            get { return mScale; }
        }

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
