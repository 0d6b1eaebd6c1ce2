/*
 * Sawn lumber contract that combines the solid-wood, material and mesh interfaces with species,
 * grade and grading-procedure text, plus a window of valid member sizes.
 */
using System.ComponentModel;

using IXRARIX.Core.Engineering;
using IXRARIX.Core.Utility.Reflection;
using IXRARIX.Core.Units;

namespace IXRARIX.Data.Materials {
    public interface ILumber : ISolidWood, IMaterial, IMeshMaterial {
        string Species { get; }
        string Grade { get; }

        [DisplayName(@"Grade Type")]
        [Description(@"The procedure used to grade the material.")]
        string GradeType { get; }

        /// <summary>
        /// Dmin and Dmax bound depth (width), and Tmin and Tmax bound thickness, all declared as
        /// positive small lengths. For example, a member 1.5 thick and 9.25 deep lies inside the
        /// window only if Tmin ≤ 1.5 ≤ Tmax and Dmin ≤ 9.25 ≤ Dmax.
        /// </summary>
        [Description(@"Minimum valid element Depth (Width)")]
        [Units(ETUnit.LENGTH_SMALL_UNIT, ETUnitRange.POSITIVE_VALUE)]
        double Dmin { get; }

        [Description(@"Maximum valid element Depth (Width)")]
        [Units(ETUnit.LENGTH_SMALL_UNIT, ETUnitRange.POSITIVE_VALUE)]
        double Dmax { get; }

        [Description(@"Minimum valid element thickness")]
        [Units(ETUnit.LENGTH_SMALL_UNIT, ETUnitRange.POSITIVE_VALUE)]
        double Tmin { get; }

        [Description(@"Maximum valid element thickness")]
        [Units(ETUnit.LENGTH_SMALL_UNIT, ETUnitRange.POSITIVE_VALUE)]
        double Tmax { get; }
    }
}
