/*
 * Holds the editable values of a rolled zee section and turns them into a DB_Zee through ToZee,
 * which reads the current property values when it is called. Section properties are either
 * supplied directly or derived by CalculateProperties from five dimensions. The five dimensions
 * also make up the one-line text form, which BuildFromText reads and StringFromBuilder writes in
 * the same order. The full state is saved and loaded as a versioned binary record, which has a
 * legacy branch, and as an XML element.
 */
using System.IO;
using System.Xml.Linq;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Units;
using IXRARIX.Core.Utility;
using IXRARIX.Data.Shapes.Parametric;

namespace IXRARIX.Data.Shapes.Database.Builders
{
    public partial class DB_ZeeBuilder : DB_BaseDesignBuilder, IRolledZee
    {
        /// <summary>
        /// Chains to the full constructor with fixed sample values, so the section properties are
        /// taken as given and not recalculated from the dimensions.
        /// </summary>
        public DB_ZeeBuilder() : this("Default Zee", true,
            "User", "Zee Sections", "6061-T6-E-All",
            5.26, 19.2, 8.82, 0.4603, 0, 0,
            2.82, 5.0, 26.0357, 0.5437, 9.3125, 4.625, 0.5, 0.812, 3.325, 0.312, 0.250)
        { }

        /// <summary>
        /// Stores every value exactly as passed without calling CalculateProperties, so the section
        /// properties need not agree with the dimensions. The argument order differs from the
        /// five-dimension constructor: here thickness, kdes and flangeWidth come before
        /// centerFillet and then edgeFillet.
        /// </summary>
        public DB_ZeeBuilder(string name, bool isCustom,
            string database, string dbCategory, string defaultMaterial,
            double a, double ix, double iy, double j, double sa1, double sa2,
            double i2, double depth, double cw, double principalAngle, double zx, double zy,
            double thickness, double kdes, double flangeWidth,
            double centerFillet, double edgeFillet)
        : base(name, isCustom, database, dbCategory, defaultMaterial)
        {
            Area = a;
            Ix = ix;
            Iy = iy;
            J = j;
            ShearArea1 = sa1;
            ShearArea2 = sa2;
            I2 = i2;
            Depth = depth;
            Cw = cw;
            PrincipalAngle = principalAngle;
            Zx = zx;
            Zy = zy;
            FlangeThickness = thickness;
            Kdes = kdes;
            FlangeWidth = flangeWidth;
            CenterFillet = centerFillet;
            EdgeFillet = edgeFillet;
        }

        /// <summary>
        /// A zee given by the five dimensions of its text form; its section properties are
        /// calculated from them.
        /// </summary>
        public DB_ZeeBuilder(string name, bool isCustom, string database, string dbCategory, string defaultMaterial,
            double depth, double flangeWidth, double thickness, double edgeFillet, double centerFillet)
        : base(name, isCustom, database, dbCategory, defaultMaterial)
        {
            Depth = depth;
            FlangeWidth = flangeWidth;
            FlangeThickness = thickness;
            EdgeFillet = edgeFillet;
            CenterFillet = centerFillet;
            // Must run last because it reads the five dimensions set just above and overwrites all
            // the other section properties.
            CalculateProperties();
        }

        /// <summary>
        /// J and Cw are nullable on DB_Zee, but the chained constructor takes plain doubles, so
        /// they are passed with a fallback of 0.
        /// </summary>
        public DB_ZeeBuilder(DB_Zee shape) : this(shape.Name, shape.IsCustom, shape.Database, shape.DB_ShapeCategory, shape.DefaultMaterial, shape.Area, shape.Ix, shape.Iy, shape.J ?? 0,
            shape.ShearArea1, shape.ShearArea2, shape.I2, shape.Depth, shape.Cw ?? 0, shape.PrincipalAngle, shape.Zx, shape.Zy, shape.FlangeThickness, shape.Kdes, shape.FlangeWidth,
            shape.CenterFillet, shape.EdgeFillet)
        {
            // Reassigns the nullable values after the chained call so that a missing J or Cw stays
            // null instead of becoming the 0 passed above.
            J = shape.J;
            Cw = shape.Cw;
        }

