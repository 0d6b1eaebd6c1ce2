/*
 * Holds editable copies of an aluminum material's properties, turns them back into an immutable
 * Aluminum, and saves or loads them as binary or XML. The constructor copies each field from an
 * IAluminum, and the base MaterialBuilder handles the shared values E, Nu, Alpha, Gamma and
 * IsCustom. Each Write/Read pair puts the aluminum fields after the base data in a fixed order.
 * The XML Read then builds the material through ToMaterial and throws if it reports an error.
 */
using IXRARIX.Core.Engineering;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;
using IXRARIX.Core.Utility.Reflection;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using static IXRARIX.Core.Utility.XML;

namespace IXRARIX.Data.Materials.Builders
{
	public class AluminumBuilder : MaterialBuilder, IAluminum
	{
		/// <summary>
		/// The base constructor gets the same object for the inherited members, so only the
		/// aluminum-specific values are copied here.
		/// </summary>
		public AluminumBuilder(IAluminum aluminum) : base(aluminum)
		{
			Alloy = aluminum.Alloy;
			Temper = aluminum.Temper;
			Product = aluminum.Product;
			MinThickness = aluminum.MinThickness;
			MaxThickness = aluminum.MaxThickness;
			Ftu = aluminum.Ftu;
			Fty = aluminum.Fty;
			Ftuw = aluminum.Ftuw;
			Ftyw = aluminum.Ftyw;
			Fsu = aluminum.Fsu;
			Fsuw = aluminum.Fsuw;
			Fcy = aluminum.Fcy;
			Fcyw = aluminum.Fcyw;
			Kt = aluminum.Kt;
		}

		/// <summary>
		/// Arguments are positional and follow the Aluminum constructor, where Ftu, Fty, Fsu, Fcy
		/// come before the w values, not the order the properties are declared in.
		/// </summary>
		public Aluminum ToAluminum() => new Aluminum(E, Nu, Alpha, Gamma, Alloy, Temper, Product, MinThickness, MaxThickness, Ftu, Fty, Fsu, Fcy, Ftuw, Ftyw, Fsuw, Fcyw, Kt, IsCustom);

		public override Material ToMaterial() => ToAluminum();

		public string Alloy { get; set; }

		[StringComboBox]
		public string Temper { get; set; }

		public string Product { get; set; }

		public double Ftu { get; set; }

		public double Fty { get; set; }

		public double Ftuw { get; set; }
		public double Ftyw { get; set; }
		public double Fsu { get; set; }
		public double Fsuw { get; set; }
		public double Fcy { get; set; }
		public double Fcyw { get; set; }
		public double Kt { get; set; }
		public double MinThickness { get; set; }
		public double MaxThickness { get; set; }
		/// <summary>
		/// Explicit IYield member giving the smallest of the four yield values; e.g. Fty 35, Ftyw
		/// 20, Fcy 33, Fcyw 18 gives 18.
		/// </summary>
		double IYield.FyMin => new double[] { Fty, Ftyw, Fcy, Fcyw }.Enumerate().Min();

		/// <summary>
		/// Supplies the Temper choices for the combo-box attribute above; every other property name
		/// falls through to the base list.
		/// </summary>
		public override IReadOnlyList<string> StringDropDownOptions(string propertyName)
		{
			if (propertyName == nameof(Temper))
				return Aluminum.Tempers;
			else
				return base.StringDropDownOptions(propertyName);
		}

		/// <summary>
		/// Order handed out as PreferedPropertyOrder; it is separate from the order the fields are
		/// serialized in.
		/// </summary>
		static System.Collections.Immutable.ImmutableList<string> mProps = System.Collections.Immutable.ImmutableList.Create(
			 nameof(Alloy),
			 nameof(Temper),
			 nameof(Product),
			 nameof(Fty),
			 nameof(Ftu),
			 nameof(Fcy),
			 nameof(Fsu),
			 nameof(E),
			 nameof(Nu),
			 nameof(Alpha),
			 nameof(Gamma),
			 nameof(Kt),
			 nameof(Ftuw),
			 nameof(Ftyw),
			 nameof(Fsuw),
			 nameof(Fcyw),
			 nameof(MinThickness),
			 nameof(MaxThickness)
			 );

		protected override IReadOnlyList<string> PreferedPropertyOrder => mProps;

