/*
 * Hardwood bending glulam contract that extends IGlulam with a combination symbol and a
 * visual-grading flag. It holds separate strong-axis (x) and weak-axis (y) sets of bending,
 * bearing, shear and stiffness values, plus one value for compression parallel to the grain. All
 * numeric members are declared as positive stresses.
 */
using System.ComponentModel;

using IXRARIX.Core.Utility.Reflection;
using IXRARIX.Core.Units;

namespace IXRARIX.Data.Materials {
    public interface IGlulamHardwoodBending : IGlulam {
        [DisplayName(@"Combination Symbol")]
        string CombinationSymbol { get; }

        [Description(@"Is the material visually graded?")]
        [DisplayName(@"Is Visual?")]
        [BooleanText(@"Yes", @"No")]
        bool IsVisual { get; }

        /// <summary>
        /// Identifiers cannot contain + or -, so DisplayName supplies Fbx+ and Fbx- for Fbxplus and
        /// Fbxminus, the two strong-axis bending cases told apart by which zone is stressed in
        /// tension.
        /// </summary>
        [Description(@"Bending about the strong axis, tension zone stressed in tension")]
        [DisplayName(@"Fbx+")]
        [Units(ETUnit.STRESS_UNIT, ETUnitRange.POSITIVE_VALUE)]
        double Fbxplus { get; }

        [Description(@"Bending about the strong axis, compression zone stressed in tension")]
        [DisplayName(@"Fbx-")]
        [Units(ETUnit.STRESS_UNIT, ETUnitRange.POSITIVE_VALUE)]
        double Fbxminus { get; }

        /// <summary>
        /// A single Fcpx covers bearing with the reaction parallel to the weak axis, whereas the
        /// softwood bending contract splits this into tension-face and compression-face values.
        /// </summary>
        [Description(@"Allowable compression stress perpendicular to the grain, reaction parallel to weak axis")]
        [Units(ETUnit.STRESS_UNIT, ETUnitRange.POSITIVE_VALUE)]
        double Fcpx { get; }

        [Description(@"Allowable flexural shear stress, strong axis bending")]
        [Units(ETUnit.STRESS_UNIT, ETUnitRange.POSITIVE_VALUE)]
        double Fvx { get; }

        /// <summary>
        /// Each axis has a reference modulus (Ex, Ey) and a separate minimum modulus for stability
        /// (Exmin, Eymin), all in stress units.
        /// </summary>
        [Description(@"Modulus of elasticity, strong axis bending")]
        [Units(ETUnit.STRESS_UNIT, ETUnitRange.POSITIVE_VALUE)]
        double Ex { get; }

        [Description(@"Modulus of elasticity for stability calculations, buckling about strong axis")]
        [Units(ETUnit.STRESS_UNIT, ETUnitRange.POSITIVE_VALUE)]
        double Exmin { get; }

        [Description(@"Bending about the weak axis")]
        [Units(ETUnit.STRESS_UNIT, ETUnitRange.POSITIVE_VALUE)]
        double Fby { get; }

        [Description(@"Allowable compression stress perpendicular to the grain, reaction parallel to strong axis")]
        [Units(ETUnit.STRESS_UNIT, ETUnitRange.POSITIVE_VALUE)]
        double Fcpy { get; }

        [Description(@"Allowable flexural shear stress, weak axis bending")]
        [Units(ETUnit.STRESS_UNIT, ETUnitRange.POSITIVE_VALUE)]
        double Fvy { get; }

        [Description(@"Modulus of elasticity, weak axis bending")]
        [Units(ETUnit.STRESS_UNIT, ETUnitRange.POSITIVE_VALUE)]
        double Ey { get; }

        [Description(@"Modulus of elasticity for stability calculations, buckling about weak axis")]
        [Units(ETUnit.STRESS_UNIT, ETUnitRange.POSITIVE_VALUE)]
        double Eymin { get; }

        [Description(@"Allowable compression stress parallel to the grain")]
        [Units(ETUnit.STRESS_UNIT, ETUnitRange.POSITIVE_VALUE)]
        double Fc { get; }
    }
}
