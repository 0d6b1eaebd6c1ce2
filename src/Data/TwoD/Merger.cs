/*
 * Merges the selected areas by joining their outside boundaries. For each selected area, Work
 * finds the first other area left in the working list whose boundary unions with it. It removes
 * that selected area, gives the partner the merged outline and adds any leftover polygons as
 * holes. AreaClipper does the union: it snaps corners to existing vertices, centres both outlines
 * and turns them counter-clockwise, then retries a clipper at growing scales until some result
 * survives the return to global coordinates. Every edit goes into the one tracking change, and
 * work stops at its first error.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Interfaces;
using IXRARIX.Data.Management;

namespace IXRARIX.Data.TwoD
{
	// MoreLinq's MaxBy rather than System.Linq's
	using IXRARIX.Core.Utility;
	public class Merger
	{
		/// <summary>
		/// Both callbacks receive the same change, so the vertices and holes they create land in
		/// the same tracked edit as the removals and modifications.
		/// </summary>
		public static void Merge(IReadOnlyList<IVertex> verts, IReadOnlyList<IArea> areas, double tolerance, Func<IPoint3D, IChange, IVertex> findOrCreateVertex, Action<IPolygon3D, IChange> addHole, ITrackingChange change)
		{
			var worker = new Merger(verts, areas, tolerance, findOrCreateVertex, addHole);
			worker.Work(change);
		}

		private Merger(IReadOnlyList<IVertex> verts, IReadOnlyList<IArea> areas, double tolerance, Func<IPoint3D, IChange, IVertex> findOrCreateVertex, Action<IPolygon3D, IChange> addHole)
		{
			mVertices = verts;
			mAreas = areas;
			mNodalTolerance = tolerance;
			mFindOrCreateVertex = findOrCreateVertex;
			mAddHole = addHole;
		}

		private void Work(ITrackingChange change)
		{
			// The loop walks this fixed snapshot while the list shrinks, so later merges only pair
			// with areas that have not been merged away.
			var todo = mAreas.Where( o => o.IsSelected).ToImmutableList();
			try
			{
				var list = todo.ToList();
				foreach (var b in todo)
				{
					var result = FirstMerge(b, list);
					if (result == null)
						continue;
					// The loop's area is dropped and the partner keeps the merged outline, so the
					// partner can absorb further areas later in the loop.
					Remove(result.A, list, change);
					if (change.HasError)
						return;
					Modify(result.B, result.NewBoundary.CornerPoints,change);
					if (change.HasError)
						return;
					AddHoles(result.Holes, change);
					if (change.HasError)
						return;
				}
			}
			catch
            {
				// Any exception from clipping or editing ends the merge with a message; for
				// selections larger than two, the message suggests selecting fewer areas.
				change.ErrorMsg = todo.Count > 2 ? "Could not merge this group. Try selecting fewer areas." : "Merge failed, try selecting different areas.";
            }
		}

		/// <summary>
		/// Select is lazy, so clipping stops at the first partner that yields a result, taken in
		/// list order.
		/// </summary>
		private Result FirstMerge(IArea a, IEnumerable<IArea> areas) => areas.Where(o => o != a).Select(b => Merge(a, b)).FirstOrDefault(r => r != null);
							

		private void Modify(IArea area, IEnumerable<IPoint3D> newBoundary, ITrackingChange change)
		{
			// Each merged corner becomes a vertex through the callback, so corners already snapped
			// onto existing vertices can map to those vertices.
			area.PrivateProjectModifyBoundary(newBoundary.Select(pt => mFindOrCreateVertex(pt, change)).ToList());

			change.Modify(area as BaseData);

			// The area's validity message becomes the change's error, which Work checks straight
			// after.
			change.ErrorMsg = area.IsValid();
		}

		private void Remove(IArea area, List<IArea> todo, ITrackingChange change)
		{
			todo.Remove(area);
			change.Remove(area as BaseData);
		}

		private void AddHoles(IEnumerable<IPolygon3D> holes, ITrackingChange change)
		{
			foreach (var hole in holes)
			{
				// A leftover polygon that matches an existing area's outline is not added as a
				// hole.
				if (mAreas.Any(o => o.OutsideBoundary.IsSameLocation(hole)))
					continue;
				mAddHole(hole, change);
				if (change.HasError)
					return;
			}
		}

		private class Result
		{
			public Result(IArea a, IArea b, Polygon3D boundary, IEnumerable<Polygon3D> holes)
			{
				mA = a;
				mB = b;
				mNewBoundary = boundary;
				mHoles = holes.ToImmutableArray();
			}

			readonly IArea mA, mB;
			readonly IPolygon3D mNewBoundary;
			readonly IReadOnlyList<IPolygon3D> mHoles;

			public IArea A => mA;
			public IArea B => mB;
			public IPolygon3D NewBoundary => mNewBoundary;
			public IReadOnlyList<IPolygon3D> Holes => mHoles;
		}

		/// <summary>
		/// The largest-area polygon becomes the new outer boundary and every other result becomes a
		/// hole. Null means this pair does not merge.
		/// </summary>
		private Result Merge(IArea a, IArea b)
		{
			var results = AreaClipper.MakeThemMerge(a.OutsideBoundary, b.OutsideBoundary, mVertices, mNodalTolerance);

			if (results is not null && results.Any())
			{
				var boundary = results.MaxBy(r => r.Area);
				return new Result(a, b, boundary, results.Where(r => r != boundary));
			}

			return null;
		}

		class AreaClipper
		{
			public static List<Polygon3D> MakeThemMerge(IPolygon3D polygonA, IPolygon3D polygonB, IEnumerable<IPoint3D> existingVerts, double tolerance)
			{
				var worker = new AreaClipper(polygonA, polygonB, existingVerts, tolerance);
				return worker.MakeThemMerge();
			}

			private AreaClipper(IPolygon3D boundaryA, IPolygon3D boundaryB, IEnumerable<IPoint3D> existingVerts, double tolerance)
			{
				Debugging.AssertObject(boundaryA, "boundaryA sent to the AreaClipper");
				Debugging.AssertObject(boundaryB, "boundaryB sent to the AreaClipper");
				Debugging.AssertObject(existingVerts, "existingVerts sent to the AreaClipper");
				// The tolerance also sets the starting clipper scale, 1 / tolerance, in
				// MinimumScale.
				Debugging.AssertCondition(tolerance > DoubleUtility.Tolerance, "tolerance sent to the AreaClipper is too small");

				mExistingVertices = existingVerts.ToImmutableList();
				mTolerance = tolerance;
				// Snapping happens before the transform, so corners within tolerance of an
				// existing vertex take that vertex's exact position.
				mBoundaryA = SnapPolygon(boundaryA.CornerPoints);
				mBoundaryB = SnapPolygon(boundaryB.CornerPoints);
				mTransform = new Transform(mBoundaryA, mBoundaryB);
			}

			private class Transform
			{
				public Transform(IPolygon3D polygonA, IPolygon3D polygonB)
				{
					Debugging.AssertObject(polygonA, "polygonA sent to Transform");
					Debugging.AssertObject(polygonB, "polygonB sent to Transform");

					mLocalA = new Polygon3D(polygonA);
					mLocalB = new Polygon3D(polygonB);
					// Centring on the mean corner keeps coordinates small. That raises
					// MaximumScale and gives the integer clipper more headroom.
					mTranslation = AveragePoint();

					var delta = -1 * mTranslation;
					Move(mLocalA, delta);
					Move(mLocalB, delta);
					// Both inputs are made counter-clockwise, so the clipper sees the same winding
					// for each.
					CheckBoundaryOrder(mLocalA);
					CheckBoundaryOrder(mLocalB);
				}

				private Vector3D AveragePoint()
				{
					var allPoints = mLocalA.CornerPoints.Concat(mLocalB.CornerPoints).ToList();
					var averageX = allPoints.Average(p => p.X);
					var averageY = allPoints.Average(p => p.Y);
					return new Vector3D { X = averageX, Y = averageY, Z = 0 };
				}

				public IPolygon3D LocalA => mLocalA;
				public IPolygon3D LocalB => mLocalB;

				public Point3D ToGlobal(IPoint3D localPoint) => localPoint.WithAdd(mTranslation);

				readonly Vector3D mTranslation;
				readonly Polygon3D mLocalA, mLocalB;

				static void Move(Polygon3D polygon, IVector3D delta)
				{
					polygon.MoveBy(delta.X, delta.Y, delta.Z);
				}

				static void CheckBoundaryOrder(Polygon3D polygon)
				{
					if (polygon.HasClockwiseOrdering)
						polygon.ReverseCorners();
				}
			}

			private List<Polygon3D> MakeThemMerge()
			{
				foreach (var clipper in Clippers())
				{
					// Scales are tried from smallest upward. A failed clip, or one whose polygons
					// all collapse once restored, moves on to the next scale. The method returns
					// null when every scale fails.
					if (!clipper.Merge(mTransform.LocalA, mTransform.LocalB, out List<Polygon3D> merged, true))
						continue;

					var restored = Restore(merged);
					if (restored.Any())
						return restored;
				}

				return null;
			}

			private IEnumerable<Polygon3DClipper> Clippers()
			{
				var minScale = MinimumScale();
				var maxScale = MaximumScale();

				// The scale grows by 10% per step. For example, a tolerance of 0.001 starts at
				// 1000, then tries 1100, 1210, and so on.
				for (var scale = minScale; scale < maxScale; scale *= 1.1)
				{
					yield return new(null, scale) ;
				}
			}

			private double MaximumScale()
			{
				var points = mTransform.LocalA.CornerPoints.Concat(mTransform.LocalB.CornerPoints);

				var largestDimension = (points.Select(p => p.X).Concat(points.Select(p => p.Y))).Select(p => Math.Abs(p)).Max();
				// This keeps the largest scaled coordinate at 90% of half of Int64.MaxValue. For
				// example, a largest absolute coordinate of 10 gives about 4.15e17.
				return (Int64.MaxValue / 2) / largestDimension * 0.9;
			}

			/// <summary>
			/// A tolerance of 0.001 gives 1000, while any tolerance of 0.01 or more gives 100.
			/// </summary>
			private double MinimumScale() => Math.Max(1 / mTolerance, 100);


			private List<Polygon3D> Restore(IEnumerable<Polygon3D> results)
			{
				return results.Select(result => Restore(result)).Where(result => result != null).ToList();
			}

			private Polygon3D Restore(IPolygon3D local)
			{
				var backInGlobal = local.CornerPoints.Select(mTransform.ToGlobal).ToList();
				// The result is snapped again so merged corners reuse existing vertex positions; a
				// polygon that degenerates comes back null and is filtered out.
				return SnapPolygon(backInGlobal);
			}

			private Polygon3D SnapPolygon(IEnumerable<IPoint3D> poly)
			{
				var points = ChainUtilities.RemoveDuplicatePoints(poly.Select(p => CheckExisting(p)).ToList(), mTolerance);

				// Points still closer than tolerance after duplicates are removed make the polygon
				// unusable, so null is returned.
				if (!IPoint3DExtensions.HasClosePoints(points, mTolerance))
					return Polygon3D.TryConstructPolygon3D(points);

				return null;
			}

			private IPoint3D CheckExisting(IPoint3D pt)
			{
				// The first existing vertex within tolerance replaces the point; otherwise the
				// point is kept.
				return mExistingVertices.FirstAt(pt, mTolerance) ?? pt;
			}

			readonly ImmutableList<IPoint3D> mExistingVertices;
			readonly double mTolerance;
			readonly IPolygon3D mBoundaryA, mBoundaryB;
			readonly Transform mTransform;
		}

		readonly IReadOnlyList<IVertex> mVertices;
		readonly IReadOnlyList<IArea> mAreas;
		readonly double mNodalTolerance;

		readonly Func<IPoint3D, IChange, IVertex> mFindOrCreateVertex;
		readonly Action<IPolygon3D, IChange> mAddHole;
	}
}
