/*
 * Holds one nodal load as a magnitude plus a nested Location key made of a node index, a global
 * DOF and a settlement flag. Location has value equality over all three fields, so separately
 * built locations with the same contents compare equal.
 */
using IXRARIX.Core.Engineering;

namespace IXRARIX.FEA.Load.Combined
{
    public sealed class BasicNodeLoad
    {
        private readonly double mMagnitude;
        private readonly Location mLocation;


        public double Magnitude { get { return mMagnitude; } }
        public Location LoadLocation { get { return mLocation; } }


        public BasicNodeLoad(
            double magnitude,
            Location loadLocation)
        {
            mLocation = loadLocation;
            mMagnitude = magnitude;
        }

        public sealed class Location
        {
            /// <summary>
            /// Exposed as ModelObject and compared as a plain int index.
            /// </summary>
            private readonly int mNode;
            private readonly GlobalDOF mDOF;
            private readonly bool mIsSettlement;

            public int ModelObject { get { return mNode; } }
            public GlobalDOF DOF { get { return mDOF; } }
            public bool IsSettlement { get { return mIsSettlement; } }

            public Location(int modelObject, GlobalDOF dof, bool isSettlement)
            {
                mNode = modelObject;
                mDOF = dof;
                mIsSettlement = isSettlement;
            }

            public override bool Equals(object obj)
            {
                var obj1 = obj as Location;
                // Returns false for null or non-Location arguments, and all three fields must
                // match, so a settlement and a force at the same node and DOF are distinct
                // locations.
                return ((obj1 != null)
                    && (ModelObject == obj1.ModelObject)
                    && (DOF == obj1.DOF)
                    && (IsSettlement == obj1.IsSettlement));
            }

            public override int GetHashCode()
            {
                // Hashing only the DOF stays consistent with Equals, because equal locations
                // always share a DOF.
                return mDOF.GetHashCode();
            }
        }
    }
}
