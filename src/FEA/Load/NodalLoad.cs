/*
 * Represents a named load at one node along one global DOF. The load is either a force or a
 * settlement, and IsForce is simply the negation of the settlement flag. The constructor asserts
 * that the node exists and that a settlement only acts along a direction the node has fixed.
 */
using IXRARIX.Core.Engineering;
using IXRARIX.Core.Utility;

using IXRARIX.FEA.Model;

namespace IXRARIX.FEA.Load
{
    public class NodalLoad : Load
    {
        private readonly Node mNode;
        private readonly double mMagnitude;
        private readonly GlobalDOF mFreedom;
        private readonly bool mIsSettlement;

        public NodalLoad(
            string id,
            Node n,
            double magnitude,
            GlobalDOF direction,
            bool isSettlement)
            : base(id)
        {
            Debugging.AssertObject(n, "node sent to NodalLoad");
            // A settlement is a prescribed movement of a support, so it is only accepted along a
            // fixed DOF; force loads are accepted whatever the node's fixity.
            Debugging.AssertCondition(!isSettlement || n.IsFixed(direction), "node settlement must be in fixed direction");
            mNode = n;
            mMagnitude = magnitude;
            mFreedom = direction;
            mIsSettlement = isSettlement;
        }

        public Node Node
        {
            get { return mNode; }
        }

        public double Magnitude
        {
            get { return mMagnitude; }
        }

        public GlobalDOF Direction
        {
            get { return mFreedom; }
        }

        public bool IsSettlement
        {
            get { return mIsSettlement; }
        }

        public bool IsForce
        {
            get { return !IsSettlement; }
        }
    }        
}
