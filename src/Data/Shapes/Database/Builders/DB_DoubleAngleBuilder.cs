using System;
using System.ComponentModel;
using System.Xml.Linq;
using IXRARIX.Core.Interfaces;
using System.IO;
using IXRARIX.Core.Utility;
using IXRARIX.Core.Units;
using IXRARIX.Data.Shapes.Parametric;

namespace IXRARIX.Data.Shapes.Database.Builders
{
    public partial class DB_DoubleAngleBuilder : DB_BaseDesignBuilder, IRolledDoubleAngle
    {
        double area;
        public double Area
        {
            get
            {
                return area;
            }
            set
            {
                area = value;
            }
        }
        double ix;
        public double Ix
        {
            get
            {
                return ix;
            }
            set
            {
                ix = value;
            }
        }
        double iy;
        public double Iy
        {
            get
            {
                return iy;
            }
            set
            {
                iy = value;
            }
        }
        /// <summary>
        /// Nullable, unlike most properties here. CalculateProperties sets it to null. The binary
        /// form uses WriteNull and ReadNullDouble for it, the XML form uses ParseNullDouble, and
        /// the text form writes null as 0. Cw and Ro are handled the same way.
        /// </summary>
        double? j;
        public double? J
        {
            get
            {
                return j;
            }
            set
            {
                j = value;
            }
        }
        /// <summary>
        /// XML reading turns a null result for this value and ShearArea2 into 0, so both stay plain
        /// doubles.
        /// </summary>
        double shearArea1;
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
        double shearArea2;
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
        double width;
        public double Width
        {
            get
            {
                return width;
            }
            set
            {
                width = value;
            }
        }
        double depth;
        public double Depth
        {
            get
            {
                return depth;
            }
            set
            {
                depth = value;
            }
        }
        double centroidY;
        public double CentroidY
        {
            get
            {
                return centroidY;
            }
            set
            {
                centroidY = value;
            }
        }
        double? cw;
        public double? Cw
        {
            get
            {
                return cw;
            }
            set
            {
                cw = value;
            }
        }
        double? ro;
        public double? Ro
        {
            get
            {
                return ro;
            }
            set
            {
                ro = value;
            }
        }
        double zx;
        public double Zx
        {
            get
            {
                return zx;
            }
            set
            {
                zx = value;
            }
        }
        double zy;
        public double Zy
        {
            get
            {
                return zy;
            }
            set
            {
                zy = value;
            }
        }


        double thickness;
        public double Thickness
        {
            get
            {
                return thickness;
            }
            set
            {
                thickness = value;
            }
        }
        double spacing;
        public double Spacing
        {
            get
            {
                return spacing;
            }
            set
            {
                spacing = value;
            }
        }
        double centerFillet;
        public double CenterFillet
        {
            get
            {
                return centerFillet;
            }
            set
            {
                centerFillet = value;
            }
        }
        double edgeFillet;
        public double EdgeFillet
        {
            get
            {
                return edgeFillet;
            }
            set
            {
                edgeFillet = value;
            }
        }
        /// <summary>
        /// Passes fixed sample values to the full constructor in its order. Area 9.58, Ix 22.6, Iy
        /// 41.8, J 0.834, both shear areas 0, width 10, depth 5, centroid 3.58, Cw 1.488, Ro 2.85,
        /// Zx 11.3, Zy 13.6, thickness .5, spacing 0, center fillet .5, edge fillet .25.
        /// </summary>
        public DB_DoubleAngleBuilder()
            : this("Double Angle Default", true, "user", "2L", "ASTM A36", 9.58, 22.6, 41.8, 0.834, 0.0, 0.0, 10, 5,
                  3.58, 1.488, 2.85, 11.3, 13.6, .5, 0, .5, .25)
        {
        }

        /// <summary>
        /// Stores every value as given, with no calculation. Width comes before depth here, while
        /// the dimension-only constructor takes depth first. J, Cw and Ro arrive as non-null
        /// doubles, so they are never null after this constructor alone.
        /// </summary>
        public DB_DoubleAngleBuilder(string name, bool isCustom, string database, string dbCategory, string defaultMaterial,
                                     double a, double ix, double iy, double j, double sa1, double sa2,
                                     double width, double depth, double centroidy, double cw, double ro,
                                     double zx, double zy,
                                     double thickness, double spacing, double centerFillet, double edgeFillet)
             : base(name, isCustom, database, dbCategory, defaultMaterial)
        {
            Area = a;
            Ix = ix;
            Iy = iy;
            J = j;
            ShearArea1 = sa1;
            ShearArea2 = sa2;
            Width = width;
            Depth = depth;
            CentroidY = centroidy;
            Cw = cw;
            Ro = ro;
            Zx = zx;
            Zy = zy;

            Thickness = thickness;
            Spacing = spacing;
            CenterFillet = centerFillet;
            EdgeFillet = edgeFillet;
        }