        /// <summary>
        /// TryBuild wraps construction in a Return; J and Cw go through CheckJ and CheckCw before
        /// they reach DB_Zee.
        /// </summary>
        public Return<DB_Zee> ToZee() => TryBuild(() => new DB_Zee(Name, IsCustom,
            Database, DbCategory, DefaultMaterial,
            Area, Ix, Iy, CheckJ(J), ShearArea1, ShearArea2, I2,
            Depth, CheckCw(Cw), PrincipalAngle, Zx, Zy, FlangeThickness, Kdes,
            FlangeWidth, CenterFillet, EdgeFillet));
        /// <summary>
        /// Reuses ToZee and converts its Return into the base-type Return expected by the shared
        /// builder interface.
        /// </summary>
        public override Return<DB_Base> ToShape() => ToBase(ToZee());

        #region Properties

        public double Area { get; set; }
        public double Ix { get; set; }
        public double Iy { get; set; }
        /// <summary>
        /// J and Cw are the only nullable properties, and the binary writer, binary reader and XML
        /// reader all preserve a null value for them.
        /// </summary>
        public double? J { get; set; }
        public double ShearArea1 { get; set; }
        public double ShearArea2 { get; set; }
        public double I2 { get; set; }
        public double Depth { get; set; }
        public double? Cw { get; set; }
        public double PrincipalAngle { get; set; }
        public double Zx { get; set; }
        public double Zy { get; set; }
        public double FlangeThickness { get; set; }
        public double Kdes { get; set; }
        public double FlangeWidth { get; set; }
        public double CenterFillet { get; set; }
        public double EdgeFillet { get; set; }

        #endregion

        /// <summary>
        /// Returns the string produced by TryCalc. The dimensions themselves are left unchanged,
        /// but every derived property, Kdes included, is replaced.
        /// </summary>
        public override string CalculateProperties() => TryCalc(() =>
        {
            // The second geometry argument is twice the flange width less the thickness; with the
            // default values, 3.325 * 2 - 0.5 = 6.15. FlangeThickness is passed for two separate
            // parameters.
            var geo = new RolledZeeShape(Depth, FlangeWidth * 2 - FlangeThickness, FlangeThickness,
                FlangeThickness, EdgeFillet, CenterFillet);
                Area = geo.Area;
                Ix = geo.Ix;
                Iy = geo.Iy;
                J = geo.J;
                ShearArea1 = geo.ShearArea1;
                ShearArea2 = geo.ShearArea2;
                I2 = geo.I2;
                Cw = geo.Cw;
                PrincipalAngle = geo.PrincipalAngle;
                Zx = geo.Zx;
                Zy = geo.Zy;
                Kdes = geo.Kdes;
            });



        #region Not Needed

        /// <summary>
        /// These members return fixed zeros, and Browsable(false) keeps them out of property grids.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public double Width
        {
            get
            {
                return 0;
            }
        }


        [System.ComponentModel.Browsable(false)]
        public double? ShearCenterX => 0;

        [System.ComponentModel.Browsable(false)]
        public double? ShearCenterY => 0;

        [System.ComponentModel.Browsable(false)]
        public double CentroidX
        {
            get
            {
                return 0;
            }
        }

        [System.ComponentModel.Browsable(false)]
        public double CentroidY
        {
            get
            {
                return 0;
            }
        }

        [System.ComponentModel.Browsable(false)]
        public double WebThickness
        {
            get
            {
                return 0;
            }
        }

        [System.ComponentModel.Browsable(false)]
        public double? Ro => 0;


        #endregion


