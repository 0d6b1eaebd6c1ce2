using IXRARIX.Core.Engineering;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;

namespace IXRARIX.Design.Members.KFactors
{
    /// <summary>
    /// Basic information about a member that is used to calculate K facotrs
    /// </summary>
    public sealed class KMember : ILine3D, IVector3D
    {
        private readonly int mID;
        private readonly KNode mNode1;
        private readonly KNode mNode2;
        private readonly double mLength;
        private readonly double mIz;
        private readonly double mIy;
        private readonly double mE;
        private readonly IVector3D mLocalX;
        private readonly IVector3D mLocalY;
        private readonly IVector3D mLocalZ;
        private readonly EndReleases mReleases;

        /// <summary>
        /// Construct the bassic value of a K-Model member
        /// </summary>
        /// <param name="id">A unique ID to identify this member</param>
        /// <param name="n1">The start node</param>
        /// <param name="n2">The end node</param>
        /// <param name="iz">I in the Z direction</param>
        /// <param name="iy">I in the Y direction</param>
        /// <param name="e">The young's modulus</param>
        /// <param name="localX">+X direction of the local axis system</param>
        /// <param name="localY">+Y direction of the local axis system</param>
        /// <param name="localZ">+Z direction of the local axis system</param>
        /// <param name="releases">Member releases</param>
        public KMember(int id, KNode n1, KNode n2, double iz, double iy, double e, IVector3D localX, IVector3D localY, IVector3D localZ, EndReleases releases)
        {
            Debugging.AssertObject(n1, "n1 sent to KMember");
            Debugging.AssertObject(n2, "n2 sent to KMember");
            // Reference comparison: two different node objects at the same point pass this check
            // but then fail the length check.
            Debugging.AssertCondition(n1 != n2, "same node sent to KMember");
            Debugging.AssertCondition(iz>0, "iz sent to KMember");
            Debugging.AssertCondition(iy>0, "iy sent to KMember");
            Debugging.AssertCondition(e>0, "e sent to KMember");
            Debugging.AssertObject(localX, "localX sent to KMember");
            Debugging.AssertObject(localY, "localY sent to KMember");
            Debugging.AssertObject(localZ, "localZ sent to KMember");
            mID = id;
            mNode1 = n1;
            mNode2 = n2;
            mIz = iz;
            mIy = iy;
            mE = e;
            // The axes are stored through ToImmutable, so the member's orientation stays fixed
            // after construction.
            mLocalX = localX.ToImmutable();
            mLocalY = localY.ToImmutable();
            mLocalZ = localZ.ToImmutable();
            mReleases = releases;
            // Length is taken from the node positions, not from any supplied value; GCalculator
            // divides by it.
            mLength = Node1.DistanceTo(Node2);
            Debugging.AssertCondition(Length > 0, "zero length member sent to KMember");
        }

        /// <summary>
        /// The ID of this KMember
        /// </summary>
        public int ID { get { return mID; } }

        /// <summary>
        /// The start node
        /// </summary>
        public KNode Node1 { get { return mNode1; } }

        /// <summary>
        /// the end node
        /// </summary>
        public KNode Node2 { get { return mNode2; } }

        /// <summary>
        /// The length of the member
        /// </summary>
        public double Length { get { return mLength; } }

        /// <summary>
        /// I in the Z direction
        /// </summary>
        public double Iz { get { return mIz; } }

        /// <summary>
        /// I in the Y direction
        /// </summary>
        public double Iy { get { return mIy; } }

        /// <summary>
        /// the young's modulus
        /// </summary>
        public double E { get { return mE; } }

        /// <summary>
        /// +X direction of the local axis system
        /// </summary>
        public IVector3D LocalX { get { return mLocalX; } }

        /// <summary>
        /// +Y direction of the local axis system
        /// </summary>
        public IVector3D LocalY { get { return mLocalY; } }

        /// <summary>
        /// +Z direction of the local axis system
        /// </summary>
        public IVector3D LocalZ { get { return mLocalZ; } }

        /// <summary>
        /// The member releases
        /// </summary>
        public EndReleases Releases { get { return mReleases; } }

        IPoint3D ILine3D.StartPoint
        {
            get { return Node1; }
        }

        IPoint3D ILine3D.EndPoint
        {
            get { return Node2; }
        }
        double IVector3D.X
        {
            // Viewed as a vector, the member runs from Node1 to Node2, which is what IsParallel
            // comparisons use.
            get { return Node2.X-Node1.X; }
        }
        double IVector3D.Y
        {
            get { return Node2.Y - Node1.Y; }
        }
        double IVector3D.Z
        {
            get { return Node2.Z - Node1.Z; }
        }
    }
}
