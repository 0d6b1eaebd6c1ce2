using IXRARIX.Core.Geometry;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Engineering;
using IXRARIX.Core.Utility;

namespace IXRARIX.FEA.Model
{
    /// <summary>
    /// Node of element (beam)  or nodal mass/load
    /// </summary>
    public class Node : FEAData, IPoint3D, IBoundsProvider, IBox3D
    {

        /// <summary>
        /// Node cannot be re-located -- too many other referenced parameters.
        /// Create a new one instead
        /// 
        /// Use native type double as this is a basic, immutable type
        /// </summary>
        private readonly ImmutablePoint3D mLocation;
        /// <summary>
        /// DOFs supported (and hence not active as a variables in the stiffness matrix)
        /// By default, nodes are free in all directions;  supports will set some directions to be fixed.
        /// No spring supports or constraint equations are allowed.
        /// All DOFs are global.
        /// </summary>
        private SupportDOFs mSupport;
        /// <summary>
        /// This is used to calculate nodal masses for modal analysis and/or time-variant load cases
        /// </summary>
        private readonly double mTranslationalMass;
        /// <summary>
        /// This is used to calculate nodal masses for modal analysis and/or time-variant load cases
        /// </summary>
        private readonly double mRotationalMass;
        /// <summary>
        /// This is a hack that was used in the aluminum LRFD specification around 2000 CE.
        /// Struts connecting to the heels of scissor truss ends did not experience normal loads.
        /// The load was specified in the LRFD to be half the strut's normal force applied at the
        /// joint into which it connected, which caused this instability hack.
        /// </summary>
        private readonly bool mIsScissor;
        /// <summary>
        /// Overload for a node with no supports and no mass; only this overload and the full one
        /// can mark a node as scissor.
        /// </summary>
        public Node(string id, IPoint3D p, bool isScissor) : base(id)
        {
            // The assert runs before the copy, so a missing point is reported here rather than
            // carried into an immutable location that can never be replaced.
            Debugging.AssertCondition(p.Exists(), "point p does not exist");
            // The point is copied into an immutable location, so later changes to p do not move
            // the node.
            mLocation = new ImmutablePoint3D(p);
            mSupport = SupportDOFs.None;
            mTranslationalMass = 0.0;
            mRotationalMass = 0.0;
            mIsScissor = isScissor;
        }
        /// <summary>
        /// Overload for a supported node with no mass; the node is never a scissor node.
        /// </summary>
        public Node(string id, IPoint3D p, SupportDOFs support) : base(id)
        {
            Debugging.AssertCondition(p.Exists(), "point p does not exist");
            mLocation = new ImmutablePoint3D(p);
            mSupport = support;
            mTranslationalMass = 0.0;
            mRotationalMass = 0.0;
            mIsScissor = false;
        }
        /// <summary>
        /// Masses of zero are allowed and mean the node adds nothing to the nodal mass; only
        /// negative values fail the asserts.
        /// </summary>
        public Node(string id, IPoint3D p, SupportDOFs support, double tmass, double rmass, bool isScissor) : base(id)
        {
            Debugging.AssertCondition(p.Exists(), "point p does not exist");
            Debugging.AssertCondition(tmass >= 0, "tmass must be positive");
            Debugging.AssertCondition(rmass >= 0, "rmass must be positive");
            mLocation = new ImmutablePoint3D(p);
            mSupport = support;
            mTranslationalMass = tmass;
            mRotationalMass = rmass;
            mIsScissor = isScissor;
        }
        public double X { get { return mLocation.X; } }
        public double Y { get { return mLocation.Y; } }
        public double Z { get { return mLocation.Z; } }
        public double TranslationalMass { get { return mTranslationalMass; } }
        public double RotationalMass { get { return mRotationalMass; } }
        /// <summary>
        /// True if all of this node's support[] are SupportType.Free
        /// </summary>
        public bool IsAllFree { get { return mSupport == SupportDOFs.None; } }
        /// <summary>
        /// True if all of this node's support[] are SupportType.Fixed
        /// </summary>
        public bool IsAllFixed { get { return mSupport == SupportDOFs.Fixed; } }
        /// <summary>
        /// Get that should probably not be used except by the FEA Assembler.
        /// </summary>
        public SupportDOFs Support { get { return mSupport; } }
        public bool IsScissor { get { return mIsScissor; } }
        /// <summary>
        /// For making the Modal Mass matrix
        /// </summary>
        public bool IsWarpingFixed { get { return false; } }  //currently no support for torsion for a Node.
        /// <summary>
        /// True if the specified combination DOFs are all not supported (free)/
        /// Any supported DOF if ignored for this return value.
        /// </summary>
        public bool IsFree(SupportDOFs dofs)
        {
            // SupportDOFs is a bit set, so this is true only when none of the requested bits are
            // supported. Passing SupportDOFs.None always gives true.
            return (mSupport & dofs) == 0;
        }
        /// <summary>
        /// True if any of the specified DOFs are supported
        /// </summary>
        public bool IsFixed(SupportDOFs dofs)
        {
            // True when at least one requested DOF is supported, not all of them. Passing
            // SupportDOFs.None always gives false.
            return !IsFree(dofs);
        }
        /// <summary>
        /// True if the indexed DOF is free
        /// index into IFiniteNode.Support
        /// </summary>
        public bool IsFree(GlobalDOF dof)
        {
            // The global DOF is first mapped to its single support bit so the same mask test as
            // the combined overload applies.
            SupportDOFs sdof = DegreesOfFreedom.GlobalToSupport(dof);
            return (mSupport & sdof) == 0;
        }
        /// <summary>
        /// True if the indexed DOF is fixed
        /// index into IFiniteNode.Support
        /// </summary>
        public bool IsFixed(GlobalDOF dof)
        {
            // Delegates to the combined overload, so a DOF maps to fixed exactly when its support
            // bit is set.
            SupportDOFs sdof = DegreesOfFreedom.GlobalToSupport(dof);
            return !IsFree(sdof);
        }
        /// <summary>
        /// Support bits are only ever added here, never cleared. Adding a DOF that is already
        /// supported changes nothing, so repeated calls are harmless.
        /// </summary>
        public void AddSupport(SupportDOFs newdofs)
        {
            mSupport |= newdofs;
        }
        /// <summary>Bounds</summary>
        public IBox3D Bounds { get { return this; } }
        /// <summary>Minimum point for point cloud bounds</summary>
        IPoint3D IBox3D.MinimumPoint { get { return this; } }
        /// <summary>Maximum point for point cloud bounds</summary>
        IPoint3D IBox3D.MaximumPoint { get { return this; } }
    }
}
