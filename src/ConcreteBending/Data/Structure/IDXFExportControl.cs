namespace IXRARIX.ConcreteBending.Data.Structure
{
    /// <summary>
    /// The dialog side of a DXF export: it is told how many objects there are, asks the user
    /// what to export and to which layers, and answers Model.ExportDxf.
    /// </summary>
    public interface IDXFExportControl
    {
        void SetInitialCounts(int loadPoints, int pointsupports, int vertices, int beams,
                              int linrSupports, int areas,
                              int selLoadPoints, int selPointSupports, int selVertices, int selBeams,
                              int seLineSupports, int selAreas);
        bool CollectInput();
        bool UseSelectedItems { get; }
        bool ExportLoadPoints { get; }
        bool ExportPointSupports { get; }
        bool ExportVertices { get; }
        bool ExportBeams { get; }
        bool ExportLineSupports { get; }
        bool ExportAreas { get; }
        string LoadPointLayer { get; }
        string PointSupporsLayer { get; }
        string VertexLayer { get; }
        string BeamLayer { get; }
        string LineSUpportLayer { get; }
        string AreaLayer { get; }
        double UnitFactor { get; }
        bool SwapYandZ { get; }
    }
}
