using System.Linq;
using System.IO;
using IXRARIX.Core.Utility;
using System.Xml.Linq;
using IXRARIX.Core.Interfaces;
using IXRARIX.Data;
using IXRARIX.Core.Geometry;
using System.Security.AccessControl;
using IXRARIX.Data.Shapes;
using IXRARIX.Data.Shapes.Database;
using IXRARIX.Data.Shapes.Parametric;
using System.Collections.Immutable;
using IXRARIX.FEA.Model;
using System.Data.Common;

namespace IXRARIX.VisualAnalysis.Data.Structure
{
    /// <summary>
    /// A cross section - for now mostly in terms of database shapes.
    /// </summary>
    public class MemberSection : StructureObject
    {
        #region Fields

        /// <summary>
        /// The shape defining what this section is.
        /// </summary>
        ISection mShape;
        /// <summary>
        /// Indicates where we read from, in this tool for now.
        /// </summary>
        bool mLegacyShape;
        /// <summary>
        /// The outline of the shape for drawing.
        /// </summary>
        GraphicGeometry mRoughGeometry;
        #endregion

        #region Constructors
        /// <summary>
        /// Generates a default section for use in making new members.
        /// </summary>
        public static MemberSection CreateDefault(ShapeSource source)
        {
            // Builds the default section from the default shape of the given source.
            return new MemberSection(ShapeSourceExtensions.CreateDefault(source));
        }

        /// <summary>
        /// Creates a default rectangular section.
        /// </summary>
        public MemberSection() : base("section")
        {
            mShape = new IXRARIX.Data.Shapes.Parametric.RectangleShape();
            mLegacyShape = false;
            mRoughGeometry = null;
        }

        /// <summary>
        /// Creates a section from a shape.
        /// </summary>
        public MemberSection(ISection shape) : base("section")
        {
            Debugging.AssertObject(shape, "shape sent to MemberSection");
            // A mutable shape is cloned so later edits to it do not change this section.
            mShape = shape.CloneIfMutable();
            mLegacyShape = false;
            mRoughGeometry = null;
        }

        /// <summary>
        /// Creates a section by copying the properties of another.
        /// </summary>
        /// <param name="toCopy"></param>
        public MemberSection(MemberSection toCopy) : base(toCopy)
        {
            // The drawing outline is not copied; it is rebuilt the next time it is asked for.
            mShape = toCopy.mShape.CloneIfMutable();
            mLegacyShape = toCopy.mLegacyShape;
            mRoughGeometry = null;
        }

        /// <summary>
        /// Creates a section by copying the properties of another.
        /// </summary>
        public MemberSection(MemberSection toCopy, ISection newShape) : base(toCopy)
        {
            mShape = newShape.CloneIfMutable();
            mLegacyShape = toCopy.mLegacyShape;
            mRoughGeometry = null;
        }
        #endregion

        #region Properties
        public override string Name => SectionName;
        /// <summary>
        /// The name of the section as it will be reported.
        /// </summary>
        public string SectionName => mShape.SectionName;

        /// <summary>
        /// Indicates where in the program we read the data from.
        /// </summary>
        public ShapeSource Source => mShape.Source;

        /// <summary>
        /// The area of the section.
        /// </summary>
        public double Area => mShape.Area;

        /// <summary>
        /// The moment of inertia of the section about its local z-axis.
        /// </summary>
        public double Iz => mShape.I1;

        /// <summary>
        /// The moment of inertia of the section about its local y-axis.
        /// </summary>
        public double Iy => mShape.I2;

        /// <summary>
        /// The torsional constant (modified polar moment of inertia).
        /// Note that this is only to be used for round shapes in FEA.
        /// </summary>
        public double? J => mShape.J;

        /// <summary>
        /// The rotation angle in radians of the principal axis, apparently
        /// measured from the y to z axes for consistency with "Iz" and "Iy",
        /// with positive direction measured with y towards z.  FEMAT Lesson 3.6 (5B).
        /// </summary>
        public double PrincipalAngle => mShape.PrincipalAngle;

        /// <summary>
        /// Section modulus in Y+ direction.
        /// </summary>
        public double SyPlus => mShape.S2Plus;
        /// <summary>
        /// Section modulus in Y- direction.
        /// </summary>
        public double SyMinus => mShape.S2Minus;

        /// <summary>
        /// Section modulus in Z+ direction.
        /// </summary>
        public double SzPlus => mShape.S1Minus;
        /// <summary>
        /// Section modulus in Z- direction.
        /// </summary>
        public double SzMinus => mShape.S1Plus;

        /// <summary>
        /// The torsional warping constant
        /// </summary>
        public double? Cw => mShape.Cw;

        /// <summary>
        /// Effective Shear area in the z direction
        /// </summary>
        public double ShearAz => mShape.ShearArea1;

        /// <summary>
        /// Effective shear area in the y direction
        /// </summary>
        public double ShearAy => mShape.ShearArea2;

