/*
 * Labels a linear static result case with the truck location of one moving-load time step. The
 * label is built once in the constructor and returned by both CaseWhen and FullName, and plate
 * results are created with the PlateResult flag set to true.
 */
using System;
using IXRARIX.Core.Engineering.Results;
using IXRARIX.FEA.Load;

namespace IXRARIX.FEA.Results.Engine
{
    [Serializable]
    public class MovingLoadStepCase : LinearStaticResultCase
    {
        private readonly IWhen mWhen;

        public MovingLoadStepCase(StaticLoadCase lc, int timeStep)
            : base(lc)
        {
            mWhen = MovingLoadManager.truckLocationDescription(lc, timeStep, true);
        }

        public override string FullName
        {
            get { return CaseWhen.ToString(); }
        }

        protected override PlateResult MakeResult(Model.Plate p)
        {
            return new PlateResult(p, true);
        }

        public override IWhen CaseWhen
        {
            get { return mWhen; }
        }

    }
}
