/*
 * Describes a planar region to be meshed. It holds an outer boundary, holes and embedded polygons
 * (all managed by the CompoundPolygon base), plus interior constraint points, a material, a
 * thickness, mesher options and a maximum element area. The public transforming methods
 * (LocalClone, CloneAndClean, CopyAndMove, WithoutEmbeds) each build a new instance through the
 * copy constructor and then change only that instance. Clean makes the polygons share vertices by
 * splitting edges at each other's corners. It then folds each constraint point into a polygon
 * edge, keeps it as a separate interior point, or drops it.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using IXRARIX.Core.Engineering;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;

namespace IXRARIX.Core.Mesher
{
	public class MeshArea : CompoundPolygon<SubMeshArea, ISubMeshArea>, IMeshArea
	{
		public int OwnerID => mOwner;
		public string Name => mName;

		private int mOwner;
		private string mName;
		private IMeshMaterial mMaterial;
		private double mThickness;
		private MesherOptions mOptions;
		private double mMeshElementMaximumArea;

		/// <summary>
		/// Extra interior points the mesh must pass through. Every entry is a Point3D owned by this
		/// instance, so it can be moved in place by MoveToLocal and MoveBy.
		/// </summary>
		private List<Point3D> mPointConstraints;

		public double MeshElementMaximumArea
		{
			get { return mMeshElementMaximumArea; }
			set { mMeshElementMaximumArea = value; }
		}

		public IEnumerable<IPoint3D> ConstraintPoints => mPointConstraints;

		/// <summary>
		/// The boundary must not be null. The options start as MesherOptions.Default, and a maximum
		/// element area of 0 is stored as given.
		/// </summary>
		public MeshArea(int ownerID, string name, IPolygon3D boundary, IMeshMaterial material, double thickness) : base(boundary)
		{
			Debugging.AssertObject(boundary, "boundary must be defined");

			mOwner = ownerID;
			mName = name;
			mMaterial = material;
			mThickness = thickness;
			mOptions = MesherOptions.Default;
			mMeshElementMaximumArea = 0;

			mPointConstraints = new List<Point3D>();
		}

		/// <summary>
		/// Builds an area with no owner (-1), an empty name, a placeholder material whose
		/// properties are all 1.0, and a thickness of 1.0.
		/// </summary>
		public MeshArea(IPolygon3D boundary) : this(-1, string.Empty, boundary, new DefaultMaterial(), 1.0)
		{
		}

		/// <summary>
		/// Each constraint point is copied into a new Point3D, so moving points in the copy leaves
		/// this instance's points where they were.
		/// </summary>
		public MeshArea(MeshArea toCopy) : base(toCopy)
		{
			Debugging.AssertObject(toCopy, "instance sent to MeshArea copy constructor");

			mOwner = toCopy.OwnerID;
			mName = toCopy.Name;
			mMaterial = toCopy.Material;
			mThickness = toCopy.Thickness;
			mOptions = toCopy.mOptions;
			mMeshElementMaximumArea = toCopy.MeshElementMaximumArea;
			mPointConstraints = new List<Point3D>();
			foreach (Point3D point in toCopy.mPointConstraints)
			{
				mPointConstraints.Add(new Point3D(point));
			}
		}

		/// <summary>
		/// Runs the full copy first, then replaces only the outer boundary. Holes, embeds and
		/// constraint points still come from toCopy.
		/// </summary>
		public MeshArea(MeshArea toCopy, IPolygon3D newBoundary) : this(toCopy)
		{
			mBoundary = new Polygon3D(newBoundary);
		}

		public static MeshArea FromIMeshArea(IMeshArea iarea)
		{
			return new MeshArea(iarea as MeshArea);
		}
		
		public IMeshArea Clone()
		{
			return new MeshArea(this);
		}

		/// <summary>
		/// Each point is stored as a new Point3D, so later changes to the caller's points do not
		/// reach this area.
		/// </summary>
		public void AddInteriorConstraintPoints(IEnumerable<IPoint3D> points)
		{
			foreach (IPoint3D point in points)
				mPointConstraints.Add(new Point3D(point));
		}

		public MeshArea LocalClone()
		{
			var clone = new MeshArea(this);
			clone.MoveToLocal();
			return clone;
		}

		/// <summary>
		/// Changes this instance in place. The outer boundary, every hole, every embed and every
		/// constraint point are moved into the outer boundary's plane coordinates. The plane is
		/// read once before anything moves, so all parts use the same frame.
		/// </summary>
		public void MoveToLocal()
		{
			var plane = mBoundary.Plane;
			mBoundary.MoveTo(mBoundary.SquashOnPlane(plane));

			for (int i = 0; i < mHoles.Count; i++)
				mHoles[i].MoveTo( mHoles[i].SquashOnPlane(plane) );

			for (int i = 0; i < mEmbeds.Count; i++)
				mEmbeds[i].MoveTo( mEmbeds[i].SquashOnPlane(plane) );

			foreach (Point3D cp in mPointConstraints)
				cp.MoveTo(SquashPoint(cp, plane));
		}

		/// <summary>
		/// The point is converted into the plane's local frame and its Z is set to 0, so a point 2
		/// units off the plane lands on the plane.
		/// </summary>
		private static Point3D SquashPoint(IPoint3D pt, Plane3D plane)
		{
			var local = plane.GlobalToLocal(pt);
			local.Z = 0;
			return local;
		}


		/// <summary>
		/// Cleans a copy and returns it. This instance is left as it was.
		/// </summary>
		public IMeshArea CloneAndClean(double? closeTolerance = null, Action checkCancel = null)
		{
			var clone = new MeshArea(this);
			clone.Clean(closeTolerance, checkCancel);
			return clone;
		}

		/// <summary>
		/// Snapshot of outer area minus hole areas, taken so the final assertion can compare it
		/// with the result.
		/// </summary>
		private void Clean(double? closeTolerance = null, Action checkCancel = null)
		{
			var area0 = mBoundary.Area - mHoles.Sum(h => h.Area);
			
			// Without a callback the check is a no-op. The check runs once per constraint point,
			// not during the edge-splitting pass.
			checkCancel = checkCancel ?? (() => { });

			// An explicit tolerance wins. Otherwise the smallest CloseTolerance among all
			// boundaries is used, so no boundary is matched more loosely than it allows.
			var pointTolerance =
				closeTolerance ?? AllBoundaries.Min(b => b.CloseTolerance);

			// The outer boundary comes first, then the embeds, then the holes.
			var allDivisiblePolygons =
				MoreLinq.cons(mBoundary, mEmbeds.Concat(mHoles)).ToList();

			// Each polygon gets a vertex inserted wherever a corner of any other polygon lies on
			// one of its edges within tolerance. Adjacent parts then share vertices. A polygon is
			// never split at its own corners.
			foreach (var polygon in allDivisiblePolygons)
			{
				foreach (var other in allDivisiblePolygons)
				{
					if (ReferenceEquals(polygon, other))
						continue;

					foreach (var point in other.CornerPoints)
						polygon.SplitEdgeAt(point, pointTolerance);
				}
			}

			// The point list is copied and cleared, so each point is judged again and added back
			// only if it survives.
			var points = mPointConstraints.ToList();
			mPointConstraints.Clear();
			foreach (var point in points)
			{
				checkCancel();

				// A point that lies on an edge becomes a vertex of that polygon and is no longer
				// kept as a constraint. The outer boundary is tried first, then the holes, then
				// the embeds.
				if (UpdateOutSideBoundary(point, pointTolerance)) continue;
				if (UpdateHoleBoundaries(point, pointTolerance)) continue;
				if (UpdateEmbedBoundaries(point, pointTolerance)) continue;

				// A remaining point is kept only if it is inside the boundary, not inside any
				// hole, and not within tolerance of a point already kept. For example, with a
				// tolerance of 0.01, a second point 0.001 away from a kept point is dropped.
				if (mBoundary.IsPointContained(point, true, null) && 
				    !mHoles.Any(h => h.IsPointContained(point, false, null)) &&
				    !mPointConstraints.Any(p => p.IsClose(point, pointTolerance)))
				{
					mPointConstraints.Add(point);
				}
			}
			
			var area = mBoundary.Area - mHoles.Sum(h => h.Area);
			// The net area may differ from the starting value by at most a tenth of it, for
			// example 10 on a starting area of 100.
			Debugging.AssertCondition(area0.EqualsWithTolerance(area, area0 * 0.1),
				"we shouldn't have changed the area by cleaning");
		}

		private bool UpdateOutSideBoundary(IPoint3D point, double tolerance)
		{
			return mBoundary.SplitEdgeAt(point, tolerance);
		}

		private bool UpdateHoleBoundaries(IPoint3D point, double tolerance)
		{
			foreach (var hole in mHoles)
				if (hole.SplitEdgeAt(point, tolerance))
					return true;

			return false;
		}

		private bool UpdateEmbedBoundaries(IPoint3D point, double tolerance)
		{
			foreach (var embed in mEmbeds)
				if (embed.SplitEdgeAt(point, tolerance))
					return true;

			return false;
		}

		public IMeshArea CopyAndMove(double dx, double dy)
		{
			var copy = new MeshArea(this);
			copy.MoveBy(dx, dy);
			return copy;
		}

		/// <summary>
		/// Shifts every part of this instance in the XY plane. Z is left unchanged.
		/// </summary>
		private void MoveBy(double dx, double dy)
		{
			mBoundary.MoveBy(dx,dy, 0.0);

			foreach (var hole in mHoles)
				hole.MoveBy(dx,dy, 0.0);

			foreach (var embed in mEmbeds)
				embed.MoveBy(dx, dy);

			foreach (var point in mPointConstraints)
				point.MoveBy(dx, dy, 0.0);
		}

		public IMeshArea WithoutEmbeds()
		{
			var clone = new MeshArea(this);
			clone.RemoveEmbeds();
			return clone;
		}

		public void SetOptions(MesherOptions options)
		{
			mOptions = options;
		}

		public IMeshMaterial Material
		{
			get { return mMaterial; }
		}

		public double Thickness
		{
			get { return mThickness; }
		}

		public MesherOptions Options
		{
			get { return mOptions; }
		}

		/// <summary>
		/// Placeholder material used by the boundary-only constructor. Every property returns 1.0.
		/// </summary>
		private class DefaultMaterial : IMeshMaterial
		{
			public double E { get { return 1.0; } }
			public double Nu { get { return 1.0; } }
			public double Gamma { get { return 1.0; } }
			public double FyMin { get { return 1.0; } }
		}

		/// <summary>
		/// Lists the corner points of the outer boundary, then the holes, then each embed's
		/// boundary, then the constraint points. The result is built as a new list on each read.
		/// </summary>
		public IEnumerable<IPoint3D> AllPoints
		{
			get
			{
				return mBoundary.CornerPoints
					.Concat(mHoles.SelectMany(h => h.CornerPoints))
					.Concat(mEmbeds.SelectMany(e => e.Boundary.CornerPoints))
					.Concat(mPointConstraints)
					.ToList();
			}
		}

		/// <summary>
		/// Builds a new list on each read: embed boundaries first, then holes, with the outer
		/// boundary last.
		/// </summary>
		public IEnumerable<IPolygon3D> AllBoundaries
		{
			get
			{
				var result = mEmbeds.Select(e => e.Boundary).ToList();
				result.AddRange(mHoles);
				result.Add(mBoundary);
				return result;
			}
		}

		/// <summary>
		/// Outer area minus the hole areas. Embeds are not subtracted.
		/// </summary>
		public double NetArea
		{
			get
			{
				var sum = mBoundary.Area;
				foreach (var hole in mHoles)
				{
					sum -= hole.Area;
				}
				return sum;
			}
		}
	}
}
