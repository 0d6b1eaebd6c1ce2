using System;
using IXRARIX.Core.Engineering.Plate;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;

namespace IXRARIX.Core.Engineering.Results
{
	/// <summary>
	/// Derives every plate result from the stored membrane stresses, local forces per unit width
	/// and global displacements. Bending adds 6M/t² to a stress at the top plane (+ local z face)
	/// and takes it off at the bottom. Global values are the local tensors turned by the plate's
	/// transformation T (columns = local axes): S_global = T S_local Tᵀ.
	/// </summary>
	public static class PlateResultLocationExtentions
	{
		#region Forces

		public static double CalcGlobalForce(this IBasicPlateResultLocation location, PlateGlobalForce type, ImmutableTransformation transform)
		{
			switch (type)
			{
			case PlateGlobalForce.ShearX:
			case PlateGlobalForce.ShearY:
			case PlateGlobalForce.ShearZ:
			{
				double qx = location.LocalForce(PlateLocalForce.ShearX);
				double qy = location.LocalForce(PlateLocalForce.ShearY);
				int i = type == PlateGlobalForce.ShearX ? 0 : type == PlateGlobalForce.ShearY ? 1 : 2;
				return transform[i, 0] * qx + transform[i, 1] * qy;
			}
			default:
			{
				var m = ToGlobal(location.LocalForce(PlateLocalForce.MomentX), location.LocalForce(PlateLocalForce.MomentY), location.LocalForce(PlateLocalForce.MomentXY), transform);
				switch (type)
				{
				case PlateGlobalForce.MomentX: return m[0, 0];
				case PlateGlobalForce.MomentY: return m[1, 1];
				case PlateGlobalForce.MomentZ: return m[2, 2];
				case PlateGlobalForce.MomentXY: return m[0, 1];
				}
				throw new IXRARIXException("Add new PlateGlobalForce?");
			}
			}
		}

		#endregion

		#region Local stresses

		/// <summary>
		/// The bending part of a local stress at the top plane: 6M/t² of its moment.
		/// </summary>
		public static double CalcAdditionalBendingStress(IBasicPlateResultLocation location, double thickness, PlateLocalStress type)
		{
			if (DoubleUtility.IsZero(thickness))
				return 0.0;
			double factor = 6.0 / (thickness * thickness);
			switch (type)
			{
			case PlateLocalStress.SigmaX: return factor * location.LocalForce(PlateLocalForce.MomentX);
			case PlateLocalStress.SigmaY: return factor * location.LocalForce(PlateLocalForce.MomentY);
			case PlateLocalStress.TauXY: return factor * location.LocalForce(PlateLocalForce.MomentXY);
			}
			throw new IXRARIXException("Add new PlateLocalStress?");
		}

		public static double CalcLocalStress(IBasicPlateResultLocation location, PlateLocalStress type, PlatePlane plane, double thickness)
		{
			double mid = location.MembraneStress(type);
			switch (plane)
			{
			case PlatePlane.MidPlane: return mid;
			case PlatePlane.TopPlane: return mid + CalcAdditionalBendingStress(location, thickness, type);
			case PlatePlane.BottomPlane: return mid - CalcAdditionalBendingStress(location, thickness, type);
			}
			throw new IXRARIXException("bad plate plane");
		}

		#endregion

		#region Global stresses

		public static double CalcGlobalStress(IBasicPlateResultLocation location, ImmutableTransformation transform, double thickness, PlateGlobalStress type, PlatePlane plane)
		{
			double sx = CalcLocalStress(location, PlateLocalStress.SigmaX, plane, thickness);
			double sy = CalcLocalStress(location, PlateLocalStress.SigmaY, plane, thickness);
			double txy = CalcLocalStress(location, PlateLocalStress.TauXY, plane, thickness);
			return Component(ToGlobal(sx, sy, txy, transform), type);
		}

		/// <summary>
		/// The bending part of a global stress at the top plane.
		/// </summary>
		public static double CalcAdditionalBendingStress(IBasicPlateResultLocation location, ImmutableTransformation transform, double thickness, PlateGlobalStress type)
		{
			double sx = CalcAdditionalBendingStress(location, thickness, PlateLocalStress.SigmaX);
			double sy = CalcAdditionalBendingStress(location, thickness, PlateLocalStress.SigmaY);
			double txy = CalcAdditionalBendingStress(location, thickness, PlateLocalStress.TauXY);
			return Component(ToGlobal(sx, sy, txy, transform), type);
		}

