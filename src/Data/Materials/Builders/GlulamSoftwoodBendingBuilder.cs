/*
 * Keeps an editable, mutable copy of a softwood bending glulam's design values so that they can be
 * edited by property, saved, loaded and turned back into an immutable GlulamSoftwoodBending. The
 * constructor copies the values from an existing glulam, the properties take edits, and ToGlulam
 * rebuilds the material from them along with inherited values such as Nu, Alpha, Gamma, Ft and
 * IsCustom. The binary and XML readers and writers each call the GlulamBuilder base first and then
 * handle this class's fields, so the base data always comes before these fields in the stream or
 * element.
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
  public class GlulamSoftwoodBendingBuilder : GlulamBuilder, IGlulamSoftwoodBending, IGlulam, IMaterial,
                                              IMeshMaterial {
    /// <summary>
    /// Only the fields declared in this class are copied here; Nu, Alpha, Gamma, Ft and IsCustom,
    /// which ToGlulam also passes on, are not set in this body.
    /// </summary>
    public GlulamSoftwoodBendingBuilder(IGlulamSoftwoodBending glulam) : base(glulam) {
      CombinationSymbol = glulam.CombinationSymbol;
      Species = glulam.Species;
      StressClass = glulam.StressClass;
      Fbxplus = glulam.Fbxplus;
      Fbxminus = glulam.Fbxminus;
      FcpxT = glulam.FcpxT;
      FcpxC = glulam.FcpxC;
      Fvx = glulam.Fvx;
      Ex = glulam.Ex;
      Exmin = glulam.Exmin;
      Fby = glulam.Fby;
      Fcpy = glulam.Fcpy;
      Fvy = glulam.Fvy;
      Ey = glulam.Ey;
      Eymin = glulam.Eymin;
      Fc = glulam.Fc;
    }

    public GlulamSoftwoodBending ToGlulam() {
      // The argument order must match the GlulamSoftwoodBending constructor, and it differs from
      // both the declaration and the serialization order; for example, Ft sits just before Fc
      // here.
      return new GlulamSoftwoodBending(CombinationSymbol, Species, StressClass, Nu,
          Alpha, Gamma, Fbxplus, Fbxminus, FcpxT, FcpxC, Fvx, Ex, Exmin, Fby, Fcpy, Fvy, Ey, Eymin, Ft, Fc, IsCustom);
    }
    public override Material ToMaterial() {
      return ToGlulam();
    }

    /// <summary>
    /// The choices for this property come from StringDropDownOptions below.
    /// </summary>
    [StringComboBox]
    public string StressClass { get; set; }
    public string CombinationSymbol { get; set; }
    public string Species { get; set; }

    public double Fbxplus { get; set; }
    public double Fbxminus { get; set; }
    public double Fby { get; set; }
    public double Fvx { get; set; }
    public double Fvy { get; set; }
    public double FcpxT { get; set; }
    public double FcpxC { get; set; }
    public double Fcpy { get; set; }
    public double Fc { get; set; }
    public double Ex { get; set; }
    public double Exmin { get; set; }
    public double Ey { get; set; }
    public double Eymin { get; set; }

    /// <summary>
    /// Only StressClass has its own list, GlulamSoftwoodBending.StressClasses; every other property
    /// name falls through to the base, which keeps the base's drop-downs working.
    /// </summary>
    public override IReadOnlyList<string> StringDropDownOptions(string propertyName) {
      if (propertyName == nameof(StressClass))
        return GlulamSoftwoodBending.StressClasses;
      return base.StringDropDownOptions(propertyName);
    }
    protected override IReadOnlyList<string> PreferedPropertyOrder {
      get { return mProps; }
    }

    /// <summary>
    /// The names are plain strings, so a renamed property must be renamed here too; the list also
    /// orders inherited properties such as Ft, E, Nu, Alpha and Gamma.
    /// </summary>
    static GlulamSoftwoodBendingBuilder() {
      mProps = new[] { "StressClass", "CombinationSymbol", "Species", "Fbxplus", "Fbxminus", "FcpxT", "FcpxC", "Fvx",
        "Ex", "Exmin", "Fby", "Fcpy", "Fvy", "Ey", "Eymin", "Ft", "Fc", "E", "Nu", "Alpha", "Gamma" }.ToImmutableList();
    }
    static ImmutableList<string> mProps;

    public override void Write(BinaryWriter stream) {
      // The same version number frames the record at both ends so that Read can check it before
      // and after the fields; both writes must change together whenever the layout changes.
      stream.Write(20160310);//Version
      base.Write(stream);
      // This field order is the binary layout, and Read must follow it exactly: CombinationSymbol
      // comes first and StressClass and Species come last, unlike the XML order.
      stream.Write(CombinationSymbol);
      stream.Write(Fbxplus);
      stream.Write(Fbxminus);
      stream.Write(FcpxT);
      stream.Write(FcpxC);
      stream.Write(Fvx);
      stream.Write(Ex);
      stream.Write(Exmin);
      stream.Write(Fby);
      stream.Write(Fcpy);
      stream.Write(Fvy);
      stream.Write(Ey);
      stream.Write(Eymin);
      stream.Write(Fc);
      stream.Write(StressClass);
      stream.Write(Species);
      stream.Write(20160310);//Version
    }

    public override void Read(BinaryReader stream) {
      // The version returned here selects the legacy branch below, and DoubleCheckVersion at the
      // end compares the trailing number against it.
      var version = ReadFile.CheckVersion(stream, "GlulamSoftwoodBendingBuilder", 20160310);
      base.Read(stream);
      CombinationSymbol = stream.ReadString();
      Fbxplus = stream.ReadDouble();
      Fbxminus = stream.ReadDouble();
      FcpxT = stream.ReadDouble();
      FcpxC = stream.ReadDouble();
      Fvx = stream.ReadDouble();
      Ex = stream.ReadDouble();
      Exmin = stream.ReadDouble();
      Fby = stream.ReadDouble();
      Fcpy = stream.ReadDouble();
      Fvy = stream.ReadDouble();
      Ey = stream.ReadDouble();
      Eymin = stream.ReadDouble();
      Fc = stream.ReadDouble();
      // Streams with a version below 20160310 hold one more double after Fc; it is read and
      // dropped so that StressClass and Species are read from the right position.
      if (version < 20160310)//Convert from version 1 to 2.
        stream.ReadDouble();
      StressClass = stream.ReadString();
      Species = stream.ReadString();
      ReadFile.DoubleCheckVersion(stream, version);
    }

    /// <summary>
    /// The XML order (text fields first, then values) is independent of the binary order, because
    /// Read asks for each element by its tag.
    /// </summary>
    public override XElement Write() {
      XElement xGLULAM = base.Write();
      xGLULAM.Add(new XElement("CombinationSymbol", CombinationSymbol));
      xGLULAM.Add(new XElement("Species", Species));
      xGLULAM.Add(new XElement("StressClass", StressClass));
      xGLULAM.Add(new XElement("Fbxplus", Fbxplus));
      xGLULAM.Add(new XElement("Fbxminus", Fbxminus));
      xGLULAM.Add(new XElement("FcpxT", FcpxT));
      xGLULAM.Add(new XElement("FcpxC", FcpxC));
      xGLULAM.Add(new XElement("Fvx", Fvx));
      xGLULAM.Add(new XElement("Ex", Ex));
      xGLULAM.Add(new XElement("Exmin", Exmin));
      xGLULAM.Add(new XElement("Fby", Fby));
      xGLULAM.Add(new XElement("Fcpy", Fcpy));
      xGLULAM.Add(new XElement("Fvy", Fvy));
      xGLULAM.Add(new XElement("Ey", Ey));
      xGLULAM.Add(new XElement("Eymin", Eymin));
      xGLULAM.Add(new XElement("Fc", Fc));
      return xGLULAM;
    }

    public override void Read(XElement xGSB, bool isCustom) {
      base.Read(xGSB, isCustom);
      CombinationSymbol = xGSB.ParseString("CombinationSymbol");
      Species = xGSB.ParseString("Species");
      StressClass = xGSB.ParseString("StressClass");
      Fbxplus = xGSB.ParseDouble("Fbxplus");
      Fbxminus = xGSB.ParseDouble("Fbxminus");
      FcpxT = xGSB.ParseDouble("FcpxT");
      FcpxC = xGSB.ParseDouble("FcpxC");
      Fvx = xGSB.ParseDouble("Fvx");
      Ex = xGSB.ParseDouble("Ex");
      Exmin = xGSB.ParseDouble("Exmin");
      Fby = xGSB.ParseDouble("Fby");
      Fcpy = xGSB.ParseDouble("Fcpy");
      Fvy = xGSB.ParseDouble("Fvy");
      Ey = xGSB.ParseDouble("Ey");
      Eymin = xGSB.ParseDouble("Eymin");
      Fc = xGSB.ParseDouble("Fc");
      // Validation runs on the fully built GlulamSoftwoodBending, so bad XML throws
      // IXRARIXException with the IsValid message; by then this builder's fields have already been
      // overwritten.
      var msg = ToMaterial().IsValid();
      if (msg != null)
        throw new IXRARIXException(msg);
    }
  }
}
