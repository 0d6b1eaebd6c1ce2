/*
 * Report entry keeping a nullable integer; the base gets its ToString text, or "Not Defined" when
 * null.
 */
namespace IXRARIX.Core.Utility.Reporting
{
    public class IntReportResult : ReportResult
    {
        private readonly int? m_NumericValue;

        public IntReportResult(string name, int? value, string description)
            : base(name, value != null ? value.ToString() : "Not Defined", description)
        {
            m_NumericValue = value;
        }

        public int? NumericValue { get { return m_NumericValue; } }
    }
}
