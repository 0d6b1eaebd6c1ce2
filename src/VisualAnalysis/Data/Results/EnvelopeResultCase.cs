/*
 * Holds an envelope result case whose name, parent, nonlinearity flag and geometric-stiffness flag
 * are values supplied at construction rather than derived from a load combination. DeepClone
 * copies these values and looks the parent up again by ID in the target reference.
 */
using IXRARIX.FEA;
using IXRARIX.FEA.Load;
using IXRARIX.FEA.Results;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;
using IXRARIX.VisualAnalysis.Data.Loads;
using IXRARIX.VisualAnalysis.Data.Structure;

namespace IXRARIX.VisualAnalysis.Data.Results
{
    /// <summary>
    /// Represents a single envelope load case result.
    /// </summary>
    public class EnvelopeResultCase : ResultCase
    {
        private IResultParent mParent;
        private readonly bool mHasNonlinearElements;
        private readonly bool mIncludesKg;
        private readonly string mFullName;

        /// <summary>
        /// Passes null for the base constructor's three other arguments; the full name is stored as
        /// given and returned unchanged by FullName.
        /// </summary>
        public EnvelopeResultCase(ResultSet results, string fullName, IResultParent parent, bool hasNonlinearElements, bool includesKg) : 
            base(results, null, null, null)
        {
            mFullName = fullName;
            mParent = parent;
            mHasNonlinearElements = hasNonlinearElements;
            mIncludesKg = includesKg;
        }

        private EnvelopeResultCase(EnvelopeResultCase toClone, IReadReference reference) :
            base(toClone, reference)
        {
            // The parent is looked up by ID in the new reference, so the clone points at that
            // reference's object rather than the source's; the remaining fields are copied as
            // plain values.
            mParent = reference.FindObjectByID<IResultParent>( toClone.mParent.ID );
            mHasNonlinearElements = toClone.mHasNonlinearElements;
            mIncludesKg = toClone.mIncludesKg;
            mFullName = toClone.mFullName;
        }

        public override ResultCase DeepClone( IReadReference reference )
        {
            return new EnvelopeResultCase(this, reference);
        }

        public override IResultParent Parent => mParent;

        /// <summary>
        /// Lets the parent be reassigned after construction, asserting that the new parent is not
        /// null.
        /// </summary>
        public override void SetParent( IResultParent parent )
        {
            Debugging.AssertObject( parent, "parent sent to EnvelopeResultCase" );
            mParent = parent;
        }

        public override string FullName => mFullName;

        public override ResultCaseType ResultCaseType => ResultCaseType.Envelope;

        public override bool HasNonlinearElements => mHasNonlinearElements;

        public override bool IncludesGeometricK => mIncludesKg;
    }
}
