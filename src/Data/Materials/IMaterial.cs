/*
 * Declares the read-only constants every material exposes, with attributes that give each a
 * description, a display symbol and a unit kind with its allowed range; Nu is limited to 0 to 1,
 * and the other three to positive values.
 */
namespace IXRARIX.Data.Materials {
    using System.ComponentModel;

    using IXRARIX.Core.Utility.Reflection;
    using IXRARIX.Core.Units;
    using IXRARIX.Core.Engineering;

    public interface IMaterial : IMeshMaterial {
        [Description(@"Modulus of elasticity")]
        [Units(ETUnit.STRESS_UNIT, ETUnitRange.POSITIVE_VALUE)]
        double E { get; }

        [Description(@"Poisson's ratio")]
        [DisplayName(@"ν")]
        [Units(ETUnit.UNITLESS_UNIT, ETUnitRange.SPECIFIED_RANGE, 0.0, 1.0)]
        double Nu { get; }

        [Description(@"Weight density")]
        [Units(ETUnit.DENSITY_UNIT, ETUnitRange.POSITIVE_VALUE)]
        [DisplayName(@"γ")]
        double Gamma { get; }

        [Description(@"Coefficient of thermal expansion")]
        [Units(ETUnit.THERMAL_COEFFICIENT_UNIT, ETUnitRange.POSITIVE_VALUE)]
        [DisplayName(@"α")]
        double Alpha { get; }

        /// <summary>
        /// True for user-defined materials; Material puts these under a "Custom" path root instead
        /// of "IXRARIX".
        /// </summary>
        bool IsCustom { get; }
    }
}
