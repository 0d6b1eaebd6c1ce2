/*
 * Bundles the model and settings for a meshing run into read-only fields. The constructor asserts
 * that the model is present, and that the maximum element area and the nodal tolerance both exceed
 * DoubleUtility.Tolerance.
 */
using IXRARIX.VisualAnalysis.Data.Structure;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;

namespace IXRARIX.VisualAnalysis.Data.Meshing
{
    public class MeshingInput
    {
        public readonly IReadonlyModel Model;
        public readonly double MaximumElementArea;
        public readonly Cartesian VerticalDirection;
        public readonly double NodalTolerance;

        public MeshingInput( IReadonlyModel model, double maxArea, Cartesian vertDirection, double nodeTolerance )
        {
            Debugging.AssertObject(model, "model sent to MeshingInput");
            Debugging.AssertCondition(maxArea > DoubleUtility.Tolerance, "Max element area must be g.t. zero in MeshingInput.");
            Debugging.AssertCondition(nodeTolerance > DoubleUtility.Tolerance, "Node tolerance must be g.t. zero in MeshingInput.");
            Model = model;
            MaximumElementArea = maxArea;
            // The vertical direction is stored without any check.
            VerticalDirection = vertDirection;
            NodalTolerance = nodeTolerance;
        }
    }
}
