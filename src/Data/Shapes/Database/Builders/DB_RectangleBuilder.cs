using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Units;
using IXRARIX.Core.Utility;
using IXRARIX.Data.Shapes.Database;
using IXRARIX.Data.Shapes.Parametric;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace IXRARIX.Data.Shapes.Database.Builders
{
	/// <summary>
	/// Builder for a rectangular catalogue section. Width and depth are entered, while J, Cw and
	/// the two shear areas are either supplied or derived by CalculateProperties.
	/// </summary>
	public class DB_RectangleBuilder : DB_BaseDesignBuilder, IRectangle, ICrossSectionProperties, IAnalysisBlob
	{
		/// <summary>
		/// Written at both the start and end of each binary record. Streams with an older stamp go
		/// through ReadLegacy.
		/// </summary>
		private const int CURRENT_VERSION = 20210318;

		public DB_RectangleBuilder(string name, bool isCustom, string database, string dbCategory, string defaultMaterial, double actualWidth,
			double actualDepth, double j, double? cw, double sa1, double sa2) : base(name, isCustom, database, dbCategory, defaultMaterial)
		{
			Width = actualWidth;
			Depth = actualDepth;
			J = j;
			Cw = cw;
			ShearArea1 = sa1;
			ShearArea2 = sa2;
		}

		/// <summary>
		/// The default is a 2 by 6 nominal (1.5 by 5.5) solid rectangle.
		/// </summary>
		public DB_RectangleBuilder() : this("Rectangle Default", true, "user", "Rectangle", "ASTM A36", 1.5, 5.5, new RectangleShape(5.5, 1.5).J ?? 0, null, 0, 0) { }

		public DB_RectangleBuilder(DB_Rectangle shape) : this(shape.Name, shape.IsCustom, shape.Database, shape.DB_ShapeCategory, shape.DefaultMaterial, shape.Width, shape.Depth, shape.J ?? 0, shape.Cw, shape.ShearArea1, shape.ShearArea2) { }

		/// <summary>
		/// Builds inside TryBuild, so a constructor failure comes back in the Return and is not
		/// thrown. J is passed through CheckJ before it reaches the shape.
		/// </summary>
		public Return<DB_Rectangle> ToRectangle()
		{
			return TryBuild(delegate ()
			{
				return new DB_Rectangle(Name, IsCustom, Database, DbCategory, DefaultMaterial, Width, Depth, CheckJ(J), Cw, ShearArea1, ShearArea2);
			});
		}

		public override Return<DB_Base> ToShape()
		{
			return ToBase<DB_Rectangle>(ToRectangle());
		}

		/// <summary> Actual width of shape, length units. </summary>
		public double Width { get; set; }
		/// <summary> Actual depth of shape, length units. </summary>
		public double Depth { get; set; }
		/// <summary> J of shape, length^4 units. </summary>
		public double? J { get; set; }
		/// <summary> Warping of shape, length^6 units. </summary>
		public double? Cw { get; set; }
		/// <summary> In-plane shear area of shape. </summary>
		public double ShearArea1 { get; set; }
		/// <summary> Out-of-plane shear area of shape. </summary>
		public double ShearArea2 { get; set; }

		/// <summary>
		/// Overwrites J, Cw and both shear areas with values derived from the current width and
		/// depth. Any values typed in or read earlier are lost.
		/// </summary>
		public override string CalculateProperties()
		{
			return TryCalc(delegate()
			{
				// RectangleShape takes depth first and width second. Swapping them would swap the
				// in-plane and out-of-plane results.
				RectangleShape rectangle = new RectangleShape(Depth, Width);
				J = rectangle.J;
				Cw = rectangle.Cw;
				ShearArea1 = rectangle.ShearArea1;
				ShearArea2 = rectangle.ShearArea2;
			});
		}

		#region IRectangle
		/// <summary> DB_Base property: are the width and depth of this database shape equal? </summary>
		[Browsable(false)]
		public bool IsSquare => false;
		/// <summary> DB_Base property: column bending axis inertia of this database shape, length^4 units. </summary>
		[Browsable(false)]
		public double Ix => 0;
		/// <summary> DB_Base property: column transverse inertia of this database shape, length^4 units. </summary>
		[Browsable(false)]
		public double Iy => 0;
		/// <summary> DB_Base property: column bending axis elastic section modulus of this database shape, length^3 units. </summary>
		[Browsable(false)]
		public double Zx => 0;
		/// <summary> DB_Base property: column transverse elastic section modulus of this database shape, length^3 units. </summary>
		[Browsable(false)]
		public double Zy => 0;
		/// <summary> DB_Base property: column local shear center coordinate in Z, length units. </summary>
		[Browsable(false)]
		public double? ShearCenterX => 0;
		/// <summary> DB_Base property: column local shear center coordinate in Y, length units. </summary>
		[Browsable(false)]
		public double? ShearCenterY => 0;
		/// <summary> DB_Base property: column local centroid coordinate in Z, length units. </summary>
		[Browsable(false)]
		public double CentroidX => 0;
		/// <summary> DB_Base property: column local centroid coordinate in Y, length units. </summary>
		[Browsable(false)]
		public double CentroidY => 0;
		/// <summary> DB_Base property: area of cross section, length^2 units. </summary>
		[Browsable(false)]
		public double Area => 0;
		/// <summary> DB_Base property: shape transverse moment of inertia, length^4 units. </summary>
		[Browsable(false)]
		public double I2 => 0;
		/// <summary> DB_Base property: shape principal angle. </summary>
		[Browsable(false)]
		public double PrincipalAngle => 0;
		[Browsable(false)]
		public double? Ro => 0;
		#endregion

		/// <summary>
		/// Parses a line holding a name followed by width, depth, J and Cw, in that order. The
		/// units array sets both how many values are expected and the unit of each one.
		/// </summary>
		public static Return<DB_Rectangle> BuildFromText(string database, string category, string line)
		{
			return TryParse(delegate ()
			{
				ETUnit[] units =
				{
					ETUnit.LENGTH_SMALL_UNIT,
					ETUnit.LENGTH_SMALL_UNIT,
					ETUnit.INERTIA_UNIT,
					ETUnit.WARPING_CONSTANT_UNIT
				};
				Return<List<double>> result = ParametersFromText(line, units.Length, out string name, units);
				if (result.Error != null)
					return result.Error;
				List<double> parameters = result.Item;
				// Text lines carry no shear areas, so both start at zero. Shapes built from text
				// are always marked custom.
				return new DB_RectangleBuilder(name, true, database, category, "Douglas Fir-Larch", parameters[0], parameters[1], parameters[2], parameters[3], 0.0, 0.0).ToRectangle();
			});
		}

		/// <summary>
		/// Field order must match TextHeader so that columns line up.
		/// </summary>
		public override string StringFromBuilder()
		{
			string str = this.Name;
			str += this.Report(this.Width, ETUnit.LENGTH_SMALL_UNIT);
			str += this.Report(this.Depth, ETUnit.LENGTH_SMALL_UNIT);
			str += this.Report(this.J ?? 0.0, ETUnit.INERTIA_UNIT);
            str += this.Report(this.Cw ?? 0.0, ETUnit.WARPING_CONSTANT_UNIT);
			return str;
		}

		public static string TextHeader()
		{
			return BuildTextHeader("Name", "Width", "Depth", "J", "Cw");
		}

		/// <summary>
		/// Field order here must match Read exactly. The version stamp is written before and after
		/// the fields so a reader can detect a misaligned record.
		/// </summary>
		public override void Write(BinaryWriter stream)
		{
			stream.Write(CURRENT_VERSION);
			base.Write(stream);
			stream.Write(Width);
			stream.Write(Depth);
			IXRARIX.Core.Interfaces.ReadFile.WriteNull(J, stream);
			IXRARIX.Core.Interfaces.ReadFile.WriteNull(Cw, stream);
			stream.Write(ShearArea1);
            stream.Write(ShearArea2);
			stream.Write(CURRENT_VERSION);
		}

        public override void Read(BinaryReader stream)
        {
            // Reads the leading stamp. Anything older than CURRENT_VERSION uses the legacy layout.
            int cv = IXRARIX.Core.Interfaces.ReadFile.CheckVersion(stream, nameof(DB_Rectangle), CURRENT_VERSION);

            if (cv < CURRENT_VERSION)
                ReadLegacy(stream);
            else
            {
                base.Read(stream);
                this.Width = stream.ReadDouble();
                this.Depth = stream.ReadDouble();
                this.J = IXRARIX.Core.Interfaces.ReadFile.ReadNullDouble(stream);
                this.Cw = IXRARIX.Core.Interfaces.ReadFile.ReadNullDouble(stream);
                this.ShearArea1 = stream.ReadDouble();
                this.ShearArea2 = stream.ReadDouble();
            }

            // Compares the trailing stamp with the leading one to confirm the whole record was
            // consumed.
            IXRARIX.Core.Interfaces.ReadFile.DoubleCheckVersion(stream, cv);
        }

        /// <summary>
        /// The legacy layout holds all properties in the base block. A serialized RectangleShape
        /// follows that block; it is read only to advance the stream, and its values are discarded.
        /// </summary>
        private void ReadLegacy(BinaryReader stream)
        {
            BaseProps props = ReadLegacyBase(stream);

            this.Width = props.Width;
            this.Depth = props.Depth;
            this.J = props.J;
            this.Cw = props.Cw;
            this.ShearArea1 = props.Sa1;
            this.ShearArea2 = props.Sa2;

            RectangleShape rectangle = new RectangleShape();
            rectangle.Read(stream);
        }

        public override XElement Write()
        {
            XElement xRectangle = new XElement("Shape");
            xRectangle.Add(new XElement("Name", this.Name));
            xRectangle.Add(new XElement("J", this.J));
			xRectangle.Add(new XElement("ShearArea1", this.ShearArea1));
			xRectangle.Add(new XElement("ShearArea2", this.ShearArea2));
            xRectangle.Add(new XElement("Width", this.Width));
            xRectangle.Add(new XElement("Depth", this.Depth));
            // Cw is written only when present. Read turns a missing element back into null.
            if (Cw != null)
            {
                xRectangle.Add(new XElement("Cw", this.Cw));
            }
            xRectangle.Add(new XElement("DefaultMaterial", this.DefaultMaterial));
            return xRectangle;
        }

        public override void Read(XElement xRectangle, bool isCustom, string dbName, string shapeCategory)
        {
            base.Read(xRectangle, isCustom, dbName, shapeCategory);
            this.J = XML.ParseDouble(xRectangle, "J");
			this.Width = XML.ParseDouble(xRectangle, "Width");
			this.Depth = XML.ParseDouble(xRectangle, "Depth");
			this.Cw = XML.ParseNullDouble(xRectangle, "Cw");
			// Older files name the shear areas ShearAreaX and ShearAreaY. When neither name is
			// present, or the value is empty, the shear area becomes zero.
			this.ShearArea1 = xRectangle.Elements("ShearArea1").Any() ? XML.ParseNullDouble(xRectangle, "ShearArea1") ?? 0.0 : XML.ParseNullDouble(xRectangle, "ShearAreaX") ?? 0.0;
			this.ShearArea2 = xRectangle.Elements("ShearArea2").Any() ? XML.ParseNullDouble(xRectangle, "ShearArea2") ?? 0.0 : XML.ParseNullDouble(xRectangle, "ShearAreaY") ?? 0.0;

		}
	}
}
