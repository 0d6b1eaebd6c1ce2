/*
 * Holds the results of a static run for a factored combination that may include nonlinear
 * elements, geometric stiffness and a load scale, all fixed at construction. The flags and the
 * scale are reported through overrides of ResultCase members and also shape FullName. A deep clone
 * re-resolves the combination by ID in the reference and takes the other values from the
 * original's properties.
 */
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;
using IXRARIX.FEA;
using IXRARIX.FEA.Results;
using IXRARIX.VisualAnalysis.Data.Loads;
using IXRARIX.VisualAnalysis.Data.Structure;

namespace IXRARIX.VisualAnalysis.Data.Results
{
    public class NonLinearStaticResultCase : ResultCase
    {
        FactoredCombination mCombination;
        readonly double scale;
        readonly bool hasNonlinearElements;
        readonly bool includesKg;
        readonly FactoredLoads.Builder loads;

        public NonLinearStaticResultCase(ResultSet results, StaticsCheck staticsCheck,
            IVector3D selfWeight,
            IPoint3D selfWeightLocation,
            FactoredCombination combo,
            FactoredLoads.Builder loads,
            bool hasNonlinearElements,
            bool includesKg,
            double scale)
            : base(results, staticsCheck, selfWeight, selfWeightLocation)
        {
            mCombination = combo;
            this.includesKg = includesKg;
            this.hasNonlinearElements = hasNonlinearElements;
            this.scale = scale;
            this.loads = loads;
        }

        /// <summary>
        /// Protected so subclasses can clone through it; it reads Scale, HasNonlinearElements,
        /// IncludesGeometricK and LoadBuilder through the virtual properties, so a subclass
        /// override of those feeds its values into the copy.
        /// </summary>
        protected NonLinearStaticResultCase(NonLinearStaticResultCase toClone, IReadReference reference)
            : base(toClone, reference)
        {
            mCombination = reference.FindObjectByID<FactoredCombination>(toClone.mCombination.ID);
            includesKg = toClone.IncludesGeometricK;
            hasNonlinearElements = toClone.HasNonlinearElements;
            scale = toClone.Scale;
            loads = toClone.LoadBuilder;
        }

        public override ResultCase DeepClone(IReadReference reference)
        {
            return new NonLinearStaticResultCase(this, reference);
        }

        public override double Scale => scale;

        public override bool HasNonlinearElements => hasNonlinearElements;

        public override bool IncludesGeometricK => includesKg;

        public override ResultCaseType ResultCaseType => ResultCaseType.Static;

        public override IResultParent Parent => mCombination;

        protected override FactoredLoads.Builder LoadBuilder => loads;

        public override void SetParent(IResultParent parent)
        {
            var theirParent = parent as FactoredCombination;
            Debugging.AssertObject(theirParent, "parent sent to NonLinearStaticResultCase");
            mCombination = theirParent;
        }

        public override string FullName
        {
            get
            {
                var toReturn = mCombination.Name;
                if (IncludesGeometricK)
                {
                    toReturn += " Second Order";
                }

                // The suffix appears only when the scale differs from 1.0 under
                // DoubleUtility.Equals; e.g. combination "1.2D+1.6L" with geometric stiffness and
                // scale 0.5 reads "1.2D+1.6L Second Order Load Scale = 50.00%", with the percent
                // format following the current culture.
                if (!DoubleUtility.Equals(1.0, Scale))
                {
                    toReturn += $" Load Scale = {Scale:P2}"; // P2 is a percentage to 2 decimal places
                }

                return toReturn;
            }
        }
    }
}
