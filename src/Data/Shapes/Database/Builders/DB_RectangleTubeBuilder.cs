/*
 * Holds the dimensions and section properties of a rectangular tube and turns them into a
 * DB_RectangularTube. It either takes every property as given or computes them from width, depth,
 * wall thickness and corner radii through RolledTubeShape. Text lines carry only the five
 * dimensions and always go through the calculating constructor. Binary and XML input restore the
 * stored properties as they were, nothing recalculated. The binary Write and Read must list fields
 * in the same order, and Read switches to a legacy layout for older version markers.
 */
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Units;
using IXRARIX.Core.Utility;
using System.Collections.Generic;
using System.Xml.Linq;
using IXRARIX.Data.Shapes.Database;
using IXRARIX.Data.Shapes.Parametric;
using System.ComponentModel;
using System.IO;

namespace IXRARIX.Data.Shapes.Database.Builders
{
	public partial class DB_RectangleTubeBuilder : DB_BaseDesignBuilder, IRolledRectangularTube, IRectangularTube, ICrossSectionProperties, IAnalysisBlob
	{
		/// <summary>
		/// Takes every section property as given and calculates nothing, so the values must already
		/// agree with the dimensions. Its j argument is a plain double, so a null J can only be set
		/// afterwards, as the copy constructor does.
		/// </summary>
		public DB_RectangleTubeBuilder(string name, bool isCustom, string database, string dbCategory, string defaultMaterial, double a, double ix, double iy, double j, double sa1, double sa2, double width, double depth, double? cw, double zx, double zy, double thickness, double c, double b_t, double ht_t, double insideFillet, double outsideFillet) : base(name, isCustom, database, dbCategory, defaultMaterial)
		{ Area = a; Ix = ix; Iy = iy; J = j; ShearArea1 = sa1; ShearArea2 = sa2; Width = width; Depth = depth; this.Cw = cw; Zx = zx; Zy = zy; Thickness = thickness; C = c; B_t = b_t; Ht_t = ht_t; InsideFillet = insideFillet; OutsideFillet = outsideFillet; }

		/// <summary>
		/// A tube given by its dimensions; its section properties are calculated from them. The
		/// default is an HSS8X4X.250 (design wall 0.233, inside corner radius t, outside 2t).
		/// </summary>
		public DB_RectangleTubeBuilder(string name, bool isCustom, string database, string dbCategory, string defaultMaterial, double width, double depth, double thickness, double insideFillet, double outsideFillet) : base(name, isCustom, database, dbCategory, defaultMaterial)
		{ Width = width; Depth = depth; Thickness = thickness; InsideFillet = insideFillet; OutsideFillet = outsideFillet; CalculateProperties(); }

		/// <summary>
		/// Width comes before depth in the argument order, so 4 is the width and 8 the depth. The
		/// chained constructor runs CalculateProperties, which is why no property values appear
		/// here.
		/// </summary>
		public DB_RectangleTubeBuilder() : this("HSS8X4X.250", true, "user", "HSS Rectangular", "ASTM A500 Grade B (Fy = 46ksi)", 4, 8, 0.233, 0.233, 0.466) { }

		/// <summary>
		/// The J ?? 0 is needed only because the full constructor takes a plain double; the body
		/// then restores shape.J, so a null J stays null instead of becoming 0. Every other
		/// property is copied as stored, with nothing recalculated.
		/// </summary>
		public DB_RectangleTubeBuilder(DB_RectangularTube shape) : this(shape.Name, shape.IsCustom, shape.Database, shape.DB_ShapeCategory, shape.DefaultMaterial, shape.Area, shape.Ix, shape.Iy, shape.J ?? 0, shape.ShearArea1, shape.ShearArea2,
			shape.Width, shape.Depth, shape.Cw, shape.Zx, shape.Zy, shape.Thickness, shape.C, shape.B_t, shape.Ht_t, shape.InsideFillet, shape.OutsideFillet)
		{ J = shape.J; }

		/// <summary>
		/// Construction is wrapped in TryBuild, whose Return carries either the tube or an error.
		/// The nullable J is handed through CheckJ before it reaches the DB_RectangularTube
		/// constructor.
		/// </summary>
		public Return<DB_RectangularTube> ToRectangularTube() { return TryBuild(() => new DB_RectangularTube(Name, IsCustom, Database, DbCategory, DefaultMaterial, Area, Ix, Iy, CheckJ(J), ShearArea1, ShearArea2, Width, Depth, Cw, Zx, Zy, Thickness, C, B_t, Ht_t, InsideFillet, OutsideFillet)); }

