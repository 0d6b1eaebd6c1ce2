/*
 * Wraps an immutable cable result core for one cable and exposes its per-location values, timing
 * and extremes. Deep clones share the same core and only rebind to a new reference.
 */
using System;
using IXRARIX.Core.Engineering.Results;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;
using IXRARIX.VisualAnalysis.Data.Structure;

namespace IXRARIX.VisualAnalysis.Data.Results
{
    public class CableResult : Result<Cable>, ICableResult
    {
        /// <summary>
        /// Static hook called by CreateVisual; when it is unset, no visual is created.
        /// </summary>
        public static Action<CableResult> GraphicsFactory;

        private readonly ImmutableCableResult mCore;

        public CableResult(string name, Cable cable, ImmutableCableResult result)
            : base(name, cable)
        {
            Debugging.AssertObject(result, "result sent to CableResult");
            mCore = result;
        }

        private CableResult(IReadReference reference, CableResult toClone) : base(reference, toClone)
        {
            mCore = toClone.mCore;
        }

        public CableResult DeepClone(IReadReference reference)
        {
            return new CableResult(reference, this);
        }

        protected override void CreateVisual()
        {
            GraphicsFactory?.Invoke(this);
        }

        public string CableName => mCore.CableName;

        public double Length => mCore.Length;

        public int Locations => mCore.Locations;

        public double Offset(int location) => LineResultExtensions.EvenlySpacedOffset(this, location);

        public double this[CableResults type, int location] => mCore[type, location];

        public IWhen When(CableResults type, int location) => mCore.When(type, location);

        /// <summary>
        /// Scans every location: a positive key keeps the largest value, a negative key the
        /// smallest, and zero the value with the greatest magnitude, keeping its sign. For values
        /// 2, -5, 3 these give 3, -5 and -5. With no locations the result is 0.
        /// </summary>
        public double MaximumResult(CableResults d, int key)
        {
            double maximum = 0;
            for(int i=0;i<Locations;i++)
            {
                double val = mCore[d,i];
                // Seeds the running value from the first location, so an all-negative set is not
                // capped at 0.
                if (i == 0) maximum = val;

                if (key > 0)
                {
                    if (val > maximum) maximum = val;
                }
                else if (key < 0)
                {
                    if (val < maximum) maximum = val;
                }
                else
                {
                    if (Math.Abs(val) > Math.Abs(maximum)) maximum = val;
                }
            }

            return maximum;
        }
    }
}
