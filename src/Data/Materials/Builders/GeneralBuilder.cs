/*
 * Editable general-purpose material that holds only a name beyond the shared MaterialBuilder
 * values; it builds an immutable General and saves or loads itself in binary and XML.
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
	public class GeneralBuilder : MaterialBuilder, IGeneral
	{
		public GeneralBuilder(IGeneral general) : base(general)
		{
			Name = general.Name;
		}

		/// <summary>
		/// Name is passed first here, ahead of the shared values, unlike the concrete and aluminum
		/// builders.
		/// </summary>
		public General ToGeneral() => new General(Name, E, Nu, Alpha, Gamma, IsCustom);

		public override Material ToMaterial() => ToGeneral();

		public string Name { get; set; }

		static System.Collections.Immutable.ImmutableList<string> mProps = System.Collections.Immutable.ImmutableList.Create(
			nameof(Name),
			nameof(E),
			nameof(Nu),
			nameof(Alpha),
			nameof(Gamma)
			);

		protected override IReadOnlyList<string> PreferedPropertyOrder => mProps;

		/// <summary>
		/// The name sits after the base data, between the two version markers that Read checks.
		/// </summary>
		public override void Write(BinaryWriter stream)
		{
			stream.Write(20140923);
			base.Write(stream);
			stream.Write(Name);
			stream.Write(20140923);
		}

		public override void Read(BinaryReader stream)
		{
			int version = stream.CheckVersion(nameof(GeneralBuilder), 20140923);
			base.Read(stream);
			Name = stream.ReadString();
			stream.DoubleCheckVersion(version);
		}

		public override XElement Write()
		{
			var x = base.Write();
			x.Add(new XElement(nameof(Name), Name));
			return x;
		}
		public override void Read(XElement xGeneral, bool isCustom)
		{
			base.Read(xGeneral, isCustom);
			Name = ParseString(xGeneral, nameof(Name));

			// Validates the finished General after parsing; any error message becomes an
			// IXRARIXException.
			var error = ToMaterial().IsValid();
			if (error != null)
				throw new IXRARIXException(error);
		}
	}
}
