using IXRARIX.Core.Geometry;
using IXRARIX.Core.Interfaces;

namespace IXRARIX.VisualAnalysis.Data.Structure
{

    /// <summary>
    /// Provides a narrow view into the model criteria portion of the criteria class that
    /// object can use in checking for their validity without having to pass in the model.
    /// </summary>
    public interface IModelCriteria
    {
        /// <summary>
        /// Lets objects check themselves without the whole model. NodalTolerance is the distance
        /// within which two points count as the same.
        /// </summary>
        double NodalTolerance { get; }
        Cartesian VerticalDirection { get; }
    }
}
