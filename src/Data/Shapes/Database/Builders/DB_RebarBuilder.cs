/*
 * Builds rebar shapes that are plain circles: every field comes from the circle builder, and
 * ToRebar turns them into a DB_Rebar. Its serialized forms add no data of their own. The binary
 * form only wraps the circle builder's block in a pair of rebar version markers, and the XML form
 * is the base element unchanged.
 */
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Units;
using IXRARIX.Core.Utility;
using IXRARIX.Data.Shapes.Database;
using IXRARIX.Data.Shapes.Parametric;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;

namespace IXRARIX.Data.Shapes.Database.Builders
{
	public class DB_RebarBuilder : DB_CircleBuilder
	{
		private const int CURRENT_VERSION = 20210318;

		public DB_RebarBuilder() : this("Default Rebar", true, "user", "English", "ASTM A615 Grade 60", 0.0, 0.0, 0.5) { }

		public DB_RebarBuilder(string name, bool isCustom, string database, string dbCategory, string defaultMaterial, double sa1, double sa2, double diameter) :
			base(name, isCustom, database, dbCategory, defaultMaterial, sa1, sa2, diameter) { }

		public DB_RebarBuilder(DB_Rebar shape) : base(shape) { }

		public Return<DB_Rebar> ToRebar()
		{
			return TryBuild(delegate ()
			{
				return new DB_Rebar(Name, IsCustom, Database, DbCategory, DefaultMaterial, ShearArea1, ShearArea2, Diameter);
			});
		}

		public override Return<DB_Base> ToShape()
		{
			return ToBase<DB_Rebar>(ToRebar());
		}

		public static Return<DB_Rebar> BuildFromText(string database, string category, string line)
		{
			return TryParse(delegate ()
			{
				// One number is required and becomes the diameter; shear areas start at zero.
				Return<List<double>> result = ParametersFromText(line, 1, out string name);
				if (result.Error != null)
					return result.Error;
				List<double> parameters = result.Item;
				return new DB_RebarBuilder(name, true, database, category, "ASTM A36", 0.0, 0.0, parameters[0]).ToRebar();
			});
		}

		public override void Write(BinaryWriter stream)
		{
			// Read checks the matching version markers around the base block, so Write and Read
			// must keep this order.
			stream.Write(CURRENT_VERSION);
			base.Write(stream);
			stream.Write(CURRENT_VERSION);
		}

		public override void Read(BinaryReader stream)
		{
			// nameof(DB_Rebar) labels the version check. The body is the base layout, with no
			// legacy branch.
			int cv = IXRARIX.Core.Interfaces.ReadFile.CheckVersion(stream, nameof(DB_Rebar), CURRENT_VERSION);

			base.Read(stream);

			IXRARIX.Core.Interfaces.ReadFile.DoubleCheckVersion(stream, cv);
		}

		public override XElement Write()
		{
			XElement xRebar = base.Write();

			return xRebar;
		}

		public override void Read(XElement xRebar, bool isCustom, string dbName, string shapeCategory)
		{
			base.Read(xRebar, isCustom, dbName, shapeCategory);
		}

	}
}
