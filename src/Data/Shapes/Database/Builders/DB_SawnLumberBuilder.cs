/*
 * Extends the rectangle builder with nominal width and depth, the sizes named in a lumber
 * designation, kept alongside the actual width and depth. It produces DB_SawnLumber shapes. J, Cw
 * and the shear areas are held by DB_RectangleBuilder and are supplied, not computed, by these
 * constructors. Each serializer runs the base first and appends the two nominal sizes, so binary
 * reads must follow that order.
 */
using System.Collections.Generic;
using System.Xml.Linq;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;
using IXRARIX.Core.Units;
using IXRARIX.Core.Utility.Reflection;
using System.ComponentModel;
using System.IO;

namespace IXRARIX.Data.Shapes.Database.Builders
{
	public partial class DB_SawnLumberBuilder : DB_RectangleBuilder
	{
		/// <summary>
		/// Arguments run actual width, actual depth, nominal width, nominal depth, J, Cw, then
		/// shear areas. So here an actual 1.625 by 2.625 section carries a nominal 2 by 3 size.
		/// </summary>
		public DB_SawnLumberBuilder() : this("Sawn Lumber Default", true, "user", "Dim. Lumber (Rough Sawn)", "Douglas Fir-Larch", 1.625, 2.625, 2.0, 3.0, 2.3600586, 0.11342719, 0.0, 0.0) { }

		public DB_SawnLumberBuilder(string name, bool isCustom, string database, string dbCategory, string defaultMaterial, double width, double depth, double nominalWidth, double nominalDepth, double j, double? cw, double sa1, double sa2)
			: base(name, isCustom, database, dbCategory, defaultMaterial, width, depth, j, cw, sa1, sa2)
		{
			NominalWidth = nominalWidth;
			NominalDepth = nominalDepth;
		}

		/// <summary>
		/// Leaves both shear areas at 0; BuildFromText uses this form.
		/// </summary>
		public DB_SawnLumberBuilder(string name, bool isCustom, string database, string dbCategory, string defaultMaterial, double width, double depth, double nominalWidth, double nominalDepth, double j, double? cw)
			: this(name, isCustom, database, dbCategory, defaultMaterial, width, depth, nominalWidth, nominalDepth, j, cw, 0, 0) { }

		public DB_SawnLumberBuilder(DB_SawnLumber shape) : base(shape)
		{
			NominalWidth = shape.NominalWidth;
			NominalDepth = shape.NominalDepth;
		}

		/// <summary>
		/// J and Cw are nullable in the builder and go through CheckJ and CheckCw before the
		/// DB_SawnLumber constructor; the shape or an error comes back in a Return.
		/// </summary>
		public Return<DB_SawnLumber> ToSawnLumber() { return TryBuild(() => new DB_SawnLumber(Name, IsCustom, Database, DbCategory, DefaultMaterial, Width, Depth, NominalWidth, NominalDepth, CheckJ(J), CheckCw(Cw), ShearArea1, ShearArea2)); }

		public override Return<DB_Base> ToShape() { return ToBase<DB_SawnLumber>(ToSawnLumber()); }

		[Category("Dimensions")]
		[Description("Width designated in shape name, length units.")]
		[Units(ETUnit.LENGTH_SMALL_UNIT)]
		[DisplayName("Nominal Width")]
		public double NominalWidth
		{
			get { return mNominalWidth; }
			set { mNominalWidth = value; }
		}
		private double mNominalWidth;

		[Category("Dimensions")]
		[Description("Depth designated in shape name, length units.")]
		[Units(ETUnit.LENGTH_SMALL_UNIT)]
		[DisplayName("Nominal Depth")]
		public double NominalDepth
		{
			get { return mNominalDepth; }
			set { mNominalDepth = value; }
		}
		private double mNominalDepth;

		public static Return<DB_SawnLumber> BuildFromText(string database, string category, string line)
		{
			return TryParse(() =>
				{
					// Six values follow the name, each parsed in its own unit: four lengths, then
					// J in inertia units and Cw in warping-constant units. Passing units.Length
					// keeps the expected count tied to this list.
					ETUnit[] units = new ETUnit[] { ETUnit.LENGTH_SMALL_UNIT, ETUnit.LENGTH_SMALL_UNIT, ETUnit.LENGTH_SMALL_UNIT, ETUnit.LENGTH_SMALL_UNIT, ETUnit.INERTIA_UNIT, ETUnit.WARPING_CONSTANT_UNIT };

					Return<List<double>> decodedValues = ParametersFromText(line, units.Length, out string name, units);
					if(decodedValues.Error != null)
						return decodedValues.Error;
					List<double> values = decodedValues.Item;

					// Values map in order to width, depth, nominal width, nominal depth, J and Cw,
					// as in TextHeader. Imports are marked custom, with Douglas Fir-Larch as the
					// material and zero shear areas.
					return new DB_SawnLumberBuilder(name, true, database, category, "Douglas Fir-Larch", values[0], values[1], values[2], values[3], values[4], values[5]).ToSawnLumber();
				});
		}

		/// <summary>
		/// A null J or Cw is written as 0, so a text round trip turns a missing value into 0 rather
		/// than null. Shear areas are not written.
		/// </summary>
		public override string StringFromBuilder() { return Name + Report(Width, ETUnit.LENGTH_SMALL_UNIT) + Report(Depth, ETUnit.LENGTH_SMALL_UNIT) + Report(NominalWidth, ETUnit.LENGTH_SMALL_UNIT) + Report(NominalDepth, ETUnit.LENGTH_SMALL_UNIT) + Report(J ?? 0, ETUnit.INERTIA_UNIT) + Report(Cw ?? 0, ETUnit.WARPING_CONSTANT_UNIT); }
		public static string TextHeader() { return BuildTextHeader(new string[] { "Name", "Width", "Depth", "Nominal Width", "Nominal Depth", "J", "Cw" }); }

		/// <summary>
		/// Nominal sizes follow the base record between matching version markers, and Read takes
		/// them in the same order.
		/// </summary>
		public override void Write(BinaryWriter stream)
		{
			stream.Write(20210318);

			base.Write(stream);
			stream.Write(NominalWidth);
			stream.Write(NominalDepth);

			stream.Write(20210318);
		}

		public override void Read(BinaryReader stream)
		{
			int version = ReadFile.CheckVersion(stream, nameof(DB_SawnLumber), 20210318);

			base.Read(stream);

			NominalWidth = stream.ReadDouble();
			NominalDepth = stream.ReadDouble();

			ReadFile.DoubleCheckVersion(stream, version);
		}

		public override XElement Write()
		{
			XElement xLumber = base.Write();
			xLumber.Add(new XElement("NominalWidth", NominalWidth));
			xLumber.Add(new XElement("NominalDepth", NominalDepth));
			return xLumber;
		}

		public override void Read(XElement xLumber, bool isCustom, string dbName, string shapeCategory)
		{
			// The base reads the rectangle fields first; the two nominal sizes are then read by
			// the element names Write uses.
			base.Read(xLumber, isCustom, dbName, shapeCategory);

			NominalWidth = XML.ParseDouble(xLumber, "NominalWidth");
			NominalDepth = XML.ParseDouble(xLumber, "NominalDepth");
		}
	}
}
