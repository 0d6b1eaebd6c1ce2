using IXRARIX.Core.Engineering;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;
using IXRARIX.FEA.Load;
using IXRARIX.FEA.Model;

namespace IXRARIX.FEA.Load
{
    /// <summary>
    /// Loads that are applied on the rigid diaphragm
    /// </summary>
    public class RigidDiaphragmLoad : FEAData
    {
        Node mNode;
        double[] mMagnitude;
        GlobalDOF mDirection;
        bool mIsSettlement;

        //parent class reference
        RigidDiaphragm mDiaphragm;

        /// <summary>
        /// Define a Node Load
        /// </summary>
        /// <param name="id">ID of the load</param>
        /// <param name="n">Node to which load is applied</param>
        /// <param name="magnitude">Magnitude of load</param>
        /// <param name="direction">GlobalDOF</param>
        /// <param name="isSettlement">is the load a settlement load i.e. No Modified load type</param>
        public RigidDiaphragmLoad(string id, Node n, double magnitude, GlobalDOF direction, bool isSettlement)
            : base(id)
        {
            Debugging.AssertCondition(n != null, "node does not exist");
            Debugging.AssertCondition(DoubleUtility.NotZero(magnitude), "magnitude must not be zero");
            // A settlement may only be prescribed on a dof that is fixed at the node.
            if (isSettlement)
                Debugging.AssertCondition(n.IsFixed(direction), "node displacement must be fixed");

            mNode = n;
            mMagnitude = new double[6];
            var num = (int)direction;
            // Only the first six dof values are stored. Any other direction leaves all magnitudes
            // at zero while still recording the direction.
            if (num >= 0 && num < 6)
                mMagnitude[num] = magnitude;
            mDirection = direction;            
            mIsSettlement = isSettlement;
        }

        //public properties
        /// <summary>
        /// Node to which load is applied
        /// </summary>
        public Node Node { get { return mNode; } }

        /// <summary>
        /// Load direction
        /// </summary>
        public GlobalDOF Direction { get { return mDirection; } }

        /// <summary>
        /// If true, node load settles the structure, otherwise it is  a standard load
        /// </summary>
        public bool IsSettlement { get { return mIsSettlement; } }
        
        /// <summary>
        /// The <see cref="RigidDiaphragm"/> that owns this load
        /// </summary>
        public RigidDiaphragm Diaphragm { get { return mDiaphragm; } }


        //public methods
        /// <summary>
        /// Clears the passed magnitudes; no nodal load is produced
        /// </summary>
        public Node NodalLoad(double[] mags)
        {
            // The caller's array is always zeroed and null is returned, so no nodal load comes
            // from this method. The array must hold at least six entries.
            mags[0] = mags[1] = mags[2] = mags[3] = mags[4] = mags[5] = 0;

            return null;
        }

        /// <summary>
        /// Returns the magnitude of the load applied in the passed position
        /// </summary>
        public double Magnitude(GlobalDOF p)
        {
            Debugging.AssertCondition(mDiaphragm != null, "diaphragm does not exist");
            var i = (int)p;
            Debugging.AssertCondition(i >= 0 && i < 6, "index out of range");

            // A diaphragm normal to an axis reports only the two in-plane translations and the
            // rotation about its normal. Every other component reads as zero even if stored.
            if (mDiaphragm.NormalDirection == Cartesian.X)
            {
                if (p == GlobalDOF.DY || p == GlobalDOF.DZ || p == GlobalDOF.RX)
                    return mMagnitude[i];
                else
                    return 0;
            }
            else if (mDiaphragm.NormalDirection == Cartesian.Y)
            {
                if (p == GlobalDOF.DX || p == GlobalDOF.DZ || p == GlobalDOF.RY)
                {
                    return mMagnitude[i];
                }
                else
                    return 0;
            }
            else if (mDiaphragm.NormalDirection == Cartesian.Z)
            {
                if (p == GlobalDOF.DX || p == GlobalDOF.DY || p == GlobalDOF.RZ)
                    return mMagnitude[i];
                else
                    return 0;
            }

            //any other orientation
            return mMagnitude[i];
        }

        /// <summary>
        /// Sets the magnitude of the load in the direction of the indicated dof to be the passed value 
        /// </summary>
        public void Magnitude(double value, GlobalDOF p)
        {
            var i = (int)p;
            Debugging.AssertCondition(i >= 0 && i < 6, "index out of range");
            // The setter does not filter by diaphragm orientation, so a stored value may read back
            // as zero from the getter.
            mMagnitude[i] = value;
        }
    }
}
