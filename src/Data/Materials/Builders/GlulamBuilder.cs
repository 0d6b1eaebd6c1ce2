/*
 * Abstract layer for glulam builders that adds Ft to the shared values and nests its own
 * version-marked block inside each subclass's binary record.
 */
using IXRARIX.Core.Engineering;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;
using System.IO;
using System.Xml.Linq;
using static IXRARIX.Core.Utility.XML;

namespace IXRARIX.Data.Materials.Builders
{
	public abstract class GlulamBuilder : MaterialBuilder, IGlulam
	{
		public GlulamBuilder(IGlulam glulam) : base(glulam)
		{
			Ft = glulam.Ft;
		}

		public double Ft { get; set; }

		/// <summary>
		/// A subclass's record therefore reads: subclass marker, this marker, base data, Ft, this
		/// marker, then the subclass fields.
		/// </summary>
		public override void Write(BinaryWriter stream)
		{
			stream.Write(20140923);
			base.Write(stream);
			stream.Write(Ft);
			stream.Write(20140923);
		}
		public override void Read(BinaryReader stream)
		{
			int version = stream.CheckVersion(nameof(GlulamBuilder), 20140923);
			base.Read(stream);
			Ft = stream.ReadDouble();
			stream.DoubleCheckVersion(version);
		}

		public override XElement Write()
		{
			var x = base.Write();
			x.Add(new XElement(nameof(Ft), Ft));
			return x;
		}
		/// <summary>
		/// No validation here; the subclass sets its own fields first and then builds and checks
		/// the material.
		/// </summary>
		public override void Read(XElement xGlulam, bool isCustom)
		{
			base.Read(xGlulam, isCustom);
			Ft = ParseDouble(xGlulam, nameof(Ft));
		}
	}
}
