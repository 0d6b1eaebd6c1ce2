/*
 * Base glulam material contract; it adds only the tension value Ft, which the axial and bending
 * glulam subtypes inherit.
 */
using System.ComponentModel;

using IXRARIX.Core.Engineering;
using IXRARIX.Core.Utility.Reflection;
using IXRARIX.Core.Units;

namespace IXRARIX.Data.Materials {
    public interface IGlulam : IMaterial, IMeshMaterial {
        [Description(@"Tension parallel to the grain")]
        [Units(ETUnit.STRESS_UNIT, ETUnitRange.POSITIVE_VALUE)]
        double Ft { get; }
    }
}
