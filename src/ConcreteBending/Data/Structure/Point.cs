using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;
using IXRARIX.Data;
using IXRARIX.Data.TwoD;

namespace IXRARIX.ConcreteBending.Data.Structure
{
    /// <summary>
    /// Type of a DataPoint type object
    /// </summary>
    /// <seealso cref="IXRARIX.Core.Interfaces.IPoint3D" />
    public interface IDataPoint : IPoint3D
    {
        /// <summary>
        /// Gets the longest side.
        /// </summary>
        double LongestSide { get; }

        /// <summary>
        /// The punching offset override read from files of older versions, until the project moves
        /// it to the design point.
        /// </summary>
        double? OldOffsetOverride { get; set; }

        /// <summary>
        /// The points of the shape's local section.
        /// </summary>
        IEnumerable<IPoint3D> LocalSection { get; }
    }

    /// <summary>
    /// An object with a point location and a set of coordinates for its polygon representation
    /// </summary>
    /// <typeparam name="ShapeType">the shape enumeration type of this data point</typeparam>
    /// <seealso cref="IXRARIX.Core.Interfaces.IPoint3D" />
    /// <seealso cref="IXRARIX.Core.Interfaces.IMutablePoint2D" />
    /// <seealso cref="IDataPoint" />
    public abstract class DataPoint<ShapeType> : StructureObject, IMutablePoint2D, IDataPoint, IRefine
    {
        #region Fields

        // Last values by type for the next point creation
        private static ShapeType mLastShape;
        /// <summary>
        /// Defaults copied into every newly created point. Each setter overwrites its own default,
        /// so the next new point starts with the last values the user entered.
        /// </summary>
        private static double mLastWidth = 6;
        private static double mLastHeight = 6;
        private static double mLastRadius = 3;
        private static double mLastTheta = 0;

        // The point
        private Point3D mLocation;

        // The shape
        private ShapeType mShape;

        // The dimensions
        private double mWidth;
        /// <summary>
        /// Which of width, height and radius apply depends on the shape. All three are kept so that
        /// switching shape keeps the other values.
        /// </summary>
        private double mHeight;
        private double mRadius;
        private double mTheta;

        // The corners
        private Lazy<IPolygon3D> mBoundary;

        // The mesh refinement
        private MeshRefinement mRefineMesh;
        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the X coordinate of this point location
        /// </summary>
        /// <value>
        /// The x.
        /// </value>
        public double X { get { return mLocation.X; } set { CheckID(); mLocation.X = value; } }

        /// <summary>
        /// Gets or sets the Y coordinate of this point location
        /// </summary>
        /// <value>
        /// The Y.
        /// </value>
        public double Y { get { return mLocation.Y; } set { CheckID(); mLocation.Y = value; } }

        /// <summary>
        /// The section doesn't have thickness.
        /// </summary>
        double IPoint3D.Z { get { return 0; } }

        /// <summary>
        /// Gets or sets a value indicating the <see cref="ShapeType"/>
        /// </summary>
        /// <value>
        /// The shape.
        /// </value>
        public ShapeType Shape
        {
            // Setting the shape also makes it the default for the next point, and rebuilds the
            // outline on its next use.
            get { return mShape; }
            set { CheckID(); mShape = value; mLastShape = value; ResetBoundary(); }
        }

        /// <summary>
        /// Gets or sets the width.
        /// </summary>
        /// <value>
        /// The width.
        /// </value>
        public double Width
        {
            get { return mWidth; }
            // Zero or negative values are silently ignored, so the width, the default and the
            // outline all stay as they were.
            set { CheckID(); if (value > 0) { mWidth = value; mLastWidth = value; ResetBoundary(); } }
        }

        /// <summary>
        /// Gets or sets the height.
        /// </summary>
        /// <value>
        /// The height.
        /// </value>
        public double Height
        {
            get { return mHeight; }
            set { CheckID(); if (value > 0) { mHeight = value; mLastHeight = value; ResetBoundary(); } }
        }

        /// <summary>
        /// Gets or sets the radius.
        /// </summary>
        /// <value>
        /// The radius.
        /// </value>
        public double Radius
        {
            get { return mRadius; }
            set { CheckID(); if (value > 0) { mRadius = value; mLastRadius = value; ResetBoundary(); } }
        }

        /// <summary>
        /// Unlike the sizes, any angle is accepted, including zero and negative values.
        /// </summary>
        public double Theta { get { return mTheta; } set { CheckID(); mTheta = value; mLastTheta = value; ResetBoundary(); } }