		/// <summary>
		/// Version marker, base data, aluminum fields, then the same marker that Read's
		/// DoubleCheckVersion step expects; field order must stay in step with Read.
		/// </summary>
		public override void Write(BinaryWriter stream)
		{
			stream.Write(20180302);
			base.Write(stream);
			stream.Write(Alloy);
			stream.Write(Temper);
			stream.Write(Product);
			stream.Write(MinThickness);
			stream.Write(MaxThickness);
			stream.Write(Ftu);
			stream.Write(Fty);
			stream.Write(Fsu);
			stream.Write(Fcy);
			stream.Write(Ftuw);
			stream.Write(Ftyw);
			stream.Write(Fsuw);
			stream.Write(Fcyw);
			stream.Write(Kt);
			stream.Write(20180302);
		}
		public override void Read(BinaryReader stream)
		{
			// CheckVersion returns the version found in the stream, which the branch below
			// compares with the current marker.
			int version = stream.CheckVersion(nameof(Aluminum), 20180302);
			base.Read(stream);
			Alloy = stream.ReadString();
			Temper = stream.ReadString();
			Product = stream.ReadString();
			MinThickness = stream.ReadDouble();
			MaxThickness = stream.ReadDouble();
			Ftu = stream.ReadDouble();
			Fty = stream.ReadDouble();
			Fsu = stream.ReadDouble();
			Fcy = stream.ReadDouble();
			Ftuw = stream.ReadDouble();
			Ftyw = stream.ReadDouble();
			Fsuw = stream.ReadDouble();
			Fcyw = stream.ReadDouble();
			Kt = stream.ReadDouble();
			// Streams with an earlier version carry one extra double after Kt; reading and
			// dropping it keeps the trailing marker aligned.
			if (version < 20180302)
				stream.ReadDouble();
			stream.DoubleCheckVersion(version);
		}

		/// <summary>
		/// Each field becomes a child element named after its property, appended to the element the
		/// base class builds.
		/// </summary>
		public override XElement Write()
		{
			var x = base.Write();
			x.Add(new XElement(nameof(Alloy), Alloy));
			x.Add(new XElement(nameof(Temper), Temper));
			x.Add(new XElement(nameof(Product), Product));
			x.Add(new XElement(nameof(MinThickness), MinThickness));
			x.Add(new XElement(nameof(MaxThickness), MaxThickness));
			x.Add(new XElement(nameof(Ftu), Ftu));
			x.Add(new XElement(nameof(Fty), Fty));
			x.Add(new XElement(nameof(Fsu), Fsu));
			x.Add(new XElement(nameof(Fcy), Fcy));
			x.Add(new XElement(nameof(Ftuw), Ftuw));
			x.Add(new XElement(nameof(Ftyw), Ftyw));
			x.Add(new XElement(nameof(Fsuw), Fsuw));
			x.Add(new XElement(nameof(Fcyw), Fcyw));
			x.Add(new XElement(nameof(Kt), Kt));
			return x;
		}
		public override void Read(XElement xAluminum, bool isCustom)
		{
			base.Read(xAluminum, isCustom);
			Alloy = ParseString(xAluminum, nameof(Alloy));
			Temper = ParseString(xAluminum, nameof(Temper));
			Product = ParseString(xAluminum, nameof(Product));
			MinThickness = ParseDouble(xAluminum, nameof(MinThickness));
			MaxThickness = ParseDouble(xAluminum, nameof(MaxThickness));
			Ftu = ParseDouble(xAluminum, nameof(Ftu));
			Fty = ParseDouble(xAluminum, nameof(Fty));
			Fsu = ParseDouble(xAluminum, nameof(Fsu));
			Fcy = ParseDouble(xAluminum, nameof(Fcy));
			Ftuw = ParseDouble(xAluminum, nameof(Ftuw));
			Ftyw = ParseDouble(xAluminum, nameof(Ftyw));
			Fsuw = ParseDouble(xAluminum, nameof(Fsuw));
			Fcyw = ParseDouble(xAluminum, nameof(Fcyw));
			Kt = ParseDouble(xAluminum, nameof(Kt));

			// Runs last because ToMaterial reads every property set above; a non-null message
			// aborts the load with IXRARIXException.
			var error = ToMaterial().IsValid();
			if (error != null)
				throw new IXRARIXException(error);
		}
	}
}
