/*
 * ReportResult holds one immutable name/value/description entry of a report.
 */
namespace IXRARIX.Core.Utility.Reporting
{
    public class ReportResult
    {
        private readonly string mName;
        private readonly string mValue;
        private readonly string mDescription;

        public ReportResult(string name, string value, string description)
        {
            mName = name;
            mValue = value;
            mDescription = description;
        }

        public string Name => mName;

        public string Value => mValue;

        public string Description => mDescription;

        /// <summary>
        /// The description is left out; the output looks like "x = 1".
        /// </summary>
        public override string ToString()
        {
            return Name + " = " + Value;
        }
    }
}
