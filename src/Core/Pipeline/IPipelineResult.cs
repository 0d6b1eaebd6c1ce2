namespace IXRARIX.Core.Pipeline
{
    /// <summary>
    /// Represents a single step's contribution to the overall pipeline result.
    /// </summary>
    public interface IPipelineResult
    {
        /// <summary>
        /// Metadata about the task that produced this result.
        /// </summary>
        TaskInfo TaskInfo { get; }

        /// <summary>
        /// Returns a new instance with the given log attached.
        /// </summary>
        IPipelineResult WithLog(PipelineLog log);
    }
}
