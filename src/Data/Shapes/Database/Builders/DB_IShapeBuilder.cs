/*
 * Holds the section properties of a rolled I-shape together with the seven dimensions that define
 * it, and turns them into a DB_IShape through ToIShape. The properties either arrive directly,
 * through the long constructor or binary and XML reading, or are derived from the dimensions by
 * CalculateProperties. Both the dimension constructor and text parsing use that calculation. Text
 * output carries only the dimensions, so a text round trip recomputes the properties. Binary data
 * is versioned: older streams go through ReadLegacy, and current ones are read field by field in
 * the order Write produced them.
 */
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;
using IXRARIX.Core.Units;
using IXRARIX.Data.Shapes.Database;
using IXRARIX.Data.Shapes.Parametric;
using System.ComponentModel;
using System.IO;
using System.Xml.Linq;

namespace IXRARIX.Data.Shapes.Database.Builders
{
    public partial class DB_IShapeBuilder : DB_BaseDesignBuilder, IRolledIShape
    {
        /// <summary>
        /// Takes every stored property as given and computes nothing. The properties therefore
        /// agree with the dimensions only as far as the values passed in do.
        /// </summary>
        public DB_IShapeBuilder(string name, bool isCustom, string database, string dbCategory, string defaultMaterial, double a, double ix, double iy, double j, double sa1, double sa2, double width, double depth, double cw, double flangeThickness, double webThickness, 
            double zx, double zy, double kdes, double? wno, double? swmax, double flangeCenterThickness, double flangeEdgeThickness, double centerFillet, double edgeFillet) : 
            base(name, isCustom, database, dbCategory, defaultMaterial)
        {
            Area = a;
            Ix = ix;
            Iy = iy;
            J = j;
            ShearArea1 = sa1;
            ShearArea2 = sa2;
            Width = width;
            Depth = depth;
            Cw = cw;
            FlangeThickness = flangeThickness;
            WebThickness = webThickness;
            Zx = zx;
            Zy = zy;
            Kdes = kdes;
            Wno = wno;
            SwMax = swmax;
            FlangeCenterThickness = flangeCenterThickness;
            FlangeEdgeThickness = flangeEdgeThickness;
            CenterFillet = centerFillet;
            EdgeFillet = edgeFillet;
        }

        /// <summary>
        /// The default is the AISC W16x31.
        /// </summary>
        public DB_IShapeBuilder()
            : this("W16X31", true, "user", "W", "ASTM A992 Grade 50", 9.13, 375, 12.4, 0.461, 0, 0, 5.53, 15.9, 739, 0.44, 0.275, 54.0, 7.03, 0.747, null, null, 0.44, 0.44, 0.307, 0)
        {
        }

