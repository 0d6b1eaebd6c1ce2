using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Geometry;
using IXRARIX.Data.Shapes.Database;
using IXRARIX.Data.Shapes.Parametric;
using System.Collections.Generic;
using System.IO;

namespace IXRARIX.Data.Shapes
{
	/// <summary>
	/// Section representing rigid links, always deals the big numbers for various section properties.
	/// Should, in theory, have a custom drawing geometry for the circle in the middle... but that has not been created.
	/// </summary>
	public class RigidLinkSection : ISection
	{
		/// <summary>
		/// Format stamp only; the section carries no data, so the file holds just this value twice.
		/// </summary>
		private const int CURRENT_VERSION = 20140428;

		IShapeGeometry mDrawingGeometry;

		public RigidLinkSection()
		{
			mDrawingGeometry = new CircleShape();
		}

		/// <summary>
		/// A new instance is returned since every rigid link holds the same fixed values.
		/// </summary>
		ISection ISection.CloneIfMutable()
		{
			return new RigidLinkSection();
		}

		public string SectionName { get { return "Rigid Link"; } }

		/// <summary>
		/// All rigid links count as the same shape, since none carry any data.
		/// </summary>
		public bool IsSameShape(ISection shape)
		{
			return (shape is RigidLinkSection);
		}

		ShapeSource ISection.Source { get { return ShapeSource.RigidLink; } }

		/// <summary>
		/// The values are fixed at 1.0E10 so the link acts far stiffer than connected members. Cw
		/// and the shear areas are zero.
		/// </summary>
		public double Area { get { return 1.0E10; } }
		public double I1 { get { return 1.0E10; } }
		public double I2 { get { return 1.0E10; } }
		public double? J { get { return 1.0E10; } }
		public double? Cw { get { return 0; } }
		public double S1Plus { get { return 1.0E10; } }
		public double S1Minus { get { return 1.0E10; } }
		public double S2Plus { get { return 1.0E10; } }
		public double S2Minus { get { return 1.0E10; } }
		public double ShearArea1 { get { return 0; } } // No ShearArea for Rigid Link
		public double ShearArea2 { get { return 0; } }
		public double PrincipalAngle { get { return 0; } }

		public IShapeGeometry DrawingGeometry { get { return mDrawingGeometry; } }

		public int Outlines { get { return 0; } }
		public IEnumerable<IArc2D> Outline(int partNumber) { return null; }
		public IPolygon3D OutlinePolygon(int partNumber) { return null; }

		public int Holes { get { return 0; } }
		public IEnumerable<IArc2D> Hole(int partNumber) { return null; }
		public IPolygon3D HolePolygon(int partNumber) { return null; }

		/// <summary>
		/// Writes the stamp twice with nothing between, matching Read.
		/// </summary>
		public void Write(BinaryWriter stream)
		{
			int checkVersion = CURRENT_VERSION;
			stream.Write(checkVersion);
			// No other data

			stream.Write(checkVersion);
		}

		public void Read(BinaryReader stream)
		{
			int checkVersion = ReadFile.CheckVersion(stream, "RigidLink", CURRENT_VERSION);
			// No other data

			ReadFile.DoubleCheckVersion(stream, checkVersion);
		}
	}
}
