/*
 * Represents a spring support at one node acting along a unit direction, with a stiffness, a
 * degree-of-freedom type and a one-way action. Instances come only from Build or BuildInfinite. An
 * infinite spring is stored with stiffness 1e20 and a flag, and each update method checks that
 * flag before changing the stiffness. The ISpring members expose the same state under the
 * interface's names.
 */
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Utility;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Engineering;
using IXRARIX.Core.Engineering.Results;

namespace IXRARIX.FEA.Model
{
    public class Spring : FEAData, ISpring
    {
        private readonly Node mNode;
        private readonly ImmutableVector mDirection;
        private readonly DOFType mType;
        private readonly OneWayAction mOneWayAction;
        private double mStiffness;
        private bool mIsInfinite;

        public static Spring BuildInfinite(string id, Node node, IVector3D direction, DOFType type, OneWayAction action)
        {
            // Sets the flag after the private constructor, which always starts a spring as finite.
            return new Spring(id, node, direction, type, action, 1.0e20) { mIsInfinite = true };
        }

        public static Spring Build(string id, Node node, IVector3D direction, DOFType type, OneWayAction action, double stiffness)
        {
            return new Spring(id, node, direction, type, action, stiffness);
        }

        private Spring(string id, Node node, IVector3D direction, DOFType type, OneWayAction action, double stiffness)
            : base(id)
        {
            Debugging.AssertObject(node, "node sent to Spring ctor");
            Debugging.AssertObject(direction, "direction sent to Spring ctor");
            Debugging.AssertCondition(direction.Length > 0, "direction vector must have positive length");
            Debugging.AssertCondition(stiffness > 0, "stiffness must be positive");
            mNode = node;
            mType = type;
            // The direction is stored normalized, so Cosine returns a true direction cosine
            // whatever length was passed in.
            mDirection = direction.Normalized().ToImmutable();
            mStiffness = stiffness;
            mOneWayAction = action;
            mIsInfinite = false;
        }

        public IVector3D Direction
        {
            get { return mDirection; }
        }

        public DOFType Type
        {
            get { return mType; }
        }

        public Node Node
        {
            get { return mNode; }
        }

        public double Stiffness
        {
            get { return mStiffness; }
        }

        public bool InfinitelyStiff
        {
            get { return mIsInfinite; }
        }

        /// <summary>
        /// Only for a spring that is currently infinite. It can give a new stiffness and, with
        /// isInfinite false, turn it into a finite spring.
        /// </summary>
        public void UpdateInfiniteStiffness(double k, bool isInfinite)
        {
            Debugging.CheckCondition(mIsInfinite);
            mStiffness = k;
            mIsInfinite = isInfinite;
        }

        /// <summary>
        /// Only for a finite spring; it stays finite.
        /// </summary>
        public void UpdateStiffness(double k)
        {
            Debugging.CheckCondition(!mIsInfinite);
            mStiffness = k;
            mIsInfinite = false;
        }

        /// <summary>
        /// Unconditional: any spring becomes infinite with the same 1e20 value that BuildInfinite
        /// uses.
        /// </summary>
        public void MakeInfinite()
        {
            mStiffness = 1.0e20;
            mIsInfinite = true;
        }

        /// <summary>
        /// Any one-way action other than Normal makes the spring nonlinear.
        /// </summary>
        public bool IsNonlinear => mOneWayAction != OneWayAction.Normal;

        public OneWayAction OneWayAction => mOneWayAction;

        public double Cosine(Cartesian dir)
        {
            // Component of the unit direction along an axis. For example, a direction given as (3,
            // 4, 0) is stored as (0.6, 0.8, 0), so the X cosine is 0.6.
            return mDirection.Component(dir);
        }

        string ISpring.Name => ProductID;

        IPoint3D ISpring.Location => mNode;

        IVector3D ISpring.Direction => mDirection;

        DOFType ISpring.SpringType => mType;

        double ISpring.Stiffness => mStiffness;

        OneWayAction ISpring.Action => mOneWayAction;
    }
}
