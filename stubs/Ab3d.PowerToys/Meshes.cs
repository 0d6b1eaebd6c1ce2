// Stand-in for Ab3d.PowerToys (Ab3d.Meshes): mesh builders that make plain WPF MeshGeometry3D objects.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace Ab3d.Meshes
{
	public abstract class Mesh3DBase
	{
		private MeshGeometry3D mGeometry;

		public MeshGeometry3D Geometry
		{
			get
			{
				if (mGeometry == null)
				{
					mGeometry = new MeshGeometry3D();
					Build(mGeometry.Positions, mGeometry.Normals, mGeometry.TriangleIndices);
				}
				return mGeometry;
			}
		}

		protected abstract void Build(Point3DCollection positions, Vector3DCollection normals, Int32Collection indices);

		internal static void Axes(Vector3D normal, Vector3D up, out Vector3D x, out Vector3D y)
		{
			normal.Normalize();
			x = Vector3D.CrossProduct(up, normal);
			if (x.Length < 1e-12)
				x = Vector3D.CrossProduct(Math.Abs(normal.X) < 0.9 ? new Vector3D(1, 0, 0) : new Vector3D(0, 1, 0), normal);
			x.Normalize();
			y = Vector3D.CrossProduct(normal, x);
			y.Normalize();
		}

		internal static void Quad(Point3DCollection p, Int32Collection i, Point3D a, Point3D b, Point3D c, Point3D d)
		{
			int s = p.Count;
			p.Add(a); p.Add(b); p.Add(c); p.Add(d);
			i.Add(s); i.Add(s + 1); i.Add(s + 2);
			i.Add(s); i.Add(s + 2); i.Add(s + 3);
		}
	}

	/// <summary>One ring of a lathe: Offset is the fraction of the way from start to end, Radius its radius.</summary>
	public struct LatheSection
	{
		public double Offset;
		public double Radius;
		/// <summary>
		/// IsSmooth is stored but never read, and the lathe fills no Normals, so WPF computes them
		/// itself; in Ab3d.PowerToys this flag sets whether the normals at this ring are shared or
		/// split.
		/// </summary>
		public bool IsSmooth;

		public LatheSection(double offset, double radius, bool isSmooth)
		{
			Offset = offset;
			Radius = radius;
			IsSmooth = isSmooth;
		}
	}

	/// <summary>A body of revolution around the line from start to end.</summary>
	public class LatheMesh3D : Mesh3DBase
	{
		private readonly Point3D mStart;
		private readonly Point3D mEnd;
		private readonly LatheSection[] mSections;
		private readonly int mSegments;
		private readonly bool mStartCap;
		private readonly bool mEndCap;

		/// <summary>
		/// generateTextureCoordinates is ignored, and no TextureCoordinates are written here, while
		/// Ab3d.PowerToys fills them when it is true.
		/// </summary>
		public LatheMesh3D(Point3D start, Point3D end, LatheSection[] sections, int segments,
			bool isStartPositionClosed = false, bool isEndPositionClosed = false, bool generateTextureCoordinates = false)
		{
			mStart = start;
			mEnd = end;
			mSections = sections;
			mSegments = Math.Max(3, segments);
			mStartCap = isStartPositionClosed;
			mEndCap = isEndPositionClosed;
		}

		/// <summary>angleStep is the angle in degrees between two facets.</summary>
		public LatheMesh3D(Point3D start, Point3D end, LatheSection[] sections, double angleStep, bool startCap, bool endCap)
			: this(start, end, sections, (int)Math.Round(360.0 / angleStep), startCap, endCap)
		{
		}

		protected override void Build(Point3DCollection p, Vector3DCollection n, Int32Collection idx)
		{
			var axis = mEnd - mStart;
			if (axis.Length < 1e-12 || mSections == null || mSections.Length == 0)
				return;
			Axes(axis, new Vector3D(0, 0, 1), out var x, out var y);
			var rings = new List<Point3D[]>();
			foreach (var s in mSections)
			{
				var c = mStart + axis * s.Offset;
				var ring = new Point3D[mSegments];
				for (int k = 0; k < mSegments; k++)
				{
					double a = 2 * Math.PI * k / mSegments;
					ring[k] = c + (x * Math.Cos(a) + y * Math.Sin(a)) * s.Radius;
				}
				rings.Add(ring);
			}
			for (int r = 0; r + 1 < rings.Count; r++)
				for (int k = 0; k < mSegments; k++)
				{
					int k1 = (k + 1) % mSegments;
					Quad(p, idx, rings[r][k], rings[r][k1], rings[r + 1][k1], rings[r + 1][k]);
				}
			if (mStartCap)
				Cap(p, idx, mStart + axis * mSections[0].Offset, rings[0], true);
			if (mEndCap)
				Cap(p, idx, mStart + axis * mSections[mSections.Length - 1].Offset, rings[rings.Count - 1], false);
		}

		private static void Cap(Point3DCollection p, Int32Collection idx, Point3D center, Point3D[] ring, bool reverse)
		{
			int c = p.Count;
			p.Add(center);
			foreach (var q in ring)
				p.Add(q);
			for (int k = 0; k < ring.Length; k++)
			{
				int a = c + 1 + k, b = c + 1 + (k + 1) % ring.Length;
				idx.Add(c);
				idx.Add(reverse ? b : a);
				idx.Add(reverse ? a : b);
			}
		}
	}

	/// <summary>An axis-aligned box around center.</summary>
	public class BoxMesh3D : Mesh3DBase
	{
		private readonly Point3D mCenter;
		private readonly Size3D mSize;

		/// <summary>
		/// The segment counts are ignored, so each side is always one quad of two triangles; in
		/// Ab3d.PowerToys the box divides each side into that many segments.
		/// </summary>
		public BoxMesh3D(Point3D centerPosition, Size3D size, int xSegments, int ySegments, int zSegments)
		{
			mCenter = centerPosition;
			mSize = size;
		}

		protected override void Build(Point3DCollection p, Vector3DCollection n, Int32Collection i)
		{
			double x0 = mCenter.X - mSize.X / 2, x1 = mCenter.X + mSize.X / 2;
			double y0 = mCenter.Y - mSize.Y / 2, y1 = mCenter.Y + mSize.Y / 2;
			double z0 = mCenter.Z - mSize.Z / 2, z1 = mCenter.Z + mSize.Z / 2;
			Quad(p, i, new Point3D(x0, y0, z1), new Point3D(x1, y0, z1), new Point3D(x1, y1, z1), new Point3D(x0, y1, z1));
			Quad(p, i, new Point3D(x1, y0, z0), new Point3D(x0, y0, z0), new Point3D(x0, y1, z0), new Point3D(x1, y1, z0));
			Quad(p, i, new Point3D(x0, y0, z0), new Point3D(x1, y0, z0), new Point3D(x1, y0, z1), new Point3D(x0, y0, z1));
			Quad(p, i, new Point3D(x1, y1, z0), new Point3D(x0, y1, z0), new Point3D(x0, y1, z1), new Point3D(x1, y1, z1));
			Quad(p, i, new Point3D(x0, y1, z0), new Point3D(x0, y0, z0), new Point3D(x0, y0, z1), new Point3D(x0, y1, z1));
			Quad(p, i, new Point3D(x1, y0, z0), new Point3D(x1, y1, z0), new Point3D(x1, y1, z1), new Point3D(x1, y0, z1));
		}
	}

	/// <summary>A four-sided pyramid standing on bottomCenter, its tip size.Y above it.</summary>
	public class PyramidMesh3D : Mesh3DBase
	{
		private readonly Point3D mBottom;
		private readonly Size3D mSize;

		public PyramidMesh3D(Point3D bottomCenterPosition, Size3D size)
		{
			mBottom = bottomCenterPosition;
			mSize = size;
		}

		protected override void Build(Point3DCollection p, Vector3DCollection n, Int32Collection i)
		{
			double hx = mSize.X / 2, hz = mSize.Z / 2;
			var top = new Point3D(mBottom.X, mBottom.Y + mSize.Y, mBottom.Z);
			var c = new[]
			{
				new Point3D(mBottom.X - hx, mBottom.Y, mBottom.Z + hz), new Point3D(mBottom.X + hx, mBottom.Y, mBottom.Z + hz),
				new Point3D(mBottom.X + hx, mBottom.Y, mBottom.Z - hz), new Point3D(mBottom.X - hx, mBottom.Y, mBottom.Z - hz)
			};
			for (int k = 0; k < 4; k++)
			{
				int s = p.Count;
				p.Add(c[k]); p.Add(c[(k + 1) % 4]); p.Add(top);
				i.Add(s); i.Add(s + 1); i.Add(s + 2);
			}
			Quad(p, i, c[3], c[2], c[1], c[0]);
		}
	}

	public class SphereMesh3D : Mesh3DBase
	{
		private readonly Point3D mCenter;
		private readonly double mRadius;
		private readonly int mSegments;

		public SphereMesh3D(Point3D centerPosition, double radius, int segments)
		{
			mCenter = centerPosition;
			mRadius = radius;
			mSegments = Math.Max(3, segments);
		}

		protected override void Build(Point3DCollection p, Vector3DCollection n, Int32Collection i)
		{
			int rows = Math.Max(2, mSegments / 2);
			for (int r = 0; r <= rows; r++)
			{
				double t = Math.PI * r / rows;
				for (int k = 0; k <= mSegments; k++)
				{
					double a = 2 * Math.PI * k / mSegments;
					var d = new Vector3D(Math.Sin(t) * Math.Cos(a), Math.Cos(t), Math.Sin(t) * Math.Sin(a));
					p.Add(mCenter + d * mRadius);
					n.Add(d);
				}
			}
			int w = mSegments + 1;
			for (int r = 0; r < rows; r++)
				for (int k = 0; k < mSegments; k++)
				{
					int a = r * w + k, b = a + w;
					i.Add(a); i.Add(a + 1); i.Add(b);
					i.Add(a + 1); i.Add(b + 1); i.Add(b);
				}
		}
	}

	/// <summary>A flat disc of the given radius around center, facing normal.</summary>
	public class CircleMesh3D : Mesh3DBase
	{
		private readonly Point3D mCenter;
		private readonly Vector3D mNormal;
		private readonly Vector3D mUp;
		private readonly double mRadius;
		private readonly int mSegments;

		public CircleMesh3D(Point3D centerPosition, Vector3D normal, Vector3D upDirection, double radius, int segments)
		{
			mCenter = centerPosition;
			mNormal = normal;
			mUp = upDirection;
			mRadius = radius;
			mSegments = Math.Max(3, segments);
		}

		protected override void Build(Point3DCollection p, Vector3DCollection n, Int32Collection i)
		{
			Axes(mNormal, mUp, out var x, out var y);
			p.Add(mCenter);
			for (int k = 0; k < mSegments; k++)
			{
				double a = 2 * Math.PI * k / mSegments;
				p.Add(mCenter + (x * Math.Cos(a) + y * Math.Sin(a)) * mRadius);
			}
			for (int k = 0; k < mSegments; k++)
			{
				i.Add(0); i.Add(1 + k); i.Add(1 + (k + 1) % mSegments);
			}
		}
	}
}
