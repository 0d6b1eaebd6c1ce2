/*
 * Holds the section properties and rolled dimensions of a channel and turns them into a DB_Channel
 * through ToChannel or ToShape. It is filled in one of four ways: every property at once, copied
 * from an existing DB_Channel, parsed from a one-line text record, or given seven dimensions from
 * which RolledChannelShape computes the properties. The same fields are saved and restored in a
 * binary stream framed by a version value and in an XML element with one child per property. Text
 * export and import use the seven dimensions in the order TextHeader lists them.
 */
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Units;
using IXRARIX.Core.Utility;
using IXRARIX.Data.Shapes.Parametric;

namespace IXRARIX.Data.Shapes.Database.Builders
{
    public partial class DB_ChannelBuilder : DB_BaseDesignBuilder, IRolledChannel
    {
        /// <summary>
        /// Backing fields for the properties below. J, ShearCenterX, Cw, Wno and SwMax are nullable
        /// and may have no value; every other field always holds a number, zero by default.
        /// </summary>
        private double area;
        private double ix;
        private double iy;
        private double? j;
        private double shearArea1;
        private double shearArea2;
        private double? shearCenterX;
        private double width;
        private double depth;
        private double centroidX;
        private double? cw;
        private double zx;
        private double zy;
        private double flangeThickness;
        private double webThickness;
        private double kdes;
        private double? wno;
        private double? swmax;
        private double flangeCenterThickness;
        private double flangeEdgeThickness;
        private double centerFillet;
        private double edgeFillet;

        // Section properties
        public double Area
        {
            get => area; set => area = value;
        }
        public double Ix
        {
            get => ix; set => ix = value;
        }
        public double Iy
        {
            get => iy; set => iy = value;
        }
        public double? J
        {
            get => j; set => j = value;
        }
        public double ShearArea1
        {
            get => shearArea1; set => shearArea1 = value;
        }
        public double ShearArea2
        {
            get => shearArea2; set => shearArea2 = value;
        }
        public double? ShearCenterX
        {
            get => shearCenterX; set => shearCenterX = value;
        }

        //dimensions of the overall bounding box
        public double Width
        {
            get => width; set => width = value;
        }
        public double Depth
        {
            get => depth; set => depth = value;
        }
        public double CentroidX
        {// centroid with respect to left edge
            get => centroidX; set => centroidX = value;
        }

        public double? Cw
        {
            get => cw; set => cw = value;
        }
        public double Zx
        {
            get => zx; set => zx = value;
        }
        public double Zy
        {
            get => zy; set => zy = value;
        }

        //Rolled Geometric
        public double FlangeThickness
        {
            get => flangeThickness; set => flangeThickness = value;
        }
        public double WebThickness
        {
            get => webThickness; set => webThickness = value;
        }
        public double Kdes
        {
            get => kdes; set => kdes = value;
        }
        public double? Wno
        {
            get => wno; set => wno = value;
        }
        public double? SwMax
        {
            get => swmax; set => swmax = value;
        }
        public double FlangeCenterThickness
        {
            get => flangeCenterThickness; set => flangeCenterThickness = value;
        }
        public double FlangeEdgeThickness
        {
            get => flangeEdgeThickness; set => flangeEdgeThickness = value;
        }
        public double CenterFillet
        {
            get => centerFillet; set => centerFillet = value;
        }
        public double EdgeFillet
        {
            get => edgeFillet; set => edgeFillet = value;
        }

        /// <summary>
        /// Stores each value exactly as given, with no calculation. j, scx and cw are plain doubles
        /// here, so a caller with no value must pass a number; the DB_Channel constructor
        /// overwrites them afterwards to keep nulls.
        /// </summary>
        public DB_ChannelBuilder(string name, bool isCustom, string database, string dbCategory, string defaultMaterial,
            double a, double ix, double iy, double j, double sa1, double sa2, double scx, double width, double depth, double centroidX, double cw,
            double zx,
            double zy, double flangeThickness, double webThickness, double kdes, double? wno, double? swmax,
            double flangeCenterThickness, double flangeEdgeThickness, double centerFillet, double edgeFillet) : base(name, isCustom, database, dbCategory, defaultMaterial)
        {
            Area = a;
            Ix = ix;
            Iy = iy;
            J = j;
            ShearArea1 = sa1;
            ShearArea2 = sa2;
            ShearCenterX = scx;
            Width = width;
            Depth = depth;
            CentroidX = centroidX;
            Cw = cw;
            Zx = zx;
            Zy = zy;
            FlangeThickness = flangeThickness;
            WebThickness = webThickness;
            Kdes = kdes;
            Wno = wno;
            SwMax = swmax;
            FlangeCenterThickness = flangeCenterThickness;
            FlangeEdgeThickness = flangeEdgeThickness;
            CenterFillet = centerFillet;
            EdgeFillet = edgeFillet;
        }

