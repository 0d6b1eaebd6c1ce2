/*
 * Holds section properties typed in by the user, with no geometry behind them: outline and hole
 * queries report zero parts, and the drawing comes from Area alone. Properties are free to change
 * through setters, and ValidateProperties reports the first rule broken, or null. Write and Read
 * store every value in one fixed order between version stamps. The nullable J and Cw are written
 * as -1 when absent.
 */
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;
using IXRARIX.Core.Geometry;
using IXRARIX.Data.Shapes.Database;
using System;
using System.Collections.Generic;
using System.IO;

namespace IXRARIX.Data.Shapes
{
	/// <summary>
	/// Custom shape defined only by its section properties, entered by the user.
	/// </summary>
	public class ProjectBlob : ISection
	{
		private const int CURRENT_VERSION = 20140425;

		string mName;
		double mArea;
		double mI1;
		double mI2;
		double? mJ;		// aka Torsional Moment of Inertia
		double? mCw;
		double mS1Plus;	// Table 3-23, Location 3 at x=0
		double mS1Minus;// Table 3-23, Location 1, at x=0
		double mS2Plus;	// Table 3-23, Location 3 at y=0
		double mS2Minus;// Table 3-23, Location 1 at y=0
		double mShearArea1;	// AKA Av
		double mShearArea2;	// AKA Ah
		double mPrincipalAngle;	// AKA geotheta, rad

		/// <summary>
		/// The two constructors share these defaults, and the defaults pass ValidateProperties,
		/// since a null Cw and zero shear areas are allowed.
		/// </summary>
		public ProjectBlob()
		{
			mName = "New Custom Blob";
			mArea = 9;
			mI1 = 6.75;
			mI2 = 6.75;
			mJ = 11.4;
			mCw = null;
			mS1Plus = mS1Minus = 4.5;
			mS2Plus = mS2Minus = 4.5;
			mShearArea1 = 0; mShearArea2 = 0;
			mPrincipalAngle = 0;
		}

		public ProjectBlob(string name)
		{
			mName = name;
			mArea = 9;
			mI1 = 6.75;
			mI2 = 6.75;
			mJ = 11.4;
			mCw = null;
			mS1Plus = mS1Minus = 4.5;
			mS2Plus = mS2Minus = 4.5;
			mShearArea1 = 0; mShearArea2 = 0;
			mPrincipalAngle = 0;
		}

		public ProjectBlob(ProjectBlob toCopy)
		{
			mName = toCopy.mName;
			mArea = toCopy.mArea;
			mI1 = toCopy.mI1;
			mI2 = toCopy.mI2;
			mJ = toCopy.mJ;
			mCw = toCopy.mCw;
			mS1Plus = toCopy.mS1Plus;
			mS1Minus = toCopy.mS1Minus;
			mS2Plus = toCopy.mS2Plus;
			mS2Minus = toCopy.mS2Minus;
			mShearArea1 = toCopy.mShearArea1;
			mShearArea2 = toCopy.mShearArea2;
			mPrincipalAngle = toCopy.mPrincipalAngle;
		}

		/// <summary>
		/// Setters make this object mutable, so callers always get an independent copy.
		/// </summary>
		ISection ISection.CloneIfMutable()
		{
			return new ProjectBlob(this);
		}

		public string SectionName
		{
			get { return mName; }
			set { mName = value; }
		}

		ShapeSource ISection.Source { get { return ShapeSource.CustomBlob; } }

		public double Area
		{
			get { return mArea; }
			set { mArea = value; }
		}

		public double I1
		{
			get { return mI1; }
			set { mI1 = value; }
		}

		public double I2
		{
			get { return mI2; }
			set { mI2 = value; }
		}

		public double? J
		{
			get { return mJ; }
			set { mJ = value; }
		}

		public double? Cw
		{
			get { return mCw; }
			set { mCw = value; }
		}

		public double S1Plus
		{
			get { return mS1Plus; }
			set { mS1Plus = value; }
		}

		public double S1Minus
		{
			get { return mS1Minus; }
			set { mS1Minus = value; }
		}

		public double S2Plus
		{
			get { return mS2Plus; }
			set { mS2Plus = value; }
		}

		public double S2Minus
		{
			get { return mS2Minus; }
			set { mS2Minus = value; }
		}

		public double ShearArea1
		{
			get { return mShearArea1; }
			set { mShearArea1 = value; }
		}

		public double ShearArea2
		{
			get { return mShearArea2; }
			set { mShearArea2 = value; }
		}

		public double PrincipalAngle
		{
			get { return mPrincipalAngle; }
			set { mPrincipalAngle = value; }
		}

