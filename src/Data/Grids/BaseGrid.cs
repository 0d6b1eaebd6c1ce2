/*
 * Holds the shared state of an immutable grid: visibility, name, center and orientation, with
 * center and orientation copied to immutable points. Subclasses supply the points, lines and a
 * builder. From those points this class lazily builds the lookup used by ClosestPoint and the
 * extents. Transform rotates a local point and then shifts it by Center. Equality looks only at
 * the stored settings, never at points or lines.
 */
using System;
using System.Collections.Generic;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;

namespace IXRARIX.Data.Grids
{
    public abstract class BaseGrid
    {
        protected const double CLOSE = 0.00001;

        ////////////////////

        private readonly Quaternion mRotation;
        /// <summary>
        /// Both lazies defer reading the abstract GridPoints until first use, so it is not called
        /// before the derived constructor body has run.
        /// </summary>
        private readonly Lazy<Buckets> mBuckets;
        private readonly Lazy<IPoint3D> mExtents;

        ///////////////////

        private readonly bool mIsVisible;
        private readonly String mName;
        private readonly IPoint3D mCenter;
        private readonly IPoint3D mOrientation;

        ///////////////////

        public abstract IReadOnlyList<IPoint3D> GridPoints { get; }
        public abstract IReadOnlyList<GridLine> GridLines { get; }
        public abstract GridBuilder ToBuilder();

        /////////////////////

        public BaseGrid(bool isVisible, String name, IPoint3D center, IPoint3D orientation)
        {
            Debugging.AssertString(name, "name sent to BaseGrid");
            Debugging.AssertObject(center, "center sent to BaseGrid");
            Debugging.AssertObject(orientation, "orientation sent to BaseGrid");

            mIsVisible   = isVisible;
            mName        = name;
            mCenter      = center.ToImmutable();
            mOrientation = orientation.ToImmutable();


            // Built from the negated orientation components and shared by Rotate and Transform.
            mRotation    = new Quaternion(-Orientation.X, -Orientation.Y, -Orientation.Z);
            mBuckets     = new Lazy<Buckets>(() => new Buckets(GridPoints, 37));
            mExtents     = new Lazy<IPoint3D>(() => GridPoints.Size());

        }

        ////////////////////

        public bool IsVisible
        {
            get { return mIsVisible; }
        }

        public String Name
        {
            get { return mName; }
        }

        public IPoint3D Center
        {
            get { return mCenter; }
        }

        public IPoint3D Orientation
        {
            get { return mOrientation; }
        }

        public IPoint3D Extents
        {
            get { return mExtents.Value; }
        }

        // If we are invalid we return the message here.
        public virtual string IsValid()
        {
            return null;
        }

        /// <summary>
        /// Rotation comes first and the offset second, so points rotate about the local origin
        /// before moving to Center.
        /// </summary>
        protected ImmutablePoint3D Transform(Point3D pt)
        {
            return mRotation.Transform(pt).WithAdd(Center).ToImmutable();
        }

        public Point3D Rotate(IPoint3D pt)
        {
            return mRotation.Transform(pt);
        }

        public IPoint3D ClosestPoint(IPoint3D pt)
        {
            return mBuckets.Value.Nearest(pt);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as BaseGrid);
        }

        public bool Equals(BaseGrid other)
        {
            // Center and Orientation are compared with IsSameLocation rather than by reference, so
            // equal coordinates in separate objects still match.
            return other != null && IsVisible == other.IsVisible && Name == other.Name && Center.IsSameLocation(other.Center) && Orientation.IsSameLocation(other.Orientation);
        }

        public override int GetHashCode()
        {
            // Only the name is hashed; grids that are Equal always share a name, so they also
            // share a hash.
            return mName.GetHashCode();
        }

        public static bool operator ==(BaseGrid a, BaseGrid b)
        {
            if(ReferenceEquals(a, b)) return true;
            if(ReferenceEquals(a, null) || ReferenceEquals(b, null)) return false;
            // Casting to object routes through the virtual Equals(object), so a subclass override
            // of it is honoured by ==.
            return a.Equals((object)b);
        }

        public static bool operator !=(BaseGrid a, BaseGrid b)
        {
            return !(a == b);
        }

        ////////////////////

        protected static bool Zero(double x)
        {
            return DoubleUtility.IsZeroWithTolerance(x, CLOSE);
        }

        protected static bool EquD(double a, double b)
        {
            return DoubleUtility.EqualsWithTolerance(a, b, CLOSE);
        }
    }
}
