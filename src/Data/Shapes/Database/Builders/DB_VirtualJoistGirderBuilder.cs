/*
 * Holds editable section properties for a virtual joist girder and turns them into a
 * DB_VirtualJoistGirder through ToVirtualJoistGirder, or into the base shape type through ToShape.
 * Values come in from the defaults constructor, an existing shape, a binary stream or an XML
 * element, and go out through the matching Write methods. The binary record carries a version
 * stamp at both its start and its end, and Read sends streams with an older stamp to ReadLegacy.
 * Many interface members return constant zero or the origin and are hidden from property grids,
 * and text export is not supported.
 */
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;
using System.Xml.Linq;

namespace IXRARIX.Data.Shapes.Database.Builders
{
    public class DB_VirtualJoistGirderBuilder : DB_BaseBuilder, I_IShape, ICrossSectionProperties, IAnalysisBlob
    {
        /// <summary>
        /// Chains to the full constructor with a fixed set of default values, marking the shape as
        /// custom and placing it in the "user" database.
        /// </summary>
        public DB_VirtualJoistGirderBuilder() : this("Virtual Joist Girder Default", true, "user", "Virtual Joist Girder", "Virutal Joist Girder Steel", 3.548, 271.802, 7.315,0.052, 32.73, 2.438, 6, 20, 640.929, 0.224, 2.5) { }
        /// <summary>
        /// Each axis takes a single section modulus, which fills both its plus and minus sides: sx
        /// = 32.73 sets SxPlus and SxMinus to 32.73.
        /// </summary>
        public DB_VirtualJoistGirderBuilder(string name, bool isCustom, string database, string dbCategory, string defaultMaterial, double a, double ix, double iy, double j, double sx, double sy, double flangeWidth, double depth, double cw, double flangeThickness,double angleLegLength) : base(name, isCustom, database, dbCategory, defaultMaterial)
        {
            Area = a;
            Ix = ix;
            Iy = iy;
            J = j;
            SxPlus = sx;
            SxMinus = sx;
            SyPlus = sy;
            SyMinus = sy;

            Width = flangeWidth;
            Depth = depth;
            Cw = cw;
            FlangeThickness = flangeThickness;
            AngleLegLength = angleLegLength;
        }
        /// <summary>
        /// The chained call needs plain doubles, so a null J or Cw becomes 0 there, and the body
        /// then restores the nullable values so that null carries over. Only SxPlus and SyPlus are
        /// read from the shape, and both sides of each axis take those values.
        /// </summary>
        public DB_VirtualJoistGirderBuilder(DB_VirtualJoistGirder shape) : this(shape.Name, shape.IsCustom, shape.Database, shape.DB_ShapeCategory, shape.DefaultMaterial, shape.Area, shape.Ix, shape.Iy,
            shape.J ?? 0, shape.SxPlus, shape.SyPlus, shape.Width, shape.Depth, shape.Cw ?? 0, shape.FlangeThickness, shape.AngleLegLength)
        {
            J = shape.J;
            Cw = shape.Cw;
        }
        /// <summary>
        /// TryBuild wraps construction in a Return. J and Cw pass through CheckJ and CheckCw first,
        /// and only the plus moduli reach the shape's constructor.
        /// </summary>
        public Return<DB_VirtualJoistGirder> ToVirtualJoistGirder() => TryBuild(() => new DB_VirtualJoistGirder(Name, IsCustom, Database, DbCategory, DefaultMaterial, Area, Ix, Iy, CheckJ(J), SxPlus, SyPlus, Width, Depth, CheckCw(Cw), FlangeThickness, AngleLegLength));
        /// <summary>
        /// ToBase turns the typed girder result into the Return&lt;DB_Base&gt; that the base
        /// builder exposes.
        /// </summary>
        public override Return<DB_Base> ToShape() => ToBase(ToVirtualJoistGirder());
        public override string StringFromBuilder()
        {
            return "Virtual Joist Girders don't support text import or export";
        }
        public double Area { get; set; }
        public double Ix { get; set; }
        public double Iy { get; set; }
        public double? J { get; set; }
        public double Width { get; set; }
        public double Depth { get; set; }
        public double? Cw { get; set; }
        public double FlangeThickness { get; set; }
        public double AngleLegLength { get; set; }
        public double SxPlus { get; set; }
        public double SxMinus { get; set; }
        public double SyPlus { get; set; }
        public double SyMinus { get; set; }
        /// <summary>
        /// Written at both ends of the binary record. A stream whose leading stamp is lower than
        /// this value is read with the legacy layout.
        /// </summary>
        private const int _version = 20210318;