        /// <summary>
        /// A double angle given by its dimensions, Ro, J and Cw, as the text form holds them; the
        /// other section properties are calculated from the dimensions.
        /// </summary>
        public DB_DoubleAngleBuilder(string name, bool isCustom, string database, string dbCategory, string defaultMaterial,
                                     double depth, double width, double thickness, double centerFillet, double edgeFillet, double spacing, double ro, double j, double cw)
             : base(name, isCustom, database, dbCategory, defaultMaterial)
        {
            // The dimensions must be set before CalculateProperties, because it reads them to
            // build the parametric shape.
            Depth = depth;
            Width = width;
            Thickness = thickness;
            CenterFillet = centerFillet;
            EdgeFillet = edgeFillet;
            Spacing = spacing;
            CalculateProperties();
            // Assigned after CalculateProperties, because that call sets J, Cw and Ro to null.
            // Setting them earlier would lose them.
            Ro = ro;
            J = j;
            Cw = cw;
        }

        public DB_DoubleAngleBuilder(DB_DoubleAngle shape)
            : this(shape.Name, shape.IsCustom, shape.Database, shape.DB_ShapeCategory, shape.DefaultMaterial, shape.Area, shape.Ix, shape.Iy, shape.J ?? 0, shape.ShearArea1, shape.ShearArea2,
                  shape.Width, shape.Depth, shape.CentroidY, shape.Cw ?? 0, shape.Ro ?? 0, shape.Zx, shape.Zy, shape.Thickness, shape.Spacing, shape.CenterFillet, shape.EdgeFillet)
        {
            // The chained constructor only takes non-null doubles, so a null J or Cw was passed as
            // 0. Reassigning them from the source lets a null survive the copy.
            J = shape.J;
            Cw = shape.Cw;
        }

        public Return<DB_DoubleAngle> ToDoubleAngle()
        {
            // The DB_DoubleAngle constructor runs inside the lambda, so TryBuild handles its
            // outcome and wraps it in a Return. J, Cw and Ro go through the base CheckJ, CheckCw
            // and CheckRo first.
            return TryBuild(() => new DB_DoubleAngle(Name, IsCustom, Database, DbCategory, DefaultMaterial, Area, Ix, Iy, CheckJ(J), ShearArea1, ShearArea2,
                Width, Depth, CentroidY, CheckCw(Cw), CheckRo(Ro), Zx, Zy, Thickness, Spacing, CenterFillet, EdgeFillet));
        }

        public override Return<DB_Base> ToShape()
        {
            return ToBase<DB_DoubleAngle>(ToDoubleAngle());
        }

        public override string CalculateProperties()
        {
            // Width, depth, thickness, fillets and spacing are left unchanged. Area, Ix, Iy,
            // CentroidY, Zx, Zy and both shear areas are overwritten from a RolledDoubleAngleShape
            // built from those six dimensions. The string comes from TryCalc.
            return TryCalc(() =>
            {
                var parametric = new RolledDoubleAngleShape(Depth, Width, Thickness, CenterFillet, EdgeFillet, Spacing);
                this.Area = parametric.Area;
                this.Ix = parametric.Ix;
                this.Iy = parametric.Iy;
                this.CentroidY = parametric.CentroidY;
                this.Zx = parametric.Zx;
                this.Zy = parametric.Zy;
                this.ShearArea1 = parametric.ShearArea1;
                this.ShearArea2 = parametric.ShearArea2;
                // The parametric shape supplies no J, Cw or Ro, so all three are cleared. A caller
                // that has these values must set them after this call.
                this.J = Cw = Ro = null;
            });
        }

        #region IDoubleAngle

        /// <summary>
        /// Fixed zero values, hidden from property grids by Browsable(false). None is stored or
        /// serialized.
        /// </summary>
        [Browsable(false)]
        public double? ShearCenterX => 0.0;
        [Browsable(false)]
        public double? ShearCenterY => 0.0;
        [Browsable(false)]
        public double CentroidX => 0.0;
        [Browsable(false)]
        public double I2 => 0.0;
        [Browsable(false)]
        public double PrincipalAngle => 0.0;

        #endregion


        #region Database

