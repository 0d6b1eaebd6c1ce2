/*
 * Extends a nodal result with per-direction velocity and acceleration, read from a core object
 * held in mCore. The increment methods never edit fields directly; each assigns the object
 * returned by the core's own increment call back to mCore, so Velocity, Acceleration and
 * DynamicCore always read the most recently assigned core.
 */
using IXRARIX.Core.Engineering;
using IXRARIX.Core.Engineering.Results;
using IXRARIX.FEA.Model;

namespace IXRARIX.FEA.Results.Engine
{
    [System.Serializable]
    public class DynamicNodalResult : NodalResult
    {
        private IXRARIX.Core.Engineering.Results.ImmutableDynamicNodeResult mCore;

        public DynamicNodalResult(Node n)
            : base(n)
        {
            mCore = new IXRARIX.Core.Engineering.Results.ImmutableDynamicNodeResult();
        }

        public double Velocity(GlobalDOF dir)
        {
            return mCore.Velocity(dir);
        }

        public double Acceleration(GlobalDOF dir)
        {
            return mCore.Acceleration(dir);
        }

        public ImmutableDynamicNodeResult DynamicCore
        {
            get { return mCore; }
        }

        public void IncrementVelocities(double[] deltaV)
        {
            mCore = mCore.IncrementVelocities(deltaV);
        }

        public void IncrementAccelerations(double[] deltaA)
        {
            mCore = mCore.IncrementAccelerations(deltaA);
        }
    }
}
