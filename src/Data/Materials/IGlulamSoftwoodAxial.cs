/*
 * Softwood axial glulam contract that extends IGlulam with identification text (ID number, grade,
 * species, region), a visual-grading flag and positive stress values. Its stresses match the
 * hardwood axial set, except that weak-axis shear is one Fvy and an ID number takes the place of
 * the combination symbol.
 */
using System.ComponentModel;

using IXRARIX.Core.Utility.Reflection;
using IXRARIX.Core.Units;

namespace IXRARIX.Data.Materials {
    public interface IGlulamSoftwoodAxial : IGlulam {
        /// <summary>
        /// DisplayName adds the space, so IDNumber is shown as ID Number.
        /// </summary>
        [DisplayName(@"ID Number")]
        string IDNumber { get; }
        string Grade { get; }
        string Species { get; }
        string Region { get; }

        [Description(@"Is the material visually graded?")]
        [DisplayName(@"Is Visual?")]
        [BooleanText(@"Yes", @"No")]
        bool IsVisual { get; }

        [Description(@"Modulus of elasticity for stability calculations")]
        [Units(ETUnit.STRESS_UNIT, ETUnitRange.POSITIVE_VALUE)]
        double Emin { get; }

        [Description(@"Compression perpendicular to the grain")]
        [Units(ETUnit.STRESS_UNIT, ETUnitRange.POSITIVE_VALUE)]
        double Fcp { get; }

        /// <summary>
        /// A member with 2 or 3 laminations reads Fc23 and one with 4 or more reads Fc4; there is
        /// no value here for a single lamination.
        /// </summary>
        [Description(@"Compression parallel to the grain, 4 or more laminations")]
        [Units(ETUnit.STRESS_UNIT, ETUnitRange.POSITIVE_VALUE)]
        double Fc4 { get; }

        [Description(@"Compression parallel to the grain, 2 or 3 laminations")]
        [Units(ETUnit.STRESS_UNIT, ETUnitRange.POSITIVE_VALUE)]
        double Fc23 { get; }

        [Description(@"Bending about weak axis, 4 or more laminations")]
        [Units(ETUnit.STRESS_UNIT, ETUnitRange.POSITIVE_VALUE)]
        double Fby4 { get; }

        [Description(@"Bending about weak axis, 3 laminations")]
        [Units(ETUnit.STRESS_UNIT, ETUnitRange.POSITIVE_VALUE)]
        double Fby3 { get; }

        [Description(@"Bending about weak axis, 2 laminations")]
        [Units(ETUnit.STRESS_UNIT, ETUnitRange.POSITIVE_VALUE)]
        double Fby2 { get; }

        [Description(@"Weak axis flexural shear (parallel to the grain)")]
        [Units(ETUnit.STRESS_UNIT, ETUnitRange.POSITIVE_VALUE)]
        double Fvy { get; }

        /// <summary>
        /// The doubled quote in this verbatim string produces a single quote mark, giving 15" deep.
        /// </summary>
        [Description(@"Bending about strong axis, 2 laminations to 15"" deep")]
        [Units(ETUnit.STRESS_UNIT, ETUnitRange.POSITIVE_VALUE)]
        double Fbx { get; }

        [Description(@"Strong axis flexural shear (parallel to the grain)")]
        [Units(ETUnit.STRESS_UNIT, ETUnitRange.POSITIVE_VALUE)]
        double Fvx { get; }
    }
}
