/*
 * Editable builder for circular database shapes that holds a diameter and two shear areas and
 * turns them into a DB_Circle through ToCircle or ToShape. It can be filled from a text line, from
 * a versioned binary stream (falling back to a legacy layout for old tags) or from an XML element,
 * and written back to binary and XML. The section properties it exposes are hidden and return
 * zero. CalculateProperties does no work, and the calculate button is hidden.
 */
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Units;
using IXRARIX.Core.Utility;
using IXRARIX.Core.Utility.Reflection;
using IXRARIX.Data.Shapes.Parametric;
using System;
using System.ComponentModel;
using System.IO;
using System.Xml.Linq;

namespace IXRARIX.Data.Shapes.Database.Builders
{
    public partial class DB_CircleBuilder : DB_BaseDesignBuilder, ICircle, ICrossSectionProperties, IAnalysisBlob
    {
        #region Members
        /// <summary>
        /// Backing fields for the public properties; the setters store values without any range
        /// check, so zero or negative values pass through.
        /// </summary>
        private double shearArea1;
        private double shearArea2;
        private double diameter;
        #endregion

        #region Constructors
        /// <summary>
        /// Default custom circle: diameter 5, zero shear areas, "user" database.
        /// </summary>
        public DB_CircleBuilder()
            :this(
                  name:             "Circle Default",
                  isCustom:         true,
                  database:         "user",
                  dbCategory:        "Custom Circle",
                  defaultMaterial:  "ASTM A36",
                  sa1:              0,
                  sa2:              0,
                  diameter:         5)
        {}
        public DB_CircleBuilder(
            string name,
            bool   isCustom,
            string database,
            string dbCategory,
            string defaultMaterial,
            double sa1,
            double sa2,
            double diameter)
            :base(name, isCustom, database, dbCategory, defaultMaterial)
        {
            ShearArea1  =  sa1;
            ShearArea2  =  sa2;
            Diameter    =  diameter;
        }
        /// <summary>
        /// Shorthand for shapes with no shear-area data; both shear areas become 0.
        /// </summary>
        public DB_CircleBuilder(string name, bool isCustom, string database, string dbCategory, string defaultMaterial, double diameter)
            : this(name, isCustom, database, dbCategory, defaultMaterial, 0, 0, diameter)
        {}
        /// <summary>
        /// Copies an existing DB_Circle's fields so it can be edited and rebuilt.
        /// </summary>
        public DB_CircleBuilder(DB_Circle shape)
            : this(shape.Name, shape.IsCustom, shape.Database, shape.DB_ShapeCategory, shape.DefaultMaterial, shape.ShearArea1, shape.ShearArea2, shape.Diameter)
        {}
        #endregion
        #region Methods
        /// <summary>
        /// BuildCircle is handed to TryBuild, which wraps the new circle in a
        /// Return&lt;DB_Circle&gt;.
        /// </summary>
        public Return<DB_Circle> ToCircle()
        {
            return TryBuild(BuildCircle);

        }
        public override Return<DB_Base> ToShape()
        {
            return ToBase(ToCircle());
        }
        #endregion
        #region Overrides
        #region Properties

        #region Custom
        public double ShearArea1
        {
            get
            {
                return shearArea1;
            }
            set
            {
                shearArea1 = value;
            }
        }
        public double ShearArea2
        {
            get
            {
                return shearArea2;
            }
            set
            {
                shearArea2 = value;
            }
        }
        public double Diameter
        {
            get
            {
                return diameter;
            }
            set
            {
                diameter = value;
            }
        }
        #endregion
        #region DB_BaseDesignBuilder
        /// <summary>
        /// A circle has nothing to derive from its dimensions, so this always returns null, which
        /// by TryCalc's convention signals no error.
        /// </summary>
        public override string CalculateProperties()
        {
            return null;
        }
        /// <summary>
        /// Hides the calculate button for circles; every other property defers to the base rule.
        /// </summary>
        public override bool Visible(string propertyName, string categoryName)
        {
            if (propertyName == nameof(CalculateFromDimensions))
                return false;
            return base.Visible(propertyName, categoryName);
        }
        #endregion
        #region DB_Base

        #region Hidden
        /// <summary>
        /// These members return zero and are hidden from the grid.
        /// </summary>
        [Browsable(false)]
        public double Area => 0;
        [Browsable(false)]
        public double Ix => 0;
        [Browsable(false)]
        public double Iy => 0;
        [Browsable(false)]
        public double? J => 0;
        [Browsable(false)]
        public double? Cw => 0;
        [Browsable(false)]
        public double Width => 0;
        [Browsable(false)]
        public double Depth => 0;
        [Browsable(false)]
        public double? ShearCenterX => 0;
        [Browsable(false)]
        public double? ShearCenterY => 0;
        [Browsable(false)]
        public double CentroidX => 0;
        [Browsable(false)]
        public double CentroidY => 0; 
        [Browsable(false)]
        public double Zx => 0;
        [Browsable(false)]
        public double Zy => 0;
        [Browsable(false)]
        public double I2 => 0;
        [Browsable(false)]
        public double PrincipalAngle => 0;
        [Browsable(false)]
        public double? Ro => 0;
	    #endregion