        /// <summary>
        /// Expects exactly five numbers after the name, in the order Depth, FlangeWidth,
        /// FlangeThickness, EdgeFillet, CenterFillet. This is the order StringFromBuilder writes
        /// and TextHeader lists. A parse error is returned unchanged; otherwise, the properties are
        /// calculated by the five-dimension constructor.
        /// </summary>
        public static Return<DB_Zee> BuildFromText(string database, string category,
            string line) => TryParse(() =>
            {
                var parameters = ParametersFromText(line, 5, out string name);
                if (parameters.Error != null) return parameters.Error;
                var vals = parameters.Item;
                return new DB_ZeeBuilder(name, true,
                    database, category, "6061 - T6 - E", vals[0], vals[1], vals[2], vals[3], vals[4]).ToZee();
            });

        /// <summary>
        /// Writes only the name and the five dimensions in the small length unit, so the derived
        /// properties are recalculated when the line is read back through BuildFromText.
        /// </summary>
        public override string StringFromBuilder()
            => Name + this.Report(Depth, ETUnit.LENGTH_SMALL_UNIT) + this.Report(FlangeWidth, ETUnit.LENGTH_SMALL_UNIT)
            + this.Report(FlangeThickness, ETUnit.LENGTH_SMALL_UNIT)
            + this.Report(EdgeFillet, ETUnit.LENGTH_SMALL_UNIT) + this.Report(CenterFillet, ETUnit.LENGTH_SMALL_UNIT);

        /// <summary>
        /// The column names follow the same order as StringFromBuilder and BuildFromText.
        /// </summary>
        public static string TextHeader() => BuildTextHeader("Name", "Depth", "Flange Width",
            "Flange Thickness", "Edge Fillet", "Center Fillet");

        #region Writing & Reading

        public override void Write(System.IO.BinaryWriter stream)
        {
            // The version marker is written both first and last, and Read checks both copies. The
            // field order between the two markers must match Read exactly.
            stream.Write(20210318);
            base.Write(stream);
            stream.Write(Area);
            stream.Write(Ix);
            stream.Write(Iy);
            // WriteNull lets a null J, and likewise Cw, round-trip through ReadNullDouble.
            ReadFile.WriteNull(J, stream);
            stream.Write(ShearArea1);
            stream.Write(ShearArea2);
            stream.Write(I2);
            stream.Write(Depth);
            ReadFile.WriteNull(Cw, stream);
            stream.Write(PrincipalAngle);
            stream.Write(Zx);
            stream.Write(Zy);
            stream.Write(FlangeThickness);
            stream.Write(Kdes);
            stream.Write(FlangeWidth);
            stream.Write(CenterFillet);
            stream.Write(EdgeFillet);
            stream.Write(20210318);
        }

        public override void Read(System.IO.BinaryReader stream)
        {
            // CheckVersion returns the version found in the stream. Any version older than the
            // current marker takes the legacy layout.
            var v = ReadFile.CheckVersion(stream, "DB_Zee", 20210318);
            if (v < 20210318) ReadLegacy(stream);
            else
            {
                base.Read(stream);
                Area = stream.ReadDouble();
                Ix = stream.ReadDouble();
                Iy = stream.ReadDouble();
                J = ReadFile.ReadNullDouble(stream);
                ShearArea1 = stream.ReadDouble();
                ShearArea2 = stream.ReadDouble();
                I2 = stream.ReadDouble();
                Depth = stream.ReadDouble();
                Cw = ReadFile.ReadNullDouble(stream);
                PrincipalAngle = stream.ReadDouble();
                Zx = stream.ReadDouble();
                Zy = stream.ReadDouble();
                FlangeThickness = stream.ReadDouble();
                Kdes = stream.ReadDouble();
                FlangeWidth = stream.ReadDouble();
                CenterFillet = stream.ReadDouble();
                EdgeFillet = stream.ReadDouble();
            }
            // Runs for both the current and the legacy branch, checking the trailing marker
            // against the version that was read at the start.
            ReadFile.DoubleCheckVersion(stream, v);
        }

