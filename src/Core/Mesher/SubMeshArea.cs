/*
 * Holds a polygon outline together with the settings of a region embedded in a mesh area, and
 * serves as its own boundary. Every copy goes through the copy constructor, which rebuilds the
 * polygon from the corner points and carries the same settings and material reference.
 */
using System.Collections.Generic;
using IXRARIX.Core.Engineering;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Interfaces;

namespace IXRARIX.Core.Mesher
{
	/// <summary>
	/// A region embedded in a mesh area with its own material, thickness and element size; its
	/// outline is the polygon itself.
	/// </summary>
	public class SubMeshArea : Polygon3D, ISubMeshArea
	{
		public SubMeshArea(IPolygon3D boundary, int ownerID, string name, IMeshMaterial material, double thickness, bool useQuads, double? meshElementMaximumArea)
			: base(boundary.CornerPoints)
		{
			mOwnerID = ownerID;
			mName = name;
			mMaterial = material;
			mThickness = thickness;
			mUseQuads = useQuads;
			mMeshElementMaximumArea = meshElementMaximumArea;
		}

		/// <summary>
		/// The source passes itself as the boundary, so its corner points seed the copy.
		/// </summary>
		public SubMeshArea(SubMeshArea toCopy) : this(toCopy, toCopy.mOwnerID, toCopy.mName, toCopy.mMaterial, toCopy.mThickness, toCopy.mUseQuads, toCopy.mMeshElementMaximumArea)
		{
		}

		public IPolygon3D Boundary => this;
		public int OwnerID => mOwnerID;
		public string Name => mName;
		public IMeshMaterial Material => mMaterial;
		public double Thickness => mThickness;
		public double? MeshElementMaximumArea => mMeshElementMaximumArea;
		public bool UseQuads => mUseQuads;

		/// <summary>
		/// Hides the base Clone so that callers using this type get an ISubMeshArea.
		/// </summary>
		public new ISubMeshArea Clone()
		{
			return new SubMeshArea(this);
		}

		/// <summary>
		/// Overrides Copy so that copying through the base type still keeps the settings.
		/// </summary>
		public override Polygon3D Copy()
		{
			return new SubMeshArea(this);
		}

		public ISubMeshArea CopyAndMove(double dx, double dy)
		{
			var copy = new SubMeshArea(this);
			copy.MoveBy(dx, dy);
			return copy;
		}

		public void MoveBy(double dx, double dy)
		{
			// Only X and Y move; Z stays as it is.
			MoveBy(dx, dy, 0.0);
		}

		readonly int mOwnerID;
		readonly string mName;
		readonly IMeshMaterial mMaterial;
		readonly double mThickness;
		readonly bool mUseQuads;
		readonly double? mMeshElementMaximumArea;
	}
}
