// Stand-in for Ab3d.PowerToys (Ab3d.Utilities): polygon triangulation and camera angle helpers.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media.Media3D;

namespace Ab3d.Utilities
{
	/// <summary>Ear-clipping triangulation of a simple polygon.</summary>
	public class Triangulator
	{
		private readonly IList<Point> mPositions;

		public Triangulator(IList<Point> positions)
		{
			mPositions = positions;
			double area = 0;
			for (int i = 0; i < positions.Count; i++)
			{
				var a = positions[i];
				var b = positions[(i + 1) % positions.Count];
				area += a.X * b.Y - b.X * a.Y;
			}
			IsClockwise = area < 0;
		}

		public bool IsClockwise { get; private set; }

		/// <summary>Indices into the positions, three per triangle, in the polygon's own winding.</summary>
		public List<int> CreateTriangleIndices()
		{
			var result = new List<int>();
			var left = new List<int>();
			for (int i = 0; i < mPositions.Count; i++)
				left.Add(i);
			double sign = IsClockwise ? -1 : 1;
			int guard = 0;
			while (left.Count > 3 && guard++ < 10000)
			{
				bool clipped = false;
				for (int i = 0; i < left.Count; i++)
				{
					int ia = left[(i + left.Count - 1) % left.Count], ib = left[i], ic = left[(i + 1) % left.Count];
					Point a = mPositions[ia], b = mPositions[ib], c = mPositions[ic];
					if (sign * Cross(a, b, c) <= 0)
						continue;
					bool inside = false;
					foreach (int j in left)
						if (j != ia && j != ib && j != ic && InTriangle(mPositions[j], a, b, c, sign))
						{
							inside = true;
							break;
						}
					if (inside)
						continue;
					result.Add(ia); result.Add(ib); result.Add(ic);
					left.RemoveAt(i);
					clipped = true;
					break;
				}
				if (!clipped)
					break;
			}
			if (left.Count == 3)
			{
				result.Add(left[0]); result.Add(left[1]); result.Add(left[2]);
			}
			return result;
		}

		private static double Cross(Point a, Point b, Point c)
		{
			return (b.X - a.X) * (c.Y - a.Y) - (b.Y - a.Y) * (c.X - a.X);
		}

		private static bool InTriangle(Point p, Point a, Point b, Point c, double sign)
		{
			return sign * Cross(a, b, p) >= 0 && sign * Cross(b, c, p) >= 0 && sign * Cross(c, a, p) >= 0;
		}
	}

	/// <summary>Keeps screen-space lines at their pixel widths; the stand-in's lines have no geometry to refresh.</summary>
	public class LinesUpdater
	{
		public static LinesUpdater Instance { get; } = new LinesUpdater();

		public void Refresh(bool forceUpdate)
		{
		}
	}

	/// <summary>
	/// Camera angles in degrees. With all three zero the camera looks along -Z with +Y up; bank turns
	/// around the look direction, then attitude around X, then heading around Y.
	/// </summary>
	public static class CameraUtils
	{
		public static Matrix3D RotationMatrix(double heading, double attitude, double bank)
		{
			var m = Matrix3D.Identity;
			m.Rotate(new Quaternion(new Vector3D(0, 0, 1), bank));
			m.Rotate(new Quaternion(new Vector3D(1, 0, 0), attitude));
			m.Rotate(new Quaternion(new Vector3D(0, 1, 0), heading));
			return m;
		}

		public static void CalculateCameraAngles(Vector3D lookDirection, Vector3D upDirection, out double heading, out double attitude, out double bank)
		{
			lookDirection.Normalize();
			upDirection.Normalize();
			heading = Math.Atan2(-lookDirection.X, -lookDirection.Z) * 180.0 / Math.PI;
			attitude = Math.Asin(Math.Max(-1.0, Math.Min(1.0, lookDirection.Y))) * 180.0 / Math.PI;
			var m = RotationMatrix(heading, attitude, 0);
			var up0 = m.Transform(new Vector3D(0, 1, 0));
			var right0 = m.Transform(new Vector3D(1, 0, 0));
			bank = Math.Atan2(-Vector3D.DotProduct(upDirection, right0), Vector3D.DotProduct(upDirection, up0)) * 180.0 / Math.PI;
		}
	}
}