		public bool IsSameShape(ISection shape)
		{
			// Only another ProjectBlob can match. Names must be exactly equal, while every numeric
			// value is compared with DoubleUtility tolerance.
			ProjectBlob other = shape as ProjectBlob;
			if (other == null)
				return false;

			if (mName != other.mName)
				return false;
			if (!DoubleUtility.Equals(mArea, other.mArea))
				return false;
			if (!DoubleUtility.Equals(mI1, other.mI1))
				return false;
			if (!DoubleUtility.Equals(mI2, other.mI2))
				return false;
			if (!DoubleUtility.Equals(mS1Plus, other.mS1Plus))
				return false;
			if (!DoubleUtility.Equals(mS1Minus, other.mS1Minus))
				return false;
			if (!DoubleUtility.Equals(mS2Plus, other.mS2Plus))
				return false;
			if (!DoubleUtility.Equals(mS2Minus, other.mS2Minus))
				return false;
			if (!DoubleUtility.Equals(mShearArea1, other.mShearArea1))
				return false;
			if (!DoubleUtility.Equals(mShearArea2, other.mShearArea2))
				return false;
			if (!DoubleUtility.Equals(mPrincipalAngle, other.mPrincipalAngle))
				return false;
			if (!DoubleUtility.Equals(mJ, other.mJ))
				return false;
			if (!DoubleUtility.Equals(mCw, other.mCw))
				return false;

			return true;
		}

		public IShapeGeometry DrawingGeometry
		{
			get
			{
				// Geometry depends only on Area, so two blobs with equal area draw the same.
				return BlobDrawingGeometry.Geometry(Area);
			}
		}

		/// <summary>
		/// No real outline exists, so the part counts are zero and the per-part queries return
		/// null.
		/// </summary>
		public int Outlines { get { return 0; } }
		public IEnumerable<IArc2D> Outline(int partNumber) { return null; }
		public IPolygon3D OutlinePolygon(int partNumber) { return null; }

		public int Holes { get { return 0; } }
		public IEnumerable<IArc2D> Hole(int partNumber) { return null; }
		public IPolygon3D HolePolygon(int partNumber) { return null; }

		public string ValidateProperties()
		{
			// Checks run in order, and the first failure is returned as a message; null means
			// valid.
			if (string.IsNullOrWhiteSpace(mName))
				return "Name cannot be blank.";

			if (mArea <= 0)
				return "Area must be positive.";

			// These values are compared with zero directly, so zero and any negative value
			// fail the "<=" test.
			if (mI1 <= 0)
				return "I1 must be positive.";

			if (mI2 <= 0)
				return "I2 must be positive.";

			// Lifted nullable comparison: a null J gives false here, so a missing J passes; a null
			// Cw passes the next check the same way.
			if (mJ <= 0)
				return "J must be positive.";

			// Tolerance lets tiny negative rounding errors through, and only clearly negative
			// values are rejected.
			if (mCw + DoubleUtility.Tolerance < 0)
				return "Cw cannot be negative.";

			if (mS1Plus <= 0)
				return "S1Plus must be positive.";

			if (mS1Minus <= 0)
				return "S1Minus must be positive.";

			if (mS2Plus <= 0)
				return "S2Plus must be positive.";

			if (mS2Minus <= 0)
				return "S2Minus must be positive.";

			if (mShearArea1 + DoubleUtility.Tolerance < 0)
				return "SA1 cannot be negative.";

			if (mShearArea2 + DoubleUtility.Tolerance < 0)
				return "SA2 cannot be negative.";

			// this seems to pop up sometimes
			if (mI1 + DoubleUtility.Tolerance < mI2)
				return "I1 must be greater than or equal to I2"; 

			return null;
		}

		/// <summary>
		/// Convenience wrapper for callers that need only pass or fail, not the message.
		/// </summary>
		public bool IsValid()
		{
			return ValidateProperties() == null;
		}

		public void Write(BinaryWriter stream)
		{
			int checkVersion = CURRENT_VERSION;
			stream.Write(checkVersion);

			stream.Write(mName);
			stream.Write(mArea);
			stream.Write(mI1);
			stream.Write(mI2);
			// -1 marks a missing value; Read turns exactly -1 back into null, so a stored J or Cw
			// of -1, invalid anyway, reloads as null.
			stream.Write(mJ ?? -1);
			stream.Write(mCw ?? -1);
			stream.Write(mS1Plus);
			stream.Write(mS1Minus);
			stream.Write(mS2Plus);
			stream.Write(mS2Minus);
			stream.Write(mShearArea1);
			stream.Write(mShearArea2);
			stream.Write(mPrincipalAngle);

			stream.Write(checkVersion);
		}

		public void Read(BinaryReader stream)
		{
			// Fields are read in exactly the order Write emits them, between the leading and
			// trailing stamps.
			int checkVersion = ReadFile.CheckVersion(stream, "ProjectBlob", CURRENT_VERSION);

			mName = stream.ReadString();
			mArea = stream.ReadDouble();
			mI1 = stream.ReadDouble();
			mI2 = stream.ReadDouble();
			mJ = stream.ReadDouble(); mJ = (mJ == -1 ? null : mJ);
			mCw = stream.ReadDouble(); mCw = (mCw == -1 ? null : mCw);
			mS1Plus = stream.ReadDouble();
			mS1Minus = stream.ReadDouble();
			mS2Plus = stream.ReadDouble();
			mS2Minus = stream.ReadDouble();
			mShearArea1 = stream.ReadDouble();
			mShearArea2 = stream.ReadDouble();
			mPrincipalAngle = stream.ReadDouble();

			ReadFile.DoubleCheckVersion(stream, checkVersion);
		}
	}
}
