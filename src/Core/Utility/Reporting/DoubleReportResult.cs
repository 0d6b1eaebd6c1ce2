/*
 * Keeps a report entry's nullable number and unit, and hands the base ReportResult a display
 * string built from both.
 */
using IXRARIX.Core.Units;
using IXRARIX.Core.Utility;

namespace IXRARIX.Core.Utility.Reporting
{
    public class DoubleReportResult : ReportResult
    {
        private readonly double? m_NumericValue;
        private readonly ETUnit m_Dimension;

        public DoubleReportResult(string name, double? value, ETUnit dimension, string description)
            : base(name, Display(value, dimension), description)
        {
            m_NumericValue = value;
            m_Dimension = dimension;
        }

        public double? NumericValue { get { return m_NumericValue; } }

        public ETUnit Dimension { get { return m_Dimension; } }

        private static string Display(double? value, ETUnit dimension)
        {
            // A null value shows "Not Defined"; otherwise Unit.show formats it in the given
            // dimension with the same fixed options for every entry.
            if (value != null)
            {
                return Unit.show(dimension, (double)value, ETUnitFormat.NICE_UNIT, -1, ETShowUnit.SHOW_UNIT);
            }
            return "Not Defined";
        }
    }
}
