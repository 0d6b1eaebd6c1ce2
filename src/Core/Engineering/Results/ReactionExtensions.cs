using IXRARIX.Core.Engineering.Plate;

namespace IXRARIX.Core.Engineering.Results
{
	public static class ReactionExtensions
	{
		/// <summary>
		/// The support force (or moment) of a node in one global direction.
		/// </summary>
		public static double Force(this INodeResult result, GlobalDOF dof)
		{
			return result.Reaction(dof);
		}

		/// <summary>
		/// The global component of a spring's force: its local force along its direction for a
		/// degree of freedom of the spring's kind, zero for the others.
		/// </summary>
		public static double Force(this ISpringResult result, GlobalDOF dof)
		{
			ISpring s = result.Spring;
			bool isRotation = dof >= GlobalDOF.RX;
			if (isRotation != (s.SpringType == DOFType.Rotation))
				return 0.0;
			switch ((int)dof % 3)
			{
				case 0: return result.LocalForce * s.Direction.X;
				case 1: return result.LocalForce * s.Direction.Y;
				default: return result.LocalForce * s.Direction.Z;
			}
		}

		/// <summary>
		/// The 0-based plate node a corner location stands for; -1 for the centroid.
		/// </summary>
		public static int NodeIndex(this PlanarLocation location)
		{
			return location == PlanarLocation.Centroid ? -1 : (int)location;
		}
	}
}
