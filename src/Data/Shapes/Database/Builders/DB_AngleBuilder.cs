/*
 * Holds an angle section's dimensions and section properties as editable values and turns them
 * into a DB_Angle shape wrapped in a Return result. Values come from a constructor, from a
 * one-line text record of five dimensions, from a versioned binary stream or from an XML element,
 * and can be written back out in each of those three forms. When only the dimensions are known,
 * CalculateProperties derives every other property through RolledAngleShape. ToAngle and ToShape
 * build the finished shape from whatever values are current.
 */
using System.Collections.Generic;
using System.Linq;
using System.IO;
using IXRARIX.Data.Shapes.Parametric;
using IXRARIX.Core.Utility;
using System.ComponentModel;
using IXRARIX.Core.Interfaces;
using System.Xml.Linq;
using IXRARIX.Core.Units;


namespace IXRARIX.Data.Shapes.Database.Builders
{
   public partial class DB_AngleBuilder : DB_BaseDesignBuilder, IRolledAngle
   {
      /// <summary>
      /// Builds a user angle named Angle Default with every property given directly, so no
      /// calculation runs.
      /// </summary>
      public DB_AngleBuilder()
         : this("Angle Default", true, "user", "L", "ASTM A36",
         4.79, 11.3, 11.3, 0.417,
         0, 0, 4.64,
         5.0, 5.0, 1.42,
         1.42, 0.744, 0.7853981634,
         5.66, 5.66, 0.5, 1.0, 0.5, 0.25)
      { }

      //Constructor
      public DB_AngleBuilder(string name, bool isCustom, string database, string dbCategory, string defaultMaterial, double a, double ix, double iy, double j, double sa1, double sa2, double i2, double width, double depth, double centroidx, double centroidy,
         double cw, double principalAngle, double zx, double zy, double thickness, double kdes, double centerFillet, double edgeFillet)
         : base(name, isCustom, database, dbCategory, defaultMaterial)
      {
         Area = a;
         Ix = ix;
         Iy = iy;
         J = j;
         ShearArea1 = sa1;
         ShearArea2 = sa2;
         I2 = i2;
         Width = width;
         Depth = depth;
         CentroidX = centroidx;
         CentroidY = centroidy;
         Cw = cw;
         PrincipalAngle = principalAngle;
         Zx = zx;
         Zy = zy;
         Thickness = thickness;
         Kdes = kdes;
         CenterFillet = centerFillet;
         EdgeFillet = edgeFillet;
      }

      /// <summary>
      /// An angle given by its five dimensions; its section properties are calculated from them.
      /// </summary>
      public DB_AngleBuilder(string name, bool isCustom, string database, string dbCategory, string defaultMaterial, double depth, double width, double thickness, double centerFillet, double edgeFillet)
         : base(name, isCustom, database, dbCategory, defaultMaterial)
      {
         Depth = depth;
         Width = width;
         Thickness = thickness;
         CenterFillet = centerFillet;
         EdgeFillet = edgeFillet;
         // Derives the other section properties from the five dimensions, so those dimensions must
         // be assigned first.
         CalculateProperties();
      }

      public DB_AngleBuilder(DB_Angle shape)
         : this(shape.Name, shape.IsCustom, shape.Database, shape.DB_ShapeCategory, shape.DefaultMaterial, shape.Area, shape.Ix, shape.Iy, shape.J ?? 0, shape.ShearArea1, shape.ShearArea2, shape.I2,
            shape.Width, shape.Depth, shape.CentroidX, shape.CentroidY, shape.Cw ?? 0, shape.PrincipalAngle, shape.Zx, shape.Zy, shape.Thickness, shape.Kdes, shape.CenterFillet, shape.EdgeFillet)
      {
         // The chained constructor needs plain numbers, so a null J or Cw went in as 0; resetting
         // them here keeps a null from the shape as null in the builder.
         J = shape.J;
         Cw = shape.Cw;
      }

