/*
 * Holds the editable data of a rolled tee: the section values Area, Ix, Iy, J, Cw, Zx, Zy,
 * CentroidY, Kdes and the shear areas, plus the nine dimensions that give its outline. The section
 * values are either taken as given, through the full and copy constructors and the binary and XML
 * reads, or derived from the dimensions by CalculateProperties. The dimension-only constructor,
 * and so BuildFromText, runs that calculation. ToTee turns the builder into a DB_Tee, and ToShape
 * passes that on through ToBase. Binary data carries a version stamp at both ends, with a separate
 * path for older layouts, while the text form holds only the nine dimensions.
 */
using System.ComponentModel;
using System.IO;
using System.Xml.Linq;

using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Units;
using IXRARIX.Core.Utility;
using IXRARIX.Data.Shapes.Parametric;
using IXRARIX.Core.Utility.Reflection;

namespace IXRARIX.Data.Shapes.Database.Builders
{
    public partial class DB_TeeBuilder : DB_BaseDesignBuilder, IRolledTee, ITee, ICrossSectionProperties, IAnalysisBlob
    {
        /// <summary>
        /// The defaults go through the full constructor, so every section value is taken as listed
        /// and nothing is calculated.
        /// </summary>
        public DB_TeeBuilder() : this("Default Tee", true, "User", "WT", "ASTM A992 Grade 50", 2.63, 3.41, 3.98, 0.0855, 0, 0, 5.25, 4.07, 3.24, 0.0562, 1.86, 2.33, 0.63, 0.33, 0.33, 0.33, 0.23, 0.23, 0.3, 0, 0) { }
        /// <summary>
        /// Every section value and dimension is stored as given and nothing is recalculated; width
        /// comes before depth here, the reverse of the dimension-only constructor and the text
        /// column order.
        /// </summary>
        public DB_TeeBuilder(string name, bool isCustom, string database, string dbCategory, string defaultMaterial,
            double a, double ix, double iy, double j, double sa1, double sa2, double width, double depth, double centroidy,
            double cw, double zx, double zy, double kdes, double flangeThickness, double flangeCenterThickness, double flangeEdgeThickness,
            double topWebThickness, double bottomWebThickness, double centerFillet, double flangeFillet, double webFillet) : base(name, isCustom, database, dbCategory, defaultMaterial)
        {
            this.Area = a;
            this.Ix = ix;
            this.Iy = iy;
            this.J = j;
            this.ShearArea1 = sa1;
            this.ShearArea2 = sa2;
            this.Width = width;
            this.Depth = depth;
            this.CentroidY = centroidy;
            this.Cw = cw;
            this.Zx = zx;
            this.Zy = zy;
            this.Kdes = kdes;
            this.FlangeThickness = flangeThickness;
            this.FlangeCenterThickness = flangeCenterThickness;
            this.FlangeEdgeThickness = flangeEdgeThickness;
            this.TopWebThickness = topWebThickness;
            this.BottomWebThickness = bottomWebThickness;
            this.CenterFillet = centerFillet;
            this.FlangeFillet = flangeFillet;
            this.WebFillet = webFillet;
        }

        /// <summary>
        /// A tee given by the nine dimensions of its text form; its section properties are
        /// calculated from them.
        /// </summary>
        public DB_TeeBuilder(string name, bool isCustom, string database, string dbCategory, string defaultMaterial, double depth, double width, double topWebThickness, double bottomWebThickness,
            double flangeCenterThickness, double flangeEdgeThickness, double centerFillet, double flangeFillet, double webFillet) : base(name, isCustom, database, dbCategory, defaultMaterial)
        {
            this.Depth = depth;
            this.Width = width;
            this.TopWebThickness = topWebThickness;
            this.BottomWebThickness = bottomWebThickness;
            this.FlangeCenterThickness = flangeCenterThickness;
            this.FlangeEdgeThickness = flangeEdgeThickness;
            this.CenterFillet = centerFillet;
            this.FlangeFillet = flangeFillet;
            this.WebFillet = webFillet;
            // Must run last, once all nine dimensions are set, because it reads them to fill the
            // section values; Width and Depth keep what was passed in, and the string
            // CalculateProperties returns is not kept.
            CalculateProperties();
        }

        /// <summary>
        /// The chained constructor takes plain doubles, so a null J or Cw is passed there as 0 and
        /// then put back to the shape's own value in the body; without those two lines a missing J
        /// or Cw would become 0.
        /// </summary>
        public DB_TeeBuilder(DB_Tee shape) : this(shape.Name, shape.IsCustom, shape.Database, shape.DB_ShapeCategory, shape.DefaultMaterial, shape.Area, shape.Ix, shape.Iy, shape.J ?? 0,
            shape.ShearArea1, shape.ShearArea2, shape.Width, shape.Depth, shape.CentroidY, shape.Cw ?? 0, shape.Zx, shape.Zy, shape.Kdes, shape.FlangeThickness, shape.FlangeCenterThickness,
            shape.FlangeEdgeThickness, shape.TopWebThickness, shape.BottomWebThickness, shape.CenterFillet, shape.FlangeFillet, shape.WebFillet)
        {
            this.J = shape.J;
            this.Cw = shape.Cw;
        }