		/// <summary>
		/// Widens the typed result to DB_Base for callers that work with any shape builder.
		/// </summary>
		public override Return<DB_Base> ToShape() { return ToBase<DB_RectangularTube>(ToRectangularTube()); }

		public double Area
		{
			get { return mArea; }
			set { mArea = value; }
		}
		private double mArea;

		public double Ix
		{
			get { return mIx; }
			set { mIx = value; }
		}
		private double mIx;

		public double Iy
		{
			get { return mIy; }
			set { mIy = value; }
		}
		private double mIy;

		/// <summary>
		/// Nullable: null means no value is stored. The binary and XML methods carry that null
		/// through instead of storing 0.
		/// </summary>
		public double? J
		{
			get { return mJ; }
			set { mJ = value; }
		}
		private double? mJ;

		public double ShearArea1
		{
			get { return mShearArea1; }
			set { mShearArea1 = value; }
		}
		private double mShearArea1;

		public double ShearArea2
		{
			get { return mShearArea2; }
			set { mShearArea2 = value; }
		}
		private double mShearArea2;

		public double Width
		{
			get { return mWidth; }
			set { mWidth = value; }
		}
		private double mWidth;

		public double Depth
		{
			get { return mDepth; }
			set { mDepth = value; }
		}
		private double mDepth;

		/// <summary>
		/// Nullable like J; the XML Write leaves the Cw element out entirely when it is null.
		/// </summary>
		public double? Cw
		{
			get { return mCw; }
			set { mCw = value; }
		}
		private double? mCw;


		public double Zx
		{
			get { return mZx; }
			set { mZx = value; }
		}
		private double mZx;

		public double Zy
		{
			get { return mZy; }
			set { mZy = value; }
		}
		private double mZy;

		public double Thickness
		{
			get { return mThickness; }
			set { mThickness = value; }
		}
		private double mThickness;

		public double C
		{
			get { return mC; }
			set { mC = value; }
		}
		private double mC;

		public double B_t
		{
			get { return mB_t; }
			set { mB_t = value; }
		}
		private double mB_t;

		public double Ht_t
		{
			get { return mHt_t; }
			set { mHt_t = value; }
		}
		private double mHt_t;

		public double InsideFillet
		{
			get { return mInsideFillet; }
			set { mInsideFillet = value; }
		}
		private double mInsideFillet;

		public double OutsideFillet
		{
			get { return mOutsideFillet; }
			set { mOutsideFillet = value; }
		}
		private double mOutsideFillet;


		/// <summary>
		/// Passes Depth first, then Width (the reverse of this class's constructors), along with
		/// Thickness and both radii, to RolledTubeShape. Every section property is overwritten with
		/// its results, discarding values entered by hand, while the five inputs stay unchanged.
		/// The returned string comes from TryCalc.
		/// </summary>
		public override string CalculateProperties()
		{
			return TryCalc(() => 
				{
					RolledTubeShape rt = new RolledTubeShape(Depth, Width, Thickness, InsideFillet, OutsideFillet);

					Area = rt.Area;
					Ix = rt.Ix;
					Iy = rt.Iy;
					J = rt.J;
					ShearArea1 = rt.ShearArea1;
					ShearArea2 = rt.ShearArea2;
					Cw = rt.Cw;
					Zx = rt.Zx;
					Zy = rt.Zy;
					C = rt.C;
					B_t = rt.B_t;
					Ht_t = rt.Ht_t;
				});
		}

		/// <summary>
		/// These are fixed zeros for the interface members, hidden from property grids by
		/// Browsable(false). None of them reads the stored fields.
		/// </summary>
		[Browsable(false)] public double? ShearCenterX { get { return 0.0; } }
		[Browsable(false)] public double? ShearCenterY { get { return 0.0; } }
		[Browsable(false)] public double CentroidX { get { return 0.0; } }
		[Browsable(false)] public double CentroidY { get { return 0.0; } }
		[Browsable(false)] public double I2 { get { return 0.0; } }
		/// <summary>
		/// Explicit implementations: reading J or Cw through IAnalysisBlob yields 0.0, even when
		/// the builder's own J or Cw holds a value or null.
		/// </summary>
		[Browsable(false)] double? IAnalysisBlob.J { get { return 0.0; } }
		[Browsable(false)] double? IAnalysisBlob.Cw { get { return 0.0; } }
		[Browsable(false)] public double PrincipalAngle { get { return 0.0; } }
		[Browsable(false)] public double? Ro { get { return 0.0; } }

