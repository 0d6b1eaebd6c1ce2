/*
 * Aluminum material contract that adds alloy, temper, product and strength properties to the
 * shared material, mesh and yield interfaces. The attributes attach metadata to each property: a
 * description, sometimes a display name, and a unit kind with its allowed range.
 */
namespace IXRARIX.Data.Materials {
    using System.ComponentModel;

    using IXRARIX.Core.Engineering;
    using IXRARIX.Core.Utility.Reflection;
    using IXRARIX.Core.Units;

    public interface IAluminum : IMaterial, IMeshMaterial, IYield {
        string Alloy { get; }

        [Description("Used to make the artifically aged distinction \n(e.g. \"T\" tempers)")]
        string Temper { get; }

        /// <summary>
        /// This is a regular, non-verbatim string, so each \n becomes a line break between the
        /// listed product codes.
        /// </summary>
        [Description("Valid material applications: \nB = bar \nDT = drawn tube \nE = extrusion \nP = pipe \nPL = plate \nR = rod \nS = sheet")]
        string Product { get; }

        [Description(@"Tensile yield strength")]
        [Units(ETUnit.STRESS_UNIT, ETUnitRange.POSITIVE_VALUE)]
        double Fty { get; }

        [Description(@"Tensile ultimate strength")]
        [Units(ETUnit.STRESS_UNIT, ETUnitRange.POSITIVE_VALUE)]
        double Ftu { get; }

        /// <summary>
        /// The weld-affected strengths use NOT_NEGATIVE_VALUE, while the base strengths use
        /// POSITIVE_VALUE, so zero is allowed here but not for Fty, Ftu, Fsu or Fcy.
        /// </summary>
        [Description(@"Tensile ultimate strength of weld-affected zones")]
        [Units(ETUnit.STRESS_UNIT, ETUnitRange.NOT_NEGATIVE_VALUE)]
        double Ftuw { get; }

        [Description(@"Tensile yield strength of weld-affected zones")]
        [Units(ETUnit.STRESS_UNIT, ETUnitRange.NOT_NEGATIVE_VALUE)]
        double Ftyw { get; }

        [Description(@"Shear ultimate strength")]
        [Units(ETUnit.STRESS_UNIT, ETUnitRange.POSITIVE_VALUE)]
        double Fsu { get; }

        [Description(@"Shear ultimate strength of weld-affected zones")]
        [Units(ETUnit.STRESS_UNIT, ETUnitRange.NOT_NEGATIVE_VALUE)]
        double Fsuw { get; }

        [Description(@"Compressive yield strength")]
        [Units(ETUnit.STRESS_UNIT, ETUnitRange.POSITIVE_VALUE)]
        double Fcy { get; }

        [Description(@"Compressive yield strength of weld-affected zones")]
        [Units(ETUnit.STRESS_UNIT, ETUnitRange.NOT_NEGATIVE_VALUE)]
        double Fcyw { get; }

        /// <summary>
        /// This is the only property here with SPECIFIED_RANGE; the two trailing arguments give its
        /// bounds, 0.99 to 1.26, and the unit kind marks it as dimensionless.
        /// </summary>
        [Description(@"Tension coefficient")]
        [Units(ETUnit.UNITLESS_UNIT, ETUnitRange.SPECIFIED_RANGE, 0.99, 1.26)]
        double Kt { get; }

        /// <summary>
        /// DisplayName shows this as Tmax; together with MinThickness (shown as Tmin), it bounds
        /// the element thickness in the small-length unit.
        /// </summary>
        [Description(@"Maximum valid element thickness")]
        [Units(ETUnit.LENGTH_SMALL_UNIT, ETUnitRange.POSITIVE_VALUE)]
        [DisplayName(@"Tmax")]
        double MaxThickness { get; }

        [Description(@"Minimum valid element thickness")]
        [Units(ETUnit.LENGTH_SMALL_UNIT, ETUnitRange.POSITIVE_VALUE)]
        [DisplayName(@"Tmin")]
        double MinThickness { get; }
    }
}