        /// <summary>
        /// A shape given by its seven dimensions; its section properties are calculated from them.
        /// </summary>
        public DB_IShapeBuilder(string name, bool isCustom, string database, string dbCategory, string defaultMaterial, double depth, double width, double webThickness,
            double flangeCenterThickness, double flangeEdgeThickness, double centerFillet, double edgeFillet)
            : base(name, isCustom, database, dbCategory, defaultMaterial)
        {
            // Only the dimensions are set here. CalculateProperties then derives every other
            // stored property from them.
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
        /// J and Cw are nullable on the shape but not in the chained constructor, so a null becomes
        /// 0 for the chained call. The body then restores the shape's own values, null included.
        /// </summary>
        public DB_IShapeBuilder(DB_IShape shape)
            : this(shape.Name, shape.IsCustom, shape.Database, shape.DB_ShapeCategory, shape.DefaultMaterial, shape.Area, shape.Ix, shape.Iy, shape.J ?? 0, shape.ShearArea1, shape.ShearArea2,
                  shape.Width, shape.Depth, shape.Cw ?? 0, shape.FlangeThickness, shape.WebThickness, shape.Zx, shape.Zy, shape.Kdes, shape.Wno, shape.SwMax,
                  shape.FlangeCenterThickness, shape.FlangeEdgeThickness, shape.CenterFillet, shape.EdgeFillet)
        {
            J = shape.J;
            Cw = shape.Cw;
        }

        /// <summary>
        /// J and Cw go through CheckJ and CheckCw, and TryBuild wraps the construction so its
        /// outcome is carried in the returned result.
        /// </summary>
        public Return<DB_IShape> ToIShape() => TryBuild<DB_IShape>(() => new DB_IShape(Name, IsCustom, Database, DbCategory, DefaultMaterial, Area, Ix, Iy, CheckJ(J), ShearArea1, ShearArea2, Width, Depth, CheckCw(Cw), FlangeThickness, WebThickness, Zx, Zy, Kdes, Wno, SwMax, FlangeCenterThickness, FlangeEdgeThickness,
              CenterFillet, EdgeFillet));

        public override Return<DB_Base> ToShape() => ToBase(ToIShape());
        public double Area { get; set; }
        public double Ix { get; set; }
        public double Iy { get; set; }
        public double? J { get; set; }
        public double ShearArea1 { get; set; }
        public double ShearArea2 { get; set; }
        public double Width { get; set; }
        public double Depth { get; set; }
        public double? Cw { get; set; }
        public double FlangeThickness { get; set; }
        public double WebThickness { get; set; }
        public double Zx { get; set; }
        public double Zy { get; set; }
        public double Kdes { get; set; }
        public double? Wno { get; set; }
        public double? SwMax { get; set; }
        public double FlangeCenterThickness { get; set; }
        public double FlangeEdgeThickness { get; set; }
        public double CenterFillet { get; set; }
        public double EdgeFillet { get; set; }

        /// <summary>
        /// Builds a RolledIShape from the seven dimensions and overwrites each derived property
        /// from it, FlangeThickness included. The dimensions themselves are left unchanged, and the
        /// string result comes from TryCalc.
        /// </summary>
        public override string CalculateProperties() => TryCalc(() =>
        {
            RolledIShape ri = new RolledIShape(Depth, Width, WebThickness, FlangeCenterThickness, FlangeEdgeThickness, CenterFillet, EdgeFillet);
            
            Area = ri.Area;
            Ix = ri.Ix;
            Iy = ri.Iy;
            J = ri.J;
            ShearArea1 = ri.ShearArea1;
            ShearArea2 = ri.ShearArea2;
            Cw = ri.Cw;
            Zx = ri.Zx;
            Zy = ri.Zy;
            Kdes = ri.Kdes;
            Wno = ri.Wno;
            SwMax= ri.SwMax;
            FlangeThickness = ri.FlangeThickness;
        });

        /// <summary>
        /// These interface members are fixed at zero and hidden from property browsing. The
        /// centroid, shear center and principal-axis values therefore never depend on the
        /// dimensions.
        /// </summary>
        [Browsable(false)]
        public double? ShearCenterX => 0;
        [Browsable(false)]
        public double? ShearCenterY => 0;
        [Browsable(false)]
        public double CentroidX => 0;
        [Browsable(false)]
        public double CentroidY => 0;
        // Principal axes properties
        [Browsable(false)]
        public double I2 => 0;
        [Browsable(false)]
        public double PrincipalAngle => 0;
        [Browsable(false)]
        public double? Ro => 0;

        public static Return<DB_IShape> BuildFromText(string database, string category, string line) => TryParse<DB_IShape>(() =>
        {
            // Reads the name and seven numeric values. An error here is returned before any
            // builder is made.
            var result = ParametersFromText(line, 7, out var name);

            if (result.Error != null) return result.Error;
            var parameters = result.Item;

            // The values are taken in TextHeader order after the name, and the dimension
            // constructor derives the remaining properties, so only geometry comes from the text.
            // The record is marked custom and gets a fixed default material.
            return new DB_IShapeBuilder(name, true, database, category, "ASTM A992 Grade 50", parameters[0], parameters[1], parameters[2], parameters[3], parameters[4], parameters[5], parameters[6]).ToIShape();
        });

        /// <summary>
        /// Writes only the name and the seven dimensions. Stored properties that differ from the
        /// calculated ones are therefore lost through text.
        /// </summary>
        public override string StringFromBuilder() => Name + Report(Depth, ETUnit.LENGTH_SMALL_UNIT) + Report(Width, ETUnit.LENGTH_SMALL_UNIT) + Report(WebThickness, ETUnit.LENGTH_SMALL_UNIT) + Report(FlangeCenterThickness, ETUnit.LENGTH_SMALL_UNIT) + Report(FlangeEdgeThickness, ETUnit.LENGTH_SMALL_UNIT) + Report(CenterFillet, ETUnit.LENGTH_SMALL_UNIT) + Report(EdgeFillet, ETUnit.LENGTH_SMALL_UNIT);

        public static string TextHeader() => BuildTextHeader("Name", "Depth", "Width", "Web Thickness", "Flange Center Thickness", "Flange Edge Thickness", "Center Fillet", "Edge Fillet");

        public override void Write(BinaryWriter stream)
        {
            // Leading and trailing version markers bracket the data. Nullable values go through
            // WriteNull, and Read takes them back with ReadNullDouble at the same position.
            stream.Write(20210318);
            base.Write(stream);
            stream.Write(Area);
            stream.Write(Ix);
            stream.Write(Iy);
            ReadFile.WriteNull(J, stream);
            stream.Write(ShearArea1);
            stream.Write(ShearArea2);
            stream.Write(Width);
            stream.Write(Depth);
            ReadFile.WriteNull(Cw, stream);
            stream.Write(FlangeThickness);
            stream.Write(WebThickness);
            stream.Write(Zx);
            stream.Write(Zy);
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
            int v = ReadFile.CheckVersion(stream, nameof(DB_IShape), 20210318);

            // A stream whose marker is older than the current one uses the legacy layout. Both
            // branches end with the trailing marker check.
            if (v < 20210318)
            {
                ReadLegacy(stream);
            }
            else
            {
                base.Read(stream);
                Area = stream.ReadDouble();
                Ix = stream.ReadDouble();
                Iy = stream.ReadDouble();
                J = stream.ReadNullDouble();
                ShearArea1 = stream.ReadDouble();
                ShearArea2 = stream.ReadDouble();
                Width = stream.ReadDouble();
                Depth = stream.ReadDouble();
                Cw = stream.ReadNullDouble();
                FlangeThickness = stream.ReadDouble();
                WebThickness = stream.ReadDouble();
                Zx = stream.ReadDouble();
                Zy = stream.ReadDouble();
                Kdes = stream.ReadDouble();
                Wno = stream.ReadNullDouble();
                SwMax = stream.ReadNullDouble();
                FlangeCenterThickness = stream.ReadDouble();
                FlangeEdgeThickness = stream.ReadDouble();
                CenterFillet = stream.ReadDouble();
                EdgeFillet = stream.ReadDouble();
            }

            ReadFile.DoubleCheckVersion(stream, v);
        }

        /// <summary>
        /// The legacy layout starts with the common section properties that ReadLegacyBase reads.
        /// The I-shape values and the dimension block of a serialized RolledIShape follow them.
        /// </summary>
        private void ReadLegacy(BinaryReader stream)
        {
            var baseProps = ReadLegacyBase(stream);

            Area = baseProps.Area;
            Ix = baseProps.Ix;
            Iy = baseProps.Iy;
            J = baseProps.J;
            ShearArea1 = baseProps.Sa1;
            ShearArea2 = baseProps.Sa2;
            Width = baseProps.Width;
            Depth = baseProps.Depth;
            Cw = baseProps.Cw;
            Zx = baseProps.Zx;
            Zy = baseProps.Zy;

            // Old streams stored Wno and SwMax as plain doubles, so any value not above zero is
            // read as null: a stored 0 gives null and 2.5 gives 2.5.
            var wno = stream.ReadDouble();
            Wno = null;
            if (wno > 0) Wno = wno;
            var sw = stream.ReadDouble();
            SwMax = null;
            if (sw > 0) SwMax = sw;

            // Kdes, one unused value and FlangeThickness must be consumed in this order to keep
            // the stream aligned for the RolledIShape block.
            Kdes = stream.ReadDouble();
            // Should be ignored
            stream.ReadDouble();
            FlangeThickness = stream.ReadDouble();

            // Only the five dimensions are taken from the RolledIShape, because Width and Depth
            // already came from the base properties above.
            var aisc = new RolledIShape();
            aisc.Read(stream);
            WebThickness = aisc.WebThickness;
            FlangeCenterThickness = aisc.FlangeCenterThickness;
            FlangeEdgeThickness = aisc.FlangeEdgeThickness;
            CenterFillet = aisc.CenterFillet;
            EdgeFillet = aisc.EdgeFillet;
        }

        public override XElement Write()
        {
            // Builds the element directly rather than starting from the base element, so Name and
            // DefaultMaterial are written here.
            XElement iShapeInfo = new XElement("Shape");
            iShapeInfo.Add(new XElement("Name", Name));
            iShapeInfo.Add(new XElement("A", Area));
            iShapeInfo.Add(new XElement("Ix", Ix));
            iShapeInfo.Add(new XElement("Iy", Iy));
            iShapeInfo.Add(new XElement("J", J));
            iShapeInfo.Add(new XElement("ShearArea1", ShearArea1));
            iShapeInfo.Add(new XElement("ShearArea2", ShearArea2));
            iShapeInfo.Add(new XElement("Width", Width));
            iShapeInfo.Add(new XElement("Depth", Depth));
            iShapeInfo.Add(new XElement("Cw", Cw));
            iShapeInfo.Add(new XElement("Zx", Zx));
            iShapeInfo.Add(new XElement("Zy", Zy));
            iShapeInfo.Add(new XElement("FlangeThickness", FlangeThickness));
            iShapeInfo.Add(new XElement("WebThickness", WebThickness));
            iShapeInfo.Add(new XElement("Kdes", Kdes));
            // Wno and SwMax are omitted when null, so an element without them reads back as null
            // through ParseNullDouble.
            if (Wno.HasValue) iShapeInfo.Add(new XElement("Wno", Wno));
            if (SwMax.HasValue) iShapeInfo.Add(new XElement("SwMax", SwMax));
            iShapeInfo.Add(new XElement("FlangeCenterThickness", FlangeCenterThickness));
            iShapeInfo.Add(new XElement("FlangeEdgeThickness", FlangeEdgeThickness));
            iShapeInfo.Add(new XElement("CenterFillet", CenterFillet));
            iShapeInfo.Add(new XElement("EdgeFillet", EdgeFillet));
            iShapeInfo.Add(new XElement("DefaultMaterial", DefaultMaterial));
            return iShapeInfo;
        }

        public override void Read(XElement xIShape, bool isCustom, string dbName, string shapeCategory)
        {
            base.Read(xIShape, isCustom, dbName, shapeCategory);
            Area = xIShape.ParseDouble("A");
            Ix = xIShape.ParseDouble("Ix");
            Iy = xIShape.ParseDouble("Iy");
            // J and Cw are always written, even when null, and are read back with ParseNullDouble.
            J = xIShape.ParseNullDouble("J");
            // The shear areas are read as nullable and fall back to 0, so an element without them
            // still loads.
            ShearArea1 = xIShape.ParseNullDouble("ShearArea1") ?? 0;
            ShearArea2 = xIShape.ParseNullDouble("ShearArea2") ?? 0;
            Width = xIShape.ParseDouble("Width");
            Depth = xIShape.ParseDouble("Depth");
            Cw = xIShape.ParseNullDouble("Cw");
            Zx = xIShape.ParseDouble("Zx");
            Zy = xIShape.ParseDouble("Zy");
            Kdes = xIShape.ParseDouble("Kdes");
            Wno = xIShape.ParseNullDouble("Wno");
            SwMax = xIShape.ParseNullDouble("SwMax");
            FlangeThickness = xIShape.ParseDouble("FlangeThickness");
            WebThickness = xIShape.ParseDouble("WebThickness");
            FlangeCenterThickness = xIShape.ParseDouble("FlangeCenterThickness");
            FlangeEdgeThickness = xIShape.ParseDouble("FlangeEdgeThickness");
            CenterFillet = xIShape.ParseDouble("CenterFillet");
            EdgeFillet = xIShape.ParseDouble("EdgeFillet");
        }
    }
}
