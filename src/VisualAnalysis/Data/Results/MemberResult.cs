/*
 * Wraps a member's analysis results in a store object bound to a structural Member, forwarding
 * every stress, force, displacement, offset and When query to the core IMemberResult it was built
 * with. Visuals are made through a static GraphicsFactory hook that is set once for all instances;
 * if it is unset, CreateVisual does nothing.
 */
using IXRARIX.Core.Engineering;
using IXRARIX.Core.Engineering.Results;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;
using IXRARIX.VisualAnalysis.Data.Structure;
namespace IXRARIX.VisualAnalysis.Data.Results
{
    /// <summary>
    /// A result dataset for a single member
    /// </summary>
    public class MemberResult : Result<Member>, IMemberResult
    {
        public static System.Action<MemberResult> GraphicsFactory;
        readonly IMemberResult mCore;

        public MemberResult(string name, Member member, IMemberResult core) 
            : base(name, member)
        {
            // The assertion runs before storing, since every forwarding member dereferences mCore.
            Debugging.AssertObject(core, "core sent to MemberResult ctor");
            mCore = core;
        }

        MemberResult(IReadReference reference, MemberResult toClone)
            : base(reference, toClone)
        {
            // The clone keeps the original's core while the base constructor re-resolves the
            // member in the reference.
            mCore = toClone.mCore;
        }

        public MemberResult DeepClone(IReadReference reference)
        {
            return new MemberResult(reference, this);
        }

        protected override void CreateVisual()
        {
            GraphicsFactory?.Invoke(this);
        }

        public IMemberResult Core => mCore;

        public string MemberName => mCore.MemberName;

        public ILine3D UndisplacedLocation => mCore.UndisplacedLocation;

        public double Length => mCore.Length;

        public int Locations => mCore.Locations;

        public double Offset(int location) => mCore.Offset(location);

        public double this[MemberStress type, int location] => mCore[type, location];

        public double this[MemberForce type, int location] => mCore[type, location];

        public double this[MemberDisplacement type, int location] => mCore[type, location];

        public IWhen When(MemberDisplacement type, int location) => mCore.When(type, location);

        public IWhen When(MemberForce type, int location) => mCore.When(type, location);

        public IWhen When(MemberStress type, int location) => mCore.When(type, location);
    }
}
