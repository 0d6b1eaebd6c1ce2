using IXRARIX.Core.Interfaces;

namespace IXRARIX.Core.Engineering.Results
{
	/// <summary>
	/// The values a plate result location stores; every other plate result is derived from them.
	/// </summary>
	public interface IBasicPlateResultLocation
	{
		/// <summary>
		/// Mid-plane (membrane) stress in the plate's local axes.
		/// </summary>
		double MembraneStress(PlateLocalStress type);
		/// <summary>
		/// Force per unit width in the plate's local axes.
		/// </summary>
		double LocalForce(PlateLocalForce type);
		double GlobalDisplacement(Cartesian dir);
	}

	/// <summary>
	/// A writable plate result location.
	/// </summary>
	public interface ILocationBuilder : IPlateResultLocation
	{
		new double this[PlateLocalForce force] { get; set; }
		double this[PlateLocalStress stress] { get; set; }
		new double BearingPressure { get; set; }
		double DX { get; set; }
		double DY { get; set; }
		double DZ { get; set; }
		/// <summary>
		/// Works out the values derived from the forces once they are all set.
		/// </summary>
		void SetDerivedForces();
		/// <summary>
		/// Works out the values derived from the displacements once they are all set.
		/// </summary>
		void SetDerivedDisplacements();
		IPlateResultLocation ToImmutable();
	}

	/// <summary>
	/// A location builder that stores every derived value, so it can keep extremes and add up
	/// other results.
	/// </summary>
	public interface IAllValuesLocationBuilder : ILocationBuilder
	{
		new double this[PlateLocalStress type, PlatePlane plane] { get; set; }
		new double this[PlateGlobalStress type, PlatePlane plane] { get; set; }
		new double this[PlatePrincipalStress type, PlatePlane plane] { get; set; }
		new double this[PlateGlobalForce force] { get; set; }
		new double this[PlateDisplacement type] { get; set; }
		/// <summary>
		/// Keeps, value by value, the smaller (isMinimum) or larger of this and the other; true
		/// when any value changed.
		/// </summary>
		bool SaveExtremes(IPlateResultLocation other, bool isMinimum);
		void Multipy(double factor);
		void Add(IPlateResultLocation other, double factor = 1.0);
	}
}
