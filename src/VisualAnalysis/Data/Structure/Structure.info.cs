namespace IXRARIX.VisualAnalysis.Data.Structure
{
    /// <summary>
    /// The description of the automatic end zones that can be applied to members.  They are only
    /// used in the analysis of the structural model, not in the design.
    /// </summary>
    public enum EndZoneType
    {
        /// <summary>
        /// None, rigid or flexible end zones for members. They are used only in the analysis, not
        /// in the design.
        /// </summary>
        None,
        Rigid,
        Flexible
    }

    /// <summary>
    /// Which areas the generate command works on: the selected ones, the external ones, or all of
    /// them.
    /// </summary>
    public enum GenerateArea
    {
        Selected,
        External,
        All
    }

    /// <summary>
    /// How an embedded area affects the area it sits in: as a hole, as a load, as a mesh, or as
    /// both load and mesh.
    /// </summary>
    public enum AreaEmbedType
    {
        Hole,
        Load,
        Mesh,
        LoadAndMesh
    }

    /// <summary>
    /// Describes how a one way element is oriented.  Could be by a vertex, a global direction, or an 
    /// area side.  Uses horizontal for the global X or Z direction, and vertical for the global Y 
    /// in case the vertical vector shifts.
    /// </summary>
    public enum SpanType
    {
        /// <summary>
        /// Two-way span, or a one-way span whose direction is set by a global axis, a vertex or an
        /// area side.
        /// </summary>
        TwoWay,
        OneWayGlobal,
        OneWayVertex,
        OneWaySide
    }

    /// <summary>
    /// Describes how a node point is specified.  
    /// </summary>
    public enum PointType
    {
        Node,
        SpecifiedPoint
    }
}
