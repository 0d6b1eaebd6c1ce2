using System;
using System.Linq;
using System.IO;

using IXRARIX.Core.Utility;
using IXRARIX.Data;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Geometry;

namespace IXRARIX.ConcreteBending.Data.Structure
{
    /// <summary>
    /// A 2D vertex for models that don't have physical meaning,
    /// but need an exposable architecture
    /// </summary>
    public class Vertex : StructureObject, IMutablePoint2D, IXRARIX.Data.TwoD.IVertex
    {
        /// <summary>
        /// Location of the node (intended for 2d use)
        /// </summary>
        Point3D mLocation;


        /// <summary>
        /// Must be assigned before a visual is created, since CreateVisual calls it without a null
        /// check.
        /// </summary>
        public static Action<Vertex> GraphicsFactory = null;

        #region Constructors
        /// <summary>
        /// Default constructor loads defaults
        /// </summary>
        public Vertex() : base("vertex")
        {
            mLocation = new Point3D();
        }

        /// <summary>
        /// Constructor with a name and a location
        /// </summary>
        public Vertex(string name, IPoint3D point) : base(name)
        {
            // Copies the point so later changes to the caller's object do not move this vertex.
            mLocation = new Point3D(point);
        }
        
        /// <summary>
        /// Constructor with x, y location and name
        /// </summary>
        public Vertex(double x, double y, string name): base(name)
        {
            mLocation = new Point3D(x, y);
        }

        /// <summary>
        /// Used for copying
        /// </summary>
        public Vertex(Vertex v) : base(v)
        {
            mLocation = new Point3D(v.mLocation);
        }
        #endregion

        #region ICloneable Implementation

        /// <summary>
        /// Create a copy of the vertex
        /// </summary>
        public virtual Vertex Clone()
        {
            return new Vertex(this);
        }

        /// <summary>
        /// Create a copy of the vertex
        /// </summary>
        IMutablePoint2D IMutablePoint2D.Clone()
        {
            return new Vertex(this);
        }
        #endregion

        #region Explicit IPoint3D Implementation

        /// <summary>
        /// Set the x or y location.
        /// Will raise an exception on an intersection if it is set from initial defaults
        /// </summary>
        public virtual double X
        {
            get { return mLocation.X; }
            set
            {
                // Checked before the coordinate changes, so a rejected edit leaves the location as
                // it was.
                CheckID();
                mLocation.X = value;
            }
        }

        /// <summary>
        /// Set the x or y location.
        /// Will raise an exception on an intersection if it is set from initial defaults
        /// </summary>
        public virtual double Y
        {
            get { return mLocation.Y; }
            set
            {
                CheckID();
                mLocation.Y = value;
            }
        }

        /// <summary>
        /// Always zero; the vertex lives in the XY plane no matter what Z the source point had.
        /// </summary>
        double IPoint3D.Z => 0;
        #endregion

        #region IBaseData Implementation

        /// <summary>
        /// Validate the node
        /// </summary>
        public override string IsValid()
        {
            return null;
        }

        protected override void CreateVisual()
        {
            GraphicsFactory(this);
        }

        /// <summary>
        /// For the reference project
        /// </summary>
        public override void PrivateProjectAssignment(IBaseData idata)
        {
            // Assumes idata is a Vertex; any other type makes vert null and the location copy
            // throws.
            Vertex vert = idata as Vertex;

            base.PrivateProjectAssignment(vert);
            
            mLocation = new Point3D(vert.mLocation);
        }

        public override void Write(BinaryWriter stream)
        {
            // Version marker written before and after the body; Read checks both to detect a
            // misaligned stream.
            stream.Write(20170622);

            base.Write(stream);

            mLocation.Write(stream);

            stream.Write(20170622);
        }

        public override void Read(BinaryReader stream, IReadReference project)
        {
            // Field order must match Write: marker, base data, location, then the closing marker.
            int ver = ReadFile.CheckVersion(stream, "Node", 20170622);

            base.Read(stream, project);

            mLocation = new Point3D();
            mLocation.Read(stream);

            ReadFile.DoubleCheckVersion(stream, ver);
        }
        #endregion

        public override string ToString()
        {
            string s = "Vertex";

            if (!string.IsNullOrWhiteSpace(Name))
                s = Name;

            // A null location is skipped, so ToString falls back to the name or "Vertex" alone.
            if(mLocation != null)
            {
                s += " ";
                s += mLocation.ToString();
            }

            return s;
        }
    }
}
