/*
 * Holds a custom cross-section's properties and its boundary geometry in editable form, and turns
 * them into a DB_AnalysisBlob, a one-line text record, a versioned binary stream or an XML
 * element, and back again. Geometry is kept as two lists of closed Arc2D loops, one for outer
 * outlines and one for holes. Loops read from XML are wound so that outlines run counter-clockwise
 * and holes run clockwise. In the binary form, Write and Read must keep the same field order:
 * version, base fields, properties, nullable J, outlines, holes, then the version again.
 */
using IXRARIX.Core.Utility;
using System.ComponentModel;
using System.IO;
using IXRARIX.Core.Interfaces;
using static IXRARIX.Core.Interfaces.ReadFile;
using static IXRARIX.Data.Shapes.Database.Builders.DB_BaseBuilder;
using static IXRARIX.Core.Geometry.Arc2D;
using static IXRARIX.Core.Utility.XML;
using System.Xml.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using IXRARIX.Core.Units;
using IXRARIX.Core.Geometry;
using System.Drawing.Printing;

namespace IXRARIX.Data.Shapes.Database.Builders
{
    public class DB_AnalysisBlobBuilder : DB_BaseBuilder, IAnalysisBlob
    {
        public double Area { get; set; }
        public double I1 { get; set; }
        public double I2 { get; set; }
        public double? J { get; set; }
        public double S1Plus { get; set; }
        public double S1Minus { get; set; }
        public double S2Plus { get; set; }
        public double S2Minus { get; set; }
        public double ShearArea1 { get; set; }
        public double ShearArea2 { get; set; }
        public double PrincipalAngle { get; set; }
        /// <summary>
        /// Always null; Browsable(false) hides it from property grids.
        /// </summary>
        [Browsable(false)] public double? Cw => null;

        /// <summary>
        /// Each inner list is one closed loop of arcs; outline loops and hole loops are stored
        /// separately and written in that order.
        /// </summary>
        private List<List<Arc2D>> mOutlines;
        private List<List<Arc2D>> mHoles;

        /// <summary>
        /// J is non-nullable here, so a shape built through this constructor always has a J value;
        /// the geometry lists start empty.
        /// </summary>
        public DB_AnalysisBlobBuilder(string name, bool isCustom, string database, string dbCategory,
            string defaultMaterial,
            double area, double i1, double i2, double j,
            double s1plus, double s1minus,
            double s2plus, double s2minus,
            double shearArea1, double shearArea2,
            double pricnipleAngle)
            : base(name, isCustom, database, dbCategory, defaultMaterial)
        {
            this.Area = area;
            this.I1 = i1;
            this.I2 = i2;
            this.J = j;
            this.S1Plus = s1plus;
            this.S1Minus = s1minus;
            this.S2Plus = s2plus;
            this.S2Minus = s2minus;
            this.ShearArea1 = shearArea1;
            this.ShearArea2 = shearArea2;
            this.PrincipalAngle = pricnipleAngle;
            mOutlines = new List<List<Arc2D>>();
            mHoles = new List<List<Arc2D>>();
        }
        /// <summary>
        /// The default shape is a 3 x 3 square centred on the origin, so Area = 9, I = 3·3³/12 =
        /// 6.75 and S = I/c = 6.75/1.5 = 4.5 for every axis and side.
        /// </summary>
        public DB_AnalysisBlobBuilder() : base("Default Shape", true, "user", "Custom", "ASTM A36")
        {
            Area = 9;
            I1 = I2 = 6.75;
            J = 11.4;
            S1Plus = S1Minus = S2Plus = S2Minus = 4.5;
            ShearArea1 = 0;
            ShearArea2 = 0;
            PrincipalAngle = 0;
            mOutlines = new List<List<Arc2D>>();
            mHoles = new List<List<Arc2D>>();
            // The corners run (1.5,-1.5) → (1.5,1.5) → (-1.5,1.5) → (-1.5,-1.5) and back, so the
            // loop closes and its shoelace sum is -18, which AreaIsClockwise treats as
            // counter-clockwise: the winding AddOutline gives outlines, so no reorienting is
            // needed.
            var outline = new List<Arc2D>();
            var centerBottom = new Point3D(1.5, -1.5, 0);
            var centerTop = new Point3D(1.5, 1.5, 0);
            var bottomLeft = new Point3D(-1.5, 1.5, 0);
            var topLeft = new Point3D(-1.5, -1.5, 0);
            outline.Add(new Arc2D(centerBottom, centerTop));
            outline.Add(new Arc2D(centerTop, bottomLeft));
            outline.Add(new Arc2D(bottomLeft, topLeft));
            outline.Add(new Arc2D(topLeft, centerBottom));
            mOutlines.Add(outline);
        }