        /// <summary>
        /// A channel given by its seven dimensions; its section properties are calculated from
        /// them. The default is a C10X15.3 with its average flange thickness.
        /// </summary>
        public DB_ChannelBuilder(string name, bool isCustom, string database, string dbCategory, string defaultMaterial, double depth, double width, double webThickness,
            double flangeCenterThickness, double flangeEdgeThickness, double centerFillet, double edgeFillet) : base(name, isCustom, database, dbCategory, defaultMaterial)
        {
            // The seven dimensions must be assigned before CalculateProperties runs, because it
            // reads them. Width and Depth keep the given values, while the section properties and
            // FlangeThickness are replaced by computed ones.
            Depth = depth;
            Width = width;
            WebThickness = webThickness;
            FlangeCenterThickness = flangeCenterThickness;
            FlangeEdgeThickness = flangeEdgeThickness;
            CenterFillet = centerFillet;
            EdgeFillet = edgeFillet;
            CalculateProperties();
        }

        /// <summary>
        /// The center and edge flange thicknesses are both 0.436 and both fillets are 0, so the
        /// flange has a uniform thickness with no rounding.
        /// </summary>
        public DB_ChannelBuilder() : this("C10X15.3", true, "user", "C", "ASTM A36", 10.0, 2.6, 0.24, 0.436, 0.436, 0, 0) { }

        /// <summary>
        /// The nullable J, ShearCenterX and Cw are collapsed to 0 only to fit the double parameters
        /// of the full-property constructor. Wno and SwMax already pass through as nullable.
        /// </summary>
        public DB_ChannelBuilder(DB_Channel shape) : this(shape.Name, shape.IsCustom, shape.Database, shape.DB_ShapeCategory, shape.DefaultMaterial, shape.Area, shape.Ix, shape.Iy, shape.J ?? 0,
            shape.ShearArea1, shape.ShearArea2, shape.ShearCenterX ?? 0, shape.Width, shape.Depth, shape.CentroidX, shape.Cw ?? 0, shape.Zx, shape.Zy, shape.FlangeThickness, shape.WebThickness,
            shape.Kdes, shape.Wno, shape.SwMax, shape.FlangeCenterThickness, shape.FlangeEdgeThickness, shape.CenterFillet, shape.EdgeFillet)
        {
            // Restores the original nullable values, so a source with no J, ShearCenterX or Cw
            // stays null here rather than becoming 0.
            J = shape.J;
            ShearCenterX = shape.ShearCenterX;
            Cw = shape.Cw;
        }

        /// <summary>
        /// Passes every current property to the DB_Channel constructor inside TryBuild, which
        /// yields a Return&lt;DB_Channel&gt;. J, ShearCenterX and Cw first go through CheckJ,
        /// CheckShearCenterX and CheckCw, because they are nullable here.
        /// </summary>
        public Return<DB_Channel> ToChannel() => TryBuild(() => new DB_Channel(Name, IsCustom, Database, DbCategory,
            DefaultMaterial, Area, Ix, Iy, DB_BaseBuilder.CheckJ(J), ShearArea1, ShearArea2, CheckShearCenterX(ShearCenterX), Width, Depth, CentroidX, CheckCw(Cw), Zx, Zy, FlangeThickness,
            WebThickness, Kdes, Wno, SwMax, FlangeCenterThickness, FlangeEdgeThickness, CenterFillet, EdgeFillet));

        /// <summary>
        /// Wraps the ToChannel result as a Return&lt;DB_Base&gt; through ToBase, so callers that
        /// work only with the base builder get the channel too.
        /// </summary>
        public override Return<DB_Base> ToShape() => ToBase<DB_Channel>(ToChannel());

