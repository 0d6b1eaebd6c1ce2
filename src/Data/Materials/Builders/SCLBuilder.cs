/*
 * Builds structural composite lumber materials with a name, a manufacturer and paired y and z
 * values for Fb, Fv and Fcp, producing an SCL through ToSCL. Its binary block uses a newer outer
 * marker than the base classes. That marker lets Read handle streams written before Manufacturer
 * existed. Both the binary and the XML readers fall back to "Unknown" for a missing manufacturer,
 * and XML loading validates the finished material.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.Xml.Linq;
using IXRARIX.Core.Engineering;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;

namespace IXRARIX.Data.Materials.Builders
{
	public class SCLBuilder : MaterialBuilder, ISCL
	{
		public SCLBuilder(ISCL scl)
			: base(scl)
		{
			Emin = scl.Emin;
			Fby = scl.Fby;
			Fbz = scl.Fbz;
			Fc = scl.Fc;
			Fcpy = scl.Fcpy;
			Fcpz = scl.Fcpz;
			Ft = scl.Ft;
			Fvy = scl.Fvy;
			Fvz = scl.Fvz;
			Manufacturer = scl.Manufacturer;
			Name = scl.Name;
		}

		public SCL ToSCL()
		{
			// Arguments are positional, with a mixed order (Fbz before Fby, but Fvy before Fvz and
			// Fcpy before Fcpz) that must match the SCL constructor.
			return new SCL(E, Nu, Alpha, Gamma, Name, Manufacturer, Emin, Ft, Fc, Fbz, Fby, Fvy, Fvz, Fcpy, Fcpz, IsCustom);
		}

		public override Material ToMaterial()
		{
			return ToSCL();
		}

		public string Name { get; set; }

		public string Manufacturer { get; set; }

		public double Fbz { get; set; }

		public double Fby { get; set; }

		public double Fvy { get; set; }

		public double Fvz { get; set; }

		public double Fc { get; set; }

		public double Fcpz { get; set; }

		public double Fcpy { get; set; }

		public double Ft { get; set; }

		public double Emin { get; set; }

		/// <summary>
		/// Listed names sort first in this order, so Manufacturer and Name lead the grid, ahead of
		/// the strengths and the base values.
		/// </summary>
		private static ImmutableList<string> mProps = ImmutableList.Create(new string[]
		{
			"Manufacturer", "Name",
			"Fbz", "Fby", "Ft", "Fvz", "Fvy", "Fcpz", "Fcpy", "Fc", "E", "Emin", "Nu", "Alpha", "Gamma", 
		});

		protected override IReadOnlyList<string> PreferedPropertyOrder
		{
			get { return mProps; }
		}

		public override void Write(BinaryWriter stream)
		{
			// The outer marker is 20161108, while MaterialBuilder writes its own 20140923 pair
			// inside, so the stream holds nested marker pairs.
			stream.Write(20161108);
			base.Write(stream);
			stream.Write(Name);
			stream.Write(Manufacturer);
			stream.Write(Emin);
			stream.Write(Ft);
			stream.Write(Fc);
			stream.Write(Fbz);
			stream.Write(Fby);
			// Fvz is written before Fvy, and Fcpz before Fcpy; Read mirrors this order.
			stream.Write(Fvz);
			stream.Write(Fvy);
			stream.Write(Fcpz);
			stream.Write(Fcpy);
			stream.Write(20161108);
		}
		public override void Read(BinaryReader stream)
		{
			var v = ReadFile.CheckVersion(stream, "SCLBuilder", 20161108);
			base.Read(stream);
			Name = stream.ReadString();
			// When the version returned by CheckVersion is below 20161108, the stream holds no
			// Manufacturer. No string is consumed, Manufacturer becomes "Unknown", and the doubles
			// that follow stay aligned.
			Manufacturer = v >= 20161108 ? stream.ReadString() : "Unknown";
			Emin = stream.ReadDouble();
			Ft = stream.ReadDouble();
			Fc = stream.ReadDouble();
			Fbz = stream.ReadDouble();
			Fby = stream.ReadDouble();
			Fvz = stream.ReadDouble();
			Fvy = stream.ReadDouble();
			Fcpz = stream.ReadDouble();
			Fcpy = stream.ReadDouble();
			ReadFile.DoubleCheckVersion(stream, v);
		}

		public override XElement Write()
		{
			XElement xCompLumber = base.Write();
			xCompLumber.Add(new XElement("Name", Name));
			xCompLumber.Add(new XElement("Manufacturer", Manufacturer));
			xCompLumber.Add(new XElement("Emin", Emin));
			xCompLumber.Add(new XElement("Ft", Ft));
			xCompLumber.Add(new XElement("Fc", Fc));
			xCompLumber.Add(new XElement("Fbz", Fbz));
			xCompLumber.Add(new XElement("Fby", Fby));
			// The element order here differs from the binary layout; the XML Read looks elements
			// up by name, so only the names matter.
			xCompLumber.Add(new XElement("Fvy", Fvy));
			xCompLumber.Add(new XElement("Fvz", Fvz));
			xCompLumber.Add(new XElement("Fcpy", Fcpy));
			xCompLumber.Add(new XElement("Fcpz", Fcpz));
			return xCompLumber;
		}

		public override void Read(XElement xCompLumber, bool isCustom)
		{
			base.Read(xCompLumber, isCustom);
			Name = XML.ParseString(xCompLumber, "Name");
			// When ParseString returns null for Manufacturer, "Unknown" is used, matching the
			// binary fallback for old streams.
			Manufacturer = XML.ParseString(xCompLumber, "Manufacturer", true) ?? "Unknown";
			Emin = XML.ParseDouble(xCompLumber, "Emin");
			Ft = XML.ParseDouble(xCompLumber, "Ft");
			Fc = XML.ParseDouble(xCompLumber, "Fc");
			Fbz = XML.ParseDouble(xCompLumber, "Fbz");
			Fby = XML.ParseDouble(xCompLumber, "Fby");
			Fvy = XML.ParseDouble(xCompLumber, "Fvy");
			Fvz = XML.ParseDouble(xCompLumber, "Fvz");
			Fcpy = XML.ParseDouble(xCompLumber, "Fcpy");
			Fcpz = XML.ParseDouble(xCompLumber, "Fcpz");

			// Validation runs only after every field is set. A non-null message from IsValid
			// aborts the load with an IXRARIXException.
			var error = ToMaterial().IsValid();
			if (error != null)
				throw new IXRARIXException(error);
		}
	}
}
