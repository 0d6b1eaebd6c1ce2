/*
 * Hardwood axial glulam contract that extends IGlulam with a combination symbol, a visual-grading
 * flag and stresses split by lamination count. Every numeric property is declared as a positive
 * stress.
 */
using System.ComponentModel;

using IXRARIX.Core.Utility.Reflection;
using IXRARIX.Core.Units;

namespace IXRARIX.Data.Materials {
    public interface IGlulamHardwoodAxial : IGlulam {
        [DisplayName(@"Combination Symbol")]
        string CombinationSymbol { get; }

        /// <summary>
        /// BooleanText gives Yes and No as the display text for this flag.
        /// </summary>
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
        /// Compression parallel to the grain has two bands, 4 or more laminations and 2 or 3
        /// laminations, so a member with 3 laminations takes Fc23 and one with 6 takes Fc4.
        /// </summary>
        [Description(@"Compression parallel to the grain, 4 or more laminations")]
        [Units(ETUnit.STRESS_UNIT, ETUnitRange.POSITIVE_VALUE)]
        double Fc4 { get; }

        [Description(@"Compression parallel to the grain, 2 or 3 laminations")]
        [Units(ETUnit.STRESS_UNIT, ETUnitRange.POSITIVE_VALUE)]
        double Fc23 { get; }

        /// <summary>
        /// Weak-axis bending has one value per band (4 or more, 3, and 2 laminations), so a
        /// 5-lamination member falls under Fby4.
        /// </summary>
        [Description(@"Bending about weak axis, 4 or more laminations")]
        [Units(ETUnit.STRESS_UNIT, ETUnitRange.POSITIVE_VALUE)]
        double Fby4 { get; }

        [Description(@"Bending about weak axis, 3 laminations")]
        [Units(ETUnit.STRESS_UNIT, ETUnitRange.POSITIVE_VALUE)]
        double Fby3 { get; }

        [Description(@"Bending about weak axis, 2 laminations")]
        [Units(ETUnit.STRESS_UNIT, ETUnitRange.POSITIVE_VALUE)]
        double Fby2 { get; }

        /// <summary>
        /// Weak-axis shear adds a fourth case, Fvy4mp, for 4 or more laminations built from
        /// multiple pieces, alongside Fvy4, Fvy3 and Fvy2; the softwood axial contract keeps a
        /// single Fvy instead.
        /// </summary>
        [Description(@"Weak axis flexural shear (parallel to the grain), 4 or more laminations with multiple piece laminations")]
        [Units(ETUnit.STRESS_UNIT, ETUnitRange.POSITIVE_VALUE)]
        double Fvy4mp { get; }

        [Description(@"Weak axis flexural shear (parallel to the grain), 4 or more laminations")]
        [Units(ETUnit.STRESS_UNIT, ETUnitRange.POSITIVE_VALUE)]
        double Fvy4 { get; }

        [Description(@"Weak axis flexural shear (parallel to the grain), 3 laminations")]
        [Units(ETUnit.STRESS_UNIT, ETUnitRange.POSITIVE_VALUE)]
        double Fvy3 { get; }

        [Description(@"Weak axis flexural shear (parallel to the grain), 2 laminations")]
        [Units(ETUnit.STRESS_UNIT, ETUnitRange.POSITIVE_VALUE)]
        double Fvy2 { get; }

        /// <summary>
        /// The doubled quote in this verbatim string yields one quote character, so the text reads
        /// 15" deep.
        /// </summary>
        [Description(@"Bending about strong axis, 2 laminations to 15"" deep")]
        [Units(ETUnit.STRESS_UNIT, ETUnitRange.POSITIVE_VALUE)]
        double Fbx { get; }

        [Description(@"Strong axis flexural shear (parallel to the grain), 2 or more laminations")]
        [Units(ETUnit.STRESS_UNIT, ETUnitRange.POSITIVE_VALUE)]
        double Fvx { get; }
    }
}
