/*
 * Holds the read-only section properties of one shape from a shape database, and identifies the
 * shape by a backslash-separated path made of origin, database, category and name. Derived types
 * pass every stored value once through the protected constructor. Virtual getters let them replace
 * some of those values, and the comparison and validation methods read through the getters, so any
 * overrides take part. ConstructPath and SplitPath convert between the path string and its parts,
 * and PathInfo carries the split result. Outline and hole geometry is left to derived types.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Units;
using IXRARIX.Core.Utility;
using IXRARIX.Core.Utility.Reflection;
using IXRARIX.Data.Materials;
using IXRARIX.Data.Shapes.Database.Builders;

namespace IXRARIX.Data.Shapes.Database
{
    public abstract class DB_Base : ISection, IAnalysisBlob, IShapeGeometry, IShapeArcs, IShapeOutline, IShapePolygons, IDatabaseItem
    {
        private readonly bool mIsCustom;
        private readonly string mDatabase, mDBShapeCategory, mName;
        private readonly string mDefaultMaterial;
        private readonly double mArea;
        private readonly double mI1;
        private readonly double mI2;
        /// <summary>
        /// J and Cw are nullable so a shape may lack them; the comparisons in IsValid let a null
        /// value pass.
        /// </summary>
        private readonly double? mJ;
        private readonly double? mCw;
        private readonly double mS1Plus;
        private readonly double mS1Minus;
        private readonly double mS2Plus;
        private readonly double mS2Minus;
        /// <summary>
        /// Shear areas along axes 1 and 2, exposed as ShearArea1 and ShearArea2.
        /// </summary>
        private readonly double mSA1, mSA2;
        private readonly double mPrincipalAngle;

        /// <summary>
        /// Abstract, so every concrete shape returns its own builder type.
        /// </summary>
        public abstract DB_BaseBuilder ToBuilder();

        /// <summary>
        /// Is this shape part of the standard IXRARIX database, or was it created by a user
        /// </summary>
        [Description("Is this shape part of the standard IXRARIX database, or was it created by a user")]
        public bool IsCustom { get { return mIsCustom; } }

        /// <summary>
        /// The database that contains this shape (e.g. AISC)
        /// </summary>
        [Description("The database that contains this shape (e.g. AISC)")]
        public string Database { get { return mDatabase; } }

        /// <summary>
        /// The category within a particular database that contains this shape (e.g. "W")
        /// </summary>
        [Description("The category within a particular database that contains this shape (e.g. \"W\")")]
        public string DB_ShapeCategory { get { return mDBShapeCategory; } }

        /// <summary>
        /// The designation of the shape (e.g. W10x31)
        /// </summary>
        [Description("The designation of the shape (e.g. W10x31)")]
        public string Name { get { return mName; } }

        /// <summary>
        /// The default material for the shape (e.g. ASTM A36)
        /// </summary>
        [Description("The default material for the shape (e.g. ASTM A36)")]
        public string DefaultMaterial { get { return mDefaultMaterial; } }

        /// <summary>
        /// The location of this shape in the database (e.g. IXRARIX\AISC\W\W10x31
        /// </summary>
        [Description("The location of this shape in the database (e.g. IXRARIX\\AISC\\W\\W10x31")]
        public string Path { get { return ConstructPath(IsCustom, Database, DB_ShapeCategory, Name); } }

        /// <summary>
        /// The location of this category in the database (e.g. IXRARIX\AISC\W
        /// </summary>
        [Description("The location of this category in the database (e.g. IXRARIX\\AISC\\W")]
        public string CategoryPath { get { return ConstructPath(IsCustom, Database, DB_ShapeCategory, null); } }

        #region ISection members

        /// <summary>
        /// Explicit implementation: every database shape reports DatabaseShape as its source,
        /// whatever its derived type.
        /// </summary>
        ShapeSource ISection.Source { get { return ShapeSource.DatabaseShape; } }
        public string SectionName { get { return Name; } }

        [Description("Weight per unit length for the shape's default material.")]
        [Category("Cross-Section Properties")]
        [DisplayName("Weight (default material)")]
        [Units(ETUnit.LINEAR_FORCE_UNIT)]
        public double? WeightPerUnitLength
        {
            get
            {
                // The default material is looked up by name on every read. If the lookup yields
                // null, gamma becomes null, and null times Area gives a null weight rather than an
                // exception.
                var mat = MaterialDatabase.DB.FindMaterial(DefaultMaterial);
                var gamma = mat?.Gamma;
                var A = Area;
                return gamma * A;
            }
        }

        /// <summary>
        /// Virtual so a derived type can supply the area from elsewhere. IsValid, IsSameShape and
        /// WeightPerUnitLength read this getter, not the field, so they see the override.
        /// </summary>
        public virtual double Area { get { return mArea; } }
        public virtual double I1 { get { return mI1; } }
        public virtual double I2 { get { return mI2; } }
        public virtual double? J { get { return mJ; } }
        /// <summary>
        /// Cw and the two shear areas are not virtual, so callers always get the stored values.
        /// </summary>
        public double? Cw { get { return mCw; } }
        /// <summary>
        /// The Plus and Minus moduli about axes 1 and 2 are virtual, so a derived type can compute
        /// them instead of using the stored values.
        /// </summary>
        public virtual double S1Plus { get { return mS1Plus; } }
        public virtual double S1Minus { get { return mS1Minus; } }
        public virtual double S2Plus { get { return mS2Plus; } }
        public virtual double S2Minus { get { return mS2Minus; } }
        public double ShearArea1 { get { return mSA1; } }
        public double ShearArea2 { get { return mSA2; } }
        public virtual double PrincipalAngle { get { return mPrincipalAngle; } }

        /// <summary>
        /// Returns the same instance: every field declared here is readonly, so there is nothing
        /// that needs copying.
        /// </summary>
        ISection ISection.CloneIfMutable() { return this; }

        #endregion ISection members

        #region calculated properties

        /// <summary>
        /// Builds "IXRARIX\db\cat" for library shapes and "User\db\cat" for custom ones. A null
        /// shapeName gives the category path and omits the last segment. SplitPath reverses this
        /// only if no part contains a backslash.
        /// </summary>
        public static string ConstructPath(bool isCustom, string dbName, string catName, string shapeName)
        {
            // Example: isCustom false, database AISC, category W and a null shape name give
            // IXRARIX\AISC\W; shape name W10x31 appends \W10x31.
            string result = isCustom ? "User" : "IXRARIX";
            result += "\\" + dbName + "\\" + catName;
            if (shapeName != null)
                result += "\\" + shapeName;

            return result;
        }

        /// <summary>
        /// Wrapper over the PathInfo overload for callers that want separate out values.
        /// </summary>
        public static void SplitPath(string path, out bool isCustom, out string dbName, out string catName, out string shapeName)
        {
            var pathInfo = SplitPath(path);
            isCustom = pathInfo.IsCustom;
            dbName = pathInfo.Database;
            catName = pathInfo.Category;
            shapeName = pathInfo.ShapeName;
        }

        public static PathInfo SplitPath(string path)
        {
            Debugging.AssertString(path, "path sent to DB_Base.SplitPath");
            bool isCustom = false;
            string dbName = null, catName = null, shapeName = null;
            // Splits on backslash only. A 3-part path yields a category and a 4-part path a shape.
            // Any other count leaves every part null and isCustom false, so callers must check the
            // returned strings rather than expect an exception.
            string[] parts = path.Split('\\');
            if (parts.Length == 4 || parts.Length == 3)
            {
                // Only the exact, case-sensitive text User marks a custom shape; any other first
                // segment reads as library. Example: User\Mine\Beams gives custom, database Mine,
                // category Beams, no shape name.
                isCustom = parts[0] == "User";
                dbName = parts[1];
                catName = parts[2];
                if (parts.Length == 4)
                    shapeName = parts[3];
            }

            return new PathInfo(isCustom, dbName, catName, shapeName);
        }

        public bool IsSameDatabase(DB_Base toCompare)
        {
            Debugging.AssertObject(toCompare, nameof(toCompare) + " sent to IsSameDatabase");
            Debugging.AssertString(toCompare.Database, "toComape.Database in IsSameDatabase");
            Debugging.AssertString(Database, "this.Database in IsSameDatabase");
            // Compares ignoring case, so aisc and AISC match. IsSameShape instead compares
            // Database with ==, which is case-sensitive.
            return Database.Equals(toCompare.Database, StringComparison.InvariantCultureIgnoreCase);
        }

        public bool IsSameCategory(DB_Base toCompare)
        {
            Debugging.AssertObject(toCompare, nameof(toCompare) + " sent to IsSameCategory");
            Debugging.AssertString(toCompare.DB_ShapeCategory, "toComape.mDBShapeCategory in IsSameCategory");
            Debugging.AssertString(DB_ShapeCategory, "this.mDBShapeCategory in IsSameCategory");
            // A matching category name is not enough: both shapes must also be in the same
            // database, and that is checked first.
            return IsSameDatabase(toCompare) && DB_ShapeCategory.Equals(toCompare.DB_ShapeCategory, StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// Virtual so derived types can call this first and then compare their extra properties. It
        /// returns false at the first difference. Identity strings use case-sensitive ==, and
        /// numbers go through DoubleUtility.Equals, including the nullable J and Cw. Because the
        /// getters are virtual, the overridden values are what get compared.
        /// </summary>
        public virtual bool IsSameShape(DB_Base shape)
        {
            if (shape == null)
                return false;
            if (IsCustom != shape.IsCustom)
                return false;
            if (Database != shape.Database)
                return false;
            if (DB_ShapeCategory != shape.DB_ShapeCategory)
                return false;
            if (Name != shape.Name)
                return false;
            if (DefaultMaterial != shape.DefaultMaterial)
                return false;
            if (!DoubleUtility.Equals(Area, shape.Area))
                return false;
            if (!DoubleUtility.Equals(I1, shape.I1))
                return false;
            if (!DoubleUtility.Equals(I2, shape.I2))
                return false;
            if (!DoubleUtility.Equals(J, shape.J))
                return false;
            if (!DoubleUtility.Equals(S1Plus, shape.S1Plus))
                return false;
            if (!DoubleUtility.Equals(S1Minus, shape.S1Minus))
                return false;
            if (!DoubleUtility.Equals(S2Plus, shape.S2Plus))
                return false;
            if (!DoubleUtility.Equals(S2Minus, shape.S2Minus))
                return false;
            if (!DoubleUtility.Equals(ShearArea1, shape.ShearArea1))
                return false;
            if (!DoubleUtility.Equals(ShearArea2, shape.ShearArea2))
                return false;
            if (!DoubleUtility.Equals(PrincipalAngle, shape.PrincipalAngle))
                return false;
            if (!DoubleUtility.Equals(Cw, shape.Cw))
                return false;

            return true;
        }

        public bool IsSameShape(ISection shape)
        {
            // An ISection that is not a DB_Base is never the same shape; otherwise the virtual
            // overload decides.
            if (!(shape is DB_Base db_shape))
                return false;

            return IsSameShape(db_shape);
        }

        /// <summary>
        /// Check to see whether this is a valid section. Returns null if valid, otherwise a string saying why it's invalid
        /// </summary>
        public virtual string IsValid()
        {
            // Checks run in order and return the first failure's message, so a shape with several
            // problems reports only the earliest one.
            if (string.IsNullOrWhiteSpace(Name))
                return "Name must be defined.";

            if (string.IsNullOrWhiteSpace(Database))
                return "Database must be defined.";

            if (string.IsNullOrWhiteSpace(DB_ShapeCategory))
                return "Shape Category must be defined.";

            if (string.IsNullOrWhiteSpace(DefaultMaterial))
                return "Defaul Material must be defined.";

            if (Area <= 0)
                return "Area must be positive";

            if (I1 <= 0)
                return "I1 must be positive";

            if (I2 <= 0)
                return "I2 must be positive";

            // Axis 1 must carry the larger moment of inertia. DoubleUtility.Tolerance lets I2
            // exceed I1 only by that margin.
            if (I2 > I1 + DoubleUtility.Tolerance)
                return "I1 must be greater than I2";

            // When J or Cw is null, the lifted comparison is false, so a missing value passes
            // these checks.
            if (J <= 0)
                return "J must be positive";

            if (Cw < 0)
                return "Cw cannot be negative";

            if (ShearArea1 < 0)
                return "Shear Area X cannot be negative";

            if (ShearArea2 < 0)
                return "Shear Area Y cannot be negative";

            // Null, not an empty string, means the shape is valid.
            return null;
        }

        #endregion calculated properties

        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// Virtual so a derived type can be drawn with other geometry; by default the shape draws
        /// itself.
        /// </summary>
        public virtual IShapeGeometry DrawingGeometry { get { return this;} }

        #region IShapeGeometry members

        public abstract int Outlines { get; }
        public abstract IEnumerable<IArc2D> Outline(int partNumber);
        public abstract IPolygon3D OutlinePolygon(int partNumber);
        public abstract int Holes { get; }
        public abstract IEnumerable<IArc2D> Hole(int partNumber);
        public abstract IPolygon3D HolePolygon(int partNumber);

        #endregion IShapeGeometry members

        /// <summary>
        /// Argument order differs from field order: principalAngle comes before cw, and the four
        /// section moduli follow cw. All values are stored without checks, so IsValid is what
        /// verifies them.
        /// </summary>
        protected DB_Base(string name, bool isCustom, string database, string dbCategory, string defaultMaterial, double a, double i1, double i2, double j, double principalAngle, double? cw,
                          double s1p, double s1m, double s2p, double s2m, double sa1, double sa2)
        {
            mName = name;
            mDatabase = database;
            mDBShapeCategory = dbCategory;
            mIsCustom = isCustom;
            mDefaultMaterial = defaultMaterial;
            mArea = a;
            mI1 = i1;
            mI2 = i2;
            mJ = j;
            mCw = cw;
            mS1Plus = s1p;
            mS1Minus = s1m;
            mS2Plus = s2p;
            mS2Minus = s2m;
            mSA1 = sa1;
            mSA2 = sa2;
            mPrincipalAngle = principalAngle;
        }

        #region PathInfo class

        /// <summary>
        /// Immutable result of SplitPath; any string in it may be null when the path had the wrong
        /// number of parts.
        /// </summary>
        public class PathInfo
        {
            private readonly bool mIsCustom;
            private readonly string mDatabase;
            private readonly string mCategory;
            private readonly string mShapeName;

            public bool IsCustom { get { return mIsCustom; } }
            public string Database { get { return mDatabase; } }
            public string Category { get { return mCategory; } }
            public string ShapeName { get { return mShapeName; } }

            public PathInfo(bool isCustom, string database, string category, string shapeName)
            {
                mIsCustom = isCustom;
                mDatabase = database;
                mCategory = category;
                mShapeName = shapeName;
            }
        }

        #endregion PathInfo class
    }
}