        /// <summary>
        /// Returns true if the section has the properties of the shape specified
        /// </summary>
        /// <param name="shape"></param>
        /// <returns></returns>
        public bool IsSameShape(ISection shape) => mShape.IsSameShape(shape);
        /// <summary>
        /// Same as above to make like a use easier.
        /// </summary>
        public bool IsSameShape(MemberSection shape) => mShape.IsSameShape(shape.mShape);

        /// <summary>
        /// Is the shape a round shape (tube with no wall or pipe with a wall).
        /// </summary>
        public bool IsRound => mShape.IsRound();
        /// <summary>
        /// Is the shape rectliniear or square.
        /// </summary>
        public bool IsRectangleOrSquare => mShape.IsRectangleOrSquare();

        /// <summary>
        /// Indicates where in the program we read the data from.
        /// E.g., older files go through the canonicalization process that cleans out 'bad' European shapes which
        /// would produce a different result then they did in the original program.
        /// </summary>
        public bool FromLegacy => mLegacyShape;


        /// <summary>
        /// Token geometry used in 2D/3D display of a MemberSection
        /// </summary>
        public IShapePolygons DrawingGeometry
        {
            get
            {
                // Built on first use and cached; every place that changes the shape clears it.
                if (mRoughGeometry == null)
                    mRoughGeometry = new GraphicGeometry(mShape.DrawingGeometry, 0.0, 0.0, false); 

                return mRoughGeometry;
            }
        }
        #endregion

        #region Methods


        public override string IsValid() => null;          

        public override void PrivateProjectAssignment(IBaseData idata)
        {
            var idm = idata as MemberSection;

            base.PrivateProjectAssignment(idm);

            // Copies the other section's shape and legacy flag, after the base class copies its
            // own data.
            mShape = idm.mShape.CloneIfMutable();
            mLegacyShape = idm.mLegacyShape;
            mRoughGeometry = null;
        }

        public override void Write(BinaryWriter stream)
        {
            // The same version marker goes at the start and end so a read can confirm it consumed
            // the whole record.
            stream.Write(20170628);

            base.Write(stream);

            ISectionFactory.Write(stream, mShape);

            stream.Write(mLegacyShape);
            stream.Write(20170628);
        }



        public override void Read(BinaryReader stream, IReadReference project)
        {
            var version = ReadFile.CheckVersion(stream, nameof(MemberSection), 20170628);

            base.Read(stream, null);

            mShape = ISectionFactory.Read(stream);

            // The legacy flag is read only when the stored version includes it; older data is
            // treated as non-legacy.
            mLegacyShape = version >= 20170628 ? stream.ReadBoolean() : false;

            ReadFile.DoubleCheckVersion(stream, version);
            mRoughGeometry = null;

        }

        public override void Read(XElement xData, IReadReference project)
        {
            base.Read(xData, project);
            string warning;
            // Legacy files are read through the older section format, and any conversion warning
            // is passed on to the project.
            mShape = LegacyVA.ReadSection(xData, out warning);
            if(warning != null)
                project.SetWarning(warning);
            // Sections read from legacy files are always marked legacy.
            mLegacyShape = true;
            mRoughGeometry = null;

        }
        /// <summary>
        /// Whatever the actual shape is
        /// </summary>
        public ISection BaseShape => mShape;

        /// <summary>
        /// Whatever the actual shape is
        /// </summary>
        public ISection CloneOfBaseShape() => mShape.CloneIfMutable();

        /// <summary>
        /// If the shape is an ISectionParametric, returns the shape.
        /// </summary>
        public BaseParametricShape ParametricClone()
        {
            BaseParametricShape ret = null;
            // Returns null unless the source is parametric and the clone has the expected type.
            if (mShape.Source == ShapeSource.StandardParametric)
                ret = mShape.CloneIfMutable() as BaseParametricShape;

            return ret;
        }

        /// <summary>
        /// If the shape is an ISectionBlob, returns the shape.
        /// </summary>
        public ProjectBlob BlobClone()
        {
            ProjectBlob ret = null;
            if (mShape.Source == ShapeSource.CustomBlob)
                ret = mShape.CloneIfMutable() as ProjectBlob;

            return ret;
        }

        /// <summary>
        /// If the shape is an ISectionFromDB, returns the shape.
        /// </summary>
        public DB_Base DatabaseClone()
        {
            DB_Base ret = null;
            if (mShape.Source == ShapeSource.DatabaseShape)
                ret = mShape.CloneIfMutable() as DB_Base;

            return ret;
        }

        /// <summary>
        /// The database name is passed only for database shapes; other shapes are sent with no
        /// name.
        /// </summary>
        public MemberShape ToFEA() => ToFEA(mShape, mShape.Source == ShapeSource.DatabaseShape ? SectionName : null);

        internal static MemberShape ToFEA(ISection shape, string dbName = null)
        {
            // J.Value throws when the shape has no torsional constant, so the shape must provide
            // one before export.
            return new MemberShape(shape.Area, //Area
                shape.I1, shape.I2, shape.J.Value, shape.Cw,    //Bending and torsion
                shape.S2Plus, shape.S2Minus, shape.S1Minus, shape.S1Plus,
                shape.ShearArea2, shape.ShearArea1, dbName); //Shear
        }
        #endregion
    }
}