        /// <summary>
        /// Legacy records hold the common properties read by ReadLegacyBase, then Kdes as a double,
        /// then a serialized RolledZeeShape. The dimensions come from that RolledZeeShape, so these
        /// reads must stay in this order.
        /// </summary>
        private void ReadLegacy(BinaryReader stream)
        {
            var b = ReadLegacyBase(stream);
            Area = b.Area;
            Ix = b.Ix;
            Iy = b.Iy;
            J = b.J;
            ShearArea1 = b.Sa1;
            ShearArea2 = b.Sa2;
            I2 = b.I2;
            Depth = b.Depth;
            Cw = b.Cw;
            PrincipalAngle = b.Alpha;
            Zx = b.Zx;
            Zy = b.Zy;
            Kdes = stream.ReadDouble();
            var shape = new RolledZeeShape();
            shape.Read(stream);
            FlangeThickness = shape.FlangeThickness;
            FlangeWidth = shape.FlangeWidth;
            CenterFillet = shape.CenterFillet;
            EdgeFillet = shape.EdgeFillet;
        }

        /// <summary>
        /// Writes Name and DefaultMaterial but not the custom flag, database or category, which the
        /// XML Read takes as arguments instead. A null J or Cw gives an empty element.
        /// </summary>
        public override XElement Write()
        {
            XElement xZee = new XElement("Shape");
            xZee.Add(new XElement("Name", Name));
            xZee.Add(new XElement("A", Area));
            xZee.Add(new XElement("Ix", Ix));
            xZee.Add(new XElement("Iy", Iy));
            xZee.Add(new XElement("J", J));
            xZee.Add(new XElement("ShearArea1", ShearArea1));
            xZee.Add(new XElement("ShearArea2", ShearArea2));
            xZee.Add(new XElement("I2", I2));
            xZee.Add(new XElement("Depth", Depth));
            xZee.Add(new XElement("Cw", Cw));
            xZee.Add(new XElement("PrincipalAngle", PrincipalAngle));
            xZee.Add(new XElement("Zx", Zx));
            xZee.Add(new XElement("Zy", Zy));
            // The element name here is "Thickness", not "FlangeThickness", and Read looks for the
            // same name.
            xZee.Add(new XElement("Thickness", FlangeThickness));
            xZee.Add(new XElement("Kdes", Kdes));
            xZee.Add(new XElement("FlangeWidth", FlangeWidth));
            xZee.Add(new XElement("CenterFillet", CenterFillet));
            xZee.Add(new XElement("EdgeFillet", EdgeFillet));
            xZee.Add(new XElement("DefaultMaterial", DefaultMaterial));
            return xZee;
        }


        public override void Read(XElement xZee, bool isCustom, string dbName, string shapeCategory)
        {
            // The base fields are read first, using the same element and the arguments supplied by
            // the caller.
            base.Read(xZee, isCustom, dbName, shapeCategory);
            Area = XML.ParseDouble(xZee, "A");
            Ix = XML.ParseDouble(xZee, "Ix");
            Iy = XML.ParseDouble(xZee, "Iy");
            J = XML.ParseNullDouble(xZee, "J");
            // A missing shear area element reads as 0. J and Cw use the nullable parser, and the
            // remaining fields use ParseDouble.
            ShearArea1 = XML.ParseNullDouble(xZee, "ShearArea1") ?? 0;
            ShearArea2 = XML.ParseNullDouble(xZee, "ShearArea2") ?? 0;
            I2 = XML.ParseDouble(xZee, "I2");
            Depth = XML.ParseDouble(xZee, "Depth");
            Cw = XML.ParseNullDouble(xZee, "Cw");
            PrincipalAngle = XML.ParseDouble(xZee, "PrincipalAngle");
            Zx = XML.ParseDouble(xZee, "Zx");
            Zy = XML.ParseDouble(xZee, "Zy");
            FlangeThickness = XML.ParseDouble(xZee, "Thickness");
            Kdes = XML.ParseDouble(xZee, "Kdes");
            FlangeWidth = XML.ParseDouble(xZee, "FlangeWidth");
            CenterFillet = XML.ParseDouble(xZee, "CenterFillet");
            EdgeFillet = XML.ParseDouble(xZee, "EdgeFillet");
        }

        #endregion
    }

}
