/*
 * Shared comparer: two Materials are equal when they are the same reference or IsSameMaterial
 * accepts them; hashes use ShortName.
 */
using System.Collections.Generic;

namespace IXRARIX.Data.Materials
{
	public class EqualMaterials : IEqualityComparer<Material>
	{
		static EqualMaterials()
		{
			mInstance = new EqualMaterials();
		}

		private EqualMaterials()
		{

		}

		public static EqualMaterials Instance { get { return mInstance; } }

		#region IEqualityComparer<Material> Members

		public bool Equals(Material x, Material y)
		{
			if (ReferenceEquals(x, y))
				return true;
			// Two nulls already returned true above, so here a single null means unequal.
			if (x==null||y==null)
				return false;

			return x.IsSameMaterial(y);
		}

		public int GetHashCode(Material obj)
		{
			if (obj == null)
				return 0;
			return obj.ShortName.GetHashCode();
		}

		#endregion

		private static readonly EqualMaterials mInstance;
	}
}