        /// <summary>
        /// The chained constructor only takes a non-nullable J, so J ?? 0 is passed there and the
        /// real, possibly null J is restored on the first line of the body.
        /// </summary>
        public DB_AnalysisBlobBuilder(DB_AnalysisBlob shape)
            : this(shape.Name, shape.IsCustom, shape.Database, shape.DB_ShapeCategory, shape.DefaultMaterial, shape.Area, shape.I1, shape.I2, shape.J ?? 0,
                  shape.S1Plus, shape.S1Minus, shape.S2Plus, shape.S2Minus, shape.ShearArea1, shape.ShearArea2, shape.PrincipalAngle)
        {
            J = shape.J;
            // Builds new lists of new Arc2D instances from the shape's loops, so these lists are
            // separate from the shape's own lists.
            mOutlines = Enumerable.Range(0, shape.Outlines).Select(i => shape.Outline(i).Select(a => new Arc2D(a)).ToList()).ToList();
            mHoles = Enumerable.Range(0, shape.Holes).Select(i => shape.Hole(i).Select(a => new Arc2D(a)).ToList()).ToList();
        }

        /// <summary>
        /// TryBuild wraps construction in a Return, so a failure comes back as an error instead of
        /// escaping to the caller; J passes through CheckJ before it reaches the blob.
        /// </summary>
        public IXRARIX.Core.Utility.Return<DB_AnalysisBlob> ToAnalysisBlob()
        {
            return TryBuild(() =>
            {

                return new DB_AnalysisBlob(
                                         Name,
                                         IsCustom,
                                         Database,
                                         DbCategory,
                                         DefaultMaterial,
                                         Area,
                                         I1,
                                         I2,
                                         CheckJ(J),
                                         S1Plus,
                                         S1Minus,
                                         S2Plus,
                                         S2Minus,
                                         ShearArea1,
                                         ShearArea2,
                                         PrincipalAngle,
                                         mOutlines,
                                         mHoles);
            });
        }

        /// <summary>
        /// ToBase turns the typed result into the Return&lt;DB_Base&gt; that the base builder
        /// contract expects.
        /// </summary>
        public override Return<DB_Base> ToShape()
        {
            return ToBase(ToAnalysisBlob());
        }
        /// <summary>
        /// Parses one text record into a blob marked custom with material "ASTM A36". The unit list
        /// must stay in the same order as TextHeader and StringFromBuilder (Area, I1, I2, J, the
        /// four S values, two shear areas, angle), because values[i] is mapped by position.
        /// </summary>
        public static Return<DB_AnalysisBlob> BuildFromText(string database, string category, string line)
        {
            return TryParse(() =>
            {
                ETUnit[] units = new ETUnit[]
                   {
                    ETUnit.AREA_SMALL_UNIT,
                    ETUnit.INERTIA_UNIT,
                    ETUnit.INERTIA_UNIT,
                    ETUnit.INERTIA_UNIT,
                    ETUnit.SECTION_MODULUS_UNIT,
                    ETUnit.SECTION_MODULUS_UNIT,
                    ETUnit.SECTION_MODULUS_UNIT,
                    ETUnit.SECTION_MODULUS_UNIT,
                    ETUnit.AREA_SMALL_UNIT,
                    ETUnit.AREA_SMALL_UNIT,
                    ETUnit.ANGLE_UNIT,
                   };

                // Requests units.Length (11) numbers with the listed units plus the leading name;
                // any parse error is returned at once and no builder is created.
                var swGet = ParametersFromText(line, units.Length, out string thisName, units);
                if (swGet.Error != null)
                    return swGet.Error;
                var values = swGet.Item;
                return new DB_AnalysisBlobBuilder(thisName, true, database, category, "ASTM A36",
                                  values[0], values[1], values[2], values[3],
                                  values[4], values[5], values[6], values[7],
                                  values[8], values[9], values[10]).ToAnalysisBlob();

            });
        }