        /// <summary>
        /// These members satisfy the section-property interfaces with constant values.
        /// Browsable(false) keeps them out of property grids.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public double WebThickness => 0;
        [System.ComponentModel.Browsable(false)]
        public double? Wno => 0;
        [System.ComponentModel.Browsable(false)]
        public double? SwMax => 0;
        [System.ComponentModel.Browsable(false)]
        public double Kdes => 0;
        [System.ComponentModel.Browsable(false)]
        public double Zx => 0;
        [System.ComponentModel.Browsable(false)]
        public double Zy => 0;
        [System.ComponentModel.Browsable(false)]
        public double? ShearCenterX => 0;
        [System.ComponentModel.Browsable(false)]
        public double? ShearCenterY => 0;
        [System.ComponentModel.Browsable(false)]
        public double CentroidX => 0;
        [System.ComponentModel.Browsable(false)]
        public double CentroidY => 0;
        [System.ComponentModel.Browsable(false)]
        public double I2 => 0;
        [System.ComponentModel.Browsable(false)]
        public double PrincipalAngle => 0;
        [System.ComponentModel.Browsable(false)]
        public double ShearArea1 => 0;
        [System.ComponentModel.Browsable(false)]
        public double ShearArea2 => 0;
        [System.ComponentModel.Browsable(false)]
        public double? Ro => 0;
        [System.ComponentModel.Browsable(false)]
        public double Ixy => 0;
        [System.ComponentModel.Browsable(false)]
        public double Ip => 0;
        [System.ComponentModel.Browsable(false)]
        public double R1 => 0;
        [System.ComponentModel.Browsable(false)]
        public double R2 => 0;
        [System.ComponentModel.Browsable(false)]
        public double Rx => 0;
        [System.ComponentModel.Browsable(false)]
        public double Ry => 0;
        [System.ComponentModel.Browsable(false)]
        public double? H => 0;
        [System.ComponentModel.Browsable(false)]
        public double I1 => 0;
        [System.ComponentModel.Browsable(false)]
        public double S1Plus => 0;
        [System.ComponentModel.Browsable(false)]
        public double S1Minus => 0;
        [System.ComponentModel.Browsable(false)]
        public double S2Plus => 0;
        [System.ComponentModel.Browsable(false)]
        public double S2Minus => 0;
        [System.ComponentModel.Browsable(false)]
        public IPoint3D PrincipalShearCenter => Point3D.Origin;

        /// <summary>
        /// The field order here must match Read exactly: stamp, base data, fields, stamp. WriteNull
        /// stores J and Cw in a form that ReadNullDouble can turn back into null.
        /// </summary>
        public override void Write(System.IO.BinaryWriter stream)
        {
            stream.Write(_version);
            base.Write(stream);
            stream.Write(Area);
            stream.Write(Ix);
            stream.Write(Iy);
            ReadFile.WriteNull(J, stream);
            stream.Write(Width);
            stream.Write(Depth);
            ReadFile.WriteNull(Cw, stream);
            stream.Write(FlangeThickness);
            stream.Write(AngleLegLength);
            stream.Write(SxPlus);
            stream.Write(SxMinus);
            stream.Write(SyPlus);
            stream.Write(SyMinus);
            stream.Write(_version);
        }

