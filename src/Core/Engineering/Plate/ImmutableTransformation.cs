/*
 * Holds a fixed 3×3 transformation whose columns are the local X, Y and Z axes, exposed as vectors
 * built on first access. Instances are built from an array, which is copied, or read back from the
 * binary layout that Write produces: a version marker, nine values row by row, then the marker
 * again. Equality compares all nine entries within DoubleUtility tolerance.
 */
using System;
using System.IO;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;

namespace IXRARIX.Core.Engineering.Plate
{
    public sealed class ImmutableTransformation
    {
        private readonly double[,] mTransformation;
        private readonly Lazy<ImmutableVector> mX;
        private readonly Lazy<ImmutableVector> mY;
        private readonly Lazy<ImmutableVector> mZ;

        public ImmutableTransformation(double[,] transformation)
        {
            // Copies the first nine elements so later changes to the caller's array do not reach
            // this instance; the source needs at least nine elements.
            mTransformation = new double[3, 3];
            Array.Copy(transformation, mTransformation, 9);
            mX = GetLazy(GetLocalX);
            mY = GetLazy(GetLocalY);
            mZ = GetLazy(GetLocalZ);
        }

        public double this[int i, int j] { get { return mTransformation[i, j]; } }

        public IVector3D LocalX { get { return mX.Value; } }
        public IVector3D LocalY { get { return mY.Value; } }
        public IVector3D LocalZ { get { return mZ.Value; } }

        public void Write(BinaryWriter stream)
        {
            // The marker is written on both sides of the values so the reading constructor can
            // check both the start and the end of the record.
            stream.Write(20141103);
            for (int i = 0; i < 3; i++)
            {
                for (int j = 0; j < 3; j++)
                {
                    stream.Write(mTransformation[i, j]);
                }
            }
            stream.Write(20141103);
        }

        public ImmutableTransformation(BinaryReader stream)
        {
            // Must read in the same row-by-row order that Write uses; the version returned here is
            // checked again after the nine doubles.
            int version = ReadFile.CheckVersion(stream, "ImmutableTransformation", 20141103);
            
            mTransformation = new double[3, 3];
            for (int i = 0; i < 3; i++)
            {
                for (int j = 0; j < 3; j++)
                {
                    mTransformation[i, j] = stream.ReadDouble();
                }
            }

            ReadFile.DoubleCheckVersion(stream, version);

            mX = GetLazy(GetLocalX);
            mY = GetLazy(GetLocalY);
            mZ = GetLazy(GetLocalZ);
        }

        private ImmutableVector GetLocalX()
        {
            var m = mTransformation;
            // Column 0 holds the local X axis; Y and Z use columns 1 and 2.
            return new ImmutableVector(m[0, 0], m[1, 0], m[2, 0]);
        }

        private ImmutableVector GetLocalY()
        {
            var m = mTransformation;
            return new ImmutableVector(m[0, 1], m[1, 1], m[2, 1]);
        }

        private ImmutableVector GetLocalZ()
        {
            var m = mTransformation;
            return new ImmutableVector(m[0, 2], m[1, 2], m[2, 2]);
        }
        
        private static Lazy<ImmutableVector> GetLazy(Func<ImmutableVector> func)
        {
            // Thread-safe lazy, so concurrent first reads of an axis build it only once.
            return new Lazy<ImmutableVector>(func, true);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as ImmutableTransformation);
        }

        public override int GetHashCode()
        {
            return 0;
        }

        public bool Equals(ImmutableTransformation other)
        {
            if (other == null)
                return false;

            for (int i = 0; i < 3; i++)
            {
                for (int j = 0; j < 3; j++)
                {
                    if (!DoubleUtility.Equals(this[i, j], other[i, j]))
                        return false;
                }
            }
            return true;
        }

        public static bool operator ==(ImmutableTransformation a, ImmutableTransformation b)
        {
            // Same reference, including both null, is equal; one null side is not; otherwise the
            // entries are compared.
            if (ReferenceEquals(a, b))
                return true;
            
            if (((object)a == null) || ((object)b == null))
                return false;

            return a.Equals(b);
        }

        public static bool operator !=(ImmutableTransformation a, ImmutableTransformation b)
        {
            return !(a == b);
        }
    }
}