		/// <summary>
		/// The line must carry a name and five values, parsed with no unit list. They go in order
		/// to width, depth, thickness, inside fillet and outside fillet, matching TextHeader, and
		/// the calculating constructor then derives every property. Text imports are always marked
		/// custom and given the A500 Grade B material.
		/// </summary>
		public static Return<DB_RectangularTube> BuildFromText(string database, string category, string line)
		{
			return TryParse(() =>
			{
				Return<List<double>> decodedValues = ParametersFromText(line, 5, out string name, null);
				// A parse failure is returned as the error instead of building a tube from partial
				// values.
				if(decodedValues.Error != null)
					return decodedValues.Error;
				List<double> values = decodedValues.Item;

				return new DB_RectangleTubeBuilder(name, true, database, category, "ASTM A500 Grade B (Fy = 46ksi)", values[0], values[1], values[2], values[3], values[4]).ToRectangularTube();
			});
		}

		/// <summary>
		/// Writes only the name and the five dimensions, in TextHeader's order. A text round trip
		/// through BuildFromText therefore recomputes the properties rather than keeping stored
		/// ones.
		/// </summary>
		public override string StringFromBuilder() { return Name + Report(Width, ETUnit.LENGTH_SMALL_UNIT) + Report(Depth, ETUnit.LENGTH_SMALL_UNIT) + Report(Thickness, ETUnit.LENGTH_SMALL_UNIT) + Report(InsideFillet, ETUnit.LENGTH_SMALL_UNIT) + Report(OutsideFillet, ETUnit.LENGTH_SMALL_UNIT); }
		public static string TextHeader() { return BuildTextHeader(new string[] { "Name", "Width", "Depth", "Thickness", "Inside Fillet", "Outside Fillet" }); }

		public override void Write(BinaryWriter stream)
		{
			// The same integer marker opens and closes the record, and Read checks both. Any field
			// added here must be added to Read in the same place and order.
			stream.Write(20210318);

			base.Write(stream);
			stream.Write(Area);
			stream.Write(Ix);
			stream.Write(Iy);
			// WriteNull keeps a null J distinct from 0, and ReadNullDouble in Read must meet it at
			// the same position; Cw below works the same way.
			ReadFile.WriteNull(J, stream);
			stream.Write(ShearArea1);
			stream.Write(ShearArea2);
			stream.Write(Width);
			stream.Write(Depth);
			ReadFile.WriteNull(Cw, stream);
			stream.Write(Zx);
			stream.Write(Zy);
			stream.Write(Thickness);
			stream.Write(C);
			stream.Write(B_t);
			stream.Write(Ht_t);
			stream.Write(InsideFillet);
			stream.Write(OutsideFillet);

			stream.Write(20210318);
		}

		public override void Read(BinaryReader stream)
		{
			// A leading marker below the current one sends the stream to ReadLegacy; otherwise
			// fields are read in exactly Write's order. The closing check runs on both paths.
			int version = ReadFile.CheckVersion(stream, nameof(DB_RectangularTube), 20210318);

			if(version < 20210318) ReadLegacy(stream);
			else
			{
				base.Read(stream);
				Area = stream.ReadDouble();
				Ix = stream.ReadDouble();
				Iy = stream.ReadDouble();
				J = ReadFile.ReadNullDouble(stream);
				ShearArea1 = stream.ReadDouble();
				ShearArea2 = stream.ReadDouble();
				Width = stream.ReadDouble();
				Depth = stream.ReadDouble();
				Cw = ReadFile.ReadNullDouble(stream);
				Zx = stream.ReadDouble();
				Zy = stream.ReadDouble();
				Thickness = stream.ReadDouble();
				C = stream.ReadDouble();
				B_t = stream.ReadDouble();
				Ht_t = stream.ReadDouble();
				InsideFillet = stream.ReadDouble();
				OutsideFillet = stream.ReadDouble();
			}

			ReadFile.DoubleCheckVersion(stream, version);
		}