      public Return<DB_Angle> ToAngle()
      {
         // Uses the property values as they stand, so after editing a dimension call
         // CalculateProperties first, or the derived properties will not match it.
         return TryBuild<DB_Angle>(() => new DB_Angle(Name, IsCustom, Database, DbCategory, DefaultMaterial,
            Area, Ix, Iy, CheckJ(J), ShearArea1, ShearArea2, I2, Width, Depth, CentroidX, CentroidY, CheckCw(Cw), PrincipalAngle, Zx, Zy, Thickness, Kdes,
            CenterFillet, EdgeFillet));
      }

      public override Return<DB_Base> ToShape()
      {
         // Wraps the typed result as the base shape type for callers that work with any shape.
         return ToBase(ToAngle());
      }

      public double Area { get; set; }
      public double Ix { get; set; }
      public double Iy { get; set; }
      public double? J { get; set; }
      public double ShearArea1 { get; set; }
      public double ShearArea2 { get; set; }

      public double I2 { get; set; }
      public double Width { get; set; }
      public double Depth { get; set; }
      public double CentroidX { get; set; }
      public double CentroidY { get; set; }
      public double? Cw { get; set; }
      public double PrincipalAngle { get; set; }
      public double Zx { get; set; }
      public double Zy { get; set; }
      public double Thickness { get; set; }
      public double Kdes { get; set; }
      public double CenterFillet { get; set; }
      public double EdgeFillet { get; set; }

      public override string CalculateProperties()
      {
         return TryCalc(() =>
         {
            // Only Width, Depth, Thickness and the two fillets are inputs; they are read, never
            // written, and every other property is replaced.
            var angle = new RolledAngleShape(Depth, Width, Thickness, CenterFillet, EdgeFillet);
            Area = angle.Area;
            Ix = angle.Ix;
            Iy = angle.Iy;
            // A null J or Cw from the shape is stored as 0 here, unlike in the copy constructor.
            J = angle.J ?? 0;
            ShearArea1 = angle.ShearArea1;
            ShearArea2 = angle.ShearArea2;
            I2 = angle.I2;
            CentroidX = angle.CentroidX;
            CentroidY = angle.CentroidY;
            Cw = angle.Cw ?? 0;
            PrincipalAngle = angle.PrincipalAngle;
            Zx = angle.Zx;
            Zy = angle.Zy;
            Kdes = angle.Kdes;
         });

      }

      /// <summary>
      /// This and the next three members return constant zeros, have no setter or field, and are
      /// hidden from property grids by Browsable(false).
      /// </summary>
      [Browsable(false)]
      public double? ShearCenterX
      {
         get
         {
            return 0;
         }
      }

      [Browsable(false)]
      public double? ShearCenterY
      {
         get
         {
            return 0;
         }
      }

      [Browsable(false)]
      public double Beta1
      {
         get
         {
            return 0;
         }
      }

      [Browsable(false)]
      public double? Ro
      {
         get
         {
            return 0;
         }
      }

      public static Return<DB_Angle> BuildFromText(string database, string category, string line)
      {
         return TryParse<DB_Angle>(() =>
         {
            Return<List<double>> parameters;
            string name;
            // Expects five numbers after the name, in the order depth, width, thickness, center
            // fillet, edge fillet, the same order StringFromBuilder writes.
            parameters = DB_BaseBuilder.ParametersFromText(line, 5, out name);
            // A parse error becomes the result, and nothing is built.
            if (parameters.Error != null) return parameters.Error;
            var args = parameters.Item;
            // Text records always become custom shapes with ASTM A36 as the default material, and
            // the dimensional constructor calculates the remaining properties.
            return new DB_AngleBuilder(name, true, database, category, "ASTM A36", args[0], args[1],
               args[2], args[3], args[4]).ToAngle();
         });
      }
      public override string StringFromBuilder()
      {
         // Writes the name followed by the five dimensions in small length units, in the order
         // BuildFromText reads them back.
         return Name + Report(Depth, ETUnit.LENGTH_SMALL_UNIT) + Report(Width, ETUnit.LENGTH_SMALL_UNIT) +
            Report(Thickness, ETUnit.LENGTH_SMALL_UNIT) + Report(CenterFillet, ETUnit.LENGTH_SMALL_UNIT) +
            Report(EdgeFillet, ETUnit.LENGTH_SMALL_UNIT);
      }
      /// <summary>
      /// Declared new static to hide the base header; its columns follow the same dimension order.
      /// </summary>
      public new static string TextHeader()
      {
         return BuildTextHeader("Name", "Depth", "Width", "Thickness", "Center Fillet", "Edge Fillet");
      }

