/*
 * Holds the outcome of a response spectrum run for a response case: a base shear vector and one
 * response factor point per entry of the sequence passed in. Both are stored in immutable form,
 * which lets a deep clone reuse them as they are while the parent case is re-resolved by ID in the
 * reference. The statics check and self-weight passed to the base are null, and the mode-shape
 * case is read through the current parent.
 */
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;
using IXRARIX.FEA;
using IXRARIX.VisualAnalysis.Data.Loads;
using IXRARIX.VisualAnalysis.Data.Structure;
using System.Collections.Generic;
using System.Collections.Immutable;

namespace IXRARIX.VisualAnalysis.Data.Results
{
    public class ResponseSpectrumResultCase : ResultCase
    {
        ResponseCase mParent;
        readonly ImmutablePoint3D mBaseShear;
        readonly ImmutableList<ImmutablePoint3D> mResponseFactors;

        public ResponseSpectrumResultCase(ResultSet results, ResponseCase parent, IPoint3D baseShear, IEnumerable<ImmutablePoint3D> responseFactors)
            : base(results, null, null, null)
        {
            // The asserts come first because the following lines dereference baseShear and
            // enumerate responseFactors.
            Debugging.AssertObject(parent, "parent sent to ResponseSpectrumResultCase");
            Debugging.AssertObject(baseShear, "baseShear sent to ResponseSpectrumResultCase");
            Debugging.AssertObject(responseFactors, "responseFactors sent to ResponseSpectrumResultCase");
            mParent = parent;
            mBaseShear = baseShear.ToImmutable();
            mResponseFactors = responseFactors.ToImmutableList();
        }

        ResponseSpectrumResultCase(ResponseSpectrumResultCase toClone, IReadReference reference)
            : base(toClone, reference)
        {
            mParent = reference.FindObjectByID<ResponseCase>(toClone.mParent.ID);
            mBaseShear = toClone.mBaseShear;
            mResponseFactors = toClone.mResponseFactors;
        }

        public override ResultCase DeepClone(IReadReference reference)
        {
            return new ResponseSpectrumResultCase(this, reference);
        }

        /// <summary>
        /// iMode is a zero-based position in the stored list, so with three factors the valid
        /// values are 0 to 2 and anything else makes the ImmutableList indexer throw
        /// ArgumentOutOfRangeException.
        /// </summary>
        public IPoint3D ResponseFactor(int iMode)
        {
            return mResponseFactors[iMode];
        }

        public IPoint3D BaseShear => mBaseShear;

        public override ResultCaseType ResultCaseType => ResultCaseType.DynamicResponse;

        public override IResultParent Parent => mParent;

        public override void SetParent(IResultParent parent)
        {
            var theirParent = parent as ResponseCase;
            Debugging.AssertObject(theirParent, "parent sent to ResponseSpectrumResultCase");
            mParent = theirParent;
        }

        public ModeShapeCase ModeShapeCase => mParent.ModeShapeCase;

        public override bool HasNonlinearElements => false;

        public override bool IncludesGeometricK => false;

        public override string FullName => mParent.Name;
    }
}
