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
		/// <summary>Both bending moments released at the start.</summary>
		Simple_Rigid = Ry1 | Rz1,
		/// <summary>Both bending moments released at the end.</summary>
		Rigid_Simple = Ry2 | Rz2,
		/// <summary>Both bending moments released at both ends.</summary>
		SimpleConnect = Simple_Rigid | Rigid_Simple,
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
		static readonly EndReleases[] mSingleReleases = { EndReleases.Dx1, EndReleases.Dy1, EndReleases.Dz1, EndReleases.Rx1, EndReleases.Ry1, EndReleases.Rz1,
		                                                  EndReleases.Dx2, EndReleases.Dy2, EndReleases.Dz2, EndReleases.Rx2, EndReleases.Ry2, EndReleases.Rz2 };

		/// <summary>
		/// The release of one end (0 = start, 1 = end) in one degree of freedom.
		/// </summary>
		public static EndReleases ReleaseOf(int endIndex, GlobalDOF direction)
		{
			return mSingleReleases[(endIndex == 0 ? 0 : 6) + (int)direction];
		}

		public static bool IsReleased(this EndReleases releases, int endIndex, GlobalDOF direction)
		{
			return (releases & ReleaseOf(endIndex, direction)) != 0;
		}

		/// <summary>
		/// Adds the release to the set.
		/// </summary>
		public static void Release(ref this EndReleases releases, EndReleases release)
		{
			releases |= release;
		}

		/// <summary>
		/// The set with the release taken out (that degree of freedom fixed).
		/// </summary>
		public static EndReleases Fix1(this EndReleases releases, EndReleases release)
		{
			return releases & ~release;
		}

		/// <summary>
		/// The released degrees of freedom by name, e.g. "Ry1, Rz1, Ry2, Rz2"; "(none)" for none.
		/// </summary>
		public static string ToText(this EndReleases releases)
		{
			var names = new List<string>();
			foreach (var r in mSingleReleases)
			{
				if ((releases & r) != 0)
					names.Add(r.ToString());
			}
			return names.Count == 0 ? "(none)" : string.Join(", ", names);
		}

		private static readonly MemberStiffness[] mDirections = { MemberStiffness.Axial, MemberStiffness.Torsion, MemberStiffness.StrongBending, MemberStiffness.WeakBending };

		public static IReadOnlyList<MemberStiffness> Directions
		{
			get { return mDirections; }
		}
	}
}
