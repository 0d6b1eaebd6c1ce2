/*
 * Extends the circular-section builder with a free-text rod Type and produces DB_Rod shapes from
 * it. Diameter and shear areas are held by DB_CircleBuilder. Every serializer here runs the base
 * first and appends Type, so binary and XML records hold the circle data followed by that one
 * string.
 */
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;
using IXRARIX.Core.Utility.Reflection;
using IXRARIX.Core.Units;
using System;
using System.ComponentModel;
using System.Xml.Linq;
using System.IO;

namespace IXRARIX.Data.Shapes.Database.Builders
{
	public partial class DB_RodBuilder : DB_CircleBuilder
	{
		public DB_RodBuilder() : this("Rod Default", true, "user", "Rods", "ASTM A36", "Nominal", 0.0, 0.0, 3.8814) { }

		public DB_RodBuilder(string name, bool isCustom, string database, string dbCategory, string defaultMaterial, string type, double sa1, double sa2, double diameter) : base(name, isCustom, database, dbCategory, defaultMaterial, sa1, sa2, diameter) { this.Type = type; }

		/// <summary>
		/// Shear areas start at 0 in this form; BuildFromText uses it.
		/// </summary>
		public DB_RodBuilder(string name, bool isCustom, string database, string dbCategory, string defaultMaterial, string type, double diameter) : this(name, isCustom, database, dbCategory, defaultMaterial, type, 0, 0, diameter) { }
		public DB_RodBuilder(DB_Rod shape) : base(shape) { Type = shape.Type; }

		public Return<DB_Rod> ToRod() { return TryBuild(() => new DB_Rod(Name, IsCustom, Database, DbCategory, DefaultMaterial, ShearArea1, ShearArea2, Diameter, Type)); }

		public override Return<DB_Base> ToShape() { return ToBase<DB_Rod>(ToRod()); }

		[Category("Dimensions")]
		[Description("Type of rod: nominal or upset (enlarged at end)")]
		[DisplayName("Type")]
		public string Type
		{
			get { return mType; }
			set { mType = value; }
		}
		private string mType;

		public static Return<DB_Rod> BuildFromText(string database, string category, string line)
		{
			// Splitting on tabs with RemoveEmptyEntries stops repeated tabs from creating empty
			// columns. Tokens are name, type and diameter in that order. A diameter that fails to
			// parse as a small length returns the unit parser's message instead of a rod.
			return TryParse(() =>
			{ 
				char[] splitter = { '\t' };
				string[] tokens = line.Split(splitter, StringSplitOptions.RemoveEmptyEntries);

				string name = tokens[0];

				string chk = ParameterCountCheck(2, tokens.Length);
				if(chk != null) return chk;

				string type = tokens[1];

				ETUnitError err = ETUnitError.NO_UNIT_ERROR;
				double diameter = Unit.parse(ETUnit.LENGTH_SMALL_UNIT, tokens[2], ref err, ETUnitRange.ANY_VALUE);
				if(err != ETUnitError.NO_UNIT_ERROR) return Unit.LastParseMessage;

				// Text imports are always marked custom, with A36 as the material and zero shear
				// areas.
				return new DB_RodBuilder(name, true, database, category, "ASTM A36", type, diameter).ToRod();
			});
		}
		/// <summary>
		/// Type is text, so it is joined with an explicit tab rather than through Report, keeping
		/// TextHeader's column order for BuildFromText.
		/// </summary>
		public override string StringFromBuilder() { return Name + "\t" + Type + Report(Diameter, ETUnit.LENGTH_SMALL_UNIT); }
		public static string TextHeader() { return BuildTextHeader(new string[] { "Name", "Type", "Diameter" }); }

		/// <summary>
		/// Type follows the base record between two equal version markers, and Read must take them
		/// in the same order.
		/// </summary>
		public override void Write(BinaryWriter stream)
		{
			stream.Write(20210318);

			base.Write(stream);
			stream.Write(Type);

			stream.Write(20210318);
		}

		public override void Read(BinaryReader stream)
		{
			// Unlike the tube, there is no legacy branch: every record is read as base data, then
			// Type.
			int version = ReadFile.CheckVersion(stream, nameof(DB_Rod), 20210318);

			base.Read(stream);
			Type = stream.ReadString();

			ReadFile.DoubleCheckVersion(stream, version);
		}

		public override XElement Write()
		{
			XElement xRod = base.Write();
			xRod.Add(new XElement("Type", Type));
			return xRod;
		}

		public override void Read(XElement xRod, bool isCustom, string dbName, string shapeCategory)
		{
			base.Read(xRod, isCustom, dbName, shapeCategory);

			Type = XML.ParseString(xRod, "Type", false);
        }
    }
}
