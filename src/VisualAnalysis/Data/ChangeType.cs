namespace IXRARIX.VisualAnalysis.Data
{
    /// <summary>
    /// Provides a description of the type of data that has changed in the project.
    /// </summary>
    public enum ChangeType
    {
        /// <summary>
        /// Tells listeners what kind of change happened. The "Done" values mark the end of a
        /// pipeline stage. The "Report" values cover report settings, tables and templates.
        /// </summary>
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
        ModelCheckDone,
        ResultCheckDone,
        ReportSettings,
        ReportTables,
        ReportTableSelect,
        ReportCreated,
        ReportTemplate
    }
}
