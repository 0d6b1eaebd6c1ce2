namespace IXRARIX.ConcreteBending.Data.Reporting {
    using IXRARIX.Data.Report;
    /// <summary>
    /// Base class for report tables
    /// </summary>
    public abstract class BaseReportTable : ReportTable {
        /// <summary>
        /// Generates a table for a given report
        /// </summary>
        /// <param name="report"> The report the table is to be generated for </param>
        /// <param name="testOnly"></param>
        /// <returns> True if the report is generated, false if not. </returns>
        protected abstract bool GenerateTable(IProgramTextReport report, bool testOnly);


        /// <summary>
        /// Generates a table for a given report
        /// </summary>
        /// <param name="report"> The report the table is to be generated for </param>
        /// <param name="testOnly"></param>
        /// <returns> True if the report is generated, false if not. </returns>
        protected override bool GenerateTable(ITextReport report, bool testOnly) {
            // The cast yields null for a report that is not an IProgramTextReport, and derived
            // tables then receive that null.
            return this.GenerateTable(report as IProgramTextReport, testOnly);
        }

        public abstract bool IsAvailableForProject(IReadOnlyProject project);

        /// <summary>
        /// Tables are excluded from design reports unless a derived class overrides this.
        /// </summary>
        public virtual bool IsAvailableDesignTable(DesignViewResult designType, ReinforcingPatternBoundary pattern) {
            return false;
        }

        /// <summary>
        /// Derived tables override this to report that they use member result locations.
        /// </summary>
        public virtual bool UsesMemberResultLocations => false;

        /// <summary>
        /// Base Constructor for classes deriving from BaseTable
        /// </summary>
        /// <param name="title"> The title of the table </param>
        /// <param name="group"> The group this table belongs in (ie input, analysis, output) </param>
        protected BaseReportTable(string title, TableGroup group, bool isPrimary = true) : base(title, group, isPrimary) { }
    }
}
