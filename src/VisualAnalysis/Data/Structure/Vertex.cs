/*
 * A named point stores its coordinates in a Point3D and exposes them as settable X, Y and Z, each
 * setter calling CheckID first. Project assignment takes the location from another vertex. The
 * location is saved in binary between version markers, or read from X, Y and Z values in XML.
 */
using System;
using IXRARIX.Core.Utility;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Interfaces;
using System.IO;
using System.Xml.Linq;
using IXRARIX.Data;

namespace IXRARIX.VisualAnalysis.Data.Structure 
{
    public class Vertex : StructureObject, IPoint3D, IMutablePoint3D, INamedPoint
    {
        /// <summary>
        /// Static hook that builds a vertex's graphics; CreateVisual calls it without a null check.
        /// </summary>
        public static Action<Vertex> GraphicsFactory;

        private Point3D mLocation;

        #region Creation

        public Vertex() : base("vertex")
        {
            // The location stays null until Read supplies it, so X, Y and Z cannot be read before
            // then; ToString handles this case.
            mLocation = null;
        }

        public Vertex(string name, IPoint3D point) : base(name)
        {
            mLocation = new Point3D(point);
        }

        public Vertex(double x, double y, double z, string name)
            : base(name)
        {
            mLocation = new Point3D(x, y, z);
        }

        public Vertex(Vertex v)
            : base(v)
        {
            // The copy gets a new Point3D built from the source location, not the source's own
            // object.
            mLocation = new Point3D(v.mLocation);
        }

        /// <summary>
        /// Create an exact replica of this vertex.
        /// This copy has no relation to the original. It is:
        ///  - a new C# object
        ///  - not part of any project
        ///  - does not have an ID
        ///  - neither modifying the original or the copy will affect the other
        /// </summary>
        /// <returns>New vertex copy</returns>
        public virtual Vertex Clone()
        {
            return new Vertex(this);
        }

        /// <summary>
        /// Polymorphic version of Clone
        /// </summary>
        /// <returns>New vertex copy, cast to IMutablePoint3D</returns>
        IMutablePoint3D IMutablePoint3D.Clone()
        {
            return new Vertex(this);
        }
        #endregion

        #region Properties

        public virtual double X
        {
            get { return mLocation.X; }
            set { CheckID(); mLocation.X = value; }
        }

        public virtual double Y
        {
            get { return mLocation.Y; }
            set { CheckID(); mLocation.Y = value; }
        }

        public virtual double Z
        {
            get { return mLocation.Z; }
            set { CheckID(); mLocation.Z = value; }
        }
        #endregion

        #region Methods

        #region interface overrides

        public override string IsValid()
        {
            // Any vertex is accepted as valid.
            return null;
        }
        #endregion

        protected override void CreateVisual()
        {
            GraphicsFactory(this);
        }

        public override void PrivateProjectAssignment(IBaseData idata)
        {
            var toCopy = idata as Vertex;
            base.PrivateProjectAssignment(toCopy);

            // The source's location is rebuilt into a new Point3D rather than shared.
            mLocation = new Point3D(toCopy.mLocation);
        }
        #endregion

        #region Data Output

        public override void Write(BinaryWriter stream)
        { 
            stream.Write(20140923);	// Version number

            base.Write(stream);
            // The location follows the base data, matching the order Read uses.
            mLocation.Write(stream);

            stream.Write(20140923);
        }

        public override void Read(BinaryReader stream, IReadReference project)
        {
            int version = ReadFile.CheckVersion(stream, "Node", 20140923);

            base.Read(stream, project);

            // A fresh Point3D is created before reading, since the default constructor leaves the
            // location null.
            mLocation = new Point3D();
            mLocation.Read(stream);

            ReadFile.DoubleCheckVersion(stream, version);
        }

        public override void Read(XElement xNode, IReadReference project)
        {
            base.Read(xNode, project);
            double x = XML.ParseDouble(xNode, "X");
            double y = XML.ParseDouble(xNode, "Y");
            double z = XML.ParseDouble(xNode, "Z");
            mLocation = new Point3D(x, y, z);
        }

        public override string ToString()
        {
            string retVal = "Vertex";
            // For example, the name "A" gives "A" followed by a space and the location text; a
            // blank name falls back to "Vertex", and a null location adds nothing.
            if (!string.IsNullOrWhiteSpace(Name))
                retVal = Name;

            if (mLocation != null)
            {
                retVal += " ";
                retVal += mLocation.ToString();
            }

            return retVal;
        }
        #endregion
    }
}