        public IXRARIX.Core.Utility.Return<DB_Tee> ToTee()
        {
            return TryBuild<DB_Tee>(() => new DB_Tee(this.Name, this.IsCustom, this.Database, this.DbCategory, this.DefaultMaterial, this.Area, this.Ix, this.Iy, CheckJ(this.J), this.ShearArea1, this.ShearArea2, this.Width, this.Depth, this.CentroidY,
            CheckCw(this.Cw), this.Zx, this.Zy, this.Kdes, this.FlangeThickness, this.FlangeCenterThickness, this.FlangeEdgeThickness, this.TopWebThickness, this.BottomWebThickness, this.CenterFillet, this.FlangeFillet, this.WebFillet));
        }

        public override IXRARIX.Core.Utility.Return<DB_Base> ToShape()
        {
            return ToBase<DB_Tee>(ToTee());
        }

        #region Properties
        public double Area { get; set; }
        public double Ix { get; set; }
        public double Iy { get; set; }
        public double? J { get; set; }
        public double ShearArea1 { get; set; }
        public double ShearArea2 { get; set; }
        public double Width { get; set; }
        public double Depth { get; set; }
        public double CentroidY { get; set; }
        public double? Cw { get; set; }
        public double Zx { get; set; }
        public double Zy { get; set; }
        public double Kdes { get; set; }

        public double FlangeThickness { get; set; }
        public double FlangeCenterThickness { get; set; }
        public double FlangeEdgeThickness { get; set; }
        public double TopWebThickness { get; set; }
        public double BottomWebThickness { get; set; }
        public double CenterFillet { get; set; }
        public double FlangeFillet { get; set; }
        public double WebFillet { get; set; }
        #endregion

        /// <summary>
        /// Builds a RolledTeeShape from the nine dimensions and copies its derived values back,
        /// including FlangeThickness, which has no dimension input of its own; the nine inputs are
        /// not changed. The string returned is whatever TryCalc gives for the lambda.
        /// </summary>
        public override string CalculateProperties()
        {
            return TryCalc(() =>
            {
                var temp = new RolledTeeShape(this.Depth, this.Width, this.TopWebThickness, this.BottomWebThickness, this.FlangeCenterThickness, this.FlangeEdgeThickness,
                    this.CenterFillet, this.FlangeFillet, this.WebFillet);

                this.Area = temp.Area;
                this.Ix = temp.Ix;
                this.Iy = temp.Iy;
                this.J = temp.J;
                this.ShearArea1 = temp.ShearArea1;
                this.ShearArea2 = temp.ShearArea2;

                this.CentroidY = temp.CentroidY;
                this.Cw = temp.Cw;
                this.Zx = temp.Zx;
                this.Zy = temp.Zy;
                this.Kdes = temp.Kdes;

                this.FlangeThickness = temp.FlangeThickness;
            });
        }

        #region Analysis
        /// <summary>
        /// These seven values are fixed at zero in this builder and hidden from property grids by
        /// Browsable(false); none is stored, written or read.
        /// </summary>
        [Browsable(false)]
        public double? ShearCenterX => 0;
        [Browsable(false)]
        public double? ShearCenterY => 0;
        [Browsable(false)]
        public double CentroidX => 0;
        [Browsable(false)]
        public double I2 => 0;
        [Browsable(false)]
        public double PrincipalAngle => 0;
        [Browsable(false)]
        public double WebThickness => 0;
        [Browsable(false)]
        public double? Ro => 0;
        #endregion

        public static IXRARIX.Core.Utility.Return<DB_Tee> BuildFromText(string database, string category, string line)
        {
            return DB_BaseBuilder.TryParse<DB_Tee>(() =>
            {
                // The count 9 must match the TextHeader columns after Name; unlike the SCL
                // builder, no per-column unit array is passed.
                var TryList = ParametersFromText(line, 9, out string name);
                if (TryList.Error != null) return TryList.Error;
                var list = TryList.Item;

                // The nine values are the dimensions that StringFromBuilder writes out.
                return new DB_TeeBuilder(name, true, database, category, "ASTM A992 Grade 50", list[0], list[1], list[2], list[3], list[4], list[5], list[6], list[7], list[8]).ToTee();
            });
        }

