namespace IXRARIX.Core.Utility.Reporting
{
    /// <summary>
    /// Null means the value is not defined.
    /// </summary>
    public class IntReportResult : ReportResult
    {
        private readonly int? m_NumericValue;

        public int? NumericValue { get { return m_NumericValue; } }
    }
}