        public override void Read(System.IO.BinaryReader stream)
        {
            // CheckVersion reads the leading stamp, so it must run before any other read on the
            // stream.
            var version = ReadFile.CheckVersion(stream, "DB_VirtualJoistGirder", _version);
            // Older records have a different layout, and ReadLegacy consumes them in full.
            if (version < _version)
                ReadLegacy(stream);
            else
            {
                base.Read(stream);
                Area = stream.ReadDouble();
                Ix = stream.ReadDouble();
                Iy = stream.ReadDouble();
                J = ReadFile.ReadNullDouble(stream);
                Width = stream.ReadDouble();
                Depth = stream.ReadDouble();
                Cw = ReadFile.ReadNullDouble(stream);
                FlangeThickness = stream.ReadDouble();
                AngleLegLength = stream.ReadDouble();
                SxPlus = stream.ReadDouble();
                SxMinus = stream.ReadDouble();
                SyPlus = stream.ReadDouble();
                SyMinus = stream.ReadDouble();
            }
            // Runs after either branch and checks the stream against the version read at the
            // start.
            ReadFile.DoubleCheckVersion(stream, version);
        }
        /// <summary>
        /// The legacy layout is a nested base-design record with its own stamp, then a parametric
        /// I-shape record, then the angle leg length. Only part of this data fills properties here.
        /// </summary>
        private void ReadLegacy(System.IO.BinaryReader stream)
        {
            var version = ReadFile.CheckVersion(stream, "DB_BaseDesign", _version);
            var baseProps = ReadLegacyBase(stream); //BaseProps
            Area = baseProps.Area;
            J = baseProps.J;
            Ix = stream.ReadDouble();
            Iy = stream.ReadDouble();
            SxPlus = stream.ReadDouble();
            SxMinus = stream.ReadDouble();
            SyPlus = stream.ReadDouble();
            SyMinus = stream.ReadDouble();
            // These values are read and thrown away to keep the stream position aligned. Dropping
            // any of these reads would shift every later field.
            stream.ReadDouble(); // Zx
            stream.ReadDouble(); // Zy
            stream.ReadDouble(); // Rx
            stream.ReadDouble(); // Ry
            Width = stream.ReadDouble();
            Depth = stream.ReadDouble();
            stream.ReadDouble(); // FlangeSlope
            stream.ReadDouble(); // ShearCenterX
            stream.ReadDouble(); // ShearCenterY
            stream.ReadDouble(); // Ro
            stream.ReadDouble(); // H
            stream.ReadDouble(); // JCenterX
            stream.ReadDouble(); // JCenterY
            stream.ReadDouble(); // JApplCenterX
            stream.ReadDouble(); // JApplCenterY
            // A negative Cw in legacy data means no value. For example, -1 gives null while 0
            // keeps 0.
            var tempCw = stream.ReadDouble();
            Cw = null;
            if (tempCw >= 0)
                Cw = tempCw;
            stream.ReadDouble(); // Kdes
            // Closes the nested base-design record before the I-shape record begins.
            ReadFile.DoubleCheckVersion(stream, version);
            // The whole I-shape record must be read to move past it, even though only its flange
            // thickness is kept.
            var lip = new Parametric.IShape();
            lip.Read(stream);
            FlangeThickness = lip.FlangeThickness;
            // The angle leg length is the last double, stored after the I-shape record.
            AngleLegLength = stream.ReadDouble();
        }

        /// <summary>
        /// Writes a single Sx and a single Sy from the plus values. Minus values are not written,
        /// and Read copies the plus values into them.
        /// </summary>
        public override XElement Write()
        {
            var xIShape = new XElement("Shape");
            xIShape.Add(new XElement("Name", Name));
            xIShape.Add(new XElement("A", Area));
            xIShape.Add(new XElement("Depth", Depth));
            xIShape.Add(new XElement("FlangeWidth", Width));
            xIShape.Add(new XElement("FlangeThickness", FlangeThickness));
            xIShape.Add(new XElement("Ix", Ix));
            xIShape.Add(new XElement("Iy", Iy));
            // A null J gives an empty element, and Read turns that empty element back into null.
            // Cw below works the same way.
            xIShape.Add(new XElement("J", J));
            xIShape.Add(new XElement("Sx", SxPlus));
            xIShape.Add(new XElement("Sy", SyPlus));
            xIShape.Add(new XElement("Cw", Cw));
            xIShape.Add(new XElement("AngleLegLength", AngleLegLength));
            xIShape.Add(new XElement("DefaultMaterial", DefaultMaterial));
            return xIShape;
        }
        /// <summary>
        /// base.Read runs first and takes the name and the other base fields from the same element.
        /// </summary>
        public override void Read(XElement xIShape, bool isCustom, string dbName, string shapeCategory)
        {
            base.Read(xIShape, isCustom, dbName, shapeCategory);
            Area = XML.ParseDouble(xIShape, "A");
            Ix = XML.ParseDouble(xIShape, "Ix");
            Iy = XML.ParseDouble(xIShape, "Iy");
            // A J element that is present but empty becomes null. Any other case goes to
            // ParseDouble.
            J = xIShape.Element("J") is XElement xJ && xJ.Value.Length == 0 ? null : XML.ParseDouble(xIShape, "J");
            // One Sx value fills both sides, matching the single element that Write produces.
            SxPlus = SxMinus = XML.ParseDouble(xIShape, "Sx");
            SyPlus = SyMinus = XML.ParseDouble(xIShape, "Sy");
            // Same empty-element rule as J, so a Cw written as null comes back as null.
            Cw = xIShape.Element("Cw") is XElement xCw && xCw.Value.Length == 0 ? null : XML.ParseDouble(xIShape, "Cw");
            AngleLegLength = XML.ParseDouble(xIShape, "AngleLegLength");
            Depth = XML.ParseDouble(xIShape, "Depth");
            FlangeThickness = XML.ParseDouble(xIShape, "FlangeThickness");
            Width = XML.ParseDouble(xIShape, "FlangeWidth");
           
        }
    }
}
