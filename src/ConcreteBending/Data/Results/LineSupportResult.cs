/*
 * Holds the vertical force and moment reported for one line support, tied to the Member it sits
 * on. Copies are re-pointed to the matching member in another project through the base clone
 * constructor, and drawing is delegated to a static hook.
 */
using System;
using IXRARIX.ConcreteBending.Data.Structure;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;

namespace IXRARIX.ConcreteBending.Data.Results
{
    public class LineSupportResult : Result<Member>
    {
        /// <summary>
        /// Set from outside; when it is null, CreateVisual draws nothing.
        /// </summary>
        public static Action<LineSupportResult> GraphicsFactory;

        private readonly double mForceZ;
        private readonly double mMoment;
        public LineSupportResult(string name, Member wall, double f, double m)
            : base(name, wall)
        {
            this.mForceZ = f;
            this.mMoment = m;
        }

        /// <summary>
        /// Copies the two values; the base constructor re-resolves the member by its ID.
        /// </summary>
        private LineSupportResult(IReadReference project, LineSupportResult toClone)
            : base(project, toClone)
        {
            this.mForceZ = toClone.ForceZ;
            this.mMoment = toClone.Moment;
        }

        public LineSupportResult DeepClone(IReadReference project)
        {
            return new LineSupportResult(project, this);
        }

        protected override void CreateVisual()
        {
            GraphicsFactory?.Invoke(this);
        }

        public double ForceZ
        {
            get
            {
                return mForceZ;
            }
        }
        public double Moment
        {
            get
            {
                return mMoment;
            }
        }

        /// <summary>
        /// True if either stored value is NaN or infinite.
        /// </summary>
        public bool HasNanOrInfinity()
        {
            return ForceZ.IsNanOrInfinity() || Moment.IsNanOrInfinity();
        }
    }
}
