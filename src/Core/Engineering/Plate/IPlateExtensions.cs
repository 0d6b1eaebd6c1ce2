using System;
using System.Collections.Generic;
using System.Linq;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;

namespace IXRARIX.Core.Engineering.Plate
{
	public static class IPlateExtensions
	{
		static readonly PlanarLocation[] mTriangleNodes = { PlanarLocation.Node1, PlanarLocation.Node2, PlanarLocation.Node3 };
		static readonly PlanarLocation[] mQuadNodes = { PlanarLocation.Node1, PlanarLocation.Node2, PlanarLocation.Node3, PlanarLocation.Node4 };

		public static ImmutablePlate ToImmutable(this IPlate plate)
		{
			return plate as ImmutablePlate ?? new ImmutablePlate(plate);
		}

		public static int NodeCount(this IPlate plate)
		{
			return plate.CornerPoints.Count;
		}

		public static bool IsATriangle(this IPlate plate)
		{
			return plate.CornerPoints.Count == 3;
		}

		/// <summary>
		/// The node locations of the plate, in node order.
		/// </summary>
		public static IReadOnlyList<PlanarLocation> NodeLocations(this IPlate plate)
		{
			return plate.IsATriangle() ? mTriangleNodes : mQuadNodes;
		}

		/// <summary>
		/// Every location with a result: the nodes and then the centroid.
		/// </summary>
		public static IEnumerable<PlanarLocation> ResultLocations(this IPlate plate)
		{
			return plate.NodeLocations().Concat(new[] { PlanarLocation.Centroid });
		}

		/// <summary>
		/// Zero based node index to its location: 0 is Node1.
		/// </summary>
		public static PlanarLocation Location(this int zeroBasedNode)
		{
			if (zeroBasedNode < 0 || zeroBasedNode > 3)
				throw new ArgumentOutOfRangeException(nameof(zeroBasedNode), zeroBasedNode, "a plate node index must be 0 to 3");
			return (PlanarLocation)zeroBasedNode;
		}

		/// <summary>
		/// The node of the plate nearest to the point.
		/// </summary>
		public static IPoint3D NearestPoint(this IPlate plate, IPoint3D point)
		{
			return plate.NodeLocations().Select(l => plate.Location(l)).OrderBy(n => n.DistanceTo(point)).First();
		}

		public static IPoint3D Location(this IPlate plate, PlanarLocation location)
		{
			if (location == PlanarLocation.Centroid)
				return plate.Centroid;
			if (plate.IsATriangle() && location == PlanarLocation.Node4)
				throw new ArgumentOutOfRangeException(nameof(location), "Can't ask a triangle for its fourth node");
			return plate.CornerPoints[(int)location];
		}

		public static ImmutableTransformation PlanarTransformationMatrix(this IPlate plate)
		{
			var immutable = plate as ImmutablePlate;
			if (immutable != null)
				return immutable.Transform;
			return plate.CornerPoints.PlanarTransformationMatrix(plate.IsATriangle());
		}

		/// <summary>
		/// The local axes of a plate with these nodes, as the columns of the rotation from local to
		/// global. Local z is the normal by the right hand rule over the node order (for a quad,
		/// the cross product of its diagonals); local x runs from node 1 to node 2 for a triangle,
		/// and for a quad from the middle of side 4-1 to the middle of side 2-3; local y = z × x.
		/// </summary>
		public static ImmutableTransformation PlanarTransformationMatrix(this IReadOnlyList<IPoint3D> nodes, bool isATriangle)
		{
			Debugging.AssertCondition(nodes.Count >= 3, "a plate needs at least three nodes");
			Vector3D z;
			Vector3D x;
			if (isATriangle || nodes.Count < 4)
			{
				z = new Vector3D(nodes[1], nodes[0]).Cross(new Vector3D(nodes[2], nodes[0]));
				x = new Vector3D(nodes[1], nodes[0]);
			}
			else
			{
				z = new Vector3D(nodes[2], nodes[0]).Cross(new Vector3D(nodes[3], nodes[1]));
				x = new Vector3D(nodes[1].MidPoint(nodes[2]), nodes[3].MidPoint(nodes[0]));
			}
			z.Normalize();
			// keep only the in plane part of x
			x = x - z.Dot(x) * z;
			x.Normalize();
			var y = z.Cross(x);
			y.Normalize();

			var t = new double[3, 3];
			t[0, 0] = x.X; t[1, 0] = x.Y; t[2, 0] = x.Z;
			t[0, 1] = y.X; t[1, 1] = y.Y; t[2, 1] = y.Z;
			t[0, 2] = z.X; t[1, 2] = z.Y; t[2, 2] = z.Z;
			return new ImmutableTransformation(t);
		}

		/// <summary>
		/// Finds the triangle of nodes holding the point (a quad is split along its 1-3 diagonal)
		/// and its area weights there: the weights add to 1 and give each node's share. False when
		/// the point is off the plate.
		/// </summary>
		public static bool SetupPlateInterpolation(this IPlate plate, double x, double y, double z, out double[] areas, out PlanarLocation[] locations)
		{
			var point = new Point3D(x, y, z);
			var nodes = plate.CornerPoints;
			var triangles = plate.IsATriangle()
				? new[] { new[] { 0, 1, 2 } }
				: new[] { new[] { 0, 1, 2 }, new[] { 0, 2, 3 } };

			var size = new Polygon3D(nodes);
			double tol = Math.Max(size.CloseTolerance * 100.0, 1e-8);

			foreach (var tri in triangles)
			{
				var a = nodes[tri[0]];
				var b = nodes[tri[1]];
				var c = nodes[tri[2]];
				var normal = new Vector3D(b, a).Cross(new Vector3D(c, a));
				double twiceArea = normal.Length;
				if (DoubleUtility.IsZero(twiceArea))
					continue;
				normal.Normalize();
				// off the plane of the plate
				if (Math.Abs(new Vector3D(point, a).Dot(normal)) > tol)
					continue;
				double wa = new Vector3D(b, point).Cross(new Vector3D(c, point)).Dot(normal) / twiceArea;
				double wb = new Vector3D(c, point).Cross(new Vector3D(a, point)).Dot(normal) / twiceArea;
				double wc = 1.0 - wa - wb;
				double wtol = tol / Math.Sqrt(twiceArea);
				if (wa >= -wtol && wb >= -wtol && wc >= -wtol)
				{
					areas = new[] { wa, wb, wc };
					locations = new[] { tri[0].Location(), tri[1].Location(), tri[2].Location() };
					return true;
				}
			}

			areas = null;
			locations = null;
			return false;
		}
	}
}
