using IXRARIX.Core.Utility.Reflection;
using IXRARIX.Core.Units;
namespace IXRARIX.Data.Shapes
{
    /// <summary>
    /// Properties of all rectangles
    /// </summary>
    public interface IRectangle : ICrossSectionProperties
    {
        /// <summary>
        /// True when Width equals Depth.
        /// </summary>
        bool IsSquare { get; }
    }
}