        /// <summary>
        /// Builds a temporary RolledChannelShape from the seven current dimensions and copies its
        /// computed properties back, all inside TryCalc, whose string result is returned. Width,
        /// Depth, WebThickness, both flange thicknesses and both fillets are read but never written
        /// here.
        /// </summary>
        public override string CalculateProperties() => TryCalc(() =>
        {
            RolledChannelShape tmpRolledShape = new RolledChannelShape(Depth, Width, WebThickness, FlangeCenterThickness, FlangeEdgeThickness, CenterFillet, EdgeFillet);
            Area = tmpRolledShape.Area;
            Ix = tmpRolledShape.Ix;
            Iy = tmpRolledShape.Iy;
            J = tmpRolledShape.J;
            ShearArea1 = tmpRolledShape.ShearArea1;
            ShearArea2 = tmpRolledShape.ShearArea2;
            ShearCenterX = tmpRolledShape.ShearCenterX;
            CentroidX = tmpRolledShape.CentroidX;
            Cw = tmpRolledShape.Cw;
            Zx = tmpRolledShape.Zx;
            Zy = tmpRolledShape.Zy;
            Kdes = tmpRolledShape.Kdes;
            Wno = tmpRolledShape.Wno;
            SwMax = tmpRolledShape.SwMax;
            // FlangeThickness is a derived value taken from the shape, while FlangeCenterThickness
            // and FlangeEdgeThickness stay as the inputs it was derived from.
            FlangeThickness = tmpRolledShape.FlangeThickness; 
        });

         #region UI

        /// <summary>
        /// Fixed zero values hidden from property grids by Browsable(false). No setter or field
        /// stores them, so they are not saved or read.
        /// </summary>
        [Browsable(false)] public double I2 => 0; 
        [Browsable(false)] public double CentroidY => 0;
        [Browsable(false)] public double PrincipalAngle => 0;
        [Browsable(false)] public double? ShearCenterY => 0;
        [Browsable(false)] public double? Ro => 0;


        #endregion UI

        /// <summary>
        /// Parses one text line into a name and exactly seven numbers, then builds the channel from
        /// those dimensions, so its properties are calculated rather than read. The result is
        /// marked custom and given the material ASTM A36.
        /// </summary>
        public static Return<DB_Channel> BuildFromText(string database, string category, string line) => TryParse(() =>
        {
            var reParams = ParametersFromText(line, 7, out var name);
            // When the parameters cannot be read, the parse error is returned at once and no
            // builder is created.
            if (reParams.Error != null) return reParams.Error;

            var parameters = reParams.Item;
            // The numbers map in TextHeader order: depth, width, web thickness, flange center
            // thickness, flange edge thickness, center fillet, edge fillet. For example, 10.0,
            // 2.6, 0.24, 0.436, 0.436, 0, 0 gives the same dimensions as the parameterless
            // constructor.
            return new DB_ChannelBuilder(name, true, database, category, "ASTM A36",
                parameters[0], parameters[1], parameters[2], parameters[3], parameters[4], parameters[5], parameters[6]).ToChannel();
        });

        /// <summary>
        /// Writes the name, then the seven dimensions through Report with the small length unit.
        /// The order matches TextHeader and the parameter order BuildFromText expects, and no
        /// section properties are included.
        /// </summary>
        public override string StringFromBuilder()
        {
            return Name +
                   Report(Depth, ETUnit.LENGTH_SMALL_UNIT) +
                   Report(Width, ETUnit.LENGTH_SMALL_UNIT) +
                   Report(WebThickness, ETUnit.LENGTH_SMALL_UNIT) +
                   Report(FlangeCenterThickness, ETUnit.LENGTH_SMALL_UNIT) +
                   Report(FlangeEdgeThickness, ETUnit.LENGTH_SMALL_UNIT) +
                   Report(CenterFillet, ETUnit.LENGTH_SMALL_UNIT) +
                   Report(EdgeFillet, ETUnit.LENGTH_SMALL_UNIT);
        }

        /// <summary>
        /// Column names for the text format. There are eight, the name plus seven dimensions,
        /// matching the count and order in StringFromBuilder and BuildFromText.
        /// </summary>
        public static string TextHeader()
        {
            return DB_BaseBuilder.BuildTextHeader("Name", "Depth", "Width", "Web Thickness", 
                "Flange Center Thickness", "Flange Edge Thickness", "Center Fillet", "Edge Fillet");
        }

        #region Serialization

        /// <summary>
        /// The version value is written both first and last, with the base fields and then every
        /// channel field in between. Read consumes them in exactly this order, so adding, removing
        /// or reordering a field here requires the same change in Read.
        /// </summary>
        public override void Write(BinaryWriter stream)
        {
            stream.Write(20210318);

            base.Write(stream);

            stream.Write(Area);
            stream.Write(Ix);
            stream.Write(Iy);
            // Nullable values go through ReadFile.WriteNull so that Read can restore them with
            // ReadFile.ReadNullDouble, distinguishing null from zero.
            ReadFile.WriteNull(J,stream);
            stream.Write(ShearArea1);
            stream.Write(ShearArea2);
            ReadFile.WriteNull(ShearCenterX, stream);
            stream.Write(Width);
            stream.Write(Depth);
            stream.Write(CentroidX);
            ReadFile.WriteNull(Cw,stream);
            stream.Write(Zx);
            stream.Write(Zy);
            stream.Write(FlangeThickness);
            stream.Write(WebThickness);
            stream.Write(Kdes);
            ReadFile.WriteNull(Wno, stream);
            ReadFile.WriteNull(SwMax, stream);
            stream.Write(FlangeCenterThickness);
            stream.Write(FlangeEdgeThickness);
            stream.Write(CenterFillet);
            stream.Write(EdgeFillet);

            stream.Write(20210318);
        }

