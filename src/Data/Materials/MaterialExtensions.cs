/*
 * Adds type tests on IMaterial that report whether a material implements one of four material
 * interfaces; a null material gives false for each.
 */
namespace IXRARIX.Data.Materials
{
	public static class MaterialExtensions
	{
		#region IMaterial extensions

		public static bool IsSteel(this IMaterial mat)
		{
			return mat is ISteel;
		}

		public static bool IsConcrete(this IMaterial mat)
		{
			return mat is IConcrete;
		}

		public static bool IsWood(this IMaterial mat)
		{
			return mat is IWood;
		}

		public static bool IsMasonry(this IMaterial mat)
		{
			return mat is IMasonry;
		}

		#endregion
	}
}
