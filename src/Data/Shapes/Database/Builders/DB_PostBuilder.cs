/*
 * Builds post shapes as circle shapes that also carry a nominal diameter, turning the editable
 * values into a DB_Post through ToPost or ToShape. Values come from the constructors, from a text
 * line through BuildFromText, or from binary or XML data. Each serialized form is the circle
 * builder's data followed by NominalDiameter, so writes and reads must keep the same order.
 */
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Units;
using IXRARIX.Core.Utility;
using IXRARIX.Core.Utility.Reflection;
using IXRARIX.Data.Shapes.Database;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Xml.Linq;

namespace IXRARIX.Data.Shapes.Database.Builders
{
	public class DB_PostBuilder : DB_CircleBuilder
	{
		private const int CURRENT_VERSION = 20210318;

		public DB_PostBuilder() : this("Post Default", true, "user", "Posts", "Pacific Coast Douglas-Fir", 0.0, 0.0, 5.0, 5.0) { }

		public DB_PostBuilder(string name, bool isCustom, string database, string dbCategory, string defaultMaterial, double sa1, double sa2,
			double diameter, double nominalDiameter) : base(name, isCustom, database, dbCategory, defaultMaterial, sa1, sa2, diameter)
		{
			NominalDiameter = nominalDiameter;
		}

		/// <summary>
		/// Copies the circle fields through the base copy constructor, so only NominalDiameter is
		/// set here.
		/// </summary>
		public DB_PostBuilder(DB_Post shape) : base(shape)
		{
			NominalDiameter = shape.NominalDiameter;
		}

		public Return<DB_Post> ToPost()
		{
			return TryBuild(delegate ()
			{
				return new DB_Post(Name, IsCustom, Database, DbCategory, DefaultMaterial, ShearArea1, ShearArea2, Diameter, NominalDiameter);
			});
		}

		public override Return<DB_Base> ToShape()
		{
			return ToBase<DB_Post>(ToPost());
		}

		/// <summary> Diameter designated in shape name, length units. </summary>
		[DisplayName("Nominal Diameter")]
		[Description("Diameter designated in shape name, length units.")]
		[Category("Dimensions")]
		[Units(ETUnit.LENGTH_SMALL_UNIT, ETUnitRange.POSITIVE_VALUE)]
		public double NominalDiameter { get; set; }

		public static Return<DB_Post> BuildFromText(string database, string category, string line)
		{
			return TryParse(delegate ()
			{
				// Two numbers are required: the first becomes Diameter and the second
				// NominalDiameter, in the column order TextHeader lists. Shear areas start at zero
				// and the material is fixed.
				Return<List<double>> result = ParametersFromText(line, 2, out string name);
				if (result.Error != null)
					return result.Error;
				List<double> parameters = result.Item;
				return new DB_PostBuilder(name, true, database, category, "Pacific Coast Douglas-Fir", 0.0, 0.0, parameters[0], parameters[1]).ToPost();
			});
		}

		public override string StringFromBuilder()
		{
			string str = this.Name;
			str += this.Report(this.Diameter, ETUnit.LENGTH_SMALL_UNIT);
			str += this.Report(this.NominalDiameter, ETUnit.LENGTH_SMALL_UNIT);
			return str;
		}

		public static string TextHeader()
		{
			return BuildTextHeader("Name", "Diameter", "Nominal Diameter");
		}

		public override void Write(BinaryWriter stream)
		{
			// The version is written before and after the payload, with the base block and then
			// the nominal diameter between, and Read checks both ends.
			stream.Write(CURRENT_VERSION);
			base.Write(stream);
			stream.Write(this.NominalDiameter);
			stream.Write(CURRENT_VERSION);
		}

		public override void Read(BinaryReader stream)
		{
			// There is no legacy branch here, so the rest is read in the current layout whatever
			// cv holds.
			int cv = IXRARIX.Core.Interfaces.ReadFile.CheckVersion(stream, nameof(DB_Post), CURRENT_VERSION);

			base.Read(stream);
			this.NominalDiameter = stream.ReadDouble();

			IXRARIX.Core.Interfaces.ReadFile.DoubleCheckVersion(stream, cv);
		}

		public override XElement Write()
		{
			// Starts from the circle builder's element, so the XML holds its fields plus one
			// NominalDiameter child, which Read parses back.
			XElement xPost = base.Write();
			xPost.Add(new XElement("NominalDiameter", this.NominalDiameter));
			return xPost;
		}

		public override void Read(XElement xPost, bool isCustom, string dbName, string shapeCategory)
		{
			base.Read(xPost, isCustom, dbName, shapeCategory);
			this.NominalDiameter = XML.ParseDouble(xPost, "NominalDiameter");
		}
	}
}