        /// <summary>
        /// Only the nine dimensions are written, in the dimension constructor's order. Parsing the
        /// line back recalculates every section value, so a text round trip replaces any stored
        /// Area, Ix and the rest with calculated ones.
        /// </summary>
        public override string StringFromBuilder()
        {
            string output = this.Name;

            output += this.Report(this.Depth, ETUnit.LENGTH_SMALL_UNIT);
            output += this.Report(this.Width, ETUnit.LENGTH_SMALL_UNIT);
            output += this.Report(this.TopWebThickness, ETUnit.LENGTH_SMALL_UNIT);
            output += this.Report(this.BottomWebThickness, ETUnit.LENGTH_SMALL_UNIT);
            output += this.Report(this.FlangeCenterThickness, ETUnit.LENGTH_SMALL_UNIT);
            output += this.Report(this.FlangeEdgeThickness, ETUnit.LENGTH_SMALL_UNIT);
            output += this.Report(this.CenterFillet, ETUnit.LENGTH_SMALL_UNIT);
            output += this.Report(this.FlangeFillet, ETUnit.LENGTH_SMALL_UNIT);
            output += this.Report(this.WebFillet, ETUnit.LENGTH_SMALL_UNIT);

            return output;
        }

        public static string TextHeader() => DB_BaseBuilder.BuildTextHeader("Name", "Depth", "Width", "Top Web Thickness", "Bottom Web Thickness", "Flange Center Thickness",
                "Flange Edge Thickness", "Center Fillet", "Flange Fillet", "Web Fillet");

        public override void Write(BinaryWriter stream)
        {
            // The layout is stamp, base fields, the 21 fields below in this order, stamp. J and Cw
            // go through WriteNull so that a null survives, and Read must consume the same order
            // with ReadNullDouble at the same two positions.
            const int _version = 20210318;
            stream.Write(_version);

            base.Write(stream);

            stream.Write(Area);
            stream.Write(Ix);
            stream.Write(Iy);
            ReadFile.WriteNull(J, stream);
            stream.Write(ShearArea1);
            stream.Write(ShearArea2);
            stream.Write(Width);
            stream.Write(Depth);
            stream.Write(CentroidY);
            ReadFile.WriteNull(Cw, stream);
            stream.Write(Zx);
            stream.Write(Zy);
            stream.Write(Kdes);
            stream.Write(FlangeThickness);
            stream.Write(FlangeCenterThickness);
            stream.Write(FlangeEdgeThickness);
            stream.Write(TopWebThickness);
            stream.Write(BottomWebThickness);
            stream.Write(CenterFillet);
            stream.Write(FlangeFillet);
            stream.Write(WebFillet);

            stream.Write(_version);
        }

        public override void Read(BinaryReader stream)
        {
            const string _class = "DB_Tee";
            const int _minVersion = 20210318;
            int _version = ReadFile.CheckVersion(stream, _class, _minVersion);
            // A stamp below the minimum marks an older layout, which ReadLegacy reads in place of
            // base.Read and the field list; in both branches the trailing stamp is checked
            // afterwards.
            if (_version < _minVersion)
            {
                ReadLegacy(stream);
            }
            else
            {
                base.Read(stream);

                this.Area = stream.ReadDouble();
                this.Ix = stream.ReadDouble();
                this.Iy = stream.ReadDouble();
                this.J = ReadFile.ReadNullDouble(stream);
                this.ShearArea1 = stream.ReadDouble();
                this.ShearArea2 = stream.ReadDouble();
                this.Width = stream.ReadDouble();
                this.Depth = stream.ReadDouble();
                this.CentroidY = stream.ReadDouble();
                this.Cw = ReadFile.ReadNullDouble(stream);
                this.Zx = stream.ReadDouble();
                this.Zy = stream.ReadDouble();
                this.Kdes = stream.ReadDouble();
                this.FlangeThickness = stream.ReadDouble();
                this.FlangeCenterThickness = stream.ReadDouble();
                this.FlangeEdgeThickness = stream.ReadDouble();
                this.TopWebThickness = stream.ReadDouble();
                this.BottomWebThickness = stream.ReadDouble();
                this.CenterFillet = stream.ReadDouble();
                this.FlangeFillet = stream.ReadDouble();
                this.WebFillet = stream.ReadDouble();
            }

            ReadFile.DoubleCheckVersion(stream, _version);
        }

