using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Units;
using IXRARIX.Core.Utility;
using IXRARIX.Data.Shapes.Database;
using IXRARIX.Data.Shapes.Parametric;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Xml.Linq;

namespace IXRARIX.Data.Shapes.Database.Builders
{
	/// <summary>
	/// Pipe builder. Only wall thickness, outer diameter and the shear areas are stored; nothing is
	/// derived from them.
	/// </summary>
	public class DB_PipeBuilder : DB_BaseDesignBuilder, IPipe, ICrossSectionProperties, IAnalysisBlob
	{
		private const int CURRENT_VERSION = 20210318;

		/// <summary>
		/// The default is a pipe with 12.75 outer diameter and 0.349 wall thickness, with zero
		/// shear areas.
		/// </summary>
		public DB_PipeBuilder() : this("Pipe Default", true, "user", "Pipe", "ASTM A53 Grade B", 0.0, 0.0, 0.349, 12.75) { }

		public DB_PipeBuilder(string name, bool isCustom, string database, string dbCategory, string defaultMaterial, double sa1, double sa2,
			double thickness, double outerDiameter) : base(name, isCustom, database, dbCategory, defaultMaterial)
		{
			ShearArea1 = sa1;
			ShearArea2 = sa2;
			Thickness = thickness;
			OuterDiameter = outerDiameter;
		}

		public DB_PipeBuilder(DB_Pipe shape) : this(shape.Name, shape.IsCustom, shape.Database, shape.DB_ShapeCategory, shape.DefaultMaterial, shape.ShearArea1, shape.ShearArea2, shape.Thickness, shape.OuterDiameter) { }

		public Return<DB_Pipe> ToPipe()
		{
			return TryBuild(delegate ()
			{
				return new DB_Pipe(Name, IsCustom, Database, DbCategory,
					DefaultMaterial, ShearArea1, ShearArea2, Thickness, OuterDiameter);
			});
		}

		public override Return<DB_Base> ToShape()
		{
			return ToBase<DB_Pipe>(ToPipe());
		}

		#region Auto-Generated Shape Values
		/// <summary> In-plane shear area of shape. </summary>
		public double ShearArea1 { get; set; }
		/// <summary> Out-of-plane shear area of shape. </summary>
		public double ShearArea2 { get; set; }
		/// <summary> Wall thickness of shape, length units. </summary>
		public double Thickness { get; set; }
		/// <summary> Outer diameter of shape, length units. </summary>
		public double OuterDiameter { get; set; }
		#endregion

		/// <summary>
		/// Returns null because no properties are calculated here. The matching
		/// CalculateFromDimensions option is hidden by Visible.
		/// </summary>
		public override string CalculateProperties()
		{
			return null;
		}

		/// <summary>
		/// Hides the CalculateFromDimensions property. Every other property keeps the base
		/// visibility rule.
		/// </summary>
		public override bool Visible(string propertyName, string categoryName)
		{
            switch (propertyName)
            {
                case "CalculateFromDimensions":
                    return false;
                default:
                    return base.Visible(propertyName, categoryName);
            }
        }

		#region IPipe
		/// <summary> DB_Base property: inner diameter of pipe (Units: Length). </summary>
		[Browsable(false)]
		public double InnerDiameter => 0.0;
		/// <summary> DB_Base property: (Units: Length), used for classifying pipe. </summary>
		[Browsable(false)]
		public double C => 0.0;
		/// <summary> DB_Base property: (Units: Length). </summary>
		[Browsable(false)]
		public double D_t => 0.0;
		/// <summary> DB_Base property: pipe depth (Units: Length). </summary>
		[Browsable(false)]
		public double Depth => 0.0;
		/// <summary> DB_Base property: pipe width (Units: Length). </summary>
		[Browsable(false)]
		public double Width => 0.0;
		/// <summary> DB_Base property: area of cross section, length^2 units. </summary>
		[Browsable(false)]
		public double Area => 0.0;
		/// <summary> DB_Base property: column bending axis inertia of this database shape, length^4 units. </summary>
		[Browsable(false)]
		public double Ix => 0.0;
		/// <summary> DB_Base property: column transverse inertia of this database shape, length^4 units. </summary>
		[Browsable(false)]
		public double Iy => 0.0;
		/// <summary> DB_Base property: column bending axis elastic section modulus of this database shape, length^3 units. </summary>
		[Browsable(false)]
		public double Zx => 0.0;
		/// <summary> DB_Base property: column transverse elastic section modulus of this database shape, length^3 units. </summary>
		[Browsable(false)]
		public double Zy => 0.0;
		/// <summary> DB_Base property: column local shear center coordinate in Z, length units. </summary>
		[Browsable(false)]
		public double? ShearCenterX => 0.0;
		/// <summary> DB_Base property: column local shear center coordinate in Y, length units. </summary>
		[Browsable(false)]
		public double? ShearCenterY => 0.0;
		/// <summary> DB_Base property: column local centroid coordinate in Z, length units. </summary>
		[Browsable(false)]
		public double CentroidX => 0.0;
		/// <summary> DB_Base property: column local centroid coordinate in Y, length units. </summary>
		[Browsable(false)]
		public double CentroidY => 0.0;
		/// <summary> DB_Base property: shape transverse moment of inertia, length^4 units. </summary>
		[Browsable(false)]
		public double I2 => 0.0;
		/// <summary> DB_Base property: shape torsion constant (Units: Length^4). </summary>
		[Browsable(false)]
		public double? J => 0.0;
		/// <summary> DB_Base property: shape warping constant (Units: Length^6). </summary>
		[Browsable(false)]
		public double? Cw => 0.0;
		/// <summary> DB_Base property: shape principal angle. </summary>
		[Browsable(false)]
		public double PrincipalAngle => 0.0;
		[Browsable(false)]
		public double? Ro => 0.0;
		#endregion

