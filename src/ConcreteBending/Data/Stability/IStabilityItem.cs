namespace IXRARIX.ConcreteBending.Data.Stability
{
    using System.Collections.Generic;
    using IXRARIX.Data.Report;

    /// <summary>
    /// How a stability check ended.
    /// </summary>
    public enum CurrentStatus
    {
        COMPLETED,
        WARNING,
        FAILED
    }

    /// <summary>
    /// One line of the stability summary: its text, the longer fly-over text, its status and the
    /// report tables that explain it.
    /// </summary>
    public interface IStabilityItem
    {
        string Text { get; }
        string FlyOverText { get; }
        CurrentStatus Status { get; }
        IReadOnlyList<IReportTable> Tables { get; }
    }
}
