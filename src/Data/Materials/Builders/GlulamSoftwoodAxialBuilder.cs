/*
 * Holds editable values of a softwood axial glulam material: they are copied from an
 * IGlulamSoftwoodAxial, and ToGlulam turns them back into an immutable GlulamSoftwoodAxial. Region
 * is offered for editing as a string combo box whose choices come from StringDropDownOptions, and
 * PreferedPropertyOrder supplies a fixed listing order. Binary and XML saving and loading each run
 * the GlulamBuilder step first, then handle the members declared here. The binary form is wrapped
 * in a version stamp that lets Read skip a double found in older streams, and XML loading throws
 * if the built material fails validation.
 */
namespace IXRARIX.Data.Materials.Builders
{
    using System.Collections.Generic;
    using System.IO;
    using System.Xml.Linq;

    /// <summary>
    /// Implements IGlulamSoftwoodAxial itself, so one builder can be passed to another builder's
    /// constructor to copy it.
    /// </summary>
    public class GlulamSoftwoodAxialBuilder : GlulamBuilder, IGlulamSoftwoodAxial
    {
        /// <summary>
        /// Copies the four descriptive strings, IsVisual and the ten doubles declared here. E, Ft,
        /// Nu, Alpha, Gamma and IsCustom, which ToGlulam also passes on, are not assigned in this
        /// constructor.
        /// </summary>
        public GlulamSoftwoodAxialBuilder(IGlulamSoftwoodAxial glulam) : base(glulam)
        {
            IDNumber = glulam.IDNumber;
            Grade = glulam.Grade;
            Region = glulam.Region;
            Species = glulam.Species;
            IsVisual = glulam.IsVisual;
            Emin = glulam.Emin;
            Fcp = glulam.Fcp;
            Fc4 = glulam.Fc4;
            Fc23 = glulam.Fc23;
            Fby4 = glulam.Fby4;
            Fby3 = glulam.Fby3;
            Fby2 = glulam.Fby2;
            Fvy = glulam.Fvy;
            Fbx = glulam.Fbx;
            Fvx = glulam.Fvx;
        }

        /// <summary>
        /// The positional arguments must match the order of GlulamSoftwoodAxial's constructor, with
        /// E and Ft interleaved among the values declared here. Swapping two doubles would still
        /// compile.
        /// </summary>
        public GlulamSoftwoodAxial ToGlulam() => new GlulamSoftwoodAxial(IDNumber, Grade, Region, Species, IsVisual,
            E, Nu, Alpha, Gamma, Emin, Fcp, Ft, Fc4, Fc23, Fby4, Fby3, Fby2, Fvy, Fbx, Fvx, IsCustom);

        public override Material ToMaterial() => ToGlulam();

        #region Properites

        public string IDNumber { get; set; }

        /// <summary>
        /// Marks Region for a string combo box; its choices come from StringDropDownOptions below.
        /// </summary>
        [IXRARIX.Core.Utility.Reflection.StringComboBox]
        public string Region { get; set; }

        public string Species { get; set; }

        public string Grade { get; set; }
        public bool IsVisual { get; set; }
        public double Fbx { get; set; }
        public double Fby2 { get; set; }
        public double Fby3 { get; set; }
        public double Fby4 { get; set; }
        public double Fvx { get; set; }
        public double Fvy { get; set; }
        public double Fc23 { get; set; }
        public double Fc4 { get; set; }
        public double Fcp { get; set; }
        public double Emin { get; set; }

        /// <summary>
        /// For Region, this builds a new two-item list on each call, Western then Southern; any
        /// other property name goes to the base implementation. Region itself is not limited to
        /// these values, since Read stores whatever string the file holds.
        /// </summary>
        public override IReadOnlyList<string> StringDropDownOptions(string propertyName)
        {
            if (propertyName == nameof(Region)) return new List<string> { "Western", "Southern" };
            else return base.StringDropDownOptions(propertyName);
        }

        /// <summary>
        /// Region is listed first and IsVisual last, an order unlike both the constructor and the
        /// binary layout. The entries are plain strings, so a renamed property is not checked by
        /// the compiler here.
        /// </summary>
        static System.Collections.Immutable.ImmutableList<string> mProps = System.Collections.Immutable.ImmutableList.Create(
            "Region", "IDNumber", "Species",
            "Grade", "E", "Emin", "Fcp", "Ft", "Fc4", "Fc23", "Fby4", "Fby3", "Fby2", "Fvy", "Fbx", "Fvx",
            "Nu", "Alpha", "Gamma", "IsVisual");

        protected override System.Collections.Generic.IReadOnlyList<string> PreferedPropertyOrder => mProps;


        #endregion Properties

        #region Write/Read file

        public override void Write(System.IO.BinaryWriter stream)
        {
            // Version stamp for this layout, repeated after the last field.
            stream.Write(20140923);
            base.Write(stream);
            // Binary field order. Read must mirror it exactly, and the gap between Fbx and Fvx is
            // where older streams differ.
            stream.Write(IDNumber);
            stream.Write(Grade);
            stream.Write(Region);
            stream.Write(Species);
            stream.Write(Emin);
            stream.Write(Fcp);
            stream.Write(Fc4);
            stream.Write(Fc23);
            stream.Write(Fby4);
            stream.Write(Fby3);
            stream.Write(Fby2);
            stream.Write(Fvy);
            stream.Write(Fbx);
            stream.Write(Fvx);
            stream.Write(IsVisual);
            stream.Write(20140923);
        }

