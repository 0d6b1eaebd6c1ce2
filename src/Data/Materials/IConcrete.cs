/*
 * Concrete material contract holding a name and one strength, Fc, which is shown as f'c because an
 * apostrophe cannot appear in a C# identifier.
 */
using System.ComponentModel;

using IXRARIX.Core.Engineering;
using IXRARIX.Core.Utility.Reflection;
using IXRARIX.Core.Units;

namespace IXRARIX.Data.Materials {
    public interface IConcrete : IMaterial, IMeshMaterial {
        string Name { get; }

        [Description(@"28-day compressive strength")]
        [Units(ETUnit.STRESS_UNIT, ETUnitRange.POSITIVE_VALUE)]
        [DisplayName(@"f'c")]
        double Fc { get; }
    }
}