        public static Return<DB_DoubleAngle> BuildFromText(string database, string category, string line)
        {
            return TryParse<DB_DoubleAngle>(() =>
            {
                // Nine units for the nine values after the name, in text order. Depth, width,
                // thickness, center fillet, edge fillet, spacing and Ro are small lengths, J is an
                // inertia and Cw is a warping constant.
                var units = new ETUnit[] { ETUnit.LENGTH_SMALL_UNIT, ETUnit.LENGTH_SMALL_UNIT, ETUnit.LENGTH_SMALL_UNIT, ETUnit.LENGTH_SMALL_UNIT,
                    ETUnit.LENGTH_SMALL_UNIT, ETUnit.LENGTH_SMALL_UNIT, ETUnit.LENGTH_SMALL_UNIT, ETUnit.INERTIA_UNIT, ETUnit.WARPING_CONSTANT_UNIT };
                // Asks for units.Length values, so the count read follows the unit list. The shape
                // name comes back separately through the out parameter.
                var res = ParametersFromText(line, units.Length, out var name, units);
                // A parse error is returned as it is, and no builder is created.
                if (res.Error != null)
                    return res.Error;

                var val = res.Item;

                // val[0] to val[8] map to depth, width, thickness, center fillet, edge fillet,
                // spacing, Ro, J and Cw. Shapes from text are always marked custom and given the
                // material "ASTM A36".
                var result = new DB_DoubleAngleBuilder(name, true, database, category, "ASTM A36", val[0], val[1], val[2], val[3], val[4], val[5],
                       val[6], val[7], val[8]);

                return result.ToDoubleAngle();
            });
        }

        #endregion


        public override string StringFromBuilder()
        {
            // Ro, J and Cw are written as 0 when null, as CalculateProperties leaves all three.
            // The field order matches TextHeader and the unit list in BuildFromText, so the
            // text this writes can be parsed back in.
            return Name + Report(Depth, ETUnit.LENGTH_SMALL_UNIT) + Report(Width, ETUnit.LENGTH_SMALL_UNIT) + Report(Thickness, ETUnit.LENGTH_SMALL_UNIT) +
                Report(CenterFillet, ETUnit.LENGTH_SMALL_UNIT) + Report(EdgeFillet, ETUnit.LENGTH_SMALL_UNIT) + Report(Spacing, ETUnit.LENGTH_SMALL_UNIT) +
                Report(Ro ?? 0, ETUnit.LENGTH_SMALL_UNIT) + Report(J ?? 0, ETUnit.INERTIA_UNIT) + Report(Cw ?? 0, ETUnit.WARPING_CONSTANT_UNIT);
        }

        public static string TextHeader()
        {
            return BuildTextHeader("Name", "Depth", "Width", "Thickness", "Center Fillet", "Edge Fillet", "Spacing", "Ro", "J", "Cw");
        }


        public override void Write(BinaryWriter stream)
        {
            // The stamp is written first and again last. Read checks the first one with
            // CheckVersion and the last one with DoubleCheckVersion, so the fields in between must
            // keep exactly the order Read uses.
            stream.Write(20210318);
            base.Write(stream);
            stream.Write(Area);
            stream.Write(Ix);
            stream.Write(Iy);
            // J, Cw and Ro use WriteNull, and Read uses ReadNullDouble at the same three
            // positions.
            ReadFile.WriteNull(J, stream);
            stream.Write(ShearArea1);
            stream.Write(ShearArea2);
            stream.Write(Width);
            stream.Write(Depth);
            stream.Write(CentroidY);
            ReadFile.WriteNull(Cw, stream);
            ReadFile.WriteNull(Ro, stream);
            stream.Write(Zx);
            stream.Write(Zy);
            stream.Write(Thickness);
            stream.Write(Spacing);
            stream.Write(CenterFillet);
            stream.Write(EdgeFillet);
            stream.Write(20210318);
        }


        public override void Read(BinaryReader stream)
        {
            // The returned stamp decides the layout. Any value below 20210318 is read with
            // ReadLegacy, and the rest with the field order Write uses.
            var ver = ReadFile.CheckVersion(stream, "DB_DoubleAngle", 20210318);
            if (ver < 20210318)
            {
                ReadLegacy(stream);
            }
            else
            {
                base.Read(stream);
                Area = stream.ReadDouble();
                Ix = stream.ReadDouble();
                Iy = stream.ReadDouble();
                J = ReadFile.ReadNullDouble(stream);
                ShearArea1 = stream.ReadDouble();
                ShearArea2 = stream.ReadDouble();
                Width = stream.ReadDouble();
                Depth = stream.ReadDouble();
                CentroidY = stream.ReadDouble();
                Cw = ReadFile.ReadNullDouble(stream);
                Ro = ReadFile.ReadNullDouble(stream);
                Zx = stream.ReadDouble();
                Zy = stream.ReadDouble();

                Thickness = stream.ReadDouble();
                Spacing = stream.ReadDouble();
                CenterFillet = stream.ReadDouble();
                EdgeFillet = stream.ReadDouble();
            }

            // Checks the trailing stamp against ver in both branches, so a legacy record must end
            // with a stamp as well.
            ReadFile.DoubleCheckVersion(stream, ver);
        }

