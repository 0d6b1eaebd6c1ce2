using System;
using System.Collections.Generic;

namespace IXRARIX.Core.Engineering
{
	/// <summary>
	/// Member end releases, one bit per local degree of freedom at each end (1 = start, 2 = end).
	/// </summary>
	[Flags]
	public enum EndReleases
	{
		None = 0,
		Dx1 = 1,
		Dy1 = 2,
		Dz1 = 4,
		Rx1 = 8,
		Ry1 = 16,
		Rz1 = 32,
		Dx2 = 64,
		Dy2 = 128,
		Dz2 = 256,
		Rx2 = 512,
		Ry2 = 1024,
		Rz2 = 2048,
	}

	/// <summary>
	/// The member stiffness terms that can be scaled by a factor.
	/// </summary>
	public enum MemberStiffness
	{
		Axial,
		Torsion,
		StrongBending,
		WeakBending,
	}

	public static class MemberEnums
	{
		private static readonly MemberStiffness[] mDirections = { MemberStiffness.Axial, MemberStiffness.Torsion, MemberStiffness.StrongBending, MemberStiffness.WeakBending };

		public static IReadOnlyList<MemberStiffness> Directions
		{
			get { return mDirections; }
		}
	}
}