        /// <summary>
        /// Fields follow the TextHeader order, so BuildFromText can read the output back; a null J
        /// is written as 0 and therefore comes back as 0, not null.
        /// </summary>
        public override string StringFromBuilder()
        {
            return Name
                           + Report(Area, ETUnit.AREA_SMALL_UNIT)
                           + Report(I1, ETUnit.INERTIA_UNIT)
                           + Report(I2, ETUnit.INERTIA_UNIT)
                           + Report(J ?? 0, ETUnit.INERTIA_UNIT)
                           + Report(S1Plus, ETUnit.SECTION_MODULUS_UNIT)
                           + Report(S1Minus, ETUnit.SECTION_MODULUS_UNIT)
                           + Report(S2Plus, ETUnit.SECTION_MODULUS_UNIT)
                           + Report(S2Minus, ETUnit.SECTION_MODULUS_UNIT)
                           + Report(ShearArea1, ETUnit.AREA_SMALL_UNIT)
                           + Report(ShearArea2, ETUnit.AREA_SMALL_UNIT)
                           + Report(PrincipalAngle, ETUnit.ANGLE_UNIT);
        }

        /// <summary>
        /// Column labels must stay in the same order as StringFromBuilder and the units array in
        /// BuildFromText.
        /// </summary>
        public static string TextHeader()
        {
            var headers = new string[] { "Name", "Area", "I1", "I2", "J", "S1Plus", "S1Minus", "S2Plus", "S2Minus", "ShearArea1", "ShearArea2", "PrincipalAngle", };
            return BuildTextHeader(headers);
        }

        /// <summary>
        /// The version is written first and last so Read can pick the format and then confirm it
        /// reached the end of this record.
        /// </summary>
        public override void Write(BinaryWriter stream)
        {
            const int version = 20210318;
            stream.Write(version);
            base.Write(stream);
            stream.Write(Area);
            stream.Write(I1);
            stream.Write(I2);
            // WriteNull keeps the null-or-value state of J; Read mirrors it with ReadNullDouble.
            J.WriteNull(stream);
            stream.Write(S1Plus);
            stream.Write(S1Minus);
            stream.Write(S2Plus);
            stream.Write(S2Minus);
            stream.Write(ShearArea1);
            stream.Write(ShearArea2);
            stream.Write(PrincipalAngle);
            WriteHolesAndOutlines(mOutlines, stream);
            WriteHolesAndOutlines(mHoles, stream);
            stream.Write(version);
        }

        /// <summary>
        /// Counts are stored as 16-bit values, so a list holds at most 32767 loops and a loop at
        /// most 32767 arcs; ReadHolesAndOutlines reads them with ReadInt16.
        /// </summary>
        private void WriteHolesAndOutlines(IEnumerable<IEnumerable<Arc2D>> outlineOrHole, BinaryWriter stream)
        {
            stream.Write((Int16)outlineOrHole.Count());
            foreach(var each in outlineOrHole)
            {
                stream.Write((Int16)each.Count());
                foreach(var arc in each)
                {
                    arc.Write(stream);
                }
            }
        }

        /// <summary>
        /// Streams older than 20210318 take their properties from the legacy record; both paths
        /// then read outline and hole loops, and DoubleCheckVersion checks the trailing marker
        /// written by Write.
        /// </summary>
        public override void Read(System.IO.BinaryReader stream)
        {
            var version = CheckVersion(stream, "DB_Angle", 20210318);
            if (version < 20210318)
            {
                ReadLegacy(stream);
            }
            else
            {
                base.Read(stream);
                Area = stream.ReadDouble();
                I1 = stream.ReadDouble();
                I2 = stream.ReadDouble();
                J = stream.ReadNullDouble();
                S1Plus = stream.ReadDouble();
                S1Minus = stream.ReadDouble();
                S2Plus = stream.ReadDouble();
                S2Minus = stream.ReadDouble();
                ShearArea1 = stream.ReadDouble();
                ShearArea2 = stream.ReadDouble();
                PrincipalAngle = stream.ReadDouble();
            }
            ReadHolesAndOutlines(mOutlines, stream);
            ReadHolesAndOutlines(mHoles, stream);
            DoubleCheckVersion(stream, version);
        }

