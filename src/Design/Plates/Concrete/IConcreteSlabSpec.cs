/*
 * A concrete slab and wall design code implements this contract. The enums set the exposure,
 * restraint, minimum steel, placement, punching location and spacing-check options. Flexure
 * returns its unity together with flexure details. It takes gamma as a function returning a
 * Return<double> rather than as a value, so an implementation calls it only if it needs it.
 * Punching capacity is split into an inner check and an outer check.
 */
using IXRARIX.Core.Utility;
using IXRARIX.Data.Materials;
using IXRARIX.Design.Results;

namespace IXRARIX.Design.Plates.Concrete
{
	public enum EnvironmentalExposure { None, Normal, Severe }

	public enum EnvironmentalRestraint	{Reduced, Normal, Maximum}

	public enum MinimumSteelOption	{SlabST, Wall, UserSpecifiedRatio, None}

	public enum MinimumSteelPlacement	{AllTop, AllBottom, Split, BothTopBottom}

	public enum PunchingLocation	{Interior, Edge, Corner}

	public enum SpacingCheckOption	{ONEWAYSLAB, WALL, TWOWAYSLAB, NONE}

	public interface IConcreteSlabSpec
	{
		(CheckUnity, FlexureDetails) CheckFlexure(double mu, bool xDirection, double thickness, IXRARIX.Data.Materials.Concrete concrete, ConcreteSlabParameters parameters, bool containsSeismic, System.Func<Return<double>> getGamma);
		CheckUnity CheckMinimumSteel(bool isTop, bool xDirection, double thickness, ConcreteSlabParameters parameters);
		string FlexuralAsMinSpecRef { get; }
		CheckUnity CheckFlexuralMinimumSteel(bool isTop, bool xDirection, double thickness, ConcreteSlabParameters parameters);
		CheckUnity CheckSpacingLimits(bool isTop, bool xDirection, double thickness, ConcreteSlabParameters parameters);
		CheckUnity CheckFlexuralShear(double vu, double mu, bool isXDirection, double thickness, IXRARIX.Data.Materials.Concrete concrete, ConcreteSlabParameters parameters);
		/// <summary>
		/// Nullable, so an implementation can report that it has no area per unit length.
		/// </summary>
		double? AsPerUnitLength_Required(double mu, double d, double fc, double fy);

		SpecCapacity PhiVnPunchingInner(TwoWayShearInput input, TwoWayShearSlab slab, bool isHighSeismic, bool neglectSizeEffect, double Vu);
		/// <summary>
		/// Takes the reinforcement and b0 where the inner check takes a TwoWayShearInput.
		/// </summary>
		SpecCapacity PhiVnPunchingOuter(PunchingReinforcement reinf, TwoWayShearSlab slab, double b0, bool isHighSeismic, bool neglectSizeEffect, double Vu);
	}
}
