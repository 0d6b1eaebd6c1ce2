using IXRARIX.Core.Engineering;
using IXRARIX.Core.Utility.Reflection;
using IXRARIX.Core.Units;

namespace IXRARIX.Data.Materials {
    /// <summary>
    /// Represents a general material
    /// </summary>
    public interface IGeneral : IMaterial, IMeshMaterial {
        string Name { get; }
    }
}
