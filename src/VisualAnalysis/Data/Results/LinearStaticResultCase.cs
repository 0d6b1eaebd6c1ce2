/*
 * Holds the results of one linear static run tied to a factored load combination, passing the
 * result set, statics check and self-weight data to the ResultCase base. A deep clone re-resolves
 * the combination by ID in the given reference, so the copy points into the cloned model, while
 * the load builder is carried over from the original. SetParent replaces the combination, and
 * Parent and FullName both read whichever combination is current.
 */
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;
using IXRARIX.FEA;
using IXRARIX.FEA.Results;
using IXRARIX.VisualAnalysis.Data.Loads;
using IXRARIX.VisualAnalysis.Data.Structure;

namespace IXRARIX.VisualAnalysis.Data.Results
{
    /// <summary>
    /// the results of a linear static analysis
    /// </summary>
    public class LinearStaticResultCase : ResultCase
    {
        FactoredCombination mCombination;
        readonly FactoredLoads.Builder loads;

        public LinearStaticResultCase(ResultSet results,
                                      StaticsCheck staticsCheck,
                                      IVector3D selfWeight,
                                      IPoint3D selfWeightLocation,
                                      FactoredCombination combo,
                                      FactoredLoads.Builder loads)
            : base(results, staticsCheck, selfWeight, selfWeightLocation)
        {
            mCombination = combo;
            this.loads = loads;
        }

        LinearStaticResultCase(LinearStaticResultCase toClone, IReadReference reference)
            : base(toClone, reference)
        {
            // Looks up the combination with the same ID in the reference; the original's
            // combination must be non-null or reading its ID throws.
            mCombination = reference.FindObjectByID<FactoredCombination>(toClone.mCombination.ID);
            loads = toClone.LoadBuilder;
        }

        public override ResultCase DeepClone(IReadReference reference)
        {
            return new LinearStaticResultCase(this, reference);
        }

        public override ResultCaseType ResultCaseType => ResultCaseType.Static;

        public override IResultParent Parent => mCombination;

        public override void SetParent(IResultParent parent)
        {
            var theirParent = parent as FactoredCombination;
            // A parent that is not a FactoredCombination becomes null after the cast, which the
            // assertion reports before it is stored.
            Debugging.AssertObject(theirParent, "parent sent to LinearStaticResultCase");
            mCombination = theirParent;
        }

        protected override FactoredLoads.Builder LoadBuilder => loads;

        public override bool HasNonlinearElements => false;

        public override bool IncludesGeometricK => false;

        public override string FullName => mCombination.Name;
    }
}
