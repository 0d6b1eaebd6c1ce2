/*
 * Material contract that adds a name, a manufacturer, a stability modulus and a set of positive
 * allowable stresses for tension, compression, bending, shear and bearing.
 */
using System.ComponentModel;

using IXRARIX.Core.Engineering;
using IXRARIX.Core.Utility.Reflection;
using IXRARIX.Core.Units;

namespace IXRARIX.Data.Materials {
    public interface ISCL : IMaterial, IMeshMaterial {
        string Name { get; }
        string Manufacturer { get; }

        [Description(@"Modulus of elasticity for stability calculations")]
        [Units(ETUnit.STRESS_UNIT, ETUnitRange.POSITIVE_VALUE)]
        double Emin { get; }

        [Description(@"Allowable tension stress")]
        [Units(ETUnit.STRESS_UNIT, ETUnitRange.POSITIVE_VALUE)]
        double Ft { get; }

        [Description(@"Allowable compression stress parallel to the grain")]
        [Units(ETUnit.STRESS_UNIT, ETUnitRange.POSITIVE_VALUE)]
        double Fc { get; }

        /// <summary>
        /// Bending axes here are named z (strong) and y (weak), unlike the glulam contracts, which
        /// use x and y.
        /// </summary>
        [Description(@"Allowable bending stress, about strong axis")]
        [Units(ETUnit.STRESS_UNIT, ETUnitRange.POSITIVE_VALUE)]
        double Fbz { get; }

        [Description(@"Allowable bending stress, about weak axis")]
        [Units(ETUnit.STRESS_UNIT, ETUnitRange.POSITIVE_VALUE)]
        double Fby { get; }

        /// <summary>
        /// Per the descriptions, Fvy is the shear for strong-axis bending and Fvz is the shear for
        /// weak-axis bending.
        /// </summary>
        [Description(@"Allowable flexural shear stress, strong axis bending")]
        [Units(ETUnit.STRESS_UNIT, ETUnitRange.POSITIVE_VALUE)]
        double Fvy { get; }

        [Description(@"Allowable flexural shear stress, weak axis bending")]
        [Units(ETUnit.STRESS_UNIT, ETUnitRange.POSITIVE_VALUE)]
        double Fvz { get; }

        /// <summary>
        /// Bearing values follow the reaction direction: Fcpz is for a reaction parallel to the
        /// strong axis, and Fcpy is for one parallel to the weak axis.
        /// </summary>
        [Description(@"Allowable compression stress perpendicular to the grain, reaction parallel to strong axis")]
        [Units(ETUnit.STRESS_UNIT, ETUnitRange.POSITIVE_VALUE)]
        double Fcpz { get; }

        [Description(@"Allowable compression stress perpendicular to the grain, reaction parallel to weak axis")]
        [Units(ETUnit.STRESS_UNIT, ETUnitRange.POSITIVE_VALUE)]
        double Fcpy { get; }
    }
}
