using System;
using System.Collections.Generic;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;

namespace IXRARIX.Core.Engineering
{
	/// <summary>
	/// The six global degrees of freedom; the order (DX..RZ = 0..5) is relied on by index casts.
	/// </summary>
	public enum GlobalDOF
	{
		DX, DY, DZ, RX, RY, RZ
	}

	public enum DOFType
	{
		Translation, Rotation
	}

	/// <summary>
	/// Whether a spring or member acts in both directions or only in tension or compression.
	/// </summary>
	public enum OneWayAction
	{
		Normal, TensionOnly, CompressionOnly
	}

	/// <summary>
	/// Support flags, one bit per global degree of freedom.
	/// </summary>
	[Flags]
	public enum SupportDOFs
	{
		None = 0,
		DX = 1,
		DY = 2,
		DZ = 4,
		RX = 8,
		RY = 16,
		RZ = 32,
		Pinned = DX | DY | DZ,
		Rotation = RX | RY | RZ,
		Fixed = Pinned | Rotation,
	}

	public static class DegreesOfFreedom
	{
		static readonly GlobalDOF[] mDOFs = { GlobalDOF.DX, GlobalDOF.DY, GlobalDOF.DZ, GlobalDOF.RX, GlobalDOF.RY, GlobalDOF.RZ };

		public static IReadOnlyList<GlobalDOF> DOFs
		{
			get { return mDOFs; }
		}

		public static bool IsRotation(this GlobalDOF dof)
		{
			return GetDOFType(dof) == DOFType.Rotation;
		}

		public static DOFType GetDOFType(GlobalDOF dof)
		{
			return dof >= GlobalDOF.RX ? DOFType.Rotation : DOFType.Translation;
		}

		/// <summary>
		/// The axis of a degree of freedom: DX and RX give X, and so on.
		/// </summary>
		public static Cartesian GlobalToCartesian(this GlobalDOF dof)
		{
			return (Cartesian)((int)dof % 3);
		}

		public static GlobalDOF CartesianToGlobalDOF(Cartesian dir)
		{
			return (GlobalDOF)(int)dir;
		}

		public static SupportDOFs GlobalToSupport(GlobalDOF dof)
		{
			return (SupportDOFs)(1 << (int)dof);
		}

		/// <summary>
		/// True when the support fixes, in translation or rotation, every global axis that the
		/// direction has a share of (beyond the tolerance of its unit vector).
		/// </summary>
		public static bool IsSupportedIn(this SupportDOFs support, IVector3D direction, DOFType type, double tolerance)
		{
			double length = Math.Sqrt(direction.X * direction.X + direction.Y * direction.Y + direction.Z * direction.Z);
			double[] shares = { direction.X / length, direction.Y / length, direction.Z / length };
			GlobalDOF first = type == DOFType.Rotation ? GlobalDOF.RX : GlobalDOF.DX;
			for (int i = 0; i < 3; i++)
			{
				if (Math.Abs(shares[i]) > tolerance && (support & GlobalToSupport(first + i)) == 0)
					return false;
			}
			return true;
		}

		/// <summary>
		/// The single degree of freedom of a one-bit support flag.
		/// </summary>
		public static GlobalDOF SupportToGlobal(SupportDOFs support)
		{
			foreach (var dof in mDOFs)
			{
				if (GlobalToSupport(dof) == support)
					return dof;
			}
			throw new IXRARIXException("SupportToGlobal needs a single degree of freedom");
		}

		/// <summary>
		/// Reads "DX", "dz", "Rx" and so on; null when the text names no degree of freedom.
		/// </summary>
		public static GlobalDOF? Parse(string dof)
		{
			GlobalDOF result;
			if (dof != null && Enum.TryParse(dof.Trim(), true, out result) && Enum.IsDefined(typeof(GlobalDOF), result))
				return result;
			return null;
		}
	}
}