      public override void Write(BinaryWriter stream)
      {
         // The version marker is written both before and after the fields; Read uses the first to
         // pick a layout and passes the version to DoubleCheckVersion once the fields have been
         // read.
         stream.Write(20210318);
         // Field order from here on must match Read exactly; a field added to only one of them
         // would shift every later value in the stream.
         base.Write(stream);
         stream.Write(Area);
         stream.Write(Ix);
         stream.Write(Iy);
         // Nullable J goes through WriteNull to match ReadNullDouble in Read, and Cw is handled
         // the same way.
         ReadFile.WriteNull(J, stream);
         stream.Write(ShearArea1);
         stream.Write(ShearArea2);
         stream.Write(I2);
         stream.Write(Width);
         stream.Write(Depth);
         stream.Write(CentroidX);
         stream.Write(CentroidY);
         ReadFile.WriteNull(Cw, stream);
         stream.Write(PrincipalAngle);
         stream.Write(Zx);
         stream.Write(Zy);
         stream.Write(Thickness);
         stream.Write(Kdes);
         stream.Write(CenterFillet);
         stream.Write(EdgeFillet);
         stream.Write(20210318);
      }
      public override void Read(BinaryReader stream)
      {
         int fileVersion = ReadFile.CheckVersion(stream, "DB_Angle", 20210318);
         // A version below the marker means an older layout, which ReadLegacy reads instead of the
         // field-by-field branch.
         bool isLegit = fileVersion >= 20210318;
         if (!isLegit)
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
            I2 = stream.ReadDouble();
            Width = stream.ReadDouble();
            Depth = stream.ReadDouble();
            CentroidX = stream.ReadDouble();
            CentroidY = stream.ReadDouble();
            Cw = ReadFile.ReadNullDouble(stream);
            PrincipalAngle = stream.ReadDouble();
            Zx = stream.ReadDouble();
            Zy = stream.ReadDouble();
            Thickness = stream.ReadDouble();
            Kdes = stream.ReadDouble();
            CenterFillet = stream.ReadDouble();
            EdgeFillet = stream.ReadDouble();
         }
         ReadFile.DoubleCheckVersion(stream, fileVersion);
      }
      private void ReadLegacy(BinaryReader stream)
      {
         // The legacy layout holds the generic base record first, then Kdes, then an angle shape
         // record that supplies only the thickness and fillets; any other read order would
         // misalign the stream.
         var bbase = ReadLegacyBase(stream);
         Area = bbase.Area;
         I2 = bbase.I2;
         J = bbase.J;
         ShearArea1 = bbase.Sa1;
         ShearArea2 = bbase.Sa2;
         PrincipalAngle = bbase.Alpha;
         Ix = bbase.Ix;
         Iy = bbase.Iy;
         Width = bbase.Width;
         Depth = bbase.Depth;
         CentroidX = bbase.CentroidX;
         CentroidY = bbase.CentroidY;
         Zx = bbase.Zx;
         Zy = bbase.Zy;
         Cw = bbase.Cw;
         Kdes = stream.ReadDouble();
         RolledAngleShape at = new RolledAngleShape();
         at.Read(stream);
         Thickness = at.Thickness;
         CenterFillet = at.CenterFillet;
         EdgeFillet = at.EdgeFillet;
      }

