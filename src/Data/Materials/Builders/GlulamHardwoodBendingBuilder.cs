/*
 * Holds editable values of a hardwood bending glulam material: it copies them from an existing
 * IGlulamHardwoodBending, and ToGlulam turns them back into an immutable GlulamHardwoodBending.
 * The values can be saved and loaded both as a binary stream and as XML. Each of these runs the
 * GlulamBuilder step first, so the base values come first and the members declared here follow.
 * The binary data is wrapped in a version stamp that Read uses to skip a field that older streams
 * carried. XML loading ends by building the material and throwing if its validity check reports
 * errors.
 */
namespace IXRARIX.Data.Materials.Builders
{
    using System.IO;
    using System.Xml.Linq;

    /// <summary>Hardwood Glued Laminated Timber with Fibers Parallel to the Laminations: Bending</summary>
    public class GlulamHardwoodBendingBuilder : GlulamBuilder, IGlulamHardwoodBending
    {
        /// <summary>
        /// Copies every member declared in this class from the source. Ft, Nu, Alpha, Gamma and
        /// IsCustom are read later by ToGlulam but are not assigned in this constructor; only the
        /// base constructor receives the source.
        /// </summary>
        public GlulamHardwoodBendingBuilder(IGlulamHardwoodBending glulam) : base(glulam)
        {
            CombinationSymbol = glulam.CombinationSymbol;
            IsVisual = glulam.IsVisual;
            Fbxplus = glulam.Fbxplus;
            Fbxminus = glulam.Fbxminus;
            Fcpx = glulam.Fcpx;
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

        /// <summary>
        /// The arguments are positional and must follow the GlulamHardwoodBending constructor's
        /// order, which differs from both the property order and the binary layout below. Swapping
        /// two doubles would still compile but would silently exchange their values.
        /// </summary>
        public GlulamHardwoodBending ToGlulam() => new GlulamHardwoodBending
            (CombinationSymbol, IsVisual, Nu, Alpha, Gamma, Fbxplus, Fbxminus, Fcpx, Fvx, Ex, Exmin, Fby, Fcpy, Fvy, Ey, Eymin, Ft, Fc, IsCustom);

        /// <summary>
        /// Returns the same object that ToGlulam builds, so callers working through the base type
        /// get a GlulamHardwoodBending.
        /// </summary>
        public override Material ToMaterial() => ToGlulam();

        #region Properites

        public string CombinationSymbol { get; set; }
        public bool IsVisual { get; set; }
        public double Fbxplus { get; set; }
        public double Fbxminus { get; set; }
        public double Fby { get; set; }
        public double Fvx { get; set; }
        public double Fvy { get; set; }
        public double Fc { get; set; }
        public double Fcpx { get; set; }
        public double Fcpy { get; set; }
        public double Ex { get; set; }
        public double Exmin { get; set; }
        public double Ey { get; set; }
        public double Eymin { get; set; }

        /// <summary>
        /// These are plain strings rather than nameof, so the compiler does not catch a property
        /// that was renamed without updating its entry here.
        /// </summary>
        static System.Collections.Immutable.ImmutableList<string> mProps = System.Collections.Immutable.ImmutableList.Create(
            "CombinationSymbol", "IsVisual", "Fbxplus", "Fbxminus",
            "Fcpx", "Fvx", "Ex", "Exmin", "Fby", "Fcpy", "Fvy", "Ey", "Eymin",
            "Ft", "Fc", "E", "Nu", "Alpha", "Gamma");

        protected override System.Collections.Generic.IReadOnlyList<string> PreferedPropertyOrder => mProps;


        #endregion Properties

        #region Write/Read file

        public override void Write(System.IO.BinaryWriter stream)
        {
            // Leading version stamp. Read hands the same value to CheckVersion, and Write repeats
            // it after the last field, so both ends of this object's data are marked.
            stream.Write(20160310);
            base.Write(stream);
            // From here on the order is the binary layout, and Read must consume the same fields
            // in the same order. IsVisual goes last here even though it is second in the XML.
            stream.Write(CombinationSymbol);
            stream.Write(Fbxplus);
            stream.Write(Fbxminus);
            stream.Write(Fcpx);
            stream.Write(Fvx);
            stream.Write(Ex);
            stream.Write(Exmin);
            stream.Write(Fby);
            stream.Write(Fcpy);
            stream.Write(Fvy);
            stream.Write(Ey);
            stream.Write(Eymin);
            stream.Write(Fc);
            stream.Write(IsVisual);
            stream.Write(20160310);
        }

        public override void Read(BinaryReader stream)
        {
            // oVersion is the stamp found at the head of the stream; CheckVersion is given this
            // type's name and the current stamp, 20160310.
            int oVersion = IXRARIX.Core.Interfaces.ReadFile.CheckVersion(stream, nameof(GlulamHardwoodBendingBuilder), 20160310);
            base.Read(stream);
            CombinationSymbol = stream.ReadString();
            Fbxplus = stream.ReadDouble();
            Fbxminus = stream.ReadDouble();
            Fcpx = stream.ReadDouble();
            Fvx = stream.ReadDouble();
            Ex = stream.ReadDouble();
            Exmin = stream.ReadDouble();
            Fby = stream.ReadDouble();
            Fcpy = stream.ReadDouble();
            Fvy = stream.ReadDouble();
            Ey = stream.ReadDouble();
            Eymin = stream.ReadDouble();
            Fc = stream.ReadDouble();
            // Streams stamped below 20160310 carry one extra double after Fc. It is read and
            // discarded so that IsVisual comes from the right bytes. A stream stamped 20160310
            // skips this read.
            if (oVersion < 20160310) stream.ReadDouble();
            IsVisual = stream.ReadBoolean();
            // Handles the closing stamp that Write appends, passing along the version read at the
            // start.
            IXRARIX.Core.Interfaces.ReadFile.DoubleCheckVersion(stream, oVersion);
        }

        public override XElement Write()
        {
            // Starts from the element that base.Write() returns and appends one child per member
            // declared here. The order is free because Read looks up children by name.
            var xGHB = base.Write();
            xGHB.Add(new XElement("CombinationSymbol", CombinationSymbol));
            xGHB.Add(new XElement("IsVisual", IsVisual));
            xGHB.Add(new XElement("Fbxplus", Fbxplus));
            xGHB.Add(new XElement("Fbxminus", Fbxminus));
            xGHB.Add(new XElement("Fcpx", Fcpx));
            xGHB.Add(new XElement("Fvx", Fvx));
            xGHB.Add(new XElement("Ex", Ex));
            xGHB.Add(new XElement("Exmin", Exmin));
            xGHB.Add(new XElement("Fby", Fby));
            xGHB.Add(new XElement("Fcpy", Fcpy));
            xGHB.Add(new XElement("Fvy", Fvy));
            xGHB.Add(new XElement("Ey", Ey));
            xGHB.Add(new XElement("Eymin", Eymin));
            xGHB.Add(new XElement("Fc", Fc));
            return xGHB;
        }

        public override void Read(XElement xGHB, bool isCustom)
        {
            base.Read(xGHB, isCustom);
            // Each value is parsed by element name, so the order of these lines and of the XML
            // children does not matter.
            CombinationSymbol = IXRARIX.Core.Utility.XML.ParseString(xGHB, "CombinationSymbol", false);
            IsVisual = IXRARIX.Core.Utility.XML.ParseBool(xGHB, "IsVisual");
            Fbxplus = IXRARIX.Core.Utility.XML.ParseDouble(xGHB, "Fbxplus");
            Fbxminus = IXRARIX.Core.Utility.XML.ParseDouble(xGHB, "Fbxminus");
            Fcpx = IXRARIX.Core.Utility.XML.ParseDouble(xGHB, "Fcpx");
            Fvx = IXRARIX.Core.Utility.XML.ParseDouble(xGHB, "Fvx");
            Ex = IXRARIX.Core.Utility.XML.ParseDouble(xGHB, "Ex");
            Exmin = IXRARIX.Core.Utility.XML.ParseDouble(xGHB, "Exmin");
            Fby = IXRARIX.Core.Utility.XML.ParseDouble(xGHB, "Fby");
            Fcpy = IXRARIX.Core.Utility.XML.ParseDouble(xGHB, "Fcpy");
            Fvy = IXRARIX.Core.Utility.XML.ParseDouble(xGHB, "Fvy");
            Ey = IXRARIX.Core.Utility.XML.ParseDouble(xGHB, "Ey");
            Eymin = IXRARIX.Core.Utility.XML.ParseDouble(xGHB, "Eymin");
            Fc = IXRARIX.Core.Utility.XML.ParseDouble(xGHB, "Fc");

            // Validation runs on a freshly built material only after every field has been
            // assigned, so a failing load leaves this builder holding the rejected values when the
            // exception is thrown. A null result from IsValid means no errors.
            string errors = ToMaterial().IsValid();
            if (errors != null) throw new IXRARIX.Core.Utility.IXRARIXException(errors);
        }
        #endregion
    }
}
