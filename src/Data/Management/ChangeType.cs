/*
 * Names the kind of change made to the project. The members have no explicit values, so each takes
 * its position counting up from Project = 0. Inserting or reordering a member renumbers every
 * member after it, which matters wherever the number is stored or compared.
 */
namespace IXRARIX.Data.Management
{
    /// <summary>
    /// Provides a description of the type of data that has changed in the project.
    /// </summary>
    public enum ChangeType
    {
        Project,
        Save,
        Criteria,
        Data,
        Selection,
        Window,
        Grid,
        Units,
        MeshingDone,
        MemberMeshingDone,
        AreaLoadsDone,
        AnalysisDone,
        DesignDone,
        StabilityDone,
        ModelCheckDone,
        ResultCheckDone,
        ReportSettings,
        ReportTables,
        ReportTableSelect,
        ReportCreated,
        ReportTemplate,
        ReportActivated,
        ReportClosed,
        ReportTableAdded,
        ReportTableChanged,
        ReportTableRemoved,
        ReportTablesRearranged,
        Progress,
        Modified,
        Open,
        OpenProject,
        ProjectOpened,
        Undo,
        Reset,
        ModelGet,
        ModelNew
    }
}
