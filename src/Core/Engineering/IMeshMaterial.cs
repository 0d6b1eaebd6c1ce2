namespace IXRARIX.Core.Engineering
{
	/// <summary>
	/// The elastic properties that meshing and analysis need from a material.
	/// </summary>
	public interface IMeshMaterial
	{
		/// <summary>
		/// Modulus of elasticity.
		/// </summary>
		double E { get; }
		/// <summary>
		/// Poisson's ratio.
		/// </summary>
		double Nu { get; }
		/// <summary>
		/// Weight density.
		/// </summary>
		double Gamma { get; }
	}
}
