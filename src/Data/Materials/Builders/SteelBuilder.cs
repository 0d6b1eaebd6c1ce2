/*
 * Builds steel materials, adding ASTMDesignation, Fy and Fu to the base values and producing a
 * Steel through ToSteel. Binary output places Fy, Fu and ASTMDesignation after the MaterialBuilder
 * block, all inside this class's own marker pair. Loading from XML validates the finished material
 * before returning.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.Xml.Linq;
using IXRARIX.Core.Engineering;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;
using IXRARIX.Core.Utility.Reflection;

namespace IXRARIX.Data.Materials.Builders
{
	public class SteelBuilder : MaterialBuilder, ISteel
	{
		public SteelBuilder(ISteel steel)
			: base(steel)
		{
			ASTMDesignation = steel.ASTMDesignation;
			Fu = steel.Fu;
			Fy = steel.Fy;
		}

		public Steel ToSteel()
		{
			// Arguments are positional: Fy precedes Fu, and IsCustom is passed through unchanged.
			return new Steel(E, Nu, Alpha, Gamma, ASTMDesignation, Fy, Fu, IsCustom);
		}

		public override Material ToMaterial()
		{
			return ToSteel();
		}

		public string ASTMDesignation { get; set; }

		public double Fy { get; set; }

		public double Fu { get; set; }

		/// <summary>
		/// This explicit IYield member is visible only through that interface and reports Fy. Edits
		/// to Fy therefore show up in FyMin at once.
		/// </summary>
		double IYield.FyMin
		{
			get { return Fy; }
		}

		/// <summary>
		/// The grid shows ASTMDesignation, Fy and Fu first, then the base values. Any unlisted
		/// property sorts after these by name.
		/// </summary>
		private static ImmutableList<string> mProps = ImmutableList.Create(new string[]
		{
			"ASTMDesignation", "Fy", "Fu",
			"E", "Nu", "Alpha", "Gamma",
		});
		protected override IReadOnlyList<string> PreferedPropertyOrder
		{
			get { return mProps; }
		}

		public override void Write(BinaryWriter stream)
		{
			stream.Write(20140923);
			base.Write(stream);
			stream.Write(Fy);
			stream.Write(Fu);
			// BinaryWriter.Write(string) throws ArgumentNullException when ASTMDesignation is
			// null. Read takes the string back after the two doubles.
			stream.Write(ASTMDesignation);
			stream.Write(20140923);
		}
		public override void Read(BinaryReader stream)
		{
			var v = ReadFile.CheckVersion(stream, "SteelBuilder", 20140923);
			base.Read(stream);
			Fy = stream.ReadDouble();
			Fu = stream.ReadDouble();
			ASTMDesignation = stream.ReadString();
			ReadFile.DoubleCheckVersion(stream, v);
		}

		public override XElement Write()
		{
			XElement xSteel = base.Write();
			xSteel.Add(new XElement("ASTMDesignation", ASTMDesignation));
			xSteel.Add(new XElement("Fy", Fy));
			xSteel.Add(new XElement("Fu", Fu));
			return xSteel;
		}

		/// <summary>
		/// Validates after all fields are loaded and throws IXRARIXException with the error text.
		/// </summary>
		public override void Read(XElement xSteel, bool isCustom)
		{
			base.Read(xSteel, isCustom);
			Fy = XML.ParseDouble(xSteel, "Fy");
			Fu = XML.ParseDouble(xSteel, "Fu");
			ASTMDesignation = XML.ParseString(xSteel, "ASTMDesignation");

			var error = ToMaterial().IsValid();
			if (error != null)
				throw new IXRARIXException(error);
		}
	}
}