        /// <summary>
        /// Clearing first makes the read replace any geometry already held instead of adding to it.
        /// </summary>
        private void ReadHolesAndOutlines(List<List<Arc2D>> outlineOrHole, BinaryReader stream)
        {
            outlineOrHole.Clear();
            var count = stream.ReadInt16();
            for (int i = 0; i < count; ++i)
            {
                var arcs = stream.ReadInt16();
                var list = new List<Arc2D>();
                for (int j = 0; j < arcs; ++j)
                {
                    var arc = new Arc2D();
                    arc.Read(stream);
                    list.Add(arc);
                }
                outlineOrHole.Add(list);
            }
        }

        /// <summary>
        /// Maps the legacy record's field names (S1plus, Sa1, Sa2, Alpha and so on) onto this
        /// builder's properties.
        /// </summary>
        private void ReadLegacy(System.IO.BinaryReader stream)
        {
            var received = ReadLegacyBase(stream);
            Area = received.Area;
            I1 = received.I1;
            I2 = received.I2;
            J = received.J;
            S1Plus = received.S1plus;
            S1Minus = received.S1minus;
            S2Plus = received.S2plus;
            S2Minus = received.S2minus;
            ShearArea1 = received.Sa1;
            ShearArea2 = received.Sa2;
            PrincipalAngle = received.Alpha;
        }
        /// <summary>
        /// Area is stored under the element name "A", which is the name the XML Read looks for. A
        /// null J becomes an empty J element.
        /// </summary>
        public override XElement Write()
        {
            var xShape = new XElement("Shape");
            xShape.Add(new XElement("Name", Name));
            xShape.Add(new XElement("A", Area));
            xShape.Add(new XElement("I1", I1));
            xShape.Add(new XElement("I2", I2));
            xShape.Add(new XElement("J", J));
            xShape.Add(new XElement("S1Plus", S1Plus));
            xShape.Add(new XElement("S1Minus", S1Minus));
            xShape.Add(new XElement("S2Plus", S2Plus));
            xShape.Add(new XElement("S2Minus", S2Minus));
            xShape.Add(new XElement("ShearArea1", ShearArea1));
            xShape.Add(new XElement("ShearArea2", ShearArea2));
            xShape.Add(new XElement("PrincipalAngle", PrincipalAngle));
            xShape.Add(new XElement("DefaultMaterial", DefaultMaterial));
            WriteGeometry(xShape);
            return xShape;
        }
        /// <summary>
        /// A Geometry element is added only when at least one outline exists, so hole loops without
        /// any outline are not written.
        /// </summary>
        protected void WriteGeometry(XElement xShape)
        {
            if(mOutlines.Any())
            {
                var xGeometry = new XElement("Geometry");
                foreach (var each in mOutlines)
                {
                    var xOutline = new XElement("Outline");
                    foreach (var arc in each) { xOutline.Add(new Arc2D(arc).WriteFlat("Arc")); }
                    xGeometry.Add(xOutline);
                }
                foreach (var each in mHoles)
                {
                    var xHole = new XElement("Hole");
                    foreach (var arc in each) { xHole.Add(new Arc2D(arc).WriteFlat("Arc")); }
                    xGeometry.Add(xHole);
                }
                xShape.Add(xGeometry);
            }
        }

        /// <summary>
        /// Shear areas fall back to the element names ShearAreaX and ShearAreaY when ShearArea1 and
        /// ShearArea2 are absent, and become 0 when neither form is present. For example, an
        /// element with only ShearAreaY set to 2.5 gives ShearArea1 = 0 and ShearArea2 = 2.5.
        /// </summary>
        public override void Read(XElement xBlob, bool isCustom, string dbName, string shapeCategory)
        {
             base.Read(xBlob, isCustom, dbName, shapeCategory);
            Area = ParseDouble(xBlob, "A");
            I1 = ParseDouble(xBlob, "I1");
            I2 = ParseDouble(xBlob, "I2");
            // J is read as a nullable double, like the nullable binary form.
            J = ParseNullDouble(xBlob, "J");
            S1Plus = ParseDouble(xBlob, "S1Plus");
            S1Minus = ParseDouble(xBlob, "S1Minus");
            S2Plus = ParseDouble(xBlob, "S2Plus");
            S2Minus = ParseDouble(xBlob, "S2Minus");
            if(xBlob.Elements("ShearArea1").Any())
                ShearArea1 = ParseNullDouble(xBlob, "ShearArea1") ?? 0;
            else
                ShearArea1 = ParseNullDouble(xBlob, "ShearAreaX") ?? 0;
            if (xBlob.Elements("ShearArea2").Any())
                ShearArea2 = ParseNullDouble(xBlob, "ShearArea2") ?? 0;
            else
                ShearArea2 = ParseNullDouble(xBlob, "ShearAreaY") ?? 0;
            PrincipalAngle = ParseDouble(xBlob, "PrincipalAngle");
            ReadXMLGeometry(xBlob);
        }

