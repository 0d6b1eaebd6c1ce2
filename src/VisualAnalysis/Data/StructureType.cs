namespace IXRARIX.VisualAnalysis.Data
{
    /// <summary>
    /// Provides an enumeration for the different structure types.  This is not stored with
    /// the project, but can be determined by the community proprties in the model.
    /// </summary>
    public enum StructureType
    {
        /// <summary>
        /// A plane or space truss or frame. It is worked out from the model and is not stored in
        /// the project.
        /// </summary>
        PlaneTruss,
        PlaneFrame,
        SpaceTruss,
        SpaceFrame
    }
}