        #endregion
        #endregion

        #region Reading
        /// <summary>
        /// Expects exactly one numeric parameter after the name; a parse error is returned at once,
        /// otherwise a parameter list of [5.0] builds a circle with diameter 5.
        /// </summary>
        public static Return<DB_Circle> BuildFromText(string database, string category, string line)
        {
            return TryParse(() =>
            {
                var x = ParametersFromText(line, 1, out string name);
                if (x.Error != null) return x.Error;
                var l = x.Item;

                double d    = l[0];

                // Text-built circles are always marked custom, with material "ASTM A36" and zero
                // shear areas.
                return new DB_CircleBuilder(name, true, database, category, "ASTM A36", d).ToCircle();
            });
        }
        #endregion
        #region String building
        /// <summary>
        /// The name followed by the diameter in small length units, matching the two columns from
        /// TextHeader.
        /// </summary>
        public override string StringFromBuilder()
        {
            return Name + this.Report(Diameter, ETUnit.LENGTH_SMALL_UNIT);
        }
        public static string TextHeader()
        {
            return BuildTextHeader(new string[] { "Name", "Diameter" });
        }
        #endregion
        #region Input / Output
        public override void Write(BinaryWriter stream)
        {
            // The same version tag is written before and after the fields. Read checks both tags,
            // and it reads the fields in exactly this order.
            stream.Write(20210318);
            base.Write(stream);
            stream.Write(ShearArea1);
            stream.Write(ShearArea2);
            stream.Write(Diameter);
            stream.Write(20210318);
        }
        public override void Read(BinaryReader stream)
        {
            int sv = ReadFile.CheckVersion(stream, nameof(DB_Circle), 20210318);
            // Streams tagged before 20210318 use the legacy layout instead of the current field
            // sequence.
            if (sv < 20210318)
            {
                ReadLegacy(stream);
            }
            else
            {
                base.Read(stream);
                ShearArea1 = stream.ReadDouble();
                ShearArea2 = stream.ReadDouble();
                Diameter   = stream.ReadDouble();
            }
            ReadFile.DoubleCheckVersion(stream, sv);
        }

        /// <summary>
        /// The legacy layout is the design base block followed by a serialized CircleShape, whose
        /// diameter is the only value kept from it.
        /// </summary>
        private void ReadLegacy(BinaryReader stream)
        {
            var x = ReadLegacyBase(stream);
            ShearArea1 = x.Sa1;
            ShearArea2 = x.Sa2;
            var c = new CircleShape();
            c.Read(stream);
            Diameter = c.Diameter;
        }
        /// <summary>
        /// Custom flag, database and category are not written here; Read receives them as arguments
        /// from the caller.
        /// </summary>
        public override XElement Write()
        {
            var x = new XElement("Shape");

            x.Add(new XElement("Name", Name));
            x.Add(new XElement("ShearArea1", ShearArea1));
            x.Add(new XElement("ShearArea2", ShearArea2));
            x.Add(new XElement("Diameter", Diameter));
            x.Add(new XElement("DefaultMaterial", DefaultMaterial));

            return x;
        }
        public override void Read(XElement xCircle, bool isCustom, string dbName, string shapeCategory)
        {
            base.Read(xCircle, isCustom, dbName, shapeCategory);

            Diameter = XML.ParseDouble(xCircle, "Diameter");

            // Each shear area falls back to an alternate element name and then to 0. An element
            // holding only ShearAreaY=2 gives ShearArea1=0 and ShearArea2=2.
            ShearArea1 = (XML.ParseNullDouble(xCircle, "ShearArea1") ?? XML.ParseNullDouble(xCircle, "ShearAreaX")) ?? 0;
            ShearArea2 = (XML.ParseNullDouble(xCircle, "ShearArea2") ?? XML.ParseNullDouble(xCircle, "ShearAreaY")) ?? 0;
        }
        #endregion
        #endregion
        #region Private
        /// <summary>
        /// Snapshots the current property values into a new DB_Circle.
        /// </summary>
        private DB_Circle BuildCircle()
        {
            return new DB_Circle(Name, IsCustom, Database, DbCategory,DefaultMaterial, ShearArea1, ShearArea2, Diameter);
        }
        #endregion
    }
}
