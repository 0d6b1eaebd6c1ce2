/*
 * Builds pile and pole timber materials, adding Species and Designation to the solid-wood
 * strengths and producing a PilesAndPoles through ToPileAndPole. Binary output wraps the
 * SolidWoodBuilder block, which in turn wraps the MaterialBuilder block, inside this class's own
 * marker pair. Loading from XML fills every layer and then validates the finished material.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.Xml.Linq;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;
using IXRARIX.Core.Utility.Reflection;
using IXRARIX.Core.Engineering;

namespace IXRARIX.Data.Materials.Builders
{
	public class PilesAndPolesBuilder : SolidWoodBuilder, IPilesAndPoles
	{
		public PilesAndPolesBuilder(IPilesAndPoles pilePole)
			: base(pilePole)
		{
			Species = pilePole.Species;
			Designation = pilePole.Designation;
		}

		public PilesAndPoles ToPileAndPole()
		{
			// Arguments are positional and must follow the PilesAndPoles constructor's order;
			// IsCustom is carried through unchanged.
			return new PilesAndPoles(E, Nu, Alpha, Gamma, Species, Designation, Fb, Ft, Fv, Fcp, Fc, Emin, IsCustom);
		}


		public override Material ToMaterial()
		{
			return ToPileAndPole();
		}

		public string Species { get; set; }

		[StringComboBox]
		public string Designation { get; set; }

		/// <summary>
		/// The combo box for Designation offers only Pile and Pole; other properties fall through
		/// to the base options.
		/// </summary>
		public override IReadOnlyList<string> StringDropDownOptions(string propertyName)
		{
			switch (propertyName)
			{
				case "Designation":
					return new List<string>{"Pile", "Pole"};
				default:
					return base.StringDropDownOptions(propertyName);
			}
		}

		/// <summary>
		/// One static list shared by all instances. Listed names sort first in this order, so
		/// Species comes before Designation, which comes before Fb.
		/// </summary>
		private static ImmutableList<string> mProps = ImmutableList.Create(new string[]
		{
			"Species", "Designation",
			"Fb", "Ft", "Fv", "Fcp", "Fc", "E", "Emin", "Nu", "Alpha", "Gamma",
		});
		protected override IReadOnlyList<string> PreferedPropertyOrder
		{
			get { return mProps; }
		}

		public override void Write(BinaryWriter stream)
		{
			stream.Write(20140923);
			base.Write(stream);
			// Designation is written before Species, and Read takes them back in that order.
			// BinaryWriter.Write(string) throws ArgumentNullException if either value is null.
			stream.Write(Designation);
			stream.Write(Species);
			stream.Write(20140923);
		}
		public override void Read(BinaryReader stream)
		{
			var v = ReadFile.CheckVersion(stream, "PilesAndPolesBuilder", 20140923);
			base.Read(stream);
			Designation = stream.ReadString();
			Species = stream.ReadString();
			ReadFile.DoubleCheckVersion(stream, v);
		}

		public override XElement Write()
		{
			XElement xPilePole = base.Write();
			xPilePole.Add(new XElement("Species", Species));
			xPilePole.Add(new XElement("Designation", Designation));
			return xPilePole;
		}

		/// <summary>
		/// Validates the whole material after loading and throws IXRARIXException with the
		/// validation message, so a bad XML entry fails the load rather than yielding an invalid
		/// builder.
		/// </summary>
		public override void Read(XElement xPilePole, bool isCustom)
		{
			// Base and solid-wood fields load first, so ToMaterial sees complete values when it
			// validates.
			base.Read(xPilePole, isCustom);
			Species = XML.ParseString(xPilePole, "Species");
			Designation = XML.ParseString(xPilePole, "Designation");

			var error = ToMaterial().IsValid();
			if (error != null)
				throw new IXRARIXException(error);
		}
	}
}
