/*
 * Keeps an editable copy of a lumber material's values so they can be edited by property, saved
 * and loaded, and then rebuilds an immutable Lumber from them. The constructor copies the
 * lumber-specific fields. Strength and elastic values such as Fb, Ft, Fv, Fcp, Fc, E and Emin are
 * inherited from SolidWoodBuilder, and ToLumber gathers both sets. Binary and XML reading and
 * writing call the base first and then handle species, grade and dimension fields.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.Xml.Linq;
using IXRARIX.Core.Engineering;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;
using IXRARIX.Core.Utility.Reflection;
using XElement = System.Xml.Linq.XElement;
using XmlAttribute = System.Xml.Linq.XAttribute;

namespace IXRARIX.Data.Materials.Builders {
  public class LumberBuilder : SolidWoodBuilder, ILumber, ISolidWood, IMaterial, IMeshMaterial {
    public LumberBuilder(ILumber lumber) : base(lumber) {
      Species = lumber.Species;
      Grade = lumber.Grade;
      GradeType = lumber.GradeType;
      Dmin = lumber.Dmin;
      Dmax = lumber.Dmax;
      Tmin = lumber.Tmin;
      Tmax = lumber.Tmax;
    }

    public Lumber ToLumber() {
      // The argument order must match the Lumber constructor: inherited material and strength
      // values first, then grade data, IsCustom, and finally the four dimension limits.
      return new Lumber(E, Nu, Alpha, Gamma, Species, Fb, Ft, Fv, Fcp, Fc, Emin,
        Grade, GradeType, IsCustom, Dmin, Dmax, Tmin, Tmax);
    }
    public override Material ToMaterial() {
      return ToLumber();
    }

    public string Species { get; set; }
    public string Grade { get; set; }

    /// <summary>
    /// StringDropDownOptions supplies Lumber.GradeTypes as the choices for this property.
    /// </summary>
    [StringComboBox]
    public string GradeType { get; set; }

    // Dimensions
    public double Dmax { get; set; }
    public double Dmin { get; set; }
    public double Tmax { get; set; }
    public double Tmin { get; set; }

    public override IReadOnlyList<string> StringDropDownOptions(string propertyName) {
      if (propertyName == nameof(GradeType))
        return Lumber.GradeTypes;
      return base.StringDropDownOptions(propertyName);
    }
    protected override IReadOnlyList<string> PreferedPropertyOrder {
      get { return mProps; }
    }

    static LumberBuilder() {
      // The names are matched as strings, and most of them belong to the base class; renaming any
      // of those properties requires an edit here.
      mProps = new[] { "Species", "Grade", "GradeType", "Fb", "Ft", "Fv", "Fcp", "Fc", "E", "Emin", "Nu", "Alpha", "Gamma",
        "Dmin", "Dmax", "Tmin", "Tmax"}.ToImmutableList();
    }
    static ImmutableList<string> mProps;

    public override void Write(BinaryWriter stream) {
      // The binary order is Species, GradeType, Grade, which differs from the XML order; Read must
      // mirror this sequence, and the version written at both ends must change together.
      stream.Write(20140923);//Version
      base.Write(stream);
      stream.Write(Species);
      stream.Write(GradeType);
      stream.Write(Grade);
      stream.Write(Dmin);
      stream.Write(Dmax);
      stream.Write(Tmin);
      stream.Write(Tmax);
      stream.Write(20140923);
    }

    public override void Read(BinaryReader stream) {
      // The returned version is compared again against the trailing number by DoubleCheckVersion
      // once all fields are read.
      var version = ReadFile.CheckVersion(stream, "LumberBuilder", 20140923);
      base.Read(stream);
      Species = stream.ReadString();
      GradeType = stream.ReadString();
      Grade = stream.ReadString();
      Dmin = stream.ReadDouble();
      Dmax = stream.ReadDouble();
      Tmin = stream.ReadDouble();
      Tmax = stream.ReadDouble();
      ReadFile.DoubleCheckVersion(stream, version);
    }

    public override XElement Write() {
      var xLumber = base.Write();
      xLumber.Add(new XElement("Species", Species));
      xLumber.Add(new XElement("Grade", Grade));
      xLumber.Add(new XElement("GradeType", GradeType));
      xLumber.Add(new XElement("Dmin", Dmin));
      xLumber.Add(new XElement("Dmax", Dmax));
      xLumber.Add(new XElement("Tmin", Tmin));
      xLumber.Add(new XElement("Tmax", Tmax));
      return xLumber;
    }

    public override void Read(XElement xLumber, bool isCustom) {
      base.Read(xLumber, isCustom);
      Species = xLumber.ParseString("Species");
      Grade = xLumber.ParseString("Grade");
      GradeType = xLumber.ParseString("GradeType");
      Dmin = xLumber.ParseDouble("Dmin");
      Dmax = xLumber.ParseDouble("Dmax");
      Tmin = xLumber.ParseDouble("Tmin");
      Tmax = xLumber.ParseDouble("Tmax");
      // The Lumber built from the parsed values is validated, and any message from IsValid becomes
      // an IXRARIXException after the fields have already been overwritten.
      var msg = ToMaterial().IsValid();
      if (msg != null)
        throw new IXRARIXException(msg);
    }
  }
}
