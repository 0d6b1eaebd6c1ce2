using System;
using IXRARIX.Core.Interfaces;

namespace IXRARIX.Core.Geometry
{
	/// <summary>
	/// A unit quaternion for a rotation given by angles (radians) about the global X, Y and Z
	/// axes, applied in that order.
	/// </summary>
	public class Quaternion
	{
		private readonly double mW, mX, mY, mZ;

		public Quaternion(double rx, double ry, double rz)
		{
			double cx = Math.Cos(rx / 2), sx = Math.Sin(rx / 2);
			double cy = Math.Cos(ry / 2), sy = Math.Sin(ry / 2);
			double cz = Math.Cos(rz / 2), sz = Math.Sin(rz / 2);
			// qz * qy * qx: the X rotation acts first.
			mW = cz * cy * cx + sz * sy * sx;
			mX = cz * cy * sx - sz * sy * cx;
			mY = cz * sy * cx + sz * cy * sx;
			mZ = sz * cy * cx - cz * sy * sx;
		}

		/// <summary>
		/// Rotates the point about the origin.
		/// </summary>
		public Point3D Transform(IPoint3D p)
		{
			// v' = v + 2w(q x v) + 2 q x (q x v), with q the vector part.
			double tx = 2 * (mY * p.Z - mZ * p.Y);
			double ty = 2 * (mZ * p.X - mX * p.Z);
			double tz = 2 * (mX * p.Y - mY * p.X);
			return new Point3D(
				p.X + mW * tx + (mY * tz - mZ * ty),
				p.Y + mW * ty + (mZ * tx - mX * tz),
				p.Z + mW * tz + (mX * ty - mY * tx));
		}
	}
}