        public override void Read(BinaryReader stream)
        {
            // Reads the leading version value, labelled "DB_Channel", and checks it against the
            // current version that Write emits.
            int version = ReadFile.CheckVersion(stream, "DB_Channel", 20210318);

            // A stream with a lower version has the legacy layout and is handed to ReadLegacy
            // instead of being read field by field.
            if (version < 20210318)
            {
                ReadLegacy(stream);
            }
            else
            {
                // Base fields come first, then the channel fields in the same order and with the
                // same null handling as Write.
                base.Read(stream);

                Area = stream.ReadDouble();
                Ix = stream.ReadDouble();
                Iy = stream.ReadDouble();
                J = ReadFile.ReadNullDouble(stream);
                ShearArea1 = stream.ReadDouble();
                ShearArea2 = stream.ReadDouble();
                ShearCenterX = ReadFile.ReadNullDouble(stream);
                Width = stream.ReadDouble();
                Depth = stream.ReadDouble();
                CentroidX = stream.ReadDouble();
                Cw = ReadFile.ReadNullDouble(stream);
                Zx = stream.ReadDouble();
                Zy = stream.ReadDouble();
                FlangeThickness = stream.ReadDouble();
                WebThickness = stream.ReadDouble();
                Kdes = stream.ReadDouble();
                Wno = ReadFile.ReadNullDouble(stream);
                SwMax = ReadFile.ReadNullDouble(stream);
                FlangeCenterThickness = stream.ReadDouble();
                FlangeEdgeThickness = stream.ReadDouble();
                CenterFillet = stream.ReadDouble();
                EdgeFillet = stream.ReadDouble();
            }
            // Runs after either branch and checks the stream against the version read at the
            // start, matching the trailing value Write emits.
            ReadFile.DoubleCheckVersion(stream, version);
        }

        /// <summary>
        /// Reads the legacy layout. ReadLegacyBase supplies the section properties, then four raw
        /// doubles follow (flange thickness, kdes, wno, swmax), and finally a serialized
        /// RolledChannelShape that supplies the remaining dimensions.
        /// </summary>
        private void ReadLegacy(BinaryReader stream)
        {
            var props = ReadLegacyBase(stream);
            Area = props.Area;
            Ix = props.Ix;
            Iy = props.Iy;
            J = props.J;
            ShearArea1 = props.Sa1;
            ShearArea2 = props.Sa2;
            ShearCenterX = props.ShearCenterX;
            Width = props.Width;
            Depth = props.Depth;
            CentroidX = props.CentroidX;
            Cw = props.Cw;
            Zx = props.Zx;
            Zy = props.Zy;
            FlangeThickness = stream.ReadDouble();
            Kdes = stream.ReadDouble();
            double wno = stream.ReadDouble();
            Wno = null;
            // In this layout Wno and SwMax are plain doubles, so only positive values are kept and
            // anything else becomes null. For example, 0 gives null and 0.5 gives 0.5.
            if (wno > 0)
            {
                Wno = wno;
            }

            double swmax = stream.ReadDouble();
            SwMax = null;
            if (swmax > 0)
            {
                SwMax = swmax;
            }

            // Only the five dimensions are taken from the shape read from the stream.
            // FlangeThickness and the other values already read above are not replaced by it.
            RolledChannelShape old = new RolledChannelShape();
            old.Read(stream);
            WebThickness = old.WebThickness;
            FlangeCenterThickness = old.FlangeCenterThickness;
            FlangeEdgeThickness = old.FlangeEdgeThickness;
            CenterFillet = old.CenterFillet;
            EdgeFillet = old.EdgeFillet;
        }

