/*
 * Forms an abstract middle layer for sawn-wood materials, adding Fb, Fv, Fc, Fcp, Ft and Emin
 * between MaterialBuilder and concrete builders such as PilesAndPolesBuilder. It overrides neither
 * ToMaterial nor PreferedPropertyOrder, so concrete subclasses must supply both. Those subclasses
 * also call its Write/Read before handling their own fields.
 */
using System.IO;
using System.Xml.Linq;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;
using IXRARIX.Core.Engineering;

namespace IXRARIX.Data.Materials.Builders
{
	public abstract class SolidWoodBuilder : MaterialBuilder, ISolidWood
	{
		public SolidWoodBuilder(ISolidWood wood)
			: base(wood)
		{
			Emin = wood.Emin;
			Fb = wood.Fb;
			Fc = wood.Fc;
			Fcp = wood.Fcp;
			Ft = wood.Ft;
			Fv = wood.Fv;
		}

		public double Fb { get; set; }

		public double Fv { get; set; }

		public double Fc { get; set; }

		public double Fcp { get; set; }

		public double Ft { get; set; }

		public double Emin { get; set; }

		public override void Write(BinaryWriter stream)
		{
			// This class's own marker pair wraps the MaterialBuilder block. The binary order Emin,
			// Ft, Fc, Fb, Fv, Fcp differs from the XML order, and Read must keep it.
			stream.Write(20140923);
			base.Write(stream);
			stream.Write(Emin);
			stream.Write(Ft);
			stream.Write(Fc);
			stream.Write(Fb);
			stream.Write(Fv);
			stream.Write(Fcp);
			stream.Write(20140923);
		}
		public override void Read(BinaryReader stream)
		{
			var v = ReadFile.CheckVersion(stream, "SolidWoodBuilder", 20140923);
			base.Read(stream);
			Emin = stream.ReadDouble();
			Ft = stream.ReadDouble();
			Fc = stream.ReadDouble();
			Fb = stream.ReadDouble();
			Fv = stream.ReadDouble();
			Fcp = stream.ReadDouble();
			ReadFile.DoubleCheckVersion(stream, v);
		}

		public override XElement Write()
		{
			XElement xWood = base.Write();
			xWood.Add(new XElement("Fb", Fb));
			xWood.Add(new XElement("Fv", Fv));
			xWood.Add(new XElement("Fcp", Fcp));
			xWood.Add(new XElement("Ft", Ft));
			xWood.Add(new XElement("Fc", Fc));
			xWood.Add(new XElement("Emin", Emin));
			return xWood;
		}

		/// <summary>
		/// No validation happens at this level; PilesAndPolesBuilder validates in its override once
		/// Species and Designation are also loaded.
		/// </summary>
		public override void Read(XElement xWood, bool isCustom)
		{
			base.Read(xWood, isCustom);
			Fb = XML.ParseDouble(xWood, "Fb");
			Fv = XML.ParseDouble(xWood, "Fv");
			Fcp = XML.ParseDouble(xWood, "Fcp");
			Ft = XML.ParseDouble(xWood, "Ft");
			Fc = XML.ParseDouble(xWood, "Fc");
			Emin = XML.ParseDouble(xWood, "Emin");
		}
	}
}
