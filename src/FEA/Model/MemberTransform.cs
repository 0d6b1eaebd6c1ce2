/*
 * Builds an orientation from two end points and an angle beta by filling a 3x3 array through
 * Member.MemberTransformationMatrix, then keeps each row as an immutable vector. The indexer and
 * FillArray read those rows back as matrix entries, so the stored values cannot be changed after
 * Create.
 */
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Interfaces;

namespace IXRARIX.FEA.Model
{
    public class MemberTransform
    {
        private readonly IVector3D localX;
        private readonly IVector3D localY;
        private readonly IVector3D localZ;

        public static MemberTransform Create(IPoint3D n1, IPoint3D n2, double beta)
        {
            double[,] m = new double[3, 3];
            Member.MemberTransformationMatrix(n1, n2, beta, m);
            return new MemberTransform(m);
        }

        /// <summary>
        /// Row i of t becomes local axis i, and its columns 0, 1 and 2 become that vector's X, Y
        /// and Z.
        /// </summary>
        private MemberTransform(double[,] t)
        {
            localX = new ImmutableVector(t[0, 0], t[0, 1], t[0, 2]);
            localY = new ImmutableVector(t[1, 0], t[1, 1], t[1, 2]);
            localZ = new ImmutableVector(t[2, 0], t[2, 1], t[2, 2]);
        }

        public IVector3D LocalX { get { return localX; } }
        public IVector3D LocalY { get { return localY; } }
        public IVector3D LocalZ { get { return localZ; } }

        /// <summary>
        /// Any i other than 0 or 1 selects LocalZ, and any j other than 0 or 1 selects Z, so
        /// out-of-range indices do not throw; for example, this[5, -1] returns LocalZ.Z.
        /// </summary>
        public double this[int i, int j]
        {
            get 
            {
                IVector3D v = (i == 0 ? LocalX : (i == 1 ? LocalY : LocalZ));
                return (j == 0 ? v.X : (j == 1 ? v.Y : v.Z));
            }
        }

        /// <summary>
        /// The caller allocates t, which needs at least 3x3 entries; its first three rows and
        /// columns are overwritten in place.
        /// </summary>
        public void FillArray(double[,] t)
        {
            for (int i = 0; i < 3; i++)
                for (int j = 0; j < 3; j++)
                    t[i, j] = this[i, j];
        }
    }
}