        private void ReadLegacy(BinaryReader stream)
        {
            // In the older layout ReadLegacyBase supplies the common section values first, and the
            // stream positions that follow depend on it having consumed exactly those.
            var props = ReadLegacyBase(stream);

            this.Area = props.Area;
            this.Ix = props.Ix;
            this.Iy = props.Iy;
            this.J = props.J;
            this.ShearArea1 = props.Sa1;
            this.ShearArea2 = props.Sa2;
            this.Width = props.Width;
            this.Depth = props.Depth;
            this.CentroidY = props.CentroidY;
            this.Cw = props.Cw;
            this.Zx = props.Zx;
            this.Zy = props.Zy;
            // Kdes and FlangeThickness sit as raw doubles after the common values and before the
            // serialized RolledTeeShape, so these two reads must stay in this place.
            this.Kdes = stream.ReadDouble();
            this.FlangeThickness = stream.ReadDouble();

            var temp = new RolledTeeShape();
            temp.Read(stream);

            // Only the seven thickness and fillet values come from the shape; Width and Depth keep
            // the values ReadLegacyBase gave.
            this.FlangeCenterThickness = temp.FlangeCenterThickness;
            this.FlangeEdgeThickness = temp.FlangeEdgeThickness;
            this.TopWebThickness = temp.TopWebThickness;
            this.BottomWebThickness = temp.BottomWebThickness;
            this.CenterFillet = temp.CenterFillet;
            this.FlangeFillet = temp.FlangeFillet;
            this.WebFillet = temp.WebFillet;
        }

        public override XElement Write()
        {
            // Unlike the SCL builder, this builds the element itself instead of calling
            // base.Write, so Name and DefaultMaterial are added here. Each element name, including
            // "A" for Area, must match the name Read looks up.
            XElement group = new XElement("Shape");

            group.Add(new XElement("Name", Name));
            group.Add(new XElement("A", Area));
            group.Add(new XElement("Ix", Ix));
            group.Add(new XElement("Iy", Iy));
            // When J or Cw is null this gives an empty element, since LINQ to XML ignores null
            // content.
            group.Add(new XElement("J", J));
            group.Add(new XElement("ShearArea1", ShearArea1));
            group.Add(new XElement("ShearArea2", ShearArea2));
            group.Add(new XElement("Width", Width));
            group.Add(new XElement("Depth", Depth));
            group.Add(new XElement("CentroidY", CentroidY));
            group.Add(new XElement("Cw", Cw));
            group.Add(new XElement("Zx", Zx));
            group.Add(new XElement("Zy", Zy));
            group.Add(new XElement("FlangeThickness", FlangeThickness));
            group.Add(new XElement("Kdes", Kdes));
            group.Add(new XElement("FlangeCenterThickness", FlangeCenterThickness));
            group.Add(new XElement("FlangeEdgeThickness", FlangeEdgeThickness));
            group.Add(new XElement("TopWebThickness", TopWebThickness));
            group.Add(new XElement("BottomWebThickness", BottomWebThickness));
            group.Add(new XElement("CenterFillet", CenterFillet));
            group.Add(new XElement("FlangeFillet", FlangeFillet));
            group.Add(new XElement("WebFillet", WebFillet));
            group.Add(new XElement("DefaultMaterial", DefaultMaterial));
            return group;
        }

        public override void Read(XElement xTee, bool isCustom, string dbName, string shapeCategory)
        {
            // base.Read receives the element together with the caller's custom flag, database name
            // and category. Every other value is then looked up by its element name.
            base.Read(xTee, isCustom, dbName, shapeCategory);

            this.Area = XML.ParseDouble(xTee, "A");
            this.Ix = XML.ParseDouble(xTee, "Ix");
            this.Iy = XML.ParseDouble(xTee, "Iy");
            this.J = XML.ParseNullDouble(xTee, "J");
            // Shear areas default to 0 when absent so files without these elements still load;
            // J and Cw stay nullable, and every other element goes through ParseDouble.
            this.ShearArea1 = XML.ParseNullDouble(xTee, "ShearArea1") ?? 0;
            this.ShearArea2 = XML.ParseNullDouble(xTee, "ShearArea2") ?? 0;
            this.Width = XML.ParseDouble(xTee, "Width");
            this.Depth = XML.ParseDouble(xTee, "Depth");
            this.CentroidY = XML.ParseDouble(xTee, "CentroidY");
            this.Cw = XML.ParseNullDouble(xTee, "Cw");
            this.Zx = XML.ParseDouble(xTee, "Zx");
            this.Zy = XML.ParseDouble(xTee, "Zy");
            this.FlangeThickness = XML.ParseDouble(xTee, "FlangeThickness");
            this.Kdes = XML.ParseDouble(xTee, "Kdes");
            this.FlangeCenterThickness = XML.ParseDouble(xTee, "FlangeCenterThickness");
            this.FlangeEdgeThickness = XML.ParseDouble(xTee, "FlangeEdgeThickness");
            this.TopWebThickness = XML.ParseDouble(xTee, "TopWebThickness");
            this.BottomWebThickness = XML.ParseDouble(xTee, "BottomWebThickness");
            this.CenterFillet = XML.ParseDouble(xTee, "CenterFillet");
            this.FlangeFillet = XML.ParseDouble(xTee, "FlangeFillet");
            this.WebFillet = XML.ParseDouble(xTee, "WebFillet");
        }
    }
}
