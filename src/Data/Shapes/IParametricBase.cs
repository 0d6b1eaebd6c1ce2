using System.Drawing;

using IXRARIX.Core.Geometry;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility.Reflection;
using IXRARIX.Core.Units;
using IXRARIX.Data.Shapes.Parametric;

namespace IXRARIX.Data.Shapes
{
    /// <summary>
    /// C# wrapper around a shape
    /// </summary>
    public interface IParametricBase : ISection
    {
        /// <summary>
        /// Parametric shapes must be able to be cloned as more parametric shapes
        /// </summary>
        /// <returns></returns>
        BaseParametricShape CloneAsParametric();
    }
}
