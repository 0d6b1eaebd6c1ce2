/*
 * Wraps an IMemberResult core and binds it to a Member in the structure model, forwarding every
 * geometric and result query to the core unchanged. DeepClone re-resolves the member in another
 * project while reusing the same core object, so the clone and the original share their result
 * data. Rendering goes through a static GraphicsFactory hook that is invoked only when set.
 */
using IXRARIX.ConcreteBending.Data.Structure;
using IXRARIX.Core.Engineering.Results;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;
using System;

namespace IXRARIX.ConcreteBending.Data.Results
{
    public class MemberResult : Result<Member>, IMemberResult
    {
        public static Action<MemberResult> GraphicsFactory;

        private readonly IMemberResult mCore;
        public MemberResult(string name, Member member, IMemberResult core)
            : base(name, member)
        {
            // The core is checked with AssertObject before it is stored, since every query below
            // forwards to it.
            core.AssertObject("core sent to MemberResult ctor");
            this.mCore = core;
        }

        private MemberResult(IReadReference reference, MemberResult toClone)
            : base(reference, toClone)
        {
            // This is the same core reference, not a copy; only the model object differs between
            // the clone and the original.
            this.mCore = toClone.mCore;
        }

        public MemberResult DeepClone(IReadReference reference)
        {
            return new MemberResult(reference, this);
        }

        protected override void CreateVisual()
        {
            GraphicsFactory?.Invoke(this);
        }

        public IMemberResult Core { get { return mCore; } }
        public string MemberName
        {
            get { return mCore.MemberName; }
        }
        public ILine3D UndisplacedLocation
        {
            get { return mCore.UndisplacedLocation; }
        }
        public double Length
        {
            get { return mCore.Length; }
        }
        public int Locations
        {
            get { return mCore.Locations; }
        }
        public double Offset(int location)
        {
            return mCore.Offset(location);
        }
        /// <summary>
        /// The three indexer overloads pick the quantity by enum type (stress, force or
        /// displacement) at a location index.
        /// </summary>
        public double this[MemberStress type, int location]
        {
            get { return mCore[type, location]; }
        }
        public double this[MemberForce type, int location]
        {
            get { return mCore[type, location]; }
        }
        public double this[MemberDisplacement type, int location]
        {
            get { return mCore[type, location]; }
        }
        public IWhen When(MemberDisplacement type, int location)
        {
            return mCore.When(type, location);
        }
        public IWhen When(MemberForce type, int location)
        {
            return mCore.When(type, location);
        }
        public IWhen When(MemberStress type, int location)
        {
            return mCore.When(type, location);
        }
    }
}
