/*
 * Editable hardwood axial glulam material: it copies the combination symbol, the visual flag and
 * the strength and stiffness values from an IGlulamHardwoodAxial. It combines them with Ft and the
 * shared values from the base builders and converts the result to an immutable
 * GlulamHardwoodAxial. Binary and XML Write/Read pairs store these fields after the base data,
 * each pair in its own fixed order. The XML Read validates the built material before returning.
 */
using IXRARIX.Core.Engineering;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using static IXRARIX.Core.Utility.XML;

namespace IXRARIX.Data.Materials.Builders
{
	public class GlulamHardwoodAxialBuilder : GlulamBuilder, IGlulamHardwoodAxial
	{
		/// <summary>
		/// Ft is copied by GlulamBuilder's constructor, so only the fields declared here are set.
		/// </summary>
		public GlulamHardwoodAxialBuilder(IGlulamHardwoodAxial glulam) : base(glulam)
		{
			CombinationSymbol = glulam.CombinationSymbol;
			IsVisual = glulam.IsVisual;
			Emin = glulam.Emin;
			Fcp = glulam.Fcp;
			Fc4 = glulam.Fc4;
			Fc23 = glulam.Fc23;
			Fby4 = glulam.Fby4;
			Fby3 = glulam.Fby3;
			Fby2 = glulam.Fby2;
			Fvy4mp = glulam.Fvy4mp;
			Fvy4 = glulam.Fvy4;
			Fvy3 = glulam.Fvy3;
			Fvy2 = glulam.Fvy2;
			Fbx = glulam.Fbx;
			Fvx = glulam.Fvx;
		}

		/// <summary>
		/// Ft comes from GlulamBuilder and sits between Fcp and Fc4; the positional order follows
		/// the GlulamHardwoodAxial constructor, not the property declarations.
		/// </summary>
		public GlulamHardwoodAxial ToGlulam() => new GlulamHardwoodAxial(CombinationSymbol, IsVisual, E, Nu, Alpha,
				 Gamma, Emin, Fcp, Ft, Fc4, Fc23, Fby4, Fby3, Fby2, Fvy4mp, Fvy4, Fvy3, Fvy2, Fbx, Fvx, IsCustom);

		public override Material ToMaterial() => ToGlulam();

		public string CombinationSymbol { get; set; }
		public bool IsVisual { get; set; }
		public double Emin { get; set; }
		public double Fbx { get; set; }
		public double Fby2 { get; set; }
		public double Fby3 { get; set; }
		public double Fby4 { get; set; }
		public double Fvx { get; set; }
		public double Fvy2 { get; set; }
		public double Fvy3 { get; set; }
		public double Fvy4 { get; set; }
		public double Fvy4mp { get; set; }
		public double Fc23 { get; set; }
		public double Fc4 { get; set; }
		public double Fcp { get; set; }

		/// <summary>
		/// Order handed out as PreferedPropertyOrder, mixing inherited names (E, Ft, Nu, Alpha,
		/// Gamma) with local ones; it is independent of the binary and XML orders.
		/// </summary>
		static System.Collections.Immutable.ImmutableList<string> mProps = System.Collections.Immutable.ImmutableList.Create(
			nameof(CombinationSymbol),
			nameof(IsVisual),
			nameof(E),
			nameof(Emin),
			nameof(Fbx),
			nameof(Fby2),
			nameof(Fby3),
			nameof(Fby4),
			nameof(Fvx),
			nameof(Fvy2),
			nameof(Fvy3),
			nameof(Fvy4),
			nameof(Fvy4mp),
			nameof(Fc23),
			nameof(Fc4),
			nameof(Fcp),
			nameof(Ft),
			nameof(Nu),
			nameof(Alpha),
			nameof(Gamma)
			);

		protected override IReadOnlyList<string> PreferedPropertyOrder => mProps;

		/// <summary>
		/// IsVisual is written last here but second in XML; Read must match this binary order field
		/// for field.
		/// </summary>
		public override void Write(BinaryWriter stream)
		{
			stream.Write(20140923);
			base.Write(stream);
			stream.Write(CombinationSymbol);
			stream.Write(Emin);
			stream.Write(Fcp);
			stream.Write(Fc4);
			stream.Write(Fc23);
			stream.Write(Fby4);
			stream.Write(Fby3);
			stream.Write(Fby2);
			stream.Write(Fvy4mp);
			stream.Write(Fvy4);
			stream.Write(Fvy3);
			stream.Write(Fvy2);
			stream.Write(Fbx);
			stream.Write(Fvx);
			stream.Write(IsVisual);
			stream.Write(20140923);
		}