      public override XElement Write()
      {
         // Area is written under the element name A, which Read looks up; a null J or Cw becomes
         // an empty element.
         XElement x = new XElement("Shape");
         x.Add(new XElement("Name", Name));
         x.Add(new XElement("A", Area));
         x.Add(new XElement("Ix", Ix));
         x.Add(new XElement("Iy", Iy));
         x.Add(new XElement("J", J));
         x.Add(new XElement("ShearArea1", ShearArea1));
         x.Add(new XElement("ShearArea2", ShearArea2));
         x.Add(new XElement("I2", I2));
         x.Add(new XElement("Width", Width));
         x.Add(new XElement("Depth", Depth));
         x.Add(new XElement("CentroidX", CentroidX));
         x.Add(new XElement("CentroidY", CentroidY));
         x.Add(new XElement("Cw", Cw));
         x.Add(new XElement("PrincipalAngle", PrincipalAngle));
         x.Add(new XElement("Zx", Zx));
         x.Add(new XElement("Zy", Zy));
         x.Add(new XElement("Thickness", Thickness));
         x.Add(new XElement("Kdes", Kdes));
         x.Add(new XElement("CenterFillet", CenterFillet));
         x.Add(new XElement("EdgeFillet", EdgeFillet));
         x.Add(new XElement("DefaultMaterial", DefaultMaterial));
         return x;
      }

      public override void Read(XElement xAngle, bool isCustom, string dbName, string shapeCategory)
      {
         base.Read(xAngle, isCustom, dbName, shapeCategory);
         Area = XML.ParseDouble(xAngle, "A");
         Ix = XML.ParseDouble(xAngle, "Ix");
         Iy = XML.ParseDouble(xAngle, "Iy");
         // J and Cw are read with ParseNullDouble, so a null written as an empty element stays
         // null, while shear areas use ParseNullDouble with a fallback of 0.
         J = XML.ParseNullDouble(xAngle, "J");
         //for backward-compatibility
         if (xAngle.Elements("ShearArea1").Any())
         {
            // Older files name these elements ShearAreaX and ShearAreaY, and the newer name is
            // used when present; a file with ShearAreaX 2.1 and no ShearArea1 gives ShearArea1 =
            // 2.1.
            ShearArea1 = XML.ParseNullDouble(xAngle, "ShearArea1") ?? 0;
         }
         else
         {
            ShearArea1 = XML.ParseNullDouble(xAngle, "ShearAreaX") ?? 0;
         }
         if (xAngle.Elements("ShearArea2").Any())
         {
            ShearArea2 = XML.ParseNullDouble(xAngle, "ShearArea2") ?? 0;
         }
         else
         {
            ShearArea2 = XML.ParseNullDouble(xAngle, "ShearAreaY") ?? 0;
         }
         // The remaining values go through ParseDouble, which returns a plain double with no null
         // case.
         I2 = XML.ParseDouble(xAngle, "I2");
         Width = XML.ParseDouble(xAngle, "Width");
         Depth = XML.ParseDouble(xAngle, "Depth");
         CentroidX = XML.ParseDouble(xAngle, "CentroidX");
         CentroidY = XML.ParseDouble(xAngle, "CentroidY");
         Cw = XML.ParseNullDouble(xAngle, "Cw");
         PrincipalAngle = XML.ParseDouble(xAngle, "PrincipalAngle");
         Zx = XML.ParseDouble(xAngle, "Zx");
         Zy = XML.ParseDouble(xAngle, "Zy");
         Kdes = XML.ParseDouble(xAngle, "Kdes");
         CenterFillet = XML.ParseDouble(xAngle, "CenterFillet");
         EdgeFillet = XML.ParseDouble(xAngle, "EdgeFillet");
         // Thickness is read last although Write places it before Kdes; elements are looked up by
         // name, so their order in the file does not matter.
         Thickness = XML.ParseDouble(xAngle, "Thickness");
      }
   }
}