        public override void Read(  BinaryReader stream)
        {
            // oVersion holds the stamp found in the stream, checked under this type's name against
            // 20140923.
            int oVersion = IXRARIX.Core.Interfaces.ReadFile.CheckVersion(stream, nameof(GlulamSoftwoodAxialBuilder), 20140923);
            base.Read(stream);
            IDNumber = stream.ReadString();
            Grade = stream.ReadString();
            Region = stream.ReadString();
            Species = stream.ReadString();
            Emin = stream.ReadDouble();
            Fcp = stream.ReadDouble();
            Fc4 = stream.ReadDouble();
            Fc23 = stream.ReadDouble();
            Fby4 = stream.ReadDouble();
            Fby3 = stream.ReadDouble();
            Fby2 = stream.ReadDouble();
            Fvy = stream.ReadDouble();
            Fbx = stream.ReadDouble();
            // Streams stamped below 20131008 have one more double between Fbx and Fvx, and reading
            // and dropping it keeps Fvx and IsVisual aligned. A stream stamped 20131008 or later,
            // including the current 20140923, goes straight to Fvx.
            if (oVersion < 20131008) stream.ReadDouble();
            Fvx = stream.ReadDouble();
            IsVisual = stream.ReadBoolean();
            // Handles the closing stamp that Write appends, passing along the version read at the
            // start.
            IXRARIX.Core.Interfaces.ReadFile.DoubleCheckVersion(stream, oVersion);
        }

        public override XElement Write()
        {
            // Starts from the element that base.Write() returns and appends the members declared
            // here. IsVisual comes fifth here but last in the binary layout; this is harmless
            // because the XML is read by name.
            var xGSA = base.Write();
            xGSA.Add(new XElement("IDNumber", IDNumber));
            xGSA.Add(new XElement("Grade", Grade));
            xGSA.Add(new XElement("Region", Region));
            xGSA.Add(new XElement("Species", Species));
            xGSA.Add(new XElement("IsVisual", IsVisual));
            xGSA.Add(new XElement("Emin", Emin));
            xGSA.Add(new XElement("Fcp", Fcp));
            xGSA.Add(new XElement("Fc4", Fc4));
            xGSA.Add(new XElement("Fc23", Fc23));
            xGSA.Add(new XElement("Fby4", Fby4));
            xGSA.Add(new XElement("Fby3", Fby3));
            xGSA.Add(new XElement("Fby2", Fby2));
            xGSA.Add(new XElement("Fvy", Fvy));
            xGSA.Add(new XElement("Fbx", Fbx));
            xGSA.Add(new XElement("Fvx", Fvx));
            return xGSA;
        }

        public override void Read(XElement xGSA, bool isCustom)
        {
            base.Read(xGSA, isCustom);
            // Values are looked up by element name, so the order of children in the file is free.
            IDNumber = IXRARIX.Core.Utility.XML.ParseString(xGSA, "IDNumber", false);
            Grade = IXRARIX.Core.Utility.XML.ParseString(xGSA, "Grade", false);
            Region = IXRARIX.Core.Utility.XML.ParseString(xGSA, "Region", false);
            Species = IXRARIX.Core.Utility.XML.ParseString(xGSA, "Species", false);
            IsVisual = IXRARIX.Core.Utility.XML.ParseBool(xGSA, "IsVisual");
            Emin = IXRARIX.Core.Utility.XML.ParseDouble(xGSA, "Emin");
            Fcp = IXRARIX.Core.Utility.XML.ParseDouble(xGSA, "Fcp");
            Fc4 = IXRARIX.Core.Utility.XML.ParseDouble(xGSA, "Fc4");
            Fc23 = IXRARIX.Core.Utility.XML.ParseDouble(xGSA, "Fc23");
            Fby4 = IXRARIX.Core.Utility.XML.ParseDouble(xGSA, "Fby4");
            Fby3 = IXRARIX.Core.Utility.XML.ParseDouble(xGSA, "Fby3");
            Fby2 = IXRARIX.Core.Utility.XML.ParseDouble(xGSA, "Fby2");
            Fvy = IXRARIX.Core.Utility.XML.ParseDouble(xGSA, "Fvy");
            Fbx = IXRARIX.Core.Utility.XML.ParseDouble(xGSA, "Fbx");
            Fvx = IXRARIX.Core.Utility.XML.ParseDouble(xGSA, "Fvx");
            // The material is built and validated only after every field is assigned, so on
            // failure the builder already holds the rejected values when IXRARIXException is
            // thrown. A null result from IsValid means the values passed.
            string errors = ToMaterial().IsValid();
            if (errors != null) throw new IXRARIX.Core.Utility.IXRARIXException(errors);
        }
        #endregion
    }
}