		public override void Read(BinaryReader stream)
		{
			// CheckVersion yields the stream's version, which the branch below tests against an
			// older threshold.
			int version = stream.CheckVersion(nameof(GlulamHardwoodAxial), 20140923);
			base.Read(stream);
			CombinationSymbol = stream.ReadString();
			Emin = stream.ReadDouble();
			Fcp = stream.ReadDouble();
			Fc4 = stream.ReadDouble();
			Fc23 = stream.ReadDouble();
			Fby4 = stream.ReadDouble();
			Fby3 = stream.ReadDouble();
			Fby2 = stream.ReadDouble();
			Fvy4mp = stream.ReadDouble();
			Fvy4 = stream.ReadDouble();
			Fvy3 = stream.ReadDouble();
			Fvy2 = stream.ReadDouble();
			Fbx = stream.ReadDouble();
			// Data below this version holds one extra double between Fbx and Fvx; skipping it
			// keeps Fvx, IsVisual and the trailing marker in position.
			if (version < 20131010)
				stream.ReadDouble();
			Fvx = stream.ReadDouble();
			IsVisual = stream.ReadBoolean();
			stream.DoubleCheckVersion(version);
		}

		public override XElement Write()
		{
			var x = base.Write();
			x.Add(new XElement(nameof(CombinationSymbol), CombinationSymbol));
			x.Add(new XElement(nameof(IsVisual), IsVisual));
			x.Add(new XElement(nameof(Emin), Emin));
			x.Add(new XElement(nameof(Fcp), Fcp));
			x.Add(new XElement(nameof(Fc4), Fc4));
			x.Add(new XElement(nameof(Fc23), Fc23));
			x.Add(new XElement(nameof(Fby4), Fby4));
			x.Add(new XElement(nameof(Fby3), Fby3));
			x.Add(new XElement(nameof(Fby2), Fby2));
			x.Add(new XElement(nameof(Fvy4mp), Fvy4mp));
			x.Add(new XElement(nameof(Fvy4), Fvy4));
			x.Add(new XElement(nameof(Fvy3), Fvy3));
			x.Add(new XElement(nameof(Fvy2), Fvy2));
			x.Add(new XElement(nameof(Fbx), Fbx));
			x.Add(new XElement(nameof(Fvx), Fvx));
			return x;
		}
		/// <summary>
		/// Base values, including Ft, are parsed first, then each local field by element name.
		/// </summary>
		public override void Read(XElement xGHA, bool isCustom)
		{
			base.Read(xGHA, isCustom);
			CombinationSymbol = ParseString(xGHA, nameof(CombinationSymbol));
			IsVisual = ParseBool(xGHA, nameof(IsVisual));
			Emin = ParseDouble(xGHA, nameof(Emin));
			Fcp = ParseDouble(xGHA, nameof(Fcp));
			Fc4 = ParseDouble(xGHA, nameof(Fc4));
			Fc23 = ParseDouble(xGHA, nameof(Fc23));
			Fby4 = ParseDouble(xGHA, nameof(Fby4));
			Fby3 = ParseDouble(xGHA, nameof(Fby3));
			Fby2 = ParseDouble(xGHA, nameof(Fby2));
			Fvy4mp = ParseDouble(xGHA, nameof(Fvy4mp));
			Fvy4 = ParseDouble(xGHA, nameof(Fvy4));
			Fvy3 = ParseDouble(xGHA, nameof(Fvy3));
			Fvy2 = ParseDouble(xGHA, nameof(Fvy2));
			Fbx = ParseDouble(xGHA, nameof(Fbx));
			Fvx = ParseDouble(xGHA, nameof(Fvx));

			// The material is built and validated only after every field is set; a non-null error
			// throws IXRARIXException.
			var error = ToMaterial().IsValid();
			if (error != null)
				throw new IXRARIXException(error);
		}
	}
}