		/// <summary>
		/// Older records hold a base block with the shared properties, then C, B_t and Ht_t, then a
		/// serialized RolledTubeShape from which only thickness and radii are taken. These reads
		/// must stay in this order, and nothing is recalculated.
		/// </summary>
		private void ReadLegacy(BinaryReader stream)
		{
			BaseProps props = ReadLegacyBase(stream);
			Area = props.Area;
			Ix = props.Ix;
			Iy = props.Iy;
			J = props.J;
			ShearArea1 = props.Sa1;
			ShearArea2 = props.Sa2;
			Width = props.Width;
			Depth = props.Depth;
			Cw = props.Cw;
			Zx = props.Zx;
			Zy = props.Zy;

			C = stream.ReadDouble();
			B_t = stream.ReadDouble();
			Ht_t = stream.ReadDouble();

			RolledTubeShape rt = new RolledTubeShape();
			rt.Read(stream);
			Thickness = rt.Thickness;
			InsideFillet = rt.InsideFillet;
			OutsideFillet = rt.OutsideFillet;
		}

		/// <summary>
		/// Builds the element without calling base.Write, so Name and DefaultMaterial are added
		/// here by hand. Cw is left out when null, while J is always written.
		/// </summary>
		public override XElement Write()
		{
			XElement xTube = new XElement("Shape");
			xTube.Add(new XElement("Name", Name));
			xTube.Add(new XElement("A", Area));
			xTube.Add(new XElement("Ix", Ix));
			xTube.Add(new XElement("Iy", Iy));
			xTube.Add(new XElement("J", J));
			xTube.Add(new XElement("ShearArea1", ShearArea1));
			xTube.Add(new XElement("ShearArea2", ShearArea2));
			xTube.Add(new XElement("Width", Width));
			xTube.Add(new XElement("Depth", Depth));
			if(Cw != null) xTube.Add(new XElement("Cw", Cw));
			xTube.Add(new XElement("Zx", Zx));
			xTube.Add(new XElement("Zy", Zy));
			xTube.Add(new XElement("Thickness", Thickness));
			xTube.Add(new XElement("C", C));
			xTube.Add(new XElement("B_t", B_t));
			xTube.Add(new XElement("Ht_t", Ht_t));
			xTube.Add(new XElement("InsideFillet", InsideFillet));
			xTube.Add(new XElement("OutsideFillet", OutsideFillet));
			xTube.Add(new XElement("DefaultMaterial", DefaultMaterial));

			return xTube;
		}

		public override void Read(XElement xTube, bool isCustom, string dbName, string shapeCategory)
		{
			base.Read(xTube, isCustom, dbName, shapeCategory);

			Area = XML.ParseDouble(xTube, "A");
			Ix = XML.ParseDouble(xTube, "Ix");
			Iy = XML.ParseDouble(xTube, "Iy");
			// Read with ParseNullDouble, so a null J, written as an empty element, comes back as null.
			J = XML.ParseNullDouble(xTube, "J");
			// A null from ParseNullDouble becomes 0 here, so a shape without shear area values
			// still loads with zeros.
			ShearArea1 = XML.ParseNullDouble(xTube, "ShearArea1") ?? 0;
			ShearArea2 = XML.ParseNullDouble(xTube, "ShearArea2") ?? 0;
			Width = XML.ParseDouble(xTube, "Width");
			Depth = XML.ParseDouble(xTube, "Depth");
			// Parsed as nullable to match Write, which leaves the Cw element out when Cw is null.
			Cw = XML.ParseNullDouble(xTube, "Cw");
			Zx = XML.ParseDouble(xTube, "Zx");
			Zy = XML.ParseDouble(xTube, "Zy");
			C = XML.ParseDouble(xTube, "C");
			B_t = XML.ParseDouble(xTube, "B_t");
			Ht_t = XML.ParseDouble(xTube, "Ht_t");
			Thickness = XML.ParseDouble(xTube, "Thickness");
			InsideFillet = XML.ParseDouble(xTube, "InsideFillet");
			OutsideFillet = XML.ParseDouble(xTube, "OutsideFillet");
		}
	}
}
