/*
 * Wraps an immutable spring result core for one spring and exposes its local force and its
 * displacement in each global direction. Deep clones rebind to a new reference but share the same
 * core.
 */
using System;
using IXRARIX.Core.Engineering;
using IXRARIX.Core.Engineering.Results;
using IXRARIX.Core.Interfaces;
using IXRARIX.VisualAnalysis.Data.Structure;

namespace IXRARIX.VisualAnalysis.Data.Results
{
    public class SpringResult : Result<Spring>, ISpringResult
    {
        public static Action<SpringResult> GraphicsFactory;

        private ImmutableSpringResult mCore;

        public SpringResult(string name, ImmutableSpringResult result, Spring spring)
            : base(name, spring)
        {
            mCore = result;
        }

        private SpringResult(IReadReference reference, SpringResult toClone) : base(reference, toClone)
        {
            mCore = toClone.mCore;
        }

        public SpringResult DeepClone(IReadReference reference)
        {
            return new SpringResult(reference, this);
        }

        protected override void CreateVisual()
        {
            // Expects the static GraphicsFactory hook to be assigned before any visual is
            // requested.
            GraphicsFactory(this);
        }

        public ISpring Spring => ModelObject;

        public double LocalForce => mCore.LocalForce;

        public double Displacement(GlobalDOF dof)
        {
            return mCore.Displacement(dof);
        }
    }
}
