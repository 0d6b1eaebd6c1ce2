namespace IXRARIX.VisualAnalysis.Data
{
    /// <summary>
    /// Provides the options for how to export design results.
    /// </summary>
    public enum DesignResultsExportType
    {
        /// <summary>
        /// Chooses whether design results are exported for service cases or for factored
        /// combinations.
        /// </summary>
        ServiceResults,
        CombinationResults,
    }
}