        /// <summary>
        /// Builds a "Shape" element with one child per property. Area is stored under the name "A",
        /// which Read expects, and apart from Name and DefaultMaterial no base fields are written
        /// here.
        /// </summary>
        public override XElement Write()
        {
            XElement shape = new XElement("Shape");

            shape.Add(new XElement("Name", Name));
            shape.Add(new XElement("A", Area));
            shape.Add(new XElement("Ix", Ix));
            shape.Add(new XElement("Iy", Iy));
            // J, ShearCenterX and Cw are written even when null, which gives an empty element.
            shape.Add(new XElement("J", J));
            shape.Add(new XElement("ShearArea1", ShearArea1));
            shape.Add(new XElement("ShearArea2", ShearArea2));
            shape.Add(new XElement("ShearCenterX", ShearCenterX));
            shape.Add(new XElement("Width", Width));
            shape.Add(new XElement("Depth", Depth));
            shape.Add(new XElement("CentroidX", CentroidX));
            shape.Add(new XElement("Cw", Cw));
            shape.Add(new XElement("Zx", Zx));
            shape.Add(new XElement("Zy", Zy));
            shape.Add(new XElement("FlangeThickness", FlangeThickness));
            shape.Add(new XElement("WebThickness", WebThickness));
            shape.Add(new XElement("Kdes", Kdes));
            // Wno and SwMax are omitted entirely when null, and Read parses them with
            // ParseNullDouble.
            if (Wno != null)
            {
                shape.Add(new XElement("Wno", Wno));
            }

            if (SwMax != null)
            {
                shape.Add(new XElement("SwMax", SwMax));
            }
            shape.Add(new XElement("FlangeCenterThickness", FlangeCenterThickness));
            shape.Add(new XElement("FlangeEdgeThickness", FlangeEdgeThickness));
            shape.Add(new XElement("CenterFillet", CenterFillet));
            shape.Add(new XElement("EdgeFillet", EdgeFillet));
            shape.Add(new XElement("DefaultMaterial", DefaultMaterial));

            return shape;
        }

        /// <summary>
        /// Base values are read first; the channel fields are then looked up by element name, so
        /// their order in the XML does not matter.
        /// </summary>
        public override void Read(XElement xChannel, bool isCustom, string dbName, string shapeCategory)
        {
            base.Read(xChannel, isCustom, dbName, shapeCategory);

            Kdes = XML.ParseDouble(xChannel, "Kdes");
            Wno = XML.ParseNullDouble(xChannel, "Wno");
            SwMax = XML.ParseNullDouble(xChannel, "SwMax");

            Area = XML.ParseDouble(xChannel, "A");
            Ix = XML.ParseDouble(xChannel, "Ix");
            Iy = XML.ParseDouble(xChannel, "Iy");
            J = XML.ParseNullDouble(xChannel, "J");
            // When there is no ShearArea1 element, the value is read from ShearAreaX instead. A
            // value that ParseNullDouble returns as null becomes 0.
            if (xChannel.Elements("ShearArea1").Any())
            {
                ShearArea1 = XML.ParseNullDouble(xChannel, "ShearArea1") ?? 0.0;
            }
            else
            {
                ShearArea1 = XML.ParseNullDouble(xChannel, "ShearAreaX") ?? 0.0;
            }

            // Same fallback as above: ShearAreaY is used when there is no ShearArea2 element, and
            // null becomes 0.
            if (xChannel.Elements("ShearArea2").Any())
            {
                ShearArea2 = XML.ParseNullDouble(xChannel, "ShearArea2") ?? 0.0;
            }
            else
            {
                ShearArea2 = XML.ParseNullDouble(xChannel, "ShearAreaY") ?? 0.0;
            }

            // ShearCenterX and Cw stay nullable, matching how they are written. The other
            // dimensions and properties are parsed as required doubles.
            ShearCenterX = XML.ParseNullDouble(xChannel, "ShearCenterX");
            Width = XML.ParseDouble(xChannel, "Width");
            Depth = XML.ParseDouble(xChannel, "Depth");
            CentroidX = XML.ParseDouble(xChannel, "CentroidX");
            Cw = XML.ParseNullDouble(xChannel, "Cw");
            Zx = XML.ParseDouble(xChannel, "Zx");
            Zy = XML.ParseDouble(xChannel, "Zy");
            FlangeThickness = XML.ParseDouble(xChannel, "FlangeThickness");
            WebThickness = XML.ParseDouble(xChannel, "WebThickness");
            FlangeCenterThickness = XML.ParseDouble(xChannel, "FlangeCenterThickness");
            FlangeEdgeThickness = XML.ParseDouble(xChannel, "FlangeEdgeThickness");
            EdgeFillet = XML.ParseDouble(xChannel, "EdgeFillet");
            CenterFillet = XML.ParseDouble(xChannel, "CenterFillet");
            
        }

        #endregion Serialization
    }
}
