/*
 * Holds a load on one plate with one magnitude per plate node, kept in a fixed four-slot array
 * whose values start at zero.
 */
namespace IXRARIX.FEA.Load
{
    public class PlateLoad : Load
    {

        private IXRARIX.FEA.Model.Plate mPlate;
        private PlateLoadType mLoadType;
        /// <summary>
        /// Indexed by zero-based plate node; the accessors only debug-check the index against the
        /// plate's node count, and any index of 4 or more exceeds the array.
        /// </summary>
        private double[] mMagnitude;


        /// <summary>
        /// The magnitudes stay 0 until they are set through Magnitude(node, value).
        /// </summary>
        public PlateLoad(string id, IXRARIX.FEA.Model.Plate m, PlateLoadType type) : base(id)
        {
            mMagnitude = new double[4];
            IXRARIX.Core.Utility.Debugging.AssertObject(m, "FEA Plate passed to PlateLoad");
            mPlate = m;		
            mLoadType = type;
        }

        public PlateLoad(string id, IXRARIX.FEA.Model.Plate m, PlateLoadType type, double p1, double p2, double p3, double p4) : base(id)
        {
            mMagnitude = new double[4];
            IXRARIX.Core.Utility.Debugging.AssertObject(m, "FEA Plate passed to PlateLoad");
            mPlate = m;
            mLoadType = type;

            mMagnitude[0] = p1;
            mMagnitude[1] = p2;
            mMagnitude[2] = p3;
            mMagnitude[3] = p4;
        }

        /// <summary>
        /// Copies the four magnitudes into a new array, so editing the copy leaves the source
        /// unchanged, while the plate reference is shared.
        /// </summary>
        public PlateLoad(PlateLoad l) : base(l)
        {
            mMagnitude = new double[4];
            mPlate = l.mPlate;
            mLoadType = l.mLoadType;
            for(int i = 0; i < 4; i++)
            {
                mMagnitude[i] = l.mMagnitude[i];
            }
        }

        public IXRARIX.FEA.Model.Plate Plate
        {
            get { return mPlate; }
        }

        public PlateLoadType LoadType
        {
            get { return mLoadType; }
        }

        public double Magnitude(int zeroBasedNode)
        {
            IXRARIX.Core.Utility.Debugging.AssertCondition(mPlate != null, "plate does not exist");
            IXRARIX.Core.Utility.Debugging.AssertCondition(zeroBasedNode >= 0 && zeroBasedNode < mPlate.NodeCount, "zeroBasedNode out of range");
            return mMagnitude[zeroBasedNode];
        }

        public void Magnitude(int zeroBasedNode, double magnitude)
        {
            IXRARIX.Core.Utility.Debugging.AssertCondition(mPlate != null, "plate does not exist");
            IXRARIX.Core.Utility.Debugging.AssertCondition(zeroBasedNode >= 0 && zeroBasedNode < mPlate.NodeCount, "zeroBasedNode out of range");
            mMagnitude[zeroBasedNode] = magnitude;
        }
    }
}