        /// <summary>
        /// Gets or sets the mesh refinement.
        /// </summary>
        /// <value>
        /// The refinement.
        /// </value>
        public MeshRefinement Refinement
        {
            get { return mRefineMesh; }
            // Changing the refinement does not affect the outline, so the boundary is not reset
            // here.
            set { CheckID(); mRefineMesh = value; }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="DataPoint{ShapeType}"/> class.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="node">The node.</param>
        protected DataPoint(string name, IPoint3D node) : base(name)
        {
            // The node is only used to seed the location, which is copied into a new Point3D.
            // Later changes to the node do not move this point.
            Debugging.AssertObject(node, "node sent to DataPoint");

            // Setup location
            mLocation = new Point3D(node);

            // Setup the shapre-type data
            mShape = mLastShape;
            // Starts from the last values entered, so these must already be positive. A later
            // ResetBoundary reads them through GetBoundary.
            mWidth = mLastWidth;
            mHeight = mLastHeight;
            mRadius = mLastRadius;
            mTheta = mLastTheta;

            // Null the mesh
            mRefineMesh = null;

            // Setup the initial boundary and corners
            ResetBoundary();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DataPoint{ShapeType}"/> class.
        /// This deep copy constructor is used for project file writing
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="node">The node.</param>
        /// <param name="point">The point.</param>
        public DataPoint(string name, IPoint3D node, DataPoint<ShapeType> point) : base(name)
        {
            Debugging.AssertObject(node, "node sent to DataPoint");

            // Setup location
            mLocation = new Point3D(node);

            // Setup the shape-type data
            mShape = point.mShape;
            // The name and location come from the arguments and only the shape data comes from the
            // point. The refinement object is shared, not copied.
            mWidth = point.mWidth;
            mHeight = point.mHeight;
            mRadius = point.mRadius;
            mTheta = point.mTheta;

            // Setup the refinement
            mRefineMesh = point.mRefineMesh;

            // Setup the initial boundary and corners
            ResetBoundary();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DataPoint{ShapeType}"/> class.
        /// This "real copy" constructor is used for copy-paste
        /// </summary>
        /// <param name="point">The point.</param>
        public DataPoint(DataPoint<ShapeType> point) : base(point)
        {
            // Setup data
            mLocation = new Point3D(point.mLocation);
            // The lazy boundary is never shared. The copy builds its own outline from its own
            // fields.
            mShape = point.mShape; mWidth = point.mWidth; mHeight = point.mHeight; mRadius = point.mRadius; mTheta = point.mTheta;
            mRefineMesh = point.mRefineMesh;

            // Setup the initial boundary and corners
            ResetBoundary();
        }

        /// <summary>
        /// Clones this instance.
        /// </summary>
        /// <returns></returns>
        protected abstract DataPoint<ShapeType> Clone();

        /// <summary>
        /// Outlines <see cref="IPolygon3D"/> with offset.
        /// </summary>
        /// <param name="off">The off.</param>
        /// <returns></returns>
        public abstract Polygon3D OutlineWithOffset(double off);

        /// <summary>
        /// Gets the boundary <see cref="IPolygon3D"/>.
        /// </summary>
        /// <returns></returns>
        protected abstract IPolygon3D GetBoundary();

        /// <summary>
        /// Creates a <see cref="IMutablePoint2D"/> point.
        /// </summary>
        /// <returns></returns>
        IMutablePoint2D IMutablePoint2D.Clone()
        { return Clone(); }

        #endregion

        #region Methods

        /// <summary>
        /// Whether or not this type of datapoint is valid to exist in this structure
        /// </summary>
        /// <returns>
        /// A description of the problem in this point, or null if it is valid
        /// </returns>
        public override string IsValid()
        {
            // Warn if this point does not have a valid boundary
            if (mBoundary.Value == null) { return "The point's boundary is invalid."; }

            // Optionally warn about a mesh refinement error
            return mRefineMesh?.IsValid();
        }

        /// <summary>
        /// Assigns data from a StructureObject in code
        /// </summary>
        /// <param name="idata">The source</param>
        public override void PrivateProjectAssignment(IBaseData idata)
        {
            // If idata is not a DataPoint of the same shape type, point is null and the field copy
            // below fails.
            var point = idata as DataPoint<ShapeType>;
            base.PrivateProjectAssignment(point);

            // The location is copied so the two objects never share one mutable point. The
            // refinement reference is shared.
            mLocation = new Point3D(point.mLocation);
            mShape = point.mShape;
            mWidth = point.mWidth; mHeight = point.mHeight; mRadius = point.mRadius; mTheta = point.mTheta;
            mRefineMesh = point.mRefineMesh;
           
            ResetBoundary();
        }

        /// <summary>
        /// Writes this point's data to a binary stream.
        /// </summary>
        /// <param name="stream">The stream.</param>
        public override void Write(BinaryWriter stream)
        {
            // 20211012: First write
            stream.Write(2021_10_12);
            // The layout is marker, base data, location, shape as an int, four doubles, a nullable
            // refinement, then the same marker again. Read expects this order.
            base.Write(stream);

            mLocation.Write(stream);
            // Going through object lets an enum type parameter be stored as its integer value.
            // ShapeType has to be an int-based enum or this cast fails.
            stream.Write((int)(object)mShape);
            stream.Write(mWidth); stream.Write(mHeight); stream.Write(mRadius); stream.Write(mTheta);

            ReadFile.WriteNull(mRefineMesh, () => mRefineMesh?.Write(stream), stream);

            stream.Write(2021_10_12);
        }

        /// <summary>
        /// Reads this point's data from a binary stream.
        /// </summary>
        /// <param name="stream">The stream.</param>
        /// <param name="project">The project reference.</param>
        /// <param name="derivedVersion">The version read by the derived type.</param>
        protected void Read(BinaryReader stream, IReadReference project, int derivedVersion)
        {
            // Stays -1 for older files that have no DataPoint marker. That disables every
            // versioned field and the final double check.
            int version = -1;

            // derivedVersion is the version the derived type has already read, and it decides
            // which older layout follows.
            if (derivedVersion < 2017_08_23)
            {
                // 20170824: First written
                int _dummy = stream.ReadInt32();
                
                base.Read(stream, project);

                mLocation = new Point3D();
                mLocation.Read(stream);

                // These legacy fields are read only to move the stream forward. Their values are
                // discarded and the layout must be matched exactly.
                stream.ReadInt32(); // type
                stream.ReadInt32();
                stream.ReadInt32();
                stream.ReadString();

                // Handle github 7.0.3.0 file with 7.1.0.0-a1
                stream.ReadBoolean();
                stream.ReadBoolean();
                stream.ReadInt16();
                stream.ReadBoolean();
                stream.ReadInt32();
                stream.ReadInt16();
                stream.ReadDouble();
                stream.ReadBoolean();
                stream.ReadInt32();
            }
            else
            {
                // 20170824: First written for 7.1.0.0-a2
                if (derivedVersion >= 2017_08_24) { version = ReadFile.CheckVersion(stream, "DataPoint", 2021_10_12); }

                // For derivedVersion exactly 2017_08_23 there is no DataPoint marker, so the base
                // data follows directly.
                base.Read(stream, project);

                mLocation = new Point3D();
                mLocation.Read(stream);
            }

            // Shape and the three sizes are present in every layout. Theta was added later, and
            // older files default it to 0.
            mShape = (ShapeType)(object)stream.ReadInt32();
            mWidth = stream.ReadDouble();
            mHeight = stream.ReadDouble();
            mRadius = stream.ReadDouble();
            mTheta = (version >= 2017_08_25) ? stream.ReadDouble() : 0;

            // Offset here is reset to the normal since we already have the new +/- value
            OldOffsetOverride = null;
            // Files before the 2021_10_12 layout can carry an old offset override. With version -1
            // it is not present, and hasOld is false.
            if (version < 2021_10_12)
            {
                // Example: a file at version 20180703 reads a flag and a double. If the flag is
                // true, OldOffsetOverride is set to that double.
                var hasOld = (version >= 20180703) ? stream.ReadBoolean() : false;
                var old = (version >= 20180703) ? stream.ReadDouble() : 0;

                if (hasOld) { OldOffsetOverride = old; }
            }

            // Read the refinement if it exists
            mRefineMesh = (version >= 2021_10_12) ? ReadFile.ReadNull(() => new MeshRefinement(stream), stream) : null;

            // Double check
            if (version > -1) { ReadFile.DoubleCheckVersion(stream, version); }

            // Setup boundary here since it doesnt get re-created after a mass read
            ResetBoundary();
        }

        #endregion

        /// <summary>
        /// An extra override size, just used during read.
        /// </summary>
        public double? OldOffsetOverride { get; set; }

        /// <summary>
        /// Gets the local section <see cref="Point3D"/> collection.
        /// </summary>
        /// <returns></returns>
        public IEnumerable<IPoint3D> LocalSection
        {
            // A failed outline gives an empty corner list instead of null. LongestSide below falls
            // back to 0 in the same case.
            get { return mBoundary.Value?.CornerPoints ?? Enumerable.Empty<IPoint3D>(); }
        }

        /// <summary>
        /// Gets the length of the longest side.
        /// </summary>
        /// <returns></returns>
        public double LongestSide { get { return mBoundary.Value?.LongestSide ?? 0; } }

        #region Private methods

        /// <summary>
        /// Resets the local by recreating the lazy point collection and invalidating the section
        /// </summary>
        private void ResetBoundary()
        { mBoundary = new Lazy<IPolygon3D>(GetBoundary, true); }

        #endregion
    }
}
