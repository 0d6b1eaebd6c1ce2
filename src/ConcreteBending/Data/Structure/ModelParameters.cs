/*
 * Provides display names and lazily built member lists for the beam offset, line support, point
 * support and load point enums, plus two slab model data types. MeshSettings holds mesh options
 * with validation, copying and versioned binary serialization. LoadPoint is a shaped point load
 * whose outline is built from its shape, size and rotation angle Theta. Both data types write a
 * version stamp before and after their fields, and Read checks both stamps, so Write and Read must
 * keep the same field order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;
using IXRARIX.Data;
using IXRARIX.Data.Materials;

namespace IXRARIX.ConcreteBending.Data.Structure
{
	public static class ModelEnumns
	{
		#region BeamOffsetTypes

		/// <summary>
		/// Lazy builds the list on the first read of BeamOffsetTypes; every later read returns that
		/// same instance.
		/// </summary>
		private static readonly Lazy<IReadOnlyList<BeamOffset>> mBeamOffsetTypes = EnumHelpers.BuildLazyCollection<BeamOffset>();

		public static IReadOnlyList<BeamOffset> BeamOffsetTypes => mBeamOffsetTypes.Value;

		/// <summary>
		/// Any value other than the three listed throws ArgumentOutOfRangeException, so a new
		/// BeamOffset member needs its own case here.
		/// </summary>
		public static string Name(this BeamOffset offsetType)
		{
			switch (offsetType)
			{
				case BeamOffset.CenteredOnConcreteModel:
					return "Centered";
				case BeamOffset.DropppedBelowConcreteModel:
					return "Top Flush";
				case BeamOffset.RaisedAboveConcreteModel:
					return "Bottom Flush";
				default:
					throw new ArgumentOutOfRangeException(nameof(offsetType), offsetType, null);
			}
		}

		#endregion

		#region LineSupportType

		private static readonly Lazy<IReadOnlyList<LineSupportType>> mSupportTypes = EnumHelpers.BuildLazyCollection<LineSupportType>();

		public static IReadOnlyList<LineSupportType> LineSupportTypes => mSupportTypes.Value;

		/// <summary>
		/// The three known types share GetNiceName for their label, but any other value throws, so
		/// a new member must be added to this case list even if GetNiceName could name it.
		/// </summary>
		public static string Name(this LineSupportType supportType)
		{
			switch (supportType)
			{
				case LineSupportType.Fixed:
				case LineSupportType.Pinned:
				case LineSupportType.Spring:
					return supportType.GetNiceName();
				default:
					throw new ArgumentOutOfRangeException(nameof(supportType), supportType, null);
			}
		}

		#endregion

		#region DataSupport

		private static readonly Lazy<IReadOnlyList<PointSupportShape>> mSupportShapes = EnumHelpers.BuildLazyCollection<PointSupportShape>();

		public static IReadOnlyList<PointSupportShape> SupportShapes => mSupportShapes.Value;

		/// <summary>
		/// Unlisted shapes throw IXRARIXException here rather than the ArgumentOutOfRangeException
		/// used by the first two Name methods.
		/// </summary>
		public static string Name(this PointSupportShape shape)
		{
			switch (shape)
			{
				case PointSupportShape.Square:
					return "Square";
				case PointSupportShape.Rectangle:
					return "Rectangle";
				case PointSupportShape.Circle:
					return "Circle";
				case PointSupportShape.IShape:
					return "I Shape";
				default:
					throw new IXRARIXException("Add a new PointSupportShape?");
			}
		}

		private static readonly Lazy<IReadOnlyList<PointSupportType>> mPointSupportTypes = EnumHelpers.BuildLazyCollection<PointSupportType>();

		public static IReadOnlyList<PointSupportType> PointSupportTypes => mPointSupportTypes.Value;

		public static string Name(this PointSupportType support)
		{
			switch (support)
			{
				case PointSupportType.Fixed:
					return "Fixed";
				case PointSupportType.Free:
					return "Free";
				case PointSupportType.SpecifiedK:
					return "Specified-K";
				default:
					throw new IXRARIXException("Add a new PointSupportStatus?");
			}
		}

		#endregion

		private static readonly Lazy<IReadOnlyList<LoadPointShape>> mLoadPointShapes = EnumHelpers.BuildLazyCollection<LoadPointShape>();

		public static IReadOnlyList<LoadPointShape> LoadPointShapes => mLoadPointShapes.Value;

		public static string Name(this LoadPointShape shape)
		{
			switch (shape)
			{
				case LoadPointShape.Square:
					return "Square";
				case LoadPointShape.Rectangle:
					return "Rectangle";
				case LoadPointShape.Circle:
					return "Circle";
				case LoadPointShape.Octagon:
					return "Octagon";
				default:
					throw new IXRARIXException("Add a new LoadPointShape?");
			}
		}
	}

	/// <summary>
	/// Each property setter calls CheckID before storing its value.
	/// </summary>
	public class MeshSettings : BaseData
	{
		private double mThickness;
		private bool mIncludeSelfWeight;
		private bool mMembraneOnly;
		private bool mOverrideSize;
		private double mMaxElementArea;

		/// <summary>
		/// Defaults are: self weight included, membrane-only off, no size override and a maximum
		/// element area of 10.
		/// </summary>
		public MeshSettings(double thickness) : base("settings")
		{
			mMembraneOnly = false;
			mThickness = thickness;
			mOverrideSize = false;
			mMaxElementArea = 10;
			mIncludeSelfWeight = true;
		}

		public MeshSettings(MeshSettings toCopy) : base(toCopy)
		{
			Copy(toCopy);
		}

		/// <summary>
		/// Returns the message for the first rule that fails, or null when all pass. Thickness must
		/// be strictly positive, but a MaxElementArea of zero passes, because only negative values
		/// fail.
		/// </summary>
		public override string IsValid()
		{
			if (mThickness <= 0)
			{
				return "Mesh Thickness must be greater than zero.";
			}
			if (mMaxElementArea < 0)
			{
				return "Element Area cannot be negative.";
			}
			return null;
		}

		/// <summary>
		/// Assigns the base data first, then the five mesh fields through Copy.
		/// </summary>
		public override void PrivateProjectAssignment(IBaseData idata)
		{
			MeshSettings toCopy = idata as MeshSettings;
			base.PrivateProjectAssignment(toCopy);
			Copy(toCopy);
		}

		#region properties

		public double Thickness
		{
			get
			{
				return mThickness;
			}
			set
			{
				CheckID();
				mThickness = value;
			}
		}

		public bool IncludeSelfWeight
		{
			get
			{
				return mIncludeSelfWeight;
			}
			set
			{
				CheckID();
				mIncludeSelfWeight = value;
			}
		}

		public bool MembraneOnly
		{
			get
			{
				return mMembraneOnly;
			}
			set
			{
				CheckID();
				mMembraneOnly = value;
			}
		}

		public bool OverrideSize
		{
			get
			{
				return mOverrideSize;
			}
			set
			{
				CheckID();
				mOverrideSize = value;
			}
		}

		public double MaxElementArea
		{
			get
			{
				return mMaxElementArea;
			}
			set
			{
				CheckID();
				mMaxElementArea = value;
			}
		}


		#endregion

		#region Serialization

		/// <summary>
		/// The same stamp is written before and after the fields. Adding a field therefore needs a
		/// new stamp value and a matching version branch in Read.
		/// </summary>
		public override void Write(BinaryWriter stream)
		{
			stream.Write(20170622); // version number
			base.Write(stream);
			stream.Write(mThickness);
			stream.Write(mIncludeSelfWeight);
			stream.Write(mMembraneOnly);
			stream.Write(mOverrideSize);
			stream.Write(mMaxElementArea);
			stream.Write(20170622); // version number
		}

		public override void Read(BinaryReader stream, IReadReference project)
		{
			// CheckVersion returns the stored stamp. Files stamped before 20160620 hold an extra
			// material record after the thickness, which is read and discarded so that the later
			// fields line up.
			int currentVersion = ReadFile.CheckVersion(stream, "MeshSettings", 20170622);

			base.Read(stream, project);
			mThickness = stream.ReadDouble();

			if (currentVersion < 20160620)
			{
				MaterialFactory.Read(stream); // F'c FR, fy
			}
			mIncludeSelfWeight = stream.ReadBoolean();
			mMembraneOnly = stream.ReadBoolean();
			mOverrideSize = stream.ReadBoolean();
			mMaxElementArea = stream.ReadDouble();

			// Checks that the trailing stamp matches the leading one, which catches a read that
			// consumed too many or too few bytes.
			ReadFile.DoubleCheckVersion(stream, currentVersion);
		}

		#endregion

		/// <summary>
		/// Copies all five fields, and is shared by the copy constructor and
		/// PrivateProjectAssignment.
		/// </summary>
		private void Copy(MeshSettings toCopy)
		{
			mMembraneOnly = toCopy.mMembraneOnly;
			mThickness = toCopy.mThickness;
			mOverrideSize = toCopy.mOverrideSize;
			mMaxElementArea = toCopy.mMaxElementArea;
			mIncludeSelfWeight = toCopy.mIncludeSelfWeight;
		}
	}

	/// <summary>
	/// Loading point for shell element. Used to create a point load on the slab.
	/// </summary>
	public class LoadPoint : DataPoint<LoadPointShape>
	{
		/// <summary>
		/// This static hook is shared by all load points. CreateVisual calls it only when it is
		/// non-null, so with no factory assigned, no visual is produced.
		/// </summary>
		public static Action<LoadPoint> GraphicsFactory;

		/// <summary>
		/// Parameterless constructor that places a point at the origin, named for use during
		/// deserialization.
		/// </summary>
		public LoadPoint() : base("serialization load point", new Point3D(0, 0, 0))
		{
		}

		public LoadPoint(string name, IPoint3D node)
			: base(name, node)
		{
		}

		public LoadPoint(string name, IPoint3D node, LoadPoint loadPoint)
			: base(name, node, loadPoint)
		{
		}

		public LoadPoint(LoadPoint loadPoint) : base(loadPoint)
		{
		}

		protected override DataPoint<LoadPointShape> Clone()
		{
			return new LoadPoint(this);
		}

		protected override void CreateVisual()
		{
			GraphicsFactory?.Invoke(this);
		}

		public override void PrivateProjectAssignment(IBaseData idata)
		{
			LoadPoint toCopy = idata as LoadPoint;
			base.PrivateProjectAssignment(toCopy);
		}

		public override string ToString()
		{
			// Appends the shape name after the base text.
			return "Load Point " + base.ToString() + " " + this.Shape.ToString();
		}

		#region Serialization

		public override void Write(BinaryWriter stream)
		{
			stream.Write(20170825); // version number

			base.Write(stream);

			stream.Write(20170825); // version number
		}

		/// <summary>
		/// Reads the base fields through the version-aware overload, then skips values that older
		/// files stored after them. A file stamped 20170824 skips one double, while a file stamped
		/// earlier skips a double and then an int32.
		/// </summary>
		public override void Read(BinaryReader stream, IReadReference project)
		{
			int currentVersion = ReadFile.CheckVersion(stream, "LoadPoint", 20170825);

			Read(stream, project, currentVersion);
			if (currentVersion < 20170825)
			{
				stream.ReadDouble();
			}
			if (currentVersion < 20170824)
			{
				stream.ReadInt32();
			}

			ReadFile.DoubleCheckVersion(stream, currentVersion);
		}

		#endregion

		/// <summary>
		/// Builds the outline around the origin rather than (X, Y). A circle uses 25 points and an
		/// octagon uses 8 sides at Radius, both rotated by Theta where the shape takes it. A shape
		/// outside these cases leaves the profile empty before TryConstructPolygon3D is called.
		/// </summary>
		protected override IPolygon3D GetBoundary()
		{
			List<IPoint3D> profile = new List<IPoint3D>();

			double width = this.Width;
			double height = this.Height;
			double radius = this.Radius;

			switch (Shape)
			{
				case LoadPointShape.Circle:
					BoundaryCreator.CreateCircle(Point3D.Origin, radius, ref profile, 25);
					break;
				case LoadPointShape.Rectangle:
					BoundaryCreator.CreateRectangle(Point3D.Origin, width, height, ref profile, Theta);
					break;
				case LoadPointShape.Square:
					BoundaryCreator.CreateSquare(Point3D.Origin, width, ref profile, Theta);
					break;
				case LoadPointShape.Octagon:
					BoundaryCreator.CreatePolygon(Point3D.Origin, radius, 8, ref profile, Theta);
					break;
			}
			return Polygon3D.TryConstructPolygon3D(profile);
		}

		/// <summary>
		/// Grows the outline by dOffset on every side, centred at (X, Y). Radius gains dOffset,
		/// while width and height each gain twice dOffset. For example, a 400 by 300 rectangle with
		/// an offset of 50 becomes 500 by 400. An unlisted shape throws instead of producing an
		/// empty profile.
		/// </summary>
		public override Polygon3D OutlineWithOffset(double dOffset)
		{
			List<IPoint3D> iProfile = new List<IPoint3D>();

			#region Get new polygon3ds

			if (Shape == LoadPointShape.Circle)
			{
				BoundaryCreator.CreateCircle(new Point3D(X, Y), Radius + dOffset, ref iProfile, 25);
			}
			else if (Shape == LoadPointShape.Rectangle)
			{
				BoundaryCreator.CreateRectangle(new Point3D(X, Y), Width + 2.0 * dOffset, Height + 2.0 * dOffset, ref iProfile, Theta);
			}
			else if (Shape == LoadPointShape.Square)
			{
				BoundaryCreator.CreateSquare(new Point3D(X, Y), Width + 2.0 * dOffset, ref iProfile, Theta);
			}
			else if (Shape == LoadPointShape.Octagon)
			{
				BoundaryCreator.CreatePolygon(new Point3D(X, Y), Radius + dOffset, 8, ref iProfile, Theta);
			}
			else
			{
				throw new IXRARIXException("unrecognized ETLoadPointShape");
			}

			#endregion

			// Uses the Polygon3D constructor directly, unlike GetBoundary, which uses
			// TryConstructPolygon3D.
			return new Polygon3D(iProfile);
		}
	}
}
