using IXRARIX.Core.Interfaces;

namespace IXRARIX.ConcreteBending.Data.Structure
{
    /// <summary>
    /// The project settings that the model needs: tolerance, vertical direction, mesh size and
    /// how overlapping areas and self weight are treated.
    /// </summary>
    public interface IModelCriteria
    {
        double NodalTolerance { get; }
        Cartesian VerticalDirection { get; }
        int ElementCount { get; }
        ModelBoundary.OverlapThickness OverlapThicknessType { get; }
        ETProjectType ProjectType { get; }
    }
}
