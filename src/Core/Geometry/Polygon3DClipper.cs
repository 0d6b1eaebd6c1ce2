using System;
using System.Collections.Generic;
using System.Linq;
using Clipper2Lib;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;

namespace IXRARIX.Core.Geometry
{
	public enum ETClipResult
	{
		/// <summary>
		/// The polygons don't overlap, or the second covers the first.
		/// </summary>
		NOT_CLIPPED,
		/// <summary>
		/// The second lies inside the first, so it makes a hole in it.
		/// </summary>
		HOLE,
		/// <summary>
		/// The second cuts part of the first away; the legs are what is left.
		/// </summary>
		CLIPPED,
	}

	/// <summary>
	/// Boolean operations (intersect, subtract, merge) on polygons that lie in one plane, done in
	/// that plane's coordinates by the Clipper2 library on integer coordinates: each coordinate
	/// times the scale, rounded. Results are outlines counterclockwise and holes clockwise (seen
	/// along the plane's normal), back in global coordinates.
	/// </summary>
	public class Polygon3DClipper
	{
		public static readonly Polygon3DClipper Default = new Polygon3DClipper(null, 1e6);

		private readonly Plane3D mPlane;
		private readonly double mScale;

		/// <summary>
		/// The plane to work in (null: the plane of each operation's first polygon) and the
		/// scale from lengths to the integer grid.
		/// </summary>
		public Polygon3DClipper(Plane3D plane, double scale)
		{
			Debugging.AssertCondition(scale > 0, "the clipper scale must be positive");
			mPlane = plane;
			mScale = scale;
		}

		public double Scale => mScale;

		#region Operations

		/// <summary>
		/// The parts of a inside b; false when they share no area.
		/// </summary>
		public bool Intersect(IPolygon3D a, IPolygon3D b, out List<Polygon3D> results)
		{
			results = Execute(ClipType.Intersection, new[] { a }, new[] { b });
			return results != null && results.Count > 0;
		}

		/// <summary>
		/// What is left of a with b taken away (holes clockwise); false when nothing is left.
		/// </summary>
		public bool Subtract(IPolygon3D a, IPolygon3D b, out List<Polygon3D> results)
		{
			results = Execute(ClipType.Difference, new[] { a }, new[] { b });
			return results != null && results.Count > 0;
		}

		/// <summary>
		/// The union of a and b: true when it is one piece, its outline first in the list and,
		/// with includeHoles, the holes inside it after (clockwise).
		/// </summary>
		public bool Merge(IPolygon3D a, IPolygon3D b, out List<Polygon3D> merged, bool includeHoles)
		{
			merged = Execute(ClipType.Union, new[] { a }, new[] { b });
			if (merged == null)
				return false;
			if (!includeHoles)
				merged = merged.Where(p => !IsHole(p)).ToList();
			return merged.Count(p => !IsHole(p)) == 1;
		}

		/// <summary>
		/// True when the polygons share some area.
		/// </summary>
		public bool HaveIntersection(IPolygon3D a, IPolygon3D b)
		{
			var results = Execute(ClipType.Intersection, new[] { a }, new[] { b });
			return results != null && results.Any(p => !IsHole(p) && p.Area > 0);
		}

		/// <summary>
		/// True when the polygons overlap or share part of a side, so that their union is one
		/// piece (what merging them needs).
		/// </summary>
		public bool AppearToIntersect(IPolygon3D a, IPolygon3D b)
		{
			List<Polygon3D> merged;
			return Merge(a, b, out merged, false);
		}

		/// <summary>
		/// True when inner lies within outer; touching the sides counts only with includeSides.
		/// </summary>
		public bool IsPolygonContained(IPolygon3D inner, IPolygon3D outer, bool includeSides)
		{
			var outside = Execute(ClipType.Difference, new[] { inner }, new[] { outer });
			if (outside == null || outside.Any(p => !IsHole(p) && p.Area > AreaTolerance(inner)))
				return false;
			if (includeSides)
				return true;
			return !inner.CornerPoints.Any(c => outer.IsPointOnBoundary(c));
		}

		/// <summary>
		/// What b does to a: a hole when b lies inside a, a clip (legs = a less b) when b covers
		/// part of a, nothing otherwise.
		/// </summary>
		public ETClipResult HoleOrClip(IPolygon3D a, IPolygon3D b, out List<Polygon3D> legs)
		{
			legs = null;
			if (!HaveIntersection(a, b))
				return ETClipResult.NOT_CLIPPED;
			if (IsPolygonContained(b, a, false))
				return ETClipResult.HOLE;
			if (!Subtract(a, b, out legs))
				return ETClipResult.NOT_CLIPPED;
			return ETClipResult.CLIPPED;
		}