		/// <summary>
		/// Expects a name followed by thickness and then outer diameter. Note that the constructor
		/// takes thickness before diameter.
		/// </summary>
		public static Return<DB_Pipe> BuildFromText(string database, string category, string line)
		{
			return TryParse(delegate ()
			{
				Return<List<double>> result = ParametersFromText(line, 2, out string name);
				if (result.Error != null)
					return result.Error;
				List<double> parameters = result.Item;
				// Text lines carry no shear areas, so both start at zero.
				return new DB_PipeBuilder(name, true, database, category, "ASTM A53 Grade B", 0.0, 0.0, parameters[0], parameters[1]).ToPipe();
			});
		}

		public override string StringFromBuilder()
		{
			string str = this.Name;
			str += this.Report(this.Thickness, ETUnit.LENGTH_SMALL_UNIT);
			str += this.Report(this.OuterDiameter, ETUnit.LENGTH_SMALL_UNIT);
			return str;
		}

		public static string TextHeader()
		{
			return BuildTextHeader("Name", "Thickness", "Outer Diameter");
		}

		/// <summary>
		/// Field order must match the current-version branch of Read. The stamps at both ends let
		/// DoubleCheckVersion confirm the record length.
		/// </summary>
		public override void Write(BinaryWriter stream)
		{
			stream.Write(CURRENT_VERSION);
			base.Write(stream);
			stream.Write(ShearArea1);
			stream.Write(ShearArea2);
			stream.Write(Thickness);
			stream.Write(OuterDiameter);
			stream.Write(CURRENT_VERSION);
		}

		public override void Read(BinaryReader stream)
		{
			int cv = IXRARIX.Core.Interfaces.ReadFile.CheckVersion(stream, nameof(DB_Pipe), CURRENT_VERSION);

			// Records older than CURRENT_VERSION keep their dimensions inside a serialized
			// PipeShape and are read through ReadLegacy.
			if (cv < CURRENT_VERSION)
				ReadLegacy(stream);
			else
			{
				base.Read(stream);
				this.ShearArea1 = stream.ReadDouble();
				this.ShearArea2 = stream.ReadDouble();
				this.Thickness = stream.ReadDouble();
				this.OuterDiameter = stream.ReadDouble();
			}

			IXRARIX.Core.Interfaces.ReadFile.DoubleCheckVersion(stream, cv);
		}

		/// <summary>
		/// The shear areas come from the legacy base block. Thickness and outer diameter come from
		/// the PipeShape that follows it, so that block must be read second.
		/// </summary>
		private void ReadLegacy(BinaryReader stream)
		{
			BaseProps props = ReadLegacyBase(stream);

			this.ShearArea1 = props.Sa1;
			this.ShearArea2 = props.Sa2;

			PipeShape pipe = new PipeShape();
			pipe.Read(stream);
			this.Thickness = pipe.Thickness;
			this.OuterDiameter = pipe.OuterDiameter;
		}

		public override XElement Write()
		{
			XElement xPipe = new XElement("Shape");
			xPipe.Add(new XElement("Name", this.Name));
			xPipe.Add(new XElement("ShearArea1", this.ShearArea1));
			xPipe.Add(new XElement("ShearArea2", this.ShearArea2));
			xPipe.Add(new XElement("Thickness", this.Thickness));
			xPipe.Add(new XElement("OuterDiameter", this.OuterDiameter));
			xPipe.Add(new XElement("DefaultMaterial", this.DefaultMaterial));
			return xPipe;
		}

		public override void Read(XElement xPipe, bool isCustom, string dbName, string shapeCategory)
		{
			base.Read(xPipe, isCustom, dbName, shapeCategory);
			this.OuterDiameter = XML.ParseDouble(xPipe, "OuterDiameter");
			this.Thickness = XML.ParseDouble(xPipe, "Thickness");
			// Tries the ShearArea1 and ShearArea2 names first, then the older ShearAreaX and
			// ShearAreaY names, and uses zero if neither is present.
			this.ShearArea1 = XML.ParseNullDouble(xPipe, "ShearArea1") ?? XML.ParseNullDouble(xPipe, "ShearAreaX") ?? 0.0;
			this.ShearArea2 = XML.ParseNullDouble(xPipe, "ShearArea2") ?? XML.ParseNullDouble(xPipe, "ShearAreaY") ?? 0.0;

		}
	}
}
