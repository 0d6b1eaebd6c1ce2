/*
 * Softwood bending glulam contract that extends IGlulam with a stress class, combination symbol
 * and species. It then lists strong-axis and weak-axis bending, bearing, shear and stiffness
 * values and one parallel-to-grain compression value, all declared as positive stresses. Unlike
 * the hardwood bending contract, it has no visual-grading flag and splits strong-axis bearing by
 * face.
 */
using System.ComponentModel;

using IXRARIX.Core.Utility.Reflection;
using IXRARIX.Core.Units;

namespace IXRARIX.Data.Materials {
    public interface IGlulamSoftwoodBending : IGlulam {
        /// <summary>
        /// The description gives the naming pattern: Fbx in units of 100 psi, then F, a dash, Ex in
        /// units of 1e6 psi, then E. For example, Fbx of 2400 psi and Ex of 1.8e6 psi give
        /// 24F-1.8E.
        /// </summary>
        [DisplayName(@"Stress Class")]
        [Description(@"{Fbx/(100 psi)}F-{Ex/(1e6 psi)}E")]
        string StressClass { get; }

        [DisplayName(@"Combination Symbol")]
        string CombinationSymbol { get; }
        string Species { get; }

        /// <summary>
        /// DisplayName supplies Fbx+ and Fbx- because + and - are not allowed in identifiers.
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
        /// FcpxT and FcpxC split bearing with the reaction parallel to the weak axis by which face
        /// bears: the tension face or the compression face.
        /// </summary>
        [Description(@"Allowable compression stress perpendicular to the grain, reaction parallel to weak axis (bearing on tension face).")]
        [Units(ETUnit.STRESS_UNIT, ETUnitRange.POSITIVE_VALUE)]
        double FcpxT { get; }

        [Description(@"Allowable compression stress perpendicular to the grain, reaction parallel to weak axis (bearing on compression face).")]
        [Units(ETUnit.STRESS_UNIT, ETUnitRange.POSITIVE_VALUE)]
        double FcpxC { get; }

        [Description(@"Allowable flexural shear stress, strong axis bending")]
        [Units(ETUnit.STRESS_UNIT, ETUnitRange.POSITIVE_VALUE)]
        double Fvx { get; }

        [Description(@"Modulus of elasticity, strong axis bending")]
        [Units(ETUnit.STRESS_UNIT, ETUnitRange.POSITIVE_VALUE)]
        double Ex { get; }

        /// <summary>
        /// Exmin and Eymin are the stability moduli for buckling about each axis, kept apart from
        /// the reference moduli Ex and Ey.
        /// </summary>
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