        /// <summary>
        /// New lists replace the old geometry, so a missing Geometry element leaves the shape with
        /// no loops. Descendants finds Outline, Hole and Arc elements at any depth, and each loop
        /// is passed through AddOutline or AddHole so its winding is made consistent.
        /// </summary>
        private void ReadXMLGeometry(XElement xShape)
        {
            mOutlines = new List<List<Arc2D>>();
            mHoles = new List<List<Arc2D>>();
            var xGeometry = xShape.Element("Geometry");
            if (xGeometry != null)
            {
                foreach (var xList in xGeometry.Descendants("Outline"))
                {
                    var list = new List<Arc2D>();
                    foreach (var xArc in xList.Descendants("Arc"))
                    {
                        list.Add(ReadXMLArc(xArc));
                    }
                    AddOutline(list);
                }
                foreach (var xList in xGeometry.Descendants("Hole"))
                {
                    var list = new List<Arc2D>();
                    foreach (var xArc in xList.Descendants("Arc"))
                    {
                        list.Add(ReadXMLArc(xArc));
                    }
                    AddHole(list);
                }
            }
        }

        private static Arc2D ReadXMLArc(XElement xArc)
        {
            var arc = new Arc2D();
            arc.ReadFlat(xArc);
            return arc;
        }

        private void AddOutline(IEnumerable<Arc2D> outline)
        {
            AddOutline(mOutlines, outline, false);
        }
        private void AddHole(IEnumerable<Arc2D> hole)
        {
            AddOutline(mHoles, hole, true);
        }
        /// <summary>
        /// If the loop's winding differs from the one wanted, each arc is reversed and the arc
        /// order is reversed; otherwise the arcs are copied unchanged. For example, a
        /// counter-clockwise loop sent to AddHole (wantClockwise = true) comes back reversed.
        /// ToList forces the lazy sequence before it is stored.
        /// </summary>
        internal static void AddOutline(List<List<Arc2D>> list, IEnumerable<Arc2D> outline, bool wantClockwise)
        {
            var clockwise = AreaIsClockwise(outline);
            var wantedOutline = clockwise != wantClockwise ? ReverseOutline(outline) : ReorientOutline(outline);
            list.Add(wantedOutline.ToList());
        }

        /// <summary>
        /// Shoelace sum over the arcs' end points only, so any bulge between the end points is
        /// ignored. A sum of exactly zero, as from a degenerate loop, counts as clockwise.
        /// </summary>
        internal static bool AreaIsClockwise(IEnumerable<IArc2D> outline)
        {
            double shoelace = outline.Sum(arc => (arc.EndPoint.X - arc.StartPoint.X) * (arc.EndPoint.Y + arc.StartPoint.Y));
            // Positive Sum is clockwise; negative Sum is ccw
            return shoelace >= 0;
        }
        /// <summary>
        /// Reversing each arc and also the sequence keeps the loop connected: each reversed arc's
        /// end meets the start of the next one in the new direction.
        /// </summary>
        internal static IEnumerable<Arc2D> ReverseOutline(IEnumerable<Arc2D> outline)
        {
            return outline.Select(arc => arc.ReversedClone()).Reverse();
        }
        /// <summary>
        /// Keeps the direction and arc order and only creates new Arc2D instances from the arcs.
        /// </summary>
        internal static IEnumerable<Arc2D> ReorientOutline(IEnumerable<Arc2D> outline)
        {
            return outline.Select(arc => new Arc2D(arc));
        }
    }
}
