/*
 * Describes the result case for one influence-line step: a load applied at an offset along a
 * member. Its label is built once from the member ID and the offset, formatted as a large length
 * unit. That label serves as both FullName and CaseWhen. The case reports no geometric stiffness
 * and no nonlinear elements.
 */
using IXRARIX.Core.Engineering.Results;
using IXRARIX.FEA.Model;
using static IXRARIX.Core.Units.Unit;
using static IXRARIX.Core.Units.ETUnit;
using static IXRARIX.Core.Units.ETUnitFormat;
using static IXRARIX.Core.Units.ETShowUnit;
using IXRARIX.Core.Units;
using IXRARIX.Core.Utility;
using IXRARIX.FEA.Load;
namespace IXRARIX.FEA.Results.Engine
{
    public class InfluenceLineResultCase : ResultCase
    {
        private readonly Member mMember;
        private readonly double mOffset;
        private readonly int mStep;
        private readonly StringWhen mWhen;

        public InfluenceLineResultCase(LoadCase lc, StructuralModel model, Member mem, double off, int step)
            : base(lc, model)
        {
            mMember = mem;
            mOffset = off;
            mStep = step;
            mWhen = new StringWhen($"Influence by member {mMember.ProductID} @ offset {show(LENGTH_LARGE_UNIT, mOffset, NICE_UNIT, -1, NO_UNIT)}");
        }

        public Member Member => mMember;
        /// <summary>
        /// Null when the owning load case is not a StaticLoadCase.
        /// </summary>
        public StaticLoadCase Parent => Owner as StaticLoadCase;

        public double Offset => mOffset;

        public int Step => mStep;

        /// <summary>
        /// Always false here, whatever the model contains.
        /// </summary>
        public override bool IncludesGeometricK => false;

        public override bool HasNonlinearElements => false;

        public override ResultCaseType ResultsType => ResultCaseType.InfluenceLine;

        public override string FullName => mWhen.ToString();

        public override IWhen CaseWhen => mWhen;

        protected override PlateResult MakeResult(Plate p)
        {
            return new PlateResult(p, true);
        }
    }
}
