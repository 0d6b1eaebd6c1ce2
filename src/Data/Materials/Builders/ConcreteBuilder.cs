/*
 * Editable concrete material that adds Name and Fc to the shared MaterialBuilder values, converts
 * to an immutable Concrete, and round-trips through binary and XML, validating the result after an
 * XML load.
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
	public class ConcreteBuilder : MaterialBuilder, IConcrete
	{
		public ConcreteBuilder(IConcrete concrete) : base(concrete)
		{
			Fc = concrete.Fc;
			Name = concrete.Name;
		}

		/// <summary>
		/// Positional arguments: shared values first, then Name, Fc and IsCustom.
		/// </summary>
		public Concrete ToConcrete() => new Concrete(E, Nu, Alpha, Gamma, Name, Fc, IsCustom);

		public override Material ToMaterial() => ToConcrete();

		public string Name { get; set; }

		public double Fc { get; set; }

		static System.Collections.Immutable.ImmutableList<string> mProps = System.Collections.Immutable.ImmutableList.Create(
			nameof(Name),
			nameof(Fc),
			nameof(E),
			nameof(Nu),
			nameof(Alpha),
			nameof(Gamma)
			);

		protected override IReadOnlyList<string> PreferedPropertyOrder => mProps;

		/// <summary>
		/// Fc precedes Name in the binary record, bracketed by the version marker; Read must keep
		/// this exact order.
		/// </summary>
		public override void Write(BinaryWriter stream)
		{
			stream.Write(20140923);
			base.Write(stream);
			stream.Write(Fc);
			stream.Write(Name);
			stream.Write(20140923);
		}
		public override void Read(BinaryReader stream)
		{
			int version = stream.CheckVersion(nameof(Concrete), 20140923);
			base.Read(stream);
			Fc = stream.ReadDouble();
			Name = stream.ReadString();
			stream.DoubleCheckVersion(version);
		}

		public override XElement Write()
		{
			var x = base.Write();
			x.Add(new XElement(nameof(Fc), Fc));
			x.Add(new XElement(nameof(Name), Name));
			return x;
		}
		public override void Read(XElement xConcrete, bool isCustom)
		{
			base.Read(xConcrete, isCustom);
			Fc = ParseDouble(xConcrete, nameof(Fc));
			Name = ParseString(xConcrete, nameof(Name));

			// The built Concrete is checked only once both fields are parsed; a reported error
			// throws IXRARIXException.
			var error = ToMaterial().IsValid();
			if (error != null)
				throw new IXRARIXException(error);
		}
	}
}