		/// <summary>
		/// Each polygon with the holes taken away: the pieces left, each outline paired with the
		/// holes that lie in it; null when the polygons are not in one plane.
		/// </summary>
		public List<Tuple<Polygon3D, List<Polygon3D>>> Subtract(IEnumerable<IPolygon3D> polygons, IEnumerable<IPolygon3D> holes)
		{
			var subjects = polygons.ToList();
			if (!subjects.Any())
				return new List<Tuple<Polygon3D, List<Polygon3D>>>();
			var plane = Canonical(mPlane ?? subjects[0].Plane);
			if (plane == null)
				return null;

			var tree = new PolyTree64();
			var clipper = new Clipper64();
			var subjectPaths = ToPaths(subjects, plane);
			var holePaths = ToPaths(holes, plane);
			if (subjectPaths == null || holePaths == null)
				return null;
			clipper.AddSubject(subjectPaths);
			clipper.AddClip(holePaths);
			if (!clipper.Execute(ClipType.Difference, FillRule.NonZero, tree))
				return null;

			var result = new List<Tuple<Polygon3D, List<Polygon3D>>>();
			Collect(tree, plane, result);
			return result;
		}

		#endregion

		#region Helpers

		private static bool IsHole(Polygon3D p) => p.HasClockwiseOrdering;

		/// <summary>
		/// The same plane with its normal turned the way HasClockwiseOrdering looks (+Z, else +X,
		/// else +Y) and its x axis along the global X (or Y) axis, so that a polygon in the XY
		/// plane keeps its coordinates exactly.
		/// </summary>
		internal static Plane3D Canonical(Plane3D plane)
		{
			if (plane == null)
				return null;
			var n = new Vector3D(plane.Normal, true);
			bool flip = !DoubleUtility.IsZero(n.Z) ? n.Z < 0 : !DoubleUtility.IsZero(n.X) ? n.X < 0 : n.Y < 0;
			if (flip)
				n.Reverse();
			IVector3D axis = Math.Abs(n.X) < 0.9 ? Vector3D.GlobalX : Vector3D.GlobalY;
			var x = new Vector3D(axis) - n.Dot(axis) * n;
			x.Normalize();
			// a point of the plane: D along its own normal
			var point = new Point3D(plane.Normal.X * plane.D, plane.Normal.Y * plane.D, plane.Normal.Z * plane.D);
			return new Plane3D(n, x, point);
		}

		private static double AreaTolerance(IPolygon3D p)
		{
			return Math.Max(p.Area * 1e-9, DoubleUtility.Tolerance);
		}

		private List<Polygon3D> Execute(ClipType type, IEnumerable<IPolygon3D> subjects, IEnumerable<IPolygon3D> clips)
		{
			var first = subjects.First();
			var plane = Canonical(mPlane ?? first.Plane);
			if (plane == null)
				return null;

			var subjectPaths = ToPaths(subjects, plane);
			var clipPaths = ToPaths(clips, plane);
			if (subjectPaths == null || clipPaths == null)
				return null;

			var tree = new PolyTree64();
			var clipper = new Clipper64();
			clipper.AddSubject(subjectPaths);
			clipper.AddClip(clipPaths);
			if (!clipper.Execute(type, FillRule.NonZero, tree))
				return null;

			var pieces = new List<Tuple<Polygon3D, List<Polygon3D>>>();
			Collect(tree, plane, pieces);
			var result = new List<Polygon3D>();
			foreach (var piece in pieces)
			{
				result.Add(piece.Item1);
				result.AddRange(piece.Item2);
			}
			return result;
		}

		/// <summary>
		/// The outlines of the tree with the holes directly inside each; islands inside holes
		/// come as outlines of their own.
		/// </summary>
		private void Collect(PolyPathBase node, Plane3D plane, List<Tuple<Polygon3D, List<Polygon3D>>> result)
		{
			foreach (PolyPath64 outer in node)
			{
				var outline = ToPolygon(outer.Polygon, plane, false);
				var holes = new List<Polygon3D>();
				foreach (PolyPath64 hole in outer)
				{
					holes.Add(ToPolygon(hole.Polygon, plane, true));
					Collect(hole, plane, result);
				}
				if (outline.CornerCount >= 3)
					result.Add(Tuple.Create(outline, holes.Where(h => h.CornerCount >= 3).ToList()));
			}
		}

		/// <summary>
		/// The polygons on the integer grid of the plane; null when one is off the plane.
		/// </summary>
		private Paths64 ToPaths(IEnumerable<IPolygon3D> polygons, Plane3D plane)
		{
			var paths = new Paths64();
			foreach (var polygon in polygons)
			{
				double tolerance = Math.Max(polygon.CloseTolerance * 100.0, 1.0 / mScale);
				var path = new Path64();
				foreach (var corner in polygon.CornerPoints)
				{
					var local = plane.GlobalToLocal(corner);
					if (Math.Abs(local.Z) > tolerance)
						return null;
					path.Add(new Point64(Math.Round(local.X * mScale), Math.Round(local.Y * mScale)));
				}
				paths.Add(path);
			}
			return paths;
		}

		/// <summary>
		/// A path back in global coordinates, counterclockwise for an outline and clockwise for a
		/// hole.
		/// </summary>
		private Polygon3D ToPolygon(Path64 path, Plane3D plane, bool isHole)
		{
			var corners = path.Select(p => (IPoint3D)plane.LocalToGlobal(p.X / mScale, p.Y / mScale)).ToList();
			var polygon = new Polygon3D(corners);
			bool counterClockwise = Clipper.Area(path) > 0;
			if (counterClockwise == isHole)
				polygon.ReverseCorners();
			return polygon;
		}

		#endregion
	}
}