        private void ReadLegacy(BinaryReader stream)
        {
            // In the legacy layout, a base record holds the section properties, width and depth. A
            // serialized RolledDoubleAngleShape follows it, and only thickness, spacing and the
            // two fillets are taken from that shape.
            var bp = this.ReadLegacyBase(stream);
            Area = bp.Area;
            Ix = bp.Ix;
            Iy = bp.Iy;
            J = bp.J;
            ShearArea1 = bp.Sa1;
            ShearArea2 = bp.Sa2;
            Width = bp.Width;
            Depth = bp.Depth;
            CentroidY = bp.CentroidY;
            Cw = bp.Cw;
            Ro = bp.Ro;
            Zx = bp.Zx;
            Zy = bp.Zy;

            // The shape still has to be read in full, so the stream ends up past it before
            // DoubleCheckVersion runs.
            var shape = new RolledDoubleAngleShape(); shape.Read(stream);
            Thickness = shape.Thickness;
            Spacing = shape.Spacing;
            CenterFillet = shape.CenterFillet;
            EdgeFillet = shape.EdgeFillet;
        }

        public override XElement Write()
        {
            // Child element names must match those looked up in Read, including "A" for the area.
            // A null J, Cw or Ro becomes an element with no content.
            var e = new XElement("Shape");
            e.Add(new XElement("Name", Name));
            e.Add(new XElement("A", this.Area));
            e.Add(new XElement("Ix", this.Ix));
            e.Add(new XElement("Iy", this.Iy));
            e.Add(new XElement("J", this.J));
            e.Add(new XElement("ShearArea1", this.ShearArea1));
            e.Add(new XElement("ShearArea2", this.ShearArea2));
            e.Add(new XElement("Width", this.Width));
            e.Add(new XElement("Depth", this.Depth));
            e.Add(new XElement("CentroidY", this.CentroidY));
            e.Add(new XElement("Cw", this.Cw));
            e.Add(new XElement("Ro", this.Ro));
            e.Add(new XElement("Zx", this.Zx));
            e.Add(new XElement("Zy", this.Zy));

            e.Add(new XElement("Thickness", this.Thickness));
            e.Add(new XElement("Spacing", this.Spacing));
            e.Add(new XElement("CenterFillet", this.CenterFillet));
            e.Add(new XElement("EdgeFillet", this.EdgeFillet));
            e.Add(new XElement("DefaultMaterial", DefaultMaterial));
            return e;
        }
        public override void Read(XElement xDoubleAngle, bool isCustom, string dbName, string shapeCategory)
        {
            // The base part is read first, with the custom flag, database name and category coming
            // from the caller rather than the element. Each value is then read by element name, so
            // the order of the XML elements does not matter.
            base.Read(xDoubleAngle, isCustom, dbName, shapeCategory);
            Area = XML.ParseDouble(xDoubleAngle, "A");
            Ix = XML.ParseDouble(xDoubleAngle, "Ix");
            Iy = XML.ParseDouble(xDoubleAngle, "Iy");
            // J, Cw and Ro are read with ParseNullDouble, so they can stay null just as Write
            // leaves them.
            J = XML.ParseNullDouble(xDoubleAngle, "J");
            ShearArea1 = XML.ParseNullDouble(xDoubleAngle, "ShearArea1") ?? 0;
            ShearArea2 = XML.ParseNullDouble(xDoubleAngle, "ShearArea2") ?? 0;
            CentroidY = XML.ParseDouble(xDoubleAngle, "CentroidY");
            Width = XML.ParseDouble(xDoubleAngle, "Width");
            Depth = XML.ParseDouble(xDoubleAngle, "Depth");
            Cw = XML.ParseNullDouble(xDoubleAngle, "Cw");
            Ro = XML.ParseNullDouble(xDoubleAngle, "Ro");
            Zx = XML.ParseDouble(xDoubleAngle, "Zx");
            Zy = XML.ParseDouble(xDoubleAngle, "Zy");
            Thickness = XML.ParseDouble(xDoubleAngle, "Thickness");
            CenterFillet = XML.ParseDouble(xDoubleAngle, "CenterFillet");
            EdgeFillet = XML.ParseDouble(xDoubleAngle, "EdgeFillet");
            Spacing = XML.ParseDouble(xDoubleAngle, "Spacing");
        }

    }
}
