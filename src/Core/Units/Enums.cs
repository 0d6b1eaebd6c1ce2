/*
 * Enums for unit handling: whether a unit label is shown, what range a value may take, which part
 * of a unit entry failed, which physical quantity a value measures, and the number format. ETUnit
 * has separate small and large members for area and length. UNITLESS_UNIT is for plain numbers.
 */
namespace IXRARIX.Core.Units
{
    public enum ETShowUnit { NO_UNIT, SHOW_UNIT };

    public enum ETUnitRange
    {
        ANY_VALUE,
        NOT_ZERO_VALUE,
        NOT_NEGATIVE_VALUE,
        POSITIVE_VALUE,
        SPECIFIED_RANGE,
    };

    public enum ETUnitError
    {
        NO_UNIT_ERROR,
        VALUE_UNIT_ERROR,
        LABEL_UNIT_ERROR,
        LIMIT_UNIT_ERROR,
    };

    /// <summary>
    /// Members are numbered from zero in order, so inserting one shifts the value of every later
    /// member wherever those values are stored as integers.
    /// </summary>
    public enum ETUnit {
        ACCELERATION_UNIT,
        ANGLE_UNIT,
        AREA_SMALL_UNIT,
        AREA_LARGE_UNIT,
        DENSITY_UNIT, 
        FORCE_UNIT,
        INERTIA_UNIT,
        LENGTH_SMALL_UNIT,
        LENGTH_LARGE_UNIT, 
        LINEAR_FORCE_UNIT,
        LINEAR_MOMENT_UNIT, 
        MASS_UNIT, 
        MOMENT_UNIT,
        PRESSURE_UNIT, 
        ROTATIONAL_STIFFNESS_UNIT, 
        SECTION_MODULUS_UNIT, 
        STEEL_X2_UNIT, 
        STRESS_UNIT,
        TEMPERATURE_UNIT, 
        TEMPERATURE_GRADIENT_UNIT, 
        THERMAL_COEFFICIENT_UNIT, 
        TIME_UNIT,
        VELOCITY_UNIT,
        VOLUME_UNIT, 
        WARPING_CONSTANT_UNIT,
        UNITLESS_UNIT,
        LINEAR_ROTATIONAL_STIFFNESS_UNIT,
        BENDING_STIFFNESS_UNIT,
        CURVATURE_UNIT
    }

    public enum ETUnitFormat
    {
        NICE_UNIT,
        FIXED_UNIT,
        SCIENTIFIC_UNIT,
    };
}