		static double Component(double[,] s, PlateGlobalStress type)
		{
			switch (type)
			{
			case PlateGlobalStress.SigmaX: return s[0, 0];
			case PlateGlobalStress.SigmaY: return s[1, 1];
			case PlateGlobalStress.SigmaZ: return s[2, 2];
			case PlateGlobalStress.TauXY: return s[0, 1];
			case PlateGlobalStress.TauYZ: return s[1, 2];
			case PlateGlobalStress.TauZX: return s[2, 0];
			}
			throw new IXRARIXException("Add new PlateGlobalStress?");
		}

		/// <summary>
		/// T S Tᵀ for the in plane tensor S = [[xx, xy, 0], [xy, yy, 0], [0, 0, 0]].
		/// </summary>
		static double[,] ToGlobal(double xx, double yy, double xy, ImmutableTransformation t)
		{
			var s = new double[,] { { xx, xy, 0 }, { xy, yy, 0 }, { 0, 0, 0 } };
			var result = new double[3, 3];
			for (int i = 0; i < 3; i++)
			{
				for (int j = 0; j < 3; j++)
				{
					double sum = 0.0;
					for (int k = 0; k < 2; k++)
					{
						for (int l = 0; l < 2; l++)
							sum += t[i, k] * s[k, l] * t[j, l];
					}
					result[i, j] = sum;
				}
			}
			return result;
		}

		#endregion

		#region Principal stresses

		/// <summary>
		/// From Mohr's circle: center c = (σx + σy)/2, radius R = √(((σx − σy)/2)² + τ²); the
		/// principal stresses are c ± R, the largest shear R and von Mises √(σ1² − σ1σ2 + σ2²).
		/// </summary>
		public static double CalcPrincipalStress(double sigmaX, double sigmaY, double tauXY, PlatePrincipalStress type)
		{
			double center = (sigmaX + sigmaY) / 2.0;
			double half = (sigmaX - sigmaY) / 2.0;
			double radius = Math.Sqrt(half * half + tauXY * tauXY);
			double s1 = center + radius;
			double s2 = center - radius;
			switch (type)
			{
			case PlatePrincipalStress.MaxPrincipal: return s1;
			case PlatePrincipalStress.MinPrincipal: return s2;
			case PlatePrincipalStress.TauPrincipal: return radius;
			case PlatePrincipalStress.VonMises: return Math.Sqrt(s1 * s1 - s1 * s2 + s2 * s2);
			}
			throw new IXRARIXException("Add new PlatePrincipalStress?");
		}

		public static double CalcPrincipalStress(IBasicPlateResultLocation location, PlatePrincipalStress type, PlatePlane plane, double thickness)
		{
			return CalcPrincipalStress(CalcLocalStress(location, PlateLocalStress.SigmaX, plane, thickness),
			                           CalcLocalStress(location, PlateLocalStress.SigmaY, plane, thickness),
			                           CalcLocalStress(location, PlateLocalStress.TauXY, plane, thickness),
			                           type);
		}

		#endregion

		#region Displacements

		/// <summary>
		/// The displacement along the plate's local z axis.
		/// </summary>
		public static double CalcLocalDisplacement(IBasicPlateResultLocation location, ImmutableTransformation transform)
		{
			return location.GlobalDisplacement(Cartesian.X) * transform[0, 2] +
			       location.GlobalDisplacement(Cartesian.Y) * transform[1, 2] +
			       location.GlobalDisplacement(Cartesian.Z) * transform[2, 2];
		}

		public static double CalcDisplacement(IBasicPlateResultLocation location, PlateDisplacement type, ImmutableTransformation transform)
		{
			switch (type)
			{
			case PlateDisplacement.GlobalX: return location.GlobalDisplacement(Cartesian.X);
			case PlateDisplacement.GlobalY: return location.GlobalDisplacement(Cartesian.Y);
			case PlateDisplacement.GlobalZ: return location.GlobalDisplacement(Cartesian.Z);
			case PlateDisplacement.LocalZ: return CalcLocalDisplacement(location, transform);
			}
			throw new IXRARIXException("Add new PlateDisplacement?");
		}

		#endregion
	}
}
